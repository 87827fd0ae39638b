/*
 * Keeps address-book contacts in tblUSER and renders them as an HTML table. The name and the
 * serialized Ext record are stored as text encoded by XString with a key built from the row's
 * date, so each read sets Date before assigning _Name or XML, and one instance is reused for every
 * row while listing or importing. Rows with Group 0 are read by LoadLocal and left out of List.
 * Import turns pasted text into one contact per line and runs every insert through a single
 * ExecuteSqlTran call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Security;
using System.Web;
using System.Text;
using System.Text.RegularExpressions;
using System.Drawing.Imaging;
namespace DocSharer.Web.Entity
{
	public class Friends: DocSharer.Web.Basic.SQLiteHelper
	{
		private static string Database = "[tblUSER]"; 
		private int _Id = 0;
		/// <summary>
		/// Defaults to 1, the first of the groups that GroupName gives its own label.
		/// </summary>
		private int _Group = 1; 
		private string CryptString=DocSharer.Web.Basic.SQLiteBase.PrinterName(DateTime.Now.ToString(DocSharer.Web.Basic.SQLiteBase.timePattern)); 

		/// <summary>
		/// Holds the encoded form; SaveSql and Update write it to the Name column unchanged.
		/// </summary>
		public string _Name="";
		public DocSharer.Web.Entity.FriendExt Ext = new DocSharer.Web.Entity.FriendExt(); 
		 
		private string _XML="";
		private DateTime _Date=DateTime.Now;

		public Friends()
		{
			Date = _Date; //密钥与保存的日期取自同一时刻
		}

		public int Id
		{
			get { return _Id;  }
			set {  _Id = value; }
		}

		public int Group
		{
			get { return _Group; }
			set { _Group = value; }
		}

		public string Name
		{
			// The stored text is decoded with the current CryptString, so Date must already match
			// the row.
			get { return DocSharer.Web.Basic.XString.DESDecrypt(this._Name,CryptString);  }
			set 
			{ 
				_Name = DocSharer.Web.Basic.XString.DESEncrypt(value,CryptString).Replace(" ",""); 
			}
		}
		 
		public string XML
		{
			// Each read serializes the current Ext again and encodes it, so later edits to Ext
			// show up in the next save.
			get 
			{
				_XML = DocSharer.Web.Basic.XmlUtility.XmlSerialize(Ext);
				return DocSharer.Web.Basic.XString.DESEncrypt(_XML,CryptString); 
			}
			set 
			{ 
				// Decodes, turns &lt; and &gt; back into angle brackets, then replaces Ext with a
				// new deserialized object.
				_XML = DocSharer.Web.Basic.XString.DESDecrypt(value,CryptString);
				_XML = _XML.Replace("&lt;","<").Replace("&gt;",">");
				Ext = DocSharer.Web.Basic.XmlUtility.XmlDeserialize<DocSharer.Web.Entity.FriendExt>(_XML);  
			}
		}

 
		public DateTime Date
		{
			get { return _Date;  }
			set 
			{  
				_Date = value;
				CryptString = DocSharer.Web.Basic.SQLiteBase.PrinterName(_Date.ToString(DocSharer.Web.Basic.SQLiteBase.timePattern));
			}
		}

		public string ToString()
		{
			// Joins the decoded name and the Ext contact fields; empty fields still leave their
			// trailing space.
			StringBuilder buffer = new StringBuilder();
			buffer.Append(Name+" ");
			buffer.Append(Ext.Mobile+" ");
			buffer.Append(Ext.Phone+" ");
			buffer.Append(Ext.QQ+" ");
			buffer.Append(Ext.Email+" ");
			buffer.Append(Ext.Memo+" ");
			return buffer.ToString();
		}

		public void Load()
		{
			if(Id<=0) return;

			// The Show counter goes up on every load, and List sorts by Show descending, so
			// often-opened contacts rise to the top.
			string select = "UPDATE "+Database+" SET Show=Show+1 WHERE id="+Id;
			Friends.ExecuteSql(select);

			// If no row matches, Group stays 0 and Name empty, while Ext keeps whatever it held
			// before.
			Group = 0;
			Name = "";

			select = "SELECT * FROM "+Database+" WHERE id="+Id;
			SQLiteDataReader dr = Friends.ExecuteReader(select);

			try
			{
				if(dr.Read())
				{ 
					// Date goes first so the key fits the one the stored Name and XML were encoded
					// with.
					Date = DateTime.Parse(dr["Date"].ToString()); 
					_Group = int.Parse(dr["Group"].ToString());
					_Name = dr["Name"].ToString();

					XML = dr["XML"].ToString();
				} 
			}
			finally
			{
				dr.Close();
			}
		}

		public void LoadLocal()
		{  
			Group = 0;
			Name = "";

			// Only the first Group 0 row is read; further ones are ignored.
			string select = "SELECT * FROM "+Database+" WHERE [Group]=0";
			SQLiteDataReader dr = Friends.ExecuteReader(select);

			try
			{
				if(dr.Read())
				{ 
					Date = DateTime.Parse(dr["Date"].ToString()); 
					_Group = int.Parse(dr["Group"].ToString());
					_Name = dr["Name"].ToString();

					XML = dr["XML"].ToString();
				} 
			}
			finally
			{
				dr.Close();
			}
		}

		/// <summary>
		/// Builds the statement text without running it, so Import can collect many into one
		/// transaction. PinYing holds FirstLetter of the lower-cased decoded name with single
		/// quotes doubled; reading XML serializes Ext again.
		/// </summary>
		public string SaveSql()
		{
			StringBuilder buffer = new StringBuilder();

			// A local record first removes every Group 0 row, so this insert replaces it.
			if(_Group==FriendStyle.Local)
			{
				buffer.Append("DELETE FROM "+Database+" WHERE [Group]=0;"); 
			}

			buffer.Append("INSERT INTO "+Database+" ([Group],[Name],[PinYing],[XML],Date) VALUES (");
			buffer.Append(""+_Group+",");
			buffer.Append("'"+_Name+"',");
			buffer.Append("'"+DocSharer.Web.Basic.Chinese.FirstLetter(Name.ToLower()).Replace("'","''")+"',");
			buffer.Append("'"+XML+"',");
			buffer.Append("'"+Date.ToString(DocSharer.Web.Basic.SQLiteBase.timePattern)+"'");
			buffer.Append(");");

			return buffer.ToString();
		}

		/// <summary>
		/// The Date column is not rewritten, so the fields must be encoded with the key from the
		/// row's stored date, which Load sets before ImportUpdate reaches this point.
		/// </summary>
		private void Update()
		{
			StringBuilder buffer = new StringBuilder();
			buffer.Append("UPDATE "+Database+" SET ");
			buffer.Append("[Group]="+Group+",");
			buffer.Append("[Name]='"+_Name+"',");
			buffer.Append("[PinYing]='"+DocSharer.Web.Basic.Chinese.FirstLetter(Name.ToLower()).Replace("'","''")+"',");
			buffer.Append("XML='"+XML+"' ");
			buffer.Append("WHERE id="+Id+"");
			Friends.ExecuteSql(buffer.ToString());
		}

		public void Delete()
		{
			string sql = "DELETE FROM "+Database+" WHERE id="+Id;
			Friends.ExecuteSql(sql);
		}

		private void DeleteLocal()
		{
			string sql = "DELETE FROM "+Database+" WHERE [Group]=0;";
			Friends.ExecuteSql(sql);
		}

		private string GroupName(int v)
		{
			// Only 1 to 5 get their own label; 0, 9 and any other value fall to the default label.
			switch(v)
			{
				case 1:return "客户";  
				case 2:return "朋友"; 
				case 3:return "亲属";
				case 4:return "同学";
				case 5:return "同事";
				default:return "未分类";
			}
		}

		public string List(int group)
		{
			// Needs HttpContext.Current, so List works only while a request is being handled.
			HttpRequest Request = HttpContext.Current.Request;
			string currentHost = Request.ServerVariables["SERVER_NAME"].ToString(); 

			StringBuilder buffer = new StringBuilder();  

			buffer.AppendLine("<table id=\"friendList\" width=\"100%\" cellpadding=\"0\" cellpadding=\"0\" border=\"1\" bordercolor=\"#3368AA\" style=\"border-collapse:collapse;\">");

			buffer.AppendLine("<tr bgcolor=\"#EEEEEF\">");
			buffer.AppendLine("<td></td>");
			buffer.AppendLine("<td>类别</td>");
			buffer.AppendLine("<td>姓名(<a href=\"?group=9\">↓</a>)</td>");
			buffer.AppendLine("<td>手机</td>");
			buffer.AppendLine("<td>邮件</td>");
			buffer.AppendLine("<td>QQ</td>");    
			buffer.AppendLine("<td></td>");
			buffer.AppendLine("</tr>");

			// With group 0 or less every positive group is listed; a positive group filters to
			// itself, and 9, which the header arrow links to, lists all positive groups sorted by
			// PinYing.
			string select = "SELECT * FROM "+Database+" WHERE [Group]>0 ORDER BY Show DESC,Id DESC";
			if(group>0)
			{
				select = "SELECT * FROM "+Database+" WHERE [Group]="+group+" ORDER BY Show DESC,Id DESC";
			}
			if(group==9)
			{
				select = "SELECT * FROM "+Database+" WHERE [Group]>0 ORDER BY PinYing";
			}

			Onlines onlines = new Onlines();
			 
			int i = 1;
			SQLiteDataReader dr = Friends.ExecuteReader(select);
			try
			{
				while(dr.Read())
				{ 
					// Rows are decoded into this instance in order Date, _Name, XML so each uses
					// the right key.
					Date = DateTime.Parse(dr["Date"].ToString());  
					_Group = int.Parse(dr["Group"].ToString());
					_Name = dr["Name"].ToString();
					
					XML = dr["XML"].ToString(); 

					buffer.AppendLine("<tr id=\"trFriends\">");
					buffer.Append("<td>");
					buffer.Append(Date.ToString(DocSharer.Web.Basic.SQLiteBase.datePattern) + " ");
					buffer.AppendLine("</td>");
					buffer.AppendLine("<td>"+GroupName(Group)+"</td>");
					buffer.Append("<td>");    
					// Carries the name's initials and the mobile text in a hidden input on each
					// row.
					buffer.Append("<input type=\"hidden\" id=\"tdFriends\" value=\""+DocSharer.Web.Basic.Chinese.FirstLetter(this.Name)+" "+this.Ext.Mobile+"\">");
					// Colleagues get a plain name plus an upload link to a matching online peer
					// whose IP differs from this server's name; other groups get a clickable name
					// that opens the detail popup.
					if(Group!=FriendStyle.Colleagues)
					{
						buffer.Append("<span id=\"pitem\" onmouseover=\"$('help').innerHTML='点击查看与修改联系信息';\" onmouseout=\"$('help').innerHTML='';\" onclick=\"PopupShow('浏览并修改详细信息','/desk/peopleShow.aspx?id="+dr["id"].ToString()+"');window.onscroll();\">"+HttpUtility.HtmlEncode(this.Name)+"</span>");
					}
					else
					{
						buffer.Append(HttpUtility.HtmlEncode(this.Name)); 
						Online p = onlines.FindByName(this.Name); 
						if(p!=null && p.IP!=currentHost)
						{
							buffer.Append(" [<a href=\""+p.Http+"/desk/upload.aspx\" target=\"_blank\">↑上传</a>] ");
						}  
					}
					// Rows dated within the last hour are flagged as new.
					if(Date>DateTime.Now.AddHours(-1)) buffer.Append(" [新]");
					buffer.AppendLine("</td>"); 
					buffer.AppendLine("<td>"+HttpUtility.HtmlEncode(Ext.Mobile)+"</td>");
					if(Ext.Email.Contains("@"))
					{
						buffer.AppendLine("<td><a href=\"mailto:"+HttpUtility.HtmlAttributeEncode(Ext.Email)+"\">发邮件</a></td>");
					}
					else
					{
						buffer.AppendLine("<td></td>");
					}
					// QQ values of three characters or fewer get an empty cell.
					if(Ext.QQ.Length>3)
					{
						buffer.AppendLine("<td><a href=\"http://wpa.qq.com/msgrd?v=1&uin="+HttpUtility.HtmlAttributeEncode(Ext.QQ)+"&site=www.site.example&menu=yes\">"+HttpUtility.HtmlEncode(Ext.QQ)+"</a></td>");
					}
					else
					{ 
						buffer.AppendLine("<td></td>");
					} 
					buffer.Append("<td>");    
					buffer.Append("[<span id=\"pdel\" onclick=\"ConfirmDelete("+dr["Id"].ToString()+",'"+HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(this.Name))+"')\">X</span>] ");
					buffer.AppendLine("</td>"); 
					buffer.AppendLine("</tr>");
					i++;
				}  
			}
			finally
			{
				dr.Close(); 
			}

			buffer.AppendLine("<tr bgcolor=\"#EEEEEF\">");
			buffer.AppendLine("<td></td>");
			buffer.AppendLine("<td>类别</td>");
			buffer.AppendLine("<td>姓名</td>");
			buffer.AppendLine("<td>手机</td>");
			buffer.AppendLine("<td>邮件</td>");
			buffer.AppendLine("<td>QQ</td>");  
			buffer.AppendLine("<td></td>");
			buffer.AppendLine("</tr>");

			buffer.AppendLine("</table>"); 
			
			// i is still 1 only when no row was read, and then the whole table is replaced by an
			// introduction text.
			if(i==1)
			{
				buffer.Remove(0,buffer.Length);
				buffer.AppendLine("通讯录用于保存您的客户、朋友、亲属、同学和同事的联系信息；生日会自动提醒；<br>"); 
				buffer.AppendLine("<br>");
				buffer.AppendLine("安全：密码数据仅保存你的电脑，他人无法获知；<br>"); 
				buffer.AppendLine("加密：密码数据被多次加密；<br>");
				buffer.AppendLine("<br>");
				buffer.AppendLine("点击[<a href=\"people.aspx\">+</a>]创建新信息...<br>"); 
				buffer.AppendLine("点击[<a href=\"peopleImport.aspx\">@...</a>]批量导入信息...<br>");
			} 
			
			return buffer.ToString();
		}

		private bool IsMobile(string v)
		{
			// Passes only when the trimmed text is 11 characters, PureNumber of it is also 11
			// characters, and it begins with "1"; "12345" fails on length.
			v = v.Trim();
			if(v.Trim().Length!=11) return false; 
			if(DocSharer.Web.Basic.XString.PureNumber(v).Length!=11) return false; 
			if(!v.StartsWith("1")) return false;
			return true;
		}

		private bool IsMail(string v)
		{
			v = v.Trim();
			// Any text holding both '@' and '.' counts, with no further check of its shape.
			if(v.Contains("@") && v.Contains("."))
			{
				return true;
			}   
			return false;
		}

		private bool IsPhone(string v)
		{
			v = v.Trim();
			// Three ways to pass: PureNumber of it starts with "0", removing hyphens leaves what
			// PureNumber returns, or that result has at least six characters.
			if(DocSharer.Web.Basic.XString.PureNumber(v).StartsWith("0"))
			{
				return true;
			}
			string s = v.Replace("-",""); 
			if(s==DocSharer.Web.Basic.XString.PureNumber(s))
			{
				return true;
			}
			if(DocSharer.Web.Basic.XString.PureNumber(s).Length>=6)
			{
				return true;
			} 
			return false;
		}

		private bool IsQQ(string v)
		{
			v = v.Trim();
			// PureNumber must keep the full length, there must be no leading "0", and the length
			// must be 6 to 10, so "12345" fails and "123456" passes those length checks.
			if(DocSharer.Web.Basic.XString.PureNumber(v).Length==v.Length 
				&& !v.StartsWith("0") 
				&& v.Length>5 && v.Length<11)
			{
				return true;
			}
			return false;
		}

		public void Import(bool run,int group,string vlines)
		{
			ArrayList buffer = new ArrayList();

			Group = group;

			// Ideographic spaces become ordinary spaces so they also split tokens.
			vlines = vlines.Replace("　"," "); 
			string[] lines = vlines.Split('\n');
			foreach(string l in lines)
			{
				string line = l.Replace("\r",""); 
				string[] kvs = line.Split(' '); 
				// Lines with no space at all are skipped.
				if(kvs.Length>=2)
				{ 
					// Fields are cleared for each line, but Birthday and Department as set here
					// are the only Ext parts outside the token loop.
					Name = "";
					Ext.Mobile = "";
					Ext.Department = ""; 
					Ext.QQ = "";
					Ext.Email = "";
					Ext.Memo = "";
					Ext.Phone = "";
					for(int i=0;i<kvs.Length;i++)
					{
						if(kvs[i].Trim().Length>=1)
						{ 
							if(Name.Length<1)
							{
								Name = kvs[i];
							}
							else if(IsMail(kvs[i]))
							{
								Ext.Email += kvs[i].ToLower()+" ";
							}
							else if(IsMobile(kvs[i]))
							{
								Ext.Mobile += kvs[i].ToLower()+" ";
							}
							else if(IsQQ(kvs[i]))
							{
								Ext.QQ += kvs[i].ToLower()+" ";
							}
							else if(IsPhone(kvs[i]))
							{
								Ext.Phone += kvs[i].ToLower()+" ";
							}
							else
							{
								Ext.Memo += kvs[i]+" "; 
							}  
						} 
					} 
					if(Name.Length>0)
					{
						buffer.Add(SaveSql()); 
					}  
				}
				// With run false only the first line is parsed and nothing is executed, leaving
				// its values in the fields for ImportUpdate.
				if(!run) break;
			}
			if(run)
			{
				Friends.ExecuteSqlTran(buffer);
			}
		} 

		public void ImportUpdate(int id,int group,string vlines,string birthday)
		{
			// Load runs first so Date, and with it the key, match the stored row before the first
			// line of vlines overwrites the fields; Load also increments Show.
			this.Id = id;
			this.Load();
			this.Import(false,group,vlines);
			this.Group = group;
			this.Ext.Birthday = birthday;
			this.Update();
		}
	}
}
