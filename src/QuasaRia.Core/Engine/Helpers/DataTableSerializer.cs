/*
 * Turns a DataTable into a compact string and back. On the way out, the table is written as XML
 * with its schema, gzipped and Base64-encoded. On the way back, those steps run in reverse, and
 * the XML passes through SystemAssemblyTransformingXmlReader before it fills a new, column-less
 * table. The table's columns are rebuilt from the schema written inline.
 */
using QuasaRia.Core.Xml;
using System;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Xml;
using System.Xml.XPath;

namespace QuasaRia.Core.Engine.Helpers
{
    public static class DataTableSerializer
    {
        private const string TableName = "table";

        public static string ConvertToBase64(DataTable dataTable)
        {
            // Writing a table as XML needs a table name, so an empty name is replaced by the
            // constant. This changes the caller's table as well.
            if (string.IsNullOrEmpty(dataTable.TableName))
            {
                dataTable.TableName = TableName;
            }

            using (var ms = new MemoryStream())
            {
                using (var gz = new GZipStream(ms, CompressionMode.Compress))
                {
                    var settings = new XmlWriterSettings { Indent = false, NewLineOnAttributes = false };

                    using (var xml = XmlWriter.Create(gz, settings))
                    {
                        dataTable.WriteXml(xml, XmlWriteMode.WriteSchema);
                    }
                }

                // The buffer is read only after the XmlWriter and GZipStream are disposed, so the
                // last compressed block has been flushed. MemoryStream.ToArray still works on the
                // closed stream.
                return Convert.ToBase64String(ms.ToArray(), Base64FormattingOptions.None);
            }
        }

        public static DataTable ConvertFromBase64(string base64Str)
        {
            var dataTable = new DataTable();

            // Text that is not valid Base64 throws a FormatException here, before any
            // decompression.
            using (var ms = new MemoryStream(Convert.FromBase64String(base64Str), false))
            {
                using (var gz = new GZipStream(ms, CompressionMode.Decompress))
                {
                    using (var originalXmlReader = XmlReader.Create(gz))
                    {
                        using (var modifiedXmlReader = new SystemAssemblyTransformingXmlReader(originalXmlReader))
                        {
                            dataTable.ReadXml(modifiedXmlReader);
                        }
                    }
                }
            }

            return dataTable;
        }
    }

}
