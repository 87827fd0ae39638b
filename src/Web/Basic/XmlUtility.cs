/*
 * Round-trips objects of type T through XML text with XmlSerializer. UTF-8 is used for the bytes
 * in both directions, so a string produced by XmlSerialize can be fed to XmlDeserialize<T> for the
 * same T.
 */
using System.Linq;
using System.Text;
using System.Xml;
using System.IO;
using System.Xml.Serialization;

namespace DocSharer.Web.Basic
{
    public static class XmlUtility
    {
        /// <summary>
        /// 将一个对象序列化为XML字符串
        /// </summary>
        /// <param name="obj">要序列化的对象</param>
        /// <returns>序列化产生的XML字符串</returns>
        public static string XmlSerialize<T>(T obj)
        {
            //序列化对象  
            string XmlString = string.Empty;
            // The serializer is built for typeof(T), the declared type parameter, not for the
            // runtime type of obj.
            XmlSerializer xml = new XmlSerializer(typeof(T));
            using (MemoryStream Stream = new MemoryStream())
            {
                xml.Serialize(Stream, obj);//序列化  
                // The serializer writes bytes into the memory stream, and those bytes are decoded
                // as UTF-8 to build the returned string.
                XmlString = Encoding.UTF8.GetString(Stream.ToArray());//转化  
            }
            return XmlString;
        }

        /// <summary>
        /// XML反序列化 返回对象
        /// </summary>
        /// <typeparam name="T">反序列化的对象实体类</typeparam>
        /// <param name="xmlString">xml string</param>
        /// <returns></returns>
        public static T XmlDeserialize<T>(string xmlString)
        {
            T result = default(T);
            XmlSerializer xml = new XmlSerializer(typeof(T));
            using (Stream Stream = new MemoryStream(Encoding.UTF8.GetBytes(xmlString)))
            {
                using (XmlReader reader = XmlReader.Create(Stream))
                {
                    // Text that is not well-formed XML for T makes Deserialize throw an
                    // InvalidOperationException, which nothing here catches.
                    result = (T)xml.Deserialize(reader);
                }
            }
            return result;
        }
    }
}
