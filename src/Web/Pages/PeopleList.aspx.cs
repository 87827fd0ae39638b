/*
 * Lists Friends records for the group named in the query string, or group 0 when it is absent.
 * When cmd is delete, it first deletes the record given by id. The HTML goes to PageBuffer for the
 * page markup.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DocSharer.Web.Entity;

namespace DocSharer.Web.Pages
{
    public partial class _Desk_PeopleList : System.Web.UI.Page
    {
        public string PageBuffer = "";

        protected void Page_Load(object sender, EventArgs e)
        {
            Onlines o = new Onlines();
            // Redirect ends the response, so unregistered visitors never reach the delete or list
            // code.
            if (o.IsLocalRegist == false)
            {
                Response.Redirect("/desk/Regist.aspx");
            }

            Friends objFriends = new Friends();

            int id;
            if (Request.QueryString["cmd"] != null
                && Request.QueryString["cmd"].ToString() == "delete"
                && Request.QueryString["id"] != null)
            {
                id = int.Parse(Request.QueryString["id"].ToString());
                objFriends.Id = id;
                objFriends.Delete();
            }

            int group = 0;
            if (Request.QueryString["group"] != null)
            {
                group = int.Parse(Request.QueryString["group"].ToString());
            }
            PageBuffer = objFriends.List(group);
        }
    }
}
