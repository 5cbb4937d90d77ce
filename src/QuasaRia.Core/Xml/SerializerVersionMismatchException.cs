/*
 * Raised when a document's version is higher than the reader's. The message gives the element
 * name, the document's raw version text and the expected number.
 */
using System;

namespace QuasaRia.Core.Xml
{
    public class SerializerVersionMismatchException : Exception
    {
        public SerializerVersionMismatchException(string elementName, string version, double expectedVersion)
            : base($"{elementName} has a newer version than the deserializer.  Xml Version: {version}, Expected version : {expectedVersion}")
        {
            
        }
    }
}
