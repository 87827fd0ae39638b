/*
 * Blog list page that admits only local, registered visitors, handles a delete command and then
 * picks either the private list or the public list with its sidebar. Response.Redirect ends the
 * response, so later steps run only when both checks pass.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DocSharer.Web.Basic;
using DocSharer.Web.Entity;

namespace DocSharer.Web.Pages
{
    public partial class _Desk_BlogList : System.Web.UI.Page
    {
		public string PageBuffer = "";          //缓冲
        public string PageTitle = "内网博客 人人参与";
        public string PageList = "";
        public string PageEcho = "";

        protected void Page_Load(object sender, EventArgs e)
        {
            Onlines o = new Onlines();
            if ( !o.IsLocal )
            {
                Response.Redirect("/desk/blogpage.aspx");
            }

            if (!o.IsLocalRegist)
			{
				Response.Redirect("/desk/Regist.aspx");
			}

			Blogs blog = new Blogs();
			// A delete runs before any list is built, so the list shown already leaves out the
			// removed entry; a non-numeric id makes int.Parse throw.
			if (Request.QueryString["cmd"] != null   
                && Request.QueryString["cmd"].ToString() == "delete"
                && Request.QueryString["id"] != null )
            {
                int id = int.Parse(Request.QueryString["id"].ToString());
                blog.Id = id;
                blog.Delete();
            }
		    // When group is present but not "1", no list is built and PageBuffer stays empty.
		    if (Request.QueryString["group"] != null )
		    {
		       if (Request.QueryString["group"].ToString() == "1") 
		       {
		           PageBuffer = blog.CryptList();
		           PageTitle  = "私密日记";
		           PageEcho   = "?group=1";
		       }
		    }
		    else
		    {
			    PageBuffer = blog.List();
			    PageList   = o.ListForBlog();
			}
        }
        
    }
}
