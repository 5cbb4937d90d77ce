/*
 * Builds the lookup helpers that CatalogXmlNavigator exposes over a loaded catalog XML document.
 * ElementNames supplies namespace-qualified element names, and AttributeNames supplies the
 * unqualified attribute names the queries use. Each helper keeps a reference to the navigator and
 * walks from the catalog or physical-schema element down to the collection it serves. The
 * NamedElementsHelper subclasses index their collection by name attribute once, inside their
 * constructor, so the navigator must have loaded its document before they are created. Later
 * changes to the document never reach that index. The other lookups query the document afresh on
 * each call.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Schema;
using QuasaRia.Core.Extensions;

namespace QuasaRia.Core.Catalog
{
    public partial class CatalogXmlNavigator
    {
        /// <summary>
        /// The private XName factory puts every element name in the catalog namespace. A lookup
        /// therefore matches only elements written in that namespace; the same local name without
        /// it is not found.
        /// </summary>
        public class ElementNames
        {
            /// <summary>
            /// Expression-bodied properties build the XName on each read. XName.Get atomizes names,
            /// so repeated reads return equal values that can be compared with ==.
            /// </summary>
            public static XName Catalog => XName("Catalog");
            public static XName PhysicalSchema => XName("PhysicalSchema");
            public static XName SecurityProvider => XName("SecurityProvider");
            public static XName SegmentProvider => XName("SegmentProvider");
            public static XName DataDictionaryProvider => XName("DataDictionaryProvider");
            public static XName TableProvider => XName("TableProvider");
            /// <summary>
            /// Several property names differ from the local name they produce. TableCollection
            /// reads the Tables element, for example, so search by the quoted string when matching
            /// against catalog files.
            /// </summary>
            public static XName TableCollection => XName("Tables");
            public static XName Table => XName("Table");
            public static XName View => XName("View");
            public static XName TableEndpointCollection => XName("ReferencedTableEndpoints");
            public static XName TableEndpoint => XName("TableEndpoint");
            public static XName RelationshipCollection => XName("Relationships");
            public static XName Relationship => XName("Relationship");
            public static XName DimensionLinkCollection => XName("DimensionLinks");
            public static XName DimensionLink => XName("DimensionLink");
            public static XName DataDimensionCollection => XName("Dimensions");
            public static XName DataDimension => XName("DataDimension");
            public static XName PlanningSubstituteDimension => XName("PlanningSubstituteDimension");
            public static XName Dimension => XName("Dimension");
            public static XName Members => XName("Members");
            public static XName Member => XName("Member");
            public static XName MemberCaption => XName("MemberCaption");
            public static XName FilterDimensions => XName("FilterDimensions");
            public static XName AttributeDimensions => XName("AttributeDimensions");
            public static XName Attributes => XName("Attributes");
            public static XName AttributeMember => XName("AttributeMember");
            public static XName LookupAttributeDimension => XName("LookupAttributeDimension");
            public static XName CubeCollection => XName("Cubes");
            public static XName Cube => XName("Cube");
            public static XName MeasureGroupCollection => XName("MeasureGroups");
            public static XName MeasureGroup => XName("MeasureGroup");
            public static XName MeasureGroupLinkCollection => XName("MeasureGroupLinks");
            public static XName MeasureGroupLink => XName("MeasureGroupLink");
            public static XName QueryGroupCollection => XName("Queries");
            public static XName Curation => XName("Curation");
            public static XName CuratedDimensions => XName("CuratedDimensions");
            public static XName DimensionList => XName("DimensionList");
            /// <summary>
            /// These three are static fields rather than properties. Their values are computed
            /// once, when the class is first used, instead of on each read, and they equal what a
            /// property would return.
            /// </summary>
            public static XName PlanningProperties = XName("PlanningProperties");
            public static XName HeaderDimension = XName("HeaderDimension");
            public static XName DataTypeMappings = XName("DataTypeMappings");
            public static XName DimensionAttributeListCollection => XName("DimensiAttributeList");
            public static XName CuratedMeasures => XName("CuratedMeasures");
            public static XName MeasureGroupMeasureListCollection => XName("MeasureGroupMeasureList");
            public static XName MeasuresCollection => XName("Measures");
            public static XName Measure => XName("Measure");
            public static XName ColumnCollection => XName("Columns");
            public static XName Column => XName("Column");
            public static XName CalculatedColumn => XName("CalculatedColumn");
            public static XName ExcludeColumns => XName("ExcludeColumns");
            public static XName MergedColumns => XName("MergedColumns");
            public static XName MergedColumn => XName("MergedColumn");
            public static XName ColumnSources => XName("Sources");
            public static XName ColumnSource => XName("ColumnSource");
            public static XName LinkCriteria => XName("LinkCriteria");
            public static XName ColumnValue => XName("ColumnValue");
            public static XName ColumnValueNotEqualTo => XName("ColumnValueNotEqualTo");
            public static XName ColumnsEqual => XName("ColumnsEqual");
            public static XName ColumnsNotEqual => XName("ColumnsNotEqual");
            public static XName BetweenColumns => XName("BetweenColumns");
            public static XName Expressions => XName("Expressions");
            public static XName Sql => XName("Sql");
            public static XName Modules => XName("Modules");
            public static XName Module => XName("Module");
            public static XName Variables => XName("Variables");
            public static XName Variable => XName("Variable");
            public static XName Values => XName("Values");
            public static XName Value => XName("Value");
            public static XName RelatedTables => XName("RelatedTables");
            public static XName RelatedTable => XName("RelatedTable");

            private static XName XName(string localName)
            {
                Core.Contracts.Contract.RequiresNotNullOrEmpty(localName, "localName");
                // The full System.Xml.Linq qualification is required because the private method
                // named XName hides the type name inside this class.
                return System.Xml.Linq.XName.Get(localName, CatalogXmlNavigator.XmlNamespace);
            }
        }

        /// <summary>
        /// Attribute names are plain strings with no namespace. Passed to XElement.Attribute, they
        /// convert to unqualified names, so catalog attributes are matched without any prefix.
        /// </summary>
        public class AttributeNames
        {
            public const string Name = "name";
            public const string DimensionUniqueNameOverride = "dimensionUniqueNameOverride";
            public const string DimensionCaptionOverride = "dimensionCaptionOverride";
            public const string Dimension = "dimension";
            public const string Relationship = "relationship";
            public const string Table = "table";
            public const string Endpoint = "endpoint";
            public const string RelatedTable = "relatedTable";
            public const string Column = "column";
            public const string Aggregator = "aggregator";
            public const string Schema = "schema";
            public const string DataType = "dataType";
            public const string Dialect = "dialect";
            public const string Caption = "caption";
            public const string Description = "description";
            public const string ShortCode = "shortCode";
            public const string Version = "version";
            public const string MeasureGroupName = "measureGroup";
            public const string ForeignMeasureGroupName = "foreignMeasureGroup";
            public const string CodeColumn = "codeColumn";
            public const string CaptionColumn = "captionColumn";
            public const string Mode = "mode";
            public const string UniversalUniqueKeyColumn = "universalUniqueKeyColumn";
            public const string BackgroundColorHexCode = "backgroundColorHexCode";
            public const string TextColorHexCode = "textColorHexCode";
            public const string AllowMultipleSelectedValues = "allowMultipleSelectedValues";
            public const string ControlType = "controlType";
            public const string IsDefault = "isDefault";
            public const string UnionedMeasureGroup = "unionedMeasureGroup";
            public const string AssemblyName = "assemblyName";
            public const string TypeName = "typeName";
            public const string CubeSupportsPlanning = "cubeSupportsPlanning";
            public const string DefaultPlanningCube = "defaultPlanningCube";
        }
        /// <summary>
        /// Base for every helper: holds the navigator whose document the helper reads, and the
        /// constructor rejects a null navigator through the contract.
        /// </summary>
        public abstract class Helper
        {
            protected CatalogXmlNavigator CatalogXmlNavigator {get;set;}

            public Helper(CatalogXmlNavigator catalogXmlNavigator)
            {
                Core.Contracts.Contract.RequiresNotNull(catalogXmlNavigator, "catalogXmlNavigator");

                this.CatalogXmlNavigator = catalogXmlNavigator;
            }
            
            
        }

        /// <summary>
        /// Indexes one collection of catalog elements by their name attribute, comparing names
        /// case-insensitively. The first element seen with a name keeps its dictionary slot, and
        /// later elements with the same name, in any case, go to duplicateNamedElements. Elements
        /// without a name attribute go to elementsMissingNameAttribute.
        /// </summary>
        public abstract class NamedElementsHelper : Helper
        {
            public NamedElementsHelper(CatalogXmlNavigator catalogXmlNavigator) : base(catalogXmlNavigator)
            {
                // GetNamedElements is abstract and is called from this base constructor, so each
                // override runs before the derived constructor body. The overrides use only the
                // navigator, which Helper's constructor has already set. The three collections
                // below are field initializers, which run before any constructor code.
                IEnumerable<XElement> namedElements = this.GetNamedElements();

                // A null sequence means the containing collection element is absent. The index
                // then stays empty, and lookups return null or false instead of throwing.
                if (namedElements != null)
                {
                    foreach (XElement element in namedElements)
                    {
                        XAttribute nameAttribute = element.Attribute(CatalogXmlNavigator.AttributeNames.Name);

                        if (nameAttribute == null)
                        {
                            this.elementsMissingNameAttribute.Add(element);
                        }
                        else
                        {
                            // Example: children named Orders, orders and one with no name give
                            // elementsByName {Orders}, duplicateNamedElements [orders], and
                            // elementsMissingNameAttribute [the unnamed one].
                            if (this.elementsByName.ContainsKey(nameAttribute.Value))
                            {
                                this.duplicateNamedElements.Add(element);
                            }
                            else
                            {
                                this.elementsByName[nameAttribute.Value] = element;
                            }
                        }
                    }
                }

            }

            /// <summary>
            /// Overrides return the elements to index, or null when their container element is
            /// missing.
            /// </summary>
            protected abstract IEnumerable<XElement> GetNamedElements();

            /// <summary>
            /// Union joins the indexed, unnamed and duplicate elements and drops repeats by
            /// reference, so each element found at construction appears once. Elements come grouped
            /// as named, then unnamed, then duplicates, rather than interleaved in document order.
            /// </summary>
            protected IEnumerable<XElement> AllElements
            {
                get
                {
                    return elementsByName.Values.Union(elementsMissingNameAttribute).Union(duplicateNamedElements);
                }
            }


            /// <summary>
            /// InvariantCultureIgnoreCase makes every lookup method on the subclasses match names
            /// regardless of case. A null key passed to these lookups throws ArgumentNullException
            /// from the dictionary.
            /// </summary>
            protected Dictionary<string, XElement> elementsByName = new Dictionary<string, XElement>(System.StringComparer.InvariantCultureIgnoreCase);
            protected List<XElement> elementsMissingNameAttribute = new List<XElement>();
            protected List<XElement> duplicateNamedElements = new List<XElement>();
        
        }
        /// <summary>
        /// Indexes the children of PhysicalSchema/Tables.
        /// </summary>
        public class TableHelper : NamedElementsHelper
        {
            public TableHelper(CatalogXmlNavigator catalogXmlNavigator) : base(catalogXmlNavigator)
            { }

            /// <summary>
            /// A name also held by a duplicate still returns true, because its first holder is
            /// indexed. An element without a name attribute is never found this way.
            /// </summary>
            public bool TableExists(string tableName)
            {
                return this.elementsByName.ContainsKey(tableName);
            }

            /// <summary>
            /// Includes unnamed and duplicate tables, which the name lookups cannot reach.
            /// </summary>
            public IEnumerable<XElement> Tables()
            {
                return AllElements;
            }

            public XElement Table(string name)
            {
                // TryGetValue leaves element null when the name is absent, so a missing table
                // yields null instead of an exception.
                this.elementsByName.TryGetValue(name, out XElement element);
                return element;
            }

            protected override IEnumerable<XElement> GetNamedElements()
            {
                // Takes every child of Tables whatever its element name, so all kinds of child
                // share one name index and one duplicate check.
                return TableCollectionElement()?.Elements();
            }

            private XElement TableCollectionElement()
            {
                return this.CatalogXmlNavigator.PhysicalSchemaElement()?.Element(CatalogXmlNavigator.ElementNames.TableCollection);
            }
        }
        public class RelationshipHelper : NamedElementsHelper
        {
            public RelationshipHelper(CatalogXmlNavigator catalogXmlNavigator) : base(catalogXmlNavigator)
            { }

            public bool RelationshipExists(string relationshipName)
            {
                return this.elementsByName.ContainsKey(relationshipName);
            }

            public IEnumerable<XElement> Relationships() => AllElements;

            public XElement Relationship(string name)
            {
                this.elementsByName.TryGetValue(name, out XElement element);
                return element;
            }

            /// <summary>
            /// Returns true only when the relationship has a LinkCriteria child that itself has at
            /// least one child element, of any name. A missing or empty LinkCriteria gives false.
            /// </summary>
            public bool HasLinkCriteria(XElement relationshipElement)
            {
                Core.Contracts.Contract.RequiresNotNull(relationshipElement, "relationshipElement");

                bool hasLinkCriteria = false;

                XElement linkCriteriaElement = relationshipElement.Element(CatalogXmlNavigator.ElementNames.LinkCriteria);
                if (linkCriteriaElement != null)
                {
                    hasLinkCriteria = linkCriteriaElement.Elements().Any();
                }

                return hasLinkCriteria;
            }


            protected override IEnumerable<XElement> GetNamedElements()
            {
                // Unlike the table index, this indexes only elements named Relationship; other
                // children of Relationships are ignored by every method of this helper.
                return RelationshipCollectionElement()?.Elements(CatalogXmlNavigator.ElementNames.Relationship);
            }

            private XElement RelationshipCollectionElement()
            {
                return this.CatalogXmlNavigator.PhysicalSchemaElement()?.Element(CatalogXmlNavigator.ElementNames.RelationshipCollection);
            }
        }
        /// <summary>
        /// Indexes the measure groups declared directly under the catalog's MeasureGroups element.
        /// The per-cube and per-query-group methods below read the element passed in and do not use
        /// the index.
        /// </summary>
        public class MeasureGroupHelper : NamedElementsHelper
        {
            public MeasureGroupHelper(CatalogXmlNavigator catalogXmlNavigator) : base(catalogXmlNavigator)
            {}

            public IEnumerable<XElement> MeasureGroups()
            {
                return AllElements;
            }

            public IEnumerable<XElement> MeasureGroupsInCube(XElement cubeElement)
            {
                Core.Contracts.Contract.RequiresNotNull(cubeElement, "cubeElement");
                // Reads the cube's own MeasureGroups element and takes every child regardless of
                // name. A cube without one yields an empty sequence, not null.
                return cubeElement.Element(CatalogXmlNavigator.ElementNames.MeasureGroupCollection)?.Elements() ?? Enumerable.Empty<XElement>();
            }

            public IEnumerable<XElement> Measures(XElement measureGroupElement)
            {
                Core.Contracts.Contract.RequiresNotNull(measureGroupElement, "measureGroupElement");
                return measureGroupElement.Element(CatalogXmlNavigator.ElementNames.MeasuresCollection)?.Elements(CatalogXmlNavigator.ElementNames.Measure) ?? Enumerable.Empty<XElement>();
            }

            /// <summary>
            /// Returns the same MeasureGroupLink elements as
            /// QueryGroupHelper.MeasureGroupLinksInQueryGroup.
            /// </summary>
            public IEnumerable<XElement> MeasureGroupLinksQueryGroup(XElement queryGroupElement)
            {
                Core.Contracts.Contract.RequiresNotNull(queryGroupElement, "queryGroupElement");

                return queryGroupElement.Element(CatalogXmlNavigator.ElementNames.MeasureGroupLinkCollection)?.Elements(CatalogXmlNavigator.ElementNames.MeasureGroupLink) ?? Enumerable.Empty<XElement>();
            }

            public XElement MeasureGroup(string name)
            {
                this.elementsByName.TryGetValue(name, out XElement element);
                return element;
            }

            public IEnumerable<XElement> MeasureGroupReferencesInQueryGroup(XElement queryGroupElement)
            {
                Core.Contracts.Contract.RequiresNotNull(queryGroupElement, "queryGroupElement");

                // Returns only children named MeasureGroup, whereas MeasureGroupsInCube accepts
                // any child.
                return queryGroupElement.Element(CatalogXmlNavigator.ElementNames.MeasureGroupCollection)?.Elements(CatalogXmlNavigator.ElementNames.MeasureGroup) ?? Enumerable.Empty<XElement>();
            }

            protected override IEnumerable<XElement> GetNamedElements()
            {
                return MeasureGroupCollectionElement()?.Elements();
            }

            private XElement MeasureGroupCollectionElement()
            {
                return this.CatalogXmlNavigator.GetCatalogElement()?.Element(CatalogXmlNavigator.ElementNames.MeasureGroupCollection);
            }
        }
        /// <summary>
        /// Not name-indexed: each method reads the element passed in at call time, so results
        /// follow the current document.
        /// </summary>
        public class QueryGroupHelper : Helper
        {
            public QueryGroupHelper(CatalogXmlNavigator catalogXmlNavigator) : base(catalogXmlNavigator)
            {}

            public IEnumerable<XElement> MeasureGroupLinksInQueryGroup(XElement queryGroupElement)
            {
                Core.Contracts.Contract.RequiresNotNull(queryGroupElement, "queryGroupElement");

                return queryGroupElement.Element(CatalogXmlNavigator.ElementNames.MeasureGroupLinkCollection)?.Elements(CatalogXmlNavigator.ElementNames.MeasureGroupLink) ?? Enumerable.Empty<XElement>();
            }

            public IEnumerable<XElement> QueryGroupsInCube(XElement cubeElement)
            {
                Core.Contracts.Contract.RequiresNotNull(cubeElement, "cubeElement");

                // Takes every child of the cube's Queries element, whatever its name.
                return cubeElement.Element(CatalogXmlNavigator.ElementNames.QueryGroupCollection)?.Elements() ?? Enumerable.Empty<XElement>();
            }
        }

        public class ColumnHelper : Helper
        {
            public ColumnHelper(CatalogXmlNavigator catalogXmlNavigator) : base(catalogXmlNavigator)
            { }

            public IEnumerable<XElement> ExcludedColumns()
            {
                // Any missing step (catalog, physical schema or ExcludeColumns) ends in an empty
                // sequence.
                return this.CatalogXmlNavigator.PhysicalSchemaElement()?.Element(CatalogXmlNavigator.ElementNames.ExcludeColumns)?.Elements(CatalogXmlNavigator.ElementNames.Column) ?? Enumerable.Empty<XElement>();
            }

            public IEnumerable<XElement> Columns(XElement tableElement)
            {
                Core.Contracts.Contract.RequiresNotNull(tableElement, "tableElement");

                // Returns every child of Columns, whatever its element name.
                return tableElement.Element(CatalogXmlNavigator.ElementNames.ColumnCollection)?.Elements() ?? Enumerable.Empty<XElement>();
            }

            public IEnumerable<XElement> CalculatedColumnExpressions(XElement calculatedColumnElement)
            {
                Core.Contracts.Contract.RequiresNotNull(calculatedColumnElement, "calculatedColumnElement");

                return calculatedColumnElement.Element(CatalogXmlNavigator.ElementNames.Expressions)?.Elements(CatalogXmlNavigator.ElementNames.Sql) ?? Enumerable.Empty<XElement>();
            }

            /// <summary>
            /// Unlike the other methods, this returns the Sources container itself. It returns null
            /// when the column has none, so callers must check for null before walking it.
            /// </summary>
            public XElement ColumnSources(XElement columnElement)
            {
                Core.Contracts.Contract.RequiresNotNull(columnElement, "columnElement");

                return columnElement.Element(CatalogXmlNavigator.ElementNames.ColumnSources);
            }
            
            /// <summary>
            /// Reads MergedColumns/MergedColumn from the measure group element passed in, not from
            /// a table.
            /// </summary>
            public IEnumerable<XElement> MergedColumns(XElement measureGroupElement)
            {
                Core.Contracts.Contract.RequiresNotNull(measureGroupElement, "measureGroupElement");

                return measureGroupElement.Element(CatalogXmlNavigator.ElementNames.MergedColumns)?.Elements(CatalogXmlNavigator.ElementNames.MergedColumn) ?? Enumerable.Empty<XElement>();
            }
        }

        /// <summary>
        /// Indexes every child of the catalog-level Dimensions element by name.
        /// </summary>
        public class DimensionHelper : NamedElementsHelper 
        {
            public DimensionHelper(CatalogXmlNavigator catalogXmlNavigator) : base(catalogXmlNavigator)
            {}

            public bool DimensionExists(string dimensionName)
            {
                return this.elementsByName.ContainsKey(dimensionName);
            }

            public IEnumerable<XElement> DataDimensions()
            {
                return AllElements;
            }

            public XElement DataDimension(string name)
            {
                this.elementsByName.TryGetValue(name, out XElement element);
                return element;
            }

            /// <summary>
            /// The dimension contributes its name attribute and each of its links its unique-name
            /// override attribute, so one dimension can yield several names. Blank or whitespace names are
            /// skipped, and repeats are kept.
            /// </summary>
            public IEnumerable<string> DataDimensionUniqueNamesIncludingOverrides(IEnumerable<XElement> dimensions)
            {
                // The list is filled eagerly, so the input is enumerated once, during the call,
                // and a null dimensions sequence throws as the loop starts. Example: a dimension
                // named Time with two links, one overriding to FiscalTime and one with a blank
                // override, yields [Time, FiscalTime].
                List<string> dimensionUniqueNames = new List<string>();

                foreach(XElement dimensionElement in dimensions)
                {
                    // Taken from the dimension's own name attribute; the override attribute is
                    // read only from the links below.
                    string dimensionUniqueNameOverride = dimensionElement.Attribute(CatalogXmlNavigator.AttributeNames.Name)?.Value;

                    if (!string.IsNullOrWhiteSpace(dimensionUniqueNameOverride))
                    {
                        dimensionUniqueNames.Add(dimensionUniqueNameOverride);
                    }
                    foreach(XElement dimensionLink in this.DimensionLinkElements(dimensionElement))
                    {
                        string dimensionUniqueNameOverrideOnLink = dimensionLink.Attribute(CatalogXmlNavigator.AttributeNames.DimensionUniqueNameOverride)?.Value;

                        if (!string.IsNullOrWhiteSpace(dimensionUniqueNameOverrideOnLink))
                        {
                            dimensionUniqueNames.Add(dimensionUniqueNameOverrideOnLink);
                        }
                    }
                }
                return dimensionUniqueNames;
            }

            /// <summary>
            /// Works on any element with a DimensionLinks child, not only dimensions.
            /// </summary>
            public IEnumerable<XElement> DimensionLinkElements(XElement element)
            {
                Core.Contracts.Contract.RequiresNotNull(element, "element");

                return element.Element(CatalogXmlNavigator.ElementNames.DimensionLinkCollection)?.Elements(CatalogXmlNavigator.ElementNames.DimensionLink) ?? Enumerable.Empty<XElement>();
            }

            public IEnumerable<XElement> FilterDimensionElements(XElement dataDimensionElement)
            {
                Core.Contracts.Contract.RequiresNotNull(dataDimensionElement, "dataDimensionElement");

                // Follows Members/FilterDimensions/Dimension; a missing step at any level gives an
                // empty sequence.
                return dataDimensionElement.Element(CatalogXmlNavigator.ElementNames.Members)?.Element(CatalogXmlNavigator.ElementNames.FilterDimensions)?.Elements(CatalogXmlNavigator.ElementNames.Dimension) ?? Enumerable.Empty<XElement>();
            }

            protected override IEnumerable<XElement> GetNamedElements()
            {
                return DataDimensionCollectionElement()?.Elements();
            }

            private XElement DataDimensionCollectionElement()
            {
                return this.CatalogXmlNavigator.GetCatalogElement()?.Element(CatalogXmlNavigator.ElementNames.DataDimensionCollection);
            }
        }

        public class CubeHelper : NamedElementsHelper 
        {
            public CubeHelper(CatalogXmlNavigator catalogXmlNavigator) : base(catalogXmlNavigator)
            {}

            /// <summary>
            /// Returns the live key collection of the index. Each name appears only in its first
            /// spelling, and unnamed or duplicate cubes are left out; Cubes() includes them.
            /// </summary>
            public IEnumerable<string> CubeUniqueNames()
            {
                return elementsByName.Keys;
            }

            public bool CubeExists(string cubeName)
            {
                return this.elementsByName.ContainsKey(cubeName);
            }

            public IEnumerable<XElement> Cubes() => AllElements;
           

            protected override IEnumerable<XElement> GetNamedElements()
            {
                // Only Cube elements are indexed; a missing catalog or Cubes element leaves the
                // index empty.
                return this.CatalogXmlNavigator.GetCatalogElement()?.Element(CatalogXmlNavigator.ElementNames.CubeCollection)?.Elements(CatalogXmlNavigator.ElementNames.Cube);
            }

            public XElement GetCube(string cubeUniqueName)
            {
                this.elementsByName.TryGetValue(cubeUniqueName, out XElement element);
                return element;
            }

            /// <summary>
            /// Reads defaultPlanningCube from the Cubes collection element, not from a cube, and
            /// returns null when the catalog, the collection or the attribute is missing. The name
            /// is not checked against the index. Pass it to GetCube only when it is not null, since
            /// a null key throws from the dictionary.
            /// </summary>
            public string DefaultPlanningCubeName()
            {
                return this.CatalogXmlNavigator.GetCatalogElement()?.Element(CatalogXmlNavigator.ElementNames.CubeCollection)?.Attribute(CatalogXmlNavigator.AttributeNames.DefaultPlanningCube)?.Value;
            }
        }

        public class ModuleHelper : NamedElementsHelper 
        {
            public ModuleHelper(CatalogXmlNavigator catalogXmlNavigator) : base(catalogXmlNavigator) 
            {}

            public IEnumerable<XElement> Modules()
            {
                return AllElements;
            }

            /// <summary>
            /// References come from the cube's own Modules element, while the index reads the
            /// catalog-level Modules element. Both levels use the same element names, so the
            /// element passed in decides which level is read.
            /// </summary>
            public IEnumerable<XElement> ModuleReferences(XElement cubeElement)
            {
                Core.Contracts.Contract.RequiresNotNull(cubeElement, "cubeElement");

               return cubeElement.Element(CatalogXmlNavigator.ElementNames.Modules)?.Elements(CatalogXmlNavigator.ElementNames.Module) ?? Enumerable.Empty<XElement>();
            }

            protected override IEnumerable<XElement> GetNamedElements()
            {
                return this.CatalogXmlNavigator.GetCatalogElement()?.Element(CatalogXmlNavigator.ElementNames.Modules)?.Elements(CatalogXmlNavigator.ElementNames.Module);
            }
        }

        /// <summary>
        /// Reads variables per cube on each call. Nothing is indexed, so variable names are not
        /// checked for duplicates or case.
        /// </summary>
        public class VariableHelper : Helper
        {
            public VariableHelper(CatalogXmlNavigator catalogXmlNavigator) : base(catalogXmlNavigator) 
            {}

            public IEnumerable<XElement> Variables(XElement cubeElement)
            {
                Core.Contracts.Contract.RequiresNotNull(cubeElement, "cubeElement");

                return cubeElement.Element(CatalogXmlNavigator.ElementNames.Variables)?.Elements(CatalogXmlNavigator.ElementNames.Variable) ?? Enumerable.Empty<XElement>();
            }

            /// <summary>
            /// Returns the Values/Value children of one variable, or an empty sequence when it has
            /// none.
            /// </summary>
            public IEnumerable<XElement> VariableValues(XElement variableElement)
            {
                Core.Contracts.Contract.RequiresNotNull(variableElement, "variableElement");

                return variableElement.Element(CatalogXmlNavigator.ElementNames.Values)?.Elements(CatalogXmlNavigator.ElementNames.Value) ?? Enumerable.Empty<XElement>();
            }
        }


    }
}
