using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.Caching;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Dimensions.Bucketing;
using QuasaRia.Core.Olap.Elements.Dimensions.Connections;
using QuasaRia.Core.Olap.Elements.Dimensions.Lookups;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Elements.Hierarchies.BillOfMaterials;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Connections;
using QuasaRia.Core.Olap.Elements.Members.Data;
using QuasaRia.Core.Olap.Elements.Members.Data.Values;
using QuasaRia.Core.Olap.Elements.Members.Data.Values.Dates;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports.Captions;
using QuasaRia.Core.Olap.Reports.Calculations;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Engine.Statistics;
using QuasaRia.Core.Statistics;
using QuasaRia.Core.Collections;
using QuasaRia.Core.Catalog;

namespace QuasaRia.Core.Engine.DataProviders {
    /// <summary>
    /// Generate the tuple cache from a CacheQueryResult.
    /// 
    /// The CacheQueryResult is supposed to conform to the format emitted by the CacheQuery, SQL and any
    /// additional requirements for QuasaRia.  There are many places which are not QuasaRia friendly.  The
    /// reader can use a provided mapping to encode or decode columns so the result conforms to what we expect.
    /// 
    /// In the spirit of performance, this class bypasses the internalized row and goes with a direct dictionary
    /// conversion.
    /// </summary>
    internal class DataProviderTupleGenerator : ITupleGenerator {
        private readonly Dictionary<string, Member> memberCache = new Dictionary<string, Member>(StringComparer.InvariantCultureIgnoreCase);
        private readonly List<InjectedAttributeDimension> injectedAttributes = new List<InjectedAttributeDimension>();
        private readonly QueryGenerator queryGenerator;
        private readonly DataSourceQueryResult queryResult;
        private readonly OlapReportSpec reportSpec;
        private readonly CancellationToken cancellationToken;
        private readonly ConnectionMember connectionMember;
        private readonly bool timeComponentsStrippedInQuery;
        private readonly List<IResultStatistic> statistics;
        private Dictionary<string, TimeSpan> calcDimElapsed;        //  each calculation dimension can appear multiple times.  collect the time for each report and add it up.
        private readonly Dictionary<Variant, Member> hierarchyMembersByCode = new Dictionary<Variant, Member>();
        private readonly Dimension billOfMaterialsHierarchyDimension;

        public DataProviderTupleGenerator(OlapReportSpec reportSpec, QueryGenerator queryGenerator, DataSourceQueryResult queryResult,
            ConnectionMember connectionMember, CancellationToken cancellationToken, bool timeComponentsStrippedInQuery, List<IResultStatistic> statistics) {
            Contract.RequiresNotNull(reportSpec, "reportSpec");
            Contract.RequiresNotNull(queryGenerator, "queryGenerator");
            Contract.RequiresNotNull(queryResult, "queryResult");
            Contract.RequiresNotNull(connectionMember, "connectionMember");
            Contract.RequiresNotNull(statistics, "statistics");
            this.reportSpec = reportSpec;
            this.queryGenerator = queryGenerator;
            this.queryResult = queryResult;
            this.cancellationToken = cancellationToken;
            this.connectionMember = connectionMember;
            this.timeComponentsStrippedInQuery = timeComponentsStrippedInQuery;
            this.statistics = statistics;

            if (reportSpec.ActiveHierarchy is BillOfMaterialsHierarchy activeBillOfMaterialsHierarchy) {
                billOfMaterialsHierarchyDimension = activeBillOfMaterialsHierarchy.Dimension;
                injectedAttributes.AddRange(activeBillOfMaterialsHierarchy.InjectedAttributeDimensions);
                hierarchyMembersByCode = activeBillOfMaterialsHierarchy.AllMembers.ToUniqueDictionary(m => m.CodeValue);
            }
        }
        
        /// <summary>
        /// Given a tupleCache, fill it up with elements from the given cache query result.  This will also discover and set up any dimensions
        /// that need to be stored off.
        /// </summary>
        /// <param name="tupleCache">Cache to fill.</param>
        /// <returns>The number of tuples added to the cache.</returns>
        public int Fill(ITupleCache tupleCache) {
            Contract.RequiresNotNull(tupleCache, "tupleCache");
            int result = 0;
            // The cast throws InvalidCastException for any other ITupleCache implementation, so
            // Fill only works with a ConsolidatingTupleCache despite taking the interface.
            ConsolidatingTupleCache consolidatingTupleCache = (ConsolidatingTupleCache)tupleCache;
            var requiredInjectedDimensions = new List<InjectedAttributeDimension>(tupleCache.StoredDimensions.OfType<InjectedAttributeDimension>());
            bool hasRequiredInjectedDimensions = requiredInjectedDimensions.Any();
            int resultTableIdx = 0;

            // Must run before any row is processed, because ProcessCalculatedDimensionInRow reads
            // calcDimElapsed per calculated dimension and relies on every key already being
            // present.
            PrepareForCalculatedDimensionStatistics();

            //  Finally, iterate over each query and add the resulting tuples to the destination cache.  While iterating over the rows, determine the element for
            //  each column in the destination and add to the destination cache.

            foreach (GeneratedQuery generatedQuery in queryGenerator.Queries) {
                var aliases = generatedQuery.QueryProperties.Aliases;
                var selectedMeasures = aliases.Keys.OfType<MeasureMember>();
                // Each generated query reads its own result table by position, so the order of
                // queryGenerator.Queries must match the order of tables in the result data set.
                var table = queryResult.Data.Tables[resultTableIdx];
                var downDimensionIndices = new Dictionary<Dimension, int>();
                reportSpec.DownAxisDimensions.Select((d, idx) => new { Dimension = d, Index = idx }).ForEach(d => downDimensionIndices[d.Dimension] = d.Index);
                foreach (DataRow row in table.Rows) {
                    // On cancellation the count so far is returned and RecordCalculationStatistics
                    // is skipped, so no calculation timings are recorded for a cancelled fill.
                    if (cancellationToken.IsCancellationRequested) {
                        return result;
                    }
                    result += ProcessRow(row, consolidatingTupleCache, requiredInjectedDimensions, hasRequiredInjectedDimensions, generatedQuery, aliases, selectedMeasures, downDimensionIndices);
                }
                resultTableIdx++;
            }
            // Records one statistic per calculation processor, including ones never evaluated,
            // which report a zero elapsed time.
            RecordCalculationStatistics();

            return result;
        }

        /// <summary>
        /// Process each row in the data result according to each row/column in generated query and add tuples to the cache.
        /// </summary>
        /// <param name="row">Data row being processed.</param>
        /// <param name="consolidatingTupleCache">The active tuple cache.</param>
        /// <param name="requiredInjectedDimensions">If there are injected dimensions, this is the list of required injected dimensions.</param>
        /// <param name="hasRequiredInjectedDimensions">True if there are required injected dimensions.</param>
        /// <param name="generatedQuery">The generated query for this result set.</param>
        /// <param name="aliases">The aliases for the columns in this generated query.</param>
        /// <param name="selectedMeasures">The measures selected in this generated query.</param>
        /// <param name="downDimensionIndices">Map of dimensions and indexes that this row/report addresses.</param>
        /// <returns>The number of tuples added by processing this row.</returns>
        private int ProcessRow(DataRow row, ConsolidatingTupleCache consolidatingTupleCache, List<InjectedAttributeDimension> requiredInjectedDimensions, bool hasRequiredInjectedDimensions,
                               GeneratedQuery generatedQuery, Dictionary<OlapElement, string> aliases, IEnumerable<MeasureMember> selectedMeasures, Dictionary<Dimension, int> downDimensionIndices) {
            Member[] downMembers = new Member[downDimensionIndices.Count];
            TypedOlapTuple<Member> labelElements = new TypedOlapTuple<Member>();            // Must be an ordered list of elements in descending order of precedence.
            bool include = true;

            int result = 0;

            // Stops as soon as a bucketing dimension excludes the row, so later stored dimensions
            // are never read for that row. Count() and ElementAt() are re-evaluated on every pass.
            for (int dimensionIdx = 0; include && dimensionIdx < consolidatingTupleCache.StoredDimensions.Count(); dimensionIdx++) {
                Dimension dimension = consolidatingTupleCache.StoredDimensions.ElementAt(dimensionIdx);
                var lookupDimension = dimension as LookupDimension;
                var lookupAttributeDimension = dimension as LookupAttributeDimension;
                var bucketingDimension = dimension as BucketingDimension;
                var calculatedDimension = dimension as CalculatedDimension;
                if (lookupDimension != null || lookupAttributeDimension != null) {
                    ProcessLookupDimension(generatedQuery, aliases, row, downDimensionIndices, downMembers, labelElements, lookupDimension, lookupAttributeDimension);
                } else if (bucketingDimension != null) {
                    // A false result here also short-circuits the calculated dimensions below, so
                    // their processors are not evaluated and their time is not counted for this
                    // row.
                    include = ProcessBucketingDimension(aliases, downDimensionIndices, row, downMembers, labelElements, bucketingDimension);
                } else if (calculatedDimension != null) {
                    //  Skip calculated dimensions.  Add them in last.
                } else {    //  A regular column dimension.
                    ProcessNormalDimension(aliases, downDimensionIndices, row, downMembers, labelElements, dimension);
                }
            }

            //  Calculated dimension calls the monadic expression processor which will recursively call back into this engine to get results from non-calculated dimensions.
            //  It can also intiate a recursive call back into the tuple generator specifically when it sees nested calculated dimensions.  See ProcessCalculatedDimensionInRow()

            include = include && ProcessCalculatedDimensionsInRow(downDimensionIndices, downMembers, labelElements);

            //  Injected measure attributes.
            InjectBillOfMaterialsMembers(requiredInjectedDimensions, hasRequiredInjectedDimensions, downDimensionIndices, downMembers, labelElements);

            //  If include is false it is because the result is in an inactive hierarchy versus the current.  We don't want to add it to the cache.  It's just a placeholder member
            //  in the tuple.  If we include it we'll get stupid output... like Enterprise Pre and Post 10/31/19.  Note that we need the placeholder earlier in the process
            //  so that we can keep track of the members in each dimension which is important for the additional nesting of calculated dimension members, the multi instance
            //  relationships on Lookup Dimensions, and the keypair relationships in bucketting dimensions.  This ensures we're not processing a mix of correct and incorrect members.
            if (include) {
                // Dimensions that produced no member stay null in downMembers and are dropped
                // here, so the down tuple can be shorter than the down axis.
                TypedOlapTuple<Member> downTuple = new TypedOlapTuple<Member>(downMembers.Where(m => m != null));
                if (selectedMeasures.Any()) {
                    // Each measure adds its own cell tuple. The down tuple built above is only
                    // stored when the query selected no measures.
                    result = AddTupleForEachMeasure(consolidatingTupleCache, result, aliases, selectedMeasures, row, labelElements);
                } else {
                    //  Add the tuple with no measure to the cache
                    consolidatingTupleCache.DistinctDownTuples.Add(downTuple);
                }
            }
            return result;
        }

        /// <summary>
        /// Process calculated dimensions for this result row.  If they are included, add them off to the side to the downMembers, and labelElements.
        /// </summary>
        /// <param name="downDimensionIndices">For each dimension, the target location in downMembers.</param>
        /// <param name="downMembers">Target array of down members.</param>
        /// <param name="labelElements">Target tuple element list, used for includes.</param>
        /// <returns>True if the tuple should be included in the result.</returns>
        private bool ProcessCalculatedDimensionsInRow(Dictionary<Dimension, int> downDimensionIndices, Member[] downMembers, TypedOlapTuple<Member> labelElements) {
            //  Must be in order so calc1 can reference calc2 and so on.  Include is true only if all the calculated dimensions are included
            bool include = true;

            foreach (var dimension in reportSpec.CalculatedDimensionOrder) {
                // Once one calculated dimension excludes the row, && skips the rest, so later
                // dimensions are neither evaluated nor timed.
                include = include && ProcessCalculatedDimensionInRow(dimension, downDimensionIndices, downMembers, labelElements);
            }
            return include;
        }

        /// <summary>
        /// If we're processing a BOM parent/child hierarchy, we need to inject the attributes for the downMembers.  Find the active BOM, and inject each attribute we're looking for
        /// into the downMembers and the labelElements so they're going to be part of the resulting tuple.
        /// </summary>
        /// <param name="requiredInjectedDimensions">The dimensions that need to be added to the result.</param>
        /// <param name="hasRequiredInjectedDimensions">True if there are required dimensions.</param>
        /// <param name="downDimensionIndices">For each dimension, the target location in downMembers.</param>
        /// <param name="downMembers">Target array of down members.</param>
        /// <param name="labelElements">Target tuple element list, used for includes.</param>
        private void InjectBillOfMaterialsMembers(List<InjectedAttributeDimension> requiredInjectedDimensions, bool hasRequiredInjectedDimensions, Dictionary<Dimension, int> downDimensionIndices, Member[] downMembers, TypedOlapTuple<Member> labelElements) {
            if (hasRequiredInjectedDimensions) {
                // Takes the first label member in the bill-of-materials dimension. When no
                // bill-of-materials hierarchy is active that dimension is null, and this matches
                // only a null-dimension member.
                var bomDimensionMember = labelElements.FirstOrDefault(m => m?.Dimension == billOfMaterialsHierarchyDimension );
                // Rows whose code is not in the active hierarchy get no injected members at all,
                // not even NullMembers.
                if (bomDimensionMember != null && hierarchyMembersByCode.TryGetValue(bomDimensionMember.CodeValue, out Member hierarchyMember)) {
                    // The cast assumes every hierarchy member implements IHasInjectedAttributes
                    // and throws otherwise.
                    IEnumerable<AttributeMember> hierarchyAttributes = ((IHasInjectedAttributes)hierarchyMember).AllAttributes;
                    foreach (var injectedDimension in requiredInjectedDimensions) {
                        var attribute = hierarchyAttributes.FirstOrDefault(m => m.Dimension == injectedDimension);

                        if (attribute == null) {
                            // A hierarchy member without this attribute still fills the slot with
                            // the dimension's NullMember, so every required injected dimension
                            // appears once in the tuple.
                            attribute = NullMember.Get(injectedDimension);
                        }

                        if (downDimensionIndices.TryGetValue(injectedDimension, out int index)) {
                            downMembers[index] = attribute;
                        }
                        // Injected members are appended after the calculated members, so they come
                        // last in labelElements.
                        labelElements.Add(attribute);
                    }
                }
            }
        }

        /// <summary>
        /// Create a member from this row of data.
        /// </summary>
        /// <param name="aliases">Aliases used by this generated query.  Maps a dimension to a column alias.</param>
        /// <param name="row">Row of data from the query.</param>
        /// <param name="dimension">The dimension to create.</param>
        /// <returns>The member that corresponds to the column alias recorded in aliases for this row.</returns>
        private Member CreateMember(Dictionary<OlapElement, string> aliases, DataRow row, Dimension dimension) {
            Contract.RequiresNotNull(aliases, "aliases");
            Contract.RequiresNotNull(row, "row");
            Contract.RequiresNotNull(dimension, "dimension");
            Member result = null;
            if (dimension is DataDimension dataDimension) {
                result = CreateDataDimensionMember(aliases, row, dataDimension);
            } else if (dimension is ColumnAttributeDimension) {
                result = CreateAttributeMember(aliases, row, dimension);
            } else if (dimension is ConnectionDimension) {
                result = connectionMember;
            } else if (dimension is WhitespaceDimension) {
                result = WhitespaceMember.Get(dimension);
            }

            // Any other dimension type returns null, which AddMemberToRowResults ignores, leaving
            // that dimension out of the row.
            return result;
        }

        /// <summary>
        /// Create an attribute member for the dimension from the row.  Used when a code column gets retrieved, but it is an attribute of the dimension.
        /// </summary>
        /// <param name="aliases">The aliases to use.</param>
        /// <param name="row">This row in the result.</param>
        /// <param name="dimension">The dimension column in question.</param>
        /// <returns>A newly created attribute member.</returns>
        private AttributeMember CreateAttributeMember(Dictionary<OlapElement, string> aliases, DataRow row, Dimension dimension) {
            Contract.RequiresNotNull(aliases, "aliases");
            Contract.RequiresNotNull(row, "row");
            Contract.RequiresNotNull(dimension, "dimension");
            Member result = null;
            // The member is built only when the query aliased this dimension and the table really
            // has the column. Otherwise the code falls back to the parent's placeholder.
            if (aliases.TryGetValue(dimension, out string alias) && row.Table.Columns.Contains(alias)) {
                object codeValue = row[alias];
                codeValue = StripTimeFromDateIfNecessary(dimension, codeValue);
                var columnAttribute = (ColumnAttributeDimension)dimension;
                //  Create a unique identifier for the member.  All the attributes and calculated dimensions share the space with other attributes and calculated dimensions,
                //  so we need to prepend the dimension unique name.
                string fullmemberUniqueName = dimension.CreateChildUniqueName(codeValue);

                if (!memberCache.TryGetValue(fullmemberUniqueName, out result)) {
                    result = MemberFactory.Create(columnAttribute, codeValue);

                    //  Clone as we need to set the caption which is specific to this element in this context.
                    if (result is NullMember || result is EmptyStringMember || result is AsteriskMember) {
                        result = (Member)result.Clone();
                    }
                    SetCaptionOverride(result);
                    memberCache[fullmemberUniqueName] = result;
                }
            } else if (dimension is AttributeDimension attributeDimension) {
                var dataDimension = attributeDimension.ParentDimension as DataDimension;
                if (dataDimension != null) {
                    // If there is no placeholder or no data parent, the result stays null and
                    // callers treat the attribute as missing.
                    result = dataDimension.PlaceholderMember;
                    if (result != null) {
                        // Each call clones again and overwrites the cache entry, so this path does
                        // not reuse members.
                        result = (Member)((DimensionMember)result).CodeMember.Clone();
                        SetCaptionOverride(result);
                        memberCache[result.UniqueName] = result;
                    }
                }
            }

            // For a ColumnAttributeDimension the cast assumes MemberFactory returns an
            // AttributeMember. A non-attribute result throws InvalidCastException here.
            return (AttributeMember)result;
        }


        /// <summary>
        /// Create the dimension member.  If this is given a data dimension, then check the dimension's values as well.
        /// </summary>
        /// <param name="aliases">Aliases that map a Dimension to a Column Alias.</param>
        /// <param name="row">Row of data from the data stream.</param>
        /// <param name="dimension">The dimension in question.</param>
        /// <returns>An updated member.</returns>
        private Member CreateDataDimensionMember(Dictionary<OlapElement, string> aliases, DataRow row, DataDimension dimension) {
            Member result = null;
            if (dimension.CodeAttributeDimension == null) {
                throw new CatalogException("Dimension " + dimension.UniqueName + " has a code column that cannot be found.  Check the catalog to ensure the code column for the data dimension is a valid database column.");
            }

            //  Get this member's code value.
            AttributeMember codeMember = CreateAttributeMember(aliases, row, dimension.CodeAttributeDimension);

            if (codeMember != null) {
                bool regularDataDimension = true;
                // Null, empty-string and the two date variables map to the data dimension's own
                // singleton. The date variables are used only when the dimension's source type is
                // DateTime.
                if (codeMember is NullMember) {
                    result = NullMember.Get(dimension);
                } else if (codeMember is EmptyStringMember) {
                    result = EmptyStringMember.Get(dimension);
                } else if (codeMember is TodayMember && dimension.DataSourceDataType == typeof(DateTime)) {
                    result = DateVariableMember.Get<TodayMember>(dimension);
                } else if (codeMember is AsOfDateMember && dimension.DataSourceDataType == typeof(DateTime)) {
                    result = DateVariableMember.Get<AsOfDateMember>(dimension);
                } else {
                    //  Not one of the singleton members.  Figure out the caption and code values, and get the member of the
                    //  proper type.
                    regularDataDimension = false;

                    //  Check for a parent/child hierarchy which has planning data sources for which we need to return the planning element.
                    if (reportSpec.IncludePlanningDataSources && reportSpec.ActiveHierarchy is ParentChildHierarchy activeHierarchyParentChildHierarchy) {
                        // A planning node returns the hierarchy's own member instance, uncached
                        // and without a caption override.
                        if (dimension == activeHierarchyParentChildHierarchy.Dimension) {
                            ParentChildNode node = activeHierarchyParentChildHierarchy.GetNode(codeMember);
                            if (node != null && node.NodeType == HierarchyNodeType.Leaf) {
                                result = node.Member;
                            }
                        }
                    }
                    if (result == null) {
                        result = CreateRegularDataDimensionMember(aliases, row, dimension, codeMember);
                    }
                }
                if (regularDataDimension) {
                    // The singletons are cloned once per unique name. Later rows reuse the
                    // captioned clone from memberCache.
                    result = CloneSpecialMemberAndSetCaption(result);
                }
            } else {    //  The query didn't return a code value... Create NullMember of the type
                // A null attribute member means the code column was missing from the result and no
                // placeholder was available.
                result = NullMember.Get(dimension);
            }
            return result;
        }

        private Member CreateRegularDataDimensionMember(Dictionary<OlapElement, string> aliases, DataRow row, DataDimension dataDimension,
                                                        AttributeMember codeMember) {
            Member data = null;
            string fullmemberUniqueName = GenerateDataDimensionUniqueName(aliases, row, dataDimension);

            // A null key means the code is not aliased and no placeholder exists. The method then
            // returns null, and the dimension is omitted from the row.
            if (fullmemberUniqueName != null && !memberCache.TryGetValue(fullmemberUniqueName, out data)) {
                AttributeMember codeValue = null;

                //  Get this member's caption value if it has one.
                if (dataDimension.HasCaptions) {
                    if (dataDimension.CaptionAttributeDimension == null) {
                        throw new CatalogException("Dimension " + dataDimension.UniqueName + " has captions but the caption attribute cannot be found.  Check the catalog to ensure the caption column for the data dimension is a valid database column.");
                    }
                    codeValue = CreateAttributeMember(aliases, row, dataDimension.CaptionAttributeDimension);
                }

                // A caption dimension that yields no member also falls back to the code, so the
                // caption then equals the code value.
                if (codeValue == null) {
                    //  If we don't have captions, then the caption is the same as the code_value.
                    codeValue = codeMember;
                }

                //  Get this member's other key columns.
                var keyColumnMembers = new List<AttributeMember>();
                foreach (ColumnAttributeDimension keyDimension in dataDimension.KeyColumns) {
                    if (keyDimension == null) {
                        throw new CatalogException("Dimension " + dataDimension.UniqueName + " has a KeyColumn which cannot be found.  Check the catalog to ensure the Key Columns for the data dimension is a valid database column.");
                    }
                    AttributeMember keyColumn = CreateAttributeMember(aliases, row, keyDimension);
                    //  Key columns can be NullMember, not null.
                    if (keyColumn != null) {
                        keyColumnMembers.Add(keyColumn);
                    }
                }

                //  Create the member.
                var allAttributes = new UniqueList<AttributeMember> { codeMember, codeValue };
                allAttributes.AddRange(keyColumnMembers);

                data = dataDimension.CreateMember(codeMember.CodeValue, codeValue.CodeValue, keyColumnMembers, allAttributes);

                SetCaptionOverride(data);
                memberCache[fullmemberUniqueName] = data;
            }
            return data;
        }

        /// <summary>
        /// Clone the special member and set the caption to the dimension's default if the member cache doesn't have this member already.
        /// </summary>
        /// <param name="member">The member to process.</param>
        /// <returns>The cloned member if it was not cached yet, otherwise the cached member.</returns>
        private Member CloneSpecialMemberAndSetCaption(Member member) {
            // The cache is keyed by the incoming member's unique name, and a clone is assumed to
            // keep the same unique name, so each singleton is cloned at most once per generator.
            if (!memberCache.TryGetValue(member.UniqueName, out Member cached)) {
                Member result = (Member)member.Clone();
                SetCaptionOverride(result);
                memberCache[member.UniqueName] = result;
                member = result;
            } else {
                member = cached;
            }
            return member;
        }

        /// <summary>
        /// Set the caption override in the member to the caption in the report spec, if it defines one.
        /// </summary>
        /// <param name="member">Member to update.</param>
        private void SetCaptionOverride(Member member) {
            Member selectionMember = member.SelectionMember();
            // Overrides are matched on the selection member, not the row member itself, so clones
            // and data members share the caption of their selection counterpart.
            if (reportSpec.ElementCaptionsBySelectionMember.TryGetValue(selectionMember, out ElementCaption caption)) {
                member.SetCaptionOverride(caption.Caption);
            }
        }

        /// <summary>
        /// Generate a key for our member cache so we minimize the number of member instances.
        /// </summary>
        /// <param name="aliases">The aliases to use.</param>
        /// <param name="row">The data row from feed.</param>
        /// <param name="dataDimension">The dimension in question.</param>
        /// <returns>The unique name to use in our private member cache.</returns>
        private string GenerateDataDimensionUniqueName(Dictionary<OlapElement, string> aliases, DataRow row, DataDimension dataDimension) {
            string fullmemberUniqueName;
            if (aliases.TryGetValue(dataDimension.CodeAttributeDimension, out string alias)) {
                // The code value is not date-stripped here, unlike the key columns and the
                // attribute path. A DateTime code with a time part gives a different cache key
                // from the stored member's code.
                var codeValue = new Variant(row[alias]);
                //  Create the list through enumerables made of KeyColumns so we can pass it to the unique name generator.
                var keyColumnValues = new List<Variant>();
                foreach (ColumnAttributeDimension keyDimension in dataDimension.KeyColumns) {
                    if (keyDimension == null) {
                        throw new CatalogException("Dimension " + dataDimension.UniqueName + " has a KeyColumn which cannot be found.  Check the catalog to ensure the Key Columns for the data dimension is a valid database column.");
                    }

                    if (aliases.TryGetValue(keyDimension, out string keyAlias)) {
                        object keyColumn = row[keyAlias];
                        keyColumn = StripTimeFromDateIfNecessary(keyDimension, keyColumn);
                        Variant keyColumnValue = new Variant(keyColumn);
                        keyColumnValues.Add(keyColumnValue);
                    } else {
                        // A key column that is catalogued but not selected is a hard error,
                        // whereas a missing code alias falls back to the placeholder.
                        throw new CatalogException("Dimension " + dataDimension.UniqueName + " has a KeyColumn which cannot be found in the query result.  Check the catalog to ensure the Key Columns for the data dimension are valid database columns.");
                    }
                }

                fullmemberUniqueName = dataDimension.CreateChildUniqueName(codeValue, keyColumnValues.AsEnumerable());
            } else {
                // Null when the dimension has no placeholder, which makes
                // CreateRegularDataDimensionMember return null.
                fullmemberUniqueName = dataDimension.PlaceholderMember?.UniqueName;
            }
            return fullmemberUniqueName;
        }

        /// <summary>
        /// Strip time from date if necessary.  Just strip the time from the date if the query doesn't do it.  We could read the column, parse into datetime and then mark data type to date,
        /// however it's better to do this determination in a central location.
        /// </summary>
        /// <param name="dimension">Dimension having its Variant type checked.</param>
        /// <param name="codeValue">Code value in query used to determine if the dimension is a specific date.</param>
        /// <returns>Either the stripped de-timed code value if it's a date, or the unchanged code value otherwise.</returns>
        private object StripTimeFromDateIfNecessary(Dimension dimension, object codeValue) {
            object result = codeValue;
            // Only DateTime values in Date-typed dimensions are truncated. For example, 2020-03-05
            // 14:30 becomes 2020-03-05 00:00, so rows from the same day share one member.
            if (!timeComponentsStrippedInQuery && dimension.VariantType == VariantType.Date && codeValue is DateTime) {
                result = ((DateTime)codeValue).Date;
            }
            return result;
        }

        /// <summary>
        /// Add a member to the row results (tuple down members and tuple label elements)
        /// </summary>
        /// <param name="downDimensionIndices">Index into down results for this dimension.</param>
        /// <param name="downMembers">Array of down result members to be updated.</param>
        /// <param name="labelElements">List of members to be updated.</param>
        /// <param name="dimension">Dimension that knows where to store in results.</param>
        /// <param name="member">Member to store.</param>
        private static void AddMemberToRowResults(Dictionary<Dimension, int> downDimensionIndices, Member[] downMembers,
                                                  TypedOlapTuple<Member> labelElements, Dimension dimension, Member member) {
            // Null members are skipped entirely. Dimensions not on the down axis are still added
            // to labelElements for calculations and filtering.
            if (member != null) {
                if (downDimensionIndices.TryGetValue(dimension, out int index)) {
                    downMembers[index] = member;
                }
                labelElements.Add(member);
            }
        }

        /// <summary>
        /// Process a normal or regular column dimension.  This means one associated with a 1-way data source which requires only one query (versus-
        /// lookup dimensions which require more than one.
        /// </summary>
        /// <param name="aliases">Aliases to locate the result column from the dimension.</param>
        /// <param name="downDimensionIndices">Map of dimension to down location in target arrays.</param>
        /// <param name="row">Data row returned from the query result.</param>
        /// <param name="downMembers">Target down members list.</param>
        /// <param name="labelElements">Target label elements list.</param>
        /// <param name="dimension">The dimension being processed.</param>
        private void ProcessNormalDimension(Dictionary<OlapElement, string> aliases, Dictionary<Dimension, int> downDimensionIndices, DataRow row,
                                            Member[] downMembers, TypedOlapTuple<Member> labelElements, Dimension dimension) {
            Member member = CreateMember(aliases, row, dimension);
            AddMemberToRowResults(downDimensionIndices, downMembers, labelElements, dimension, member);
        }

        /// <summary>
        /// Process a bucketting dimension for the given row.  A bucketting dimension tracks 2 values (the code, not the caption) and there is a range
        /// relationship.  The dimension in the query should give us three columns: bucket, low, high.  The low and high columns constrain the bucket and
        /// can only be one bucket at a time.  If the value exceeds a bucket, we ignore it.
        /// 
        /// It also means we have to modify the selection of the query to ensure that the selected bucket low and high are included.
        /// This change happens in the mackage generator.  Anyway, once we have the columns, create the element in the dimension where the low/high range
        /// applies.
        /// 
        /// If no bucket is found, return a NullMember and move on.
        /// </summary>
        /// <param name="aliases">List of column aliases for this generated query.</param>
        /// <param name="downDimensionIndices">Map of dimension to down location in passed in arrays.</param>
        /// <param name="row">The data row being processed.</param>
        /// <param name="downMembers">Target array of down elements to be updated.</param>
        /// <param name="labelElements">Target tuple to be updated.</param>
        /// <param name="bucketingDimension">The bucket dimension being processed.</param>
        /// <returns>True if the tuple should be included in the result.</returns>
        private bool ProcessBucketingDimension(Dictionary<OlapElement, string> aliases, Dictionary<Dimension, int> downDimensionIndices, DataRow row,
                                               Member[] downMembers, TypedOlapTuple<Member> labelElements, BucketingDimension bucketingDimension) {
            bool result = true;
            // Only the first related dimension drives the bucket. Any further related dimensions
            // are ignored.
            Member value = CreateMember(aliases, row, bucketingDimension.RelatedDimensions.First());
            TypedOlapTuple<Member> relatedMembers = new TypedOlapTuple<Member>() { value };
            ISelectionHasSelectedMembers selection = reportSpec.Selections.OfType<ISelectionHasSelectedMembers>().FirstOrDefault(s => s.ContainsDimension(bucketingDimension));
            Member bucketMember = bucketingDimension.GetBucketingMember(relatedMembers);
            if (bucketMember == null) {
                // A value outside every range becomes the bucketing NullMember instead of dropping
                // the row, unless the selection below rejects it.
                bucketMember = NullMember.Get(bucketingDimension);
            }

            if (selection != null) {
                // The first selection that covers this dimension decides inclusion. If no
                // selection covers it, every row is kept.
                result = selection.Contains(bucketMember, RelatedMemberVariableComparison.Both);
            }

            if (result) {
                AddMemberToRowResults(downDimensionIndices, downMembers, labelElements, bucketingDimension, bucketMember);
            }

            return result;
        }

        /// <summary>
        /// Process a lookup dimension.  A lookup dimension is not defined by the catalog.  It is an attribute of a better defined dimension, but can be based on a 1-way lookup table.
        /// There is a related data dimension that is also loaded from the same lookup table.  In this manner, we have an element from the related dimension and an element from the
        /// related data dimension, and the lookup column is another element in the resulting member list.
        /// 
        /// Note that the lookup dimensions are stored by their related dimension in the generated query.
        /// </summary>
        /// <param name="generatedQuery">The active generated query.</param>
        /// <param name="aliases">Current aliases to locate truth in the result row.</param>
        /// <param name="row">The current result row being processed.</param>
        /// <param name="downDimensionIndices">Map of Dimension to target location in target down array.</param>
        /// <param name="downMembers">Target array of Member elements to be updated.</param>
        /// <param name="labelElements">Target tuple to be updated if this tuple is to be included.</param>
        /// <param name="lookupDimension">The lookup dimension, if the grid column was this in the first place, or null.</param>
        /// <param name="lookupAttributeDimension">The lookup attribute dimension, if the grid column was an attribute dimension of the lookup dimension, else null.</param>
        private void ProcessLookupDimension(GeneratedQuery generatedQuery, Dictionary<OlapElement, string> aliases, DataRow row, Dictionary<Dimension, int> downDimensionIndices,
                                             Member[] downMembers, TypedOlapTuple<Member> labelElements, LookupDimension lookupDimension, LookupAttributeDimension lookupAttributeDimension) {
            //  If we have a lookup attribute dimension, we really need to store and find the lookup dimension, because that's how the join columns are stored.
            Dimension gridDimension = lookupDimension;
            if (lookupAttributeDimension != null) {
                // The join is recorded against the parent lookup dimension, but the member is
                // stored under the attribute dimension shown in the grid.
                lookupDimension = (LookupDimension)lookupAttributeDimension.ParentDimension;
                gridDimension = lookupAttributeDimension;
            }

            //  Read the value of the dimension
            if (generatedQuery.QueryProperties.LookupDimensions.TryGetValue(lookupDimension, out ColumnAttributeDimension relatedDimension)) {
                //  We really want to use the scope here.  That's the metadata behind the lookup dimension and the related dimension.
                Member attributeMember = CreateMember(aliases, row, relatedDimension);
                Member lookupMember;

                if (attributeMember == null || attributeMember is NullMember) {
                    //  Check the members for this dimension and get either the null member or create a new one.
                    lookupMember = CloneSpecialMemberAndSetCaption(NullMember.Get(gridDimension));
                } else {
                    //  Get the right member for this value.
                    //  Create an element of this value and go find it.
                    DimensionMember member = lookupDimension.GetMemberByCodeValue(attributeMember.CodeValue);

                    lookupMember = member;
                    if (lookupAttributeDimension != null) {
                        lookupMember = member.AttributeValue(lookupAttributeDimension);
                    }
                    SetCaptionOverride(lookupMember);
                }
                AddMemberToRowResults(downDimensionIndices, downMembers, labelElements, gridDimension, lookupMember);
            }
        }

        /// <summary>
        /// Process a calculated dimension.  Collect values via calculations, and convert them the best we can.  The calculated dimensions
        /// are ordered so we can reference them in the expressions and always have valid results.
        /// 
        /// Convert to best type via Convert.XXX, discover type for literals, via TryParse.  Generate appropriate member from value.
        /// 
        /// Evaluates WITHIN loop per the catalog.
        /// 
        /// Also, the calculated dimensions can be leveled.  Which means the order can be child followed by parent.  The
        /// calculated dimensions are ordered as such, and the leveled expressions in each calculated dimension generate multiple
        /// elements in each labeleElements.  Which means we need to do a batched approach processing the calculated dimensions, then
        /// the others.
        /// </summary>
        /// <param name="calculatedDimension">The calculated dimension in question.</param>
        /// <param name="downDimensionIndices">Mapping of dimension to index in the down members.</param>
        /// <param name="downMembers">The down members.</param>
        /// <param name="labelElements">The tuple elements to be updated.</param>
        /// <returns>True if this member should be included.</returns>
        private bool ProcessCalculatedDimensionInRow(CalculatedDimension calculatedDimension, Dictionary<Dimension, int> downDimensionIndices, Member[] downMembers,
                                                      TypedOlapTuple<Member> labelElements) {
            CalculationProcessor processor;

            //  Pass 1:  Process all calculated dimensions
            if (!reportSpec.CalculationProcessors.TryGetValue(calculatedDimension.UniqueName, out processor)) {
                throw new InvalidOperationException("Missing a calculation expression processor for calculated dimension " + calculatedDimension.UniqueName);
            }

            bool result = true;

            //  Accumulate the run time, we don't need an exact amount, but a close one, via stopwatch.
            Stopwatch stopwatch = Stopwatch.StartNew();
            // Evaluate sees only the members added so far in this row, which is why column
            // dimensions and earlier calculated dimensions must already be in labelElements.
            Variant variantResult = processor.Evaluate(calculatedDimension, labelElements, out CalculationError error);
            if (error != null) {
                // An error is recorded once per evaluating row, so one faulty expression can add
                // many statistics in a single fill.
                statistics.Add(new CalculationErrorStatistic { ExecutionPass = CalculationErrorStatistic.CalculationPass.Dimensions, CalculationUniqueName = calculatedDimension.UniqueName, Error = error });
            }

            Member member;
            if (variantResult.HasError) {
                member = ErrorMember.Get(calculatedDimension, error);
            } else if (variantResult.HasValue) {
                // Only string results are checked for the special members. Whitespace-only strings
                // become EmptyStringMember and a lone "*" becomes AsteriskMember.
                string value = variantResult.DataType == VariantType.String ? (string)variantResult.Value() : null;
                if (value != null && string.IsNullOrWhiteSpace(value)) {
                    member = EmptyStringMember.Get(calculatedDimension);
                } else if (value == "*") {
                    member = AsteriskMember.Get(calculatedDimension);
                } else {
                    // The value is passed as both code and caption, so the member caption is the
                    // computed value itself.
                    member = calculatedDimension.CreateNonDatabaseMember(variantResult, variantResult);
                }
            } else {
                member = NullMember.Get(calculatedDimension);
            }

            //  Include the member if it's in the report.
            ISelectionHasSelectedMembers selection = reportSpec.Selections.OfType<ISelectionHasSelectedMembers>().FirstOrDefault(s => s.ContainsDimension(calculatedDimension));
            if (selection != null) {
                // Filtering applies after evaluation. An excluded value still costs its evaluation
                // time and leaves no member in the row.
                result = selection.Contains(member, RelatedMemberVariableComparison.Both);
            }
            if (result) {
                SetCaptionOverride(member);
                AddMemberToRowResults(downDimensionIndices, downMembers, labelElements, calculatedDimension, member);
            }

            stopwatch.Stop();

            // Adds to the running total so a calculated dimension evaluated on many rows reports
            // the sum of its time. The indexer read throws if the name was not seeded by
            // PrepareForCalculatedDimensionStatistics, but any name that got past the processor
            // lookup above is seeded there.
            calcDimElapsed[calculatedDimension.UniqueName] = calcDimElapsed[calculatedDimension.UniqueName].Add(stopwatch.Elapsed);
            return result;
        }

        #region Adding tuples
        /// <summary>
        /// For each measure in the query result (selected measures), add a tuple.
        /// </summary>
        /// <param name="tupleCache">Tuple cache being filled.</param>
        /// <param name="result">Accumulated result count, we'll add as the the calculated dimensions are processed.</param>
        /// <param name="aliases">Dictionary of OlapElement to string:  each query column has an alias.</param>
        /// <param name="selectedMeasures">The measures that were selected to query.</param>
        /// <param name="row">The row of data returned from the query.</param>
        /// <param name="labelElements">The related tuple so far.</param>
        /// <returns>The added count.</returns>
        private int AddTupleForEachMeasure(ITupleCache tupleCache, int result, Dictionary<OlapElement, string> aliases, IEnumerable<MeasureMember> selectedMeasures, DataRow row, TypedOlapTuple<Member> labelElements) {
            foreach (var measure in selectedMeasures) {
                // A measure whose column is absent from this table adds no cell and does not
                // count.
                if (aliases.TryGetValue(measure, out string alias) && row.Table.Columns.Contains(alias)) {
                    string fullmemberUniqueName = measure.UniqueName;
                    if (!memberCache.TryGetValue(fullmemberUniqueName, out Member memberMember)) {
                        // The measure is cloned once per generator so its caption override does
                        // not change the shared catalog measure.
                        memberMember = (Member)measure.Clone();
                        SetCaptionOverride(memberMember);
                        memberCache[fullmemberUniqueName] = memberMember;
                    }
                    Variant value = new Variant(row[alias]);
                    //  Create a copy of the down tuple, the tuple order can be variable, and cache it per tuple
                    TypedOlapTuple<Member> tuple = new TypedOlapTuple<Member>();
                    // Every cell gets its own tuple copy, because labelElements is shared by all
                    // measures of the row.
                    tuple.AddRange(labelElements);
                    tuple.Add(memberMember);
                    TupleValue cellTuple = new TupleValue(tuple, value);
                    tupleCache.Add(cellTuple, false);   // Secondary result from lookup dimension
                    result++;
                }
            }

            return result;
        }
        #endregion

        #region Calculated Dimension Statistics
        /// <summary>
        /// Prepare for calculated dimension statistic collection.  We need a stopwatch inside each calculated dimension, and this is a collection
        /// of all calculation processors so add up the statistics just for dimension processing.
        /// </summary>
        private void PrepareForCalculatedDimensionStatistics() {
            // Rebuilt on every Fill, so timings cover only the current fill and are not carried
            // over.
            calcDimElapsed = new Dictionary<string, TimeSpan>();
            foreach (string uniqueName in reportSpec.CalculationProcessors.Keys) {
                calcDimElapsed[uniqueName] = TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Dump the statistics recorded during processing.
        /// </summary>
        private void RecordCalculationStatistics() {
            foreach (KeyValuePair<string, TimeSpan> pair in calcDimElapsed) {
                statistics.Add(new CalculationStatistic {
                    CalculationUniqueName = pair.Key,
                    Elapsed = pair.Value,
                    TuplesAddedCount = 0,
                    ExecutionPass = CalculationStatistic.CalculationPass.First
                });
            }
        }
        #endregion
    }
}
