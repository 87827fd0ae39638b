/*
 * Logs a search: when query parameter m parses to 0 or more and p is non-empty, p is cleaned by
 * PureSearchText and saved as a History entry with m as its source.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DocSharer.Web.Basic;
namespace DocSharer.Web.Pages
{
	public class _Desk_Ajax_Href : System.Web.UI.Page
	{
		protected void Page_Load(object sender, System.EventArgs e)
		{
			int m = -1; 
			// Missing m stays -1, which skips saving; a non-numeric m makes int.Parse throw.
			if(Request.QueryString["m"]!=null) m=int.Parse(Request.QueryString["m"].ToString());  

			string p= "";
			if(Request.QueryString["p"]!=null) p=Request.QueryString["p"].ToString();  

			if(m>=0 && p.Length>0)
			{
				DocSharer.Web.Entity.History o = new DocSharer.Web.Entity.History(); 
				o.From = m;
				o.Words = DocSharer.Web.Basic.XString.PureSearchText(p); 
				o.Save();  
			}
		}
	}
}
