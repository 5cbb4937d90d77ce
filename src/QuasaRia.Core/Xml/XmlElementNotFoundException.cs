/*
 * Signals that an expected element was not found; the message quotes the element's name.
 */
using System;

namespace QuasaRia.Core.Xml
{
    public class XmlElementNotFoundException : Exception
    {
        public XmlElementNotFoundException(string elementName) : base($"Cannot find element '{elementName}'")
        {
        }
    }
}
