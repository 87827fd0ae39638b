/*
 * Starts and stops PCs of the desk through the repository's desk script, and gives tests a browser
 * that keeps cookies and reads and posts GB2312. Desk.Top is found once by walking up from the
 * test binaries until a file named desk appears. Every script, sqlite3 and ls call goes through
 * Run, which passes the run folder in DESK_RUN and fails the test on a non-zero exit. A Desk
 * clears any leftover run folder for its IP before it starts, so each fixture begins with empty
 * data. LocalPc registers a user once, so every class in the "local" collection shares one
 * registered browser and one running PC.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DocSharer.Tests
{
    /// <summary>One PC of the desk, started and stopped with the README's command.</summary>
    public class Desk : IDisposable
    {
        /// <summary>
        /// Set once when the type initialises; every path to the desk script and the stubs folder
        /// is built from it.
        /// </summary>
        public static readonly string Top = FindTop();
        /// <summary>
        /// Each PC keeps its files under RunDir/&lt;ip&gt;, and the desk script learns this folder
        /// through DESK_RUN, which Run sets.
        /// </summary>
        public static readonly string RunDir = Path.Combine(Path.GetTempPath(), "docsharer-tests");
        public readonly string IP;

        public Desk(string ip)
        {
            IP = ip;
            // A folder left for this IP means an earlier run did not clean up. The PC is stopped
            // before its folder is deleted, so the new start has no data from that run.
            if (Directory.Exists(Path.Combine(RunDir, ip)))
            {
                Run(Path.Combine(Top, "desk"), "stop " + ip);
                Directory.Delete(Path.Combine(RunDir, ip), true);
            }
            Start();
        }

        /// <summary>The README's start command; a restart keeps the PC's data/ and lucene/.</summary>
        public void Start()
        {
            Run(Path.Combine(Top, "desk"), "start " + IP);
        }

        public string Site
        {
            get { return Path.Combine(RunDir, IP, "site"); }
        }

        public string Url(string path)
        {
            return "http://" + IP + path;
        }

        /// <summary>Rows of a query on one of the PC's data/*.sqlite, columns joined by '|'.</summary>
        public string Sql(string db, string sql)
        {
            // The database path and the query are each wrapped in double quotes, and quotes inside
            // the query are escaped with a backslash. Trim drops sqlite3's final newline, so
            // several rows stay separated by newlines and no rows give "".
            return Run("sqlite3", "\"" + Path.Combine(Site, "data", db + ".sqlite") + "\" \"" + sql.Replace("\"", "\\\"") + "\"").Trim();
        }

        /// <summary>How many handles on one of the PC's data/*.sqlite its server holds open now.</summary>
        public int OpenHandles(string db)
        {
            // The server's pid is read from the PC's run folder, and its /proc/<pid>/fd listing is
            // read as it is now.
            string pid = File.ReadAllText(Path.Combine(RunDir, IP, "fastcgi.pid")).Trim();
            // Multiline lets $ match at each line end, so every descriptor whose link target ends
            // in /data/<db>.sqlite counts once. Tests expect 0 once their pages have answered.
            return Regex.Matches(Run("ls", "-l /proc/" + pid + "/fd"), "/data/" + db + "\\.sqlite$", RegexOptions.Multiline).Count;
        }

        /// <summary>A page of the PC's own site, in GB2312, with lines long enough for HtmlFetcher's rules.</summary>
        public void WritePage(string name, string title, string body)
        {
            Directory.CreateDirectory(Path.Combine(Site, "crawl"));
            // The body sits on its own line between newlines, so it stands as one line of text
            // apart from the markup.
            string html = "<html><head><title>" + title + "</title></head><body>\n<p>" + body + "</p>\n</body></html>";
            // Written in the same GB2312 encoding that Browser posts and reads, so the fetched
            // text matches what the tests search for.
            File.WriteAllText(Path.Combine(Site, "crawl", name + ".htm"), html, Browser.Gb);
        }

        /// <summary>Waits until the condition holds (the LAN scan ticks every 10 s).</summary>
        public static void WaitFor(Func<bool> condition, int seconds)
        {
            // The condition is checked before the first sleep, so one that already holds returns
            // at once. Otherwise it is polled once a second until the deadline fails the test. A
            // condition that throws ends the wait with that exception.
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                System.Threading.Thread.Sleep(1000);
            }
        }

        public static string Run(string file, string args)
        {
            ProcessStartInfo psi = new ProcessStartInfo(file, args);
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            psi.EnvironmentVariables["DESK_RUN"] = RunDir;
            // Both output streams are read to the end before waiting, and stdout is returned to
            // the caller.
            using (Process p = Process.Start(psi))
            {
                string output = p.StandardOutput.ReadToEnd();
                string error = p.StandardError.ReadToEnd();
                p.WaitForExit();
                // A non-zero exit fails the test with the command and both streams in the message.
                Assert.True(p.ExitCode == 0, file + " " + args + ": " + output + error);
                return output;
            }
        }

        public void Dispose()
        {
            // The PC is only stopped and its folder stays, so a later Desk for the same IP finds
            // the folder and clears it before starting.
            Run(Path.Combine(Top, "desk"), "stop " + IP);
        }

        private static string FindTop()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // At the file-system root GetDirectoryName gives null, and the next Path.Combine
            // throws, so a missing desk script ends in an exception.
            while (!File.Exists(Path.Combine(dir, "desk")))
            {
                // The trailing slash is trimmed first, so GetDirectoryName steps up to the parent
                // instead of giving the same folder back.
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            }
            return dir;
        }
    }

    /// <summary>A browser: keeps cookies, posts forms in GB2312 as the pages declare, may bind to an address.</summary>
    public class Browser
    {
        /// <summary>
        /// Used both to encode query and form values in Q and to decode every response body in
        /// Send.
        /// </summary>
        public static readonly Encoding Gb = Encoding.GetEncoding("GB2312");
        public CookieContainer Cookies = new CookieContainer();
        /// <summary>
        /// The local address for outgoing connections, or null to let the system choose. The server
        /// sees requests from this IP, which is how a test poses as another PC or an unknown
        /// address.
        /// </summary>
        public string Bind;
        /// <summary>
        /// Status and Location hold the last response only and are overwritten by each Send.
        /// </summary>
        public int Status;
        public string Location;

        public static string Q(string value)
        {
            // Values are percent-encoded as GB2312 bytes, and a space becomes '+'.
            return HttpUtility.UrlEncode(value, Gb);
        }

        public string Get(string url)
        {
            return Send(url, null);
        }

        /// <summary>Posts the form fields given as name, value, name, value...</summary>
        public string Post(string url, params string[] fields)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < fields.Length; i += 2)
            {
                // Fields must come in pairs, since an odd count throws at fields[i + 1]. Only
                // values are encoded: Post(url, "Name", "a b", "Memo", "") sends Name=a+b&Memo=.
                sb.Append((i > 0 ? "&" : "") + fields[i] + "=" + Q(fields[i + 1]));
            }
            // After Q the text is plain ASCII, so ASCII bytes carry it unchanged.
            return Send(url, Encoding.ASCII.GetBytes(sb.ToString()));
        }

        private string Send(string url, byte[] form)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            // Redirects are not followed, so tests can read 302 and the Location header
            // themselves.
            request.AllowAutoRedirect = false;
            // Each request closes its connection, so the next one opens a new connection that the
            // bind delegate runs for.
            request.KeepAlive = false;
            request.CookieContainer = Cookies;
            request.Timeout = 60000;
            // Bind is copied into a local, so the delegate uses the value it had when this request
            // was sent.
            string bind = Bind;
            // Port 0 lets the system pick the local port. A null endpoint leaves the local address
            // to the system too.
            request.ServicePoint.BindIPEndPointDelegate = delegate { return bind == null ? null : new IPEndPoint(IPAddress.Parse(bind), 0); };
            if (form != null)
            {
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                using (Stream s = request.GetRequestStream())
                {
                    s.Write(form, 0, form.Length);
                }
            }
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e)
            {
                // Error statuses such as 404 or 500 arrive as a WebException that carries a
                // response. That response is used so Status records the code, and only failures
                // without a response are rethrown.
                response = (HttpWebResponse)e.Response;
                if (response == null)
                {
                    throw;
                }
            }
            using (response)
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Gb))
            {
                Status = (int)response.StatusCode;
                Location = response.Headers["Location"];
                return reader.ReadToEnd();
            }
        }
    }

    /// <summary>PC 127.0.0.1 with its user registered in the browser User.</summary>
    public class LocalPc : IDisposable
    {
        /// <summary>
        /// One PC on 127.0.0.1. The same address is used for requests the tests treat as coming
        /// from this PC itself.
        /// </summary>
        public readonly Desk Pc = new Desk("127.0.0.1");
        public readonly Browser User = new Browser();

        public LocalPc()
        {
            // Registering puts the DOCSHARER cookie into User.Cookies, which every test in the
            // local collection then sends. Memo and Birthday are left empty.
            User.Post(Pc.Url("/desk/Regist.aspx"), "Name", "张三", "Memo", "", "Birthday", "");
        }

        public void Dispose()
        {
            Pc.Dispose();
        }
    }

    /// <summary>
    /// One LocalPc is created for all classes marked [Collection("local")] and disposed after the
    /// last of them.
    /// </summary>
    [CollectionDefinition("local")]
    public class LocalCollection : ICollectionFixture<LocalPc>
    {
    }
}
