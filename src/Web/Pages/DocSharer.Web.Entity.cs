/*
 * Serves a set of local desk pages and the SQLite-backed records behind them: saved website links,
 * keyword-tagged URL submissions through Robots, password vault entries and blog replies. Several
 * pages first check Onlines.IsLocalRegist and redirect to the registration page otherwise. They
 * then read query or form fields, fill an entity, call Save, Delete or List, and either redirect
 * or expose the resulting HTML. The entity classes build their SQL text by hand and map reader
 * rows back into private fields. PasswordCrypter and BlogMemo derive their encryption key from the
 * record's Date, so Date has to be set before the encrypted properties are written or read.
 */
using System;
using System.Text;
using System.Data.SQLite;
using System.Web;
using DocSharer.Web.Basic;
using DocSharer.Web.Entity;

namespace DocSharer.Web.Pages
{
    /// <summary>
    /// Lists Robots records, and handles a delete command given as cmd=delete with a numeric id
    /// before it builds the list.
    /// </summary>
    public class _Desk_RobotList : System.Web.UI.Page
    {

        protected void Page_Load(object sender, EventArgs e)
        {
            Onlines olStart = new Onlines();
            // Response.Redirect with a single argument ends the response, so the rest of Page_Load
            // runs only for a locally registered user.
            if (!olStart.IsLocalRegist)
            {
                Response.Redirect("/desk/Regist.aspx");
            }

            Robots robot = new Robots();

            #region 根据请求参数执行对应的命令
            if (Request.QueryString["cmd"] != null &&
                Request.QueryString["cmd"].ToString() == "delete" &&
                Request.QueryString["id"] != null)
            {
                // Int32.Parse throws on a non-numeric id, so only a well-formed integer reaches
                // Delete.
                int id = Int32.Parse(Request.QueryString["id"].ToString());
                robot.Id = id;
                robot.Delete();
            }
            #endregion

            // The list is built after any delete, so it reflects the removal made in the same
            // request.
            PageBuffer = robot.List();
        }

        /// <summary>
        /// Holds the HTML returned by Robots.List; it stays empty if Page_Load never reaches that
        /// call.
        /// </summary>
        public string PageBuffer = "";
    }
}
namespace DocSharer.Web.Pages
{
    public class _Desk_Robot : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            Onlines olStart = new Onlines();
            if (!olStart.IsLocalRegist)
            {
                Response.Redirect("/desk/Regist.aspx");
            }

            #region 提交时的关键字及标题
            // http
            string url = "";
            if (Request.Form["Url"] != null)
            {
                url = Request.Form["Url"].ToString().Trim();
            }

            // keywords
            string keywords = "";
            if (Request.Form["Keyword"] != null)
            {
                keywords = Request.Form["Keyword"].ToString().Trim();
            }
            // The cleaned keywords can end up empty, in which case nothing below is saved and no
            // redirect happens.
            keywords = XString.PureSearchText(keywords);
            #endregion

            #region 按请求存储网址
            if (url.Length > 0 &&
                keywords.Length > 0)
            {
                Robots robot = new Robots();
                robot.Keywords = keywords;

                // The Url field may hold one URL per line; splitting on '\n' leaves any '\r',
                // which the Trim calls below remove.
                string[] lines = url.Split('\n');
                foreach (string line in lines)
                {
                    if (line.Trim().ToLower().StartsWith("http://"))
                    {
                        robot.Url = line.Trim();
                        robot.Save();
                    }
                }

                // Redirects even when no line qualified.
                Response.Redirect("/desk/robotList.aspx");
            }
            #endregion
        }
    }
}
namespace DocSharer.Web.Entity
{
	#region Websites
	/// <summary>
	/// Saved website links in tblSITES; one instance serves as a scratch row that Load, List and
	/// RemoteQuery overwrite field by field.
	/// </summary>
	public class Websites : SQLiteHelper
	{
		/// <summary>
		/// Bracketed table name, concatenated into every statement below.
		/// </summary>
		private static string Database = "[tblSITES]";

		private int _Id;
		private int _Style;
		private string _Title = "";
		private string _Url = "";
		private string _Creator = "";
		private DateTime _Date = DateTime.Now;

		public Websites()
		{
		}

		public int Id
		{
			set { _Id = value; }
			get { return _Id; }
		}
		public int Style
		{
			set { _Style = value; }
			get { return _Style; }
		}
		public string Title
		{
			// Values are stored through UnmarkHtml and returned through RemarkHtml, so a private
			// field and its public property can differ; Save writes the private fields but takes
			// the checksum from the public Url.
			set { _Title = SQLiteBase.UnmarkHtml(value); }
			get { return SQLiteBase.RemarkHtml(_Title); }
		}
		public string Url
		{
			// Urls are lowercased before storage, so submissions that differ only in case give the
			// same stored value and the same checksum.
			set { _Url = SQLiteBase.UnmarkHtml(value.ToLower()); }
			get { return SQLiteBase.RemarkHtml(_Url); }
		}
		public string Creator
		{
			set { _Creator = SQLiteBase.UnmarkHtml(value); }
			get { return SQLiteBase.RemarkHtml(_Creator); }
		}
		public DateTime Date
		{
			set { _Date = value; }
			get { return _Date; }
		}

		/// <summary>
		/// Inserts the current fields as a new row, unless a row with the same Url checksum already
		/// exists, in which case the call does nothing.
		/// </summary>
		public void Save()
		{
			if (Exists(Url))
			{
				return ;
			}

			StringBuilder buffer = new StringBuilder();
			buffer.Append("INSERT INTO " + Database + " (Style,Title,Url,Checksum,Creator,Date) VALUES (");
			buffer.Append("" + _Style + ",");
			// Single quotes are doubled so text values stay inside their SQL string literals;
			// Style and the checksum are appended unquoted.
			buffer.Append(  "'" + _Title.Replace("'", "''") + "',");
			buffer.Append(  "'" + _Url.Replace("'", "''") + "',");
			buffer.Append(CheckSum.Value(Url) + ",");
			buffer.Append(  "'" + _Creator.Replace("'", "''") + "',");
			// Date is written with timePattern, and Load and List later read it back with
			// DateTime.Parse.
			buffer.Append(  "'" + Date.ToString(SQLiteBase.timePattern) + "'");
			buffer.Append(")");

			ExecuteSql(buffer.ToString());
		}

		/// <summary>
		/// Looks up a row by the checksum of this instance's Url property; any returned row counts
		/// as a duplicate.
		/// </summary>
		private bool Exists(string url)
		{
			string strSql = "SELECT * FROM " + Database + " WHERE Checksum=" + CheckSum.Value(Url);

			using (SQLiteDataReader sdr = ExecuteReader(strSql))
			{
				if (sdr.Read())
				{
					sdr.Close();
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Does nothing for an Id of zero or less, so an instance whose Id was never set issues no
		/// DELETE.
		/// </summary>
		public void Delete()
		{
			if (_Id <= 0)
			{
				return ;
			}

			string strSql = "";
			strSql += "DELETE FROM " + Database + " ";
			strSql += "WHERE id=" + _Id;
			ExecuteSql(strSql);
		}

		/// <summary>
		/// Loads one row by id and counts the view by incrementing Show before the SELECT. For an
		/// id with no row, both statements match nothing and the fields keep their previous values.
		/// </summary>
		public void Load(int id)
		{
			if (id <= 0)
			{
				return ;
			}

			#region 更新读取次数
			string strSql = "UPDATE " + Database + " SET Show=Show+1 WHERE id=" + id;
            ExecuteSql(strSql);
            #endregion

            #region 读取记录

            strSql = "SELECT * FROM " + Database + " WHERE id=" + id;
            using (SQLiteDataReader sdr = ExecuteReader(strSql))
			{
				if (sdr.Read())
				{
					// Date goes through its setter, while Title and Url are assigned to the
					// private fields directly, bypassing UnmarkHtml, and are later read through
					// RemarkHtml.
					Date = DateTime.Parse(sdr["Date"].ToString());
					_Id = Int32.Parse(sdr["id"].ToString());
					_Title = sdr["Title"].ToString();
					_Url = sdr["Url"].ToString();
				}
			}
			#endregion
		}

		/// <summary>
		/// Builds an HTML table of all sites ordered by Show, highest first, and returns a help
		/// text instead when there are no rows.
		/// </summary>
		public string List()
		{
			StringBuilder buffer = new StringBuilder();
			buffer.AppendLine(@"<table id=""friendList"" width=""100%"" cellpadding=""0"" cellpadding=""0"" border=""0"" bordercolor=""#3368AA"" style=""border-collapse:collapse;"">");

			string strSql = "SELECT * FROM " + Database + " ORDER BY Show DESC";
			// i starts at 1 and is bumped once per row, so i == 1 after the loop means no rows
			// were read.
			int i = 1;

            using (SQLiteDataReader sdr = ExecuteReader(strSql))
            {
                while (sdr.Read())
                {
                    Date = DateTime.Parse(sdr["Date"].ToString());
                    _Id = Int32.Parse(sdr["id"].ToString());
                    _Style = Int32.Parse(sdr["Style"].ToString());
                    _Title = sdr["Title"].ToString();
                    _Url = sdr["Url"].ToString();
                    _Creator = sdr["Creator"].ToString();

                    buffer.AppendLine(@"<tr id=""trFriends"">");
                    buffer.AppendLine(@"<td>");
                    // The hidden input carries the title with '#' removed, followed by
                    // Chinese.FirstLetter of that same text.
                    buffer.AppendLine(@"<input type=""hidden"" id=""tdFriends"" value=""" + XString.PureText(Title.Replace("#", "")) + " " + Chinese.FirstLetter(XString.PureText(Title.Replace("#", ""))) + @""">");
                    buffer.AppendLine(Date.ToString(SQLiteBase.datePattern) + " ");
                    buffer.AppendLine(@"[<span style=""cursor:pointer;color:#0000DD;text-decoration:underline;"" onclick=""ConfirmDelete(" + _Id + @",'" + XString.PureText(Title) + @"')"">X</span>] ");
                    // The link goes to WebsiteGo.aspx by id rather than straight to the Url; the
                    // shown title has '#' turned into spaces and is cut by XString.Trunc at 80.
                    buffer.AppendLine(@"<a href=""/desk/WebsiteGo.aspx?id=" + Id + @""">" + XString.Trunc(Title.Replace("#", " "), 80) + "</a>");
                    // Creator is shown only for Style 0 rows that have one, and _Desk_Website
                    // saves its rows with Style 0.
                    if (Style == 0 && Creator.Length > 0)
                    {
                        buffer.Append(" [" + Creator + "]");
                    }
                    // Marks rows whose Date falls within the last hour; for example, a row dated
                    // 10:20 is marked until 11:20 server time.
                    if (Date > DateTime.Now.AddHours(-1))
                    {
                        buffer.Append(" [新]");
                    }
                    buffer.AppendLine("</td>");
                    buffer.AppendLine("</tr>");

                    i++;
                }
            }

			buffer.AppendLine("</table>");
			// With no rows, the table markup built so far is discarded and replaced by the help
			// text and a link to website.aspx.
			if (i == 1)
			{
				buffer.Remove(0, buffer.Length);
				buffer.AppendLine("多谢啦！保存您自己或同事推荐的网址；<br>");
				buffer.AppendLine("<br>");
				buffer.AppendLine("安全：信息仅保存于内网<br>");
				buffer.AppendLine("简便：同事推荐的网址自动保存于您的电脑<br>");
				buffer.AppendLine("<br>");

				buffer.AppendLine("点击[<a href=\"website.aspx\" target=\"_self\">+</a>]保存新网址...<br>");
			}

			return buffer.ToString();
		}

		/// <summary>
		/// Returns one line per Style 0 site whose id is greater than start, in id order, as
		/// WEBSITE followed by id, title and url. Title and url are DES-encrypted under
		/// remoteString. Passing the last id already received returns only later rows.
		/// </summary>
		public string RemoteQuery(int start)
		{
			StringBuilder buffer = new StringBuilder();

			string strSql = "SELECT * FROM " + Database + " WHERE Style=0 AND id>" + start + " ORDER BY id";
            using (SQLiteDataReader sdr = ExecuteReader(strSql))
            {
                while (sdr.Read())
                {
                    Date = DateTime.Parse(sdr["Date"].ToString());
                    _Id = Int32.Parse(sdr["Id"].ToString());
                    _Title = sdr["Title"].ToString();
                    _Url = sdr["Url"].ToString();

                    buffer.Append("WEBSITE ");
                    buffer.Append(Id + " ");
                    buffer.Append(XString.DESEncrypt(Title, SQLiteBase.remoteString) + " ");
                    buffer.Append(XString.DESEncrypt(Url, SQLiteBase.remoteString) + " ");
                    buffer.AppendLine("");
                }
            }

			return buffer.ToString();
		}
	}
	#endregion
}

namespace DocSharer.Web.Pages
{
    /// <summary>
    /// Saves one posted link as a Style 0 Websites row credited to the local user, then redirects
    /// to the list.
    /// </summary>
    public class _Desk_Website : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            Onlines olStart = new Onlines();
            if (!olStart.IsLocalRegist)
            {
                Response.Redirect("/desk/Regist.aspx");
            }

            #region 提交时的关键字及标题
            // Starts as "?", so a post without a Title field keeps that placeholder; a Title that
            // is present but blank falls back to the Url below.
            string title = "?";
            if (Request.Form["Title"] != null)
            {
                title = Request.Form["Title"].ToString().Trim();
            }

            // Url
            string url = "";
            if (Request.Form["Url"] != null)
            {
                url = Request.Form["Url"].ToString().Trim().ToLower();
            }

            // Title
            if (title.Length < 1)
            {
                title = url;
            }
            #endregion

            #region 按请求存储网址
            if (title.Length > 0 &&
                url.Length > 7 && url.StartsWith("http://"))
            {
                Websites site = new Websites();
                site.Style = 0;
                site.Title = title;
                site.Url = url;
                site.Creator = olStart.Item.Name;
                // Save skips a duplicate Url without error, and the redirect happens either way.
                site.Save();

                Response.Redirect("/desk/WebsiteList.aspx");
            }
            #endregion
        }
    }
}
namespace DocSharer.Web.Pages
{
    /// <summary>
    /// Writes a complete standalone HTML page around SearchEngine.SearchLan for query q and page
    /// number page, instead of using the page's own markup.
    /// </summary>
    public class _Desk_SearchFinger : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            string status = "";
            if (Request.QueryString["m"] != null)
            {
                status = (Request.QueryString["m"].ToString());
            }

            string field = "";
            if (Request.QueryString["f"] != null)
            {
                field = (Request.QueryString["f"].ToString());
            }

            string key = "";
            if (Request.QueryString["q"] != null)
            {
                key = (Request.QueryString["q"].ToString());
                // The search text is cleaned with PureSearchText; without q, key stays empty and
                // SearchLan receives an empty query.
                key = XString.PureSearchText(key);
                field = "(" + key + ")";
            }

            int page = 1;
            if (Request.QueryString["page"] != null)
            {
                // A missing page value means page 1; a non-numeric one makes Int32.Parse throw.
                page = Int32.Parse(Request.QueryString["page"].ToString());
            }

            // Clearing first drops anything already buffered, so only this handmade document is
            // sent; the GB2312 charset agrees with the meta tag below.
            Response.Clear();
            Response.Charset = "GB2312";

            StringBuilder buffer = new StringBuilder();
            buffer.AppendLine("<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">");
            buffer.AppendLine("<html xmlns=\"http://www.w3.org/1999/xhtml\">");
            buffer.AppendLine("<head>");
            buffer.AppendLine("<title>多谢啦！搜索！</title>");
            buffer.AppendLine("<meta http-equiv=\"content-type\" content=\"text/html; charset=GB2312\" />");
            buffer.AppendLine("<meta http-equiv=\"content-language\" content=\"zh-cn\" />");
            // 添加样式
            buffer.AppendLine("<style>");
            buffer.AppendLine("body { background-color:#EFEFEC; }");
            buffer.AppendLine("#tabSearch td { padding:0px; }");
            buffer.AppendLine("#words { cursor:pointer;color:#0000FF;text-decoration: underline; }");
            buffer.AppendLine("#searchResult a { font-size:16px;color:#0000FF; }");
            buffer.AppendLine("#searchHistory a { font-size:12px;color:#9A0000; }");
            buffer.AppendLine("</style>");
            buffer.AppendLine("</head>");

            buffer.AppendLine("<body>");
            buffer.AppendLine(@"<div id=""searchResult"">");
            buffer.AppendLine(@"<script language=""javascript"" src=""/common/basic.js""></script>");
            buffer.AppendLine(@"<script language=""javascript"" src=""/common/search.js""></script>");
            SearchEngine engine = new SearchEngine();
            buffer.AppendLine(engine.SearchLan(key, page));
            buffer.AppendLine("</div>");
            buffer.AppendLine("</body>");
            buffer.AppendLine("</html>");

            Response.Write(buffer.ToString());
            // Response.End stops page processing here, so the page's own markup is not appended.
            Response.End();
        }
    }
}
namespace DocSharer.Web.Pages
{
    /// <summary>
    /// Protects or unprotects a directory through XDirectory; callers that are not locally
    /// registered get an empty response.
    /// </summary>
    public class _Desk_Ajax_Path : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            Onlines onlines = new Onlines();

            // 仅本机可以设置或者取消目录保护
            if (!onlines.IsLocalRegist)
            {
                return;
            }

            // 加载目录结构
            XDirectory xdir = new XDirectory();

            // 目录保护
            string dir = "";
            // p is checked before xp, so a request that carries both only protects and never
            // reaches the removal branch.
            if (Request.QueryString["p"] != null)
            {
                dir = Request.QueryString["p"].ToString();
                xdir.Path = dir;
                xdir.Save();
                // The directory comes straight from the query string, so it is HTML-encoded before
                // being echoed.
                Response.Write("目录" + HttpUtility.HtmlEncode(dir) + "保护成功！");
                return;
            }

            // 取消目录保护
            if (Request.QueryString["xp"] != null)
            {
                dir = Request.QueryString["xp"].ToString();
                xdir.Delete(dir);
                Response.Write("目录" + HttpUtility.HtmlEncode(dir) + "取消保护成功！");
                return;
            }
        }
    }
}
namespace DocSharer.Web.Entity
{

    #region PasswordCrypter
    /// <summary>
    /// Password vault rows in tblCRYPTION whose Title and Password are DES-encrypted with keys
    /// derived from the row's Date, so decoding needs Date set to the stored value first.
    /// </summary>
    public class PasswordCrypter : SQLiteHelper
    {
        private static string Database = "[tblCRYPTION]";

        /// <summary>
        /// Counts calls to the Id setter; GetPassword releases the password only when this is
        /// exactly 2.
        /// </summary>
        private int ReadTime;
        private int _Id;
        /// <summary>
        /// CryptString comes from PrinterName applied to the formatted Date, and CryptString_Second
        /// swaps its first two four-character blocks, so "ABCDEFGH" gives "EFGHABCD".
        /// </summary>
        private string CryptString = "";
        private string CryptString_Second = "";
        private string _Title = "";
        private string _Checkcode = "";
        private string _Password = "";
        private DateTime _Date = DateTime.Now;

        public PasswordCrypter()
        {
            // The keys are derived here from construction time and again whenever Date is set;
            // Substring(4, 4) throws unless PrinterName returns at least 8 characters.
            CryptString = SQLiteBase.PrinterName(_Date.ToString(SQLiteBase.timePattern));
            CryptString_Second = CryptString.Substring(4, 4) + CryptString.Substring(0, 4);
        }

        public int Id
        {
            set { _Id = value; ReadTime++; }
            get { return _Id; }
        }
        public string Title
        {
            // Encrypts with the key current at the time of the call, so Date must already hold the
            // record's date.
            set { _Title = XString.DESEncrypt(value, CryptString); }
            get
            {
                // Without the DOCSHARER_START session value, the getter returns a fixed text
                // instead of decrypting.
                if (HttpContext.Current.Session["DOCSHARER_START"] == null)
                {
                    return "无效";
                }
                return XString.DESDecrypt(_Title, CryptString);
            }
        }
        public string Checkcode
        {
            set { _Checkcode = value; }
            get { return _Checkcode; }
        }
        public string Password
        {
            // Write-only: the value is encrypted twice, first with CryptString and then with
            // CryptString_Second, and GetPassword undoes the layers in reverse order.
            set
            {
                _Password = XString.DESEncrypt(value, CryptString);
                _Password = XString.DESEncrypt(_Password, CryptString_Second);
            }
        }
        /// <summary>
        /// Returns the plain password only after four checks pass in turn, each failure returning
        /// its own numbered marker. The Id setter must have run exactly twice, md5 must equal the
        /// MD5 of a fixed phrase, the session value must be present, and Checkcode must match the
        /// MD5 of the local Mac plus the formatted Date.
        /// </summary>
        public string GetPassword(string md5)
        {
            if (ReadTime != 2)
            {
                return "无效1";
            }

            if (md5 != XString.MD5("验证码错误"))
            {
                return "无效2";
            }

            if (HttpContext.Current.Session["DOCSHARER_START"] == null)
            {
                return "无效3";
            }
            Onlines olStart = new Onlines();
            // Checkcode comes from the row while the Mac comes from the current machine, so a row
            // saved under another Mac or date fails here.
            if (Checkcode != XString.MD5(olStart.Item.Mac + Date.ToString(SQLiteBase.timePattern)))
            {
                return "无效4";
            }

            string OriginalPwd = XString.DESDecrypt(_Password, CryptString_Second);
            OriginalPwd = XString.DESDecrypt(OriginalPwd, CryptString);

            return OriginalPwd;
        }
        public DateTime Date
        {
            set
            {
                _Date = value;
                CryptString = SQLiteBase.PrinterName(_Date.ToString(SQLiteBase.timePattern)); 
                CryptString_Second = CryptString.Substring(4, 4) + CryptString.Substring(0, 4);
            }
            get { return _Date; }
        }

        /// <summary>
        /// Writes the already encrypted _Title and _Password unchanged, and computes Checkcode from
        /// the local Mac and _Date by the same formula GetPassword checks.
        /// </summary>
        public void Save()
        {
            Onlines olStart = new Onlines();

            StringBuilder buffer = new StringBuilder();
            buffer.Append("INSERT INTO " + Database + " (Title,Password,Checkcode,Date) VALUES (");
            buffer.Append(  "'" +                  _Title + "',");
            buffer.Append(  "'" +               _Password + "',");
            buffer.Append(  "'" + XString.MD5(olStart.Item.Mac + _Date.ToString(SQLiteBase.timePattern)) + "',");
            buffer.Append(  "'" +                _Date.ToString(SQLiteBase.timePattern) + "'");
            buffer.Append(")");

            ExecuteSql(buffer.ToString());
        }

        public void Delete()
        {
            if (_Id <= 0)
            {
                return ;
            }

            string strSql = "";
            strSql += "DELETE FROM " + Database + " ";
            strSql += "WHERE id=" + _Id;
            ExecuteSql(strSql);
        }

        /// <summary>
        /// Reads the Id getter, so the lookup does not count toward ReadTime. Date is assigned
        /// through its setter first, so the keys match the row before Title or GetPassword decrypt.
        /// </summary>
        public void Load()
        {
            string strSql = "SELECT * FROM " + Database + " WHERE id=" + Id;
            using (SQLiteDataReader sdr = ExecuteReader(strSql))
            {
                if (sdr.Read())
                {
                    Date = DateTime.Parse(sdr["Date"].ToString());
                    _Id = Int32.Parse(sdr["id"].ToString());
                    _Title = sdr["Title"].ToString();
                    _Password = sdr["Password"].ToString();
                    _Checkcode = sdr["Checkcode"].ToString();
                }
            }
        }

        /// <summary>
        /// Lists all rows, newest id first, as lines ending in &lt;br&gt;, each with a delete
        /// control and a clickable title.
        /// </summary>
        public string List()
        {
            StringBuilder buffer = new StringBuilder();

            string strSql = "SELECT * FROM " + Database + " ORDER BY id DESC";
            int i = 1;
            using (SQLiteDataReader sdr = ExecuteReader(strSql))
            {
                while (sdr.Read())
                {
                    // Setting Date for each row re-derives both keys, which the Title getter then
                    // uses for that row.
                    Date = DateTime.Parse(sdr["Date"].ToString());
                    _Id = Int32.Parse(sdr["id"].ToString());
                    _Title = sdr["Title"].ToString();

                    buffer.Append(Date.ToString(SQLiteBase.datePattern) + " ");
                    buffer.Append(@"[<span style=""cursor:pointer;color:#0000DD;text-decoration:underline;"" ");
                    // The title is JavaScript-string encoded and then attribute encoded, because
                    // it sits in a quoted JS literal inside an HTML attribute.
                    buffer.Append(@"onclick=""ConfirmDelete(" + Id + @",'" + HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(Title)) + @"')"" ");
                    buffer.Append(@"onmouseover=""$('help').innerHTML='点击删除密码';"" ");
                    buffer.Append(@"onmouseout=""$('help').innerHTML='';"" >X</span>] ");
                    buffer.Append(@"<span style=""cursor:pointer;color:#6088BB;font-size:20px;text-decoration:underline;"" ");
                    buffer.Append(@"onmouseover=""$('help').innerHTML='点击查看密码';"" ");
                    buffer.Append(@"onmouseout=""$('help').innerHTML='';"" ");
                    // ShowImage receives the id and an MD5 of the id placed on both sides of a
                    // fixed marker; for id 7, the hashed text begins and ends with 7.
                    buffer.Append(@"onclick=""ShowImage(" + Id + @",'" + XString.MD5(Id + "_DOC_SHARER_" + Id) + @"')"">");
                    buffer.Append(@"" + HttpUtility.HtmlEncode(Title) + @"");
                    buffer.Append("</span>");
                    if (Date > DateTime.Now.AddHours(-1))
                    {
                        buffer.Append(" [新]");
                    }
                    buffer.AppendLine("<br>");

                    i++;
                }
            }

            // With no rows, help text and links to the help and creation pages stand in for the
            // list.
            if (i == 1)
            {
                buffer.AppendLine("密码保险箱加密保存常用密码(如邮箱、游戏、银行帐号等)；<br>");
                buffer.AppendLine("<br>");

                buffer.AppendLine("安全：密码数据仅保存你的电脑，他人无法获知；<br>");
                buffer.AppendLine("加密：密码数据被多次加密，每次打开验证身份；<br>");
                buffer.AppendLine("超强：即使您计算机内DocSharer&trade;的文件被拷贝到其他计算机上也无法正确读取；<br>");
                buffer.AppendLine("<br>");

                buffer.AppendLine("点击[<a href=\"/desk/help/password.aspx\" target=\"_blank\">?</a>]了解更多细节...<br>");
                buffer.AppendLine("点击[<a href=\"/desk/password.aspx\">+</a>]创建新帐号。");
            }

            return buffer.ToString();
        }
    }
    #endregion
}

namespace DocSharer.Web.Pages
{
    /// <summary>
    /// Stores an octpus_search config entry with value start and the current time, then sends the
    /// browser to an external search client page.
    /// </summary>
    public class _Desk_Octpus : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            Configs conf = new Configs();
            conf.Date = DateTime.Now;
            conf.ParaName = "octpus_search";
            conf.ParaValue = "start";
            conf.Save();

            Response.Redirect(@"http://www.search-portal.example/client/begin.aspx");
        }
    }
}
namespace DocSharer.Web.Pages
{
    public class _Desk_ChatSay : System.Web.UI.Page
    {
        /// <summary>
        /// Filled from Request["user"], which looks through the query string, form, cookies and
        /// server variables.
        /// </summary>
        public string heMac = "";

        protected void Page_Load(object sender, EventArgs e)
        {
            Onlines olStart = new Onlines();
            if (!olStart.IsLocalRegist)
            {
                Response.Redirect("/desk/Regist.aspx");
            }
            if (Request["user"] != null)
            {
                heMac = Request["user"].ToString();
            }

            string memo = "";
            if (Request.Form["Memo"] != null)
            {
                memo = Request.Form["Memo"].ToString();
            }

            if (heMac.Length > 0 &&
                memo.Length > 0)
            {
                Chats cha = new Chats();
                // heMac must parse as an unsigned 32-bit number; otherwise UInt32.Parse throws
                // before anything is saved.
                cha.Checksum = UInt32.Parse(heMac);
                cha.Memo = memo;
                cha.Sayer = olStart.Item.Name;
                cha.Save();

                // 发送至远端服务器
                Online onl = olStart.FindByChecksum(heMac);
                // If no online peer matches the checksum, the message stays only in the local
                // store.
                if (onl != null)
                {
                    cha.RemoteUpload(onl.Http, olStart.Item.Mac, cha.Sayer, cha.Memo);
                }
            }
        }
    }
}
namespace DocSharer.Web.Entity
{
    #region BlogMemo
    /// <summary>
    /// Blog replies in tblBLOG_MEMO whose Memo and Sayer are DES-encrypted under a key taken from
    /// the reply's Date.
    /// </summary>
    public class BlogMemo : SQLiteBlogHelper
    {
        private static string Database = "[tblBLOG_MEMO]";

        private int _Id;
        private int _IdBlog;
        private string CryptString = SQLiteBase.PrinterName(DateTime.Now.ToString(SQLiteBase.timePattern));
        private string _Memo = "";
        private string _Sayer = "";
        private DateTime _Date = DateTime.Now;

        public BlogMemo()
        {
            // Going through the setter recomputes CryptString from _Date, replacing the key the
            // field initializer took from its own DateTime.Now call.
            Date = _Date; //密钥与保存的日期取自同一时刻
        }

        public int Id
        {
            set { _Id = value; }
            get { return _Id; }
        }
        public int IdBlog
        {
            set { _IdBlog = value; }
            get { return _IdBlog; }
        }
        public string Memo
        {
            // Encrypts with the key of the current Date; setting Date after Memo or Sayer leaves
            // them encrypted under the old key while the getters decrypt with the new one.
            set { _Memo = XString.DESEncrypt(value, CryptString); }
            get { return XString.DESDecrypt(_Memo, CryptString); }
        }
        public string Sayer
        {
            set { _Sayer = XString.DESEncrypt(value, CryptString); }
            get { return XString.DESDecrypt(_Sayer, CryptString); }
        }
        public DateTime Date
        {
            set { _Date = value; CryptString = SQLiteBase.PrinterName(_Date.ToString(SQLiteBase.timePattern)); }
            get { return _Date; }
        }

        /// <summary>
        /// Inserts the already encrypted Sayer and Memo together with the Date their key came from,
        /// then updates the parent Blogs row with the decrypted Sayer as Repeater.
        /// </summary>
        public void Save()
        {
            StringBuilder cmd = new StringBuilder();
            cmd.Append("INSERT INTO " + Database + " ([IdBlog],Sayer,Memo,Date) VALUES (");
            cmd.Append(_IdBlog + ",");
            cmd.Append(  "'" + _Sayer + "',");
            cmd.Append(  "'" + _Memo + "',");
            cmd.Append(  "'" + Date.ToString(SQLiteBase.timePattern) + "'");
            cmd.Append(");");
            ExecuteSql(cmd.ToString());

            // 增加回复时间
            Blogs blog = new Blogs();
            blog.Id = _IdBlog;
            blog.Repeater = Sayer;
            blog.Update();
        }

        /// <summary>
        /// Removes every reply whose IdBlog equals the given blog id.
        /// </summary>
        public void DeleteAllOfBlog(int blog)
        {
            string strSql = "";
            strSql += "DELETE FROM " + Database + " ";
            strSql += "WHERE IdBlog=" + blog;
            ExecuteSql(strSql);
        }

        /// <summary>
        /// Renders all replies of IdBlog in id order; IdBlog must be set first, since its default
        /// of 0 would be queried otherwise.
        /// </summary>
        public string List()
        {
            StringBuilder buffer = new StringBuilder();

            string strSql = "SELECT * FROM " + Database + " WHERE [IdBlog]=" + _IdBlog + " ORDER BY id";
            int i = 1;
            using (SQLiteDataReader sdr = ExecuteReader(strSql))
            {
                while (sdr.Read())
                {
                    // Date is set through its setter before Sayer and Memo are read, so each row
                    // is decrypted with its own key.
                    Date = DateTime.Parse(sdr["Date"].ToString());
                    _Sayer = sdr["Sayer"].ToString();
                    _Memo = sdr["Memo"].ToString();

                    buffer.AppendLine(@"<div style=""border-top:dotted 1px #AAAAAA;border-left:dotted 1px #AAAAAA;padding:10px;margin-bottom:5px;color:#9A0000;"">");
                    buffer.Append("" + HttpUtility.HtmlEncode(Sayer) + " ");
                    buffer.Append(Date.ToString(SQLiteBase.timePattern));
                    // The first three replies get ordinal labels by their position i, not by their
                    // id.
                    if (i == 1)
                    {
                        buffer.Append(" <font color=red>(沙发)</font> ");
                    }
                    if (i == 2)
                    {
                        buffer.Append(" <font color=red>(条凳)</font> ");
                    }
                    if (i == 3)
                    {
                        buffer.Append(" <font color=red>(板凳)</font> ");
                    }
                    buffer.Append("：<br>");
                    // The memo is HTML-encoded before newlines become <br>, so only those inserted
                    // tags reach the page as markup.
                    buffer.Append("<font color=\"#00009A\">" + HttpUtility.HtmlEncode(Memo).Replace("\n", "<br>\n") + "</font> ");

                    buffer.AppendLine(@"</div>");
                    i++;
                }
            }

            return buffer.ToString();
        }
    }
    #endregion
}
