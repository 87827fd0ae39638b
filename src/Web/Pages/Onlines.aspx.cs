/*
 * Page_Load creates an Onlines object and keeps its ListForUpload output in the public PageBuffer
 * field, which holds an empty string until Page_Load runs.
 */
namespace DocSharer.Web.Pages
{
    using System;
    using System.Web.UI;
    using DocSharer.Web.Entity;

    public class _Desk_Onlines : Page
    {
        public string PageBuffer = "";

        protected void Page_Load(object sender, EventArgs e)
        {
            Onlines onlines = new Onlines();
            PageBuffer = onlines.ListForUpload();
        }
    }
}
