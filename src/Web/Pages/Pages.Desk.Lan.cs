/*
 * Pages that colleagues' machines call over the LAN. One reports this machine's encrypted MAC and
 * name, one takes a posted list of online and offline colleagues into the online table, and one
 * lists known colleagues. Names travel DES-encrypted with the shared key, and fields are separated
 * by single spaces.
 */
using System;
using System.Data.SQLite;
using System.Text;
using System.Web.UI;
using DocSharer.Web.Basic;
using DocSharer.Web.Entity;

namespace DocSharer.Web.Pages
{
    /// <summary>
    /// 内网扫描的应答：本机 MAC 与注册名称
    /// </summary>
    public class _Desk_Interface_Connect : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            Online local = new Onlines().Local;
            // An unregistered machine answers * in place of the name.
            string name = local.Name.Length > 0 ? XString.DESEncrypt(local.Name, SQLiteBase.remoteString) : "*";
            Response.Write("DocSharer_Web_Server 1 " + XString.DESEncrypt(local.Mac, SQLiteBase.remoteString) + " " + name + " *");
        }
    }

    /// <summary>
    /// 接收在线列表：ONLINE|OFFLINE ip port mac 名称
    /// </summary>
    public class _Desk_Interface_Online : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            string localIP = Networks.LocalIP();
            foreach (string line in (Request.Form["MEMO"] ?? "").Split('\n'))
            {
                string[] u = line.Trim().Split(' ');
                // A line needs at least five space-separated fields, an ONLINE or OFFLINE verb and
                // a 17-character MAC; lines about this machine's own address are ignored.
                if (u.Length < 5 || (u[0] != "ONLINE" && u[0] != "OFFLINE") || u[1] == localIP || u[3].Length != 17)
                {
                    continue;
                }
                string mac = u[3].ToLower();
                // The CRC-32 of the lower-cased MAC is the row key. Deleting by it first means a
                // MAC has at most one row from this page, and OFFLINE simply removes that row.
                long checksum = CheckSum.Value(mac);
                SQLiteHelper.ExecuteSql("DELETE FROM [tblONLINE] WHERE Checksum=@Checksum;", new SQLiteParameter("@Checksum", checksum));
                if (u[0] == "ONLINE")
                {
                    // The address is stored as ip:port, and a non-numeric port makes int.Parse
                    // throw. A name that fails to decrypt is stored empty; names are stored
                    // lower-cased with spaces removed.
                    SQLiteHelper.ExecuteSql("INSERT INTO [tblONLINE] (Mac,IP,Name,Checksum) VALUES (@Mac,@IP,@Name,@Checksum);",
                        new SQLiteParameter("@Mac", mac),
                        new SQLiteParameter("@IP", u[1] + ":" + int.Parse(u[2])),
                        new SQLiteParameter("@Name", XString.DESDecrypt(u[4], SQLiteBase.remoteString).ToLower().Replace(" ", "")),
                        new SQLiteParameter("@Checksum", checksum));
                }
                else
                {
                    // 扫描程序不再把下线的同事报为在线
                    Online known = Global.Scanner == null ? null : Global.Scanner.FindByMac(mac);
                    if (known != null)
                    {
                        known.Weight = 0;
                    }
                }
            }
        }
    }

    /// <summary>
    /// 本机已知的同事：ip port mac 名称
    /// </summary>
    public class _Desk_Ajax_Users : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            Onlines onlines = new Onlines();
            StringBuilder sb = new StringBuilder();
            foreach (Online p in onlines.Items.FindAll(onlines.IsColleague))
            {
                // Each line holds the fields of an ONLINE line without the verb.
                sb.AppendLine(p.IP + " " + p.Port + " " + p.Mac + " " + XString.DESEncrypt(p.Name, SQLiteBase.remoteString));
            }
            Response.Write(sb.ToString());
        }
    }
}
