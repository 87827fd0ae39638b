/*
 * Defines contact-related data. FriendExt is a serializable set of extra contact details kept as
 * public string fields, each starting as an empty string rather than null. FriendStyle exposes
 * fixed integer codes 0 to 5 through read-only static properties for classifying contacts.
 */
using System;
using DocSharer.Web.Basic;
using System.Xml.Serialization;
using System.Data.SQLite;

namespace DocSharer.Web.Entity
{
    // 联系人扩展信息
    [Serializable]
    public class FriendExt
    {
        public string Department = "";
        public string Mobile = "";
        public string Phone = "";
        public string Birthday = "";
        public string QQ = "";
        public string Email = "";
        public string Memo = "";
    }

    // 联系人样式：
    // 缺省为0=本机;
    // 1=为客户;2=为朋友;3=亲人;4=同学;5=同事;
    public static class FriendStyle
    {
        /// <summary>
        /// Each property returns a constant, so the codes cannot change at run time and compare
        /// directly with stored integers.
        /// </summary>
        public static int Local
        {
            get
            {
                return 0;
            }
        }
        public static int Customer
        {
            get
            {
                return 1;
            }
        }
        public static int Friend
        {
            get
            {
                return 2;
            }
        }
        public static int Relationship
        {
            get
            {
                return 3;
            }
        }
        public static int Classmates
        {
            get
            {
                return 4;
            }
        }
        public static int Colleagues
        {
            get
            {
                return 5;
            }
        }
    }
}
