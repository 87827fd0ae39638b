/*
 * Records an operation from the t and a query parameters and answers with plain text, "OK" once
 * saved or "Error" when either is missing or empty.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DocSharer.Web.Basic;
namespace DocSharer.Web.Pages
{
	public class _Desk_Ajax_Operation : System.Web.UI.Page
	{
		protected void Page_Load(object sender, System.EventArgs e)
		{ 
			string t = ""; 
			if(Request.QueryString["t"]!=null) t=Request.QueryString["t"].ToString();  

			string a = ""; 
			if(Request.QueryString["a"]!=null) a=Request.QueryString["a"].ToString();  

			if(t.Length>0 && a.Length>0)
			{
				DocSharer.Web.Entity.Operations o = new DocSharer.Web.Entity.Operations();
				o.Title = t.ToLower();
				// Forward slashes in the action become backslashes before saving.
				o.Action = a.Replace("/","\\");
				o.Save(); 
				Response.Write("OK");
			}
			else
			{
				Response.Write("Error"); 
			} 
		} 
	}
}
