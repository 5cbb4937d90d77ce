/*
 * Base for XML serialization. On write it stamps objects with SerializationVersion; on read it
 * refuses documents from a newer version. Subclasses set the namespace and version through the
 * protected setters. Deserialize parses the text twice: first as an XDocument to check the root
 * element and its version, then with XmlSerializer to build the object.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.XPath;
using QuasaRia.Core.Contracts;

namespace QuasaRia.Core.Xml
{
    public class Serializer
    {
        public string SerializationXmlNamespace { get; protected set; }

        public double SerializationVersion { get; protected set; }

        public virtual void Serialize(IXmlSerializableObject obj, string filePath)
        {
            Contract.RequiresNotNull(obj, nameof(obj));
            Contract.RequiresNotNullOrEmpty(filePath, nameof(filePath));

            // Overwrites the version on the caller's object with this serializer's version.
            obj.Version = SerializationVersion;
            var xs = new XmlSerializer(obj.GetType(), SerializationXmlNamespace);
            // StreamWriter creates the file or overwrites an existing one.
            using (var sw = new StreamWriter(filePath))
            {
                xs.Serialize(sw, obj);
                sw.Close();
            }
        }

        protected T Deserialize<T>(string xml, string baseElementName)
        {
            Contract.RequiresNotNullOrEmpty(xml, nameof(xml));

            using (TextReader textReader = new StringReader(xml))
            {
                //check if the string passed is of correct version
                var sr = XDocument.Load(textReader).CreateNavigator();

                // Starting from the document node, MoveToChild looks only at the root element,
                // which must match this local name and namespace.
                if (!sr.MoveToChild(baseElementName, SerializationXmlNamespace))
                {
                    throw new XmlElementNotFoundException(baseElementName);
                }

                // A missing version attribute gives an empty string and skips the check, so
                // documents without a version are accepted.
                var xmlVersion = sr.GetAttribute("version", string.Empty);

                // e.g. with a SerializationVersion of 2.0, version="2.5" throws, while "1.0" or
                // "2.0" passes. The invariant culture reads "2.5" the same way in every locale,
                // and text that is not a number throws a FormatException.
                if (!string.IsNullOrEmpty(xmlVersion) && SerializationVersion < Convert.ToDouble(xmlVersion, CultureInfo.InvariantCulture))
                {
                    throw new SerializerVersionMismatchException(baseElementName, xmlVersion, SerializationVersion);
                }

                //deserialize
                var xs = new XmlSerializer(typeof(T), SerializationXmlNamespace);
                // A fresh reader is needed because the first one was used up by XDocument.Load.
                using (TextReader tr = new StringReader(xml))
                {
                    return (T)xs.Deserialize(tr);
                }
            }
        }
    }
}
