/*
 * Receives a chat message as the request values MAC, SAYER and MEMO, each passed through
 * XString.DESDecrypt with SQLiteBase.remoteString. It saves them as a Chats record only when both
 * SAYER and MEMO are non-empty; MAC may be empty. The handler writes nothing to the response
 * itself.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using DocSharer.Web.Basic;
using DocSharer.Web.Entity;

namespace DocSharer.Web.Pages
{
    public class _Desk_Interface_Chat : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            string MAC = "";
            if (Request["MAC"] != null)
            {
                MAC = XString.DESDecrypt(Request["MAC"].ToString(), SQLiteBase.remoteString);
            }
            string SAYER = "";
            if (Request["SAYER"] != null)
            {
                SAYER = XString.DESDecrypt(Request["SAYER"].ToString(), SQLiteBase.remoteString);
            }
            string MEMO = "";
            if (Request["MEMO"] != null)
            {
                MEMO = XString.DESDecrypt(Request["MEMO"].ToString(), SQLiteBase.remoteString);
            }
            if (SAYER.Length > 0 && MEMO.Length > 0)
            {
                Chats chats = new Chats();
                chats.Mac = MAC;
                chats.Sayer = SAYER;
                chats.Memo = MEMO;
                chats.Save();
            }
        }
    }
}
