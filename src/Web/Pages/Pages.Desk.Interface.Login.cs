/*
 * Defines an interface login page whose load handler does nothing, leaving any output to the page
 * markup.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;

namespace DocSharer.Web.Pages
{
    public class _Desk_Interface_Login : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
