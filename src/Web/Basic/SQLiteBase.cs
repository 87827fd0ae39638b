/*
 * Base class for the settings every database class shares: the site's root folder, the key used to
 * encrypt names passed between machines and to browsers, date formats, a machine-bound hash, and
 * two HTML escape helpers that undo each other.
 */
using System;
using System.Web;

namespace DocSharer.Web.Basic
{
    /// <summary>
    /// 数据库访问基类：站点目录、内网密钥、日期格式与记录密钥
    /// </summary>
    public class SQLiteBase
    {
        /// <summary>
        /// 站点物理根目录(定时线程中同样可用)
        /// </summary>
        public static readonly string webRoot = (HttpRuntime.AppDomainAppPath ?? AppDomain.CurrentDomain.BaseDirectory).TrimEnd('/', '\\');

        /// <summary>
        /// 内网各电脑共用的传输密钥
        /// </summary>
        public const string remoteString = "DocSharer";

        public const string timePattern = "yyyy-MM-dd HH:mm:ss";
        public const string datePattern = "yyyy-MM-dd";
        public const string shortPattern = "MM-dd HH:mm";

        /// <summary>
        /// 记录密钥：由记录的日期与本机名称生成，数据文件拷贝到其他电脑上无法读取
        /// </summary>
        public static string PrinterName(string text)
        {
            return XString.MD5(text + "@" + Environment.MachineName);
        }

        /// <summary>
        /// 保存前将 html 字符转为实体
        /// </summary>
        public static string UnmarkHtml(string s)
        {
            // & is replaced first, so the & of the entities added afterwards is not escaped again.
            return (s ?? "").Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&#39;");
        }

        /// <summary>
        /// 读取后将实体还原为 html 字符
        /// </summary>
        public static string RemarkHtml(string s)
        {
            // &amp; is restored last, so stored text "&amp;lt;" comes back as "&lt;" and not "<".
            return (s ?? "").Replace("&#39;", "'").Replace("&quot;", "\"").Replace("&gt;", ">").Replace("&lt;", "<").Replace("&amp;", "&");
        }
    }
}
