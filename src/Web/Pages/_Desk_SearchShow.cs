/*
 * Renders search results for the q parameter, read from any part of the request, together with
 * History's top entries and search panel. A missing q is passed on as an empty string.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DocSharer.Web.Basic;
namespace DocSharer.Web.Pages
{
	public class _Desk_SearchShow : System.Web.UI.Page
	{
		public string PageBuffer="";
		public string PageHistory="";
		public string PageString="";
		public string PageTitle=""; 
		public string PagePanel="";

		protected void Page_Load(object sender, System.EventArgs e)
		{
			DocSharer.Web.Entity.History his = new DocSharer.Web.Entity.History();
			this.PageHistory = his.Top();
			this.PagePanel = his.SearchPanel();

			string q = "";
			if(Request["q"]!=null)
			{
				q = Request["q"].ToString(); 
			}

			DocSharer.Web.Entity.SearchEngine engine = new Entity.SearchEngine();
			// SearchShow returns the result markup and sets the page title through the ref
			// parameter.
			this.PageBuffer = engine.SearchShow(q,ref this.PageTitle);  
		}
	} 
}
