/*
 * Renders a user's folder under /共享/给同事/ as HTML panels of subfolders and files, stored in Drivers
 * for the page markup. Page_Load checks remote registration through Onlines. It takes the folder
 * from the dir request value, or else uses the user's own folder and creates it if absent, and
 * redirects away any dir that lies outside that folder. Subfolder panels link back to this page
 * with a new dir, and file panels link to the file's path under the site root. PathEncode escapes
 * those links, PathShortName gives display names and FileIcon picks images.
 */
using System;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.IO;
using DocSharer.Web.Entity;

namespace DocSharer.Web.Pages
{
    public class _Desk_Files : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            Onlines online = new Onlines();
            // The return ends the handler after the redirect call, so no folder work runs for
            // users without remote registration.
            if (online.IsRemoteRegist == false)
            {
                Response.Redirect("/desk/Err.aspx");
                return;
            }
            string username = online.Item.Name;
            StringBuilder HtmlString = new StringBuilder();
            // root turns physical file paths back into site URLs below. path is the user's own
            // folder and decides whether an up link is shown.
            string root = Server.MapPath("/");
            string ziyuan = Server.MapPath("/共享/给同事/");
            string path = ziyuan + "/" + username;
            string dir = "";
            if (Request["dir"] != null)
            {
                dir = Request["dir"].ToString();
            }
            else
            {
                dir = Server.MapPath("/共享/给同事/" + username);
                if (Directory.Exists(dir) == false)
                {
                    Directory.CreateDirectory(dir);
                }
            }
            // IsInsideFolder resolves dir to a full path first, so a value whose resolved path
            // leaves the user's folder redirects to the error page.
            if (IsInsideFolder(dir, Path.Combine(ziyuan, username)) == false)
            {
                Response.Redirect("/desk/Err.aspx?msg=invalid_user");
                return;
            }
            //
            Current = HttpUtility.HtmlEncode(Request.ServerVariables["SERVER_NAME"].ToString() + "/desk/共享/给同事/" + 
                      dir.Substring(ziyuan.Length).ToString());
            //
            string parent = PathParent(dir);
            // An up link appears only when dir is longer than the user's folder path, so the
            // user's own folder shows none.
            if(dir.Length > path.Length)
            {
                HtmlString.AppendLine("<div id=\"panel\">");
                HtmlString.AppendLine("<a href=\"?dir=" + HttpUtility.HtmlAttributeEncode(PathEncode(parent)) + "\"><img src=\"/images/file_folder.gif\"></a><br>");
                HtmlString.AppendLine("上级目录");
                HtmlString.AppendLine("</div>");
            }
            //
            string[] entries = Directory.GetFileSystemEntries(dir);
            //
            if (entries != null)
            {
                // 目录
                for (int i = 0; i < entries.Length; i++)
                {
                    // Two passes over the same entries list all folders before all files.
                    if (Directory.Exists(entries[i]) == true)
                    {
                        // The name is HTML-encoded, then JavaScript-escaped, then
                        // attribute-encoded, because it sits inside an attribute, inside a script
                        // string, and is finally written as HTML through innerHTML.
                        HtmlString.AppendLine("<div id=\"panel\" onmouseover=\"javscript:$('pathname').innerHTML='" + HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(HttpUtility.HtmlEncode(PathShortName(entries[i])))) + "';\" onmouseout=\"javscript:$('pathname').innerHTML='';\">");
                        HtmlString.AppendLine("<a href=\"?dir=" + HttpUtility.HtmlAttributeEncode(PathEncode(entries[i])) + "\"><img src=\"/images/file_folder.gif\" title=\"" + HttpUtility.HtmlAttributeEncode(PathShortName(entries[i])) + "\"></a><br>");
                        HtmlString.AppendLine("" + HttpUtility.HtmlEncode(PathShortName(entries[i])) + "<br>");
                        HtmlString.AppendLine("</div>");
                    }
                }
                // 文件
                for (int i = 0; i < entries.Length; i++)
                {
                    if (File.Exists(entries[i]) == true)
                    {
                        HtmlString.AppendLine("<div id=\"panel\" onmouseover=\"javscript:$('pathname').innerHTML='" + HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(HttpUtility.HtmlEncode(PathShortName(entries[i])))) + "';\" onmouseout=\"javscript:$('pathname').innerHTML='';\">");
                        String relative = entries[i];
                        relative = relative.Replace(root, "");
                        relative = relative.Replace("\\", "/");
                        HtmlString.AppendLine("<a href=\"/" + HttpUtility.HtmlAttributeEncode(PathEncode(relative)) + "\" target=\"_blank\"><img src=\"/images/" + FileIcon(entries[i]) + "\" title=\"" + HttpUtility.HtmlAttributeEncode(PathShortName(entries[i])) + "\"></a><br>");
                        HtmlString.AppendLine("" + HttpUtility.HtmlEncode(PathShortName(entries[i])) + "<br>");
                        HtmlString.AppendLine("</div>");
                    }
                }
            }
            //
            Drivers = HtmlString.ToString();
        }

        //
        // 属性访问
        //
        
        public string Current = "我的电脑";
        /// <summary>
        /// Drivers receives the panel HTML built in Page_Load; Current holds the encoded server
        /// name and location shown to the user.
        /// </summary>
        public string Drivers = "";
        public string FileList = "";
        public string UserList = "";
        
        //
        // 磁盘管理方法
        //

        private String PathEncode(String path)
        {
            // Backslashes become slashes, and each segment has %, #, &, + and ? escaped, with %
            // first so the later escapes are not escaped again. A leading or trailing slash is
            // kept. Example: C:\a b\x#1 becomes C:/a b/x%231.
            string PathString = path.Replace("\\", "/");
            string rootFront = "";
            if (PathString.StartsWith("/")) rootFront = "/";
            string rootBack = "";
            if (PathString.EndsWith("/")) rootBack = "/";
            string[] array_path = PathString.Split('/');
            StringBuilder encoded = new StringBuilder();
            foreach(string segment in array_path)
            {
                // 网址中另有含义的字符逐段转义
                encoded.Append(segment.Replace("%", "%25").Replace("#", "%23").Replace("&", "%26").Replace("+", "%2B").Replace("?", "%3F") + "/");
            }
            string RoutePath = rootFront + encoded.ToString();
            // Every segment is followed by "/", so the last one is removed unless the input itself
            // ended with a slash.
            if (rootBack == "") RoutePath = RoutePath.Substring(0, RoutePath.Length - 1);
            return RoutePath;
        }
        private bool IsInsideFolder(string path, string folder)
        {
            // Both paths are normalised with GetFullPath, stripped of trailing separators and
            // compared case-insensitively. A path counts as inside when it equals the folder or
            // starts with the folder plus a separator, so a sibling such as u2 does not count as
            // inside u.
            string fullFolder = Path.GetFullPath(folder).TrimEnd('\\', '/');
            string fullPath = Path.GetFullPath(path).TrimEnd('\\', '/');
            return fullPath.Equals(fullFolder, StringComparison.OrdinalIgnoreCase) ||
                   fullPath.StartsWith(fullFolder + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }
        public string PathParent(string path)
        {
            // Only "/" is treated as a separator. A trailing slash is dropped and the text is cut
            // at the last "/", so a/b/c/ gives a/b; a path with no "/" comes back unchanged.
            if (path.EndsWith("/")) path = path.Substring(0, path.Length - 1);
            if (path.Contains("/")) return path.Substring(0, path.LastIndexOf("/")); else return path;
        }
        public string PathShortName(string path)
        {
            // Returns the text after the last \ or /. A path ending in a backslash comes back
            // whole, and so does one with neither separator, since LastIndexOfAny gives -1 there.
            if (path.EndsWith("\\")) return path; return path.Substring(path.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
        }
        private String FileIcon(string filename)
        {
            FileInfo fileinfo = new FileInfo(filename);
            // The extension is lower-cased before matching; unlisted or missing extensions get
            // file_txt.gif.
            String ext = fileinfo.Extension.ToLower();
            if (ext == ".rar" || ext == ".zip") return "file_zip.gif";
            if (ext == ".doc" || ext == ".docx") return "file_doc.gif";
            if (ext == ".xls" || ext == ".xlsx") return "file_xls.gif";
            if (ext == ".ppt" || ext == ".pptx") return "file_ppt.gif";
            if (ext == ".c") return "file_c.gif";
            if (ext == ".cpp") return "file_cpp.gif";
            if (ext == ".h" || ext == ".hpp") return "file_h.gif";
            if (ext == ".cs") return "file_cs.gif";
            if (ext == ".js") return "file_js.gif";
            if (ext == ".css" || ext == ".ini") return "file_sys.gif";
            if (ext == ".exe") return "file_exe.gif";
            if (ext == ".html" || ext == ".htm" || ext == ".asp" || ext == ".aspx") return "file_html.gif";
            if (ext == ".chm") return "file_chm.gif";
            if (ext == ".xml") return "file_xml.gif";
            if (ext == ".jpg" || ext == ".gif" || ext == ".jpeg" || ext == ".bmp" || ext == ".tiff") return "file_img.gif";
            return "file_txt.gif";
        }
    }
}
