/*
 * Collects key/value pairs as child elements under a SerializableSettings root in an in-memory XML
 * document, which is then either read into a type through XmlSerializer or saved to a file.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Galvonia.Updater.Models
{
    public class XmlSettings
    {
        private XDocument Document { get; set; }

        public XmlSettings()
        {
            Document = new XDocument();
            Document.Add(new XElement("SerializableSettings"));
        }

        public void Set<T>(string i_Key, T i_Value)
        {
            // A null value throws here, before any element is added. Numbers are written in the
            // invariant culture, the form XmlSerializer reads back.
            var value = (i_Value as IFormattable)?.ToString(null, CultureInfo.InvariantCulture) ?? i_Value.ToString();
            var element = new XElement(i_Key, value);
            var type = typeof(T);

            if (type == typeof(DateTime))
            {
                var dateValue = i_Value as DateTime?;
                element.Value = XmlConvert.ToString(dateValue.GetValueOrDefault(), XmlDateTimeSerializationMode.RoundtripKind);
            }

            // bool is not IFormattable, so true arrives here as "True"; XmlSerializer does not
            // accept that form, hence the lowercasing.
            if (type == typeof(bool))
            {
                element.Value = i_Value.ToString().ToLower();
            }

            // Each call appends, so setting one key twice leaves two elements.
            Document.Root?.Add(element);
        }

        public T DeserializeToObject<T>()
        {
            // The root name set in the constructor must match T's XML root, otherwise Deserialize
            // throws.
            var serializer = new XmlSerializer(typeof(T));
            return (T)serializer.Deserialize(this.Document.CreateReader());
        }

        public void Write(string i_Filename)
        {
            Document.Save(i_Filename);
        }
    }
}
