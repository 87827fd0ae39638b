/*
 * Opens every desk page once with a GET and fails on any status other than 200 or 302, putting the
 * body in the message so an error page shows what went wrong. Regist.aspx gets a fresh browser,
 * and every other page gets the registered user of the shared local fixture.
 */
using Xunit;

namespace DocSharer.Tests
{
    [Collection("local")]
    public class PagesTests
    {
        private readonly LocalPc local;

        public PagesTests(LocalPc local)
        {
            this.local = local;
        }

        [Fact]
        public void EveryPageOpensWithoutAnErrorPage()
        {
            string[] pages = {
                "Regist.aspx", "people.aspx", "peopleList.aspx", "peopleShow.aspx", "password.aspx", "passwordList.aspx",
                "robot.aspx", "robotList.aspx", "website.aspx", "blogList.aspx", "search.aspx?m=local&q=a", "searchShow.aspx?q=a",
                "searchFinger.aspx?q=a", "searchHistory.aspx", "ajax/href.aspx", "ajax/operation.aspx", "ajax/path.aspx",
                "octpus.aspx", "chat.aspx", "chatSay.aspx", "interface/chat.aspx", "interface/login.aspx", "onlines.aspx", "files.aspx",
            };
            foreach (string page in pages)
            {
                // A new browser has no DOCSHARER cookie, so Regist.aspx is opened as by someone
                // not yet registered.
                Browser b = page == "Regist.aspx" ? new Browser() : local.User;
                string body = b.Get(local.Pc.Url("/desk/" + page));
                Assert.True(b.Status == 200 || b.Status == 302, page + " answered " + b.Status + ": " + body);
            }
        }
    }
}
