/*
 * Keeps blog and diary entries in the [tblBLOG] SQLite table, with Title and Memo held as DES
 * ciphertext under a key derived from the entry's Date. Every assignment to Date recomputes that
 * key, so Load, List, CryptList and RemoteQuery assign Date from each row before Title or Memo is
 * read, and the getters then decrypt with that row's key. Entries with Group 1 are private:
 * reading their Title needs the DOCSHARER_START session value, and GetMemo also checks a supplied
 * hash and the stored Checkcode. Save writes the Checkcode from the current Onlines item's Mac
 * plus the date, and Delete also clears the entry's BlogMemo rows. The list methods reuse this one
 * instance as a row cursor, overwriting its fields for each row.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Text;
using DocSharer.Web.Basic;

namespace DocSharer.Web.Entity
{
    public class Blogs : SQLiteBlogHelper
    {
        /// <summary>
        /// Bracketed table name, spliced into every statement below.
        /// </summary>
        private static string Database = "[tblBLOG]";

        public Blogs()
        {
            Date = _Date; //密钥与保存的日期取自同一时刻
        }

        private int _Id;
        public int Id
        {
            get
            {
                return _Id;
            }
            set
            {
                _Id = value;
            }
        }

        //group == 0 匿名，是一个公开的博客
        //group > 0 加密，是一个只有创建者才可以操作的日记本
        private int _Group;
        public int Group
        {
            get
            {
                return _Group;
            }
            set
            {
                _Group = value;
            }
        }

        //防止用异种数据库破解的数据，如果两种数据不符，本条数据无效
        private string _Checkcode = "";
        public string Checkcode
        {
            get
            {
                return _Checkcode;
            }
            set
            {
                _Checkcode = value;
            }
        }
        /// <summary>
        /// Key for Title and Memo. Its initial value is replaced when the constructor runs the Date
        /// setter, and each later Date assignment replaces it again, so the key always follows
        /// Date.
        /// </summary>
        string CryptString = SQLiteBase.PrinterName(DateTime.Now.ToString(timePattern));

        private string _Title = "";
        public string Title
        {
            get
            {
                // Only Group 1 is gated. Group 0 titles always decrypt, while a Group 1 title with
                // no DOCSHARER_START session value yields the placeholder instead of plaintext.
                if (this.Group == 1
                    && HttpContext.Current.Session["DOCSHARER_START"] == null)
                { //未登陆状态，不能遍历已加密的日记本
                    return "无效";
                }
                return XString.DESDecrypt(_Title, CryptString);
            }
            set
            {
                // Encrypts with the key current at that moment, so Date must already hold its
                // final value; changing Date afterwards leaves _Title encrypted under the old key.
                _Title = XString.DESEncrypt(value, CryptString);
            }
        }

        private string _Memo = "";
        /// <summary>
        /// Write-only: the stored text can only be read back through GetMemo, which applies the
        /// Group 1 checks.
        /// </summary>
        public string Memo
        {
            set
            {
                _Memo = XString.DESEncrypt(value, CryptString);
            }
        }
        //防止无密码用户访问
        public string GetMemo(string md5)
        {
            // The checks run in order and each failure returns its own marker, so the caller can
            // tell which one stopped it; Group 0 entries skip all three.
            if (this.Group == 1)
            {
                if (HttpContext.Current.Session["DOCSHARER_START"] == null)
                { //未登陆状态，不能遍历已加密的日记本
                    return "无效1";
                }
                if (md5 != XString.MD5("内网博客"))
                { //未登陆状态，不能遍历已加密的日记本
                    return "无效2";
                }
                Onlines o = new Onlines();
                // Recomputes the hash the same way Save did, from the current online item's Mac
                // and the entry date, so it matches only when that Mac equals the one used at save
                // time.
                if (this.Checkcode != XString.MD5(o.Item.Mac + this.Date.ToString(timePattern)))
                {//防盗码不符，日志数据来源不同
                    return "无效3";
                }
            }
            // Decrypts with the key derived from Date, which Load set from the row.
            return XString.DESDecrypt(_Memo, CryptString);
        }
        
        private string _Repeater = "";
        public string Repeater
        {
            get
            {
                return _Repeater;
            }
            set
            {
                _Repeater = value;
            }
        }

        private DateTime _Date = DateTime.Now;
        public DateTime Date
        {
            get
            {
                return _Date;
            }
            set
            {
                this._Date = value;
                CryptString = SQLiteBase.PrinterName(this._Date.ToString(timePattern));
            }
        }
        public void Save()
        {
            Onlines online = new Onlines();

            StringBuilder strSql = new StringBuilder();
            // Id is not among the inserted columns. Rptime starts at the save time and is what
            // List and CryptList sort on.
            strSql.Append("INSERT INTO " + Database + " ([Group],Title,Memo,CheckCode,Date,Rptime) VALUES (");
            strSql.Append(_Group + ",");
            // Title and Memo go in as the already encrypted field values, not plaintext.
            strSql.Append("'" + this._Title + "',");
            strSql.Append("'" + this._Memo + "',");
            // The check code uses the same Mac plus date formula that GetMemo verifies against.
            strSql.Append("'" + XString.MD5(online.Item.Mac + this.Date.ToString(timePattern)) + "',");
            strSql.Append("'" + this.Date.ToString(timePattern) + "',");
            strSql.Append("'" + DateTime.Now.ToString(timePattern) + "'");
            strSql.Append(")");

            ExecuteSql(strSql.ToString());
        }
        public void Delete()
        {
            // Ids of zero or below mean no stored row, so nothing is deleted.
            if (this._Id <= 0)
            {
                return;
            }
            
            string sql = "";
            sql += "DELETE FROM " + Database + " ";
            sql += "WHERE id=" + this._Id;
            ExecuteSql(sql);
            // Removes the entry's dependent memo rows after the entry row itself.
            BlogMemo bm = new BlogMemo();
            bm.DeleteAllOfBlog(this._Id);
        }
        public void Load()
        {
            if (this._Id <= 0)
            {
                return;
            }
            string sql = "SELECT * FROM " + Database + " WHERE id=" + this._Id;
            SQLiteDataReader dr = ExecuteReader(sql);
            try
            {
                if (dr.Read())
                {
                    // Date goes through its setter first so the key is rebuilt for this row. The
                    // other fields are assigned to their backing fields, so the ciphertext is kept
                    // as stored rather than encrypted again by the setters.
                    this.Date = DateTime.Parse(dr["Date"].ToString());
                    this._Id = int.Parse(dr["id"].ToString());
                    this._Group = int.Parse(dr["Group"].ToString());
                    this._Title = dr["Title"].ToString();
                    this._Memo = dr["Memo"].ToString();
                    this._Checkcode = dr["Checkcode"].ToString();
                }
            }
            finally
            {
                // The reader is closed even when parsing a column throws.
                dr.Close();
            }
        }
        public void Update()
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("UPDATE " + Database + " ");
            // Touches only Repeater and Rptime. Single quotes are doubled for the SQL literal and
            // null becomes empty. Bumping Rptime moves the entry to the top of List and CryptList.
            strSql.Append("SET Repeater='" + (this._Repeater ?? "").Replace("'", "''") + "',");
            strSql.Append("Rptime='" + DateTime.Now.ToString(timePattern) + "' ");
            strSql.Append("WHERE id=" + this._Id + ";");

            ExecuteSql(strSql.ToString());
        }		
	
        public string List()
        {
            StringBuilder myBuf = new StringBuilder();
            //匿名博客
            string sql = "SELECT * FROM " + Database + " WHERE [Group]=0 ORDER BY Rptime DESC LIMIT 100;";
            SQLiteDataReader dr = ExecuteReader(sql);
            // k starts at 1 and rises once per row, so k == 1 after the loop means the query
            // returned nothing and the introduction text is shown instead.
            int k = 1;
            try
            {
                while (dr.Read())
                {
                    // Date is set before Title is read so each row decrypts with its own key.
                    this.Date = DateTime.Parse(dr["Date"].ToString());
                    this._Id = int.Parse(dr["Id"].ToString());
                    this._Title = dr["Title"].ToString();
                    this._Repeater = dr["Repeater"].ToString();

                    string title = this.Title;
                    // The title is JavaScript-escaped for the string literal, then
                    // attribute-encoded because it sits inside the onclick attribute.
                    myBuf.Append("[<span style=\"cursor:pointer;color:#0000DD;text-decoration:underline;\" onclick=\"ConfirmDelete(" + Id + ",'" + HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(title)) + "')\">X</span>] ");
                    myBuf.Append("<a href=\"/desk/blogShow.aspx?id=" + Id + "\" style=\"font-size:16px;\">" + HttpUtility.HtmlEncode(title) + "</a> ");
                    if (Repeater.Length > 0)
                    {
                        myBuf.Append("{" + HttpUtility.HtmlEncode(Repeater) + "} ");
                    }
                    // Marks entries dated within the last hour: a Date of 10:30 read at 11:00 is
                    // later than 10:00 and gets the marker.
                    if (this.Date > DateTime.Now.AddHours(-1))
                    {
                        myBuf.Append("[新] ");
                    }
                    myBuf.Append("(" + this.Date.ToString(shortPattern) + ") ");
                    myBuf.AppendLine("<br>");
                    k++;
                }
            }
            finally
            {
                dr.Close();
            }

            if (k == 1)
            {
                myBuf.AppendLine("内网博客是企业内部员工交流的好工具；<br>");
                myBuf.AppendLine("<br>");
                myBuf.AppendLine("安全：密码数据仅保存企业内的电脑；<br>");
                myBuf.AppendLine("加密：密码数据被加密传输；<br>");
                myBuf.AppendLine("<br>");
                myBuf.AppendLine("点击[<a href=\"blog.aspx\">+</a>]创建博客。");
            }

            return myBuf.ToString();
        }

        public string CryptList()
        {
            StringBuilder myBuf = new StringBuilder();
            //加密博客
            string sql = "SELECT * FROM " + Database + " WHERE [Group]=1 ORDER BY Rptime DESC LIMIT 100;";
            SQLiteDataReader dr = ExecuteReader(sql);
            int k = 1;
            try
            {
                while (dr.Read())
                {
                    this.Date = DateTime.Parse(dr["Date"].ToString());
                    this._Id = int.Parse(dr["Id"].ToString());
                    // Group is loaded here so the Title getter applies the Group 1 session check
                    // to every row.
                    this._Group = int.Parse(dr["Group"].ToString());
                    this._Title = dr["Title"].ToString();
                    this._Repeater = dr["Repeater"].ToString();

                    string title = this.Title;
                    myBuf.Append("[<span style=\"cursor:pointer;color:#0000DD;text-decoration:underline;\" onclick=\"ConfirmDelete(" + Id + ",'" + HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(title)) + "')\">X</span>] ");
                    myBuf.Append("<a href=\"/desk/blogShow.aspx?id=" + Id + "\" style=\"font-size:16px;\">" + HttpUtility.HtmlEncode(title) + "</a> ");
                    if (this.Date > DateTime.Now.AddHours(-1))
                    {
                        myBuf.Append(" [新]");
                    }
                    myBuf.Append("(" + this.Date.ToString(shortPattern) + ") ");
                    myBuf.AppendLine("<br>");
                    k++;
                }
            }
            finally
            {
                dr.Close();
            }

            if (k == 1)
            {
                myBuf.AppendLine("私密日记本记录心得，刻画情感；<br>");
                myBuf.AppendLine("<br>");
                myBuf.AppendLine("安全：密码数据仅保存你的电脑，他人无法获知；<br>");
                myBuf.AppendLine("加密：密码数据被多次加密，每次打开验证身份；<br>");
                myBuf.AppendLine("<br>");
                myBuf.AppendLine("点击[<a href=\"blog.aspx?group=1\">+</a>]创建新日记。");
            }

            return myBuf.ToString();
        }
        
        public string RemoteQuery(string http, int start)
        {
            StringBuilder myBuf = new StringBuilder();
            // Pages public entries by id: rows with id above start, ascending, ten at a time, so
            // passing the last id returned fetches the next batch.
            string sql = "SELECT * FROM " + Database + " WHERE id>" + start
                       + " AND [Group]=0 ORDER BY id LIMIT 10;";
            SQLiteDataReader dr = ExecuteReader(sql);
            try
            {
                while (dr.Read())
                {                
                    this.Date = DateTime.Parse(dr["Date"].ToString());
                    this._Id = int.Parse(dr["Id"].ToString());
                    this._Title = dr["Title"].ToString();
                    this._Repeater = dr["Repeater"].ToString();

                    string Url = http + "/desk/blogshow.aspx?id=" + this.Id;
                    // Each row becomes one line: the word BLOG, the id, then the URL and the title
                    // each encrypted with remoteString, separated by spaces.
                    myBuf.Append("BLOG ");
                    myBuf.Append(this.Id + " ");
                    myBuf.Append(XString.DESEncrypt(Url, remoteString) + " ");
                    myBuf.Append(XString.DESEncrypt(Title, remoteString) + " ");
                    myBuf.AppendLine("");
                }
            }
            finally
            {
                dr.Close();
            }
                  
            return myBuf.ToString();
        }
    }
}
