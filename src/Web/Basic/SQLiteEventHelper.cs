/*
 * Static SQL helpers over one SQLite file whose path is resolved through the current web request.
 * ExecuteSql runs a single statement on its own connection. ExecuteSqlTran runs a list of
 * statements as one transaction. ExecuteReader leaves its connection open until the caller closes
 * the reader. In all three, a SQLiteException comes back as a plain Exception carrying only its
 * message.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SQLite;
using System.Data.Common;
using System.Web;

namespace DocSharer.Web.Basic
{
	/// <summary>
	/// 数据库访问类
	/// </summary>
	public abstract class SQLiteEventHelper : SQLiteBase
	{	
		public SQLiteEventHelper() {}
		/// <summary>
		/// Evaluated when the type is first touched, so that first use must happen inside a request
		/// where HttpContext.Current is set.
		/// </summary>
		public static string connectionString = 
			"Data Source=" + HttpContext.Current.Server.MapPath("/data/event.sqlite");

		///<summary>
		/// 执行SQL语句，返回影响的记录数
		///</summary>
		public static int ExecuteSql(string SQLString)
		{
			using (SQLiteConnection connection = new SQLiteConnection(connectionString))
			{
				using (SQLiteCommand cmd = new SQLiteCommand(SQLString, connection))
				{
					try
					{
						connection.Open();
						int rows = cmd.ExecuteNonQuery();
						return rows;
					}
					catch(System.Data.SQLite.SQLiteException ex)
					{
						connection.Close();
						throw new Exception(ex.Message);
					}				
				}
			}
		}


		///<summary>
		/// 执行多条SQL语句，实现数据库事务。
		///</summary>
		public static void ExecuteSqlTran(ArrayList SQLStringList)
		{
			using (SQLiteConnection conn = new SQLiteConnection(connectionString))
			{
				conn.Open();
				SQLiteCommand cmd = new SQLiteCommand();
				cmd.Connection = conn;
				SQLiteTransaction tx = conn.BeginTransaction();
				cmd.Transaction = tx;
				try
				{
					// Entries whose trimmed text is one character or less are skipped, so blank
					// list items do not abort the transaction; any SQLiteException rolls back
					// every earlier statement in the batch.
					for (int n = 0; n < SQLStringList.Count; n++)
					{
						string strsql = SQLStringList[n].ToString();
						if (strsql.Trim().Length > 1)
						{
							cmd.CommandText = strsql;
							cmd.ExecuteNonQuery();
						}
					}
					tx.Commit();
				}
				catch(System.Data.SQLite.SQLiteException E)
				{
					tx.Rollback();
					throw new Exception(E.Message);
				}
				finally
				{
					cmd.Dispose();
				}
				conn.Close();
			}
		}

		///<summary>
		/// 执行查询语句，返回SQLiteDataReader
		///</summary>
		public static SQLiteDataReader ExecuteReader(string strSQL)
		{
			SQLiteConnection connection = new SQLiteConnection(connectionString);
			SQLiteCommand cmd = new SQLiteCommand(strSQL, connection);
            
			try
			{
				connection.Open();
				// CloseConnection ties the connection's lifetime to the reader, so callers must
				// dispose the reader to release the connection.
				SQLiteDataReader myReader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
				cmd.Dispose(); //读取器关闭时才释放命令，连接随之关闭
				return myReader;
			}
			catch(System.Data.SQLite.SQLiteException e)
			{
				connection.Close();
				throw new Exception(e.Message);
            }
			
		}

	}
	
}
