/*
 * Event records in the SQLite event table, plus HTML and text views built from them. Save, Delete,
 * DeleteSchadule and Load work on the instance's own fields. List, RemoteQuery, Show and
 * EventsOfDay overwrite those same fields once per row they read, so afterwards the instance holds
 * the last row read. A row counts as active while DNote is before now and DAction is after now.
 * Show gathers the month's level-1 events into EventInfo items and lays out a seven-column
 * calendar, filling each day cell through EventOfDay.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SQLite;
using DocSharer.Web.Basic;

namespace DocSharer.Web.Entity
{
    public class Events : Basic.SQLiteEventHelper
    {
        private int _Id = 0;				//主键
        private int _IdSchadule = 0;
        private int _Level = 0;             //优先级
        private int _Share  = 0;            //分享
        private string _Title = "";         //标题
        private DateTime _DNote = DateTime.Now;
        private DateTime _DAction = DateTime.Now;
        private DateTime _Date = DateTime.Now;      //日期

        /// <summary>
        /// 构造
        /// </summary>
        public Events()
        {
        }
        /// <summary>
        /// 主键
        /// </summary>
        public int Id
        {
            set { _Id = value; }
            get { return _Id; }
        }
        public int IdSchadule
        {
            set { _IdSchadule = value; }
            get { return _IdSchadule; }
        }
        public int Level
        {
            set { _Level = value; }
            get { return _Level; }
        }
        /// <summary>
        /// 分享
        /// </summary>
        public int Share
        {
            set { _Share = value; }
            get { return _Share; }
        }
        /// <summary>
        /// 标题
        /// </summary>
        public string Title
        {
            // Apostrophes are stored as an HTML entity, so the single-quoted Title literal that
            // SaveSql writes contains no raw quote.
            set { _Title = value; _Title = _Title.Replace("'", "&#39;"); }
            get { return _Title; }
        }
		public DateTime DNote
		{
		    set { _DNote = value; }
		    get { return _DNote; }
        }
        public DateTime DAction
		{
		    set { _DAction = value; }
		    get { return _DAction; }
        }
        public DateTime Date
        {
            set { _Date = value; }
            get { return _Date; }
        }
        
        ///----------------------------------------
		public void Save()
		{
			// An empty title means nothing is inserted; Id is not used because the insert lets the
			// table assign it.
			if ( Title.Length < 1 )
			{
			    return;
			}
			
			Events.ExecuteSql(this.SaveSql() );
		}
		
        public string SaveSql()
        {
            System.Text.StringBuilder strSql;
			strSql = new System.Text.StringBuilder();
				
			// Dates are written with SQLiteBase.timePattern, the same pattern the other queries
			// compare against as text.
			strSql.Append("INSERT INTO " + Database 
			    + " (IdSchadule,Level,Share,Title,DNote,DAction,Date) VALUES (");
			strSql.Append("" + IdSchadule + ",");
			strSql.Append("" + Level + ",");
			strSql.Append("" + Share + ",");
		    strSql.Append("'" + Title + "',");
		    strSql.Append("'" + DNote.ToString(SQLiteBase.timePattern) + "',");
		    strSql.Append("'" + DAction.ToString(SQLiteBase.timePattern) + "',");
		    strSql.Append("'" + Date.ToString(SQLiteBase.timePattern) + "'");
		    strSql.Append(");");
            return strSql.ToString();
        }
		
		public void Delete()
		{
		    // Ids of zero or less mean no row is loaded, so nothing is deleted.
		    if ( Id <= 0 )
		    {
		        return ;
		    }
		    
		    String strSql = "";
			strSql += "DELETE FROM " + Database + " ";
			strSql += "WHERE id=" + this.Id ;
			Events.ExecuteSql(strSql);
		}

		public void DeleteSchadule()
		{
		    if ( IdSchadule <= 0 )
		    {
		        return ;
		    }
		    
		    String strSql = "";
			strSql += "DELETE FROM " + Database + " ";
			strSql += "WHERE IdSchadule=" + this.IdSchadule ;
			Events.ExecuteSql(strSql);
		}
		
		public void Load()
		{
		    if ( Id <= 0 )
		    {
		        return ;
		    }
		    
		    // Only these three fields are reset before reading; when no row matches, Level, Share,
		    // DNote and DAction keep their previous values.
		    IdSchadule = 0;
		    Title = "";
		    Date = System.DateTime.Now;
		    
			string strSql="SELECT * FROM " + Database + " " + "WHERE id=" + this.Id;

			using (SQLiteDataReader reader = Events.ExecuteReader(strSql))
			{
			    if (reader.Read())
			    {
                    IdSchadule = int.Parse(reader["IdSchadule"].ToString());
				    Level = int.Parse(reader["Level"].ToString());
				    Share = int.Parse(reader["Share"].ToString());
				    Title = reader["Title"].ToString();
				    DNote = DateTime.Parse(reader["DNote"].ToString());
				    DAction = DateTime.Parse(reader["DAction"].ToString());
				    Date = DateTime.Parse(reader["Date"].ToString());
				}
			}
		}
		
	    public string List()
		{
	        System.Text.StringBuilder builder = new System.Text.StringBuilder();		    
		    DateTime now = DateTime.Now;
		    // Cleanup runs only when a call lands in second 1, 11, 21, 31, 41 or 51 of hour 14 on
		    // day 9 or 19; it deletes rows whose DAction is more than seven days old, e.g. before
		    // the 12th at 14:00 when run on the 19th.
		    if ( now.Second % 10 == 1 )
		    {
		        if ( now.Day == 9  || now.Day == 19 )
		        {
		            if ( now.Hour == 14 )
		            {
		            
		                DateTime dt = now.AddDays(-7);
		                string strDel = "DELETE FROM " + Database + " WHERE DAction<'" + dt.ToString(SQLiteBase.timePattern) + "'";
		                Events.ExecuteSql(strDel);
		            }
		        }
		    }
			string strSql="";
			strSql += "SELECT * FROM " + Database + " ";
			strSql += "WHERE Level>0 AND DNote<'" + now.ToString(SQLiteBase.timePattern) + "' AND DAction>'" + now.ToString(SQLiteBase.timePattern) + "' ";
			strSql += "ORDER BY id DESC";
			
			using (SQLiteDataReader reader = Events.ExecuteReader(strSql))
			{
				while(reader.Read())
				{
				    // Level is taken as absolute, so the switch below sees 1, 2, 3 or another
				    // positive value.
				    Level = Math.Abs( int.Parse(reader["Level"].ToString()) );
				    Title = reader["Title"].ToString();
				    DNote = DateTime.Parse(reader["DNote"].ToString());
				    DAction = DateTime.Parse(reader["DAction"].ToString());
				    Date = DateTime.Parse(reader["Date"].ToString());
				    
				    builder.Append( Date.ToString(SQLiteBase.datePattern) + " " );
					//标记
					string strTitle = Title.Replace("&lt;", "<").Replace("&gt;", ">");
					switch (Level)
					{
					case 1: //项目提醒
					    builder.Append("<font style=\"color:#555555;font-weight:bold;\"><img src=\"/images/ev_clock.gif\"> "+ DAction.ToString() +" "+ strTitle +"</font> ");
						break;
					case 2: //新任务
					    builder.Append("<font style=\"color:#555555;font-size:16px;\"><img src=\"/images/ev_file.gif\"> "+ strTitle +"</font> ");
					    break;
					case 3: //博客
					    builder.Append("<font style=\"color:#555555;font-size:16px;\"><img src=\"/images/ev_blog.gif\"> "+ strTitle +"</font> ");
						break;
					default:
					    builder.Append("<font style=\"color:#555555;\">"+ strTitle +"</font> ");
						break;
					}
					
					builder.AppendLine("<br>");
				}
			}
	        
            return builder.ToString();
		}
		
		public string RemoteQuery(string name, int start)
		{
	        System.Text.StringBuilder builder = new System.Text.StringBuilder();		    
		    DateTime now = DateTime.Now;
			string strSql="";
			strSql += "SELECT * FROM " + Database + " ";
			// Only shared, active rows newer than start are read, in ascending id order, so a
			// caller can pass the last id it received to get later rows.
			strSql += "WHERE id>" + start + " AND Share=1 AND (DNote<'" + now.ToString(SQLiteBase.timePattern) + "' AND DAction>'" + now.ToString(SQLiteBase.timePattern) + "') ";
			strSql += "ORDER BY id";
			
			using (SQLiteDataReader reader = Events.ExecuteReader(strSql))
			{
				while(reader.Read())
				{
				    Id = int.Parse(reader["id"].ToString());
				    Title = reader["Title"].ToString();
				    Level = Math.Abs( int.Parse(reader["Level"].ToString()) );
				    DNote = DateTime.Parse(reader["DNote"].ToString());
				    DAction = DateTime.Parse(reader["DAction"].ToString());
				    Date = DateTime.Parse(reader["Date"].ToString());
				    
				    // The name must appear in the title but not inside parentheses: with name
				    // "li", a title of "call Li" is sent and "note (li)" is skipped,
				    // case-insensitively.
				    if ( !Title.ToLower().Contains("(" + name.ToLower() + ")") && Title.ToLower().Contains(name.ToLower()) )
				    {
				        // Each match becomes one line: EVENT, id, level, then title and the three
				        // dates, each passed through DESEncrypt with SQLiteBase.remoteString.
				        builder.Append("EVENT ");
				        builder.Append("" + Id + " ");
				        builder.Append("" + Level + " ");
				        builder.Append(Basic.XString.DESEncrypt(Title, SQLiteBase.remoteString) + " ");
				        builder.Append(Basic.XString.DESEncrypt(DNote.ToString(SQLiteBase.timePattern), SQLiteBase.remoteString) + " ");
				        builder.Append(Basic.XString.DESEncrypt(DAction.ToString(SQLiteBase.timePattern), SQLiteBase.remoteString) + " ");
				        builder.Append(Basic.XString.DESEncrypt(Date.ToString(SQLiteBase.timePattern), SQLiteBase.remoteString) + " ");
				        builder.AppendLine("");
				    }
				}
			}
	        
            return builder.ToString();
		}

		private string Date2Href(DateTime d)
		{
		    // Today's date gets a larger red bold link; other days get a plain link to the same
		    // page.
		    if (d.Year == DateTime.Now.Year && d.Month == DateTime.Now.Month && d.Day == DateTime.Now.Day)
		    {
		        return "<a href=\"/desk/arrangeShow.aspx?date=" + d.ToString(SQLiteBase.datePattern) + "\" "
            		+ "style=\"font-size:20px;color:#FF0000;font-weight:bold;\" title=\"\">" 
            		+ String.Format("{0:D2}",d.Day) + "</a>";  
		    }
		    
		    return "<a href=\"/desk/arrangeShow.aspx?date=" + d.ToString(SQLiteBase.datePattern) + "\" "
            		+ "style=\"font-size:20px;\" title=\"\">" + String.Format("{0:D2}",d.Day) + "</a>";
		}
		
		private string EventOfDay(List<EventInfo> list, DateTime d)
		{
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			int nCount = 0;
			
		    for(int i=0; i<list.Count; i++)
		    {
		        EventInfo info = list[i];
		        if ( info.Date.Year == d.Year && info.Date.Month == d.Month && info.Date.Day == d.Day )
		        {
		            // Only the first three matching events are listed, each trimmed to five title
		            // characters, but nCount keeps counting all of them.
		            if ( nCount < 3 )
		            {
		                if ( info.Title.Length > 5 )
		                {
					        builder.AppendLine( info.Date.ToString("HH:mm") + " " + info.Title.Substring(0,5)+ "<br>");
		                }
		                else
		                {
					        builder.AppendLine( info.Date.ToString("HH:mm") + " " + info.Title+ "<br>");
		                }
				    }
				    
				    nCount++;
		        }
		    }
		    
		    // A day with three or more events gets a star and a tooltip; a day with none shows a
		    // large grey day number instead of a link.
		    if ( nCount > 0 )
		    {
		        if ( nCount < 3 )
		        {
		            return Date2Href(d) + "<br><div id=\"cal_detail\">"
					    + builder.ToString()
					    + "</div>";
			    }

		        return Date2Href(d).Replace("title=\"\"", "title=\"星号表示今天有超过3个事件\"") 
				    + " *"
					+ "<br><div id=\"cal_detail\">"
					+ builder.ToString()
					+ "</div>";
		    }

		    return "<font style=\"font-size:36px;color:#AAAAAA;padding-top:10px;\">" 
                + String.Format("{0:D2}",d.Day) 
                + "</font>";
		}

		public string Show(int year, int month, int day, ref string DateTitle)
		{
		    // The month window runs from the 1st at midnight to one second before the next month,
		    // e.g. 2 March 00:00:00 through 31 March 23:59:59 for March.
		    DateTime dt = DateTime.Parse(year+"-"+month+"-1 00:00:00");
		    DateTime next = dt.AddMonths(1);
		    DateTime end = next.AddSeconds(-1);
		    
		    List<EventInfo> list = new List<EventInfo>();
		    
		    string strSql="";
			strSql += "SELECT * FROM " + Database + " ";
			strSql += "WHERE DAction>'" + dt.ToString(SQLiteBase.timePattern) 
                + "' AND DAction<'" + end.ToString(SQLiteBase.timePattern) + "' ";
			strSql += "ORDER BY id";
			
			using (SQLiteDataReader reader = Events.ExecuteReader(strSql))
			{
				while(reader.Read())
				{
				    Level = int.Parse(reader["Level"].ToString());
				    // Only level-1 rows are collected for the calendar; other levels in the window
				    // are read and dropped.
				    if ( Level == 1 )
				    {
					    Id = int.Parse(reader["id"].ToString());
					    Title = reader["Title"].ToString();
					    DAction = DateTime.Parse(reader["DAction"].ToString());
					    
					    EventInfo info = new EventInfo();
					    info.Id = Id;
					    info.Title = Title;
					    info.Date = DAction;
					    
					    list.Add(info);
				    }
				}
			}
		
		    string forecolor = "#000000";
		    string backcolor = "#C0C0C0";
		    
		    System.Text.StringBuilder builder = new System.Text.StringBuilder();
		    builder.AppendLine("<style>");
		    builder.AppendLine("<!--");
		    builder.AppendLine("#cal_space { float:left;text-align:center;width:110px;height:70px;margin:2px;padding-top:2px;border:solid 1px " + backcolor + ";background-color:#FFFFFF;font-size:9px;color:#FFFFFF; } ");
		    builder.AppendLine("#cal_href_w1 { float:left;text-align:center;width:110px;height:24px;margin:2px;padding-top:2px;border:solid 1px " + backcolor + ";background-color:#A0A0EE;font-size:16px;color:#000000; } ");
		    builder.AppendLine("#cal_href_w2 { float:left;text-align:center;width:110px;height:24px;margin:2px;padding-top:2px;border:solid 1px " + backcolor + ";background-color:#E09090;font-size:16px;color:#000000; } ");
		    builder.AppendLine("#cal_href_h { float:left;text-align:center;width:110px;height:70px;margin:2px;padding-top:2px;border:solid 1px " + backcolor + ";background-color:#F0F0A0;font-size:9px;color:" + forecolor + "; } ");
		    builder.AppendLine("#cal_href_n { float:left;text-align:center;width:110px;height:70px;margin:2px;padding-top:2px;border:solid 1px " + backcolor + ";background-color:#E0E0E0;font-size:9px;color:" + forecolor + "; } ");
		    builder.AppendLine("#cal_detail { text-align:left;font-size:10px;padding-left:5px;padding-top:5px;line-height:12px; } ");
		    builder.AppendLine("//-->");
		    builder.AppendLine("</style>");
		    
		    DateTime temp = dt.AddMonths(-1);
		    // DateTitle gets links to the previous and next months around the selected day's date
		    // and weekday name.
		    DateTitle = "" + "[<a href=\"?y="+temp.Year+"&m="+temp.Month+"\">&lt;&lt;"+temp.Month+"月</a>] ";
		    
		    string week = "日,一,二,三,四,五,六";
		    string[] weeks = week.Split(',');
		    
			DateTitle = DateTitle + "" + year + "年" + month + "月" + day + "日 " ;
			DateTime now_date = DateTime.Parse(year+"-"+month+"-"+day+" 00:00:00");
			DateTitle = DateTitle + "星期" + weeks[ (int)now_date.DayOfWeek ] + " "; 
		    
		    temp = dt.AddMonths(1);
		    DateTitle = DateTitle + "[<a href=\"?y="+temp.Year+"&m="+temp.Month+"\">&gt;&gt;"+temp.Month+"月</a>] ";
		    
		    builder.Append("<div id=\"cal_href_w2\">星期日</div>");
		    builder.Append("<div id=\"cal_href_w1\">星期一</div>");
		    builder.Append("<div id=\"cal_href_w1\">星期二</div>");
		    builder.Append("<div id=\"cal_href_w1\">星期三</div>");
		    builder.Append("<div id=\"cal_href_w1\">星期四</div>");
		    builder.Append("<div id=\"cal_href_w1\">星期五</div>");
		    builder.Append("<div id=\"cal_href_w2\">星期六</div>");
			
			int count = 0;
			
		    for(int i=1; i<=end.Day; i++)
		    {
		        DateTime d = DateTime.Parse(year+"-"+month+"-"+i+" "+"00:00:00");
		        if ( i == 1 )
		        {
		            // Leading empty cells equal the first day's DayOfWeek, with Sunday as zero, so
		            // the 1st lands under its weekday header.
		            int blanks = (int)d.DayOfWeek;
		            if ( blanks > 0 )
		            {
		                for(int j=0; j<blanks; j++)
		                {
		                    builder.Append("<div id=\"cal_space\"></div>");
		                    count++;
		                }
		            }
		        }
		        
		        int weekday = (int)d.DayOfWeek;
		        if ( weekday == 0 || weekday == 6 ) //周末
		        {
                    builder.Append("<div id=\"cal_href_h\">");
		        }
		        else
		        {
                    builder.Append("<div id=\"cal_href_n\">");
		        }
                builder.Append(EventOfDay(list, d));
                builder.Append("</div>");
                count++;
		    }
		    
		    // Trailing empty cells pad the grid to whole weeks: a month whose 1st is a Wednesday
		    // with 31 days uses 3 + 31 = 34 cells, so one more is added to reach 35.
		    for(;count % 7 != 0 ; count++)
		    {
		        builder.Append("<div id=\"cal_space\"></div>");
		    }
		    
            builder.AppendLine("<div style=\"clear:both;width:1px;height:0px;font-size:1px;line-height:1px;\"></div>");
		    builder.AppendLine("</div>");
		    return builder.ToString();
		}
		
		public string EventsOfDay(int year, int month, int day)
		{
		    DateTime dt = DateTime.Parse(year+"-"+month+"-"+day+" "+"00:00:00");
		    DateTime next = dt.AddDays(1);
		    
		    System.Text.StringBuilder builder = new System.Text.StringBuilder();
		    
		    string strSql="";
			strSql += "SELECT * FROM " + Database + " ";
			strSql += "WHERE DAction>'" + dt.ToString(SQLiteBase.timePattern) 
                + "' AND DAction<'" + next.ToString(SQLiteBase.timePattern) + "' ";
			// Unlike Show, rows here are ordered by the Date column, and each level-1 title's line
			// breaks become HTML breaks.
			strSql += "ORDER BY Date";
			
			using (SQLiteDataReader reader = Events.ExecuteReader(strSql))
			{
				while(reader.Read())
				{
				    DAction = DateTime.Parse(reader["DAction"].ToString());
				    Id = int.Parse(reader["id"].ToString());
				    Title = reader["Title"].ToString();
				    Level = int.Parse(reader["Level"].ToString());
				    if ( Level == 1 )
				    {
				        builder.AppendLine("<b>" + DAction.ToString("yyyy-MM-dd HH:mm") + "</b><br>");
				        builder.AppendLine("" + Title.Replace("\n","<br>\n") + "<br>");
				        builder.AppendLine("<br>");
				    }
				}
			}
		    
		    return builder.ToString();
		}
		
		/// <summary>
		/// The brackets quote the table name in every query the class builds.
		/// </summary>
		private static string Database = "[tblEVENTS]";
    }
}
