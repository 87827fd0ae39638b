/*
 * Records one user action in the operation table, stamped with the current local time as text in
 * the shared time format.
 */
using System;
using System.Data.SQLite;
using DocSharer.Web.Basic;

namespace DocSharer.Web.Entity
{
    /// <summary>
    /// 操作记录
    /// </summary>
    public class Operations : SQLiteHelper
    {
        public string Title = "";
        public string Action = "";

        public void Save()
        {
            ExecuteSql("INSERT INTO [tblOPERATION] (Title,Action,Date) VALUES (@Title,@Action,@Date);",
                new SQLiteParameter("@Title", Title),
                new SQLiteParameter("@Action", Action),
                new SQLiteParameter("@Date", DateTime.Now.ToString(timePattern)));
        }
    }
}
