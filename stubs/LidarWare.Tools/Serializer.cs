// Stand-in for LidarWare.Tools' serializer (outside code that can't be had): objects to and from
// XML files with XmlSerializer.
using System.IO;
using System.Xml.Serialization;

namespace LidarWare.Tools
{
    public static class Serializer
    {
        /// <summary>
        /// Writes the object to an XML file, replacing any existing file.
        /// </summary>
        public static void ToXMLFile<T>(T obj, string path)
        {
            using (var stream = File.Create(path))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, obj);
            }
        }

        /// <summary>
        /// Reads an object from an XML file.
        /// </summary>
        public static T FromXMLFile<T>(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }
    }
}
