/*
 * Handles the registration form. Callers that Onlines does not report as local are sent to the
 * file list. For local callers, a non-empty Name is imported as friend entries and saved with the
 * local IP, port and MAC into a cookie. When a birthday is given, it also becomes a yearly
 * schedule entry before the redirect to the welcome page.
 */
namespace DocSharer.Web.Pages
{
    using System;
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using DocSharer.Web.Entity;
    using DocSharer.Web.Basic;
    using System.Drawing.Imaging;

    /// <summary>
    /// 用户注册设定身份
    /// </summary>
    public class _Desk_Regist : System.Web.UI.Page
    {
        public String Birthday = "";
        /// <summary>
        /// 页面加载时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            Onlines me = new Onlines();
            if (me.IsLocal == false)
            {
                // Response.Redirect(url) ends the response, so non-local callers never reach the
                // cookie clearing below.
                Response.Redirect("/desk/files.aspx");
            }
            // Runs on every local request, including a first visit with an empty form, so old
            // identity cookies are dropped before a new one is saved.
            me.CookiesClear();
            String name = "";
            if (Request.Form["Name"] != null)
            {
                name = Request.Form["Name"].ToString().Trim();
            }
            String memo = "";
            if (Request.Form["Memo"] != null)
            {
                memo = Request.Form["Memo"].ToString().Trim();
                // Keeps line breaks and tabs out of the name-plus-memo text passed to Import.
                memo = memo.Replace("\n", " ");
                memo = memo.Replace("\r", " ");
                memo = memo.Replace("\t", " ");
            }
            String birthday = "";
            if (Request.Form["Birthday"] != null)
            {
                birthday = Request.Form["Birthday"].ToString().Trim();
            }            
            if (name.Length > 0)
            {
                /*设定节点名称*/
                Friends friends = new Friends();
                friends.Ext.Birthday = birthday;
                // The same name and memo text is imported twice, under Local and under Colleagues.
                friends.Import(true, FriendStyle.Local, name + " " + memo);
                friends.Import(true, FriendStyle.Colleagues, name + " " + memo);
                /*设定本机名称*/
                Onlines online = new Onlines();
                Online local = online.Local;
                Networks networks = new Networks();
                String mac = networks.GetMacAddress(local.IP);
                Online macLocal = new Online();
                macLocal.IP = local.IP;
                macLocal.Mac = mac;
                macLocal.Name = name;
                macLocal.Port = local.Port;
                online.CookiesSave(macLocal);
                /*生成生日日程*/
                if (birthday.Length > 0)
                {
                    try
                    {
                        DateTime day = DateTime.Parse(birthday);
                        Schadule sch = new Schadule();
                        sch.Title = name + "的生日是" + birthday;
                        sch.Style = "year";
                        // Only the month and day are kept, unpadded, so 1990-03-07 gives the stamp
                        // 3-7.
                        sch.Stamp = day.Month + "-" + day.Day;
                        sch.Save();
                    }
                    catch 
                    { }
                }                   
                /*设定转向目标*/
                Response.Redirect("/desk/browser.aspx?opr=welcome");
            }      
        }
    }
}
