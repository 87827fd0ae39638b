/*
 * Shows and edits one Friends record. A query id loads the record and checks the matching group
 * option. A post with a positive Group and a non-empty Memo saves the fields through ImportUpdate,
 * then redirects back with opr set, which shows the completion message. When the stored record had
 * no birthday and one is now posted, a yearly schedule entry is also created.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text.RegularExpressions;
using DocSharer.Web.Entity;

namespace DocSharer.Web.Pages
{
    public partial class _Desk_PeopleShow : System.Web.UI.Page
    {
        public string Birthday = "";
        public string PageOk = "";
        public Friends pc = new Friends();
        public string[] GroupInfo = new string[4] { "", "", "", "", };
        protected void Page_Load(object sender, EventArgs e)
        {
            Onlines o = new Onlines();
            if (o.IsLocalRegist == false)
            {
                Response.Redirect("/desk/Regist.aspx");
            }

            //外界提交的数据检验

            int id = -1;
            if (Request.QueryString["id"] != null)
            {
                id = int.Parse(Request.QueryString["id"].ToString());
            }
            if (id > 0)
            {
                pc.Id = id;
                pc.Load();

                // GroupInfo has four slots indexed by Group minus one, so Group 2 checks
                // GroupInfo[1]; Group must lie between 1 and 4.
                this.GroupInfo[(pc.Group - 1)] = "checked";
            }

            //成功处理提示页面
            if (Request.QueryString["opr"] != null)
            {
                this.PageOk = "<font color=red>修改结束，请关闭窗口并刷新页面!</font>";
            }

            if (Request.Form["Id"] != null)
            {
                // A posted Id replaces the query id, and that id is used for both the update and
                // the redirect.
                id = int.Parse(Request.Form["Id"].ToString().Trim());
            }
            int group = -1;
            if (Request.Form["Group"] != null)
            {
                group = int.Parse(Request.Form["Group"].ToString().Trim());
            }
            string name = "";
            if (Request.Form["Name"] != null)
            {
                name = Request.Form["Name"].ToString().Trim();
            }
            string mobile = "";
            if (Request.Form["Mobile"] != null)
            {
                mobile = Request.Form["Mobile"].ToString().Trim();
            }
            string memo = "";
            if (Request.Form["Memo"] != null)
            {
                // Newlines become spaces so the memo stays on one line once it is joined with name
                // and mobile.
                memo = Request.Form["Memo"].ToString().Trim().Replace("\n", " ");
            }
            if (Request.Form["Birthday"] != null)
            {
                this.Birthday = Request.Form["Birthday"].ToString().Trim();
            }

            if (group > 0
                && memo.Length > 0)
            {
                if (pc.Ext.Birthday.Length < 1 && this.Birthday.Length > 0)
                { //新增生日记事，在日程表上显示
                    // An unparseable birthday only skips the schedule entry; the record is still
                    // saved below.
                    try
                    {
                        DateTime day = DateTime.Parse(this.Birthday);
                        Schadule schadule = new Schadule();
                        schadule.Title = name + "的生日是" + this.Birthday;
                        schadule.Style = "year";
                        // Month and day without padding, so 1990-03-05 gives 3-5.
                        schadule.Stamp = day.Month + "-" + day.Day;
                        schadule.Save();
                    }
                    catch { }
                }

                pc.Ext.Birthday = this.Birthday;//确认数据能正规化后，保存在数据库
                pc.ImportUpdate(id, group, name + " " + mobile + " " + memo, this.Birthday);
                Response.Redirect("/desk/peopleShow.aspx?id=" + id + "&opr=ok");
            }

        }

    }
}
