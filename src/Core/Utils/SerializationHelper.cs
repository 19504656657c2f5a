/*
 * Turns an object into XML text and back with XmlSerializer for the declared type T, so T must be
 * a public type with a parameterless constructor, and a round trip needs the same T on both sides.
 */
using System.IO;
using System.Xml.Serialization;

namespace EVMETOR.Core.Utils
{
    /// <summary>
    /// XML序列化
    /// </summary>
    public static class SerializationHelper
    {
        public static string SerializeObjectToXml<T>(T obj)
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, obj);
                return writer.ToString();
            }
        }

        public static T DeserializeObjectFromXml<T>(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
