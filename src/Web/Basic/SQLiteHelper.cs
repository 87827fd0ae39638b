/*
 * Runs SQL against the site's SQLite file, opening a new connection for each call. Every
 * SQLiteException is rethrown as a plain Exception that carries only its message, so callers
 * cannot catch it by type. Readers are the one case where the connection outlives the call.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SQLite;

namespace DocSharer.Web.Basic
{
    /// <summary>
    /// 主数据库(data\docsharer.sqlite)访问类
    /// </summary>
    public abstract class SQLiteHelper : SQLiteBase
    {
        /// <summary>
        /// Static and writable, so changing it redirects every later call in the process.
        /// </summary>
        public static string connectionString = "Data Source=" + webRoot + @"\data\docsharer.sqlite";

        /// <summary>
        /// 执行一条SQL语句(可带参数)，返回影响的记录数
        /// </summary>
        public static int ExecuteSql(string SQLString, params SQLiteParameter[] cmdParms)
        {
            using (SQLiteConnection connection = new SQLiteConnection(connectionString))
            {
                using (SQLiteCommand cmd = new SQLiteCommand(SQLString, connection))
                {
                    try
                    {
                        // Parameters are bound by name, which keeps values out of the SQL text;
                        // with no parameters the array is empty.
                        cmd.Parameters.AddRange(cmdParms);
                        connection.Open();
                        return cmd.ExecuteNonQuery();
                    }
                    catch (SQLiteException ex)
                    {
                        connection.Close();
                        throw new Exception(ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// 执行多条SQL语句，实现数据库事务
        /// </summary>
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
                    for (int n = 0; n < SQLStringList.Count; n++)
                    {
                        string strsql = SQLStringList[n].ToString();
                        // Entries of one character or less after trimming, such as an empty string
                        // or a lone semicolon, are skipped rather than run.
                        if (strsql.Trim().Length > 1)
                        {
                            cmd.CommandText = strsql;
                            cmd.ExecuteNonQuery();
                        }
                    }
                    tx.Commit();
                }
                catch (SQLiteException ex)
                {
                    // A SQLiteException from any statement rolls back the statements already run
                    // from this list.
                    tx.Rollback();
                    throw new Exception(ex.Message);
                }
                finally
                {
                    cmd.Dispose();
                }
            }
        }

        /// <summary>
        /// 执行查询语句，返回SQLiteDataReader ( 注意：调用该方法后，一定要对SQLiteDataReader进行Close )
        /// </summary>
        public static SQLiteDataReader ExecuteReader(string strSQL)
        {
            SQLiteConnection connection = new SQLiteConnection(connectionString);
            SQLiteCommand cmd = new SQLiteCommand(strSQL, connection);
            try
            {
                connection.Open();
                // CloseConnection ties the connection to the reader: closing or disposing the
                // reader closes it, and nothing else will, so callers wrap the reader in using, as
                // HtmlSpider does.
                SQLiteDataReader myReader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                cmd.Dispose(); //读取器关闭时才释放命令，连接随之关闭
                return myReader;
            }
            catch (SQLiteException ex)
            {
                connection.Close();
                throw new Exception(ex.Message);
            }
        }
    }
}
