/*
 * Keeps a list of HTML advertisement snippets and returns one at random. The constructor first
 * takes the list from XCache; on a miss it downloads a line-based feed, decrypts each entry and
 * caches the result. If that still yields nothing, it falls back to six built-in snippets, which
 * are cached as well. The list held in Items is the same object stored in the cache, so later
 * instances in the process share it until the cache drops the entry.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Text;

namespace DocSharer.Web.Entity
{
    public class Advertices
    {

        /// <summary>
        /// This is the cache key. XCache upper-cases it, so its case here does not matter.
        /// </summary>
        private static string CacheName = "ADV";
        /// <summary>
        /// Holds strings only, because ToString casts the picked element to String.
        /// </summary>
        ArrayList Items;

        /// <summary>
        /// 加密字符串
        /// </summary>
        private static string CryptString = "YOUR_KEY";

        /// <summary>
        /// 随数发生器
        /// </summary>
        Random rnd = new Random();


        public Advertices()
        {
            // The direct cast means any non-ArrayList object cached under the same key throws
            // InvalidCastException here.
            Items = (System.Collections.ArrayList)Basic.XCache.LoadObject(CacheName);
            if (Items == null)
            {
                Items = new ArrayList();
                // The feed is fetched only on a cache miss. Because the list is cached with no
                // expiry, it is read once per cache lifetime rather than once per instance.
                Download();
            }

            // This is reached both when the download produced nothing and when the cache held an
            // empty list.
            if (Items.Count == 0)
            {
                Initialize();
            }
        }

        /// <summary>
        /// Builds the fallback list of six snippets. Each one is a link, a green source line and a
        /// grey description followed by a blank line. sb is emptied before each snippet, and the
        /// finished list is cached and then replaces Items.
        /// </summary>
        private void Initialize()
        {
            ArrayList List = new ArrayList();
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            sb.Remove(0, sb.Length);
            sb.AppendLine("<a href=\"http://www.docvendor.example\" target=\"_blank\">用云档文档管理软件架构企业内部的高速全文搜索引擎...</a>");
            sb.AppendLine("<br>");
            sb.AppendLine("<font style=\"color:#0E774A;font-size:10px;\">http://www.docvendor.example</font><br>");
            sb.AppendLine("<font style=\"font-size:12px;color:#666666;\">云档文档管理软件自动对共享文档进行集中管理，可按分组或部门设置权限管理，支持各类文件的预览/下载/在线编辑等，是企业文档管理安全最佳利器...<br>");
            sb.AppendLine("<br>");
            List.Add(sb.ToString());

            sb.Remove(0, sb.Length);
            sb.AppendLine("<a href=\"http://www.docvendor.example\" target=\"_blank\">老板最担心员工的离职带走重要的客户资料...</a>");
            sb.AppendLine("<br>");
            sb.AppendLine("<font style=\"color:#0E774A;font-size:10px;\">http://www.docvendor.example</font><br>");
            sb.AppendLine("<font style=\"font-size:12px;color:#666666;\">云档文档管理软件可自动将全部同事的共享文档上传至服务器进行备份，不再担心员工的离职带走重要客户资料；支持高速全文检索；对共享文档进行集中管理，可按分组或部门设置权限，支持各类文件（包括图片与CAD类图形文件）的预览/下载/在线编辑等，是企业文档管理最佳利器...<br>");
            sb.AppendLine("<br>");
            List.Add(sb.ToString());

            sb.Remove(0, sb.Length);
            sb.AppendLine("<a href=\"http://www.docvendor.example\" target=\"_blank\">同事不在线！无法找到他的文档？</a>");
            sb.AppendLine("<br>");
            sb.AppendLine("<font style=\"color:#0E774A;font-size:10px;\">http://www.docvendor.example</font><br>");
            sb.AppendLine("<font style=\"font-size:12px;color:#666666;\">云档文档管理软件自动对共享文档进行集中管理，可按分组或部门设置权限，支持各类文件（包括图片与CAD类图形文件）的预览/下载/在线编辑等，是企业文档管理最佳利器...<br>");
            sb.AppendLine("<br>");
            List.Add(sb.ToString());


            #region 录入双色球广告信息

            sb.Remove(0, sb.Length);
            sb.AppendLine("<a href=\"http://ssq.lottery-portal.example\" target=\"_blank\">网上就可以买双色球彩票！走进金彩，走近超级大奖！</a>");
            sb.AppendLine("<br>");
            sb.AppendLine("<font style=\"color:#0E774A;font-size:10px;\">http://ssq.lottery-portal.example</font><br>");
            sb.AppendLine("<font style=\"font-size:12px;color:#666666;\">金彩彩票网最快发布双色球开奖信息，实用的双色球走势图以及在线式高级彩票缩水根据帮助您锁定超级大奖...<br>");
            sb.AppendLine("<br>");
            List.Add(sb.ToString());

            sb.Remove(0, sb.Length);
            sb.AppendLine("<a href=\"http://3d.lottery-portal.example\" target=\"_blank\">网上就可以买3D彩票！走进金彩，走近超级大奖！</a>");
            sb.AppendLine("<br>");
            sb.AppendLine("<font style=\"color:#0E774A;font-size:10px;\">http://3d.lottery-portal.example</font><br>");
            sb.AppendLine("<font style=\"font-size:12px;color:#666666;\">金彩彩票网最快发布福彩3D开奖信息，实用的3D综合走势图(有连线)以及在线式高级彩票缩水根据帮助您锁定超级大奖...<br>");
            sb.AppendLine("<br>");
            List.Add(sb.ToString());

            sb.Remove(0, sb.Length);
            sb.AppendLine("<a href=\"http://11x5.lottery-portal.example\" target=\"_blank\">11选5，史上最容易中奖的彩票－被彩民打爆的彩票</a>");
            sb.AppendLine("<br>");
            sb.AppendLine("<font style=\"color:#0E774A;font-size:10px;\">http://11x5.lottery-portal.example</font><br>");
            sb.AppendLine("<font style=\"font-size:12px;color:#666666;\">新闻：山东体彩11选5被彩民打爆，不得不采取限号措施以免奖池屡屡被淘空...<br>");
            sb.AppendLine("<br>");
            List.Add(sb.ToString());

            #endregion

            /// 保存到缓存
            Basic.XCache.SaveObject(CacheName, List);
            /// 复制到内存
            Items = List;


        }

        /// <summary>
        /// URL下载
        /// </summary>
        /// <returns></returns>
        private string UrlDownload(string url)
        {
            try
            {
                string ContentBody = "";
                // The body is decoded as GB2312 regardless of any charset the response declares.
                Encoding encoding = System.Text.Encoding.GetEncoding("GB2312");
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(url));
                // The timeout is 5000 ms, so a slow feed host delays the constructor by at most
                // about that long per request stage.
                request.Timeout = 5000;
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    using (var stream = new System.IO.StreamReader(response.GetResponseStream(), encoding))
                    {
                        ContentBody = stream.ReadToEnd();
                    }

                    response.Close();
                }

                return ContentBody;
            }
            catch (Exception)
            {
                // Any failure (bad URL, timeout, HTTP error status or read error) becomes an empty
                // string, which Download treats as "no feed".
                return "";
            }
        }

        private void Download()
        {
            string body = UrlDownload("http://www.adfeed.example/docsharer/client/adv.aspx");

            if (body.Trim().Length < 1)
            {
                return;
            }

            // Lines are split on '\n' and each is trimmed afterwards, so "\r\n" line endings also
            // work.
            string[] lines = body.Split('\n');

            foreach (string line in lines)
            {
                if (line.Trim().Length > 0)
                {
                    string trimmed = line.Trim();

                    // Fields are separated by single spaces, and only the second one is used: for
                    // "a b c", "b" is decrypted. Lines with fewer than two fields are skipped, and
                    // two consecutive spaces make that second field empty.
                    string[] Groups = trimmed.Split(' ');
                    if (Groups.Length >= 2)
                    {
                        // The field is decrypted with CryptString. Escaped angle brackets in the
                        // result are then turned back into literal < and > so the snippet renders
                        // as HTML.
                        string AdvText = Basic.XString.DESDecrypt(Groups[1], CryptString);
                        AdvText = AdvText.Replace("&lt;", "<").Replace("&gt;", ">");
                        Items.Add(AdvText);
                    }
                }
            }

            /// 保存到缓存
            if (Items.Count > 0)
            {
                // The list is cached only when at least one entry arrived. An empty feed leaves
                // the cache unset, and the constructor then calls Initialize.
                Basic.XCache.SaveObject(CacheName, Items);
            }
        }

        /// <summary>
        /// 输出随机一个内容
        /// </summary>
        /// <returns></returns>
        public new String ToString()
        {
            // The method is declared with new, so it hides Object.ToString instead of overriding
            // it. Calls through an object-typed reference, or string formatting, use the base
            // version rather than this random pick. An empty list returns "".
            if (Items.Count < 1)
                return "";

            // rnd.Next() is never negative, so the remainder lies in 0..Count-1. For example, with
            // 6 items a draw of 17 picks index 5.
            int p = (rnd.Next()) % Items.Count;
            return (String)Items[p];
        }
    }
}
