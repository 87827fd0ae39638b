/*
 * Crawls a small set of pages into the shared PC's index once, then checks results, paging and the
 * bare result page. The first constructor call writes eleven news pages, a start page linking them
 * and a third page whose link text lacks the keyword. It posts the start page to the robot and
 * waits until the rare word on page 1 is found. The static flag keeps later test instances from
 * writing and crawling again.
 */
using System.Text;
using Xunit;

namespace DocSharer.Tests
{
    /// <summary>The crawl into this PC's index, and the searches on it.</summary>
    [Collection("local")]
    public class SearchTests
    {
        /// <summary>
        /// Static, because xUnit builds a new instance of the class for each test.
        /// </summary>
        private static bool crawled;
        private readonly Desk pc;
        private readonly Browser user;

        public SearchTests(LocalPc local)
        {
            pc = local.Pc;
            user = local.User;
            if (!crawled)
            {
                StringBuilder links = new StringBuilder();
                // The first page has a relative link and a name with a capital, as has the start page.
                for (int i = 1; i <= 11; i++)
                {
                    // Page 1 is linked by the relative "P1.htm", which resolves against /crawl/.
                    // The others use absolute paths to lowercase names.
                    links.AppendLine("<a href=\"" + (i == 1 ? "P1.htm" : "/crawl/p" + i + ".htm") + "\">新闻第" + i + "篇</a>");
                    pc.WritePage(i == 1 ? "P1" : "p" + i, "海洋新闻第" + i + "篇", "海洋保护工作的第" + i + "篇报道，记录了沿岸渔民的日常生活与变化。" + (i == 1 ? "今天在近海发现了一条罕见的鲸鲨。" : ""));
                }
                links.AppendLine("<a href=\"/crawl/third.htm\">天气预报</a>");
                pc.WritePage("Start", "首页目录", "这里是采集测试的首页，列出今天全部的文章链接供大家阅读。\n" + links);
                // Its link text lacks the keyword 新闻, so the crawl never indexes this page.
                pc.WritePage("third", "天气预报", "沙漠地区明天晴转多云，气温较高，请注意防暑降温，多喝开水。");
                user.Post(pc.Url("/desk/robot.aspx"), "Url", pc.Url("/crawl/Start.htm"), "Keyword", "新闻");
                // The rare word appears only on page 1, so finding it means the crawl has reached
                // the linked pages.
                Desk.WaitFor(() => Search("鲸鲨").Contains("海洋新闻第1篇"), 60);
                crawled = true;
            }
        }

        private string Search(string q, string more = "")
        {
            return user.Get(pc.Url("/desk/search.aspx?m=local&q=" + Browser.Q(q) + more));
        }

        [Fact]
        public void CrawlIndexesTheKeywordLinksOnce()
        {
            string found = Search("鲸鲨");
            Assert.Contains("<a href=\"http://127.0.0.1/crawl/P1.htm\" target=\"_blank\">海洋新闻第1篇</a>", found);
            Assert.Contains("没有找到", Search("沙漠"));
            // After 11 s, past a 10 s tick, the page is still indexed once.
            System.Threading.Thread.Sleep(11000);
            Assert.Contains("找到 1 条结果", Search("鲸鲨"));
            // restarted, the PC crawls the page again: its new date replaces the old one
            string date = System.Text.RegularExpressions.Regex.Match(found, @"P1\.htm ([-\d: ]+)</font>").Groups[1].Value;
            // The PC restarts with its data and index kept, and the wait ends when the result's
            // date no longer matches the one read before.
            pc.Start();
            Desk.WaitFor(() => !Search("鲸鲨").Contains(date), 60);
            Assert.Contains("找到 1 条结果", Search("鲸鲨"));
        }

        [Fact]
        public void SearchPagesAndAnswersEveryQuery()
        {
            string first = Search("海洋");
            // 11 results with exactly one on page 2 means page 1 holds ten.
            Assert.Contains("找到 11 条结果", first);
            Assert.Contains("&page=2\">2</a>", first);
            string second = Search("海洋", "&page=2");
            Assert.Contains("[2]", second);
            Assert.Equal(1, second.Split(new[] { "target=\"_blank\">海洋新闻" }, System.StringSplitOptions.None).Length - 1);
            Assert.Contains("没有找到与“火星”相关的内容", Search("火星"));
            // Query syntax characters must not break the search, and the page still answers 200.
            Assert.Contains("海洋新闻第1篇", Search("鲸鲨 [ ( ~ * : AND"));
            Assert.Equal(200, user.Status);
        }

        [Fact]
        public void SearchShowGivesThisPcsResultsBetweenMarkers()
        {
            // A browser without a cookie gets this PC's results wrapped in the BEGIN and END
            // markers.
            string show = new Browser().Get(pc.Url("/desk/searchShow.aspx?q=" + Browser.Q("鲸鲨")));
            Assert.Matches("<!--DOCSHARER_SEARCH_BEGIN-->找到 1 条结果(.|\\n)*海洋新闻第1篇(.|\\n)*<!--DOCSHARER_SEARCH_END-->", show);
            // The query is echoed before the results table.
            Assert.Contains("鲸鲨", show.Substring(0, show.IndexOf("<table")));
        }
    }
}
