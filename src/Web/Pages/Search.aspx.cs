/*
 * Renders the whole search page as one string and writes it straight to the response, then ends
 * the request so no page markup follows. Query parameters m, f, q and page choose the search: q is
 * normalized with XString.PureSearchText and also shown in the title, and page defaults to 1. When
 * m is lan the SearchEngine runs SearchLan; otherwise it runs SearchLocal with m and f. The
 * History instance supplies both the search panel in the header and the recent-search column
 * beside the results. Visitors who are not registered locally are redirected to the files page
 * before any of this.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text;
using System.Text.RegularExpressions;

using DocSharer.Web.Basic;
using DocSharer.Web.Entity;

namespace DocSharer.Web.Pages
{
    public partial class _Desk_Search : System.Web.UI.Page
    {
   
        protected void Page_Load(object sender, EventArgs e)
        {
            Onlines o = new Onlines();
            if (o.IsLocalRegist == false)
            {
                Response.Redirect("/desk/files.aspx");
            }

            History h = new History();

            // Stays empty without q, so the title then has no bracketed query.
            string Naming = "";
            
            string model = "";
            if (Request.QueryString["m"] != null)
            {
                model = Request.QueryString["m"].ToString();
            }
     
            string form = "";
            if (Request.QueryString["f"] != null)
            {
                form = Request.QueryString["f"].ToString();
            }

            string question = "";
            if (Request.QueryString["q"] != null)
            {
                question = Request.QueryString["q"].ToString();

                //问题规范
                question = XString.PureSearchText(question);
                // The title shows the normalized query in brackets, so a cleaned query abc becomes
                // (abc).
                Naming = "(" + question + ")";
            }

            int page = 1;
            if (Request.QueryString["page"] != null)
            {
                // page must be an integer; anything else makes int.Parse throw before any output.
                page = int.Parse(Request.QueryString["page"].ToString());
            }


            // Clears whatever was buffered so far so only the string built below is sent. The
            // charset matches the GB2312 meta tag written in the head.
            Response.Clear();
            Response.Charset = "GB2312";
            StringBuilder pageBuf = new StringBuilder();

            pageBuf.AppendLine("<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">");
            pageBuf.AppendLine("<html xmlns=\"http://www.w3.org/1999/xhtml\">");
            pageBuf.AppendLine("<head>");
            pageBuf.AppendLine("<title>多谢啦！搜索" + Naming + "！</title>");
            pageBuf.AppendLine("<meta http-equiv=\"content-type\" content=\"text/html; charset=GB2312\" />");
            pageBuf.AppendLine("<meta http-equiv=\"content-language\" content=\"zh-cn\" />");
            pageBuf.AppendLine("<meta http-equiv=\"page-enter\" content=\"blendtrans(duration=0.5)\" />");
            pageBuf.AppendLine("<meta http-equiv=\"page-exit\" content=\"blendtrans(duration=0.5)\" />");
            pageBuf.AppendLine("<link href=\"/common/style.css\" rel=\"stylesheet\" type=\"text/css\"/>");
            pageBuf.AppendLine("<style>");
            pageBuf.AppendLine("#tabSearch td { padding:0px; }");
            pageBuf.AppendLine("#words { cursor:pointer;color:#0000FF;text-decoration: underline; }");
            pageBuf.AppendLine("#searchResult { word-break:break-all; }");
            pageBuf.AppendLine("#searchResult a { font-size:16px;color:#0000FF; }");
            pageBuf.AppendLine("#searchHistory a { font-size:12px;color:#9A0000; }");
            pageBuf.AppendLine("</style>");
            pageBuf.AppendLine("</head>");
            pageBuf.AppendLine("<body>");
            pageBuf.AppendLine("<center>");
            pageBuf.AppendLine("<script language=\"javascript\" src=\"/common/basic.js\"></script>");
            pageBuf.AppendLine("<script language=\"javascript\" src=\"/common/search.js\"></script>");

            pageBuf.AppendLine("<div id=\"divFrame\">");
            pageBuf.AppendLine("<table id=\"MainDiv3\" width=\"860\" cellpadding=\"0\" cellpadding=\"0\" border=\"0\" bordercolor=\"#3368AA\" style=\"border-collapse:collapse;background-image:url(/images/back.jpg);background-repeat:no-repeat;\">");
            pageBuf.AppendLine("<tr style=\"height:178px;\">");
            pageBuf.AppendLine("<td style=\"border-left:solid 1px #3368AA;border-right:solid 1px #3368AA;\">");
            pageBuf.AppendLine("<table width=\"100%\" style=\"height:178px;text-align:left;\">");
            pageBuf.AppendLine("<tr style=\"height:30px;\">");
            pageBuf.AppendLine("<td style=\"padding-left:360px;\">");
            pageBuf.AppendLine("<div style=\"font-size:25px;text-align:left;color:#FFFFFF;\">");
            pageBuf.AppendLine(" ");
            pageBuf.AppendLine("</div>");
            pageBuf.AppendLine("</td>");
            pageBuf.AppendLine("<tr style=\"height:50px;\">");
            pageBuf.AppendLine("<td style=\"padding-left:360px;\">");
            // The output of History.SearchPanel is inserted as raw HTML.
            pageBuf.AppendLine("" + h.SearchPanel() + "");
            pageBuf.AppendLine("</td>");
            pageBuf.AppendLine("</tr>");
            pageBuf.AppendLine("<tr style=\"height:26px !important;height:22px;\">");
            pageBuf.AppendLine("<td>");
            pageBuf.AppendLine("</td>");
            pageBuf.AppendLine("</tr>");
            pageBuf.AppendLine("<tr>");
            pageBuf.AppendLine("<td>");
            // Shows a hint on hover and clears it on mouse-out; a click returns to /desk/.
            pageBuf.AppendLine("<div id=\"divHome\" style=\"width:120px;\" onmouseover=\"this.innerHTML='<br>点房子回主页';\" onmouseout=\"this.innerHTML='';\" onclick=\"window.location='/desk/';\"></div>");
            pageBuf.AppendLine("</td>");
            pageBuf.AppendLine("</tr>");
            pageBuf.AppendLine("</table>");
            pageBuf.AppendLine("</td>");
            pageBuf.AppendLine("</tr>");
            pageBuf.AppendLine("<tr>");
            pageBuf.AppendLine("<td style=\"border-left:solid 1px #3368AA;border-right:solid 1px #3368AA;padding:20px;\" valign=\"top\">");
            pageBuf.AppendLine("<table id=\"tabSearch\" width=\"100%\" height=\"440\" cellpadding=\"0\" cellspacing=\"0\" border=\"0\" style=\"border-collapse:collapse;text-align:left;\">");
            pageBuf.AppendLine("<tr>");
            pageBuf.AppendLine("<td valign=\"top\" style=\"width:550px;padding-right:20px;\">");
            pageBuf.AppendLine("<div id=\"searchResult\">");

            // Results are written into the searchResult div, which the style block sets to break
            // long words.
            SearchEngine engine = new SearchEngine();
            
            // Only the literal model lan goes to SearchLan, which takes no model or form. Every
            // other value, the empty string included, is passed to SearchLocal with the form and
            // page.
            if (model == "lan")
            {
                pageBuf.AppendLine(engine.SearchLan(question,page));
            }
            else
            {
                pageBuf.AppendLine(engine.SearchLocal(model, form, question, page));
            }

            pageBuf.AppendLine("</div>");
            pageBuf.AppendLine("</td>");
            pageBuf.AppendLine("<td valign=\"top\" style=\"width:180px;\">");
            pageBuf.AppendLine("<div id=\"searchHistory\" style=\"width:180px;text-overflow:ellipsis;white-space:nowrap;overflow:hidden;font-size:12px;line-height:22px;\">");
            pageBuf.AppendLine("搜索历史[<a href=\"/desk/searchHistory.aspx\">More...</a>]：<br>");
            pageBuf.AppendLine("<hr noshade size=\"1\" color=\"#888888\">");
            // Recent searches from History.Top fill the right-hand column, whose style clips long
            // lines with an ellipsis.
            pageBuf.AppendLine("" + h.Top() + "");
            pageBuf.AppendLine("</div>");
            pageBuf.AppendLine("</td>");
            pageBuf.AppendLine("</tr>");
            pageBuf.AppendLine("</table>");
            pageBuf.AppendLine("</td>");
            pageBuf.AppendLine("</tr>");
            pageBuf.AppendLine("<tr style=\"height:22px\">");
            pageBuf.AppendLine("<td id=\"Guide\">");
            pageBuf.AppendLine("<LOTTERYMAGIC:footer id=\"footer\" runat=\"server\" />");
            pageBuf.AppendLine("</td>");
            pageBuf.AppendLine("</tr>");
            pageBuf.AppendLine("</table>");
            pageBuf.AppendLine("</div>");
            // This inline script is placed after the markup, so the elements it touches already
            // exist when it runs. It resets the sengine selector to its first option and calls
            // RadioAction and WebEngine from the scripts included above.
            pageBuf.AppendLine("<script language=\"javascript\">");  

            pageBuf.AppendLine("$(\"sengine\").selectedIndex = 0;");
            pageBuf.AppendLine("RadioAction('Group',1);");  
            pageBuf.AppendLine("WebEngine(1);");     
            pageBuf.AppendLine("</script>");

            pageBuf.AppendLine("</center>");
            pageBuf.AppendLine("</body>");
            pageBuf.AppendLine("</html>");

            Response.Write(pageBuf.ToString());
            // Ends the request right after writing, so nothing else from the page is rendered
            // after the built string.
            Response.End();
        }
    }
}
