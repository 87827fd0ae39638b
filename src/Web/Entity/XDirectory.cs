/*
 * Tracks monitored folder paths stored in [tblDIRECTORY] through Basic.SQLiteHelper, plus an
 * in-memory lookup table. LoadAll fills the table from the database, turning stored forward
 * slashes into backslashes, then adds user and system special folders through
 * SystemDefaultFolders. Find and FindRoot answer exact and prefix queries against that table, so
 * LoadAll or SystemDefaultFolders must run first, or they hit a null table. Paths are compared
 * lower-cased throughout. Save and Delete change only the database, and the table reflects them
 * after the next LoadAll.
 */
using System;
using System.Text;
using System.Web;
using System.Data.SQLite;
using System.Collections;

namespace DocSharer.Web.Entity
{
    /// <summary>
    /// 监控目录 类。
    /// </summary>
    public class XDirectory : Basic.SQLiteHelper
    {
        static string Database = "[tblDIRECTORY]";
        /// <summary>
        /// Keys and values are both the lower-cased path. The value is what FindRoot compares
        /// against.
        /// </summary>
        Hashtable hash;

        #region 类变量
        private int _Id;
        private string _Path = "";
        private DateTime _Date = DateTime.Now;
        #endregion

        #region 简单属性
        /// <summary>
        /// ID
        /// </summary>
        public int Id
        {
            get { return _Id; }
            set { _Id = value; }
        }

        /// <summary>
        /// 路径
        /// </summary>
        public string Path
        {
            get { return RemarkHtml(_Path); }
            // The value is lower-cased before UnmarkHtml, and a null value throws here.
            // Delete(string) and SystemDefaultFolders also assign through this setter, so they
            // overwrite this instance's path.
            set { _Path = UnmarkHtml(value.ToLower()); }
        }

        /// <summary>
        /// 添加时间
        /// </summary>
        public DateTime Date
        {
            get { return _Date; }
            set { _Date = value; }
        }
        #endregion

        /// <summary>
        /// 添加记录
        /// </summary>
        public void Save()
        {
            System.Text.StringBuilder strSql = new System.Text.StringBuilder();
            strSql.Append("INSERT INTO " + Database + " (Path,Date) VALUES (");
            // Writes _Path, the setter-converted form, with quotes doubled. Slashes are stored as
            // they were given.
            strSql.Append("'" + (_Path ?? "").Replace("'", "''") + "',");
            strSql.Append("'" + Date.ToString(timePattern) + "'");
            strSql.Append(");");
            ExecuteSql(strSql.ToString());
        }



        /// <summary>
        /// 根据ID删除相对应的数据
        /// </summary>
        public void Delete()
        {
            //判断是否存在指定的ID号码
            if (_Id <= 0) return;

            string strSql = "";
            strSql = strSql + "DELETE FROM " + Database + " ";
            // The row is matched by Id alone. An Id of zero or less returns before any SQL runs.
            strSql = strSql + "WHERE id=" + _Id;
            ExecuteSql(strSql);
        }


        /// <summary>
        /// 删除一个目录
        /// </summary>
        /// <param name="path"></param>
        public void Delete(string path)
        {
            // An empty path returns early, and a null one throws on Length.
            if (path.Length < 1) return;

            // The row is matched against the argument in forward-slash, lower-case form, so
            // "D:\Docs\A" is compared as "d:/docs/a".
            Path = path.Replace("\\", "/").ToLower();

            string strSql = "";
            strSql = strSql + "DELETE FROM " + Database + " ";
            strSql = strSql + "WHERE Path='" + (Path ?? "").Replace("'", "''") + "';";
            ExecuteSql(strSql);
        }


        public void LoadAll()
        {
            // The table is reused between calls and emptied first, so rows deleted since the last
            // load do not linger.
            if (hash == null)
            {
                hash = new Hashtable();
            }
            else
            {
                hash.Clear();
            }

            string Sql = "SELECT * FROM " + Database + ";";
            using (SQLiteDataReader reader = ExecuteReader(Sql))
            {
                while (reader.Read())
                {
                    this.Date = DateTime.Parse(reader["Date"].ToString());
                    // Writes _Path directly, bypassing the setter's conversions. ListAppend
                    // lower-cases the key anyway.
                    this._Path = reader["Path"].ToString().Replace("/", "\\");
                    ListAppend(Path);
                }
                reader.Close();
            }

            // The defaults are added after the database rows. Paths already present are left as
            // they are by ListAppend.
            SystemDefaultFolders();
        }


        private void ListAppend(string path)
        {
            // Blank paths are skipped, and an existing key is left alone, so adding the same path
            // twice is harmless.
            if (path.Trim().Length < 1) return;

            path = path.ToLower();
            if (hash[path] == null)
            {
                hash.Add(path, path);
            }
        }

        public bool Find(string path)
        {
            // Exact, case-insensitive match only: a subfolder of a listed path returns false here,
            // which is what FindRoot is for.
            path = path.ToLower();
            if (hash[path] != null)
            {
                return true;
            }
            return false;
        }

        public bool FindRoot(string path)
        {
            path = path.ToLower();
            System.Collections.IDictionaryEnumerator it = hash.GetEnumerator();
            while (it.MoveNext())
            {
                // This is a plain string prefix test. With "c:\data" listed, both "c:\data\x" and
                // "c:\database" return true.
                if (path.StartsWith((string)it.Value))
                {
                    return true;
                }
            }

            return false;
        }

        public string List()
        {
            System.Text.StringBuilder sb = new StringBuilder();

            // Reads the table directly rather than the in-memory set, ordered by the stored path
            // text.
            string Sql = "SELECT * FROM " + Database + " ORDER BY Path";

            using (SQLiteDataReader reader = ExecuteReader(Sql))
            {
                while (reader.Read())
                {
                    this.Date = DateTime.Parse(reader["Date"].ToString());
                    this._Path = reader["Path"].ToString().Replace("/", "\\");

                    // The path is JavaScript-escaped for the quoted argument, then
                    // attribute-encoded because it sits inside the onclick attribute. Clicking X
                    // calls the page's ConfirmDelete with the row Id and that path.
                    sb.Append("[<span style=\"cursor:pointer;color:#0000DD;font-size:12px;text-decoration:underline;\" onclick=\"ConfirmDelete(" + reader["Id"].ToString() + ",'" + HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(Path)) + "')\">X</span>] ");
                    sb.Append("<span style=\"cursor:pointer;color:#DD0000;font-size:12px;text-decoration:underline;\">" + HttpUtility.HtmlEncode(Path) + "</span> ");
                    sb.Append("锁 ");
                    sb.AppendLine("<br>");
                }
                reader.Close();
            }
            return sb.ToString();
        }



        public string FolderParent(string path)
        {
            // Cuts at the last backslash: "c:\windows\system32" gives "c:\windows", and "c:\"
            // gives "c:". With no backslash, LastIndexOf returns -1 and Substring throws
            // ArgumentOutOfRangeException.
            return path.Substring(0, path.LastIndexOf("\\"));
        }

        public string FolderShortName(string path)
        {
            // A path ending in a backslash, such as "c:\", is returned whole. Otherwise the text
            // after the last backslash is returned, and a path with no backslash comes back
            // unchanged because the start index becomes 0.
            if (path.EndsWith("\\"))
            {
                return path;
            }
            else
            {
                return path.Substring(path.LastIndexOf("\\") + 1);
            }
        }


        /// <summary>
        /// 判断是否系统文件夹
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool IsSystemFolder(string path)
        {
            // The path is lower-cased once, so the tests below ignore case. Each test matches a
            // substring anywhere in the path, so "\temp" also matches "d:\templates".
            path = path.Trim().ToLower();

            if (path.Trim().Contains("\\system volume information")) return true;
            if (path.Trim().Contains("\\recycler")) return true;
            if (path.Trim().Contains("\\inetpub")) return true;
            if (path.Trim().Contains("\\360downloads")) return true;
            if (path.Trim().Contains("\\360rec")) return true;
            if (path.Trim().Contains("\\temp")) return true;
            if (path.Trim().Contains("\\wmpub")) return true;
            if (path.Trim().Contains("\\administrator")) return true;
            if (path.Trim().Contains("\\localservice")) return true;
            if (path.Trim().Contains("\\networkservice")) return true;
            if (path.Trim().Contains("\\config.msi")) return true;

            return false;
        }

        /// <summary>
        /// 系统默认文件路径清单
        /// </summary>
        public void SystemDefaultFolders()
        {
            // Creates the table if LoadAll has not, but does not clear it, so repeated calls just
            // meet the duplicate check in ListAppend.
            if (hash == null)
            {
                hash = new Hashtable();
            }

            // Each folder goes through the Path setter, which lower-cases it, and then through the
            // getter into ListAppend. This leaves the instance's Path set to the last folder
            // added. A special folder with no path on the machine comes back as an empty string
            // and is skipped.
            Path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            ListAppend(Path);
            Path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            ListAppend(Path);
            Path = Environment.GetFolderPath(Environment.SpecialFolder.Cookies);
            ListAppend(Path);
            Path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            ListAppend(Path);
            Path = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            ListAppend(Path);
            Path = Environment.GetFolderPath(Environment.SpecialFolder.Favorites);
            ListAppend(Path);
            Path = Environment.GetFolderPath(Environment.SpecialFolder.History);
            ListAppend(Path);
            Path = Environment.GetFolderPath(Environment.SpecialFolder.InternetCache);
            ListAppend(Path);
            Path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            ListAppend(Path);
            Path = Environment.GetFolderPath(Environment.SpecialFolder.MyComputer);
            ListAppend(Path);
            Path = Environment.GetFolderPath(Environment.SpecialFolder.Programs);
            ListAppend(Path);
            Path = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            ListAppend(Path);
            Path = Environment.GetFolderPath(Environment.SpecialFolder.Programs);
            ListAppend(Path);
            Path = Environment.GetFolderPath(Environment.SpecialFolder.Recent);
            ListAppend(Path);
            Path = Environment.GetFolderPath(Environment.SpecialFolder.SendTo);
            ListAppend(Path);
            Path = Environment.GetFolderPath(Environment.SpecialFolder.StartMenu);
            ListAppend(Path);
            Path = Environment.GetFolderPath(Environment.SpecialFolder.Startup);
            ListAppend(Path);
            Path = Environment.GetFolderPath(Environment.SpecialFolder.System);
            ListAppend(Path);
            // Adds the parent of the System folder: "c:\windows\system32" gives "c:\windows", so
            // everything under that directory passes FindRoot.
            Path = FolderParent(Environment.GetFolderPath(Environment.SpecialFolder.System));
            ListAppend(Path);
            Path = Environment.GetFolderPath(Environment.SpecialFolder.Templates);
            ListAppend(Path);
        }
    }
}
