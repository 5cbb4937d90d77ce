/*
 * Builds bill-of-materials hierarchies from Epicor part tables, reading them either through a
 * database provider or through the Epicor service layer. Import first loads the top-level part
 * revisions that match the arguments. It then walks each part's materials depth-first, running one
 * parameterised query per part, filtering component revisions by the chosen option and keeping the
 * newest revision for each material sequence. Every part goes into a shared HierarchyData, keyed
 * by a string that includes its parent and grandparent, and parent links are used to stop cycles.
 * Each top-level part then becomes its own hierarchy, whose nodes carry cumulative required
 * quantities, scrap values and leaf flags.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Connections;
using QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Epicor;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Engine.DataProviders;
using QuasaRia.Core.Engine.DataProviders.ApiDataProviders.EpicorServiceLayer;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders;
using QuasaRia.Core.ERP.Generic.Hierarchies;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Data;
using QuasaRia.Core.Olap.Exceptions;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;

namespace QuasaRia.Core.ERP.Epicor.Hierarchies 
{
    public abstract class EpicorBillOfMaterialsHierarchyImporter : BillOfMaterialsHierarchyImporter
    {
        /// <summary>
        /// Working state for one Import call: filled by GetData and then read by Import and
        /// RecursivelyBuildTree.
        /// </summary>
        private class HierarchyData
        {
            /// <summary>
            /// One entry per row returned by the top-level query; each entry becomes the root of a
            /// separate hierarchy.
            /// </summary>
            public List<Part> RootNodes { get; } = new List<Part>();
            /// <summary>
            /// Holds every part reached by either query stage, so a repeated UniqueKey reuses the
            /// stored instance instead of adding a second one.
            /// </summary>
            public Dictionary<string, Part> PartsByUniqueKey { get; } = new Dictionary<string, Part>();
        }

        /// <summary>
        /// One bill-of-materials line at its place in the tree. Equality compares only company,
        /// part and revision, while UniqueKey also includes the parent chain and the sequence
        /// number.
        /// </summary>
        [DebuggerDisplay("{UniqueKey}")]
        private class Part
        {
            /// <summary>
            /// Both lists are filled only through AddChild, which keeps the two directions in step.
            /// </summary>
            public List<Part> ChildParts { get; private set; } = new List<Part>();
            public List<Part> ParentParts { get; private set; } = new List<Part>();

            /// <summary>
            /// Joins company, parent part, parent revision, parent sequence, then the part's own
            /// number, revision and sequence; blank entries are skipped. A root part P100 revision
            /// A in company C1 gives "C1, Root, Root, 0, P100, A, 0".
            /// </summary>
            public string UniqueKey
            {
                get
                {
                    return (new[] { Company, ParentPartNum, ParentPartRevisionNum, ParentPartMtlSeq.ToString(), PartNum, RevisionNum, MtlSeq.ToString() })
                        .JoinNonNullOrWhitespace(", ");
                }
            }

            /// <summary>
            /// Has the same shape as UniqueKey, moved up one generation, so it equals the parent
            /// Part's UniqueKey. This works because ExtractMaterialPartFromRow copies the parent's
            /// fields into the parent and grandparent slots.
            /// </summary>
            public string ParentUniqueKey
            {
                get
                {
                    return (new[] { Company, GrandParentPartNum, GrandParentPartRevisionNum, GrandParentPartMtlSeq.ToString(), ParentPartNum, ParentPartRevisionNum, ParentPartMtlSeq.ToString() })
                        .JoinNonNullOrWhitespace(", ");
                }
            }

            /// <summary>
            /// Root parts hold the "Root" placeholder here, so this is also true for them.
            /// </summary>
            public bool HasParent { get { return !string.IsNullOrWhiteSpace(ParentPartNum); } }

            public string Company { get; set; }
            public string PartNum { get; set; }
            public string RevisionNum { get; set; }
            public int MtlSeq { get; set; }
            public string PartDescription { get; set; }

            /// <summary>
            /// For material parts these fields are copied from the parent Part; for top-level parts
            /// they hold "Root" and 0.
            /// </summary>
            public string ParentPartNum { get; set; }
            public string ParentPartRevisionNum { get; set; }
            public int ParentPartMtlSeq { get; set; }
            public string GrandParentPartNum { get; set; }
            public string GrandParentPartRevisionNum { get; set; }
            public int GrandParentPartMtlSeq { get; set; }

            /// <summary>
            /// QtyPer is the quantity per unit of the parent; it stays 0 when the column is null,
            /// which makes every cumulative quantity below it 0.
            /// </summary>
            public decimal QtyPer { get; set; }
            public string EstScrapType { get; set; }
            public decimal EstScrap { get; set; }
            public bool Approved { get; set; }
            /// <summary>
            /// Both dates fall back to DateTime.MaxValue when the column is null, so such revisions
            /// sort as newest and pass the "before parent" filters only when the parent's date is
            /// also the maximum.
            /// </summary>
            public DateTime ApprovedDate { get; set; }
            public DateTime EffectiveDate { get; set; }

            /// <summary>
            /// Links in both directions; HasParentPart depends on ParentParts being kept up to date
            /// here.
            /// </summary>
            public void AddChild(Part part)
            {
                part.ParentParts.Add(this);
                ChildParts.Add(part);
            }

            /// <summary>
            /// Returns true when this part equals the argument or when any ancestor, found by
            /// recursing through ParentParts, equals it. Because Equals ignores MtlSeq, the same
            /// part and revision at a different sequence also counts as a match.
            /// </summary>
            public bool HasParentPart(Part part)
            {
                var found = part.Equals(this);
                for(var i = 0; !found && i < ParentParts.Count; i++)
                {
                    var parent = ParentParts[i];

                    found = parent.Equals(part);

                    if (!found)
                    {
                        found = parent.HasParentPart(part);
                    }
                }

                return found;
            }

            /// <summary>
            /// Value equality on company, part number and revision only, so two lines of the same
            /// revision under different parents are equal.
            /// </summary>
            public override bool Equals(object obj)
            {
                // If parameter is null or of another type, return false.
                if (obj == null || GetType() != obj.GetType())
                {
                    return false;
                }

                var p = obj as Part;

                // Return true if the fields match:
                return (Company == p.Company) && (PartNum == p.PartNum) && (RevisionNum== p.RevisionNum);
            }

            /// <summary>
            /// Hashes the same three fields that Equals compares, keeping the two consistent.
            /// </summary>
            public override int GetHashCode()
            {
                return HashCodeGenerator.Generate(new[] { Company, PartNum, RevisionNum }, 1);
            }
        }

        /// <summary>
        /// Prefix put before every table name in the generated queries, for example
        /// "{Schema}.PartRev".
        /// </summary>
        protected abstract string Schema { get; }

        public override string FilterControlDimensionName => "[Part]";

        /// <summary>
        /// Builds Epicor-specific arguments and fills their parameters from the report and
        /// dimension.
        /// </summary>
        public override HierarchyImportArguments CreateImportArguments(Dimension dimension, OlapReport report, HierarchyImporterSetting hierarchyImporterSetting)
        {
            var result = new EpicorBillOfMaterialsHierarchyImportArguments(hierarchyImporterSetting);
            result.UpdateParameters(report, dimension);
            return result;
        }

        /// <summary>
        /// Loads all the part data once and then builds one hierarchy per top-level row. Several
        /// hierarchies can be returned, for example when no company filter is set and the part
        /// exists in more than one company.
        /// </summary>
        public override IEnumerable<Hierarchy> Import(Dimension dimension, IDataProvider dataProvider, HierarchyImportArguments args)
        {
            var uniqueNameCounter = 1;
            Contract.RequiresNotNull(dimension, "dimension");
            Contract.RequiresNotNull(dataProvider, "dataProvider");
            // The cast throws if the caller passes arguments that were not made by
            // CreateImportArguments.
            var importArgs = (EpicorBillOfMaterialsHierarchyImportArguments)args;

            // An empty part number marks arguments saved before this field existed, so the report
            // is asked to be updated instead of running an unfiltered query.
            if (string.IsNullOrEmpty(importArgs.PartNum))
            {
                throw new ReportNeedsUpdateException(@"Please import a new sample BoM into this report via the Hierarchy Dialog, to upgrade the report and then save it.
Drilling to this report will then work.");
            }

            Contract.RequiresNotNullOrEmpty(importArgs.PartNum, "PartNum");
            // The Specific option adds a revision filter to the SQL, so it needs a revision
            // number.
            if (importArgs.TopLevelRevisionOptions == BillOfMaterialsRevisionOptions.Specific)
            {
                Contract.RequiresNotNullOrEmpty(importArgs.RevisionNumber, "Revision options is currently a specific revision number however a revision number has not been provided.");
            }

            var result = new List<Hierarchy>();
            var data = new HierarchyData();
            // Must run before the loop, because both RootNodes and PartsByUniqueKey are filled
            // here.
            GetData(dataProvider, data, importArgs);
            var hierarchyDimension = (DataDimension)dimension;
            foreach(var rootPart in data.RootNodes)
            {
                // Each hierarchy gets its own copy of the arguments, so setting DataProvider below
                // does not touch the shared instance.
                var clonedArgs = (EpicorBillOfMaterialsHierarchyImportArguments)importArgs.Clone();
                // For example "C1 - P100 - A"; CreateChildUniqueName turns it into a name under
                // the dimension.
                var hierarchyUniqueName = rootPart.Company + " - " + rootPart.PartNum + " - " + rootPart.RevisionNum;
                var hierarchy = new EpicorBillOfMaterialsHierarchy(dimension)
                {
                    UniqueName = dimension.CreateChildUniqueName(hierarchyUniqueName),
                    ImportArguments = clonedArgs,
                    ParentFirst = true,
                    DefaultExpandCollapseBehavior = DefaultExpandCollapseBehavior.Expanded,
                };

                hierarchy.AddLevelOneFormat();
                hierarchy.ImportArguments.DataProvider = dataProvider;

                // Looks up the stored instance for this key, which GetTopLevelParts stored under
                // the same key as the RootNodes entry.
                var part = data.PartsByUniqueKey[rootPart.UniqueKey];

                // uniqueNameCounter is 1 and is passed as the root's required quantity, the same
                // starting amount as the 1M multiplier below.
                var rootEntity = CreateNode(
                        part,
                        uniqueNameCounter,
                        hierarchy,
                        hierarchyDimension);

                hierarchy.AddRootNode(rootEntity);
                RecursivelyBuildTree(rootEntity, rootPart, 1M, data, hierarchy, hierarchyDimension);
                // Aggregation is set only after the whole tree exists, so it covers every node.
                hierarchy.RecursivelyUpdateNodeAggregation(importArgs.AggregationOperator);
                result.Add(hierarchy);
            }

            return result;
        }

        /// <summary>
        /// Returns null when the dimension has no key column whose unique name ends in the
        /// bracketed name, for example "[MtlSeq]"; CreateNode then drops that key.
        /// </summary>
        private AttributeMember CreateKeyMember(string attributeName, string attributeValue, DataDimension hierarchyDimension)
        {
            AttributeMember result = null;
            attributeName = NameUtils.EnsureSquareBrackets(attributeName);
            var valueAttributeDimension = hierarchyDimension.KeyColumns.FirstOrDefault(m => m.UniqueName.EndsWith(attributeName));

            if (valueAttributeDimension != null)
            {
                result = valueAttributeDimension.CreateMember(new Variant(attributeValue));
            }

            return result;
        }

        /// <summary>
        /// Depth-first over the linked Part graph: each child's required quantity is the parent's
        /// quantity times the child's QtyPer. A part reached through two parents gets a separate
        /// node under each one.
        /// </summary>
        private void RecursivelyBuildTree(ParentChildNode parentNode, Part part, decimal requiredQty, HierarchyData data, EpicorBillOfMaterialsHierarchy hierarchy, DataDimension hierarchyDimension)
        {
            foreach(var childPart in part.ChildParts)
            {
                // Uses the stored instance for the key to get quantities and descriptions, while
                // the recursion follows childPart's own links.
                var lastPart = data.PartsByUniqueKey[childPart.UniqueKey];
                // For example, root 1 × child QtyPer 2 = 2, then × grandchild QtyPer 3 = 6.
                var totalRequiredQty = requiredQty * lastPart.QtyPer;
                var node = CreateNode(lastPart, totalRequiredQty, hierarchy, hierarchyDimension);
                parentNode.AddChild(node);
                RecursivelyBuildTree(node, childPart, totalRequiredQty, data, hierarchy, hierarchyDimension);
            }
        }

        /// <summary>
        /// Builds an aggregation node with its member: key attributes from the part's identifying
        /// fields, and properties for quantity per, required quantity, leaf flag and scrap data.
        /// </summary>
        private ParentChildNode CreateNode(Part materialPart, decimal? totalRequiredQty, EpicorBillOfMaterialsHierarchy hierarchy, DataDimension hierarchyDimension)
        {
            var node = new ParentChildNode()
            {
                NodeType = HierarchyNodeType.Aggregation,
                AggregationOperator = HierarchyAggregation.Plus
            };

            node.SetHierarchy(hierarchy);

            var companyKeyAttributeMember = CreateKeyMember("Company", materialPart.Company, hierarchyDimension);
            // The PartNum key takes the parent part number, while MtlPartNum below takes the
            // part's own number.
            var partNumKeyAttributeMember = CreateKeyMember("PartNum", materialPart.ParentPartNum ?? "", hierarchyDimension);
            var revisionNumKeyAttributeMember = CreateKeyMember("RevisionNum", materialPart.RevisionNum ?? "", hierarchyDimension);
            var mtlPartNumKeyAttributeMember = CreateKeyMember("MtlPartNum", materialPart.PartNum, hierarchyDimension);
            var mtlSeqKeyAttributeMember = CreateKeyMember("MtlSeq", materialPart.MtlSeq.ToString(), hierarchyDimension);

            var properties = new List<AttributeMember>();

            var qtyPerValueAttributeMember = hierarchy.QtyPerDimension.CreateMember(new Variant(materialPart.QtyPer));
            properties.Add(qtyPerValueAttributeMember);

            // Both callers in this class pass a value, so the required-quantity property is always
            // added here.
            if (totalRequiredQty != null)
            {
                var qtyRequiredValueAttributeMember = hierarchy.QuantityRequiredDimension.CreateMember(new Variant(totalRequiredQty));
                properties.Add(qtyRequiredValueAttributeMember);
            }

            // Reads the Part graph, so a part whose children were all skipped as cycles or
            // filtered out is still a leaf.
            var isLeaf = !materialPart.ChildParts.Any();
            var isLeafAttributeMember = hierarchy.IsLeafDimension.CreateMember(new Variant(isLeaf));
            properties.Add(isLeafAttributeMember);

            // The scrap type property is left off when the value is blank, while EstScrap is
            // always added, even when it is 0.
            if (!string.IsNullOrWhiteSpace(materialPart.EstScrapType))
            {
                var scrapTypeValueAttributeMember = hierarchy.EstScrapTypeDimension.CreateMember(new Variant(materialPart.EstScrapType));
                properties.Add(scrapTypeValueAttributeMember);
            }

            var scrapValueAttributeMember = hierarchy.EstScrapDimension.CreateMember(new Variant(materialPart.EstScrap));
            properties.Add(scrapValueAttributeMember);

            var keyAttributes = new[] { companyKeyAttributeMember, partNumKeyAttributeMember, revisionNumKeyAttributeMember, mtlPartNumKeyAttributeMember, mtlSeqKeyAttributeMember };
            // For a root part this gives, for example, "C1|Root|Root|P100|0", and the caption "0 -
            // P100 - Widget".
            var uniqueName = $"{materialPart.Company}|{materialPart.ParentPartNum}|{materialPart.ParentPartRevisionNum}|{materialPart.PartNum}|{materialPart.MtlSeq}";
            var caption = $"{materialPart.MtlSeq} - {materialPart.PartNum} - {materialPart.PartDescription}";
            // Keys that CreateKeyMember could not resolve (null) are dropped instead of being
            // passed on.
            var partMember = hierarchyDimension.CreateMember(new Variant(uniqueName), new Variant(caption), keyAttributes.Where(kv => kv != null), properties);
            node.SetMember(partMember);
            return node;
        }

        #region SQL, Query Params, DataProvider specific code

        #region Hierarchy Data

        /// <summary>
        /// Loads the top-level parts, then the whole material tree below them. For the service
        /// layer one BAQ object is built from the query and reused for every parent part, then
        /// disposed after the recursion. Database providers run the SQL text directly each time.
        /// </summary>
        private void GetData(IDataProvider dataProvider, HierarchyData data, EpicorBillOfMaterialsHierarchyImportArguments importArgs)
        {
            GetTopLevelParts(dataProvider, data, importArgs);

            EpicorParameterisedDataTableBAQ epicorParamQuery = null;
            var query = GetParameterisedMaterialPartsQuery();

            // The BAQ is needed only when the provider is not a database provider; any other
            // provider type is rejected here before any material query runs.
            if (!(dataProvider is DatabaseDataProvider))
            {
                var epicorDataProvider = dataProvider as EpicorServiceLayerDataProvider;

                if (epicorDataProvider != null)
                {
                    epicorParamQuery = epicorDataProvider.CreateParameterisedDataTableBAQ(query, new Table(Schema, "PartMtl"));
                }
                else
                {
                    throw new NotImplementedException("Unknown data provider: " + dataProvider.GetType().FullName);
                }
            }

            // Starts from every root at once; the same query text and BAQ are passed down through
            // all levels.
            GetMaterialPartsRecursive(dataProvider, data, data.RootNodes, importArgs, query, epicorParamQuery);

            if (!(dataProvider is DatabaseDataProvider))
            {
                if (dataProvider is EpicorServiceLayerDataProvider)
                {
                    epicorParamQuery.Dispose();
                }
                else
                {
                    throw new NotImplementedException("Unknown data provider: " + dataProvider.GetType().FullName);
                }
            }
        }

        /// <summary>
        /// Runs the top-level query and stores each row as a root part, both in RootNodes and under
        /// its UniqueKey.
        /// </summary>
        private void GetTopLevelParts(IDataProvider dataProvider, HierarchyData data, EpicorBillOfMaterialsHierarchyImportArguments importArgs)
        {
            var queryParams = new QueryParameterCollection(dataProvider.DataSource);
            var query = GetTopLevelPartQuery(importArgs, queryParams);
            DataTable mainDataTable = null;

            if (dataProvider is DatabaseDataProvider dbProvider)
            {
                mainDataTable = dbProvider.ExecuteQuery(query, queryParams, CancellationToken.None);
            }
            else if (dataProvider is EpicorServiceLayerDataProvider epicorProvider)
            {
                mainDataTable = epicorProvider.ExecuteQuery(query, queryParams, CancellationToken.None, new Table(Schema, "PartRev"));
            }
            else
            {
                throw new NotImplementedException("Unknown data provider: " + dataProvider.GetType().FullName);
            }

            // A key that repeats overwrites the dictionary entry, but each row is still added to
            // RootNodes.
            foreach (DataRow row in mainDataTable?.Rows)
            {
                var part = ExtractPartFromRow(row);
                data.PartsByUniqueKey[part.UniqueKey] = part;
                data.RootNodes.Add(part);
            }
        }

        /// <summary>
        /// Selects part revisions for one part number that have no alternate method and whose part
        /// type is 'M' or 'K'. Company and revision filters are added only when they apply.
        /// </summary>
        private string GetTopLevelPartQuery(EpicorBillOfMaterialsHierarchyImportArguments importArgs, QueryParameterCollection queryParams)
        {
            var sqlBuilder = new StringBuilder();
            sqlBuilder.AppendLine("select r.Company, r.PartNum, p.PartDescription, r.RevisionNum, r.Approved, r.ApprovedDate, r.EffectiveDate");
            sqlBuilder.AppendLine($"from {Schema}.PartRev r");
            sqlBuilder.AppendLine($"inner join {Schema}.Part p on r.Company = p.Company and r.PartNum = p.PartNum");

            var hasLastApprovedOption = importArgs.TopLevelRevisionOptions == BillOfMaterialsRevisionOptions.LastApproved;
            var hasLastRevisionOption = importArgs.TopLevelRevisionOptions == BillOfMaterialsRevisionOptions.Last;

            // Keeps revisions whose EffectiveDate equals the latest date for that company and
            // part, where LastApproved takes the latest date over approved revisions only.
            // Revisions that share that date all match.
            if (hasLastApprovedOption || hasLastRevisionOption)
            {
                sqlBuilder.AppendLine($"inner join(");
                sqlBuilder.AppendLine($"select max(r2.EffectiveDate) as MaxEffectiveDate, r2.Company, r2.PartNum");
                sqlBuilder.AppendLine($"from {Schema}.PartRev r2");

                if (hasLastApprovedOption)
                {
                    sqlBuilder.AppendLine($"where r2.Approved = 1");
                }

                sqlBuilder.AppendLine($"Group By r2.Company, r2.PartNum");
                sqlBuilder.AppendLine($")as mpr on r.Company = mpr.Company");
                sqlBuilder.AppendLine($"and r.PartNum = mpr.PartNum");
                sqlBuilder.AppendLine($"and r.EffectiveDate = mpr.MaxEffectiveDate");
            }

            // These pieces are appended without line breaks, and AddCompanyToQuery and
            // AddRevisionNumberToQuery add further "and" clauses to the same WHERE.
            sqlBuilder.Append("where r.AltMethod = ''");
            sqlBuilder.Append("and p.TypeCode in ('M', 'K')");
            sqlBuilder.Append("and r.PartNum = @partNum ");

            AddPartNumParameter(importArgs.PartNum, queryParams);
            // When no company is given, matching rows from every company come back.
            AddCompanyToQuery(importArgs.Company, queryParams, sqlBuilder);

            if (importArgs.TopLevelRevisionOptions == BillOfMaterialsRevisionOptions.Specific)
            {
                AddRevisionNumberToQuery(importArgs.RevisionNumber, queryParams, sqlBuilder);
            }

            sqlBuilder.AppendLine();
            return sqlBuilder.ToString();
        }

        /// <summary>
        /// For each parent, queries its material lines, filters and de-duplicates the revisions,
        /// links the results into the graph, and then recurses on only the parts that were new. An
        /// empty list ends the recursion.
        /// </summary>
        private void GetMaterialPartsRecursive(IDataProvider dataProvider, HierarchyData data, List<Part> parentParts, EpicorBillOfMaterialsHierarchyImportArguments importArgs
                                                            , string query, EpicorParameterisedDataTableBAQ epicorParamQuery)
        {
            if (parentParts.Any())
            {
                foreach (var parentPart in parentParts)
                {
                    // Each query needs a new parameter collection, because SetParams adds the same
                    // parameter names every time.
                    var queryParams = new QueryParameterCollection(dataProvider.DataSource);
                    SetParams(queryParams, parentPart);

                    DataTable dataTable = null;

                    if (dataProvider is DatabaseDataProvider dbprovider)
                    {
                        dataTable = dbprovider.ExecuteQuery(query, queryParams, CancellationToken.None);
                    }
                    else if (dataProvider is EpicorServiceLayerDataProvider)
                    {
                        // Reuses the BAQ built in GetData, so only the parameters change between
                        // calls.
                        dataTable = epicorParamQuery.RunQueryToDataTable(queryParams);
                    }
                    else
                    {
                        throw new NotImplementedException("Unknown data provider: " + dataProvider.GetType().FullName);
                    }

                    var childParts = new List<Part>();

                    // The query's left join gives one row per revision of each material part, so
                    // one material line can appear several times here.
                    foreach (DataRow row in dataTable.Rows)
                    {
                        childParts.Add(ExtractMaterialPartFromRow(row, parentPart));
                    }

                    IEnumerable<Part> foundParts = childParts;

                    // LastApprovedRevision keeps approved material revisions; the "before parent"
                    // options keep revisions effective no later than the parent's revision, and
                    // the last of them also requires approval.
                    switch (importArgs.ComponentRevisionOptions)
                    {
                        case BillOfMaterialsComponentRevisionOptions.LastApprovedRevision:
                            foundParts = foundParts.Where(mpd => mpd.Approved);
                            break;
                        case BillOfMaterialsComponentRevisionOptions.LastRevisionBeforeParentsRevision:
                            foundParts = foundParts.Where(mpd => mpd.EffectiveDate <= parentPart.EffectiveDate);
                            break;
                        case BillOfMaterialsComponentRevisionOptions.LastApprovedRevisionBeforeParentsRevision:
                            foundParts = foundParts.Where(mpd => mpd.Approved && mpd.EffectiveDate <= parentPart.EffectiveDate);
                            break;
                        default:
                            foundParts = foundParts.Where(mpd => mpd.ParentPartRevisionNum == parentPart.RevisionNum);
                            break;
                    }

                    var materialPartDatas = new List<Part>();
                    // Groups rows by sequence and part number with the newest effective date
                    // first, so the loop below meets the newest surviving revision of each
                    // material line first.
                    foundParts = foundParts.OrderBy(mpd => mpd.MtlSeq).ThenBy(mpd => mpd.PartNum).ThenByDescending(mpd => mpd.EffectiveDate);

                    Part lastMaterialPartData = null;
                    foreach (var materialPartData in foundParts)
                    {
                        // Passes the first row of each (MtlSeq, PartNum) group. Because of the
                        // descending sort, a later row in the group passes only when its date
                        // equals the previous row's, so revisions that share the newest date are
                        // all kept.
                        if (lastMaterialPartData == null || materialPartData.PartNum != lastMaterialPartData.PartNum || materialPartData.MtlSeq != lastMaterialPartData.MtlSeq || materialPartData.EffectiveDate >= lastMaterialPartData.EffectiveDate)
                        {
                            // Worked out before the insert below: a part is recursed into only
                            // when it has a revision and its key was not stored yet. Rows without
                            // a matching PartRev row have a blank revision and stay leaves.
                            var isMaterialNew = !string.IsNullOrWhiteSpace(materialPartData.RevisionNum) && !data.PartsByUniqueKey.ContainsKey(materialPartData.UniqueKey);
                            // An existing instance under the same key is reused, so children found
                            // earlier stay attached.
                            if (!data.PartsByUniqueKey.TryGetValue(materialPartData.UniqueKey, out var addedMtlPart))
                            {
                                addedMtlPart = materialPartData;
                                data.PartsByUniqueKey[materialPartData.UniqueKey] = materialPartData;
                            }

                            if (materialPartData.HasParent)
                            {
                                // Check to see if the current part is within parents tree.
                                var materialPartParent = data.PartsByUniqueKey[materialPartData.ParentUniqueKey];
                                // If this part already appears in the parent's ancestry, the fresh
                                // row instance, which has no children, is attached and not queued,
                                // so the cycle is not followed.
                                if (materialPartParent.HasParentPart(materialPartData))
                                {
                                    addedMtlPart = materialPartData;
                                    isMaterialNew = false;
                                }

                                materialPartParent.AddChild(addedMtlPart);
                            }

                            if (isMaterialNew)
                            {
                                materialPartDatas.Add(materialPartData);
                            }
                        }

                        lastMaterialPartData = materialPartData;
                    }

                    // Recursion happens per parent, so the tree is loaded depth-first, with one
                    // query per part that has a revision.
                    GetMaterialPartsRecursive(dataProvider, data, materialPartDatas, importArgs, query, epicorParamQuery);
                }
            }
        }

        /// <summary>
        /// Returns material lines of one parent revision together with every non-alternate revision
        /// of each material part, plus its description, dates, approval, quantity and scrap
        /// columns.
        /// </summary>
        private string GetParameterisedMaterialPartsQuery()
        {
            var sqlBuilder = new StringBuilder();
            sqlBuilder.AppendLine($"select m.Company, m.PartNum, m.RevisionNum, m.MtlSeq, p.PartDescription, r.EffectiveDate, r.Approved, r.ApprovedDate, m.MtlPartNum, r1.RevisionNum as MtlRevisionNum, ");
            sqlBuilder.AppendLine($"p1.PartDescription as MtlPartDescription, r1.EffectiveDate as MtlEffectiveDate, r1.Approved as MtlApproved, r1.ApprovedDate as MtlApprovedDate, m.QtyPer, m.EstScrapType, m.EstScrap ");
            sqlBuilder.AppendLine($"from {Schema}.PartMtl m");
            sqlBuilder.AppendLine($"inner join {Schema}.Part p on m.Company = p.Company and m.PartNum = p.PartNum");
            sqlBuilder.AppendLine($"inner join {Schema}.PartRev r on m.Company = r.Company and m.PartNum = r.PartNum and m.RevisionNum = r.RevisionNum");
            sqlBuilder.AppendLine($"inner join {Schema}.Part p1 on m.Company = p1.Company and m.MtlPartNum = p1.PartNum");
            // A left join, so a material part with no revision row still comes back, with null
            // revision and date columns.
            sqlBuilder.AppendLine($"left join {Schema}.PartRev r1 on m.Company = r1.Company and m.MtlPartNum = r1.PartNum and r1.AltMethod = ''");
            sqlBuilder.AppendLine($"where m.AltMethod = '' ");
            sqlBuilder.AppendLine($"and m.Company = @company and m.PartNum = @partNum and m.RevisionNum = @revisionNumber");
            sqlBuilder.AppendLine($"order by Company, PartNum, RevisionNum, MtlSeq");
            return sqlBuilder.ToString();
        }

        /// <summary>
        /// These three names match the placeholders in GetParameterisedMaterialPartsQuery.
        /// </summary>
        private void SetParams(QueryParameterCollection queryParams, Part parentPart)
        {
            queryParams.AddParameter("@company", new Variant(parentPart.Company), typeof(string));
            queryParams.AddParameter("@partNum", new Variant(parentPart.PartNum), typeof(string));
            queryParams.AddParameter("@revisionNumber", new Variant(parentPart.RevisionNum), typeof(string));
        }
        #endregion
        #region Query Common Methods

        /// <summary>
        /// A blank company adds neither the clause nor the parameter.
        /// </summary>
        private static void AddCompanyToQuery(string company, QueryParameterCollection queryParams, StringBuilder sqlBuilder)
        {
            if (!string.IsNullOrWhiteSpace(company))
            {
                sqlBuilder.Append(" and r.Company = @company ");
                queryParams.AddParameter("@company", new Variant(company), typeof(string));
            }
        }

        private static void AddRevisionNumberToQuery(string revisionNumber, QueryParameterCollection queryParams, StringBuilder sqlBuilder)
        {
            sqlBuilder.Append(" and r.RevisionNum = @revisionNumber");
            queryParams.AddParameter("@revisionNumber", new Variant(revisionNumber), typeof(string));
        }

        private static void AddPartNumParameter(string partNum, QueryParameterCollection queryParams)
        {
            queryParams.AddParameter("@partNum", new Variant(partNum), typeof(string));
        }

        #endregion

        #region Data Extraction Methods

        /// <summary>
        /// Builds a root part from a top-level row, filling the parent and grandparent fields with
        /// "Root" and 0 so that the children's ParentUniqueKey values match this part's UniqueKey.
        /// </summary>
        private Part ExtractPartFromRow(DataRow row)
        {
            var part = new Part();
            part.Company = row.Field<string>("Company");
            part.PartNum = row.Field<string>("PartNum");
            part.PartDescription = row.Field<string>("PartDescription");
            part.RevisionNum = row.Field<string>("RevisionNum");

            // Approved changes only when the column's text parses as a Boolean; otherwise it keeps
            // its default of false.
            if (bool.TryParse(row["Approved"].ToString(), out var approved))
            {
                part.Approved = approved;
            }

            part.ApprovedDate = ExtractDateTime(row, "ApprovedDate", DateTime.MaxValue);
            part.EffectiveDate = ExtractDateTime(row, "EffectiveDate", DateTime.MaxValue);
            part.ParentPartNum = "Root";
            part.ParentPartRevisionNum = "Root";
            part.ParentPartMtlSeq = 0;
            part.GrandParentPartNum = "Root";
            part.GrandParentPartRevisionNum = "Root";
            part.GrandParentPartMtlSeq = 0;
            return part;
        }

        /// <summary>
        /// Returns defaultValue for DBNull; any other value goes through Convert.ToDateTime.
        /// </summary>
        private DateTime ExtractDateTime(DataRow row, string columnName, DateTime defaultValue)
        {
            var result = defaultValue;
            var obj = row[columnName];

            if (!(obj is DBNull))
            {
                result = Convert.ToDateTime(obj);
            }

            return result;
        }

        /// <summary>
        /// Builds a material part from a PartMtl row: the material columns become the part's own
        /// identity, and the parent's identity and ancestry are copied from parentPart.
        /// </summary>
        private Part ExtractMaterialPartFromRow(DataRow row, Part parentPart)
        {
            var part = new Part();
            part.Company = row.Field<string>("Company");
            part.ParentPartNum = row.Field<string>("PartNum");
            part.ParentPartRevisionNum = row.Field<string>("RevisionNum");
            part.PartNum = row.Field<string>("MtlPartNum");
            part.RevisionNum = row.Field<string>("MtlRevisionNum");
            part.PartDescription = row.Field<string>("MtlPartDescription");
            part.MtlSeq = row.Field<int>("MtlSeq");
            // These replace the values read from the row; the query filters on the parent's part
            // and revision, so the two sources hold the same values.
            part.ParentPartNum = parentPart.PartNum;
            part.ParentPartRevisionNum = parentPart.RevisionNum;
            part.ParentPartMtlSeq = parentPart.MtlSeq;
            part.GrandParentPartNum = parentPart.ParentPartNum;
            part.GrandParentPartRevisionNum = parentPart.ParentPartRevisionNum;
            part.GrandParentPartMtlSeq = parentPart.ParentPartMtlSeq;

            if (bool.TryParse(row["MtlApproved"].ToString(), out var approved))
            {
                part.Approved = approved;
            }

            part.ApprovedDate = ExtractDateTime(row, "MtlApprovedDate", DateTime.MaxValue);
            part.EffectiveDate = ExtractDateTime(row, "MtlEffectiveDate", DateTime.MaxValue);
            // A null quantity leaves QtyPer at 0.
            var quantity = row["QtyPer"];
            if (!(quantity is DBNull))
            {
                part.QtyPer = Convert.ToDecimal(quantity);
            }

            part.EstScrapType = row.Field<string>("EstScrapType");
            part.EstScrap = row.Field<decimal>("EstScrap");
            return part;
        }

        #endregion

        #endregion
    }
}
