/*
 * Holds one peer host's record: address, port, MAC, name and a weight kept between 0 and 1024. The
 * Mac, IP and Name setters normalise the value and recompute a matching checksum, so each checksum
 * getter reflects the current string and checksum lookups stay in step. Http builds the peer's
 * base URL, and ToString turns the record into one space-separated line whose first word depends
 * on Weight.
 */
using System;
using System.Data.SQLite;

using System.Text;
using DocSharer.Web.Basic;

namespace DocSharer
{
    public class Online : SQLiteBase
    {
        /// <summary>
        /// Probe counter that Onlines.Execute increments and resets; nothing in this class reads
        /// it.
        /// </summary>
        public int Loop;

        private int _Id = 0;

        public int Id
        {
            get { return _Id; }
            set { _Id = value; }
        }

        private int _Weight = 0;

        public int Weight
        {
            get { return _Weight; }
            // Clamps into 0..1024: setting 2000 stores 1024, setting -5 stores 0.
            set { 
                _Weight=value;
                if(_Weight > 1024){
                    _Weight = 1024;
                }
                if(_Weight < 0){
                    _Weight = 0;
                }
            }
        }

        private string _Mac = "";

        public string Mac
        {
            get { return _Mac; }
            set
            {
                _Mac = value.ToLower();
                _MacChecksum = CheckSum.Value(_Mac);
            }
        }

        private string _IP = "";

        public string IP
        {
            get { return _IP; }
            set {
                _IP = value;
                _IPChecksum = CheckSum.Value(_IP);
            }
        }

        private int _Port = 80;

        public int Port
        {
            get { return _Port; }
            set { _Port = value; }
        }

        private string _Name = "";

        public string Name
        {
            get { return _Name; }
            set {
                // Lowercases and strips spaces before hashing, so "Doc Room" is stored as
                // "docroom" and the checksum ignores case and spacing.
                _Name = value.ToLower().Replace(" ","");
                _NameChecksum = CheckSum.Value(_Name);
            }
        }

        private uint _IPChecksum=0;

        public uint IPChecksum
        {
            get { return _IPChecksum; }
        }

        private uint _MacChecksum= 0;

        public uint MacChecksum
        {
            get { return _MacChecksum; }
        }

        private uint _NameChecksum = 0;

        public uint NameChecksum
        {
            get { return _NameChecksum; }
        }

        public string Http
        {
            get {
                if(Port == 80){
                    return "http://" + _IP;
                }
                return "http://" + _IP + ":" + Port;
            }
        }

        private DateTime _LoginAt = DateTime.Now;

        public DateTime LoginAt
        {
            get { return _LoginAt; }
            set { _LoginAt = value; }
        }

        public Online()
        {
        }

        public string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Any positive weight reads as ONLINE and only 0 gives OFFLINE. Every field is
            // followed by a space, and Name is passed through XString.DESEncrypt with
            // remoteString.
            if(Weight>0) {
                sb.Append("ONLINE ");
            }else{
                sb.Append("OFFLINE ");
            }

            sb.Append(IP + " ");
            sb.Append(Port + " ");
            sb.Append(Mac + " ");
            sb.Append(XString.DESEncrypt(Name, remoteString) + " ");

            return sb.ToString();
        }
    }
}
