/*
 * Searches the Lucene index under the site root and renders the results as HTML, ten per page.
 * SearchShow wraps the first page of a local search between two comment markers. SearchLan
 * downloads that page from each colleague and keeps only the text between the markers, so the
 * markers are the contract between machines.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using DocSharer.Web.Basic;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.QueryParsers.Classic;
using Lucene.Net.Search;
using Lucene.Net.Store;
using Lucene.Net.Util;

namespace DocSharer.Web.Entity
{
    /// <summary>
    /// 搜索本机索引(webRoot\lucene)与内网同事
    /// </summary>
    public class SearchEngine
    {
        private const int PageSize = 10;
        private const string Begin = "<!--DOCSHARER_SEARCH_BEGIN-->";
        private const string End = "<!--DOCSHARER_SEARCH_END-->";

        private static string NotFound(string q)
        {
            return "没有找到与“" + HttpUtility.HtmlEncode(q) + "”相关的内容。<br>";
        }

        /// <summary>
        /// 搜索本机索引，每页 10 条
        /// </summary>
        public string SearchLocal(string model, string form, string q, int page)
        {
            // The query is cleaned before use, and the cleaned text is what appears in messages
            // and paging links.
            q = XString.PureSearchText(q);
            if (q.Length < 1)
            {
                return NotFound(q);
            }
            if (page < 1)
            {
                page = 1;
            }
            // An empty form searches the contents field; otherwise form names the field.
            string field = form.Length > 0 ? form : "contents";

            StringBuilder sb = new StringBuilder();
            using (FSDirectory dir = FSDirectory.Open(new DirectoryInfo(SQLiteBase.webRoot + "\\lucene")))
            {
                if (!DirectoryReader.IndexExists(dir))
                {
                    return NotFound(q);
                }
                using (DirectoryReader reader = DirectoryReader.Open(dir))
                {
                    IndexSearcher searcher = new IndexSearcher(reader);
                    QueryParser parser = new QueryParser(LuceneVersion.LUCENE_48, field, new StandardAnalyzer(LuceneVersion.LUCENE_48));
                    Query query;
                    try
                    {
                        query = parser.Parse(q);
                    }
                    catch (ParseException)
                    {
                        // Syntax Lucene cannot parse is retried lower-cased with every special
                        // character escaped, so the words are searched as plain terms.
                        query = parser.Parse(QueryParser.Escape(q.ToLower()));
                    }
                    // Collects the top page * 10 hits and shows only the last ten: for page 3 it
                    // collects 30 and prints hits 20 to 29, or fewer if the results run out.
                    TopDocs docs = searcher.Search(query, page * PageSize);
                    if (docs.TotalHits < 1)
                    {
                        return NotFound(q);
                    }
                    // The count is every hit in the index, not just those on this page.
                    sb.AppendLine("找到 " + docs.TotalHits + " 条结果：<br><br>");
                    for (int i = (page - 1) * PageSize; i < docs.ScoreDocs.Length; i++)
                    {
                        Document doc = searcher.Doc(docs.ScoreDocs[i].Doc);
                        sb.AppendLine("<a href=\"" + HttpUtility.HtmlAttributeEncode(doc.Get("filename")) + "\" target=\"_blank\">" + HttpUtility.HtmlEncode(doc.Get("title")) + "</a><br>");
                        sb.AppendLine(HttpUtility.HtmlEncode(XString.Trunc(doc.Get("contents") ?? "", 120)) + "<br>");
                        sb.AppendLine("<font color=\"#0E774A\">" + HttpUtility.HtmlEncode(doc.Get("filename")) + " " + doc.Get("create") + "</font><br><br>");
                    }
                    // Rounds up: 23 hits give (23 + 9) / 10 = 3 pages.
                    int pages = (docs.TotalHits + PageSize - 1) / PageSize;
                    if (pages > 1)
                    {
                        // The query is percent-encoded as GB2312 bytes, while model and form use
                        // the default UTF-8.
                        string url = "?m=" + HttpUtility.UrlEncode(model) + "&f=" + HttpUtility.UrlEncode(form) + "&q=" + HttpUtility.UrlEncode(q, Encoding.GetEncoding("GB2312")) + "&page=";
                        for (int p = 1; p <= pages; p++)
                        {
                            // The current page is shown in brackets without a link.
                            sb.Append(p == page ? "[" + p + "] " : "<a href=\"" + url + p + "\">" + p + "</a> ");
                        }
                        sb.AppendLine("<br>");
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// 本机搜索结果的第一页，供同事的电脑读取
        /// </summary>
        public string SearchShow(string q, ref string title)
        {
            // title is set to the cleaned query, and SearchLocal cleans q again on its own.
            title = XString.PureSearchText(q);
            return Begin + SearchLocal("local", "", q, 1) + End;
        }

        /// <summary>
        /// 搜索各在线同事的电脑
        /// </summary>
        public string SearchLan(string q, int page)
        {
            Onlines onlines = new Onlines();
            StringBuilder sb = new StringBuilder();
            foreach (Online p in onlines.Items.FindAll(onlines.IsColleague))
            {
                // Each colleague gets ten seconds; a failed download returns an empty string,
                // which has no markers and is skipped.
                string s = Networks.Download(p.Http + "/desk/searchShow.aspx?q=" + HttpUtility.UrlEncode(q, Encoding.GetEncoding("GB2312")), 10);
                int b = s.IndexOf(Begin);
                int e = s.IndexOf(End);
                if (b >= 0 && e > b)
                {
                    sb.AppendLine("<b>" + HttpUtility.HtmlEncode(p.Name) + "</b>：<br>");
                    // The fragment between the markers is inserted as received.
                    sb.AppendLine(s.Substring(b + Begin.Length, e - b - Begin.Length) + "<br>");
                }
            }
            if (sb.Length < 1)
            {
                return "暂时没有在线同事可以搜索。<br>";
            }
            return sb.ToString();
        }
    }
}
