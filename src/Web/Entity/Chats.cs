/*
 * Chat message entity over the [tblCHAT] table in the blog database. A message carries a checksum
 * derived from a MAC address, the text, the speaker and a time. Save inserts one row; List renders
 * the latest messages for one checksum as HTML; AutoPosition and ListForHome scan one row per
 * checksum to detect recent activity. RemoteUpload encrypts a message's fields and posts them as a
 * form to another host. List overwrites this instance's Date, Memo and Sayer while reading, so
 * values set before the call are not kept.
 */
using System;
using System.Collections;
using System.Data.SQLite;

namespace DocSharer.Web.Entity
{
    /// <summary>
    /// 聊天记录 类。
    /// </summary>
    public class Chats : Basic.SQLiteBlogHelper
    {
        /// <summary>
        /// This bracketed table name is concatenated into every SQL string in this class.
        /// </summary>
        static string Database = "[tblCHAT]";

        #region 类变量

        private int _Id;
        /// <summary>
        /// Zero means "not set", in which case the Checksum getter derives the value from Mac.
        /// </summary>
        private uint _Checksum = 0;
        private string _Mac = "";
        private string _Memo = "";
        private string _Sayer = "";
        private DateTime _Date = DateTime.Now;
        #endregion

        #region 简单属性
        /// <summary>
        /// 记录ID
        /// </summary>
        public int Id
        {
            get { return _Id; }
            set { _Id = value; }
        }

        /// <summary>
        /// MAC地址
        /// </summary>
        public string Mac
        {
            // The text properties pass values through UnmarkHtml when set and RemarkHtml when
            // read. The backing fields hold the set-side form.
            get { return RemarkHtml(_Mac); }
            set { _Mac = UnmarkHtml(value); }
        }

        /// <summary>
        /// MAC校验值
        /// </summary>
        public uint Checksum
        {
            get
            {
                // A stored nonzero checksum wins over Mac. Setting 0 makes the getter compute it
                // from Mac again.
                if (_Checksum != 0) return _Checksum;
                return Basic.CheckSum.Value(Mac);
            }
            set { _Checksum = value; }
        }

        /// <summary>
        /// 内容
        /// </summary>
        public string Memo
        {
            get { return RemarkHtml(_Memo); }
            set { _Memo = UnmarkHtml(value); }
        }

        /// <summary>
        /// 发言人
        /// </summary>
        public string Sayer
        {
            get { return RemarkHtml(_Sayer); }
            set { _Sayer = UnmarkHtml(value); }
        }

        /// <summary>
        /// 时间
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
            // Mac itself is not stored, only its Checksum. Memo and Sayer have single quotes
            // doubled so their text stays inside the SQL literals.
            strSql.Append("INSERT INTO " + Database + " (Checksum,Memo,Sayer,Date) VALUES (");
            strSql.Append("'" + Checksum + "',");
            strSql.Append("'" + (Memo ?? "").Replace("'", "''") + "',");
            strSql.Append("'" + (Sayer ?? "").Replace("'", "''") + "',");
            // Date is written with timePattern and read back by the other methods with
            // DateTime.Parse, so the pattern must stay parseable on this server.
            strSql.Append("'" + Date.ToString(timePattern) + "'");
            strSql.Append(")");

            ExecuteSql(strSql.ToString());
        }


        public string List(uint checksum)
        {
            ArrayList List = new ArrayList();

            // checksum is a uint, so it is inlined as digits. The query takes the 50 newest rows
            // by id.
            string Sql = "SELECT * FROM " + Database + " WHERE Checksum=" + checksum + " ORDER BY id DESC LIMIT 50";

            using (SQLiteDataReader reader = ExecuteReader(Sql))
            {
                while (reader.Read())
                {
                    // Values go through the property setters, so text read back gets the same
                    // set/get conversions as saved data.
                    this.Date = DateTime.Parse(reader["Date"].ToString());
                    this.Memo = reader["Memo"].ToString();
                    this.Sayer = reader["Sayer"].ToString();

                    string Item = "<b>" + this.Sayer + "</b> " + this.Date.ToString(timePattern) + "说：<br>";
                    // Newlines in the message become <br> so line breaks survive in the HTML.
                    Item += "<div style=\"width:480x;padding-top:5px;color:#000099;word-break:break-all;white-space:-moz-pre-wrap;\">" + this.Memo.Replace("\n", "<br>\n");
                    Item += "</div><br>";

                    List.Add(Item);
                }
                reader.Close();
            }

            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            // Rows arrive newest first. Walking the list backwards outputs them oldest first with
            // the newest at the bottom, followed by the eof marker.
            for (int i = List.Count - 1; i >= 0; i--)
            {
                sb.AppendLine((string)List[i]);
            }

            sb.AppendLine("<div style=\"width:240px;border-top:dotted 1px #666666;color:#888888;font-size:10px;\">eof</div>");
            return sb.ToString();
        }


        /// <summary>
        /// 输出近期活跃会话的脚本
        /// </summary>
        public string AutoPosition()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendLine("<script language=\"javascript\">");

            DateTime dNow = DateTime.Now;
            // This is a five-minute window: at 10:07, a checksum counts as active when the Date
            // read for its group is later than 10:02.
            DateTime dLine = dNow.AddMinutes(-5);

            // GROUP BY Checksum yields one row per checksum.
            string Sql = "SELECT * FROM " + Database + " GROUP BY Checksum ORDER BY Id;";
            using (SQLiteDataReader reader = ExecuteReader(Sql))
            {

                while (reader.Read())
                {
                    DateTime PostTime = DateTime.Parse(reader["Date"].ToString());
                    if (PostTime > dLine)
                    {
                        // Emits one AddBoard call per active checksum, passing the element whose
                        // id is onlines_ followed by the checksum, and the checksum number. The
                        // page receiving this script must define AddBoard and $.
                        sb.AppendLine("AddBoard($(\'onlines_" + reader["Checksum"].ToString() + "'),"+ reader["Checksum"].ToString() + ");");
                    }
                }
                reader.Close();
            }
            sb.AppendLine("</script>");
            return sb.ToString();
        }


        /// <summary>
        /// 列出近期会话的人员名单
        /// </summary>
        /// <returns></returns>
        public string ListForHome(string myname)
        {
            System.Text.StringBuilder sbItem = new System.Text.StringBuilder();
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            DateTime dNow = DateTime.Now;
            // This one-minute window is narrower than the five minutes used by AutoPosition.
            DateTime dLine = dNow.AddMinutes(-1.0);

            int Count = 0;
            string Sql = "SELECT * FROM " + Database + " GROUP BY Checksum ORDER BY Id;";

            using (SQLiteDataReader reader = ExecuteReader(Sql))
            {

                while (reader.Read())
                {
                    DateTime PostTime = DateTime.Parse(reader["Date"].ToString());
                    // The caller's own name is left out. Each other name is followed by one space,
                    // and Count records how many were added.
                    if (PostTime > dLine && myname != reader["Sayer"].ToString())
                    {
                        sbItem.Append(reader["Sayer"].ToString() + " ");
                        Count++;
                    }
                }
                reader.Close();
            }

            // With nobody else active the result is an empty string. Otherwise the invitation text
            // is prefixed with today's month-day.
            if (Count > 0)
                sb.Append(System.DateTime.Now.ToString("MM-dd") + " <img src=\"/images/ev_chat.gif\"> " + sbItem.ToString() + " 请您<a href=\"/desk/chat.aspx\">内网聊天</a> :-)");

            return sb.ToString();
        }


        private void RemoteFormPost(string url, ArrayList values)
        {
            System.Collections.Specialized.NameValueCollection PostVars = new System.Collections.Specialized.NameValueCollection();
            // Every element must be a RemotePostVar, because the foreach cast throws on anything
            // else.
            foreach (RemotePostVar field in values)
            {
                PostVars.Add(field.Name, field.Value);
            }

            using (System.Net.WebClient Client = new System.Net.WebClient())
            {
                try
                {
                    // UploadValues sends the pairs as a URL-encoded form POST. The response is
                    // discarded and any exception is swallowed, so the caller gets no signal
                    // whether delivery succeeded.
                    Client.UploadValues(url, "POST", PostVars);
                }
                catch (Exception)
                {
                }
            }
        }

        public void RemoteUpload(string remoteHttp, string localMac, string localUser, string memo)
        {
            ArrayList VarList = new ArrayList();
            RemotePostVar macField = new RemotePostVar();
            macField.Name = "MAC";
            // Each of the three fields is DES-encrypted with remoteString before posting, so the
            // receiving side must decrypt with the same key.
            macField.Value = Basic.XString.DESEncrypt(localMac, remoteString);
            VarList.Add(macField);

            RemotePostVar sayerField = new RemotePostVar();
            sayerField.Name = "SAYER";
            sayerField.Value = Basic.XString.DESEncrypt(localUser, remoteString);
            VarList.Add(sayerField);

            RemotePostVar memoField = new RemotePostVar();
            memoField.Name = "MEMO";
            memoField.Value = Basic.XString.DESEncrypt(memo, remoteString);
            VarList.Add(memoField);

            // The path is appended as is, so remoteHttp should be a base address without a
            // trailing '/'.
            RemoteFormPost(remoteHttp + "/desk/interface/chat.aspx", VarList);
        }

    }


    /// <summary>
    /// Name/value pair for one form field sent by RemoteFormPost.
    /// </summary>
    public class RemotePostVar
    {
        /// <summary>
        /// 变量名
        /// </summary>
        public string Name = "";

        /// <summary>
        /// 变量值
        /// </summary>
        public string Value = "";
    }
}
