/*
 * Appends timestamped lines to a log file under the site root; the static lock serializes writes
 * from every instance and thread in the process.
 */
using System;
using System.IO;

namespace DocSharer.Web.Basic
{
    /// <summary>
    /// 运行日志(data\log.txt)
    /// </summary>
    public class XLogs
    {
        private static readonly object locker = new object();

        public void SavetoFile(string text)
        {
            lock (locker)
            {
                File.AppendAllText(SQLiteBase.webRoot + @"\data\log.txt", DateTime.Now.ToString(SQLiteBase.timePattern) + " " + text + Environment.NewLine);
            }
        }
    }
}
