/*
 * Keeps crawler targets, a URL plus keywords, in tblROBOTS through SQLiteRobotHelper and lists
 * them as HTML. Values pass through SQLiteBase.UnmarkHtml when assigned and RemarkHtml when read,
 * and no encoding key is involved. Save inserts a new row, Load and Delete act on one id, and List
 * reuses this instance for every row it renders.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Security;
using System.Web;
using System.Text;
using System.Drawing.Imaging;
namespace DocSharer.Web.Entity
{
	public class Robots: DocSharer.Web.Basic.SQLiteRobotHelper
	{
		private static string Database = "[tblROBOTS]"; 
		private int _Id;
		private string _Url="";
		private string _Keywords="";
		private DateTime _Date=DateTime.Now;

		public Robots()
		{
		}

		public int Id
		{
			get { return _Id;  }
			set { _Id = value; }
		}

		public string Url
		{
			get { return DocSharer.Web.Basic.SQLiteBase.RemarkHtml(_Url);  }
			// Setting stores the UnmarkHtml form; reading gives the RemarkHtml form of it, which
			// is what Save writes.
			set { _Url = DocSharer.Web.Basic.SQLiteBase.UnmarkHtml(value); }
		}

		public string Keywords
		{
			get { return DocSharer.Web.Basic.SQLiteBase.RemarkHtml(_Keywords);  }
			set { _Keywords = DocSharer.Web.Basic.SQLiteBase.UnmarkHtml(value); }
		}

		public DateTime Date
		{
			get { return _Date; }
			set { _Date = value;  }
		}

		public void Save()
		{
			StringBuilder buffer = new StringBuilder(); 
			buffer.Append("INSERT INTO "+Database+" (Url,Keywords,Date) VALUES (");
			// Single quotes are doubled so they stay inside the SQL string literal.
			buffer.Append("'"+Url.Replace("'","''")+"',");
			buffer.Append("'"+Keywords.Replace("'","''")+"',");
			buffer.Append("'"+Date.ToString(DocSharer.Web.Basic.SQLiteBase.timePattern)+"'");
			buffer.Append(")");
			Robots.ExecuteSql(buffer.ToString());
		}

		public void Delete()
		{
			if(_Id<=0) return;
			string sql = ""; 
			sql+="DELETE FROM "+Database+" ";
			sql+="WHERE id="+Id+"";
			Robots.ExecuteSql(sql);
		}

		public void Load(int id)
		{
			// Ids of zero or less are ignored and leave the fields as they were.
			if(id<=0) return;

			string select = "SELECT * FROM "+Database+" WHERE id="+id+"";
			SQLiteDataReader dr = Robots.ExecuteReader(select);

			try
			{
				if(dr.Read())
				{ 
					Date = DateTime.Parse(dr["Date"].ToString());
					this.Id = int.Parse(dr["id"].ToString());
					this.Url = dr["Url"].ToString();
					this.Keywords = dr["Keywords"].ToString(); 
				} 
			}
			finally
			{
				dr.Close();
			}
		}

		public string List()
		{
			StringBuilder buffer = new StringBuilder();

			// Newest rows come first because ids are sorted in descending order.
			string select = "SELECT * FROM "+Database+" ORDER BY id DESC";
			SQLiteDataReader dr = Robots.ExecuteReader(select);
			int i = 1;
			try
			{
				while(dr.Read())
				{
					Date = DateTime.Parse(dr["Date"].ToString()); 
					this.Id = int.Parse(dr["Id"].ToString());
					this.Url = dr["Url"].ToString();
					this.Keywords = dr["Keywords"].ToString(); 
					buffer.Append(Date.ToString(DocSharer.Web.Basic.SQLiteBase.datePattern) + " ");
					// The delete control passes the id and the URL, escaped for JavaScript and
					// then for the attribute.
					buffer.Append("[<span style=\"cursor:pointer;color:#0000DD;text-decoration:underline;\" onclick=\"ConfirmDelete("+Id+",'"+HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(Url))+"')\">X</span>] ");
					// '#' becomes %23 before SearchFilter so it survives the search link's query
					// string, and &#35; in the visible text.
					buffer.Append("[点击查看\"<a id=\"words\" href=\"/desk/search.aspx?m=local&q="+HttpUtility.HtmlAttributeEncode(new SearchFilter().Execute(this.Keywords.Replace("#","%23")))+"\">"+this.Keywords.Replace("#","&#35;")+"</a>\"采集结果] ");
					buffer.Append("<a href=\""+HttpUtility.HtmlAttributeEncode(this.Url)+"\" target=\"_blank\">"+HttpUtility.HtmlEncode(this.Url)+"</a> ");
					buffer.AppendLine("<br><br>"); 
					i++;
				} 
			}
			finally
			{
				dr.Close();
			}
			// i is still 1 only when no row was read, so the introduction replaces an empty list.
			if(i==1)
			{
				buffer.AppendLine("网络爬虫能够帮助你自动抓取互联网关注信息；并保存与本机供您与同事搜索查询！<br>"); 
				buffer.AppendLine("<br>");
				buffer.AppendLine("省时：DocSharer&trade;请告诉从哪儿抓？抓什么？<br>"); 
				buffer.AppendLine("分享：抓取信息所有同事均可以分享；好！<br>");
				buffer.AppendLine("快速：自动按页面更新速度调整抓取周期；快！<br>");
				buffer.AppendLine("<br>");
				buffer.AppendLine("点击[<a href=\"robot.aspx\">+</a>]创建新信息...<br>");
			} 
			return buffer.ToString();
		}
	}
}
