/*
 * Runs two PCs side by side and checks what they exchange. The fixture brings up the lan stub
 * before either PC starts, registers a user on each, and waits until each PC's chat page links the
 * other's user. Tests then cover the online table, chat delivery, access to the shared folder by
 * source address, a PC going offline, the online interface and LAN search. All tests share the
 * fixture's PCs, so the test that stops B starts it again and waits for both before it returns.
 */
using System;
using System.IO;
using DocSharer.Web.Basic;
using Xunit;

namespace DocSharer.Tests
{
    /// <summary>Two PCs on the LAN stand-in: A (127.0.0.3, user 甲) and B (127.0.0.4, user 乙).</summary>
    public class LanPcs : IDisposable
    {
        public Desk A;
        public Desk B;
        public readonly Browser UserA = new Browser();
        public readonly Browser UserB = new Browser();

        public LanPcs()
        {
            // The stub script must succeed before either Desk is created; Run fails the fixture
            // otherwise.
            Desk.Run(Path.Combine(Desk.Top, "stubs", "lan"), "up");
            A = new Desk("127.0.0.3");
            B = new Desk("127.0.0.4");
            UserA.Post(A.Url("/desk/Regist.aspx"), "Name", "甲", "Memo", "", "Birthday", "");
            UserB.Post(B.Url("/desk/Regist.aspx"), "Name", "乙", "Memo", "", "Birthday", "");
            WaitForEachOther();
        }

        public void WaitForEachOther()
        {
            // Each PC must show the other's user on its own chat page. With scans every 10 s, 90 s
            // allows several ticks.
            Desk.WaitFor(() => UserA.Get(A.Url("/desk/chat.aspx")).Contains(">乙</a>") && UserB.Get(B.Url("/desk/chat.aspx")).Contains(">甲</a>"), 90);
        }

        public string Mac(Desk pc)
        {
            // The MAC is looked up from the test process for the PC's IP, and compared with what
            // the other PC stored.
            return new Networks().GetMacAddress(pc.IP);
        }

        public void Dispose()
        {
            A.Dispose();
            B.Dispose();
        }
    }

    [CollectionDefinition("lan")]
    public class LanCollection : ICollectionFixture<LanPcs>
    {
    }

    [Collection("lan")]
    public class LanTests
    {
        private readonly LanPcs lan;

        public LanTests(LanPcs lan)
        {
            this.lan = lan;
        }

        [Fact]
        public void ColleaguesFindEachOther()
        {
            Assert.Contains(">乙</a>", lan.UserA.Get(lan.A.Url("/desk/onlines.aspx")));
            Assert.Contains("http://127.0.0.4/desk/blogList.aspx\" target=\"_blank\">乙</a>", lan.UserA.Get(lan.A.Url("/desk/blogList.aspx")));
            Assert.Contains(">甲</a>", lan.UserB.Get(lan.B.Url("/desk/onlines.aspx")));
            // A stores the colleague as Mac|IP:port|Name, with the port 80 the PC runs on.
            Assert.Equal(lan.Mac(lan.B) + "|127.0.0.4:80|乙", lan.A.Sql("docsharer", "select Mac, IP, Name from tblONLINE where Name='乙'"));
            // Finding a colleague also creates a folder for that user under the shared folder's
            // colleague branch.
            Assert.True(Directory.Exists(Path.Combine(lan.A.Site, "共享", "给同事", "乙")));
        }

        [Fact]
        public void ChatIsStoredHereAndArrivesOnTheColleaguesPc()
        {
            // Chat rows are keyed by the checksum of the other PC's MAC: on A by B's, and on B by
            // A's.
            string b = CheckSum.Value(lan.Mac(lan.B)).ToString();
            string a = CheckSum.Value(lan.Mac(lan.A)).ToString();
            lan.UserA.Post(lan.A.Url("/desk/chatSay.aspx?user=" + b), "Memo", "下午开会");
            Assert.Equal("甲|下午开会", lan.A.Sql("blog", "select Sayer, Memo from tblCHAT where Checksum=" + b));
            Assert.Equal("甲|下午开会", lan.B.Sql("blog", "select Sayer, Memo from tblCHAT where Checksum=" + a));
            Assert.Contains("AddBoard($('onlines_" + a + "')," + a + ");", lan.UserB.Get(lan.B.Url("/desk/chat.aspx")));
        }

        [Fact]
        public void ColleagueBrowsesTheSharedFolderOnly()
        {
            string folder = Path.Combine(lan.A.Site, "共享", "给同事", "乙");
            File.WriteAllText(Path.Combine(folder, "plan.txt"), "meeting at three");
            Browser fromB = new Browser { Bind = "127.0.0.4" };
            string list = fromB.Get(lan.A.Url("/desk/files.aspx"));
            // The listing links files by paths relative to the site, and the site's disk path
            // never shows.
            Assert.Contains("<a href=\"/共享/给同事/乙/plan.txt\"", list);
            Assert.Matches("title=\"plan.txt\"></a><br>\\s*plan.txt<br>", list);
            Assert.DoesNotContain(lan.A.Site, list);
            File.WriteAllText(Path.Combine(folder, "it's.txt"), "");
            // A file name with an apostrophe must not end up unescaped inside a single-quoted
            // script string.
            Assert.DoesNotContain("innerHTML='it's.txt'", fromB.Get(lan.A.Url("/desk/files.aspx")));
            Assert.Equal("meeting at three", fromB.Get(lan.A.Url("/共享/给同事/乙/plan.txt")));
            // A dir parameter that points outside the shared folder is refused with invalid_user.
            fromB.Get(lan.A.Url("/desk/files.aspx?dir=" + Browser.Q(lan.A.Site)));
            Assert.Equal("/desk/Err.aspx?msg=invalid_user", fromB.Location);
            // An address that is no known PC is sent to the error page without a message.
            Browser unknown = new Browser { Bind = "127.0.0.5" };
            unknown.Get(lan.A.Url("/desk/files.aspx"));
            Assert.Equal("/desk/Err.aspx", unknown.Location);
        }

        [Fact]
        public void StoppedColleagueLeavesTheListsAndComesBack()
        {
            lan.B.Dispose();
            // The onlines page drops B at once. The chat page and tblONLINE follow only after a
            // scan tick, hence the 12 s wait past the 10 s tick.
            Assert.DoesNotContain(">乙</a>", lan.UserA.Get(lan.A.Url("/desk/onlines.aspx")));
            System.Threading.Thread.Sleep(12000);
            Assert.DoesNotContain(">乙</a>", lan.UserA.Get(lan.A.Url("/desk/chat.aspx")));
            Assert.Equal("", lan.A.Sql("docsharer", "select * from tblONLINE where Name='乙'"));
            // B is started again and both sides are waited for, so later tests see both users.
            lan.B.Start();
            lan.WaitForEachOther();
        }

        [Fact]
        public void OnlineSkipsThisPcAndBadMacsAndTheScanReadsUsersBack()
        {
            // Interface posts carry the name DES-encrypted with remoteString, in lines of the form
            // "ONLINE ip port mac name".
            string key = SQLiteBase.remoteString;
            string name = XString.DESEncrypt("丙", key);
            new Browser().Post(lan.A.Url("/desk/interface/online.aspx"), "MEMO",
                "ONLINE 127.0.0.3 80 aa-aa-aa-aa-aa-aa " + name + "\nONLINE 127.0.0.9 80 bad-mac " + name + "\nONLINE 127.0.0.9 88 11-22-33-44-55-66 " + name + "\n");
            // B's own row is excluded by its MAC, so only the row the post added is read.
            Assert.Equal("127.0.0.9:88|丙", lan.A.Sql("docsharer", "select IP, Name from tblONLINE where Mac<>'" + lan.Mac(lan.B) + "'"));
            Assert.Contains("127.0.0.9 88 11-22-33-44-55-66 " + name, lan.UserA.Get(lan.A.Url("/desk/ajax/users.aspx")));
            string id = lan.A.Sql("docsharer", "select id from tblONLINE where Name='丙'");
            // The scan reads users.aspx into its list and posts that list back: the row is written anew, unchanged.
            Desk.WaitFor(() => lan.A.Sql("docsharer", "select id from tblONLINE where Name='丙' and IP='127.0.0.9:88'") != id, 30);
            // An OFFLINE line with the same fields removes the row again.
            new Browser().Post(lan.A.Url("/desk/interface/online.aspx"), "MEMO", "OFFLINE 127.0.0.9 88 11-22-33-44-55-66 " + name);
            Assert.Equal("", lan.A.Sql("docsharer", "select * from tblONLINE where Name='丙'"));
        }

        [Fact]
        public void LanSearchFindsWhatOnlyTheColleagueIndexed()
        {
            lan.B.WritePage("lan", "乙的资料", "这份只在乙电脑上的资料讲述了珊瑚礁的形成过程和保护办法。");
            // The crawl runs on B only, so only B's index holds the page.
            lan.UserB.Post(lan.B.Url("/desk/robot.aspx"), "Url", lan.B.Url("/crawl/lan.htm"), "Keyword", "资料");
            string q = Browser.Q("珊瑚");
            Desk.WaitFor(() => lan.UserB.Get(lan.B.Url("/desk/search.aspx?m=local&q=" + q)).Contains("乙的资料"), 60);
            // A's local index has no match, while the lan search and searchFinger list B's result
            // under B's user.
            Assert.Contains("没有找到", lan.UserA.Get(lan.A.Url("/desk/search.aspx?m=local&q=" + q)));
            Assert.Matches("<b>乙</b>：<br>\\s*找到 1 条结果(.|\\n)*乙的资料", lan.UserA.Get(lan.A.Url("/desk/search.aspx?m=lan&q=" + q)));
            Assert.Matches("<b>乙</b>：<br>(.|\\n)*乙的资料", lan.UserA.Get(lan.A.Url("/desk/searchFinger.aspx?q=" + q)));
        }
    }
}
