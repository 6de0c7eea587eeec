using System.IO;
using System.Xml.Serialization;

namespace WAIASApplicationLibrary
{
    /// <summary>
    /// Reads and writes an object as an XML file with XmlSerializer.
    /// </summary>
    public static class WAIASXMLHelper
    {
        public static T Load<T>(string fileName)
        {
            using (var stream = File.OpenRead(fileName))
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
        }

        public static void Save<T>(T obj, string fileName)
        {
            using (var stream = File.Create(fileName))
                new XmlSerializer(typeof(T)).Serialize(stream, obj);
        }
    }
}
