/*
 * Builds chart-of-accounts hierarchies for a dimension from the Epicor COAActCat and COASegValues
 * tables, in the schema a subclass supplies. GetData reads both tables through a database or
 * Epicor service layer provider and groups the rows by a company-and-chart key. Import makes one
 * parent-child hierarchy per category key, with a single root named after the pluralized dimension
 * caption. Top-level categories go under the root in Sequence order, AddAggregatedNode recurses
 * into child categories, and segment values become leaves under the category they name. Categories
 * with no leaves anywhere beneath them are dropped, and so are hierarchies whose root stays empty.
 */
using QuasaRia.Core.Collections.Dictionaries;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.ERP.Generic.Hierarchies;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Engine.DataProviders.ApiDataProviders.EpicorServiceLayer;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders;
using Humanizer;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace QuasaRia.Core.ERP.Epicor.Hierarchies
{
    public abstract class EpicorChartOfAccountsHierarchyImporter : ParentChildHierarchyImporter
    {
        protected abstract string Schema { get; }

        /// <summary>
        /// One active segment-1 value read from COASegValues; AccountCategory holds the ID of the
        /// category it is filed under.
        /// </summary>
        protected class SegmentValue
        {
            public string Company { get; set; }
            public string COACode { get; set; }
            public string SegmentCode { get; set; }
            public string SegmentName { get; set; }
            public string AccountCategory { get; set; }

            /// <summary>
            /// Grouping key. For example, Company EPIC03 with COACode MainBook gives
            /// [EPIC03].[mainbook]; only COACode is lower-cased. Import looks segments up with the
            /// category keys, so segments are found only when this matches the key that
            /// AccountCategory builds.
            /// </summary>
            public string HierarchyKey => "[" + Company + "].[" + COACode.ToLower() + "]";
        }

        public override bool AllowHierarchyTrimming
            => true;

        public override IEnumerable<Hierarchy> Import(Dimension dimension, IDataProvider dataProvider, HierarchyImportArguments args)
        {
            Contract.RequiresNotNull(dimension, nameof(dimension));
            Contract.RequiresNotNull(dataProvider, nameof(dataProvider));

            List<Hierarchy> hierarchies = new List<Hierarchy>();

            var categories = new MultiValueDictionary<string, AccountCategory>();
            var segments = new MultiValueDictionary<string, SegmentValue>();

            GetData(dataProvider, categories, segments);

            foreach (string key in categories.Keys)
            {
                // The first category row under the key supplies the hierarchy caption.
                var hierarchyMeta = categories[key].First();
                // Within one chart, repeated category IDs and segment codes are each reduced to a
                // single entry before the tree is built.
                var categoryMetas = categories[key].ToUniqueDictionary(c => c.CategoryId).Values;
                var segmentMetas = segments[key].ToUniqueDictionary(s => s.SegmentCode).Values;

                var hierarchy = new ParentChildHierarchy(dimension)
                {
                    DefaultExpandCollapseBehavior = DefaultExpandCollapseBehavior.Expanded,
                    UniqueName = dimension.CreateChildUniqueName(hierarchyMeta.Caption)
                };

                // Every hierarchy gets exactly one root; Pluralize(true) treats the caption as
                // already singular, so Account becomes Accounts.
                hierarchy.AddRootNode(dimension.Caption.Pluralize(true));

                // Categories whose ParentCategory is null, empty or whitespace form the top level,
                // and each is built with its whole subtree.
                foreach (var categoryMeta in categoryMetas.Where(c => string.IsNullOrWhiteSpace(c.ParentCategory)).OrderBy(c => c.Sequence))
                    AddAggregatedNode(categoryMeta, hierarchy.RootNodes.First(), categoryMetas, segmentMetas);

                if (hierarchy.RootNodes.Any(n => n.HasChildren))
                    hierarchies.Add(hierarchy);
            }

            return hierarchies;
        }

        /// <summary>
        /// Builds the node for accountCategory. It first recurses into the categories whose
        /// ParentCategory equals its ID, in Sequence order, and then adds its own segment values as
        /// leaves. The node is attached to parentNode only after that, and only if it has children.
        /// Branches with no segment values anywhere below are therefore pruned from the bottom up.
        /// </summary>
        private void AddAggregatedNode(AccountCategory accountCategory, ParentChildNode parentNode, IEnumerable<AccountCategory> coaCategories, IEnumerable<SegmentValue> coaSegments)
        {
            ParentChildNode node = CreateAggregatedNode(parentNode.Hierarchy, accountCategory.CategoryId, accountCategory.Description);

            foreach (var childCategory in coaCategories.Where(c => c.ParentCategory == accountCategory.CategoryId).OrderBy(c => c.Sequence))
                AddAggregatedNode(childCategory, node, coaCategories, coaSegments);

            foreach (var leaf in coaSegments.Where(c => c.AccountCategory == accountCategory.CategoryId).OrderBy(c => new Variant(c.SegmentCode)) /*Make SegmentCodes Alphanumeric Sortable*/)
                AddLeafNode(node, leaf.SegmentCode, leaf.SegmentName);

            if (node.Children.Any())
                parentNode.AddChild(node);
        }

        private void GetData(IDataProvider dataProvider, MultiValueDictionary<string, AccountCategory> categories, MultiValueDictionary<string, SegmentValue> segments)
        {
            // If the order by is done on the server then DB sorting happens, which usually results in a different sort order as compared to client sorting. This can causes issues in the PBM Editor,
            //  where the client expected the SegmentValue list to be sorted the same as it was before it was saved.

            string categorysql = string.Format($@"select distinct Company, COACode, CategoryID, Description, ParentCategory, Sequence from {Schema}.COAActCat");
            // Only active values of segment number 1 are read; like the category query, this one
            // has no ORDER BY.
            string segmentsql = $@"Select distinct Company, COACode, SegmentCode, SegmentName, Category from {Schema}.COASegValues where SegmentNbr = 1 and ActiveFlag = 1";

            System.Data.DataTable categoryQueryResult, segmentQueryResult;

            if (dataProvider is DatabaseDataProvider dbDataProvider)
            {
                var categoryParameterCollection = new QueryParameterCollection(dbDataProvider.DataSource);

                categoryQueryResult = dbDataProvider.ExecuteQuery(categorysql, categoryParameterCollection, System.Threading.CancellationToken.None);
                // Both database queries share one parameter collection, since neither SQL text
                // uses parameters.
                segmentQueryResult = dbDataProvider.ExecuteQuery(segmentsql, categoryParameterCollection, System.Threading.CancellationToken.None);
            }
            else if (dataProvider is EpicorServiceLayerDataProvider epicorDataProvider)
            {
                var categoryParameterCollection = new QueryParameterCollection(dataProvider.DataSource);

                // The service layer path must also name the source table, so each query gets its
                // own Table entity and parameter collection.
                categoryQueryResult = epicorDataProvider.ExecuteQuery(categorysql, categoryParameterCollection, System.Threading.CancellationToken.None, new Table(Schema, "COAActCat"));

                var segmentParameterCollection = new QueryParameterCollection(dataProvider.DataSource);

                segmentQueryResult = epicorDataProvider.ExecuteQuery(segmentsql, segmentParameterCollection, System.Threading.CancellationToken.None, new Table(Schema, "COASegValues"));
            }
            else
                throw new NotImplementedException("Unknown data provider: " + dataProvider.GetType().FullName);

            foreach (System.Data.DataRow row in (categoryQueryResult?.Rows))
            {
                var category = AccountCategory.Extract(row);

                // Rows with the same key collect under it, so each key gathers all category rows
                // of one company and chart.
                categories.Add(category.HierarchyKey, category);
            }

            foreach (System.Data.DataRow row in (segmentQueryResult?.Rows))
            {
                var segment = new SegmentValue
                {
                    Company = row.Field<string>("Company"),
                    COACode = row.Field<string>("COACode"),
                    SegmentCode = row.Field<string>("SegmentCode"),
                    SegmentName = row.Field<string>("SegmentName"),
                    AccountCategory = row.Field<string>("Category")
                };

                segments.Add(segment.HierarchyKey, segment);
            }
        }
    }
}
