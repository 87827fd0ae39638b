/*
 * Fills the search history page with History's list and search panel, after redirecting users who
 * are not locally registered to the registration page.
 */
using System;
using System.Web; 
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DocSharer.Web.Basic;
namespace DocSharer.Web.Pages
{
	public class _Desk_SearchHistory : System.Web.UI.Page
	{
		public string PageBuffer="";
		public string PageHistory="";
		public string PagePanel="";  

		protected void Page_Load(object sender, System.EventArgs e)
		{
			Entity.Onlines o = new DocSharer.Web.Entity.Onlines();
			if(!o.IsLocalRegist)
			{
				Response.Redirect("/desk/Regist.aspx");
			}

			DocSharer.Web.Entity.History his = new DocSharer.Web.Entity.History();
			this.PageHistory = his.List();
			this.PagePanel = his.SearchPanel();  
		}
	}
}
