/*
 * Resolves OLAP schema objects for one catalog and one data provider: dimensions, cubes, modules,
 * members and data dictionary fields. Catalog dimensions and cubes come from the catalog provider
 * and are mapped to OLAP types through Mappings. Member lists come from schema queries that the
 * data provider fills into a ConsolidatingTupleCache. Mapped dimensions are kept in a name-keyed
 * dictionary and in per-cube lists. Database member lists are kept in a sliding-expiration cache
 * whose keys combine the dimension name, the selections and the inactive-member flag. A data
 * dictionary provider can be supplied through UseDataDictionaryProvider, and it changes how
 * GetDataDictionaryInfo names fields for table sources.
 */
#region using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using QuasaRia.Core.Caching;
using QuasaRia.Core.Catalog;
using QuasaRia.Core.Catalog.NonSerializedObjects.Attributes;
using QuasaRia.Core.Catalog.SerializedObjects.DataSources.Columns;
using ColumnSource = QuasaRia.Core.Catalog.SerializedObjects.DataSources.Columns.ColumnSource;
using QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DimensionLinks;
using QuasaRia.Core.ClassMappings;
using QuasaRia.Core.Collections;
using QuasaRia.Core.Collections.Dictionaries;
using QuasaRia.Core.CommonInterfaces.Schema;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Pritenex;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.GenericClasses;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.Caching;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Cubes;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Dimensions.Bucketing;
using QuasaRia.Core.Olap.Elements.Dimensions.Lookups;
using QuasaRia.Core.Olap.Elements.Dimensions.Planning;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Data;
using QuasaRia.Core.Olap.Elements.Members.Data.Values;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports.Calculations;
using QuasaRia.Core.Olap.Reports.Progress;
using QuasaRia.Core.Olap.Schema;
using QuasaRia.Core.Olap.Schema.DataDictionary;
using QuasaRia.Core.Olap.Schema.EventArgs;
using QuasaRia.Core.Olap.Schema.Modules;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Columns;
using QuasaRia.Core.Reports.Olap.Results;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ISchemaProvider = QuasaRia.Core.Olap.Schema.ISchemaProvider;

#endregion

namespace QuasaRia.Core.Engine
{
    /// <summary>
    /// Holds three caches that live as long as the instance: mapped dimensions by name, dimension
    /// lists per cube, and member collections per query key. Only the member cache can be emptied,
    /// through ClearMemberCache, and no code here removes entries from the dimension caches. Some
    /// members are virtual, so a derived provider can change member retrieval, metadata lookups,
    /// the planning flag and activity checks.
    /// </summary>
    [DebuggerDisplay("{GetType().FullName,nq}: {DataSourceName,nq}")]
    public class SchemaProvider : ISchemaProvider
    {
        /// <summary>
        /// The number of minutes before a cached Member is discarded if it hasn't been recently accessed.
        /// </summary>
        private const int MemberCacheSlidingExpirationTime = 60;

        /// <summary>
        /// Keyed case-insensitively with the invariant culture, so '[Region]' and '[REGION]' share
        /// one entry. The one-argument GetDimension stores mapped instances here and returns them
        /// directly. The two-argument overload and GetDimensions store clones, and callers of the
        /// two-argument overload never receive the stored instance itself.
        /// </summary>
        private readonly Dictionary<string, Dimension> olapDimensionsByName = new Dictionary<string, Dimension>(StringComparer.InvariantCultureIgnoreCase);

        private readonly ICatalogProvider catalogProvider;
        private readonly IDataProvider dataProvider;

        /// <summary>
        /// Maps keys built by GetMembersCacheKey to MemberCollection objects. Each entry is built
        /// lazily by the factory passed to AddOrGetItem.
        /// </summary>
        private readonly ThreadSafeMemoryCache memberCache = new ThreadSafeMemoryCache();

        /// <summary>
        /// Per-cube list of mapped dimensions. GetDimensions fills it once under the lower-cased
        /// cube name, and later calls for that cube return the same list.
        /// </summary>
        private readonly MultiValueDictionary<string, Dimension> cubeDimensions = new MultiValueDictionary<string, Dimension>();

        // This is null unless we are using Planning, in which case the Core.Dimensions.Planning.PlanningEngine will replace this with the Core.Data,Entities.Dimensions.Planning.PlanningSchemaProvider.
        private IDataDictionaryProvider dataDictionaryProvider;

        #region Properties

        public ICatalogProvider CatalogProvider => catalogProvider;

        public string ConnectionName { get; private set; }

        public ISchemaIdentifier SchemaIdentifier { get; private set; }

        /// <summary>
        /// Null when the data provider has no data source; the debugger display shows this value.
        /// </summary>
        public string DataSourceName => dataProvider.DataSource?.Name;

        /// <summary>
        /// Defaults to true when there is no data source, or the data source has no properties, so
        /// only an explicit data source setting can turn it off.
        /// </summary>
        public bool AllowWildcardWithNumericType
        {
            get
            {
                var dataSourceProperties = dataProvider.DataSource?.DataSourceProperties;
                return dataSourceProperties == null || dataSourceProperties.AllowWildcardWithNumericType;
            }
        }

        /// <summary>
        /// Virtual so a derived provider can report true; this class always reports false.
        /// </summary>
        public virtual bool IsPlanningSchemaProvider => false;

        #endregion

        #region Constructors

        /// <summary>
        /// Neither provider may be null. connectionName is not checked, and it becomes the key for
        /// every field that GetDataDictionaryInfo returns. The schema identifier is read from the
        /// catalog provider once here and is not refreshed.
        /// </summary>
        public SchemaProvider(ICatalogProvider catalogProvider, IDataProvider dataProvider, string connectionName)
        {
            Contract.RequiresNotNull(catalogProvider, nameof(catalogProvider));
            Contract.RequiresNotNull(dataProvider, nameof(dataProvider));

            this.dataProvider     = dataProvider;
            this.catalogProvider  = catalogProvider;
            SchemaIdentifier      = catalogProvider.SchemaIdentifier();
            ConnectionName        = connectionName;
        }

        #endregion

        #region Methods

        #region ISchemaProvider

        #region Dimension members.

        /// <summary>
        /// Resolves a dimension by unique name alone, without a cube. On a cache miss the brackets
        /// are stripped and the catalog dimension is looked up. Its non-persisted state is reset,
        /// and a data dimension with no attributes has them discovered before mapping. The mapped
        /// dimension is stored under its own UniqueName, and later hits return that same instance
        /// rather than a clone. Returns null when the catalog has no such dimension.
        /// </summary>
        public Dimension GetDimension(string uniqueName)
        {
            if (!olapDimensionsByName.TryGetValue(uniqueName, out Dimension dimension))
            {
                var name = NameUtils.RemoveSquareBrackets(uniqueName);
                var catalogDimension = catalogProvider.Dimension(name);
                if (catalogDimension != null)
                {
                    catalogDimension.ResetNonPersistables(catalogProvider, null);
                    var catalogDataDimension = catalogDimension as Catalog.SerializedObjects.Dimensions.DataDimension;
                    if (catalogDataDimension != null && !catalogDataDimension.Attributes.Any())
                    {
                        catalogDataDimension.DiscoverAttributes(catalogProvider, new List<DimensionLink>());
                    }

                    dimension = Mappings.Map<Dimension>(catalogDimension);

                    olapDimensionsByName[dimension.UniqueName] = dimension;
                }
            }

            return dimension;
        }

        /// <summary>
        /// Returns null when the cube is unknown. The name comes from the catalog because it can
        /// differ from the cube's schema name. It is made into a unique name and resolved through
        /// the two-argument GetDimension, so the result is a clone or a freshly mapped instance.
        /// The cast throws if that name resolves to a dimension of another type.
        /// </summary>
        public MeasuresDimension GetMeasuresDimension(string cubeUniqueName)
        {
            MeasuresDimension measuresDimension = null;

            if (HasCube(cubeUniqueName))
            {
                // Get the correct name from the catalog, because the Schema might be named differently in the Catalog.
                var name = CatalogProvider.MeasuresDimensionName(cubeUniqueName);
                measuresDimension = (MeasuresDimension)GetDimension(cubeUniqueName, name.ToUniqueName());
            }

            return measuresDimension;
        }

        /// <summary>
        /// Goes through the one-argument GetDimension, so an existence check can load and cache the
        /// dimension as a side effect.
        /// </summary>
        private bool HasDataDimension(string uniqueName)
        {
            return GetDimension(uniqueName) != null;
        }

        /// <summary>
        /// Costs a full resolution: GetDimension may map from the catalog and clone before the
        /// result is discarded. Empty names fail its contracts.
        /// </summary>
        public bool HasDimension(string cubeUniqueName, string dimensionUniqueName)
        {
            return GetDimension(cubeUniqueName, dimensionUniqueName) != null;
        }

        /// <summary>
        /// When the unique name is already cached, returns a clone of it whatever the cube is.
        /// Otherwise it searches the cube's catalog dimensions plus the catalog's substitute
        /// dimensions. A dotted name such as '[Customer].[City]' is treated as an attribute: the
        /// first segment picks the catalog dimension, and the whole name picks the attribute. Only
        /// top-level data and lookup dimensions are cached. Returns null when the cube, the
        /// dimension or the attribute is unknown.
        /// </summary>
        public Dimension GetDimension(string cubeUniqueName, string uniqueName)
        {
            Contract.RequiresNotNullOrEmpty(cubeUniqueName, nameof(cubeUniqueName));
            Contract.RequiresNotNullOrEmpty(uniqueName, nameof(uniqueName));

            Dimension dimension = null;

            // Variable, measure and data dimensions are catered for here.
            if (olapDimensionsByName.TryGetValue(uniqueName, out Dimension olapDimension))
            {
                // Cloned so that callers can change the result without touching the cached
                // dimension.
                dimension = (Dimension)olapDimension.Clone();
            }
            else if (HasCube(cubeUniqueName))
            {
                var cube = GetCatalogCube(cubeUniqueName);

                // If this is an attribute, lop off the attribute name at the end.
                var items = uniqueName.Split(new[] { "." }, StringSplitOptions.RemoveEmptyEntries);
                var name = items[0].ToName();

                // Substitute dims.
                var allDimensions = cube.AllDimensions().ToList();
                allDimensions.AddRange(catalogProvider.SubstituteDimensions);

                // Matching is ordinal and ignores case, and the first hit wins. Cube dimensions
                // are added to the list before substitute dimensions, so a cube dimension takes
                // precedence over a substitute of the same name.
                var catalogDimension = allDimensions.FirstOrDefault(d => d.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
                if (catalogDimension != null)
                {
                    var olapDim = (IHasAttributes)Mappings.Map<Dimension>(catalogDimension);
                    if (items.Count() > 1)
                    {
                        // AttributeByUniqueName receives the full dotted name. If it finds
                        // nothing, the method returns null even though the parent dimension
                        // exists.
                        dimension = olapDim.AttributeByUniqueName(uniqueName);
                    }
                    else
                    {
                        dimension = (Dimension)olapDim;

                        // We only add Data and Lookup Dimensions because the parent will contain a Cloned subset of its attributes.
                        if (dimension is DataDimension || dimension is LookupDimension)
                        {
                            // The caller keeps the freshly mapped instance, and the cache gets a
                            // separate clone, so neither affects the other.
                            olapDimensionsByName[dimension.UniqueName] = (Dimension)dimension.Clone();
                        }
                    }
                }

                // No need to handle variables here, because they are engine held.
            }

            return dimension;
        }

        /// <summary>
        /// Returns the cube's mapped dimensions. On the first call for a cube they are mapped from
        /// the catalog and the list is cached. Data and lookup dimensions from that list are also
        /// registered, as clones, in the name cache, so later GetDimension calls find them without
        /// the catalog. An unknown cube gives an empty sequence, and nothing is cached for it.
        /// </summary>
        public IEnumerable<Dimension> GetDimensions(string cubeUniqueName)
        {
            IEnumerable<Dimension> dimensions = Enumerable.Empty<Dimension>();

            // Lower-casing with the invariant culture makes 'Sales' and 'SALES' read and write the
            // same entry.
            var lowerCubeName = cubeUniqueName.ToLowerInvariant();
            if (cubeDimensions.ContainsKey(lowerCubeName))
            {
                dimensions = cubeDimensions[lowerCubeName];
            }
            else if (HasCube(cubeUniqueName))
            {
                // GetCube is used without a null check, which relies on HasCube having just
                // returned true.
                dimensions = catalogProvider.GetCube(cubeUniqueName).AllDimensions().Map<List<Dimension>>();
                cubeDimensions[lowerCubeName] = dimensions;
                dimensions.OfType<DataDimension>().ForEach(d => olapDimensionsByName[d.UniqueName] = (Dimension)d.Clone());
                dimensions.OfType<LookupDimension>().ForEach(d => olapDimensionsByName[d.UniqueName] = (Dimension)d.Clone());
            }

            return dimensions;
        }

        /// <summary>
        /// Follows dimension links from the named catalog data dimension through the cube's
        /// dimensions, then maps each linked catalog dimension to an OLAP dimension. The list is
        /// empty when the cube is not found or when the named dimension is not a data dimension in
        /// it.
        /// </summary>
        public IEnumerable<Dimension> GetRelatedDimensions(string cubeUniqueName, string dimUniqueName)
        {
            var relatedDims = new List<Dimension>();
            var cube = this.GetCatalogCube(cubeUniqueName);
            if (cube != null)
            {
                var dims = cube.AllDimensions();

                var relatedDimsResult = new UniqueList<Catalog.SerializedObjects.Dimensions.Dimension>();
                this.RecursiveGetRelatedDimensions(dimUniqueName, relatedDimsResult, dims);
                relatedDims = relatedDimsResult.AsEnumerable().Map<List<Dimension>>();
            }

            return relatedDims;
        }

        /// <summary>
        /// Builds data dictionary fields for a dimension, all filed under ConnectionName. A lookup
        /// dimension gives fields for its code and caption attributes, and a lookup attribute gives
        /// one field, both without a table or column source. Other dimensions are reduced to
        /// attribute dimensions: a data dimension contributes its code and caption attributes, and
        /// a bucketing dimension its related dimensions. Each attribute found on the matching
        /// catalog dimension then yields one field per column source.
        /// </summary>
        public MultiValueDictionary<string, Field> GetDataDictionaryInfo(Dimension dimension, string cubeUniqueName)
        {
            var result = new MultiValueDictionary<string, Field>();
            var attributeDimensions = new UniqueList<AttributeDimension>();
            var dimensionsToInspect = new List<Dimension>();

            var lookupDimension = dimension as LookupDimension;
            var lookupAttribute = dimension as LookupAttributeDimension;

            if (lookupDimension != null)
            {
                // With no column source or table, CreateField labels these fields from the
                // attribute alone.
                result.Add(ConnectionName, CreateField(lookupDimension.CodeAttributeDimension, null, null));
                result.Add(ConnectionName, CreateField(lookupDimension.CaptionAttributeDimension, null, null));
            }
            else if (lookupAttribute != null)
            {
                result.Add(ConnectionName, CreateField(lookupAttribute, null, null));
            }
            else
            {
                var bucketing = dimension as BucketingDimension;
                if (bucketing == null)
                {
                    dimensionsToInspect.Add(dimension);
                }
                else
                {
                    // Add the Expanded Dimensions
                    dimensionsToInspect.AddRange(bucketing.RelatedDimensions);
                }
            }

            // Add the Attributes.
            foreach (var inspectDimension in dimensionsToInspect)
            {
                var dataDimension = inspectDimension as DataDimension;
                if (dataDimension == null)
                {
                    var attribute = inspectDimension as AttributeDimension;
                    if (attribute != null)
                    {
                        attributeDimensions.Add(attribute);
                    }
                }
                else
                {
                    attributeDimensions.Add(dataDimension.CodeAttributeDimension);
                    attributeDimensions.Add(dataDimension.CaptionAttributeDimension);
                }
            }

            if (attributeDimensions.Any())
            {
                // We should assume that all dimensions will relate to the same catalog dimension as the olap dimension parent's unique name is exactly the same as its name.
                var parentDimUniqueName = attributeDimensions.First().ParentDimension.UniqueName.RemoveSquareBrackets();
                var cube = GetCatalogCube(cubeUniqueName);
                // The catalog dimension is matched by that bracketless name, ignoring case. When
                // none matches, the result stays empty, because only the lookup branches add
                // fields before this point.
                var catalogDim = cube.AllDimensions().FirstOrDefault(d => d.Name.Equals(parentDimUniqueName, StringComparison.OrdinalIgnoreCase));
                if (catalogDim != null)
                {
                    foreach (var attributeDimension in attributeDimensions)
                    {
                        var catalogAttribute = catalogDim.Attribute(attributeDimension.UniqueName);
                        if (catalogAttribute != null)
                        {
                            // Without a data dictionary provider, each column source becomes a
                            // field that names the catalog table or view, as described by
                            // CreateField.
                            if (dataDictionaryProvider == null)
                            {
                                foreach (var columnSource in catalogAttribute.Sources)
                                {
                                    var uniqueNamedTable = catalogProvider.DatabaseTable(columnSource.CatalogTableName);
                                    result.Add(ConnectionName, CreateField(attributeDimension, columnSource, uniqueNamedTable));
                                }
                            }
                            else
                            {
                                // This is a planning schema provider, and it decides which Core.Data.Entities to return in the data field table name.
                                foreach (var columnSource in catalogAttribute.Sources)
                                {
                                    var uniqueNamedTable = catalogProvider.DatabaseTable(columnSource.CatalogTableName);
                                    // Only Table entities are offered to the data dictionary
                                    // provider. Other entities, and tables for which the provider
                                    // returns no field, fall back to CreateField.
                                    var plannerTable = uniqueNamedTable as Table;
                                    Field field = null;
                                    if (plannerTable != null)
                                    {
                                        field = dataDictionaryProvider.Field(plannerTable.Name, columnSource.ColumnName, attributeDimension.Caption);
                                        if (field != null)
                                        {
                                            // The TableName of the provider's field is overwritten
                                            // with the table's string form.
                                            field.TableName = plannerTable.ToString();
                                        }
                                    }

                                    if (field == null)
                                    {
                                        field = CreateField(attributeDimension, columnSource, uniqueNamedTable);
                                    }

                                    result.Add(ConnectionName, field);
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }
        #endregion

        #region Module and Cube methods.

        /// <summary>
        /// Maps every catalog module to an OLAP Module on each call; nothing is cached.
        /// </summary>
        public IEnumerable<Module> GetAllModules()
        {
            return catalogProvider.AllModules().Map<List<Module>>();
        }

        /// <summary>
        /// Each catalog module key is mapped to an OLAP Module, and that module receives the
        /// catalog's cube name-and-caption values unchanged.
        /// </summary>
        public MultiValueDictionary<Module, NameAndCaption> GetCubesByModule()
        {
            var cubesByModule = new MultiValueDictionary<Module, NameAndCaption>();
            var cubesByCatalogModule = catalogProvider.GetCubesByModule();
            
            foreach (var key in cubesByCatalogModule.Keys)
            {
                var module = Mappings.Map<Module>(key);
                cubesByModule[module] = cubesByCatalogModule[key];
            }

            return cubesByModule;
        }

        /// <summary>
        /// Maps the catalog cube on each call; the result is not cached.
        /// </summary>
        public Cube GetCube(string cubeUniqueName)
        {
            return GetCatalogCube(cubeUniqueName).Map<Cube>();
        }

        public bool HasCube(string cubeUniqueName)
        {
            return catalogProvider.HasCube(cubeUniqueName);
        }

        #endregion

        #region Member methods

        /// <summary>
        /// Resolves a member from its unique name. The dimension part is resolved in the cube, and
        /// the special null and empty-string members are tried first. Otherwise, when
        /// canCreateNonDataSourceMember is set, a member is built without database access from the
        /// value ToLastUnderscoreElement gives for the member name, converted to the dimension's
        /// data type. When it is not set, the member is looked up in the dimension's full, cached
        /// member collection. Returns null for unknown cubes or dimensions and when nothing
        /// matches.
        /// </summary>
        public Member GetMember(string cubeUniqueName, string memberUniqueName, bool canCreateNonDataSourceMember)
        {
            Member member = null;
            var dimUniqueName = memberUniqueName.ToDimensionUniqueName();

            if (HasCube(cubeUniqueName))
            {
                var dimension = GetDimension(cubeUniqueName, dimUniqueName);
                if (dimension != null)
                {
                    // HasDimension resolves the same dimension a second time; calculated
                    // dimensions skip that check.
                    if (dimension is CalculatedDimension || HasDimension(cubeUniqueName, dimension.UniqueName))
                    {
                        var name = memberUniqueName.ToName();
                        member = GetSpecialMember(dimension, name);
                        if (member == null)
                        {
                            if (canCreateNonDataSourceMember)
                            {
                                var data = new Variant(name.ToLastUnderscoreElement());
                                var variant = GetCodeValueInCorrectDataType(data, dimension);
                                member = dimension.CreateNonDatabaseMember(variant, variant);
                            }
                            else
                            {
                                // GetAllMembers returns null for dimension types outside its
                                // branches, and the null-conditional operator then yields a null
                                // member.
                                member = GetAllMembers(cubeUniqueName, dimension)?.GetMember(memberUniqueName);
                            }
                        }
                    }
                }
            }

            return member;
        }

        /// <summary>
        /// Follows the same flow as GetMember, but starts from an already resolved dimension and a
        /// code value. The special-member check uses the code's string form. The code is converted
        /// to the dimension's data type before it is used to build a non-database member or to
        /// search the full member collection by code. A null dimension gives null.
        /// </summary>
        public Member GetMemberByCode(string cubeUniqueName, Dimension dimension, Variant codeValue, bool canCreateNonDataSourceMember)
        {
            Member member = null;
            if (dimension != null)
            {
                if (dimension is CalculatedDimension || HasDimension(cubeUniqueName, dimension.UniqueName))
                {
                    member = GetSpecialMember(dimension, codeValue.ToString());
                    if (member == null)
                    {
                        var variant = GetCodeValueInCorrectDataType(codeValue, dimension);
                        if (canCreateNonDataSourceMember)
                        {
                            member = dimension.CreateNonDatabaseMember(variant, variant);
                        }
                        else
                        {
                            member = GetAllMembers(cubeUniqueName, dimension)?.GetMemberByCode(variant);
                        }
                    }
                }
            }

            return member;
        }

        /// <summary>
        /// Empties only the member cache; dimensions that are already mapped and cached remain.
        /// </summary>
        public void ClearMemberCache()
        {
            memberCache.Clear();
        }

        /// <summary>
        /// Chooses a source by dimension kind. Measures are filtered by the measures selection, and
        /// lookup dimensions and attributes go through LookupDimensionHelper. Dimensions with a
        /// metadata lookup use GetMetadataLookupMembers, and every other kind except bucketing and
        /// variable dimensions runs a schema query through the member cache. Bucketing and variable
        /// dimensions, unknown cubes, and dimensions missing from the cube return an empty
        /// sequence.
        /// </summary>
        public virtual IEnumerable<Member> GetMembers(GetMembersArgs args)
        {
            List<ISelection> useSelections;
            IEnumerable<Member> members = Enumerable.Empty<Member>();
            var cubeUniqueName = args.CubeUniqueName;
            var dimension = args.Dimension;
            var selections = args.Selections;

            if (HasCube(cubeUniqueName))
            {
                if (dimension is CalculatedDimension || HasDimension(cubeUniqueName, dimension.UniqueName))
                {
                    var measureDim = dimension as MeasuresDimension;
                    if (measureDim != null)
                    {
                        members = GetMeasureMembers(selections, measureDim);
                    }
                    else
                    {
                        if (!(dimension is BucketingDimension) && !(dimension is VariableDimension))
                        {
                            if (dimension is LookupDimension || dimension is LookupAttributeDimension)
                            {
                                // Lookups don't have DataSourceId's on them, so we just make up a LookupDimensionHelper instance and let it do the work.  It must do its own cache management.
                                var lookupAttributeDimension = dimension as LookupAttributeDimension;
                                // For a lookup attribute, the parent lookup dimension is resolved
                                // and handed to the helper together with the request's selections.
                                var lookupDimensionName = lookupAttributeDimension != null ? lookupAttributeDimension.ParentDimension.UniqueName : dimension.UniqueName;
                                var lookup = GetDimension(args.CubeUniqueName, lookupDimensionName);
                                var helper = new QuasaRia.Core.Engine.Schema.Lookups.LookupDimensionHelper(lookup, selections);
                                members = helper.GetFilteredMembers(lookup);
                            }
                            else if (args.Dimension is IDimensionHasMetadataLookup)
                            {
                                members = GetMetadataLookupMembers(args);
                            }
                            else
                            {
                                // Only selections relevant to this dimension are kept, so
                                // unrelated report selections neither filter the query nor change
                                // the cache key.
                                useSelections = this.DetermineSelectionsForGetMembers(cubeUniqueName, dimension, selections);

                                // Execute such a Get Members Report
                                Func<MemberCollection> getMembers = () => {
                                    var databaseMembers = this.GetMembersFromDatabase(
                                        cubeUniqueName, 
                                        dimension, 
                                        useSelections, 
                                        args.DimensionSecuritySelections, 
                                        args.CancellationToken, 
                                        args.ExcludeInactiveMembers);

                                    return new MemberCollection(dimension, databaseMembers);
                                };

                                var lookupKey = this.GetMembersCacheKey(dimension, useSelections, args.DimensionSecuritySelections, args.ExcludeInactiveMembers);
                                // Dropping the entry makes AddOrGetItem below build a new
                                // collection instead of returning the stored one.
                                if (!args.AllowReadCache)
                                {
                                    this.memberCache.Remove(lookupKey);
                                }

                                IocContainer.Instance.Get<ILogger<SchemaProvider>>().LogDebug("Getting members of dimension '{dimension}' for data source '{dataSource}' with cache key '{cacheKey}'.", dimension.UniqueName, this.DataSourceName, lookupKey);
                                var memberCollection = this.memberCache.AddOrGetItem(lookupKey, getMembers, MemberCacheSlidingExpirationTime);
                            
                                members = memberCollection.Members;
                            }
                        }
                    }
                }
            }

            return members;
        }

        /// <summary>
        /// Gets the members of a data or lookup dimension without a cube; any other dimension type
        /// fails the contract. Lookup members are copied into a new list. A data dimension that the
        /// one-argument GetDimension can resolve is queried with a one-column schema query, with no
        /// selections and no cancellation. A name that does not resolve gives an empty sequence.
        /// </summary>
        public IEnumerable<Member> GetMembers(Dimension dimension)
        {
            var dataDimension = dimension as DataDimension;
            var lookupDimension = dimension as LookupDimension;
            Contract.Requires<ArgumentException>(dataDimension != null || lookupDimension != null, "Only DataDimensions or LookupDimensions support getting their members outside of a cube.  For reports, call the other overload of GetMembers.");

            IEnumerable<Member> result = Enumerable.Empty<Member>();

            if (lookupDimension != null)
            {
                result = new List<Member>(lookupDimension.Members);
            }
            else if (HasDataDimension(dimension.UniqueName))
            {
                var columnDefinitions = new List<ColumnDefinition> { new ColumnDefinition { Tuple = new OlapTuple { dimension } } };

                var spec = new OlapReportSpec();
                spec.ColumnDefinitions.AddRange(columnDefinitions);
                spec.DownColumnDefinitions.AddRange(spec.ColumnDefinitions);
                spec.DownAxisDimensions.Add(dimension);

                spec.IsSchemaQuery = true;

                // Collect tuples.
                ConsolidatingTupleCache cache = new ConsolidatingTupleCache();
                cache.Initialise(new[] { dimension });

                var progress = new OlapQueryProgress(new OlapQueryResult(spec), CancellationToken.None);
                dataProvider.Fill(cache, progress);

                // The array is sized to the number of distinct down tuples and filled by position
                // with the first Member of each tuple. A tuple without a Member leaves its slot
                // null.
                Member[] members = new Member[cache.DistinctDownTuples.Count];
                int ix = 0;
                foreach (var tuple in cache.DistinctDownTuples)
                {
                    Member member = tuple.OfType<Member>().FirstOrDefault();
                    if (member != null)
                    {
                        members[ix] = member;
                    }

                    ++ix;
                }

                result = members;
            }

            return result;
        }

        /// <summary>
        /// Returns the data dimensions listed as filter dimensions in the catalog data dimension's
        /// member selection properties, resolved in the given cube. The catalog name used is
        /// OriginalName when set, otherwise Name. Planning scenario dimensions, null input and
        /// unknown cubes give an empty list, and filters that do not resolve to a data dimension
        /// are skipped. A missing catalog dimension is logged as a warning.
        /// </summary>
        public IEnumerable<DataDimension> GetFilterDimensions(DataDimension dataDimension, string cubeName)
        {
            var result = new List<DataDimension>();
            if (HasCube(cubeName) && dataDimension != null && !(dataDimension is PlanningScenarioDimension))
            {
                var name = dataDimension.OriginalName ?? dataDimension.Name;
                var dimension = CatalogProvider.Dimension(name);
                if (dimension != null)
                {
                    var dataDim = dimension as Catalog.SerializedObjects.Dimensions.DataDimension;
                    if (dataDim != null)
                    {
                        var filters = dataDim.MemberSelectionProperties.FilterDimensions;
                        if (filters != null && filters.Any())
                        {
                            foreach (var filter in filters)
                            {
                                var filterOlapDimension = GetDimension(cubeName, filter.DimensionName) as DataDimension;
                                if (filterOlapDimension != null)
                                {
                                    result.Add(filterOlapDimension);
                                }
                            }
                        }
                    }
                }
                else 
                {
                    IocContainer.Instance.Get<IOldLogger>().Warn<SchemaProvider>("GetFilterDimensions: Could not find catalog dimension " + name + " for data dimension " + dataDimension.UniqueName + " in cube " + cubeName + ".");
                }
            }

            return result;
        }

        #endregion

        /// <summary>
        /// The base provider reports itself active for every interceptor event.
        /// </summary>
        public virtual bool IsActive(SchemaInterceptorEventArgs args)
        {
            return true;
        }

        /// <summary>
        /// Replaces any earlier provider; null is rejected. Once it is set, GetDataDictionaryInfo
        /// asks this provider for fields of Table sources first.
        /// </summary>
        public void UseDataDictionaryProvider(IDataDictionaryProvider dataDictionaryProvider)
        {
            Contract.RequiresNotNull(dataDictionaryProvider, nameof(dataDictionaryProvider));

            this.dataDictionaryProvider = dataDictionaryProvider;
        }

        #endregion

        #region Private methods.

        /// <summary>
        /// Collects the selections that affect a member query. It keeps those containing the
        /// dimension, and for an attribute also those on its parent data dimension. For the data
        /// dimension, it adds those on each catalog filter dimension, on attributes of each filter
        /// dimension, and on attributes of the data dimension itself. For example, getting members
        /// of [Product] when its catalog entry lists [Region] as a filter keeps selections on
        /// [Product], on [Region] and on attributes of either.
        /// </summary>
        private List<ISelection> DetermineSelectionsForGetMembers(string cubeUniqueName, Dimension dimension, IEnumerable<ISelection> selections)
        {
            var useSelections = selections.Where(s => s.ContainsDimension(dimension)).ToList();
            var attributeDimension = dimension as AttributeDimension;
            var dataDimension = dimension as DataDimension ?? attributeDimension?.ParentDimension as DataDimension;
            if (attributeDimension != null && dataDimension != null)
            {
                useSelections.AddRange(selections.Where(s => s.ContainsDimension(dataDimension)));
            }

            // Check for filter selections.
            if (dataDimension != null)
            {
                // The catalog data dimension is matched by the bracketless unique name, ignoring
                // case. If the cube has no such catalog data dimension, filters stays null and no
                // filter selections are added.
                var filters = this.GetCatalogCube(cubeUniqueName).AllDimensions().OfType<Catalog.SerializedObjects.Dimensions.DataDimension>().FirstOrDefault(d => d.Name.Equals(dataDimension.UniqueName.RemoveSquareBrackets(), StringComparison.OrdinalIgnoreCase))?.MemberSelectionProperties.FilterDimensions;
                if (filters != null)
                {
                    foreach (var filter in filters)
                    {
                        var filterOlapDimension = GetDimension(cubeUniqueName, filter.DimensionName);
                        useSelections.AddRange(selections.Where(s => s.ContainsDimension(filterOlapDimension)));
                        var filterAttributes = selections.Where(s => s.Dimensions.OfType<AttributeDimension>().Any(d => d.ParentDimension == filterOlapDimension));
                        useSelections.AddRange(filterAttributes);
                    }
                }

                var superSelections = selections.Where(s => s.Dimensions.OfType<AttributeDimension>().Any(d => d.ParentDimension == dataDimension));
                useSelections.AddRange(superSelections);
            }

            return useSelections;
        }

        /// <summary>
        /// Runs the generated report spec against the data provider and returns the first Member of
        /// each distinct down tuple, skipping tuples that hold none. The tuple cache is set up for
        /// every grid dimension plus each calculated dimension and its dependencies, deduplicated
        /// by UniqueList, with the down-axis dimensions passed separately. The cancellation token
        /// reaches Fill inside the progress object. An unknown cube gives an empty list.
        /// </summary>
        private IEnumerable<Member> GetMembersFromDatabase(
            string cubeUniqueName, 
            Dimension dimension, 
            IEnumerable<ISelection> useSelections, 
            IEnumerable<ISelection> dimensionSecuritySelections,
            CancellationToken cancellationToken,
            bool excludeInactiveMembers)
        {
            IocContainer.Instance.Get<ILogger<SchemaProvider>>().LogDebug("Getting members of {type} '{dimension}' from data source '{dataSource}'.", dimension.GetType().Name, dimension.UniqueName, DataSourceName);

            List<Member> members = new List<Member>();
            if (GetCube(cubeUniqueName) != null)
            {
                var spec = GenerateGetMembersReportSpec(cubeUniqueName, dimension, useSelections, dimensionSecuritySelections, excludeInactiveMembers);

                ConsolidatingTupleCache cache = new ConsolidatingTupleCache();

                // Collect tuples.
                var cacheDimensions = new UniqueList<Dimension>(spec.DimensionsInGrid);
                foreach (var calcDimension in spec.CalculatedDimensionOrder)
                {
                    cacheDimensions.Add(calcDimension);
                    cacheDimensions.AddRange(calcDimension.DimensionDependencies);
                }

                cache.Initialise(cacheDimensions, spec.DownAxisDimensions);

                var progress = new OlapQueryProgress(new OlapQueryResult(spec), cancellationToken);
                dataProvider.Fill(cache, progress);

                members = new List<Member>(cache.DistinctDownTuples.Count);
                foreach (var tuple in cache.DistinctDownTuples)
                {
                    Member member = tuple.OfType<Member>().FirstOrDefault();
                    if (member != null)
                    {
                        members.Add(member);
                    }
                }
            }

            return members;
        }

        /// <summary>
        /// Builds a schema query that has one column and one down axis holding the dimension,
        /// restricted by the given selections and, when present, by dimension security selections.
        /// For a calculated dimension, dependencies are worked out if they are not yet known, the
        /// calculated dimensions are put in dependency order, and their processors are prepared on
        /// the spec.
        /// </summary>
        private OlapReportSpec GenerateGetMembersReportSpec(string cubeUniqueName, Dimension dimension, IEnumerable<ISelection> useSelections, IEnumerable<ISelection> dimensionSecuritySelections, bool excludeInactiveMembers)
        {
            var spec = new OlapReportSpec { CubeUniqueName = cubeUniqueName };

            var columnDefinitions = new List<ColumnDefinition> { new ColumnDefinition { Tuple = new OlapTuple { dimension } } };
            spec.ColumnDefinitions.AddRange(columnDefinitions);
            spec.DownColumnDefinitions.AddRange(spec.ColumnDefinitions);
            spec.DownAxisDimensions.Add(dimension);

            spec.Selections.AddRange(useSelections);

            spec.IsSchemaQuery = true;
            spec.ExcludeInactiveMembersInSchemaQuery = excludeInactiveMembers;

            var calc = dimension as CalculatedDimension;
            if (calc != null)
            {
                if (calc.DimensionDependencies == null)
                {
                    calc.UpdateDependentDimensions(this, cubeUniqueName);
                }

                var calculatedDimensions = CalculationDependencies.CalculatedDimensionsInOrder(calc.Yield());
                spec.CalculatedDimensionOrder.AddRange(calculatedDimensions);

                QuasaRia.Core.Engine.Calculations.CalculationEngine.PrepareCalculatedDimensionProcessors(spec);
            }

            if (dimensionSecuritySelections.IsNotNullOrEmpty())
            {
                spec.DimensionSecuritySelections.AddRange(dimensionSecuritySelections);
            }

            // When the calculated dimensions together depend on more than one data dimension, with
            // an attribute counted as its parent, measures are added across the columns. The query
            // then stops being a schema query and keeps rows without values. For example,
            // dependencies on [Region] and [Product].[Colour] count as two dimensions and take
            // this branch, while [Region] and [Region].[Country] count as one and do not.
            if (spec.CalculatedDimensionOrder.Any())
            {
                var productDims = spec.CalculatedDimensionOrder.SelectMany(d => d.DimensionDependencies).ToList();
                if (productDims.OfType<DataDimension>().Union(productDims.OfType<AttributeDimension>().Select(d => d.ParentDimension)).Distinct().Count() > 1)
                {
                    var measuresDimName = NameUtils.ToUniqueName(CatalogProvider.MeasuresDimensionName(cubeUniqueName));
                    spec.MeasuresDimension = (MeasuresDimension)GetDimension(cubeUniqueName, measuresDimName);
                    spec.AcrossAxisDimensions.Add(spec.MeasuresDimension);

                    // Grouping by MeasureGroupName and taking the first member of each group
                    // yields one column per measure group, in the order the groups first appear.
                    // The same sequence feeds both column lists.
                    var columns = spec.MeasuresDimension.Members.GroupBy(m => m.MeasureGroupName).Select(grp => grp.First()).Select(m => new ColumnDefinition() { Tuple = new OlapTuple(m) });
                    spec.AcrossColumnDefinitions.AddRange(columns);
                    spec.ColumnDefinitions.AddRange(columns);

                    spec.IsSchemaQuery = false;
                    spec.HideRowsWithoutValues = false;
                }
            }

            return spec;
        }

        /// <summary>
        /// Starts with the unique name, then appends the cache keys of the non-empty use
        /// selections, then those of the non-empty security selections, then a flag text when
        /// inactive members are excluded; empty selections add nothing. Assuming
        /// JoinNonNullOrWhitespace puts ', ' between non-blank keys, [Product] with selection keys
        /// 'a' and 'b', no security selections and exclusion on gives '[Product]a,
        /// bexcludeInactiveMembers'. With no non-empty selections and exclusion off, the key is
        /// just the unique name.
        /// </summary>
        private string GetMembersCacheKey(Dimension dimension, IEnumerable<ISelection> useSelections, IEnumerable<ISelection> dimensionSecuritySelections, bool excludeInactiveMembers)
        {
            var stringBuilder = new StringBuilder(dimension.UniqueName);

            if (useSelections.IsNotNullOrEmpty())
            {
                if (useSelections.Any(s => !s.IsEmpty))
                {
                    stringBuilder.Append(useSelections.Where(s => !s.IsEmpty).Select(s => s.CacheKey()).JoinNonNullOrWhitespace(", "));
                }
            }
                
            if (dimensionSecuritySelections.IsNotNullOrEmpty())
            {
                if (dimensionSecuritySelections.Any(s => !s.IsEmpty))
                {
                    stringBuilder.Append(dimensionSecuritySelections.Where(s => !s.IsEmpty).Select(s => s.CacheKey()).JoinNonNullOrWhitespace(", "));
                }
            }

            if (excludeInactiveMembers)
            {
                stringBuilder.Append("excludeInactiveMembers");
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Returns NullMember or EmptyStringMember for names those types recognise, checked in that
        /// order, and null for any other name.
        /// </summary>
        private Member GetSpecialMember(Dimension dimension, string name)
        {
            Member member = null;

            if (NullMember.IsNullMember(name))
            {
                return NullMember.Get(dimension);
            }

            if (EmptyStringMember.IsEmptyStringMember(name))
            {
                return EmptyStringMember.Get(dimension);
            }

            return member;
        }

        /// <summary>
        /// Gets an unfiltered collection for the dimension. Measures wrap their own members, and
        /// lookups go through LookupDimensionHelper with no selections. Data, column attribute and
        /// calculated dimensions use the member cache with no selections, no security selections
        /// and inactive members included. Their key is therefore just the unique name, such as
        /// '[Module]', and it matches the key of any GetMembers call without non-empty selections
        /// or exclusion. Any other dimension type gives null.
        /// </summary>
        private MemberCollection GetAllMembers(string cubeUniqueName, Dimension dimension)
        {
            MemberCollection memberCollection = null;
            
            if (dimension is MeasuresDimension measuresDimension)
            {
                memberCollection = new MemberCollection(dimension, measuresDimension.Members);
            }
            else if (dimension is LookupDimension || dimension is LookupAttributeDimension)
            {
                // Lookups don't have DataSourceId's on them, so we just make up a LookupDimensionHelper instance and let it do the work.  It must do its own cache management.
                var helper = new QuasaRia.Core.Engine.Schema.Lookups.LookupDimensionHelper(dimension);
                memberCollection = new MemberCollection(dimension, helper.GetFilteredMembers(dimension));
            }
            else if (dimension is DataDimension || dimension is ColumnAttributeDimension || dimension is CalculatedDimension)
            {
                var useSelections = Enumerable.Empty<ISelection>();
                var dimensionSecuritySelections = Enumerable.Empty<ISelection>();

                // When calling this method, the engine shouldn't care about whether doing so will invoke a get members query. However, the lambda execution below might.
                // For example, consider getting all members from `Module` dimension, that will likely (not always) invoke a database query.
                // This is intentional, and it is expected that the engine will just call this and let it ask the database for those members. This also caches those members.
                // Note, the following query could be using a user's tab selections, or if getting all members doesn't apply user's tab selections. It only depends
                // on what selections are used to get that dimension. In the case of `Module`, those selections are going to be empty (always), because we handle tab selections on `Module` differently (for historical reasons). `AdditionalAccessProviders.cs` handle dynamic modules differently.
                // Therefore, it is convenient to not care about which selections are actually used when getting members.
                Func<MemberCollection> getMembers = () => {
                    var members = this.GetMembersFromDatabase(
                        cubeUniqueName, 
                        dimension, 
                        useSelections, 
                        dimensionSecuritySelections, 
                        CancellationToken.None,
                        false);

                    return new MemberCollection(dimension, members);
                };

                var lookupKey = this.GetMembersCacheKey(dimension, useSelections, dimensionSecuritySelections, false);

                memberCollection = this.memberCache.AddOrGetItem(lookupKey, getMembers, MemberCacheSlidingExpirationTime);
            }

            return memberCollection;
        }
        #endregion

        private Catalog.SerializedObjects.Cube GetCatalogCube(string cubeUniqueName)
        {
            return catalogProvider.GetCube(cubeUniqueName);
        }

        /// <summary>
        /// Describes an attribute as a field. For a View entity the table name is the catalog table
        /// name marked as a catalog view. For other entities it is the entity's string form, and it
        /// is null when there is no entity. Lookup attributes replace it with a fixed lookup label
        /// and description. The column name falls back to the attribute name when there is no
        /// source.
        /// </summary>
        private static Field CreateField(AttributeDimension attributeDimension, ColumnSource source, Entity tableView)
        {
            var tableName = tableView is View ? source.CatalogTableName + " (Catalog View)" : tableView?.ToString();
            string description = null;
            if (attributeDimension as LookupAttributeDimension != null)
            {
                tableName = "Catalog Lookup Field";
                description = "The data for this field is retrieved from a Lookup Dimension in the QuasaRia Catalog.";
            }

            return new Field
            {
                TableName = tableName,
                ColumnName = source?.ColumnName ?? attributeDimension.Name,
                Caption = attributeDimension.Caption,
                DataType = attributeDimension.DataSourceDataType.DisplayName(),
                TableDescription = description
            };
        }
        
        /// <summary>
        /// Returns the code unchanged when its type already matches the dimension's data type or
        /// when conversion fails. Otherwise it wraps the converted value, using dynamic so that the
        /// Variant constructor is chosen from the runtime type. For example, a string code taken
        /// from a member name becomes a numeric Variant for a dimension with a numeric data type,
        /// provided the text converts.
        /// </summary>
        private Variant GetCodeValueInCorrectDataType(Variant codeValue, Dimension dimension)
        {
            var variant = codeValue;
            if (dimension.DataSourceDataType != codeValue.DotNetType)
            {
                object convertedCode;
                if (codeValue.TryConvert(dimension.DataSourceDataType, out convertedCode))
                {
                    variant = new Variant((dynamic)convertedCode);
                }
            }
            return variant;
        }

        /// <summary>
        /// Keeps the measures that the measures selection contains as effective members, in the
        /// dimension's order. With no measures selection, every measure is returned.
        /// </summary>
        private static IEnumerable<Member> GetMeasureMembers(IEnumerable<ISelection> selections, MeasuresDimension measuresDimension)
        {
            var members = new List<Member>();
            var measures = measuresDimension.Members.ToList();
            var measureSelection = selections.MeasuresSelection();
            if (measureSelection != null)
            {
                members.AddRange(from measure in measures where measureSelection.Contains(measure, RelatedMemberVariableComparison.EffectiveMember) select measure);
            }
            else
            {
                members.AddRange(measures);
            }

            return members;
        }
        
        /// <summary>
        /// This function returns members to be used for lookup in data entry or in report, until we have a universal way of doing member lookups.
        /// </summary>
        /// <param name="args">Request parameters.</param>
        protected virtual IEnumerable<Member> GetMetadataLookupMembers(GetMembersArgs args)
        {
            // Metadata lookups are only supported when the data provider's source is a
            // PritenexApiDataSource. Any other source fails this contract.
            Contract.Requires<InvalidOperationException>(this.dataProvider.DataSource is PritenexApiDataSource, "Expected DataSource to be `PritenexApiDataSource` when performing a metadata lookup on " + args.Dimension.UniqueName);
            Contract.Requires<InvalidOperationException>(args.Dimension is IDimensionHasMetadataLookup, "Expected dimension to be `IDimensionHasMetadataLookup` when performing a metadata lookup on " + args.Dimension.UniqueName);

            // The contracts above guarantee that both casts succeed, because each cast repeats a
            // type that was just checked.
            var dimension = (IDimensionHasMetadataLookup)args.Dimension;
            var dataSource = (PritenexApiDataSource)dataProvider.DataSource;

            // The helper receives the caller's cancellation token.
            return QuasaRia.Core.Engine.Schema.PritenexMetadataLookupHelper.GetMetadataLookupAttributeMembers(dimension, dataSource, args.CancellationToken);
        }

        /// <summary>
        /// Walks dimension links depth-first: each linked dimension not yet in the result is added,
        /// and its own links are then followed. Names are compared exactly, case included, after
        /// brackets are removed from the starting name. If A links to B and B links back to A, the
        /// walk adds B, then A, then stops at A's link to B because B is already present; the
        /// Contains check is what ends cycles.
        /// </summary>
        private void RecursiveGetRelatedDimensions(string dimUniqueName, UniqueList<QuasaRia.Core.Catalog.SerializedObjects.Dimensions.Dimension> relatedDimsResult, IEnumerable<QuasaRia.Core.Catalog.SerializedObjects.Dimensions.Dimension> cubeDims)
        {
            dimUniqueName = dimUniqueName.Replace("[", string.Empty).Replace("]", string.Empty);
            var dim = cubeDims.FirstOrDefault(d => d.Name == dimUniqueName) as QuasaRia.Core.Catalog.SerializedObjects.Dimensions.DataDimension;
            if (dim != null) 
            {
                foreach (var link in dim.DimensionLinks)
                {
                    var dimToAdd = cubeDims.FirstOrDefault(cd => cd.Name == link.DimensionName);

                    // This result will include the dimension which was originally passed to the function.
                    // Leaving it in to maintain backwards compatilibity.
                    if (!relatedDimsResult.Contains(dimToAdd))
                    {
                        relatedDimsResult.Add(dimToAdd);
                        this.RecursiveGetRelatedDimensions(link.DimensionName, relatedDimsResult, cubeDims);
                    }
                }
            }
        }

        #endregion
    }
}
