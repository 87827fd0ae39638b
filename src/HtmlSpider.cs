/*
 * Reads the start URLs and keyword filters from the robot table, crawls each one depth-first, and
 * collects each downloaded page's title and text in a buffer that is written to the search index
 * once all start URLs are done. Fetch calls itself for every link the fetcher returns, passing on
 * the same filter and a level one higher. The Hrefs dictionary lives as long as the instance and
 * stops a URL that has already been fetched from being downloaded again.
 */
namespace DocSharer
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data.SQLite;
    using DocSharer.Web.Basic;
    using DocSharer.Web.Entity;

    /// <summary>
    /// 网络爬虫：抓取各机器人网址及其含关键词的链接，存入搜索引擎
    /// </summary>
    public class HtmlSpider
    {
        // 每个网址在程序运行期间只抓取一次
        private Dictionary<string, SpiderHref> Hrefs = new Dictionary<string, SpiderHref>();
        private SearchBuffers Buffers = new SearchBuffers();

        public void Execute()
        {
            List<SpiderHref> robots = new List<SpiderHref>();
            // All rows are read into a list first, so the reader and its connection are closed
            // before any slow download starts.
            using (SQLiteDataReader dr = SQLiteRobotHelper.ExecuteReader("SELECT Url,Keywords FROM [tblROBOTS];"))
            {
                while (dr.Read())
                {
                    SpiderHref href = new SpiderHref();
                    href.Url = SQLiteBase.RemarkHtml(dr["Url"].ToString());
                    href.Filter = SQLiteBase.RemarkHtml(dr["Keywords"].ToString());
                    robots.Add(href);
                }
            }

            foreach (SpiderHref href in robots)
            {
                Fetch(href);
            }

            Buffers.SaveLucene(true, new XDirectory(), 0);
        }

        private void Fetch(SpiderHref href)
        {
            // A URL whose last download failed is not marked fetched, so a later call, in this run
            // or a later Execute on the same instance, tries it again.
            if (Hrefs.ContainsKey(href.Url) && Hrefs[href.Url].Fetched)
            {
                return;
            }
            Hrefs[href.Url] = href;

            string source = Networks.Download(href.Url);
            href.Fetched = source.Length > 0;
            if (!href.Fetched)
            {
                return;
            }

            HtmlFetcher fetcher = new HtmlFetcher();
            fetcher.Filter = href.Filter;
            ArrayList links = fetcher.Execute(href.Level, href.Url, source);
            Buffers.Add(href.Url, fetcher.Title, fetcher.Text, DateTime.Now);

            if (links != null)
            {
                foreach (string link in links)
                {
                    SpiderHref next = new SpiderHref();
                    next.Url = link;
                    next.Filter = href.Filter;
                    next.Level = href.Level + 1;
                    Fetch(next);
                }
            }
        }
    }
}
