/*
 * Loads a catalog XML string into an XDocument, optionally validating it first against an XSD
 * embedded in the assembly, and exposes typed helpers for walking it. The constructor builds the
 * helpers only after the document is loaded, because the name-indexed helpers read it while being
 * constructed. The element accessors start from the root Catalog element in the catalog namespace.
 * A document with a different root therefore yields null elements and empty helper indexes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;

namespace QuasaRia.Core.Catalog
{
    public partial class CatalogXmlNavigator
    {
        public const string XmlNamespace = "http://www.quasaria.uk/Catalog";

        protected XDocument xmlDocument;

        /// <summary>
        /// Reads the root's name attribute, giving null when the root is not a Catalog element in
        /// the catalog namespace.
        /// </summary>
        public string CatalogName => this.GetCatalogElement()?.Attribute("name").Value;

        public double Version
        {
            get
            {
                // en-GB fixes the decimal separator to a full stop, so the text 1.2 parses as 1.2
                // whatever the machine's culture.
                var culture = CultureInfo.CreateSpecificCulture("en-GB");

                // -1 is the failure value. It is returned with a logged error when the attribute
                // is absent or cannot be parsed, and the log is written again on every read.
                double result = -1;
                var text = GetCatalogElement()?.Attribute("version")?.Value;
                if (text == null)
                {
                    IocContainer.Instance.Get<IOldLogger>().Error<CatalogXmlNavigator>("Unable to find the catalog version attribute in the catalog file.");
                }
                else if (!Double.TryParse(text, NumberStyles.Number, culture, out result))
                {
                    IocContainer.Instance.Get<IOldLogger>().Error<CatalogXmlNavigator>($"Unable to determine catalog version from Catalog version attribute value '{text}'");
                    // TryParse writes 0 into result when it fails, so -1 has to be restored here.
                    result = -1;
                }

                return result;
            }
        }

        public TableHelper Tables { get; private set; }
        public RelationshipHelper Relationships { get; private set; }
        public MeasureGroupHelper MeasureGroups { get; private set; }
        public QueryGroupHelper QueryGroups { get; private set; }
        public ColumnHelper Columns { get; private set; }
        public DimensionHelper Dimensions { get; private set; }
        public CubeHelper Cubes { get; private set; }
        public ModuleHelper Modules { get; private set; }
        public VariableHelper Variables { get; private set; }

        /// <summary>
        /// Validation runs on the raw string before loading, so an invalid catalog throws
        /// CatalogValidationException and no helper is built. When validating, the string is parsed
        /// twice.
        /// </summary>
        public CatalogXmlNavigator(string catalogXml, bool validateAgainstSchema = false)
        {
            Core.Contracts.Contract.RequiresNotNullOrEmpty(catalogXml, "catalogXml");

            if(validateAgainstSchema)
            {
                ValidateCatalogAgainstSchema(catalogXml);
            }

            using (StringReader reader = new StringReader(catalogXml))
            {
                // Malformed XML throws XmlException here when validation was skipped.
                this.xmlDocument = XDocument.Load(reader);
            }

             // These must come after the load above: each name-indexed helper reads xmlDocument in
             // its constructor and needs it already set.
             this.Tables             = new TableHelper(this);
             this.Relationships      = new RelationshipHelper(this);
             this.MeasureGroups      = new MeasureGroupHelper(this);
             this.QueryGroups        = new QueryGroupHelper(this);
             this.Columns            = new ColumnHelper(this);
             this.Dimensions         = new DimensionHelper(this);
             this.Cubes              = new CubeHelper(this);
             this.Modules            = new ModuleHelper(this);
             this.Variables          = new VariableHelper(this);
        }

        /// <summary>
        /// Compares the name attribute of each direct child using ordinal, case-insensitive
        /// matching; children without a name never match. Unlike the helper indexes, this scans the
        /// collection on every call.
        /// </summary>
        public bool NamedItemExists(string name, XElement collectionElement)
        {
            Core.Contracts.Contract.RequiresNotNullOrEmpty(name, "name");
            Core.Contracts.Contract.RequiresNotNull(collectionElement, "collectionElement");

            return collectionElement.Elements().Any(e => name.Equals(e.Attribute(CatalogXmlNavigator.AttributeNames.Name)?.Value, System.StringComparison.OrdinalIgnoreCase));
        }

        public XElement GetCatalogElement()
        {
             // XDocument.Element returns the root only when it matches the namespace-qualified
             // Catalog name.
             return this.xmlDocument.Element(CatalogXmlNavigator.ElementNames.Catalog);
        }

        public XElement PhysicalSchemaElement()
        {
             return GetCatalogElement()?.Element(CatalogXmlNavigator.ElementNames.PhysicalSchema);
        }

        public XElement SecurityProviderElement()
        {
             return GetCatalogElement()?.Element(CatalogXmlNavigator.ElementNames.SecurityProvider);
        }

        public XElement SegmentProviderElement()
        {
             return GetCatalogElement()?.Element(CatalogXmlNavigator.ElementNames.SegmentProvider);
        }

        public XElement DataDictionaryProviderElement()
        {
             return GetCatalogElement()?.Element(CatalogXmlNavigator.ElementNames.DataDictionaryProvider);
        }

        public XElement TableProviderElement()
        {
             return GetCatalogElement()?.Element(CatalogXmlNavigator.ElementNames.TableProvider);
        }

        /// <summary>
        /// Collects every validation event, warnings as well as errors, and throws
        /// CatalogValidationException listing each one as Severity: Message. Passing a handler
        /// stops Validate from throwing at the first problem. Malformed XML is reported as a single
        /// message taken from the XmlException.
        /// </summary>
        public static void ValidateCatalogAgainstSchema(string catalogXml)
        {
            XmlSchemaSet schemaSet = new XmlSchemaSet();
            schemaSet.Add(null, XmlReader.Create(new StringReader(CatalogXmlSchema())));

            using (TextReader reader = new StringReader(catalogXml))
            {
                try
                {
                    XDocument catalogDocument = XDocument.Load(reader, LoadOptions.PreserveWhitespace);
                    List<ValidationEventArgs> validationErrors = new List<ValidationEventArgs>();

                    catalogDocument.Validate(schemaSet, (o, e) =>
                    {
                        validationErrors.Add(e);
                    });

                    if(validationErrors.Any())
                    {
                        throw new CatalogValidationException(
                                                            validationErrors.Select(e => 
                                                                                {
                                                                                    return $"{e.Severity}: {e.Message}";
                                                                                })
                                                            );
                    }
                }
                catch (XmlException ex)
                {
                    throw new CatalogValidationException(new [] { ex.Message });
                }
            }
        }

        private static string CatalogXmlSchema()
        {
            // Loads the schema text from the assembly's embedded resources by its manifest
            // resource name.
            return typeof(CatalogXmlNavigator).Assembly.EmbeddedResourceAsString("QuasaRia.Core.Catalog.CatalogSchema.xsd");
        }
    }
}
