/*
 * Shows the password list page, sending users who are not locally registered to the registration
 * page first. A delete command with an id removes that entry before the list is built, so the page
 * shows the list after deletion.
 */
using System;
using System.Drawing.Imaging;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DocSharer.Web.Basic;
namespace DocSharer.Web.Pages
{ 
	public class _Desk_PasswordList : System.Web.UI.Page
	{
		public string PageBuffer="";

		protected void Page_Load(object sender, System.EventArgs e)
		{ 
			Entity.Onlines o = new DocSharer.Web.Entity.Onlines();
			// Response.Redirect with a single argument ends the response, so the rest runs only
			// for registered users.
			if(!o.IsLocalRegist)
			{
				Response.Redirect("/desk/Regist.aspx");
			}

			DocSharer.Web.Entity.PasswordCrypter crypter = new DocSharer.Web.Entity.PasswordCrypter();

			if(Request.QueryString["cmd"]!=null)
			{
				string cmd =Request.QueryString["cmd"].ToString();
				if(cmd=="delete" && Request.QueryString["id"]!=null)
				{
					// A non-numeric id makes int.Parse throw.
					int id = int.Parse(Request.QueryString["id"].ToString());
					crypter.Id = id;
					crypter.Delete();
				}
			} 
			this.PageBuffer = crypter.List();
		} 
	}
}
