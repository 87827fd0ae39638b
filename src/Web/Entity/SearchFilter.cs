/*
 * Percent-escapes &, +, = and space in search words for a URL, so "a b&c" becomes "a%20b%26c";
 * null throws.
 */
namespace DocSharer.Web.Entity
{
    /// <summary>
    /// 搜索词放入网址参数前的转义
    /// </summary>
    public class SearchFilter
    {
        public string Execute(string words)
        {
            return words.Replace("&", "%26").Replace("+", "%2B").Replace("=", "%3D").Replace(" ", "%20");
        }
    }
}
