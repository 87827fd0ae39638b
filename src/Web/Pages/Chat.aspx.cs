/*
 * Chat page that sends unregistered visitors to registration, then lists online colleagues and
 * fills the auto-position value. An empty list is replaced by a placeholder message.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DocSharer.Web.Basic;
using DocSharer.Web.Entity;

namespace DocSharer.Web.Pages
{
    public partial class _Desk_Chat : System.Web.UI.Page
    {
        public string PageBuffer = "";
        public string PageAuto = "";
        
        protected void Page_Load(object sender, EventArgs e)
        {
			Onlines o = new Onlines();
			if (!o.IsLocalRegist)
			{
				Response.Redirect("/desk/Regist.aspx");
			}
			
			Onlines onlines = new Onlines();
			PageBuffer = onlines.ListForChat();
			if (PageBuffer.Length < 1)
			{
				PageBuffer = "暂时没有在线同事";
			}
			Chats chats = new Chats();
			PageAuto = chats.AutoPosition();
        }
        
    }
}
