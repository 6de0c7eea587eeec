/*
 * Keeps settings as child elements of a config root in an in-memory XML document, and reads it
 * from and writes it to the repository's FileName, so Repository must be set before Load or Save.
 * Load replaces the document only when the file exists, so a missing file leaves the empty config
 * root. Set changes only memory until Save writes the whole document. Element names are lowercased
 * on both read and write, so keys match regardless of case.
 */
using System;
using System.IO;
using System.Resources;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using Galvonia.UniversalSettings.Helpers;
using Galvonia.UniversalSettings.Interfaces;

namespace Galvonia.UniversalSettings
{
    public class XmlSettingsProvider : ISettingsProvider
    {
        private XDocument _document = new XDocument(new XDeclaration("1.0", "UTF-8", "yes"), new XElement("config"));

        public XmlSettingsProvider()
        {
        }

        public ISettingsRepository Repository { get; set; }

        /// <summary>
        /// Load the store from XML file.
        /// </summary>
        public void Load()
        {
            if (File.Exists(Repository.FileName))
            {
                // DTD processing is prohibited and no resolver is set, so loading a file that
                // contains a DTD throws instead of reading it.
                var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                using (var reader = XmlReader.Create(Repository.FileName, readerSettings))
                    _document = XDocument.Load(reader);
            }
        }

        /// <summary>
        /// Save the store to XML file.
        /// </summary>
        public void Save()
        {
            // Creates the target folder on first save, such as the company and product folders
            // that LocalRepository builds.
            if (!Directory.Exists(Path.GetDirectoryName(Repository.FileName)))
                Directory.CreateDirectory(Path.GetDirectoryName(Repository.FileName));

            _document.Save(Repository.FileName);
        }

        /// <summary>
        /// Get the value of element from Store.
        /// </summary>
        /// <param name="i_ElementName">Element Name.</param>
        public T Get<T>(string i_ElementName, T i_Default = default(T))
        {
            var @default = i_Default;
            var elementName = i_ElementName.ToLowerInvariant();
            XElement element = null;

            // Any failure, such as text the converter rejects or a name that is not valid XPath,
            // is swallowed, and i_Default is returned.
            try
            {
                element = _document.XPathSelectElement(string.Format("config/{0}", elementName));

                if (element == null)
                {
                    @default = i_Default;
                }
                else
                {
                    // Enums are parsed by name from the element text, matching what ToString
                    // stored; other types use their converter, so "640" read as int gives 640.
                    if (typeof (T).IsEnum)
                        @default = (T) Enum.Parse(typeof (T), element.Value);
                    else @default = (T)TConverter.ChangeType(typeof (T), element.Value);
                }
            }
            catch (Exception e)
            {
                e.ToString();
            }

            return @default;
        }

        /// <summary>
        /// Set the value of element to Store.
        /// </summary>
        /// <typeparam name="T">Data Type.</typeparam>
        /// <param name="i_ElementName">Element Name.</param>
        /// <param name="i_Value">Element Value.</param>
        public void Set<T>(string i_ElementName, T i_Value)
        {
            XElement element = null;
            var elementName = i_ElementName.ToLowerInvariant();

            // A name that is invalid as XPath or as an XML name throws here and is ignored,
            // leaving the document unchanged.
            try
            {
                element = _document.XPathSelectElement(string.Format("config/{0}", elementName));
                if (element == null)
                    _document.Root.Add(new XElement(elementName, i_Value.ToString()));
                else
                    element.Value = i_Value.ToString();
            }
            catch (Exception)
            {
            }
        }
    }
}
