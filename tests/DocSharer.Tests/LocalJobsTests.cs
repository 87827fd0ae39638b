/*
 * Drives each job page of one PC through the shared registered browser and checks the outcome in
 * the PC's sqlite databases or in the rendered lists. Writes are posts that answer with a
 * redirect, so tests check Location before reading the lists. Deletes are GETs with cmd=delete and
 * a row id read back with Sql. Several tests check that no handle on a database stays open after
 * the pages answered, and that names with apostrophes stay inside the lists' script strings. Since
 * all tests share one LocalPc, most queries filter by values the test wrote, and a few read a
 * whole table no other test here writes.
 */
using DocSharer.Web.Basic;
using Xunit;

namespace DocSharer.Tests
{
    /// <summary>The jobs that run on one PC, each through its page.</summary>
    [Collection("local")]
    public class LocalJobsTests
    {
        private readonly Desk pc;
        private readonly Browser user;

        public LocalJobsTests(LocalPc local)
        {
            pc = local.Pc;
            user = local.User;
        }

        private string Page(string path)
        {
            // Every path is taken relative to /desk/ and fetched as the registered user.
            return user.Get(pc.Url("/desk/" + path));
        }

        [Fact]
        public void RegistStoresTheUserWithCookieAndBirthdayReminder()
        {
            Browser b = new Browser();
            // The user count is taken first, so the failed post can be checked without knowing the
            // rows other tests added.
            string users = pc.Sql("docsharer", "select count(*) from tblUSER");
            // A blank name shows the form again with status 200 and stores nothing.
            Assert.Contains("name=\"Name\"", b.Post(pc.Url("/desk/Regist.aspx"), "Name", " ", "Memo", "x", "Birthday", ""));
            Assert.Equal(200, b.Status);
            Assert.Equal(users, pc.Sql("docsharer", "select count(*) from tblUSER"));

            // A valid registration redirects to the welcome page.
            b.Post(pc.Url("/desk/Regist.aspx"), "Name", "李雷", "Memo", "13912345678", "Birthday", "1990-03-07");
            Assert.Equal("/desk/browser.aspx?opr=welcome", b.Location);
            // PinYing holds the initials of the name. Because Sql returns one line per row, this
            // equality also shows that only one Group 0 row exists after a second registration.
            Assert.Equal("ll", pc.Sql("docsharer", "select PinYing from tblUSER where [Group]=0"));
            Assert.Contains("ll", pc.Sql("docsharer", "select PinYing from tblUSER where [Group]=5"));
            Assert.NotNull(b.Cookies.GetCookies(new System.Uri(pc.Url("/")))["DOCSHARER"]);
            // The birthday becomes a yearly schedule whose Stamp is month-day without leading
            // zeros, such as "3-7", and which has 20 event rows.
            string id = pc.Sql("event", "select id from tblSCHADULE where Title='李雷的生日是1990-03-07' and Style='year' and Stamp='3-7'");
            Assert.Equal("20", pc.Sql("event", "select count(*) from tblEVENTS where IdSchadule=" + id));

            Browser remote = new Browser { Bind = "127.0.0.5" };
            remote.Get(pc.Url("/desk/Regist.aspx"));
            Assert.Equal("/desk/files.aspx", remote.Location);
        }

        [Fact]
        public void PeopleStoresListsFiltersOrdersAndDeletes()
        {
            // The memo's words are split up: the mobile number gets its own cell, the mail address
            // a mailto link, and the nine-digit number a link.
            user.Post(pc.Url("/desk/people.aspx"), "Group", "2", "Name", "赵六", "Memo", "13812345678 zl@mail.com 123456789 0571-88889999 老同学", "Birthday", "");
            Assert.Equal("/desk/peopleList.aspx", user.Location);
            user.Post(pc.Url("/desk/people.aspx"), "Group", "1", "Name", "阿宝", "Memo", "13700000000", "Birthday", "");
            string row = Page("peopleList.aspx?group=2");
            Assert.Contains("赵六", row);
            Assert.Contains("<td>13812345678 </td>", row);
            Assert.Contains("mailto:zl@mail.com", row);
            Assert.Contains(">123456789 </a>", row);
            Assert.DoesNotContain("阿宝", row);
            // Group 9 lists every group, ordered by PinYing, so "ab" comes before the other
            // contact's initials.
            string all = Page("peopleList.aspx?group=9");
            Assert.True(all.IndexOf("阿宝") < all.IndexOf("赵六"), "ordered by pinyin");
            string id = pc.Sql("docsharer", "select id from tblUSER where [Group]=1 and PinYing='ab'");
            Page("peopleList.aspx?cmd=delete&id=" + id);
            Assert.DoesNotContain("阿宝", Page("peopleList.aspx"));

            // A name with an apostrophe stays inside the delete script's string; a 2-29 birthday gets its 20 reminders.
            user.Post(pc.Url("/desk/people.aspx"), "Group", "2", "Name", "O'Neil", "Memo", "13900000000", "Birthday", "2000-02-29");
            // With the quote escaped, the raw text ,'O'Neil') never appears in the list's script.
            Assert.DoesNotContain(",'O'Neil')", Page("peopleList.aspx"));
            string schadule = pc.Sql("event", "select id from tblSCHADULE where Stamp='2-29'");
            Assert.Equal("20", pc.Sql("event", "select count(*) from tblEVENTS where IdSchadule=" + schadule));
            // A 2-29 birthday still gets events, and some of them fall on -02-29 at 23:59:59.
            Assert.NotEqual("0", pc.Sql("event", "select count(*) from tblEVENTS where DAction like '%-02-29 23:59:59'"));
            // The people pages must leave no handle on event.sqlite open once they have answered.
            Assert.Equal(0, pc.OpenHandles("event"));
        }

        [Fact]
        public void PeopleShowShowsAndChangesOneContact()
        {
            user.Post(pc.Url("/desk/people.aspx"), "Group", "3", "Name", "钱七", "Memo", "13611112222", "Birthday", "");
            // The contact is found by its initials, qq.
            string id = pc.Sql("docsharer", "select id from tblUSER where PinYing='qq'");
            string show = Page("peopleShow.aspx?id=" + id);
            Assert.Contains("value=\"钱七\"", show);
            Assert.Contains("value=\"3\" checked", show);
            // Posting the changed fields redirects back with opr=ok, and that page then shows the
            // new group, the new number and 修改结束.
            user.Post(pc.Url("/desk/peopleShow.aspx?id=" + id), "Id", id, "Group", "4", "Name", "钱七", "Mobile", "13633334444", "Memo", "qq@mail.com", "Birthday", "");
            Assert.Equal("/desk/peopleShow.aspx?id=" + id + "&opr=ok", user.Location);
            show = Page("peopleShow.aspx?id=" + id + "&opr=ok");
            Assert.Contains("value=\"4\" checked", show);
            Assert.Contains("13633334444", show);
            Assert.Contains("修改结束", show);
        }

        [Fact]
        public void PasswordIsStoredEncryptedListedAndDeleted()
        {
            user.Post(pc.Url("/desk/password.aspx"), "Title", "邮箱密码", "Password", "secret123");
            Assert.Equal("/desk/passwordList.aspx", user.Location);
            // The newest row is read raw to show that the stored password is not the plain text.
            string row = pc.Sql("docsharer", "select id, Title, Password from tblCRYPTION order by id desc limit 1");
            Assert.DoesNotContain("secret123", row);
            Assert.Contains("邮箱密码", Page("passwordList.aspx"));
            // The id is the first column of the '|' row.
            Page("passwordList.aspx?cmd=delete&id=" + row.Split('|')[0]);
            Assert.DoesNotContain("邮箱密码", Page("passwordList.aspx"));
            user.Post(pc.Url("/desk/password.aspx"), "Title", "Tom's mail", "Password", "x");
            // A title with an apostrophe must stay inside the delete script's string.
            Assert.DoesNotContain(",'Tom's mail')", Page("passwordList.aspx"));
        }

        [Fact]
        public void RobotSavesOnlyHttpLinesAndListsAndDeletes()
        {
            // Of the three lines only the http address is saved. The ftp line and the bare word
            // are dropped.
            user.Post(pc.Url("/desk/robot.aspx"), "Url", "http://127.0.0.1/robot1.htm\nftp://127.0.0.1/x\nrobot2", "Keyword", "新闻");
            Assert.Equal("/desk/robotList.aspx", user.Location);
            // The filter would also match the ftp or robot2 lines, so a single returned row proves
            // they were not stored.
            Assert.Equal("http://127.0.0.1/robot1.htm|新闻", pc.Sql("robot", "select Url, Keywords from tblROBOTS where Url like '%robot%' or Url like 'ftp%'"));
            // The robot list links each keyword to a local search.
            Assert.Contains("search.aspx?m=local&q=新闻", Page("robotList.aspx"));
            user.Post(pc.Url("/desk/robot.aspx"), "Url", "http://127.0.0.1/it's.htm", "Keyword", "新闻");
            Assert.DoesNotContain("'http://127.0.0.1/it's.htm'", Page("robotList.aspx"));
            // The robot pages must leave no handle on robot.sqlite open.
            Assert.Equal(0, pc.OpenHandles("robot"));
            Page("robotList.aspx?cmd=delete&id=" + pc.Sql("robot", "select id from tblROBOTS where Url like '%robot1%'"));
            Assert.DoesNotContain("robot1.htm", Page("robotList.aspx"));
        }

        [Fact]
        public void WebsiteSavesAnHttpAddressWithTheCreator()
        {
            // An empty form and an ftp address both store nothing, as the count of 0 shows.
            user.Post(pc.Url("/desk/website.aspx"), "Title", "", "Url", "");
            user.Post(pc.Url("/desk/website.aspx"), "Title", "文件", "Url", "ftp://files.example");
            Assert.Equal("0", pc.Sql("docsharer", "select count(*) from tblSITES"));
            user.Post(pc.Url("/desk/website.aspx"), "Title", "新闻站", "Url", "HTTP://News.Example/");
            Assert.Equal("/desk/WebsiteList.aspx", user.Location);
            // An http address is lowercased and stored with Style 0 and the registered user as
            // Creator.
            Assert.Equal("0|新闻站|http://news.example/|张三", pc.Sql("docsharer", "select Style, Title, Url, Creator from tblSITES"));
        }

        [Fact]
        public void BlogListShowsPublicAndPrivateTextsAndDeletes()
        {
            // The public list and the private list (group=1) each show their built-in text.
            Assert.Contains("内网博客是企业内部员工交流的好工具", Page("blogList.aspx"));
            Assert.Contains("私密日记本记录心得", Page("blogList.aspx?group=1"));
            // A row is inserted directly, so the Repeater name reaches the page exactly as stored.
            // The page must show its angle brackets HTML-escaped inside braces.
            pc.Sql("blog", "insert into tblBLOG([Group],Title,Memo,CheckCode,Date,Rptime,Repeater) values (0,'','','','2026-01-01 00:00:00','2026-01-01 00:00:00','小王<市场部>')");
            Assert.Contains("{小王&lt;市场部&gt;}", Page("blogList.aspx"));
            Assert.Equal(0, pc.OpenHandles("blog"));
            string id = pc.Sql("blog", "select max(id) from tblBLOG");
            Page("blogList.aspx?cmd=delete&id=" + id);
            Assert.Equal("0", pc.Sql("blog", "select count(*) from tblBLOG where id=" + id));
        }

        [Fact]
        public void SearchHistoryIsSavedAndListedBySource()
        {
            // m=0 is filed under the local label, and m=2 under the other engine's label.
            Page("ajax/href.aspx?m=0&p=" + Browser.Q("苹果"));
            // The & and the space in "a&b c" come back as %26 and %20 in the engine's link.
            Page("ajax/href.aspx?m=2&p=" + Browser.Q("a&b c"));
            string list = Page("searchHistory.aspx");
            Assert.Contains("本机:<br>", list);
            Assert.Contains("m=local&q=苹果\">苹果</a>", list);
            Assert.Contains("百度:<br>", list);
            Assert.Contains("http://www.baidu.com/s?wd=a%26b%20c\"", list);
            // The search page shows the local history next to the query box.
            Assert.Contains("本机: <a id=\"words\" href=\"/desk/search.aspx?m=local&q=苹果\">苹果</a>", Page("search.aspx?m=local&q=x"));
        }

        [Fact]
        public void OperationIsRecordedWithBothParameters()
        {
            Assert.Equal("OK", Page("ajax/operation.aspx?t=Open&a=/docs/a.txt"));
            // The t value is stored lowercased, and the path's slashes are turned into
            // backslashes.
            Assert.Equal("open|\\docs\\a.txt", pc.Sql("docsharer", "select Title, Action from tblOPERATION"));
            // Without the a parameter the page answers Error and stores nothing.
            Assert.Equal("Error", Page("ajax/operation.aspx?t=Open"));
        }

        [Fact]
        public void PathIsProtectedAndReleasedOnlyFromThisPc()
        {
            Page("ajax/path.aspx?p=/home/Docs");
            // The protected path is stored lowercased.
            Assert.Equal("/home/docs", pc.Sql("docsharer", "select Path from tblDIRECTORY"));
            new Browser { Bind = "127.0.0.5", Cookies = user.Cookies }.Get(pc.Url("/desk/ajax/path.aspx?xp=/home/docs"));
            Assert.Equal("1", pc.Sql("docsharer", "select count(*) from tblDIRECTORY"));
            Page("ajax/path.aspx?xp=/home/docs");
            Assert.Equal("0", pc.Sql("docsharer", "select count(*) from tblDIRECTORY"));
        }

        [Fact]
        public void OctpusTurnsTheExtraEngineOn()
        {
            Page("octpus.aspx");
            // The page answers with a redirect and stores a tblSYSTEM row keyed by the checksum of
            // "octpus_search". Search pages then preselect the extra engine.
            Assert.Equal(302, user.Status);
            Assert.Equal("1", pc.Sql("docsharer", "select count(*) from tblSYSTEM where Checksum=" + CheckSum.Value("octpus_search")));
            Assert.Contains("<option value=\"http://www.70018.com\" selected>", Page("search.aspx?m=local&q=x"));
        }

        [Fact]
        public void InterfaceChatStoresAColleaguesMessage()
        {
            string key = SQLiteBase.remoteString;
            // All three fields are DES-encrypted with remoteString. The stored row is keyed by the
            // checksum of the plain MAC.
            new Browser().Post(pc.Url("/desk/interface/chat.aspx"), "MAC", XString.DESEncrypt("aa-bb-cc-dd-ee-ff", key),
                "SAYER", XString.DESEncrypt("王五", key), "MEMO", XString.DESEncrypt("你好", key));
            Assert.Equal("王五|你好", pc.Sql("blog", "select Sayer, Memo from tblCHAT where Checksum=" + CheckSum.Value("aa-bb-cc-dd-ee-ff")));
        }

        [Fact]
        public void UnregisteredUserIsSentToRegist()
        {
            // A browser without the DOCSHARER cookie is sent from each of these pages to
            // Regist.aspx. search.aspx sends it to files.aspx instead.
            string[] pages = { "people.aspx", "peopleList.aspx", "peopleShow.aspx", "password.aspx", "passwordList.aspx", "robot.aspx",
                "robotList.aspx", "website.aspx", "blogList.aspx", "searchHistory.aspx", "chat.aspx", "chatSay.aspx" };
            Browser b = new Browser();
            foreach (string page in pages)
            {
                b.Get(pc.Url("/desk/" + page));
                Assert.Equal("/desk/Regist.aspx", b.Location);
            }
            b.Get(pc.Url("/desk/search.aspx"));
            Assert.Equal("/desk/files.aspx", b.Location);
        }
    }
}
