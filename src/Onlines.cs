/*
 * Tracks peer hosts near the local address and exchanges presence with them over HTTP. The
 * constructor loads saved peers from the table, then adds every other address sharing the local
 * IP's first three octets, nearest first, with descending weights. Each Execute call sorts by
 * weight, probes two entries from a cursor, demotes silent ones, merges the local server's user
 * list, then posts the peer list to the local server and announces this host to each known peer.
 * After each full pass the peers with a valid MAC are written back.
 */
using System;
using System.IO;
using System.Data.SQLite;

using System.Collections;
using System.Collections.Generic;
using System.Text;
using DocSharer.Web.Basic;

namespace DocSharer.Web.Entity
{
    public partial class Onlines : SQLiteHelper
    {
        private static string Database = "[tblONLINE]";
        /// <summary>
        /// HighWeight equals the cap in Online.Weight; LowWeight is the ceiling for peers that
        /// failed a probe; MaxIP sizes the table of last octets 0..255.
        /// </summary>
        private static int HighWeight = 1024;
        private static int LowWeight = 128;
        private static int MaxIP = 256;

        private string err = "";
        /// <summary>
        /// Replaced in the constructor by Networks.LocalIP(); LocalPort is never changed in this
        /// class.
        /// </summary>
        public string LocalIP = "127.0.0.1";
        public int LocalPort = 80;

        /// <summary>
        /// Cursor into Items for Execute; it survives across calls and wraps to 0 after a full
        /// pass.
        /// </summary>
        private int Index = 0;

        public List<Online> Items = new List<Online>();

        public Onlines()
        {
            Initialize();
        }

        private void Initialize()
        {
            Items.Clear();

            // used[k] becomes 1 once an address ending in .k is in Items, so the candidate fill
            // below never adds a loaded address twice.
            int[] used = new int[MaxIP];
            int i = 0;
            for (i = 0; i < MaxIP; i++)
            {
                used[i] = 0;
            }

            string sSQL = "SELECT IP,Mac,Name FROM " + Database + ";";
            SQLiteDataReader myReader = SQLiteHelper.ExecuteReader(sSQL);

            // Counts down from 512 as entries are added, so earlier candidates, closer to the
            // local address, rank higher after sorting.
            int weight = HighWeight / 2;

            try
            {
                Online item;
                string[] ss;
                while (myReader.Read())
                {
                    item = new Online();
                    // Each row still takes one step of the countdown, but the next assignment
                    // leaves every loaded peer at HighWeight.
                    item.Weight = weight--;

                    //for debug
                    item.Weight = HighWeight;

                    string s = myReader["IP"].ToString();

                    if (s.Contains(":"))
                    {
                        ss = s.Split(':');
                        item.IP = ss[0];
                        item.Port = int.Parse(ss[1]);
                    }
                    else
                    {
                        item.IP = s;
                    }
                    item.Mac = myReader["Mac"].ToString();
                    item.Name = myReader["Name"].ToString();

                    this.Items.Add(item);

                    //从IP地址池中删除
                    string[] ips = item.IP.Split('.');
                    // An address that does not split into four parts with a numeric last one
                    // throws here, and the catch below ends loading at that row.
                    used[int.Parse(ips[3])] = 1;
                }
            }
            catch (Exception exp)
            {
                XLogs xl = new XLogs();
                xl.SavetoFile("Onlines.Initialize()错误 " + exp.Message);
            }
            finally
            {
                myReader.Close();
            }

            LocalIP = Networks.LocalIP();
            string[] localips = LocalIP.Split('.');
            int left = int.Parse(localips[3]) - 1;
            int right = int.Parse(localips[3]) + 1;
            for (i = 0; i < 255; i++)
            {
                if (left > 1)
                {
                    if (used[left] == 0)
                    {
                        Online item = new Online();
                        item.Weight = weight--;
                        item.IP = localips[0] + "." + localips[1] + "." + localips[2] + "." + left;
                        this.Items.Add(item);
                        used[left] = 1;
                    }
                    left--;
                }

                if (right < 256)
                {
                    if (used[right] == 0)
                    {
                        Online item = new Online();
                        item.Weight = weight--;
                        item.IP = localips[0] + "." + localips[1] + "." + localips[2] + "." + right;
                        this.Items.Add(item);
                        used[right] = 1;
                    }
                    right++;
                }

                if (left <=1 && right >= 255) break;
            }
        }

        public void Execute()
        {
            //排序
            Items.Sort(delegate(Online a, Online b) { return b.Weight - a.Weight;  });

            for(int j=0, i=Index; i<Items.Count && j<2; j++, i++){
                Online item = Items[i];
                item.Loop++;

                // n takes only 0 and 8, so each peer is tried on port 80 and then port 88.
                for(int n=0; n<10; n+=8)
                {
                    string s = "";
                    if (n == 0)
                    {
                        s = Networks.Download("http://" + item.IP + "/desk/interface/connect.aspx", 3);
                    }
                    else
                    {
                        s = Networks.Download("http://" + item.IP + ":" + (80+n) + "/desk/interface/connect.aspx", 3);
                    }

                    // A valid reply is space separated: field 2 is the encrypted MAC, field 3 the
                    // encrypted name and field 4 the encrypted contact list, where "*" means
                    // absent.
                    if (s.StartsWith("DocSharer_Web_Server"))
                    {
                        string[] ss = s.Split(' ');
                        if (ss.Length > 4)
                        {
                            item.Port = 80 + n;
                            item.Mac = XString.DESDecrypt(ss[2], remoteString);
                            // A decrypted MAC must be 17 characters; otherwise probing stops with
                            // the port already set and the weight unchanged.
                            if(item.Mac.Length != 17){
                                break;
                            }
                            item.Weight = HighWeight;
                            if (ss[3] != "*")
                            {
                                item.Name = XString.DESDecrypt(ss[3], remoteString);
                                string baseDir = webRoot + @"\共享\给同事\";
                                string dir=baseDir + item.Name;
                                string fullBase = Path.GetFullPath(baseDir);
                                string fullDir = Path.GetFullPath(dir);
                                // Creates the peer's folder only when its full path lies strictly
                                // inside the base; a name resolving to the base itself or outside
                                // it, such as one with ..\, is skipped.
                                if(fullDir.Length > fullBase.Length && fullDir.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase)){
                                    if(!Directory.Exists(fullDir)){
                                        Directory.CreateDirectory(fullDir);
                                    }
                                }
                            }
                            if (ss[4] != "*")
                            {
                                string contacts = XString.DESDecrypt(ss[4], remoteString);
                                Friends fs=new Friends();
                                fs.Import(true, FriendStyle.Colleagues, contacts);
                            }
                            break;
                        }
                        else
                        {
                            // A reply with the right prefix but too few fields demotes the peer
                            // and skips port 88.
                            if (item.Weight > LowWeight)
                            {
                                item.Weight = LowWeight;
                            }
                            break;
                        }
                    }
                    else
                    {
                        // No reply or a foreign reply caps the weight at LowWeight and lets the
                        // loop try the next port.
                        if (item.Weight > LowWeight)
                        {
                            item.Weight = LowWeight;
                        }
                    }
                }

                // After its fourth probe a peer not at HighWeight drops to 0, sorting it last and
                // making ToString report OFFLINE; Loop is not reset on success.
                if (item.Loop > 3 && item.Weight < HighWeight)
                {
                    item.Weight = 0;
                    item.Loop = 0;
                }

                Index++;
            }

            // Wrapping the cursor also saves the list, so the table is rewritten once per full
            // pass, not every call.
            if (Index >= Items.Count)
            {
                Index = 0;
                SaveHistory();
            }

            //获取本地服务器的用户列表
            string userList="";
            if (LocalPort == 80)
            {
                userList = Networks.Download("http://" + LocalIP + "/desk/ajax/users.aspx");
            }
            else
            {
                userList = Networks.Download("http://" + LocalIP + ":" + LocalPort + "/desk/ajax/users.aspx");
            }
            // Each line is "IP Port MAC encrypted-name"; lines under 10 characters are ignored,
            // and a non-numeric port throws out of Execute before the posts below.
            if (userList.Length > 0)
            {
                string[] users = userList.Split('\n');
                for(int n=0; n<users.Length; n++){
                    if (users[n].Length >= 10)
                    {
                        string line = users[n].Replace("\r", "").Trim();
                        string[] u = line.Split(' ');
                        if (u.Length > 3)
                        {
                            Online item = new Online();
                            item.IP = u[0];
                            item.Port = int.Parse(u[1]);
                            item.Mac = u[2];
                            item.Name = XString.DESDecrypt(u[3], remoteString);

                            if (item.IP == LocalIP) continue;
                            if (item.Mac.Length != 17) continue;

                            // Matches by IP checksum: a known peer is refreshed in place and
                            // raised to HighWeight, an unknown one is appended at HighWeight.
                            Online olditem = FindByIP(item.IP);
                            if (olditem == null)
                            {
                                item.Weight = HighWeight;
                                this.Items.Add(item);
                            }
                            else
                            {
                                olditem.Weight = HighWeight;
                                olditem.Port = item.Port;
                                olditem.Mac = item.Mac;
                                olditem.Name = item.Name;
                            }
                        }

                    }
                }

            }

            LocalPost();
            RemotePost();
        }

        /// <summary>
        /// 将在线列表发送给本地主机
        /// </summary>
        /// <returns></returns>
        private int LocalPost()
        {
            // Only entries with a 17-character MAC and a different IP are sent, one ToString line
            // each; nothing is uploaded when none qualify. Unlike Http, this URL always includes
            // the port, even 80, and Execute ignores the returned count.
            int count = 0;

            StringBuilder sb = new StringBuilder();
            foreach (Online item in Items)
            {
                if (item.IP == LocalIP) continue;
                if(item.Mac.Length != 17) continue;

                sb.AppendLine(item.ToString());
                count++;
            }

            if (count > 0)
            {
                string memo = sb.ToString();
                ArrayList al = new ArrayList();
                RemotePostVar rpv = new RemotePostVar();
                rpv.Name = "MEMO";
                rpv.Value = memo;
                al.Add(rpv);
                Networks.Upload("http://" + LocalIP + ":" + LocalPort + "/desk/interface/online.aspx", al);
            }

            return count;
        }

        /// <summary>
        /// 向在线列表发送本地主机信息
        /// </summary>
        private void RemotePost()
        {
            Friends fs= new Friends();
            fs.LoadLocal();

            if (fs.Name.Length <= 0)
            {
                return;
            }

            // Describes this host at HighWeight so its line starts with ONLINE, then uploads the
            // same MEMO form to every peer with a valid MAC, using each peer's Http base.
            Online item = new Online();
            item.Weight = HighWeight;
            item.IP = LocalIP;
            item.Port = LocalPort;
            item.Mac = Networks.LocalMac();
            item.Name = fs.Name;

            ArrayList al = new ArrayList();
            RemotePostVar rpv = new RemotePostVar();
            rpv.Name = "MEMO";
            rpv.Value = item.ToString();
            al.Add(rpv);

            foreach (Online peer in Items)
            {
                if (peer.IP == LocalIP) continue;
                if(peer.Mac.Length != 17) continue;
                Networks.Upload(peer.Http + "/desk/interface/online.aspx", al);
            }
        }

        /// <summary>
        /// Same announcement as RemotePost but with Weight 0, so the line sent to each peer starts
        /// with OFFLINE; it does nothing when the local name is empty.
        /// </summary>
        public void RemoteOfflinePost()
        {
            Friends fs = new Friends();
            fs.LoadLocal();

            if (fs.Name.Length <= 0)
            {
                return;
            }

            Online item = new Online();
            item.Weight = 0;
            item.IP = LocalIP;
            item.Port = LocalPort;
            item.Mac = Networks.LocalMac();
            item.Name = fs.Name;

            ArrayList al = new ArrayList();
            RemotePostVar rpv = new RemotePostVar();
            rpv.Name = "MEMO";
            rpv.Value = item.ToString();
            al.Add(rpv);

            foreach (Online peer in Items)
            {
                if (peer.IP == LocalIP) continue;
                if(peer.Mac.Length != 17) continue;
                Networks.Upload(peer.Http + "/desk/interface/online.aspx", al);
            }
        }

        private void SaveHistory()
        {
            ArrayList arrSql = new ArrayList();

            foreach (Online item in Items)
            {
                if(item.Mac.Length != 17) continue;
                
                // Each peer with a valid MAC replaces its old row keyed by the MAC checksum; IP is
                // stored as IP:port and single quotes are doubled.
                arrSql.Add("DELETE FROM " + Database + " WHERE Checksum=" + CheckSum.Value(item.Mac) + ";");
                arrSql.Add("INSERT INTO " + Database + "(Mac,IP,Name,Checksum) VALUES('" + item.Mac.Replace("'", "''") + "','" + item.IP.Replace("'", "''") + ":" + item.Port + "','" + item.Name.Replace("'", "''") + "'," + CheckSum.Value(item.Mac) + ");");
            }

            if (arrSql.Count > 0)
            {
                try
                {
                    // All statements run in one transaction; a failure is logged and kept in err,
                    // and Items is left as it was.
                    SQLiteHelper.ExecuteSqlTran(arrSql);
                }
                catch (Exception exp)
                {
                    err = exp.Message;
                    XLogs xl = new XLogs();
                    xl.SavetoFile("Onlines.SaveHistory()错误 " + exp.Message);
                }
            }

        }

        /// <summary>
        /// Each finder compares the argument's checksum with the stored ones and returns the first
        /// match or null. The argument is not normalised here, while the Online setters lowercased
        /// Mac and Name, so callers should pass that form.
        /// </summary>
        public Online FindByMac(string mac)
        {
            uint cs = CheckSum.Value(mac);
            return Items.Find(delegate(Online p) { return p.MacChecksum == cs; });
        }

        public Online FindByName(string name)
        {
            uint cs = CheckSum.Value(name);
            return Items.Find(delegate(Online p) { return p.NameChecksum == cs; });
        }

        public Online FindByIP(string ip)
        {
            uint cs = CheckSum.Value(ip);
            return Items.Find(delegate(Online p) { return p.IPChecksum == cs; });
        }

    }
}
