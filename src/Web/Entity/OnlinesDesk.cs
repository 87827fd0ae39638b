/*
 * Works out who is making the current web request and lists colleagues as HTML links, using the
 * request's HTTP context. A request from this computer is identified by a cookie that holds its
 * IP, port, MAC and encrypted name. A request from elsewhere is matched by address against the
 * known online list. The result is worked out once per instance and cached.
 */
using System;
using System.Text;
using System.Web;
using DocSharer.Web.Basic;

namespace DocSharer.Web.Entity
{
    /// <summary>
    /// 页面所用的在线同事与本机身份
    /// </summary>
    public partial class Onlines
    {
        private const string CookieName = "DOCSHARER";
        private Online _Item;

        private static HttpContext Context
        {
            get { return HttpContext.Current; }
        }

        /// <summary>
        /// 请求是否来自本机
        /// </summary>
        public bool IsLocal
        {
            get
            {
                string ip = Context.Request.UserHostAddress;
                // Both IPv4 and IPv6 loopback count, besides this machine's own LAN address.
                return ip == LocalIP || ip == "127.0.0.1" || ip == "::1";
            }
        }

        /// <summary>
        /// 本机：地址、端口、MAC 与注册的名称
        /// </summary>
        public Online Local
        {
            get
            {
                Friends fs = new Friends();
                fs.LoadLocal();
                Online local = new Online();
                local.IP = LocalIP;
                local.Port = LocalPort;
                local.Mac = Networks.LocalMac();
                local.Name = fs.Name;
                return local;
            }
        }

        /// <summary>
        /// 保存本机用户的身份
        /// </summary>
        public void CookiesSave(Online item)
        {
            HttpCookie cookie = new HttpCookie(CookieName);
            cookie["IP"] = item.IP;
            cookie["Port"] = item.Port.ToString();
            cookie["Mac"] = item.Mac;
            cookie["Name"] = XString.DESEncrypt(item.Name, remoteString);
            // The name is encrypted with the shared key before it goes to the browser, and the
            // cookie lasts a year.
            cookie.Expires = DateTime.Now.AddYears(1);
            Context.Response.Cookies.Set(cookie);
        }

        public void CookiesClear()
        {
            HttpCookie cookie = new HttpCookie(CookieName);
            // A cookie dated in the past makes the browser delete the stored one.
            cookie.Expires = DateTime.Now.AddDays(-1);
            Context.Response.Cookies.Set(cookie);
        }

        /// <summary>
        /// 请求者：本机为身份 cookie，远端为该地址的在线同事；未知时为空
        /// </summary>
        public Online Item
        {
            get
            {
                // The first call fixes the result for this instance, so a new Onlines is needed to
                // see a changed cookie or list.
                if (_Item != null)
                {
                    return _Item;
                }
                _Item = new Online();
                if (IsLocal)
                {
                    HttpCookie cookie = Context.Request.Cookies[CookieName];
                    if (cookie != null && cookie["Name"] != null)
                    {
                        _Item.IP = cookie["IP"] ?? "";
                        // A missing port defaults to 80. A cookie name that fails to decrypt
                        // leaves Name empty, which the Regist checks treat as unregistered.
                        _Item.Port = int.Parse(cookie["Port"] ?? "80");
                        _Item.Mac = cookie["Mac"] ?? "";
                        _Item.Name = XString.DESDecrypt(cookie["Name"], remoteString);
                    }
                }
                else
                {
                    // An unknown remote address keeps the empty Online created above.
                    _Item = FindByIP(Context.Request.UserHostAddress) ?? _Item;
                }
                return _Item;
            }
        }

        /// <summary>
        /// 本机已注册的用户；开始会话
        /// </summary>
        public bool IsLocalRegist
        {
            get
            {
                if (IsLocal && Item.Name.Length > 0)
                {
                    // Reading this property has a side effect: for a registered local user it
                    // stamps the session start time.
                    Context.Session["DOCSHARER_START"] = DateTime.Now;
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// 远端已知的同事
        /// </summary>
        public bool IsRemoteRegist
        {
            // 17 characters is the dashed form of a six-byte MAC, as produced by GetMacAddress.
            get { return !IsLocal && Item.Name.Length > 0 && Item.Mac.Length == 17; }
        }

        public Online FindByChecksum(string checksum)
        {
            // Compares the checksum as text, matching the form written into the chat links below.
            return Items.Find(delegate(Online p) { return p.MacChecksum.ToString() == checksum; });
        }

        // 同事：已知 MAC 的其他电脑
        public bool IsColleague(Online p)
        {
            return p.Mac.Length == 17 && p.IP != LocalIP;
        }

        public string ListForChat()
        {
            StringBuilder sb = new StringBuilder();
            foreach (Online p in Items.FindAll(IsColleague))
            {
                sb.AppendLine("<a id=\"onlines_" + p.MacChecksum + "\" href=\"/desk/chatSay.aspx?user=" + p.MacChecksum + "\">" + HttpUtility.HtmlEncode(p.Name) + "</a><br>");
            }
            return sb.ToString();
        }

        public string ListForUpload()
        {
            return ListLinks("/desk/upload.aspx");
        }

        public string ListForBlog()
        {
            return ListLinks("/desk/blogList.aspx");
        }

        private string ListLinks(string page)
        {
            StringBuilder sb = new StringBuilder();
            foreach (Online p in Items.FindAll(IsColleague))
            {
                // Names are HTML-encoded; the link target is the colleague's Http address with the
                // page path appended.
                sb.AppendLine("<a href=\"" + p.Http + page + "\" target=\"_blank\">" + HttpUtility.HtmlEncode(p.Name) + "</a><br>");
            }
            return sb.ToString();
        }
    }
}
