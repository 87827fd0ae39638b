using System;
using System.Threading;
using System.Web;
using DocSharer.Web.Basic;
using DocSharer.Web.Entity;

namespace DocSharer.Web
{
    /// <summary>
    /// 站点启动：内网扫描每 10 秒执行一次
    /// </summary>
    public class Global : HttpApplication
    {
        public static Onlines Scanner;
        private static Timer timer;
        private static int running;

        protected void Application_Start(object sender, EventArgs e)
        {
            Scanner = new Onlines();
            timer = new Timer(Tick, null, 10000, 10000);
        }

        // 一次只执行一个周期
        private static void Tick(object state)
        {
            if (Interlocked.Exchange(ref running, 1) == 1)
            {
                return;
            }
            try
            {
                Scanner.Execute();
            }
            catch (Exception exp)
            {
                new XLogs().SavetoFile("Global.Tick错误 " + exp.Message);
            }
            finally
            {
                running = 0;
            }
        }

        protected void Application_End(object sender, EventArgs e)
        {
            timer.Dispose();
            Scanner.RemoteOfflinePost();
        }
    }
}
