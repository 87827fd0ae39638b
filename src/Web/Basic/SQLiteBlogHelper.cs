/*
 * Static data-access helpers for one SQLite file under the site's /data folder. ExecuteSql runs a
 * single statement, ExecuteSqlTran runs a batch inside one transaction, and ExecuteReader returns
 * an open reader that the caller must close. Each call opens its own connection from the shared
 * connectionString. SQLite errors are rethrown as a plain Exception that carries only the message.
 * Entity classes such as Chats derive from this class to use these helpers against this database.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Data.Common;
using System.Collections;

namespace DocSharer.Web.Basic
{
    /// <summary>
    /// The connectionString initializer runs when the type is first touched and resolves the file
    /// through HttpContext.Current. The first use must therefore happen while a web request is
    /// being handled, because outside one there is no current context to map the path.
    /// </summary>
    public abstract class SQLiteBlogHelper : SQLiteBase
    {
        //blog数据库连接字符串
        public static string connectionString = "Data Source=" + System.Web.HttpContext.Current.Server.MapPath("/data/blog.sqlite");

        /// <summary>
        /// 执行一条不返回结果的SqlString语句，返回执行所影响的行数。
        /// </summary>
        /// <param name="SQLString"></param>
        /// <returns></returns>
        public static int ExecuteSql(string SQLString)
        {
            // The using blocks dispose the command and the connection on every exit, including the
            // throw in the catch below.
            using (SQLiteConnection connection = new SQLiteConnection(connectionString))//创建SQLiteConnection对象
            {
                using (SQLiteCommand cmd = new SQLiteCommand(SQLString, connection))   //创建SQLiteCommand对象
                {
                    try
                    {
                        connection.Open();   //打开SQLiteConnection对象连接
                        int rows = cmd.ExecuteNonQuery();//执行语句并返回受影响的行数
                        return rows;
                    }
                    catch (SQLiteException ex)
                    {
                        connection.Close();
                        // Only the message survives the rethrow. The SQLiteException type, its
                        // error code and the original stack are not visible to callers, and
                        // exceptions of other types pass through unwrapped.
                        throw new Exception(ex.Message);

                    }
                }
            }
        }

        /// <summary>
        /// 执行多条SQL语句，实现数据库事务。
        /// </summary>
        /// <param name="SQLStringList">多条SQL语句</param>		
        public static void ExecuteSqlTran(ArrayList SQLStringList)
        {
            using (SQLiteConnection conn = new SQLiteConnection(connectionString))//创建SQLiteConnection对象
            {
                conn.Open();
                SQLiteCommand cmd = new SQLiteCommand();
                cmd.Connection = conn;
                SQLiteTransaction tx = conn.BeginTransaction();//事务
                cmd.Transaction = tx;
                try
                {
                    // Entries whose trimmed text is one character or less, such as "" or ";", are
                    // skipped. All others run in list order on the same command and transaction.
                    for (int n = 0; n < SQLStringList.Count; n++)
                    {
                        string strsql = SQLStringList[n].ToString();
                        if (strsql.Trim().Length > 1)
                        {
                            cmd.CommandText = strsql;         //新建sql命令
                            cmd.ExecuteNonQuery();          //执行sql命令
                        }
                    }
                    // This line is reached only when every statement succeeded. A SQLiteException
                    // from any of them rolls back the whole batch, so none of the list's changes
                    // remain.
                    tx.Commit();
                }
                catch (SQLiteException ex)
                {
                    tx.Rollback();
                    throw new Exception(ex.Message);
                }
                finally
                {
                    cmd.Dispose();
                }
                conn.Close();
            }

        }

        /// <summary>
        /// 执行一条返回结果的SQL语句
        /// </summary>
        /// <param name="strSQL"></param>
        /// <returns></returns>
        public static SQLiteDataReader ExecuteReader(string strSQL)
        {
            SQLiteConnection connection = new SQLiteConnection(connectionString);
            SQLiteCommand cmd = new SQLiteCommand(strSQL, connection);
            try
            {
                connection.Open();
                // With CommandBehavior.CloseConnection the connection stays open until the
                // returned reader is closed. The caller owns the reader and must close or dispose
                // it, as Chats does with using, to release the connection.
                SQLiteDataReader myReader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
                cmd.Dispose(); //读取器关闭时才释放命令，连接随之关闭
                return myReader;
            }
            catch (SQLiteException ex)
            {
                // The connection is closed only on the failure path, because on success the reader
                // owns it.
                connection.Close();
                throw new Exception(ex.Message);
            }
        }
    }
}
