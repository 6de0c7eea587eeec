/*
 * String and LINQ-to-XML extension helpers that read element and attribute values without failing
 * on missing nodes, giving an empty string, a caller default, -1 or null instead. Typed readers
 * parse with the framework's TryParse methods and keep the default when parsing fails. ToObject
 * turns an XML string into an object through XmlSerializer.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.IO;

namespace WpfWebUpdaterMVVM.Utility
{
    public static class XAttributeExtensions
    {
        /// <summary>
        /// Whitespace-only input returns null before any parsing, and "as T" gives null if the
        /// result isn't a T.
        /// </summary>
        public static T ToObject<T>(this string i_Str) where T : class
        {
            if( string.IsNullOrWhiteSpace( i_Str ) )
                return null;

            XmlSerializer serializer = new XmlSerializer( typeof( T ) );
            // The string is encoded as UTF-8 bytes and read through a MemoryStream.
            var instance = serializer.Deserialize(new MemoryStream(Encoding.UTF8.GetBytes(i_Str))) as T;
            return instance;
        }

        public static bool IsNullOrEmpty(this string i_Source)
        {
            return string.IsNullOrEmpty(i_Source);
        }

        public static string IfNullOrEmpty(this string i_Source, string i_ThenValue)
        {
            return i_Source.IsNullOrEmpty() ? i_ThenValue : i_Source;
        }

        public static string ValueOrDefault(this XElement i_Element)
        {
            return i_Element == null || i_Element.Value.IsNullOrEmpty() ? "" : i_Element.Value;
        }

        public static string ValueOrDefault(this XAttribute i_Attribute)
        {
            return i_Attribute == null || i_Attribute.Value.IsNullOrEmpty() ? "" : i_Attribute.Value;
        }

        /// <summary>
        /// A missing or empty attribute becomes "", which stays "" after trimming.
        /// </summary>
        public static string TrimmedValueOrDefault(this XAttribute i_Attribute, char[] i_TrimCharacters)
        {
            string attributeValue = i_Attribute != null && !i_Attribute.Value.IsNullOrEmpty() ? i_Attribute.Value : "";
            return attributeValue.Trim( i_TrimCharacters );
        }

        public static int? ValueInt( this XAttribute i_Attribute )
        {
            // A missing or empty attribute gives -1, not null. Non-numeric text goes to
            // Convert.ToInt32, which throws instead of falling back.
            return i_Attribute != null && !i_Attribute.Value.IsNullOrEmpty() ? Convert.ToInt32( i_Attribute.Value ) : -1;
        }

        public static double ValueDoublelOrDefault(this XAttribute i_Attribute, double? i_Default)
        {
            // With i_Default null the fallback is 0, so "abc" gives 0 while "2.5" gives 2.5.
            var retVal = i_Default.GetValueOrDefault();
            var value = i_Attribute != null && !i_Attribute.Value.IsNullOrEmpty() ? i_Attribute.Value : "";
            double parsed;
            if (double.TryParse(value, out parsed))
                retVal = parsed;
            return retVal;
        }

        /// <summary>
        /// bool.TryParse accepts "true" or "false" in any case but not "1", so "1" keeps the
        /// default.
        /// </summary>
        public static bool ValueBoolOrDefault(this XAttribute i_Attribute, bool? i_Default)
        {
            var retVal= i_Default.GetValueOrDefault();
            var value = i_Attribute != null && !i_Attribute.Value.IsNullOrEmpty() ? i_Attribute.Value : "";
            bool parsed;
            if (bool.TryParse(value, out parsed))
                retVal = parsed;
            return retVal;
        }

        public static bool ValueBoolOrDefault(this XElement i_Element, bool? i_Default)
        {
            var retVal = i_Default.GetValueOrDefault(false);
            if( i_Element == null )
                return retVal;

            bool parsed;
            // An empty element fails TryParse and keeps the default.
            if (bool.TryParse(i_Element.Value, out parsed))
                retVal = parsed;
            return retVal;
        }

        /// <summary>
        /// Unlike the attribute overload, a missing or unparsable element gives null rather than
        /// -1.
        /// </summary>
        public static int? ValueInt(this XElement i_Element)
        {
            if( i_Element == null )
                return null;

            int retVal;
            if( int.TryParse( i_Element.Value, out retVal ) )
                return retVal;

            return null;
        }
    }
}
