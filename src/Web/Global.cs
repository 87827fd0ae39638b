/*
 * Creates a shared LAN scanner and crawler when the site starts and runs both every ten seconds on
 * a timer thread, the first time after ten seconds. The running flag keeps ticks from overlapping.
 * Exceptions from either job are logged rather than thrown, so one failure does not stop the other
 * job or the timer.
 */
using System;
using System.Threading;
using System.Web;
using DocSharer.Web.Basic;
using DocSharer.Web.Entity;

namespace DocSharer.Web
{
    /// <summary>
    /// 站点启动：内网扫描与网络爬虫每 10 秒执行一次
    /// </summary>
    public class Global : HttpApplication
    {
        public static Onlines Scanner;
        private static HtmlSpider Spider;
        private static Timer timer;
        private static int running;

        protected void Application_Start(object sender, EventArgs e)
        {
            Scanner = new Onlines();
            Spider = new HtmlSpider();
            timer = new Timer(Tick, null, 10000, 10000);
        }

        // 一次只执行一个周期
        private static void Tick(object state)
        {
            // A tick that arrives while another is running returns at once and is skipped rather
            // than queued.
            if (Interlocked.Exchange(ref running, 1) == 1)
            {
                return;
            }
            Run("Onlines", Scanner.Execute);
            Run("HtmlSpider", Spider.Execute);
            running = 0;
        }

        private static void Run(string name, Action job)
        {
            try
            {
                job();
            }
            catch (Exception exp)
            {
                new XLogs().SavetoFile(name + ".Execute()错误 " + exp.Message);
            }
        }

        protected void Application_End(object sender, EventArgs e)
        {
            timer.Dispose();
            Scanner.RemoteOfflinePost();
        }
    }
}
