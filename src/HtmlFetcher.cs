/*
 * Turns the raw HTML of a page into a title, a block of body text and, when asked, a list of links
 * to pages on the same site. Execute is the only public entry point. It strips markup that is not
 * content through a fixed chain of regex passes. It then takes the title from <title>, else from
 * the first <h1>, else uses the URL itself. At level 0 it also gathers page links whose anchor
 * text shares at least one character with the Filter string. Results are kept in instance fields
 * that Title and Text read, so each Execute call replaces the previous page's values.
 * CompareLength orders strings from shortest to longest.
 */
namespace DocSharer
{
    using System;
    using System.Text;
    using System.Collections;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;

    /// <summary>
    /// 由html文本中抽取标题内容数据
    /// </summary>
    public class HtmlFetcher
    {
        /// <summary>
        /// Holds the message of the last exception caught while building a Uri in FetchLinks; a
        /// later failure overwrites it.
        /// </summary>
        private string err="";
        private string cTitle="";
        private string cMemo="";
        /// <summary>
        /// Set through Filter. While it is empty, ValidTitle returns false for every title, so
        /// FetchLinks returns an empty list.
        /// </summary>
        private string cFilter="";

        public HtmlFetcher()
        {
        }

        // 分析页面标生题
        public string Title
        {
            get { return cTitle; }
        }

        // 分析页面正文
        public string Text
        {
            get { return cMemo; }
        }

        // 包含关键词列表
        public string Filter
        {
            set { cFilter = value; }
        }

        // 抽取汉字
        private string PureChinese(string inputString)
        {
            // Matches every character outside U+4E00–U+9FA5, the basic CJK ideograph block, so the
            // Replace leaves only Chinese characters. PublishMemo uses the length of that result
            // to judge whether a line is real text.
            Regex regex = new Regex("[^\u4e00-\u9fa5]", RegexOptions.IgnoreCase);
            string strOK = regex.Replace(inputString, "");
            return strOK;
        }

        // 清除 html 注释
        private string RemoveComment(string input)
        {
            string strA = input;
            strA = Regex.Replace(strA, "<!--[^-]*-->", string.Empty, RegexOptions.IgnoreCase);
            return strA;
        }

        // 清除 html 样式
        private string RemoveStyle(string input)
        {
            string strA = input;
            // The lazy .*? together with Singleline removes each style block up to its first
            // closing tag, even when the block spans several lines.
            strA = Regex.Replace(strA, "<style[^>]*?>.*?</style>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return strA;
        }

        // 清除 html 脚本
        private string RemoveScript(string input)
        {
            string strA = input;
            strA = Regex.Replace(strA, "<script[^>]*?>.*?</script>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            strA = Regex.Replace(strA, "<noscript[^>]*?>.*?</noscript>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return strA;
        }

        // 清除 html 选择
        private string RemoveSelect(string input)
        {
            string strA = input;
            strA = Regex.Replace(strA, "<select.*?</select>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return strA;
        }

        // 清除 html 输入
        private string RemoveInput(string input)
        {
            string strA = input;
            // Input and image tags have no closing tag, so only the tag itself is removed, up to
            // its first '>'.
            strA = Regex.Replace(strA, "<input(.*?)>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return strA;
        }

        // 清除图形
        private string RemoveImage(string input)
        {
            string strA = input;
            strA = Regex.Replace(strA, "<img(.*?)>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return strA;
        }

        // 清除嵌套对象
        private string RemoveObject(string input)
        {
            string strA = input;
            strA = Regex.Replace(strA, "<object.*?</object>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return strA;
        }

        // 清除 html 表单
        private string RemoveForm(string input)
        {
            string strA = input;
            strA = Regex.Replace(strA, "<form.*?</form>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return strA;
        }

        // 清除 html 框架
        private string RemoveFrame(string input)
        {
            string strA = input;
            strA = Regex.Replace(strA, "<iframe.*?</iframe>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return strA;
        }

        // 清除 html 行为
        private string RemoveHref(string input)
        {
            string strA = input;
            // The \b makes the pattern match <a> and <a ...> but not tags such as <abbr>. The
            // whole anchor is removed, including its visible text, so link captions never reach
            // Text.
            strA = Regex.Replace(strA, "<a\\b.*?</a>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return strA;
        }

        // 清除 span 标记
        private string RemoveSpans(string input)
        {
            string strA = input;
            // This literal is the full-width ideographic space (U+3000), which Chinese pages often
            // use for indentation.
            strA = Regex.Replace(strA, "　", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            strA = Regex.Replace(strA, "<font(.*?)>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            strA = Regex.Replace(strA, "</font>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            strA = Regex.Replace(strA, "<b>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            strA = Regex.Replace(strA, "</b>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            strA = Regex.Replace(strA, "<strong>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            strA = Regex.Replace(strA, "</strong>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            strA = Regex.Replace(strA, "<u>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            strA = Regex.Replace(strA, "</u>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            strA = Regex.Replace(strA, "<i>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            strA = Regex.Replace(strA, "</i>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            strA = Regex.Replace(strA, "<ul(.*?)>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            strA = Regex.Replace(strA, "</ul>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            strA = Regex.Replace(strA, "<li(.*?)>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            strA = Regex.Replace(strA, "</li>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            strA = Regex.Replace(strA, "<p(.*?)>", "\r\n", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            strA = Regex.Replace(strA, "</p>", "<br>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            strA = Regex.Replace(strA, "<span(.*?)>", "\r\n", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            strA = Regex.Replace(strA, "</span>", "\r\n", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            strA = Regex.Replace(strA, "<br>", "\r\n", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            strA = Regex.Replace(strA, "</br>", "\r\n", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            strA = Regex.Replace(strA, "<br/>", "\r\n", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            strA = Regex.Replace(strA, "<br />", "\r\n", RegexOptions.IgnoreCase | RegexOptions.Singleline);

            return strA;

        }
        // 清除 tags
        private string RemoveTags(string input)
        {
            // Lazy matching removes each tag on its own. After that, any '<' or '>' still in the
            // text cannot belong to a complete tag, so they are escaped as entities.
            Regex regex = new Regex("<.+?>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            string strOK = regex.Replace(input, "");
            strOK = strOK.Replace("<", "&lt;");
            strOK = strOK.Replace(">", "&gt;");
            strOK = strOK.Replace("&nbsp;", "");
            // Catches any "nbsp;" left behind after its '&' was consumed elsewhere, for example
            // inside a removed tag.
            strOK = strOK.Replace("nbsp;", "");
            strOK = strOK.Replace("　", "");

            return strOK;
        }

        // 真实标题包含虚拟标题一定比例的关键词
        private bool FetchMatch(string realTitle, string virTitle)
        {
           // Counts how many characters of virTitle also appear somewhere in realTitle, character
           // by character and ignoring order. It returns true only when that count is more than
           // half of virTitle's length. Example: for a 6-character virTitle, at least 4 of its
           // characters must be found. A virTitle shorter than 4 characters never matches.
           if (virTitle.Length < 4)
            {
                return false;
            }

            int num = 0;
            for (int i = 0; i < virTitle.Length; i++)
            {
                if (realTitle.Contains(virTitle.Substring(i, 1)))
                {
                    num++;
                }
            }
            if (num > virTitle.Length / 2)
            {
                return true;
            }
            return false;
        }

        // 抓取页面标题(<title>...</title>)
        private void FetchPageTitle(string inputString)
        {
            // m.Value includes the <title> tags themselves, and RemoveTags then strips them. If
            // the element holds only markup or nothing, cTitle stays empty and Execute falls back
            // to the <h1> title.
            Regex regex = new Regex("<title>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            Match m = regex.Match(inputString);
            if (m.Success)
            {
                cTitle = RemoveTags(m.Value);
            }

        }

        // 抓取HTML标题(<h1>...</h1>)
        private void FetchHtmlTitle(string inputString)
        {
            string pattern = "(\\<h1)(.*?)(\\>)(.*?)</h1>";
            Regex regex = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            MatchCollection matches = regex.Matches(inputString);

            string tagString = "";
            string titleString = "";
            // Only the first <h1> counts; the loop stops after it. Group 0 is the whole element,
            // and RemoveTags reduces it to its text. If there is no <h1>, cTitle is left
            // unchanged.
            foreach (Match match in matches)
            {
                tagString = match.Groups[0].Value;
                titleString = RemoveTags(tagString);
				cTitle = titleString;
                break;
            }
        }

        // 页面是否为同域html页面
        private bool UriSameroot(Uri oldUri, Uri newUri)
        {
            string[] spStr = oldUri.Host.Split(new char[] { '.' });
            // 去掉第一段(如 www)；只有两段的主机名整个保留
            string oldRoot = spStr.Length > 2 ? oldUri.Host.Substring(spStr[0].Length) : oldUri.Host;
            if (newUri.Host.EndsWith(oldRoot))
                return true;
            else
                return false;
        }
        /// <summary>
        /// Accepts links that end in a common page extension or that carry a query after such an
        /// extension. The endings are compared without regard to case. The ".asp?"-style checks
        /// compare case-sensitively against the href as written.
        /// </summary>
        private bool ValidHref(string href)
        {
            if (href.ToLower().EndsWith(".htm"))
                return true;
            if (href.ToLower().EndsWith(".html"))
                return true;
            if (href.ToLower().EndsWith(".shtm"))
                return true;
            if (href.ToLower().EndsWith(".shtml"))
                return true;
            if (href.ToLower().EndsWith(".asp"))
                return true;
            if (href.ToLower().EndsWith(".aspx"))
                return true;
            if (href.ToLower().EndsWith(".php"))
                return true;
            if (href.ToLower().EndsWith(".jsp"))
                return true;
            if (href.Contains(".asp?"))
                return true;
            if (href.Contains(".aspx?"))
                return true;
            if (href.Contains(".php?"))
                return true;
            if (href.Contains(".jsp?"))
                return true;
            if (href.Contains(".htm?"))
                return true;
            if (href.Contains(".html?"))
                return true;
            return false;
        }

        // 分析连接标题
        private string LinkTitle(string strResponse, string strHref)
        {
            // Looks only at the first occurrence of the href text in the page. It returns the text
            // between the first '>' and the first '<' inside a 512-character window that begins at
            // that occurrence. Example: for `a.html" class="x">新闻</a>` it returns 新闻. If a '<'
            // comes before the first '>', or the href text is not found, it returns "".
            int iC = strResponse.IndexOf(strHref);
            if (iC < 0)
           {
               return "";
           }

            int iCMax = iC + 512;
            if (iCMax>=strResponse.Length)
            {
                iCMax = strResponse.Length;              
            }

            string strC = strResponse.Substring(iC, iCMax - iC);
            iC = strC.IndexOf(">");
            iCMax = strC.IndexOf("<");
            if ((iC>=0)&&(iCMax>iC))
            {
               return strC.Substring(iC + 1, iCMax - iC - 1); 
            }
            return "";      
        }

        // 连接标题合法性检查
        private bool ValidTitle(string title)
        {
            // Each non-blank character of cFilter works as its own keyword. One shared character
            // is enough for the title to pass, and the loop stops at the first hit.
            for (int i = 0; i < cFilter.Length; i++)
            {
                string key = cFilter.Substring(i, 1);
                if (key.Trim().Length > 0)
                {
                    if (title.Contains(key))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private ArrayList FetchLinks(Uri uri, string strResponse)
        {
            // The href may be single-quoted, double-quoted or unquoted. All three alternatives
            // fill the same named group, "href".
            string pattern = "<a[^>]+href=\\s*(?:'(?<href>[^']+)'|\"(?<href>[^\"]+)\"|(?<href>[^>\\s]+))\\s*[^>]*>";
            Regex regex = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            MatchCollection matches = regex.Matches(strResponse);           
        
            Hashtable dHash = new Hashtable();
            ArrayList arrLinks = new ArrayList();

            string href; 
            string strSrc;
            string strTitle;
            Uri link;
            foreach (Match match in matches)
            {

                // The href keeps its case: paths may be case-sensitive. Only the scheme is compared
                // without case.
                href = match.Groups["href"].Value.Trim();

                // The href as written is kept so that LinkTitle can find it in the page text after
                // href itself has been rewritten into an absolute URL.
                strSrc = href;             
                if (!href.ToLower().StartsWith("http://") && !href.ToLower().StartsWith("https://"))
                {
                    // Root-relative links are resolved against the host root and plain relative
                    // links against the page's directory. Parent-relative links are dropped.
                    if (href.StartsWith("/"))
                    {
                        href = "http://" + uri.Authority + href;
                    }
                    else if (href.StartsWith(".."))
                    {
                        href = "";
                    }
                    else
                    {
                       href = "http://" + uri.Authority + uri.AbsolutePath.Substring(0, uri.AbsolutePath.LastIndexOf('/') + 1) + href;
                    }
                }

                href = href.Replace(" ", "");
                if ((href.Replace("http://", "")).IndexOf("/") < 0)
                {
                    href = href + "/";
                }
 
                
                if ((href.ToLower().StartsWith("http://"))&&(ValidHref(href)))
                {
                    strTitle = LinkTitle(strResponse, strSrc);
                    if(ValidTitle(strTitle))
                    {              
                        try
                        {
                            link = new Uri(href);
                            if (link.Scheme != Uri.UriSchemeHttp)
                                continue;

                            if (!UriSameroot(uri, link))
                                continue;

                            // The Hashtable is keyed by the rewritten href, so the same URL
                            // reached through different spellings in the page is added only once.
                            // The order of first appearance is kept in arrLinks.
                            if (dHash[href] == null)
                            {
                                dHash.Add(href, href);
                                arrLinks.Add(href);
                            }

                        }
                        catch (Exception ex)
                        {
                            // The link is skipped and its error message is kept. The loop then
                            // moves on to the next match.
                            err = ex.Message;
                        }
                    }
                }
            }

            return arrLinks;
        }

        /// <summary>
        /// Keeps the body paragraphs from the tag-stripped text. It skips blank lines, lines that
        /// are only 大, 中 or 小, and lines with fewer than two Chinese characters. lMax tracks the
        /// longest line seen so far.
        /// </summary>
        private void PublishMemo()
        {
            StringBuilder strBuild = new StringBuilder();
            string[] spStr = cMemo.Split(new char[] { '\n' });

            int lMax = 0;

            foreach (string line in spStr)
            {
                string lOk = line.Trim();
                if (lOk.Length >= 1)
                {
                    if ((lOk == "大") || (lOk == "中") || (lOk == "小") || (PureChinese(lOk).Length < 2))
                        continue;

                    if (lOk.Length > lMax)
                    {
                        lMax = lOk.Length;
                    }

                    // Once a line longer than 60 characters has been seen, the first later line
                    // with fewer than 10 Chinese characters ends the scan. This check runs after
                    // lMax is updated, so the long line itself can trigger it.
                    if (lMax > 60 && PureChinese(lOk).Length < 10)
                        break;

                    // Lines are kept only after some line of 20 or more characters has been seen.
                    // Example: for lines of lengths 8, 25 and 12, the first is dropped and the
                    // other two are kept.
                    if (lMax >= 20)
                    {
                        strBuild.AppendLine(lOk);
                    }
                }
            }

            cMemo = strBuild.ToString();

        }

        /// <summary>
        /// Returns null when source is blank, and also whenever level is not 0, because links are
        /// only gathered at level 0. When level is 0, http must parse as an absolute Uri, or the
        /// Uri constructor throws.
        /// </summary>
        public ArrayList Execute(int level, string http, string source)
        {
            cTitle="";
            cMemo="";
            if (source.Trim().Length < 1)
            {
                return null;
            }

            // RemoveSpans runs first so that paragraph, span and <br> tags are already turned into
            // line breaks before any other pass. Title extraction therefore sees text without
            // inline formatting tags.
            source = RemoveSpans(source);
            source = RemoveComment(source);
            source = RemoveScript(source);
            source = RemoveStyle(source);
            source = RemoveSelect(source);
            source = RemoveFrame(source);
            source = RemoveForm(source);
            source = RemoveInput(source);
            source = RemoveImage(source);
            source = RemoveObject(source);

            FetchPageTitle(source);
            if (cTitle.Length < 1)
            { 
                FetchHtmlTitle(source);
            }
            if (cTitle.Length < 1)
            {
                cTitle = http;
            }
            ArrayList arr = null;
            if (level == 0)
            {
                // Links are gathered before RemoveHref, because that pass deletes the anchors
                // whose hrefs and captions FetchLinks needs.
                arr = FetchLinks(new Uri(http), source);
            }

            source = RemoveHref(source);
            cMemo = RemoveTags(source);
            PublishMemo();

            return arr;
        }
   
    }

    /// <summary>
    /// 有比较器来对换两个对象的顺序
    /// 标题长度从小到大排序
    /// </summary>
    public class CompareLength : IComparer 
    {
        /// <summary>
        /// Compares by length only and expects both arguments to be strings; the casts throw for
        /// any other type. Strings of equal length compare as 0, so their relative order after a
        /// sort is not fixed.
        /// </summary>
        int IComparer.Compare(Object x, Object y) 
        {
            string i = (string)x; 
            string j = (string)y; 
            if( i.Length > j.Length )
            {
                return 1;
            }
            else if(i.Length == j.Length)
            {
                return 0;
            }
            else
            {   
                return -1;  
            } 
        }
    }
}
