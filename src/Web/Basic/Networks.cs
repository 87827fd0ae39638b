/*
 * Finds this computer's IPv4 and MAC addresses and makes blocking HTTP GET and form POST requests
 * for the rest of the site. Both transfers catch every exception and return an empty string, so
 * callers treat an empty result as failure. Text is decoded as GB2312 unless a GET response
 * declares another charset.
 */
using System;
using System.Collections;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace DocSharer.Web.Basic
{
    /// <summary>
    /// 本机地址与 http 传输
    /// </summary>
    public class Networks
    {
        /// <summary>
        /// 本机 IP：设置 LocalIP，否则第一个非回环 IPv4 地址
        /// </summary>
        public static string LocalIP()
        {
            // The LocalIP app setting wins over detection; it is returned trimmed and is not
            // checked to be an address.
            string ip = ConfigurationManager.AppSettings["LocalIP"];
            if (!string.IsNullOrEmpty(ip))
            {
                return ip.Trim();
            }
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (UnicastIPAddressInformation ua in ni.GetIPProperties().UnicastAddresses)
                {
                    if (ua.Address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(ua.Address))
                    {
                        return ua.Address.ToString();
                    }
                }
            }
            return "127.0.0.1";
        }

        /// <summary>
        /// 本机 IP 所在网卡的 MAC 地址
        /// </summary>
        public static string LocalMac()
        {
            // The MAC lookup matches the exact address text, so a configured LocalIP that belongs
            // to no adapter gives an empty MAC.
            return new Networks().GetMacAddress(LocalIP());
        }

        /// <summary>
        /// 网卡的 MAC 地址(xx-xx-xx-xx-xx-xx)，没有时为空串
        /// </summary>
        public string GetMacAddress(string ip)
        {
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (UnicastIPAddressInformation ua in ni.GetIPProperties().UnicastAddresses)
                {
                    if (ua.Address.ToString() == ip)
                    {
                        byte[] b = ni.GetPhysicalAddress().GetAddressBytes();
                        // Only six-byte addresses are formatted; BitConverter writes them as 17
                        // characters with dashes, lower-cased here, which is the length other code
                        // checks for.
                        if (b.Length != 6)
                        {
                            return "";
                        }
                        return BitConverter.ToString(b).ToLower();
                    }
                }
            }
            return "";
        }

        public static string Download(string url)
        {
            // Overload with a ten-second limit, used by the crawler.
            return Download(url, 10);
        }

        /// <summary>
        /// 下载页面，按声明的字符集解码(缺省 GB2312)；失败时为空串
        /// </summary>
        public static string Download(string url, int seconds)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                // Timeout limits the wait for the response and ReadWriteTimeout limits each stream
                // read, both in milliseconds.
                request.Timeout = seconds * 1000;
                request.ReadWriteTimeout = seconds * 1000;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (MemoryStream body = new MemoryStream())
                {
                    // The body is copied whole into memory and decoded in one step, so multi-byte
                    // characters are never split across reads.
                    response.GetResponseStream().CopyTo(body);
                    Encoding encoding = Encoding.GetEncoding("GB2312");
                    // Example: a Content-Type of text/html; charset=UTF-8 selects UTF-8, while a
                    // missing or unknown charset name keeps GB2312.
                    Match m = Regex.Match(response.ContentType ?? "", "charset=([\\w-]+)", RegexOptions.IgnoreCase);
                    if (m.Success)
                    {
                        try
                        {
                            encoding = Encoding.GetEncoding(m.Groups[1].Value);
                        }
                        catch (ArgumentException)
                        {
                        }
                    }
                    return encoding.GetString(body.ToArray());
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// 以表单方式提交(GB2312 编码)，返回应答；失败时为空串
        /// </summary>
        public static string Upload(string url, ArrayList values)
        {
            Encoding encoding = Encoding.GetEncoding("GB2312");
            StringBuilder sb = new StringBuilder();
            foreach (Entity.RemotePostVar v in values)
            {
                if (sb.Length > 0)
                {
                    sb.Append("&");
                }
                // Names and values are percent-encoded as GB2312 bytes, so the body is pure ASCII
                // and can be sent with ASCII encoding below.
                sb.Append(HttpUtility.UrlEncode(v.Name, encoding) + "=" + HttpUtility.UrlEncode(v.Value, encoding));
            }
            try
            {
                byte[] data = Encoding.ASCII.GetBytes(sb.ToString());
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.Timeout = 10000;
                request.ContentType = "application/x-www-form-urlencoded";
                // ContentLength must equal the number of bytes written, or the request fails.
                request.ContentLength = data.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
                // The reply is decoded as GB2312 whatever charset it declares.
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), encoding))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
