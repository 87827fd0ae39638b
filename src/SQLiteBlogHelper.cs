/*
 * Static data-access helpers bound to blog.sqlite under SQLiteBase.webRoot. Each call opens its
 * own connection, so calls share nothing but the connection string; ExecuteSql and ExecuteSqlTran
 * close it before returning, while ExecuteReader hands its lifetime to the returned reader. SQLite
 * errors surface as a plain Exception carrying only the message.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SQLite;
using DocSharer.Web.Basic;

namespace DocSharer
{
    public abstract class SQLiteBlogHelper : SQLiteBase
    {
        /// <summary>
        /// Built once when the class is first used, so webRoot must already be set and later
        /// changes to it are not picked up.
        /// </summary>
        public static string connectionString = ("Data Source=" + SQLiteBase.webRoot + @"\data\blog.sqlite");

        public SQLiteBlogHelper()
        {
        }

        public static void CompactDB()
        {
            // Runs VACUUM through ExecuteSql, outside any transaction, which SQLite requires for
            // VACUUM.
            ExecuteSql("VACUUM");
        }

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
                    catch (SQLiteException ex)
                    {
                        connection.Close();
                        throw new Exception(ex.Message);
                    }
                }
            }
        }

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
                        // Strings whose trimmed length is 0 or 1 are skipped; the rest run in list
                        // order inside one transaction, committed only after all succeed.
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
                    // Any SQLite error undoes every earlier statement in the list before
                    // rethrowing.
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
        /// <param name="strSQL">查询语句</param>
        /// <returns>SQLiteDataReader</returns>
        public static SQLiteDataReader ExecuteReader(string strSQL)
        {
            SQLiteConnection connection = new SQLiteConnection(connectionString);
            SQLiteCommand cmd = new SQLiteCommand(strSQL, connection);
            try
            {
                connection.Open();
                // CloseConnection ties the connection to the reader: the caller must close the
                // reader, or the connection stays open.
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
