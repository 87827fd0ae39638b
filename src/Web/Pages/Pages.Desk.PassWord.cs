/*
 * Saves a titled password entry for a locally registered user and then sends the browser to
 * passwordList.aspx. Users who fail the Onlines local check are redirected to the registration
 * page. The form values Title and Password are trimmed, and a PasswordCrypter is filled and saved
 * only when both are non-empty.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DocSharer.Web.Basic;
using DocSharer.Web.Entity;

namespace DocSharer.Web.Pages
{
    public class _Desk_Password : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            //
            // 检查是否是已经注册
            //

            Onlines online = new Onlines();
            if (online.IsLocalRegist == false) Response.Redirect("/desk/Regist.aspx");

            // 
            // 获取表单数据
            //

            string Title = "";
            string Password = "";
            if (Request.Form["Title"] != null)
            {
                Title = Request.Form["Title"].ToString().Trim();
            }
            if (Request.Form["Password"] != null)
            {
                Password = Request.Form["Password"].ToString().Trim();
            }

            //
            // 执行数据更新
            //

            if (Title.Length > 0 && Password.Length > 0)
            {
                PasswordCrypter pc = new PasswordCrypter();
                pc.Title = Title;
                pc.Password = Password;
                pc.Save();
                // The redirect happens only after a save, so an empty or partial form simply
                // renders this page again.
                Response.Redirect("/desk/passwordList.aspx");
            }
        }
    }
}
