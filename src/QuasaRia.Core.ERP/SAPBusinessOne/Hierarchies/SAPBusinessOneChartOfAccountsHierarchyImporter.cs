/*
 * Builds a chart-of-accounts parent-child hierarchy from the SAP Business One account table.
 * GetData runs the SQL from GetSql and stores one Account per row under a single fixed key. Import
 * then keys the accounts by code and creates a root node. It recursively adds an aggregated node
 * for each non-postable account, starting from those with no parent, and places postable accounts
 * beneath them as sorted leaves. Aggregated nodes left with no children are dropped, and the
 * hierarchy is returned only if the root received any.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Threading;
using QuasaRia.Core.Collections.Dictionaries;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Connections.DataSources;
using QuasaRia.Core.Data.Connections.DatabaseConnections.SapHana;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.ERP.Generic.Hierarchies;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Elements.Members;
using Humanizer;
using NameUtils = QuasaRia.Core.Olap.NameUtils;

namespace QuasaRia.Core.ERP.SAPBusinessOne.Hierarchies
{
    public class SAPBusinessOneChartOfAccountsHierarchyImporter : ParentChildHierarchyImporter
    {
        public override bool AllowHierarchyTrimming => true;

        public override IEnumerable<Hierarchy> Import(Dimension dimension, IDataProvider dataProvider, HierarchyImportArguments importArguments)
        {
            Contract.RequiresNotNull(dimension, nameof(dimension));
            Contract.RequiresNotNull(dataProvider, nameof(dataProvider));

            var hierarchies = new List<Hierarchy>();

            // GetData adds every row under the key "COA", so at most one key exists.
            var data = new MultiValueDictionary<string, Account>();
            GetData(dataProvider, data);

            // With no rows there is no key, and an empty list is returned instead of a hierarchy.
            var first = data.Keys.FirstOrDefault();
            if (first == null) return hierarchies;

            // select distinct only removes rows that are identical in all four columns, so one
            // code can still arrive twice; this step keys the accounts by AccountCode.
            var segments = data[first].ToUniqueDictionary(a => a.AccountCode)
                                      .Values;

            var parentChildHierarchy =
                new ParentChildHierarchy(dimension) {DefaultExpandCollapseBehavior = DefaultExpandCollapseBehavior.Expanded};

            // The unique name is the dimension's name pluralized with Humanizer; the root caption
            // is the pluralized caption, so Account becomes Accounts.
            parentChildHierarchy.UniqueName = dimension.CreateChildUniqueName(NameUtils.ToName(dimension.UniqueName).Pluralize());

            parentChildHierarchy.AddRootNode(dimension.Caption.Pluralize());

            // Top-level groups are non-postable accounts with a blank or whitespace parent code. A
            // postable account with no parent is not placed anywhere.
            foreach (var account in segments.Where(a => string.IsNullOrWhiteSpace(a.ParentAccountCode) && !a.Postable))
            {
                AddAggregatedNode(account, parentChildHierarchy.RootNodes.First(), segments);
            }

            // An empty hierarchy is discarded, so callers may receive no hierarchy even when rows
            // exist.
            if (parentChildHierarchy.RootNodes.Any(n => n.HasChildren))
            {
                hierarchies.Add(parentChildHierarchy);
            }

            return hierarchies;
        }

        /// <summary>
        /// Recurses down the account tree, scanning the full account list at each node.
        /// CreateAggregatedNode may prefix a leading-digit code, so 1000 becomes N1000. Children
        /// are still matched on the unprefixed account.AccountCode.
        /// </summary>
        private void AddAggregatedNode(Account account, ParentChildNode parentNode, IEnumerable<Account> accountCodes)
        {
            var parentHierarchy = parentNode.Hierarchy;
            var node = CreateAggregatedNode(parentHierarchy, account.AccountCode, account.AccountName);

            // Sub-groups are added before leaves, so they appear first under each node.
            foreach (var child in accountCodes.Where(c => c.ParentAccountCode == account.AccountCode && !c.Postable))
            {
                AddAggregatedNode(child, node, accountCodes);
            }

            // Leaves are ordered by a Variant built from the code, not by the raw string.
            foreach (var child in
                accountCodes.Where(c => c.ParentAccountCode == account.AccountCode && c.Postable).OrderBy(c => new Variant(c.AccountCode)))
            {
                AddLeafSegmentValueNode(node, child);
            }

            // The node is attached only after its subtree is built, so groups without any
            // surviving descendants are dropped.
            if (node.Children.Any())
            {
                parentNode.AddChild(node);
            }
        }

        /// <summary>
        /// Mirrors the base AddLeafNode. For a non-DataDimension, the account code is used as both
        /// code and caption: account 1000 "Cash" shows as 1000 there, but as "Cash" on a
        /// DataDimension.
        /// </summary>
        private void AddLeafSegmentValueNode(ParentChildNode parentNode, Account account)
        {
            var parentHierarchy = parentNode.Hierarchy;
            var childNode = new ParentChildNode {NodeType = HierarchyNodeType.Leaf};
            childNode.SetHierarchy(parentHierarchy);
            Member member = null;
            // always new up a new member for performance, we don't need properties or flattened cache
            // moreover there can be alot of distingic leaf member in some coa, creating new member
            // and saving it to cache of the dimension may become an issue and slow down
            if (parentHierarchy.Dimension is DataDimension dataDimension)
            {
                member = dataDimension.CreateNonDatabaseMember(new Variant(account.AccountCode), new Variant(account.AccountName));
            }
            else
            {
                var variant = new Variant(account.AccountCode);
                member = parentHierarchy.Dimension.CreateNonDatabaseMember(variant, variant);
            }

            childNode.SetMember(member);
            parentNode.AddChild(childNode);
        }


        /// <summary>
        /// One row of the account table, with the parent code and postable flag used to place it in
        /// the tree.
        /// </summary>
        protected class Account
        {
            public string AccountCode { get; set; }
            public string AccountName { get; set; }
            public string ParentAccountCode { get; set; }
            public bool Postable { get; set; }
        }

        /// <summary>
        /// Only a DatabaseDataProvider is supported; any other provider throws
        /// NotImplementedException. The query runs with an empty parameter collection and cannot be
        /// cancelled.
        /// </summary>
        private void GetData(IDataProvider dataProvider, MultiValueDictionary<string, Account> accounts)
        {
            DatabaseDataProvider databaseDataProvider = dataProvider as DatabaseDataProvider;
            string sql = null;
            if (databaseDataProvider == null)
                throw new NotImplementedException("Unknown data provider: " + dataProvider.GetType().FullName);

            var connection = databaseDataProvider.DatabaseConnection;
            // The cast yields null for a non-HANA connection, and GetSql then falls back to the
            // default schema.
            sql = GetSql(databaseDataProvider.DatabaseConnection as SapHanaDatabaseConnection, connection);

            var queryResult = dataProvider.ExecuteQuery(sql, new QueryParameterCollection(dataProvider.DataSource), CancellationToken.None);

            foreach (DataRow row in queryResult?.Rows)
            {
                var account = new Account
                              {
                                  AccountCode = row.Field<string>("ActId"),
                                  AccountName = row.Field<string>("AcctName"),
                                  ParentAccountCode = row.Field<string>("FatherNum"),
                                  Postable = row.Field<string>("Postable") == "Y",
                              };

                accounts.Add("COA", account);
            }
        }

        /// <summary>
        /// Builds a select over dbo.OACT, or over the HANA database name as schema. Every
        /// identifier passes through the data source's FormatIdentifier, so quoting follows that
        /// source. The method is virtual so derived importers can supply their own query.
        /// </summary>
        protected virtual string GetSql(SapHanaDatabaseConnection sapHanaDatabaseConnection, DataSource dataSource)
        {
            const string defaultSchemaName = "dbo";
            const string defaultTableName = "OACT";

            string schemaName = defaultSchemaName;
            string tableName = defaultTableName;
            if (sapHanaDatabaseConnection != null)
            {
                schemaName = sapHanaDatabaseConnection.DatabaseName;
            }

            var properties = dataSource.DataSourceProperties;
            schemaName = properties.FormatIdentifier(schemaName);
            tableName = properties.FormatIdentifier(tableName);
            var actIdColumn = properties.FormatIdentifier("ActId");
            var acctNameColumn = properties.FormatIdentifier("AcctName");
            var fatherNumColumn = properties.FormatIdentifier("FatherNum");
            var postableColumn = properties.FormatIdentifier("Postable");

            var stringBuilder =
                new StringBuilder("select distinct " + actIdColumn + ", " + acctNameColumn + ", " + fatherNumColumn + ", " + postableColumn + " from " + schemaName + "." + tableName);

            return stringBuilder.ToString();
        }
    }
}
