/*
 * Stores named settings as rows of tblSYSTEM, keeping name and value in fields encoded by
 * XString.DESEncrypt with a key built from the row's date. The Date setter rebuilds that key, so a
 * row read from the table must set Date before its raw encoded fields are assigned, or the getters
 * decode with the wrong key. Save replaces any row with the same name checksum, Load reads one row
 * by Id, and Find, which the indexer calls, scans every row.
 */
using System;
using System.Data.SQLite;
using System.Security;
using System.Web;
using System.Text;
using System.Drawing.Imaging;
namespace DocSharer.Web.Entity
{
	public class Configs: DocSharer.Web.Basic.SQLiteHelper
	{
		private static string Database = "[tblSYSTEM]"; 
		private int _Id;
		/// <summary>
		/// The key first comes from the construction time; assigning Date replaces it, and fields
		/// already encoded under the old key are not re-encoded.
		/// </summary>
		private string CryptString=DocSharer.Web.Basic.SQLiteBase.PrinterName(DateTime.Now.ToString(DocSharer.Web.Basic.SQLiteBase.timePattern));
		private string _ParaName="";
		private string _ParaValue="";
		private DateTime _Date=DateTime.Now;

		public Configs()
		{
		}

		public int Id
		{
			get { return _Id;  }
			set { _Id = value; }
		}

		public string ParaName
		{
			get { return DocSharer.Web.Basic.XString.DESDecrypt(_ParaName,CryptString);  }
			set { _ParaName = DocSharer.Web.Basic.XString.DESEncrypt(value,CryptString); }
		}

		public string ParaValue
		{
			get { return DocSharer.Web.Basic.XString.DESDecrypt(_ParaValue,CryptString); }
			set { _ParaValue = DocSharer.Web.Basic.XString.DESEncrypt(value,CryptString); }
		}

		public DateTime Date
		{
			get { return _Date; }
			set 
			{ 
				_Date = value;
				CryptString = DocSharer.Web.Basic.SQLiteBase.PrinterName(_Date.ToString(DocSharer.Web.Basic.SQLiteBase.timePattern));
			} 
		}

		public void Save()
		{
			StringBuilder buffer = new StringBuilder();

			// Deleting by the checksum of the decoded name before inserting means saving an
			// existing name replaces its row instead of adding a second one.
			buffer.Append("DELETE FROM "+Database+" WHERE Checksum="+DocSharer.Web.Basic.CheckSum.Value(ParaName)+";");

			buffer.Append("INSERT INTO "+Database+" (Checksum,ParaName,ParaValue,Date) VALUES (");
			buffer.Append(""+DocSharer.Web.Basic.CheckSum.Value(ParaName)+",");
			buffer.Append("'"+_ParaName+"',");
			buffer.Append("'"+_ParaValue+"',");
			buffer.Append("'"+Date.ToString(DocSharer.Web.Basic.SQLiteBase.timePattern)+"'");
			buffer.Append(")");
			Configs.ExecuteSql(buffer.ToString());
		}

		public void Delete()
		{
			if(_Id<=0) return;
			string sql = ""; 
			sql+="DELETE FROM "+Database+" ";
			sql+="WHERE id="+_Id+"";
			Configs.ExecuteSql(sql);
		}

		public void Load()
		{ 
			// Going through the setters means a miss on Id leaves encoded empty strings, so both
			// getters then return empty text.
			this.ParaName = "";
			this.ParaValue = ""; 

			string select = "SELECT * FROM "+Database+" WHERE id="+Id+"";
			SQLiteDataReader dr = Configs.ExecuteReader(select);

			try
			{
				if(dr.Read())
				{ 
					Date = DateTime.Parse(dr["Date"].ToString()); 
					_Id = int.Parse(dr["id"].ToString()); 
					_ParaName = dr["ParaName"].ToString();
					_ParaValue = dr["ParaValue"].ToString();
				} 
			}
			finally
			{
				dr.Close();
			}
		}

		public string Find(string name)
		{
			bool find = false;
			 
			string select = "SELECT * FROM "+Database+"";
			SQLiteDataReader dr = Configs.ExecuteReader(select);

			try
			{
				while(dr.Read())
				{
					Date = DateTime.Parse(dr["Date"].ToString());  
					_Id = int.Parse(dr["id"].ToString()); 
					_ParaName = dr["ParaName"].ToString();
					_ParaValue = dr["ParaValue"].ToString();
					// Every row read overwrites this instance's fields, so after a miss the object
					// holds the last row scanned and Find returns an empty string.
					if(ParaName.ToLower()==name.ToLower())
					{
						find = true; break;
					}
				} 
			}
			finally
			{
				dr.Close();
			}
			if(!find) return "";
			return ParaValue;
		}
 
		public string this[string name]
		{
			get 
			{ 
				return this.Find(name); 
			} 
		}
	}
}
