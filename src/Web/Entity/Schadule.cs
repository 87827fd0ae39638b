/*
 * Stores a schedule row in the tblSCHADULE SQLite table and expands it into dated Events rows.
 * Save inserts the row, reads back the highest id as this record's id, builds one Events insert
 * for each occurrence according to Style and Stamp, and runs them all through ExecuteSqlTran.
 * Delete removes the row and then asks Events to drop the rows tied to its id. Load fills the
 * fields from the row matching Id. List and AsControl produce HTML: a table of all rows, and
 * hidden select boxes for choosing a date or time part.
 */
using System;
using System.Text;
using System.Web;
using System.Data.SQLite;
using System.Collections.Generic;
using System.Collections;
using DocSharer.Web.Basic;

namespace DocSharer.Web.Entity
{
    public class Schadule : SQLiteEventHelper
    {
        /// <summary>
        /// Stays 0 until Save or Load sets it; Delete and Load return at once while it is 0 or
        /// less.
        /// </summary>
        int _Id = 0;
        string _Title = "";
        string _Style = "";
        string _Stamp = "";
        /// <summary>
        /// Defaults to the moment the object is built; Save writes it formatted with timePattern.
        /// </summary>
        DateTime _Date = DateTime.Now;

        //--------------------------------------------------------------------
        static string Database = "[tblSCHADULE]";
        
        //
        // 构造方法
        //

        public Schadule() { }

        //
        // 成员读取和修改
        //

        public int Id
        {
            get { return _Id; }
            set { _Id = value; }
        }
        /// <summary>
        /// The field holds the value after UnmarkHtml, and the getter returns it through
        /// RemarkHtml. SQL built from _Title therefore uses the stored form, while callers of Title
        /// see the converted form; Style and Stamp follow the same pattern.
        /// </summary>
        public string Title
        {
            get { return RemarkHtml(_Title); }
            set { _Title = UnmarkHtml(value); }
        }
        public string Style
        {
            get { return RemarkHtml(_Style); }
            set { _Style = UnmarkHtml(value); }
        }
        public string Stamp
        {
            get { return RemarkHtml(_Stamp); }
            set 
            {
                _Stamp = UnmarkHtml(value);
                // After UnmarkHtml, any &nbsp; entity becomes a plain space, so the text Save
                // later hands to DateTime.Parse carries ordinary spaces.
                _Stamp = _Stamp.Replace("&nbsp;", " ");
            }
        }
        public DateTime Date
        {
            get { return _Date; }
            set { _Date = value; }
        }
        
        //
        // 增删改查
        //

        public void Save()
        {
            // The schedule row is inserted on its own first, because its id is needed to link
            // every generated event through IdSchadule.
            StringBuilder builder = new StringBuilder();
            builder.Append("INSERT INTO " + Database + " (Title,Style,Stamp,Date) VALUES (");
            builder.Append("'" + _Title + "',");
            builder.Append("'" + _Style + "',");
            builder.Append("'" + _Stamp + "',");
            builder.Append("'" + _Date.ToString(timePattern) + "'");
            builder.Append(");");
            ExecuteSql(builder.ToString());

            // The inserted row's id is read back as the largest id in the table. If no row comes
            // back, _Id keeps its current value.
            string query = "SELECT id FROM " + Database + " ORDER BY id DESC LIMIT 1;";
            SQLiteDataReader reader = ExecuteReader(query);
            try {
                if (reader.Read())
                { 
                    _Id = int.Parse(reader["id"].ToString()); 
                }
            }
            finally { reader.Close(); }

            // One Events object is reused for every occurrence. DAction, DNote and Title are reset
            // on each pass, and the value SaveSql returns is stored in sqlarray before the next
            // pass changes ev.
            ArrayList sqlarray = new ArrayList();
            // Starts as now; the month, week and day branches take the current year, month or day
            // from it.
            DateTime wDate = DateTime.Now;
            Entity.Events ev = new Events();
            ev.Level = 1;
            ev.Share = 1;
            ev.IdSchadule = _Id;
            // Style decides how Stamp is read: year and year2 take month-day, month and month2
            // take a day of the month, week and week2 take a weekday number (0 is Sunday, as in
            // DayOfWeek), day and day2 take a time of day, and time takes a full date. An unknown
            // Style adds no events.
            switch (Style)
            {
                case "year":
                    // 由闰年 2000 推算：2-29 也能解析，平年取 2-28，闰年仍是 2-29
                    wDate = DateTime.Parse("2000-" + this.Stamp + " 23:59:59");
                    // Example: Stamp "3-1" on 5 March 2024 gives 2000-03-01 23:59:59 and years =
                    // 24. Because 2024-03-01 has already passed, years becomes 25 and the first
                    // event falls on 2025-03-01.
                    int years = DateTime.Now.Year - 2000;
                    if (wDate.AddYears(years) <= DateTime.Now)
                    {
                        years++;
                    }
                    // Twenty yearly events are added, each with a reminder one month before.
                    for (int i = 0; i < 20; i++)
                    {
                        ev.DAction = wDate.AddYears(years + i);
                        ev.DNote = ev.DAction.AddMonths(-1);
                        ev.Title = this.Title + "(每年" + this.Stamp + ")";
                        sqlarray.Add(ev.SaveSql());
                    }
                    break;
                case "year2":
                    // Only next calendar year's date is added, even when this year's date is still
                    // ahead.
                    wDate = DateTime.Parse("2000-" + this.Stamp + " 23:59:59");
                    ev.DAction = wDate.AddYears(DateTime.Now.Year + 1 - 2000);
                    ev.DNote = ev.DAction.AddMonths(-1);
                    ev.Title = this.Title + "(" + this.Stamp + ")";
                    sqlarray.Add(ev.SaveSql());
                    break;
                case "month":
                    // 由一月(31 天)推算：天数不足的月份取月末，其余月份仍是该日
                    wDate = DateTime.Parse(wDate.Year + "-1-" + this.Stamp + " 23:59:59");
                    // months starts at the current month's offset from January and is pushed
                    // forward until the date lies after now. Example: Stamp "15" on 20 June gives
                    // months 5, so June 15, which has passed; months then becomes 6 and the first
                    // event is 15 July.
                    int months = DateTime.Now.Month - 1;
                    while (wDate.AddMonths(months) <= DateTime.Now)
                    {
                        months++;
                    }
                    // Thirty-six monthly events are added, each with a reminder seven days before.
                    for (int i = 0; i < 36; i++)
                    {
                        ev.DAction = wDate.AddMonths(months + i);
                        ev.DNote = ev.DAction.AddDays(-7);
                        ev.Title = this.Title + "(每月" + this.Stamp + ")";
                        sqlarray.Add(ev.SaveSql());
                    }
                    break;
                case "month2":
                    wDate = DateTime.Parse(wDate.Year + "-1-" + this.Stamp + " 23:59:59");
                    // Adding the current month number to January lands on next month. Example: in
                    // June, January plus 6 gives July; in December the result is January of the
                    // following year.
                    ev.DAction = wDate.AddMonths(DateTime.Now.Month);
                    ev.DNote = ev.DAction.AddDays(-7);
                    ev.Title = this.Title + "(" + this.Stamp + ")";
                    sqlarray.Add(ev.SaveSql());
                    break;
                case "week":
                    // wDate is reset to today at 23:59:59 and moved forward one day at a time
                    // until its weekday number equals Stamp, so today counts when it already
                    // matches.
                    wDate = DateTime.Parse(wDate.Year + "-" + wDate.Month + "-" + wDate.Day + " 23:59:59");
                    while(Convert.ToInt16(wDate.DayOfWeek) != int.Parse(this.Stamp)) 
                    {
                        wDate = wDate.AddDays(1); 
                    }
                    // Fifty-two weekly events are added, each with a reminder one day before.
                    for (int i = 0; i < 52; i++)
                    {
                        ev.DAction = wDate.AddDays(i*7);
                        ev.DNote = ev.DAction.AddDays(-1);
                        ev.Title = this.Title + "(每周" + this.Stamp + ")";
                        sqlarray.Add(ev.SaveSql());
                    }
                    break;
                case "week2":
                    // The code starts from tomorrow, walks to the next Sunday, then walks to the
                    // target weekday. For Stamp "0" it first steps past that Sunday, so it ends on
                    // the Sunday a week later. Example: on a Wednesday with Stamp "3", it goes
                    // Thursday, then Sunday, then the following Wednesday.
                    wDate = wDate.AddDays(1);
                    while (Convert.ToInt16(wDate.DayOfWeek) != 0) { wDate = wDate.AddDays(1); } 
                    if (this._Stamp == "0") { wDate = wDate.AddDays(1); }
                    while (Convert.ToInt16(wDate.DayOfWeek) != int.Parse(this.Stamp)) { wDate = wDate.AddDays(1); } 
                    // Keeps the chosen date and sets the time to 23:59:59, like the other
                    // day-based branches.
                    wDate = DateTime.Parse(wDate.Year + "-" + wDate.Month + "-" + wDate.Day + " 23:59:59");
                    ev.DAction = wDate;
                    ev.DNote = ev.DAction.AddDays(-1);
                    ev.Title = this.Title + "(" + this.Stamp + ")";
                    sqlarray.Add(ev.SaveSql());
                    break;
                case "day":
                    // Stamp is a time of day appended to today's date. If that moment has passed,
                    // the first event moves to tomorrow; 31 daily events follow, each with a
                    // reminder 12 hours earlier.
                    wDate = DateTime.Parse(wDate.Year + "-" + wDate.Month + "-" + wDate.Day + " " + this.Stamp);
                    if (wDate <= DateTime.Now)
                    {
                        wDate = wDate.AddDays(1);
                    }
                    for (int i = 0; i < 31; i++)
                    {
                        ev.DAction = wDate.AddDays(i);
                        ev.DNote = ev.DAction.AddHours(-12);
                        ev.Title = this.Title + "(每天" + this.Stamp + ")";
                        sqlarray.Add(ev.SaveSql());
                    }
                    break;
                case "day2":
                    wDate = DateTime.Parse(wDate.Year + "-" + wDate.Month + "-" + wDate.Day + " " + this.Stamp);
                    // Always tomorrow at the given time, whether or not today's time has passed.
                    ev.DAction = wDate.AddDays(1);
                    ev.DNote = ev.DAction.AddHours(-12);
                    ev.Title = this.Title + "(" + this.Stamp + ")";
                    sqlarray.Add(ev.SaveSql());
                    break;
                case "time":
                    // Stamp is parsed as a full date and time; one event is added, with a reminder
                    // seven days before.
                    wDate = DateTime.Parse(this.Stamp);
                    ev.DAction = wDate;
                    ev.DNote = ev.DAction.AddDays(-7);
                    ev.Title = this.Title;
                    sqlarray.Add(ev.SaveSql());
                    break;
                default:
                    break;
            }
            // The event statements go to ExecuteSqlTran only when at least one was built. The
            // schedule row was already written by ExecuteSql outside that call.
            if (sqlarray.Count > 0)
            {
                ExecuteSqlTran(sqlarray);
            }
        }
        public void Delete()
        {
            if (_Id <= 0)
            {
                return;
            }
            string sql = "";
            sql += "DELETE FROM " + Database + " ";
            sql += "WHERE id=" + _Id + ";";
            ExecuteSql(sql);
            // After the schedule row is deleted, Events rows linked through IdSchadule are removed
            // by Events.DeleteSchadule.
            Events e = new Events();
            e.IdSchadule = this._Id;
            e.DeleteSchadule();
        }
        public void Load()
        {
            if (_Id <= 0)
            {
                return;
            }
            string query = "SELECT * FROM " + Database + " WHERE id=" + _Id;
            SQLiteDataReader reader = ExecuteReader(query);
            try
            {
                if (reader.Read())
                {
                    // Date goes through its property, while the string fields are assigned
                    // directly, so the stored form does not pass through UnmarkHtml a second time.
                    this.Date = DateTime.Parse(reader["Date"].ToString());
                    this._Id = int.Parse(reader["id"].ToString());
                    this._Title = reader["Title"].ToString();
                    this._Style = reader["Style"].ToString();
                    this._Stamp = reader["Stamp"].ToString();
                }
            }
            finally
            {
                reader.Close();
            }
        }
        /// <summary>
        /// Maps a Style code to the label shown in List's cycle column; a code not listed gets the
        /// label for unknown.
        /// </summary>
        private string StyleName(string sname)
        {
            if (sname == "year") return "每年";
            if (sname == "month") return "每月";
            if (sname == "week") return "每周";
            if (sname == "day") return "每日";
            if (sname == "year2") return "明年";
            if (sname == "month2") return "下月";
            if (sname == "week2") return "下周";
            if (sname == "day2") return "明天";
            if (sname == "time") return "壹次";
            return "未知";
        }
        public string List()
        {
            StringBuilder HtmlString = new StringBuilder();
            HtmlString.AppendLine("<table id=\"friendList\" width=\"100%\" cellpadding=\"0\" cellpadding=\"0\" border=\"1\" bordercolor=\"#3368AA\" style=\"border-collapse:collapse;\">");
            HtmlString.AppendLine("<tr bgcolor=\"#EEEEEF\">");
            HtmlString.AppendLine("<td style=\"width:100px;\">创建</td>");
            HtmlString.AppendLine("<td>事件</td>");
            HtmlString.AppendLine("<td style=\"width:150px;\">周期</td>");
            HtmlString.AppendLine("<td style=\"width:60px;\"></td>");
            HtmlString.AppendLine("</tr>");
            // Rows are listed newest id first.
            string query = "SELECT * FROM " + Database + " ORDER BY id DESC";
            SQLiteDataReader reader = ExecuteReader(query);
            // Starts at 1 and is increased once per row, so a value still at 1 after the loop
            // means the table had no rows.
            int record = 1;
            try
            {
                while (reader.Read())
                {
                    // Each row is loaded into this instance's fields, so after List returns the
                    // object holds the values of the last row read, which is the lowest id.
                    this.Date = DateTime.Parse(reader["Date"].ToString());
                    this._Title = reader["Title"].ToString();
                    this._Style = reader["Style"].ToString();
                    this._Stamp = reader["Stamp"].ToString();

                    // The delete prompt's title is cut to 80 characters plus "..." and stripped of
                    // line breaks. The visible cell uses the full Title, with newlines turned into
                    // <br>.
                    string stitle = this.Title;
                    if (stitle.Length > 80)
                    {
                        stitle = stitle.Substring(0, 80) + "...";
                    }
                    stitle = stitle.Replace("\n", "").Replace("\r", "");

                    HtmlString.AppendLine("<tr>");
                    HtmlString.AppendLine("<td>" + Date.ToString(shortPattern) + "</td>");
                    HtmlString.AppendLine("<td style=\"color:#3368AA;font-weight:bold;\">" + HttpUtility.HtmlEncode(Title).Replace("\n", "<br>\n") + "</td>");
                    HtmlString.AppendLine("<td>" + this.StyleName(Style) + " " + Stamp + "</td>");
                    // The title is JavaScript-escaped first and attribute-encoded second, the
                    // reverse of the order the browser decodes the attribute value and then the
                    // script argument.
                    HtmlString.AppendLine("<td>[<span style=\"cursor:pointer;color:#0000DD;text-decoration:underline;\" onclick=\"ConfirmDelete(" + reader["Id"] + ",'" + HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(stitle)) + "')\">X</span>]</td>");
                    HtmlString.AppendLine("</tr>");
                    record++;
                }
            }
            finally { reader.Close(); }
            HtmlString.AppendLine("<tr bgcolor=\"#EEEEEF\">");
            HtmlString.AppendLine("<td>创建</td>");
            HtmlString.AppendLine("<td>事件</td>");
            HtmlString.AppendLine("<td>周期</td>");
            HtmlString.AppendLine("<td></td>");
            HtmlString.AppendLine("</tr>");
            HtmlString.AppendLine("</table>");
            if (record == 1)
            {
                // With no rows, the built table is discarded and replaced by introductory text and
                // a link to arrange.aspx for creating an entry.
                HtmlString.Remove(0, HtmlString.Length);
                HtmlString.AppendLine("<hr noshade size=\"1\" color=\"#3368AA\">");
                HtmlString.AppendLine("事务计划保存未来将发生的事件，以便自动提醒；<br>");
                HtmlString.AppendLine("<br>");
                HtmlString.AppendLine("安全：密码数据仅保存你的电脑，他人无法获知；<br>");
                HtmlString.AppendLine("加密：密码数据被多次加密；<br>");
                HtmlString.AppendLine("<br>");
                HtmlString.AppendLine("点击[<a href=\"arrange.aspx\">+</a>]创建新事务...<br>");
            }
            return HtmlString.ToString();
        }
        /// <summary>
        /// Returns one hidden select element for the part named by name, with the option matching
        /// the current date or time preselected. An unrecognised name gives an empty string.
        /// </summary>
        public string AsControl(string name)
        {
            StringBuilder HtmlString = new StringBuilder();
            switch (name)
            {
                case "year":
                    HtmlString.AppendLine("<select id=\"SchaduleYear\" name=\"SchaduleYear\" style=\"display:none\">");
                    int i = DateTime.Now.Year;
                    // Covers the current year through twenty years ahead, which is 21 options.
                    while (i <= DateTime.Now.Year + 20)
                    {
                        if (DateTime.Now.Year == i)
                        {
                            HtmlString.AppendLine("<option value=\"" + i + "\" selected>" + String.Format("{0:D2}", i) + "年</option>");
                        }
                        else
                        {
                            HtmlString.AppendLine("<option value=\"" + i + "\">" + String.Format("{0:D2}", i) + "年</option>");
                        }
                        i++;
                    }
                    HtmlString.AppendLine("</select>");
                    break;
                case "month":
                    HtmlString.AppendLine("<select id=\"SchaduleMonth\" name=\"SchaduleMonth\" style=\"display:none\">");
                    int j = 1;
                    while (j <= 12)
                    {
                        if (DateTime.Now.Month == j)
                        {
                            HtmlString.AppendLine("<option value=\"" + j + "\" selected>" + String.Format("{0:D2}", j) + "月</option>");
                        }
                        else
                        {
                            HtmlString.AppendLine("<option value=\"" + j + "\">" + String.Format("{0:D2}", j) + "月</option>");
                        }
                        j++;
                    }
                    HtmlString.AppendLine("</select>");
                    break;
                case "week":
                    // The names are indexed by the DayOfWeek number, with 0 for Sunday through 6
                    // for Saturday, the same numbering Save uses for week Stamps.
                    string[] weekdayName = "日,一,二,三,四,五,六".Split(',');
                    HtmlString.AppendLine("<select id=\"SchaduleWeek\" name=\"SchaduleWeek\" style=\"display:none\">");
                    for (int w = 0; w < 7; w++)
                    {
                        if (Convert.ToInt16(DateTime.Now.DayOfWeek) == w)
                        {
                            HtmlString.AppendLine("<option value=\"" + w + "\" selected>周" + weekdayName[w] + "</option>");
                        }
                        else
                        {
                            HtmlString.AppendLine("<option value=\"" + w + "\">周" + weekdayName[w] + "</option>");
                        }
                    }
                    HtmlString.AppendLine("</select>");
                    break;
                case "day":
                    HtmlString.AppendLine("<select id=\"SchaduleDay\" name=\"SchaduleDay\" style=\"display:none\">");
                    int k = 1;
                    // Always offers days 1 to 31, whatever the month.
                    while (k <= 31)
                    {
                        if (DateTime.Now.Day == k)
                        {
                            HtmlString.AppendLine("<option value=\"" + k + "\" selected>" + String.Format("{0:D2}", k) + "日</option>");
                        }
                        else
                        {
                            HtmlString.AppendLine("<option value=\"" + k + "\">" + String.Format("{0:D2}", k) + "日</option>");
                        }
                        k++;
                    }
                    HtmlString.AppendLine("</select>");
                    break;
                case "hour":
                    HtmlString.AppendLine("<select id=\"SchaduleHour\" name=\"SchaduleHour\" style=\"display:none\">");
                    int h = 0;
                    while (h <= 23)
                    {
                        if (DateTime.Now.Hour == h)
                        {
                            HtmlString.AppendLine("<option value=\"" + h + "\" selected>" + String.Format("{0:D2}", h) + "时</option>");
                        }
                        else
                        {
                            HtmlString.AppendLine("<option value=\"" + h + "\">" + String.Format("{0:D2}", h) + "时</option>");
                        }
                        h++;
                    }
                    HtmlString.AppendLine("</select>");
                    break;
                case "minute":
                    HtmlString.AppendLine("<select id=\"SchaduleMinute\" name=\"SchaduleMinute\" style=\"display:none\">");
                    int m = 0;
                    while (m <= 59)
                    {
                        if (DateTime.Now.Minute == m)
                        {
                            HtmlString.AppendLine("<option value=\"" + m + "\" selected>" + String.Format("{0:D2}", m) + "分</option>");
                        }
                        else
                        {
                            HtmlString.AppendLine("<option value=\"" + m + "\">" + String.Format("{0:D2}", m) + "分</option>");
                        }
                        m++;
                    }
                    HtmlString.AppendLine("</select>");
                    break;
                default:
                    break;
            }
            return HtmlString.ToString();
        }
    }
}
