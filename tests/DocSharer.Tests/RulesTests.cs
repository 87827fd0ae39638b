/*
 * Checks in the test process the helpers the pages rest on: DES sealing with a key, the checksum,
 * pinyin initials, and how HtmlFetcher picks a page's title, text and links. None of these need a
 * running PC.
 */
using System.Collections;
using DocSharer.Web.Basic;
using Xunit;

namespace DocSharer.Tests
{
    /// <summary>The rules the jobs rest on, run in this process.</summary>
    public class RulesTests
    {
        [Fact]
        public void DesRoundTripsAndAWrongKeyGivesEmpty()
        {
            string sealedText = XString.DESEncrypt("张三 abc", "key-one");
            // The sealed text is uppercase hex.
            Assert.Matches("^[0-9A-F]+$", sealedText);
            Assert.Equal("张三 abc", XString.DESDecrypt(sealedText, "key-one"));
            // A wrong key or input that is not hex decrypts to "" rather than throwing.
            Assert.Equal("", XString.DESDecrypt(sealedText, "key-two"));
            Assert.Equal("", XString.DESDecrypt("not hex", "key-one"));
        }

        [Fact]
        public void CheckSumIsStableAndDistinct()
        {
            // A fixed value for "123456789" pins the algorithm, and one changed character must
            // give a different sum.
            Assert.Equal(0xCBF43926u, CheckSum.Value("123456789"));
            Assert.Equal(CheckSum.Value("aa-bb-cc-dd-ee-ff"), CheckSum.Value("aa-bb-cc-dd-ee-ff"));
            Assert.NotEqual(CheckSum.Value("aa-bb-cc-dd-ee-ff"), CheckSum.Value("aa-bb-cc-dd-ee-fe"));
        }

        [Fact]
        public void FirstLetterTakesPinyinInitialsLettersAndDigits()
        {
            // The space, the dash and the full-width comma are dropped, and capitals come out
            // lowercased.
            Assert.Equal("zsab12wx", Chinese.FirstLetter("张三 AB-12，王小"));
        }

        [Fact]
        public void HtmlFetcherKeepsTitleBodyAndKeywordLinksAtLevelZero()
        {
            string page = "<html><head><title>今日新闻</title><script>var s='脚本里的文字不要';</script></head><body>\n"
                + "<h2>小标题文字</h2>\n<p>短</p>\n"
                + "<p>这是一段足够长的正文内容，用来测试正文抽取的规则是否正确有效。</p>\n"
                + "<article><p>第二段正文也会被保留下来</p></article>\n"
                + "<a href=\"/news/a.htm\">体育新闻</a> <a href=\"/other/b.htm\">天气预报</a> <a href=\"/x.jpg\">新闻图片</a>\n"
                + "<a href=\"More.htm\">更多新闻</a> <a href=\"https://127.0.0.1/s.htm\">加密新闻</a>\n"
                + "</body></html>";
            HtmlFetcher f = new HtmlFetcher();
            f.Filter = "新闻";
            // At level 0 with a filter, only links whose text holds the filter are kept. They must
            // be same-site and not https, and not the image. A relative href resolves against the
            // page's folder, so More.htm becomes /today/More.htm.
            ArrayList links = f.Execute(0, "http://127.0.0.1/today/index.htm", page);
            Assert.Equal("今日新闻", f.Title);
            Assert.Equal(new[] { "http://127.0.0.1/news/a.htm", "http://127.0.0.1/today/More.htm" }, links.ToArray());
            // The title, script text, the heading and the short paragraph are left out. The long
            // paragraph and the article paragraph remain, one per line.
            Assert.Equal(new[] { "这是一段足够长的正文内容，用来测试正文抽取的规则是否正确有效。", "第二段正文也会被保留下来" }, f.Text.Trim().Split('\n'));
            // At level 1 no link list is returned.
            Assert.Null(f.Execute(1, "http://127.0.0.1/index.htm", page));
        }

        [Fact]
        public void HtmlFetcherKeepsLinksOfTheSameSiteOnly()
        {
            string page = "<html><body>\n<a href=\"http://news.news.cn/a.htm\">国内新闻</a> <a href=\"http://other.cn/b.htm\">外站新闻</a>\n</body></html>";
            HtmlFetcher f = new HtmlFetcher();
            f.Filter = "新闻";
            // Only links on the base URL's host are kept, so a base on another host gives an empty
            // list.
            Assert.Equal(new[] { "http://news.news.cn/a.htm" }, f.Execute(0, "http://news.news.cn/", page).ToArray());
            Assert.Empty(f.Execute(0, "http://example.cn/", page));
        }
    }
}
