/*
 * Keeps search history records in a SQLite table and renders them as HTML link lists. Each
 * instance is one record whose search words are held only as ciphertext from XString.DESEncrypt,
 * with a key derived from the record's Date, so Date must be set before Words is written or read.
 * Save replaces any row with the same checksum of engine code and words. Load, Top and List read
 * rows back by setting Date first and then the raw ciphertext. Top and List reuse the instance's
 * own fields as a cursor while building links, and SearchPanel emits fixed search form markup.
 */
using System;
using System.Web;
using DocSharer.Web.Basic;
using System.Text;
using System.Data.SQLite;

namespace DocSharer.Web.Entity
{
    // 保存搜索历史
    public class History : SQLiteHelper
    {
        /// <summary>
        /// Bracket-quoted table name, spliced directly into every SQL string below.
        /// </summary>
        private static string Database = "[tblSEARCH]";

        /// <summary>
        /// The field initializers for _Date and CryptString each read the clock separately;
        /// assigning Date through its setter here derives CryptString from exactly the stored
        /// _Date.
        /// </summary>
        public History()
        {
            Date = _Date; //密钥与保存的日期取自同一时刻
        }

        /// <summary>
        /// Row id; it stays 0 until Load finds a row, and Save never fills it in, so Delete does
        /// nothing on a freshly saved instance.
        /// </summary>
        private int _Id = 0;
        public int Id
        {
            get { return _Id; }
            set { _Id = value; }
        }

        /// <summary>
        /// Engine code read by Top and List: 0 and 1 link to the site's own search page, and 2 to 9
        /// link to external search sites; the -1 default matches none of those cases.
        /// </summary>
        private int _From = -1;
        public int From
        {
            get { return _From; }
            set { _From = value; }
        }

        /// <summary>
        /// Recomputed on every read from From concatenated with the decrypted words. For example,
        /// From 2 and Words "abc" pass the string "2abc"; Save uses the result to find and replace
        /// an earlier row for the same engine and words.
        /// </summary>
        public uint Checksum
        {
            get { return CheckSum.Value(From + Words); }
        }

        /// <summary>
        /// Key for the words cipher, derived from the current time in timePattern form; the Date
        /// setter rebuilds it whenever Date changes.
        /// </summary>
        string CryptString = SQLiteBase.PrinterName(System.DateTime.Now.ToString(SQLiteBase.timePattern));
        /// <summary>
        /// Holds ciphertext only; Save writes it as is, and Load, Top and List fill it straight
        /// from the table, bypassing the setter.
        /// </summary>
        private string _Words = "";
        public string Words
        {
            get
            {
                // Decrypts with the key of the current Date, so changing Date after Words was set
                // makes this use a different key from the one that encrypted it.
                return XString.DESDecrypt(_Words, CryptString);
            }
            set
            {
                // Lower-cases before encrypting, so searches that differ only in case share a
                // checksum and replace each other on Save; a null value throws
                // NullReferenceException here.
                _Words = XString.DESEncrypt(value.ToLower(), CryptString);
            }
        }

        DateTime _Date = System.DateTime.Now;
        public DateTime Date
        {
            get { return _Date; }
            set
            {
                _Date = value;
                // Every Date change re-derives the key, which is why the readers below assign Date
                // before _Words.
                CryptString = SQLiteBase.PrinterName(_Date.ToString(SQLiteBase.timePattern));
            }
        }

        /// <summary>
        /// Delete-then-insert keyed on Checksum keeps one row per engine-and-words pair, so
        /// repeating a search moves it to the new Date instead of adding a duplicate.
        /// </summary>
        public void Save()
        {
            StringBuilder sql = new StringBuilder();
            sql.Append("DELETE FROM " + Database + " WHERE CheckSum=" + Checksum + "; ");
            sql.Append("INSERT INTO " + Database + " ([From],Words,Checksum,Date) VALUES (");
            sql.Append(""+_From + ",");
            // Writes the stored ciphertext, not the plain words, so the text reaches the table
            // still encrypted.
            sql.Append("'" + _Words + "',");
            sql.Append((""+Checksum) + ",");
            // The date is stored in timePattern form, the same text the key is built from; readers
            // parse it back and set Date first so the key can be rebuilt.
            sql.Append("'" + Date.ToString(SQLiteBase.timePattern) + "'");
            sql.Append(")");
            ExecuteSql(sql.ToString());
        }
        public void Delete()
        {
            // An id of 0 or less means no row was loaded, so nothing is deleted.
            if (_Id <= 0)
                return;
            string sql = "";
            sql += "DELETE FROM " + Database + " ";
            sql += "WHERE id=" + _Id;
            ExecuteSql(sql);
        }
        public void Load(int id)
        {
            // Non-positive ids are ignored; if no row matches, every field keeps its previous
            // value.
            if (id <= 0)
                return;

            string sql = "SELECT * FROM " + Database + " WHERE id=" + id;
            using (SQLiteDataReader dr = ExecuteReader(sql))
                if (dr.Read())
                {
                    // Date must come before _Words because setting it rebuilds CryptString, which
                    // the Words getter needs to decrypt the stored text.
                    Date = DateTime.Parse(dr["Date"].ToString());
                    _Id = int.Parse(dr["id"].ToString());
                    _From = int.Parse(dr["From"].ToString());
                    _Words = dr["Words"].ToString();
                }
        }

        /// <summary>
        /// Maps an engine code to its label from a comma list of ten names. The trailing comma
        /// gives an eleventh, empty entry, so index 10 returns an empty string, and any index below
        /// 0 or above 10 throws IndexOutOfRangeException.
        /// </summary>
        private string EngineName(int idx)
        {
            string text = "本机,内网,百度,谷歌,搜狗,人民,雅虎,必应,搜搜,章鱼,";
            string[] s = text.Split(',');
            return s[idx];
        }

        /// <summary>
        /// Prepares words for an external engine URL: after escaping the two URL delimiters, it
        /// runs SearchFilter.Execute over the text.
        /// </summary>
        private string GoodWords(string gword)
        {
            // # = %23 在域名或URL中为页面锚
            gword = gword.Replace("#", "%23");
            // ? = %3F 在URL中用于指定参数的开始位置
            gword = gword.Replace("?", "%3F");

            SearchFilter f = new SearchFilter();
            gword = f.Execute(gword);

            return gword;
        }

        /// <summary>
        /// Renders up to the 20 newest rows, newest first, as one labelled link per line.
        /// </summary>
        public string Top()
        {
            StringBuilder buffer = new StringBuilder();

            string sql = "";
            sql = "SELECT * FROM " + Database + " ORDER BY Date DESC LIMIT 20";
            // The loop reuses this instance's Date, _From and _Words as a cursor, so after the
            // call the object holds the last row read, while _Id is left unchanged.
            using (SQLiteDataReader dr = ExecuteReader(sql))
                while (dr.Read())
                {
                    Date = DateTime.Parse(dr["Date"].ToString());
                    _From = int.Parse(dr["From"].ToString());
                    _Words = dr["Words"].ToString();

                    string url = Words;
                    // Only external engines (codes above 1) go through GoodWords and
                    // PureSearchText; for codes 0 and 1 the decrypted words enter the local link
                    // with only attribute encoding.
                    if (From > 1)
                    {
                        url = GoodWords(url);
                        url = XString.PureSearchText(url);
                    }

                    // Link text is cleaned with PureSearchText and HTML-encoded separately from
                    // the URL value.
                    string wd = Words;
                    wd = HttpUtility.HtmlEncode(XString.PureSearchText(wd));
                    switch (From)
                    {
                        case 0:
                            buffer.Append("本机: ");
                            buffer.Append("<a id=\"words\" href=\"/desk/search.aspx?m=local&q=");
                            buffer.Append(HttpUtility.HtmlAttributeEncode(url) + "\">" + wd + "</a>");
                            break;
                        case 1:
                            buffer.Append("内网: ");
                            buffer.Append("<a id=\"words\" href=\"/desk/search.aspx?m=lan&q=");
                            buffer.Append(HttpUtility.HtmlAttributeEncode(url) + "\">" + wd + "</a>");
                            break;
                        case 2:
                            buffer.Append("百度: ");
                            buffer.Append("<a id=\"words\" href=\"http://www.baidu.com/s?wd=");
                            buffer.Append(HttpUtility.HtmlAttributeEncode(url) + "\" target=\"_blank\">" + wd + "</a>");
                            break;
                        case 3:
                            buffer.Append("谷歌: ");
                            buffer.Append("<a id=\"words\" href=\"http://www.google.com.hk/webhp?source=g_cn#hl=zh-CN&source=hp&q=");
                            buffer.Append(HttpUtility.HtmlAttributeEncode(url) + "\" target=\"_blank\">" + wd + "</a>");
                            break;
                        case 4:
                            buffer.Append("搜狗: ");
                            buffer.Append("<a id=\"words\" href=\"http://www.sogou.com/web?query=");
                            buffer.Append(HttpUtility.HtmlAttributeEncode(url) + "\" target=\"_blank\">" + wd + "</a>");
                            break;
                        case 5:
                            buffer.Append("人民: ");
                            buffer.Append("<a id=\"words\" href=\"http://www.jike.com/so?q=");
                            // Codes 5 and 7 ignore url and instead URL-encode the raw decrypted
                            // words, so GoodWords and PureSearchText do not apply to them.
                            buffer.Append(HttpUtility.HtmlAttributeEncode(HttpUtility.UrlEncode(Words)) + "\" target=\"_blank\">" + wd + "</a>");
                            break;
                        case 6:
                            buffer.Append("雅虎: ");
                            buffer.Append("<a id=\"words\" href=\"http://www.yahoo.cn/s?q=");
                            buffer.Append(HttpUtility.HtmlAttributeEncode(url) + "\" target=\"_blank\">" + wd + "</a>");
                            break;
                        case 7:
                            buffer.Append("必应: ");
                            buffer.Append("<a id=\"words\" href=\"http://cn.bing.com/search?q=");
                            buffer.Append(HttpUtility.HtmlAttributeEncode(HttpUtility.UrlEncode(Words)) + "\" target=\"_blank\">" + wd + "</a>");
                            break;
                        case 8:
                            buffer.Append("搜搜: ");
                            buffer.Append("<a id=\"words\" href=\"http://www.soso.com/q?pid=s.idx&w=");
                            buffer.Append(HttpUtility.HtmlAttributeEncode(url) + "\" target=\"_blank\">" + wd + "</a>");
                            break;
                        case 9:
                            buffer.Append("章鱼: ");
                            buffer.Append("<a id=\"words\" href=\"http://www.70018.com/search/?q=");
                            buffer.Append(HttpUtility.HtmlAttributeEncode(url) + "\" target=\"_blank\">" + wd + "</a>");
                            break;
                    }
                    // A code outside 0 to 9 skips the switch and emits only this line break.
                    buffer.AppendLine("<br>");
                }

            return buffer.ToString();
        }

        /// <summary>
        /// Groups all rows by engine code, newest first inside each group, and writes a heading
        /// whenever the code changes.
        /// </summary>
        public string List()
        {
            StringBuilder buffer = new StringBuilder();
            int FromEach = 0;
            int rows = 0;
            // The heading for code 0 is written before any row is read, so if the first row has
            // another code, this heading stays with no links under it.
            buffer.AppendLine(EngineName(FromEach) + ":<br>");

            string sql = "";
            sql = "SELECT * FROM " + Database + " ORDER BY [From],Date DESC";
            using (SQLiteDataReader dr = ExecuteReader(sql))
                while (dr.Read())
                {
                    Date = DateTime.Parse(dr["Date"].ToString());
                    _From = int.Parse(dr["From"].ToString());
                    // This works because the query sorts by From first: a group's rows arrive
                    // together, so each heading appears once. EngineName throws here for codes
                    // outside 0 to 10.
                    if (From != FromEach)
                    {
                        FromEach = From;
                        buffer.AppendLine("<br><br>" + EngineName(FromEach) + ":<br>");
                    }
                    _Words = dr["Words"].ToString();

                    string url = Words;
                    if (From > 1)
                    {
                        url = GoodWords(url);
						url = XString.PureSearchText(url);
                    }

                    string wd = Words;
					wd = HttpUtility.HtmlEncode(XString.PureSearchText(wd));
                    switch (From)
                    {
                        case 0:
                            buffer.Append("<a id=\"words\" href=\"/desk/search.aspx?m=local&q=");
                            buffer.Append(HttpUtility.HtmlAttributeEncode(url) + "\">" + wd + "</a>");
                            break;
                        case 1:
                            buffer.Append("<a id=\"words\" href=\"/desk/search.aspx?m=lan&q=");
                            buffer.Append(HttpUtility.HtmlAttributeEncode(url) + "\">" + wd + "</a>");
                            break;
                        case 2:
                            buffer.Append("<a id=\"words\" href=\"http://www.baidu.com/s?wd=");
                            buffer.Append(HttpUtility.HtmlAttributeEncode(url) + "\" target=\"_blank\">" + wd + "</a>");
                            break;
                        case 3:
                            buffer.Append("<a id=\"words\" href=\"http://www.google.com.hk/webhp?source=g_cn#hl=zh-CN&source=hp&q=");
                            buffer.Append(HttpUtility.HtmlAttributeEncode(url) + "\" target=\"_blank\">" + wd + "</a>");
                            break;
                        case 4:
                            buffer.Append("<a id=\"words\" href=\"http://www.sogou.com/web?query=");
                            buffer.Append(HttpUtility.HtmlAttributeEncode(url) + "\" target=\"_blank\">" + wd + "</a>");
                            break;
                        case 5:
                            buffer.Append("<a id=\"words\" href=\"http://www.jike.com/so?q=");
                            buffer.Append(HttpUtility.HtmlAttributeEncode(HttpUtility.UrlEncode(Words)) + "\" target=\"_blank\">" + wd + "</a>");
                            break;
                        case 6:
                            buffer.Append("<a id=\"words\" href=\"http://www.yahoo.cn/s?q=");
                            buffer.Append(HttpUtility.HtmlAttributeEncode(url) + "\" target=\"_blank\">" + wd + "</a>");
                            break;
                        case 7:
                            buffer.Append("<a id=\"words\" href=\"http://cn.bing.com/search?q=");
                            buffer.Append(HttpUtility.HtmlAttributeEncode(HttpUtility.UrlEncode(Words)) + "\" target=\"_blank\">" + wd + "</a>");
                            break;
                        case 8:
                            buffer.Append("<a id=\"words\" href=\"http://www.soso.com/q?pid=s.idx&w=");
                            buffer.Append(HttpUtility.HtmlAttributeEncode(url) + "\" target=\"_blank\">" + wd + "</a>");
                            break;
                        case 9:
                            buffer.Append("<a id=\"words\" href=\"http://www.70018.com/search/?q=");
                            buffer.Append(HttpUtility.HtmlAttributeEncode(url) + "\" target=\"_blank\">" + wd + "</a>");
                            break;
                    }
                    // Entries within a group are separated by a full-width space rather than line
                    // breaks.
                    buffer.AppendLine("　");
                    rows++;
                }
            //查看是否为空
            if (rows == 0)
            {
                // With no rows, the buffer holds only the code-0 heading, which is cleared before
                // the empty-history message is written.
                buffer.Remove(0, buffer.Length);
                buffer.AppendLine("<br>");
                buffer.AppendLine("呵呵，暂时还没有搜索历史记录！<br>");
                buffer.AppendLine("DocSharer&trade;自动保存您的本机、内网、外网搜索记录；<br>");
                buffer.AppendLine("并分类显示，以便将来再次搜索。<br>");
                buffer.AppendLine("<br>");
            }

            return buffer.ToString();
        }


        /// <summary>
        /// Returns fixed search form markup: a text box limited to 32 characters, an engine
        /// drop-down in a cell that starts hidden, a search image and three scope radio buttons. It
        /// only names the script handlers SearchGone, WebEngine and RadioAction in its event
        /// attributes.
        /// </summary>
        public string SearchPanel()
        {
            StringBuilder buffer = new StringBuilder();

            buffer.AppendLine("<table id=\"tabSearch\" width=\"423\" cellpadding=\"0\" cellspacing=\"0\" border=\"0\" style=\"width:323px;height:40px;border-collapse:collapse;text-align:left;\">");
            buffer.AppendLine("<tr>");
            buffer.AppendLine("<td>");
            buffer.AppendLine("<input type=\"text\" id=\"Words\" name=\"Words\" size=\"20\" maxlength=\"32\" value=\"\" style=\"padding:3px;padding-left:5px;padding-right:5px;width:220px;height:24px;border:solid 1px #6A6A6A;\" onkeydown=\"javascript:if(event.keyCode==13)  { SearchGone(); }\">");
            buffer.AppendLine("</td>");
            buffer.AppendLine("<td id=\"web\" style=\"display:none;\">");
            buffer.AppendLine("<select id=\"sengine\" name=\"sengine\" style=\"width:64px;height:32px;font-size:17px;background-color:#E6E6E6;border:solid 1px #6A6A6A;\">");
            Configs conf = new Configs();
            // The octpus_search setting picks the pre-selected option: when it equals "start", an
            // extra option is added at the top and selected; otherwise the next option is the
            // selected one.
            if (conf["octpus_search"] == "start")
            {
                buffer.AppendLine("<option value=\"http://www.70018.com\" selected>章鱼</option>");
                buffer.AppendLine("<option value=\"http://www.g.cn\">谷歌</option>");
            }
            else
                buffer.AppendLine("<option value=\"http://www.g.cn\" selected>谷歌</option>");
            buffer.AppendLine("<option value=\"http://www.baidu.com\">百度</option>");
            buffer.AppendLine("<option value=\"http://www.sogou.com\">搜狗</option>");
            buffer.AppendLine("<option value=\"http://www.yahoo.cn\">雅虎</option>");
            buffer.AppendLine("<option value=\"http://cn.bing.com\">必应</option>");
            buffer.AppendLine("<option value=\"http://www.jike.com\">即刻</option>");
            buffer.AppendLine("</select>");
            buffer.AppendLine("</td>");
            buffer.AppendLine("<td><span id=\"spanSearch\"><img src=\"/images/search.jpg\" onclick=\"SearchGone()\"></span></td>");
            buffer.AppendLine("</tr>");
            buffer.AppendLine("</table>");

            buffer.AppendLine("<input type=\"radio\" id=\"Group\" name=\"Group\" value=\"本机\"onclick=\"WebEngine(0);\"><span style=\"cursor:pointer;\" onclick=\"RadioAction('Group',0);WebEngine(0);\">本机</span>");
            // The middle radio, whose handlers pass code 1, is the one checked on load.
            buffer.AppendLine("<input type=\"radio\" id=\"Group\" name=\"Group\" value=\"内网\" checked  onclick=\"WebEngine(1);\"><span style=\"cursor:pointer;\" onclick=\"RadioAction('Group',1);WebEngine(1);\">内网</span>");
            buffer.AppendLine("<input type=\"radio\" id=\"Group\" name=\"Group\" value=\"外网\" onclick=\"WebEngine(2);\"><span style=\"cursor:pointer;\" onclick=\"RadioAction('Group',2);WebEngine(2);\">外网</span>");
            return buffer.ToString();
        }
    }
}
