/*
 * Form handler that adds a contact to a group and can also create a yearly birthday reminder. It
 * needs a positive group and a non-empty memo; otherwise the page simply renders with the posted
 * birthday.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DocSharer.Web.Basic;
using DocSharer.Web.Entity;

namespace DocSharer.Web.Pages
{
	public partial class _Desk_People : System.Web.UI.Page
	{
		public string Birthday = "";
		
		protected void Page_Load(object sender, EventArgs e)
		{
			Onlines o = new Onlines();
			if (!o.IsLocalRegist)
			{
				Response.Redirect("/desk/Regist.aspx");
			}
			
			int nGroup = -1;
			if (Request.Form["Group"] != null)
			{
				nGroup   = int.Parse(Request.Form["Group"].ToString().Trim());
			}
			
			string strName = "";
			if ( Request.Form["Name"] != null )
			{
				strName = Request.Form["Name"].ToString().Trim();
			}
			
			string strMemo = "";
			if ( Request.Form["Memo"] != null )
			{
				strMemo = Request.Form["Memo"].ToString().Trim();
				//过滤
				strMemo = strMemo.Replace("\n"," ");
				strMemo = strMemo.Replace("\r"," ");
				strMemo = strMemo.Replace("\t"," ");
			}
			
			if ( Request.Form["Birthday"] != null )
			{
				Birthday   = Request.Form["Birthday"].ToString().Trim();
			}
			
			if (nGroup > 0 && strMemo.Length > 0)
			{
				Friends friends = new Friends();
				friends.Ext.Birthday = Birthday;
				friends.Import( true,
						 nGroup,
						 strName + " " + strMemo );
				//添加生日提醒
				if (Birthday.Length > 0)
				{
					// A birthday that DateTime.Parse rejects is ignored, so the contact is still
					// imported and the redirect still happens; a valid one such as 1990-03-07
					// gives the stamp 3-7.
					try
					{
						DateTime dt = DateTime.Parse(Birthday);
						Schadule schadule = new Schadule();
						schadule.Title = strName + "的生日是" + Birthday;
						schadule.Style = "year";
						schadule.Stamp = dt.Month + "-" + dt.Day;
						schadule.Save();
					}
					catch
					{
					}
				}
				Response.Redirect("/desk/peopleList.aspx" );
			}
		}
		
	}
}
