/*
 * Registers AutoMapper maps that turn catalog definitions into runtime OLAP elements (dimensions,
 * attributes, members, cubes, modules and variables) and into data-layer entities and columns.
 * Plain property copies are declared with ForMember. AfterMap hooks handle what a straight copy
 * cannot: they pick attribute subclasses, attach each attribute and member to its parent
 * dimension, and rewrite bracketed names into child unique names. They also choose the code and
 * caption attributes and throw CatalogException when a named column is missing. Several hooks call
 * Mappings.Map for nested objects, using the attribute, lookup-attribute and variable-value maps
 * declared in this same profile. Derived maps reuse base settings through IncludeBase, and the
 * entity and column maps are added by a helper called at the end of the constructor.
 */
using System;
using System.Collections.Generic;
using AutoMapper;
using QuasaRia.Core.Catalog;
using QuasaRia.Core.Catalog.NonSerializedObjects;
using QuasaRia.Core.Catalog.NonSerializedObjects.Attributes;
using QuasaRia.Core.Catalog.NonSerializedObjects.Attributes.MeasureGroups;
using QuasaRia.Core.Catalog.SerializedObjects;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions.Lookups;
using QuasaRia.Core.Catalog.SerializedObjects.Hierarchies;
using QuasaRia.Core.Catalog.SerializedObjects.Measures;
using QuasaRia.Core.Catalog.SerializedObjects.Modules;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.GenericModels;
using QuasaRia.Core.CommonInterfaces;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Columns.Api;
using QuasaRia.Core.Data.Columns.Api.Pritenex;
using QuasaRia.Core.Data.Columns.Api.ComponentFields;
using QuasaRia.Core.Data.Columns.Calculated;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Entities.Api;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Columns.Api;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Columns.Api.ComponentFields;
using QuasaRia.Core.Data;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Olap.Elements.Members.Data;
using System.Linq;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.Data.Entities.Api;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Collections;
using QuasaRia.Core.ClassMappings;

namespace QuasaRia.Core.Engine
{
    // ReSharper disable once UnusedMember.Global
    public class ClassMappings : Profile
    {
        /// <summary>
        /// Each CreateMap call only records configuration; the AfterMap lambdas run later, once per
        /// mapped object, when a map is executed.
        /// </summary>
        public ClassMappings()
        {
            // Copies the assembly and type names that identify a hierarchy importer; the data
            // dimension map uses it for src.Hierarchies.Importers.
            CreateMap<HierarchyImporterSetting, Olap.Elements.Hierarchies.HierarchyImporterSetting>()
                .ForMember(dest => dest.AssemblyName, m => m.MapFrom(src => src.AssemblyName))
                .ForMember(dest => dest.TypeName, m => m.MapFrom(src => src.TypeName));

            // Base settings that the lookup, data and measures dimension maps share through
            // IncludeBase. UniqueName wraps the name in square brackets, so Name "Region" gives
            // "[Region]", and Visible is always true. The ignored members are not copied here; the
            // derived AfterMap hooks set the data types and selection columns where they need
            // them.
            CreateMap<Dimension, Olap.Elements.Dimensions.Dimension>()
                .ForMember(dest => dest.Caption, m => m.MapFrom(src => src.Caption))
                .ForMember(dest => dest.UniqueName, m => m.MapFrom(src => $"[{src.Name}]"))
                .ForMember(dest => dest.Visible, m => m.MapFrom(src => true))
                .ForMember(dest => dest.OriginalName, m => m.MapFrom(src => src.OriginalName))
                .ForMember(dest => dest.SelectionColumns, m => m.Ignore())
                .ForMember(dest => dest.DataSourceDataType, m => m.Ignore())
                .ForMember(dest => dest.VariantType, m => m.Ignore())
                .ForMember(dest => dest.ControlType, m => m.Ignore())
                .ForMember(dest => dest.Name, m => m.Ignore());


            // Lookup dimensions carry their members inline in the catalog, so the AfterMap below
            // builds attributes and members itself instead of letting AutoMapper copy them.
            // UniqueName goes through EnsureSquareBrackets here, rather than the plain bracket
            // wrapping of the base map.
            CreateMap<LookupDimension, Olap.Elements.Dimensions.Lookups.LookupDimension>()
                .IncludeBase<Dimension, Olap.Elements.Dimensions.Dimension>()
                .ForMember(dest => dest.Attributes, m => m.Ignore())
                .ForMember(dest => dest.Members, m => m.Ignore())
                .ForMember(dest => dest.CodeAttributeDimension, m => m.Ignore())
                .ForMember(dest => dest.CaptionAttributeDimension, m => m.Ignore())
                .ForMember(dest => dest.SelectionColumns, m => m.Ignore())
                .ForMember(dest => dest.DataSourceDataType, m => m.Ignore())
                .ForMember(dest => dest.VariantType, m => m.Ignore())
                .ForMember(dest => dest.ControlType, m => m.Ignore())
                .ForMember(dest => dest.UniqueName, m => m.MapFrom(src => src.Name.EnsureSquareBrackets()))
                .ForMember(dest => dest.Visible, m => m.MapFrom(src => true))
                .AfterMap((src, dest) =>
                    {
                        // Resolves to the LookupDimension overload, which maps each catalog lookup
                        // attribute with the lookup attribute map. That leaves each attribute's
                        // UniqueName holding the bare catalog name.
                        MapAttributes(src, dest);

                        foreach (Olap.Elements.Dimensions.Attributes.AttributeDimension attribute in dest.Attributes)
                        {
                            attribute.ParentDimension = dest;
                            // At this point UniqueName still holds the catalog column name copied
                            // by the lookup attribute map. It is reduced with ToName and then
                            // replaced by the dimension-qualified name, so columnName is the value
                            // compared with the catalog's code and caption column names.
                            string columnName = attribute.UniqueName.ToName();
                            attribute.UniqueName = dest.CreateChildUniqueName(columnName);

                            // The code and caption checks are separate ifs, so one column can
                            // satisfy both; that case is rejected after the loop. Matching uses
                            // exact, case-sensitive string equality, and the dimension takes its
                            // data and variant types from the code attribute.
                            if (columnName == src.MemberCaption.CodeColumn)
                            {
                                dest.CodeAttributeDimension = (Olap.Elements.Dimensions.Attributes.LookupAttributeDimension)attribute;
                                dest.DataSourceDataType = attribute.DataSourceDataType;
                                dest.VariantType = attribute.VariantType;
                            }

                            if (columnName == src.MemberCaption.CaptionColumn)
                            {
                                dest.CaptionAttributeDimension = (Olap.Elements.Dimensions.Attributes.LookupAttributeDimension)attribute;
                            }
                        }

                        // Called only once every attribute has its parent and its final unique
                        // name.
                        dest.AttributesUpdated();

                        // Validation runs after the loop. A code or caption column absent from the
                        // attribute list, or one column used as both, stops the mapping with a
                        // CatalogException naming the dimension and the attempted value.
                        if (dest.CodeAttributeDimension == null)
                        {
                            throw new CatalogException("Lookup Dimension '" + src.Name + "' has a code column which cannot be found.  Please check the catalog.  Attempted value: " + src.MemberCaption.CodeColumn + ".");
                        }

                        if (dest.CaptionAttributeDimension == null)
                        {
                            throw new CatalogException("Lookup Dimension '" + src.Name + "' has a caption column which cannot be found.  Please check the catalog.  Attempted value: " + src.MemberCaption.CaptionColumn + ".");
                        }

                        if (dest.CodeAttributeDimension == dest.CaptionAttributeDimension)
                        {
                            throw new CatalogException("Lookup Dimension '" + src.Name + "' has the same code and caption column but these should be distinct. Please check the catalog. CodeAttributeDimension:" + dest.CodeAttributeDimension.UniqueName + ".");
                        }

                        // Member values are matched to attributes by column name. This lookup is
                        // case-insensitive, unlike the exact comparison used for code and caption
                        // above.
                        var uniqueAttributes = dest.Attributes.ToUniqueDictionary(a => a.UniqueName.ToName(), StringComparer.InvariantCultureIgnoreCase);

                        var members = new List<DimensionMember>();

                        // Builds one DimensionMember per catalog member, in catalog order; each of
                        // the member's attribute values becomes an AttributeMember under its
                        // attribute dimension.
                        foreach (Catalog.SerializedObjects.Members.Member srcMember in src.Members)
                        {
                            var destMember = new DimensionMember { Dimension = dest };

                            var attributeMembers = new List<AttributeMember>();
                            foreach (Catalog.SerializedObjects.Members.AttributeMember srcMemberAttribute in srcMember.Attributes)
                            {
                                // A value whose attribute name matches no attribute is skipped
                                // without error. So a member can end up without a CodeMember or
                                // CaptionMember if its code or caption value is absent or names an
                                // unknown attribute.
                                if (uniqueAttributes.TryGetValue(srcMemberAttribute.AttributeDimension, out Olap.Elements.Dimensions.Attributes.AttributeDimension destMemberAttribute))
                                {
                                    // The member's unique name is derived from its attribute's
                                    // unique name and the raw value. CodeValue pairs the raw value
                                    // with the attribute's .NET data type in a Variant.
                                    var destAttributeMember = new AttributeMember
                                    {
                                        UniqueName = destMemberAttribute.CreateChildUniqueName(srcMemberAttribute.Value),
                                        Dimension = destMemberAttribute,
                                        CodeValue = new Variant(srcMemberAttribute.Value, destMemberAttribute.DataSourceDataType)
                                    };

                                    // Reference comparison with the dimension's chosen attributes
                                    // decides which values become the member's code and caption
                                    // entries.
                                    if (destMemberAttribute == dest.CodeAttributeDimension)
                                    {
                                        destMember.CodeMember = destAttributeMember;
                                    }

                                    if (destMemberAttribute == dest.CaptionAttributeDimension)
                                    {
                                        destMember.CaptionMember = destAttributeMember;
                                    }

                                    attributeMembers.Add(destAttributeMember);
                                }
                            }

                            // Attribute values and members are handed over as complete lists
                            // rather than added one at a time.
                            destMember.SetAttributeValues(attributeMembers);
                            members.Add(destMember);
                        }

                        dest.SetMembers(members);

                    }
                );

            CreateMap<Catalog.SerializedObjects.Dimensions.Lookups.LookupAttributeDimension, Olap.Elements.Dimensions.Attributes.LookupAttributeDimension>()
                .ForMember(dest => dest.ParentDimension, m => m.Ignore())
                .ForMember(dest => dest.SelectionColumns, m => m.Ignore())
                .ForMember(dest => dest.DataSourceDataType, m => m.MapFrom(src => src.DataType.ToDotNetType()))
                .ForMember(dest => dest.VariantType, m => m.MapFrom(src => src.DataType))
                .ForMember(dest => dest.ControlType, m => m.Ignore())
                .ForMember(dest => dest.UniqueName, m => m.MapFrom(src => src.Name))
                .ForMember(dest => dest.Visible, m => m.MapFrom(src => true))
                .ForMember(dest => dest.OriginalName, m => m.Ignore())
                .ForMember(dest => dest.Name, m => m.Ignore());

            // Data dimensions get their attributes from MapAttributes in the AfterMap, and their
            // importers from the hierarchy settings through the importer map above.
            // CodeAttributeDimension, CaptionAttributeDimension, KeyColumns and HasActiveAttribute
            // are all set in the AfterMap.
            CreateMap<DataDimension, Olap.Elements.Dimensions.DataDimension>()
                .IncludeBase<Dimension, Olap.Elements.Dimensions.Dimension>()
                .ForMember(dest => dest.VisibleAttributes, m => m.Ignore())
                .ForMember(dest => dest.Attributes, m => m.MapFrom(src => src.Attributes))
                .ForMember(dest => dest.CodeAttributeDimension, m => m.Ignore())
                .ForMember(dest => dest.CaptionAttributeDimension, m => m.Ignore())
                .ForMember(dest => dest.KeyColumns, m => m.Ignore())
                .ForMember(dest => dest.Attributes, m => m.Ignore())
                .ForMember(dest => dest.HierarchyImporters, m => m.MapFrom(src => src.Hierarchies.Importers))
                .ForMember(dest => dest.HasActiveAttribute, m => m.Ignore())
                .AfterMap((src, dest) =>
                    {
                        // Resolves to the DataDimension overload, which chooses between the plain
                        // and the metadata-lookup column attribute type for each attribute.
                        MapAttributes(src, dest);

                        foreach (Olap.Elements.Dimensions.Attributes.AttributeDimension attribute in dest.Attributes)
                        {
                            attribute.ParentDimension = dest;
                            // Same renaming as for lookup dimensions: the column name held in
                            // UniqueName becomes this dimension's child unique name.
                            string columnName = attribute.UniqueName.ToName();
                            attribute.UniqueName = dest.CreateChildUniqueName(columnName);

                            // These checks use else-if, so in this loop a column taken as the code
                            // column is never also taken as caption. The code and caption
                            // attributes are looked up again by name below, and those results are
                            // the ones kept.
                            if (columnName == src.MemberCaption.CodeColumn)
                            {
                                dest.CodeAttributeDimension = (ColumnAttributeDimension)attribute;
                                dest.DataSourceDataType = attribute.DataSourceDataType;
                                dest.VariantType = attribute.VariantType;
                            }
                            else if (columnName == src.MemberCaption.CaptionColumn)
                            {
                                dest.CaptionAttributeDimension = (ColumnAttributeDimension)attribute;
                            }
                        }

                        dest.AttributesUpdated();

                        // SelectionColumns always starts with "Code", adds "Caption" only when the
                        // catalog says the dimension has member captions, then adds each key
                        // column that is neither the code nor the caption column. For code column
                        // Id, caption column Name and key columns Id and Region, the list is Code,
                        // Caption (when captions exist) and Region, while KeyColumns holds the Id
                        // and Region attributes.
                        var uniqueAttributeNames = new UniqueList<string>();
                        var uniqueKeyAttributes = new UniqueList<ColumnAttributeDimension>();

                        uniqueAttributeNames.Add("Code");
                        if (src.HasMemberCaptions)
                        {
                            uniqueAttributeNames.Add("Caption");
                        }

                        // The lookup goes through dest.Attribute by catalog column name and
                        // overrides whatever the loop assigned. The cast holds because
                        // MapAttributes creates only ColumnAttributeDimension instances or
                        // subclasses of it.
                        dest.CodeAttributeDimension = (ColumnAttributeDimension)dest.Attribute(src.MemberCaption.CodeColumn);
                        if (dest.CodeAttributeDimension == null)
                        {
                            throw new CatalogException("Dimension '" + src.Name + "' has a code column which cannot be found.  Please check the catalog.  Attempted value: " + src.MemberCaption.CodeColumn + ".");
                        }

                        dest.CaptionAttributeDimension = (ColumnAttributeDimension)dest.Attribute(src.MemberCaption.CaptionColumn);
                        if (dest.CaptionAttributeDimension == null)
                        {
                            throw new CatalogException("Dimension '" + src.Name + "' has a caption column which cannot be found.  Please check the catalog.  Attempted value: " + src.MemberCaption.CaptionColumn + ".");
                        }

                        // The dimension's data and variant types follow the code attribute, so
                        // they match the attribute finally chosen here.
                        dest.DataSourceDataType = dest.CodeAttributeDimension.DataSourceDataType;
                        dest.VariantType = dest.CodeAttributeDimension.VariantType;

                        var mainMemberAttributes = new List<string> { src.MemberCaption.CodeColumn, src.MemberCaption.CaptionColumn };

                        // Every key column must resolve through dest.Attribute or CatalogException
                        // is thrown. Its name joins SelectionColumns only when it is neither the
                        // code nor the caption column, but its attribute always joins the key
                        // list.
                        foreach (Catalog.SerializedObjects.DataSources.Columns.Column column in src.KeyColumns)
                        {
                            if (!mainMemberAttributes.Contains(column.Name))
                            {
                                uniqueAttributeNames.Add(column.Name);
                            }

                            Olap.Elements.Dimensions.Attributes.AttributeDimension attribute = dest.Attribute(column.Name);

                            if (attribute == null)
                            {
                                throw new CatalogException("Dimension '" + src.Name + "' has a key column which cannot be found.  Please check the catalog.  Attempted value: " + column.Name + ".");
                            }

                            uniqueKeyAttributes.Add((ColumnAttributeDimension)attribute);
                        }

                        // These assignments run only after every key column has resolved, so a
                        // failure above leaves them unset.
                        dest.SelectionColumns = uniqueAttributeNames;
                        dest.KeyColumns = uniqueKeyAttributes;

                        // False when either MemberSelectionProperties or its ActiveAttribute is
                        // null.
                        dest.HasActiveAttribute = src.MemberSelectionProperties?.ActiveAttribute != null;
                    }
                );

            // Planning scenario dimensions reuse every data dimension setting; only Members is
            // additionally ignored.
            CreateMap<Catalog.SerializedObjects.Planning.PlanningScenarioDimension, Olap.Elements.Dimensions.Planning.PlanningScenarioDimension>()
                .IncludeBase<DataDimension, Olap.Elements.Dimensions.DataDimension>()
                .ForMember(dest => dest.Members, m => m.Ignore());


            // Members come from the catalog measures through the Measure map below, and the
            // AfterMap then reparents and renames them.
            CreateMap<Catalog.NonSerializedObjects.MeasuresDimension, Olap.Elements.Dimensions.MeasuresDimension>()
                .IncludeBase<Dimension, Olap.Elements.Dimensions.Dimension>()
                .ForMember(dest => dest.VisibleAttributes, m => m.Ignore())
                .ForMember(dest => dest.Members, m => m.MapFrom(src => src.Members))
                .ForMember(dest => dest.Attributes, m => m.Ignore())
                .AfterMap((src, dest) =>
                {
                    // Resolves to the MeasuresDimension overload, which creates measures attribute
                    // dimensions.
                    MapAttributes(src, dest);

                    foreach (MeasureMember measure in dest.Members)
                    {
                        measure.Dimension = dest;
                        // A measure's UniqueName is "[Name]" from the Measure map; it is reduced
                        // with ToName and replaced by this dimension's child unique name.
                        measure.UniqueName = dest.CreateChildUniqueName(measure.UniqueName.ToName());
                    }

                    // Measures attributes keep the unique name copied from their source; only the
                    // parent link is set, unlike in the data and lookup maps.
                    foreach (Olap.Elements.Dimensions.Attributes.AttributeDimension attribute in dest.Attributes)
                    {
                        attribute.ParentDimension = dest;
                    }
                }
                );

            CreateMap<Catalog.NonSerializedObjects.Attributes.Attribute, ColumnAttributeDimension>()
                .ForMember(dest => dest.UniqueName, m => m.MapFrom(src => src.UniqueName))
                .ForMember(dest => dest.ParentDimension, m => m.Ignore())
                .ForMember(dest => dest.Caption, m => m.MapFrom(src => src.Caption))
                .ForMember(dest => dest.Visible, m => m.MapFrom(src => src.IsVisible))
                .ForMember(dest => dest.DataSourceDataType, m => m.MapFrom(src => src.DataType))
                .ForMember(dest => dest.VariantType, m => m.MapFrom(src => src.VariantType))
                .ForMember(dest => dest.SelectionColumns, m => m.Ignore())
                .ForMember(dest => dest.ControlType, m => m.Ignore())
                .ForMember(dest => dest.Sources, m => m.MapFrom(src => src.Sources))
                .ForMember(dest => dest.OriginalName, m => m.Ignore())
                .ForMember(dest => dest.Name, m => m.Ignore());

            // Extends the attribute map with the measure group name and caption.
            CreateMap<MeasureGroupAttribute, MeasuresAttributeDimension>()
                .IncludeBase<Catalog.NonSerializedObjects.Attributes.Attribute, ColumnAttributeDimension>()
                .ForMember(dest => dest.MeasureGroupName, m => m.MapFrom(src => src.MeasureGroupName))
                .ForMember(dest => dest.MeasureGroupCaption, m => m.MapFrom(src => src.MeasureGroupCaption));

            // CodeValue and Caption wrap the measure's name and caption in Variants. UniqueName
            // "[Sales]" for a measure named Sales is only a starting value, which the measures
            // dimension's AfterMap rewrites; Dimension is set there too.
            CreateMap<Catalog.SerializedObjects.Measures.Measure, MeasureMember>()
                .ForMember(dest => dest.EffectiveMembers, m => m.Ignore())
                .ForMember(dest => dest.UniqueName, m => m.MapFrom(src => $"[{src.Name}]"))
                .ForMember(dest => dest.CodeValue, m => m.MapFrom(src => new Variant(src.Name)))
                .ForMember(dest => dest.ColumnName, m => m.MapFrom(src => src.ColumnName))
                .ForMember(dest => dest.Visible, m => m.MapFrom(src => true))
                .ForMember(dest => dest.Caption, m => m.MapFrom(src => new Variant(src.Caption)))
                .ForMember(dest => dest.Dimension, m => m.Ignore())
                .ForMember(dest => dest.Depth, m => m.Ignore())
                .ForMember(dest => dest.VariantType, m => m.MapFrom(src => src.VariantType))
                .ForMember(dest => dest.IsDatabaseMember, m => m.Ignore())
                .ForMember(dest => dest.Aggregator, m => m.MapFrom(src => src.Aggregator))
                .ForMember(dest => dest.MeasureGroupCaption, m => m.MapFrom(src => src.MeasureGroupCaption))
                .ForMember(dest => dest.MeasureGroupName, m => m.MapFrom(src => src.MeasureGroupName));

            // Column is filled through AutoMapper's configured column maps rather than copied by
            // reference.
            CreateMap<Catalog.SerializedObjects.DataSources.Columns.ColumnSource, Olap.Elements.Dimensions.ColumnSource>()
                .ForMember(dest => dest.CatalogTableName, m => m.MapFrom(src => src.CatalogTableName))
                .ForMember(dest => dest.ColumnName, m => m.MapFrom(src => src.ColumnName))
                .ForMember(dest => dest.Column, m => m.MapFrom(src => src.Column));

            // Modules and Variables are mapped through the Module and Variable maps below; the
            // curated lists are registered afterwards by calls on the cube.
            CreateMap<Catalog.SerializedObjects.Cube, Olap.Elements.Cubes.Cube>()
                .ForMember(dest => dest.Name, m => m.MapFrom(src => src.Name))
                .ForMember(dest => dest.Modules, m => m.MapFrom(src => src.Modules))
                .ForMember(dest => dest.Caption, m => m.MapFrom(src => src.Caption))
                .ForMember(dest => dest.Variables, m => m.MapFrom(src => src.Variables))
                .AfterMap((src, dest) =>
                    {
                        // Each curated measure group is registered under its group name.
                        foreach (var measures in src.CuratedMeasures)
                        {
                            dest.AddCuratedMeasuresForMeasureGroup(measures.MeasureGroupName, measures.Measures);
                        }

                        // The cube-wide curated dimension list is registered under an empty
                        // dimension name, and only when it contains more than whitespace; a value
                        // of "  " registers nothing.
                        if (src.CuratedDimensions.Dimensions.Trim().Length > 0)
                        {
                            dest.AddCuratedDimensionList(string.Empty, src.CuratedDimensions.Dimensions);
                        }

                        // Per-dimension curated attribute lists follow, each registered under its
                        // dimension name.
                        foreach (var dims in src.CuratedDimensions.CuratedDimensionAttributeList)
                        {
                            dest.AddCuratedDimensionList(dims.DimensionName, dims.Attributes);
                        }
                    }
                );

            // Plain copy of a module's name, code, caption, ordinal and colour settings.
            CreateMap<Module, Olap.Schema.Modules.Module>()
                .ForMember(dest => dest.Name, m => m.MapFrom(src => src.Name))
                .ForMember(dest => dest.ShortCode, m => m.MapFrom(src => src.ShortCode))
                .ForMember(dest => dest.Caption, m => m.MapFrom(src => src.Caption))
                .ForMember(dest => dest.Ordinal, m => m.MapFrom(src => src.Ordinal))
                .ForMember(dest => dest.BackgroundColorHexCode, m => m.MapFrom(src => src.BackgroundColorHexCode))
                .ForMember(dest => dest.TextColorHexCode, m => m.MapFrom(src => src.TextColorHexCode));

            // Used by the variable map's AfterMap for each value. There the "[Name]" unique name
            // is turned into a child unique name and Dimension is set.
            CreateMap<Catalog.SerializedObjects.Variables.VariableValue, SqlParameterVariableMember>()
                .ForMember(dest => dest.EffectiveMembers, m => m.Ignore())
                .ForMember(dest => dest.UniqueName, m => m.MapFrom(src => $"[{src.Name}]"))
                .ForMember(dest => dest.CodeValue, m => m.MapFrom(src => new Variant(src.Name)))
                .ForMember(dest => dest.Visible, m => m.MapFrom(src => true))
                .ForMember(dest => dest.IsDefault, m => m.MapFrom(src => src.IsDefault))
                .ForMember(dest => dest.Depth, m => m.Ignore())
                .ForMember(dest => dest.IsDatabaseMember, m => m.Ignore())
                .ForMember(dest => dest.Dimension, m => m.Ignore())
                .ForMember(dest => dest.Caption, m => m.MapFrom(src => src.Caption));

            // The data types and members are filled in the AfterMap rather than by ForMember, so
            // the Ignore entries stop AutoMapper from filling them by name.
            CreateMap<Catalog.SerializedObjects.Variables.Variable, SqlVariableDimension>()
                .ForMember(dest => dest.UniqueName, m => m.MapFrom(src => $"[{src.Name}]"))
                .ForMember(dest => dest.Visible, m => m.MapFrom(src => src.Visible))
                .ForMember(dest => dest.Caption, m => m.MapFrom(src => src.Caption))
                .ForMember(dest => dest.AllowMultipleSelectedValues, m => m.MapFrom(src => src.AllowMultipleSelectedValues))
                .ForMember(dest => dest.DataSourceDataType, m => m.Ignore())
                .ForMember(dest => dest.VariantType, m => m.Ignore())
                .ForMember(dest => dest.ControlType, m => m.MapFrom(src => src.ControlType))
                .ForMember(dest => dest.SelectionColumns, m => m.Ignore())
                .ForMember(dest => dest.Members, m => m.Ignore())
                .ForMember(dest => dest.Name, m => m.Ignore())
                .ForMember(dest => dest.OriginalName, m => m.Ignore())
                .AfterMap((src, dest) =>
                {
                    dest.DataSourceDataType = src.DataType.ToDotNetType();
                    dest.VariantType = src.DataType;

                    var variableMembers = new List<IVariableMember>();

                    foreach (Catalog.SerializedObjects.Variables.VariableValue variableValue in src.Values)
                    {
                        // Each value is mapped with the VariableValue map above, then attached to
                        // this dimension and renamed from "[Name]" to its child unique name. The
                        // order of src.Values is kept in the member list.
                        SqlParameterVariableMember member = Mappings.Map<SqlParameterVariableMember>(variableValue);
                        member.Dimension = dest;
                        member.UniqueName = dest.CreateChildUniqueName(member.UniqueName.ToName());
                        variableMembers.Add(member);
                    }

                    dest.SetMembers(variableMembers);
                });

            // Convention-only map: members are copied by matching property names.
            CreateMap<IHasNameAndId, NameAndId>();

            // The entity and column maps live in a separate method but are registered in this same
            // profile.
            CreateEntityMappings();
        }

        /// <summary>
        /// Maps catalog data-source entities and columns to data-layer entities and columns.
        /// Derived entity and column maps pull in their base settings with IncludeBase. AfterMap
        /// hooks copy the per-dialect expressions and set defaults.
        /// </summary>
        private void CreateEntityMappings()
        {
            // Alias, UniqueKeys, HasNormalColumns and MainTableInQuery are not taken from the
            // catalog.
            CreateMap<Catalog.SerializedObjects.DataSources.Entities.Entity, Data.Entities.Entity>()
                .Ignore(dest => dest.Alias)
                .Ignore(dest => dest.UniqueKeys)   
                .Ignore(dest => dest.HasNormalColumns)   
                .Ignore(dest => dest.MainTableInQuery)   
                .AfterMap((Catalog.SerializedObjects.DataSources.Entities.Entity src, Data.Entities.Entity dest) =>
                {
                    // The mapped columns are split into calculated columns and all the others,
                    // found with Except. Each calculated column is then handed that set of others.
                    // Both are lazy LINQ queries, evaluated only when ForEach and
                    // SetColumnsInTable enumerate them.
                    var calculatedColumns = dest.Columns.OfType<CalculatedColumn>();
                    var normalColumns = dest.Columns.Except(calculatedColumns);
                    calculatedColumns.ForEach(c => c.SetColumnsInTable(normalColumns, false));
                });
            
            // Tables take their name from TableName. Cache is parsed by name with Enum.Parse,
            // which is case-sensitive and throws on a null or unknown value, so a catalog table
            // must spell out a CacheBehaviourEnum member exactly.
            CreateMap<Catalog.SerializedObjects.DataSources.Entities.Table, Data.Entities.Table>()
                .IncludeBase<Catalog.SerializedObjects.DataSources.Entities.Entity, Data.Entities.Entity>()
                .ForMember(dest => dest.Name, m => m.MapFrom(src => src.TableName))
                .ForMember(dest => dest.Cache, m => m.MapFrom(src => (CacheBehaviourEnum)Enum.Parse(typeof(CacheBehaviourEnum), src.Cache)));

            // Views copy their expressions and referenced table endpoints in the AfterMap instead
            // of by convention.
            CreateMap<Catalog.SerializedObjects.DataSources.Entities.View, Data.Entities.View>()
                .IncludeBase<Catalog.SerializedObjects.DataSources.Entities.Entity, Data.Entities.Entity>()
                .Ignore(dest => dest.Expressions)   
                .Ignore(dest => dest.ReferencedTableEndpoints)
                .AfterMap((src, dest) =>
                {
                    // Expressions are keyed by dialect; if the catalog lists the same dialect
                    // twice, the later expression replaces the earlier one.
                    src.Expressions.ForEach(e =>
                    {
                        dest.Expressions[e.Dialect] = e.Expression;
                    });
                    // Each endpoint's Cache falls back to "Default" when null, then is parsed the
                    // same way as a table's; a non-null unknown name still throws.
                    src.ReferencedTableEndpoints.ForEach(rte =>
                    {
                        dest.ReferencedTableEndpoints.Add(new TableEndpoint
                        {
                            TableName = rte.TableName,
                            Endpoint = rte.Endpoint,
                            Cache = (CacheBehaviourEnum)Enum.Parse(typeof(CacheBehaviourEnum), rte.Cache ?? "Default")
                        });
                    });
                });
            
            // API entities add nothing beyond the base entity map.
            CreateMap<Catalog.SerializedObjects.DataSources.Entities.Api.ApiEntity, Data.Entities.Api.ApiEntity>()
                .IncludeBase<Catalog.SerializedObjects.DataSources.Entities.Entity, Data.Entities.Entity>();

            CreateMap<Catalog.SerializedObjects.DataSources.Columns.Column, Column>()
                .Ignore(dest => dest.Table) 
                .Ignore(dest => dest.Nullable) 
                .ForMember(dest => dest.DataSourceDataType, 
                    m => m.MapFrom(src => src.DataType.ToDotNetType()))
                .ForMember(dest => dest.VariantType, 
                    m => m.MapFrom(src => src.DataType))
                .ForMember(dest => dest.ColumnName, 
                    m => m.MapFrom(src => src.Name)); 

            // Calculated columns inherit the base column map and copy one expression per dialect;
            // a repeated dialect keeps the last expression.
            CreateMap<Catalog.SerializedObjects.DataSources.Columns.CalculatedColumn, Data.Columns.Calculated.CalculatedColumn>()
                .IncludeBase<Catalog.SerializedObjects.DataSources.Columns.Column, Column>() 
                .Ignore(dest => dest.Expressions)
                .AfterMap((Catalog.SerializedObjects.DataSources.Columns.CalculatedColumn src, Data.Columns.Calculated.CalculatedColumn dest) =>
                    {
                                src.Expressions.ForEach(e =>
                                {
                                    dest.Expressions[e.Dialect] = e.Expression;
                                });
                    });

            // API fields restate the data-type mappings of the base column map. After mapping, a
            // blank SelectClauseSyntax or ResultPath falls back to the column name, so a field
            // named amount with no result path gets ResultPath "amount".
            CreateMap<Catalog.SerializedObjects.DataSources.Columns.Api.ApiEntityField, Data.Columns.Api.ApiEntityField> ()
                .IncludeBase<Catalog.SerializedObjects.DataSources.Columns.Column, Column>() 
                .ForMember(dest => dest.DataSourceDataType, 
                        m => m.MapFrom(src => src.DataType.ToDotNetType()))
                .ForMember(dest => dest.VariantType, 
                        m => m.MapFrom(src => src.DataType))
                .AfterMap((Catalog.SerializedObjects.DataSources.Columns.Api.ApiEntityField src, Data.Columns.Api.ApiEntityField dest) =>
                        {
                            // Null, empty and whitespace-only values all count as blank.
                            if (string.IsNullOrWhiteSpace(dest.SelectClauseSyntax))
                            {
                                dest.SelectClauseSyntax = dest.ColumnName;
                            }
                            if (string.IsNullOrWhiteSpace(dest.ResultPath))
                            {
                                dest.ResultPath = dest.ColumnName;
                            }
                        }
                        );

            // Multi-value, component and currency fields only inherit from the field maps they
            // include; none adds member settings of its own.
            CreateMap<Catalog.SerializedObjects.DataSources.Columns.Api.ApiEntityMultiValueField, Data.Columns.Api.ApiEntityMultiValueField> ()
                .IncludeBase<Catalog.SerializedObjects.DataSources.Columns.Api.ApiEntityField, Data.Columns.Api.ApiEntityField>() 
                ;

            CreateMap<Catalog.SerializedObjects.DataSources.Columns.Api.ComponentFields.ApiComponentField, Data.Columns.Api.ComponentFields.ApiComponentField> ()
                .IncludeBase<Catalog.SerializedObjects.DataSources.Columns.Api.ApiEntityField, Data.Columns.Api.ApiEntityField>()
                ;

            CreateMap<Catalog.SerializedObjects.DataSources.Columns.Api.Pritenex.PritenexCurrencyField, Data.Columns.Api.Pritenex.PritenexCurrencyField> ()
                .IncludeBase<Catalog.SerializedObjects.DataSources.Columns.Api.ComponentFields.ApiComponentField, Data.Columns.Api.ComponentFields.ApiComponentField>() 
                ;
        } 

        /// <summary>
        /// Builds a data dimension's attribute list, one attribute per catalog attribute in the
        /// same order, with the list capacity sized from the source count.
        /// </summary>
        private void MapAttributes(DataDimension src, Olap.Elements.Dimensions.DataDimension dest)
        {
            List<Olap.Elements.Dimensions.Attributes.AttributeDimension> attributes = new List<Olap.Elements.Dimensions.Attributes.AttributeDimension>(src.Attributes.Count);

            foreach (Catalog.NonSerializedObjects.Attributes.Attribute a in src.Attributes)
            {
                Olap.Elements.Dimensions.Attributes.ColumnAttributeDimension attDim;

                // An attribute with exactly one source whose column is a PritenexListLookupField
                // gets the metadata lookup subclass. Zero or several sources always give the plain
                // type.
                if (a.Sources.Count == 1 && a.Sources.Single().Column is PritenexListLookupField)
                {
                    attDim = new MetadataLookupColumnAttributeDimension();
                }
                else
                {
                    attDim = new Olap.Elements.Dimensions.Attributes.ColumnAttributeDimension();
                }
                // Mapping onto the prepared instance, with its runtime type as the destination,
                // fills the chosen subclass instead of letting AutoMapper create a plain
                // ColumnAttributeDimension.
                Mappings.Map(a, attDim, typeof(Catalog.NonSerializedObjects.Attributes.Attribute), attDim.GetType());
                attributes.Add(attDim);
            }

            // Replaces the whole attribute list; the calling AfterMap then sets parents and unique
            // names on it.
            dest.Attributes = attributes;
        }

        /// <summary>
        /// Lookup attributes need no subclass choice, so each is mapped straight to a
        /// LookupAttributeDimension with the lookup attribute map.
        /// </summary>
        private void MapAttributes(LookupDimension src, Olap.Elements.Dimensions.Lookups.LookupDimension dest)
        {
            List<Olap.Elements.Dimensions.Attributes.AttributeDimension> attributes = new List<Olap.Elements.Dimensions.Attributes.AttributeDimension>();

            foreach (Catalog.SerializedObjects.Dimensions.Lookups.LookupAttributeDimension la in src.AttributeDimensions)
            {
                var attDim = Mappings.Map<Olap.Elements.Dimensions.Attributes.LookupAttributeDimension>(la);
                attributes.Add(attDim);
            }

            dest.Attributes = attributes;
        }

        /// <summary>
        /// Same pattern as the data dimension overload, but it produces measures attribute types,
        /// using the metadata lookup variant when an attribute has a single PritenexListLookupField
        /// source.
        /// </summary>
        private void MapAttributes(Catalog.NonSerializedObjects.MeasuresDimension src, Olap.Elements.Dimensions.MeasuresDimension dest)
        {

            List<Olap.Elements.Dimensions.Attributes.AttributeDimension> attributes = new List<Olap.Elements.Dimensions.Attributes.AttributeDimension>(src.Attributes.Count);

            foreach (Catalog.NonSerializedObjects.Attributes.Attribute a in src.Attributes)
            {
                Olap.Elements.Dimensions.Attributes.MeasuresAttributeDimension attDim;
                if (a.Sources.Count == 1 && a.Sources.Single().Column is PritenexListLookupField)
                {
                    attDim = new Olap.Elements.Dimensions.Attributes.MetadataLookupMeasuresAttributeDimension();
                }
                else
                {
                    attDim = new Olap.Elements.Dimensions.Attributes.MeasuresAttributeDimension();
                }
                // The source type is passed as the base Attribute type, while the destination type
                // is the runtime subclass chosen above.
                Mappings.Map(a, attDim, typeof(Catalog.NonSerializedObjects.Attributes.Attribute), attDim.GetType());

                attributes.Add(attDim);
            }

            dest.Attributes = attributes;
        }
    }
}
