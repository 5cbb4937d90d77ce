/*
 * Marks objects that carry a settable Version number stored as a double.
 */
using System;
using System.Xml.Serialization;
namespace QuasaRia.Core.Xml;

public interface IXmlSerializableObject
{
    double Version { get; set; }
}
