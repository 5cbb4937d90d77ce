/*
 * Builds customer hierarchies for a dimension from the Epicor Customer and RlsParent tables, in
 * the schema a subclass supplies. GetData reads both tables through a database or Epicor service
 * layer provider and groups the rows by upper-cased company. Import makes one hierarchy per
 * company that has RlsParent rows. Each distinct TopCustNum becomes an aggregated node that holds
 * the top customer as a leaf, with its descendants nested by ParentCustNum. Customers missing from
 * the structure become plain leaves under the root. The root's children are then sorted by member
 * code, and hierarchies with an empty root are discarded.
 */
using QuasaRia.Core.Collections.Dictionaries;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.ERP.Generic.Hierarchies;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Entities;
using QuasaRia.Core.Data.Parameters;
using QuasaRia.Core.Engine.DataProviders.ApiDataProviders.EpicorServiceLayer;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace QuasaRia.Core.ERP.Epicor.Hierarchies
{
    public abstract class EpicorCustomerHierarchyImporter : ParentChildHierarchyImporter
    {
        protected abstract string Schema { get; }

        /// <summary>
        /// One RlsParent row that links CustNum to its direct parent and to the top customer of its
        /// tree.
        /// </summary>
        protected class StructureData
        {
            public string Company { get; set; }
            public int TopCustNum { get; set; }
            public int ParentCustNum { get; set; }
            public int CustNum { get; set; }
        }

        protected class CustomerData
        {
            public string Company { get; set; }
            public string CustID { get; set; }
            public int CustNum { get; set; }
            public string Name { get; set; }
        }

        public override IEnumerable<Hierarchy> Import(Dimension dimension, IDataProvider dataProvider, HierarchyImportArguments args)
        {
            Contract.RequiresNotNull(dimension, nameof(dimension));
            Contract.RequiresNotNull(dataProvider, nameof(dataProvider));

            List<Hierarchy> hierarchies = new List<Hierarchy>();

            var customers = new MultiValueDictionary<string, CustomerData>();
            var structure = new MultiValueDictionary<string, StructureData>();

            GetData(dataProvider, customers, structure);

            // Companies that have customers but no RlsParent rows get no hierarchy, because this
            // loop runs over structure keys only.
            foreach (var groupKey in structure.Keys)
            {
                // Keyed by CustNum, so a customer that appears in several structure rows keeps
                // just one of them; customers are likewise kept one per number.
                var hierStruct = structure[groupKey].ToUniqueDictionary(c => c.CustNum).Values;
                var customerList = customers[groupKey].ToUniqueDictionary(c => c.CustNum).Values;

                var hierarchy = new ParentChildHierarchy(dimension)
                {
                    DefaultExpandCollapseBehavior = DefaultExpandCollapseBehavior.Expanded,
                    UniqueName = dimension.CreateChildUniqueName(groupKey)
                };

                // Unlike the chart of accounts, the root caption is the dimension caption
                // unchanged.
                hierarchy.AddRootNode(dimension.Caption);

                foreach (var rootTopCustNum in hierStruct.Select(s => s.TopCustNum).Distinct())
                    AddAggregatedNode(rootTopCustNum, hierarchy.RootNodes.First(), hierStruct, customerList);

                // Customers that are neither a child nor a top customer in any structure row go
                // directly under the root as leaves.
                foreach (var customerNumber in customerList.Where(c => !hierStruct.Any(hc => hc.CustNum == c.CustNum || hc.TopCustNum == c.CustNum)))
                    AddLeafNode(hierarchy.RootNodes.First(), customerNumber.CustID, customerNumber.Name);

                // The sort runs after both loops, so aggregated nodes and stand-alone leaves end
                // up interleaved by member code.
                hierarchy.RootNodes.First().SetChildren(hierarchy.RootNodes.First().Children.OrderBy(c => c.Member.CodeValue));

                if (hierarchy.RootNodes.Any(n => n.HasChildren))
                    hierarchies.Add(hierarchy);
            }

            return hierarchies;
        }

        /// <summary>
        /// Adds an aggregated node for custNum, coded CustID plus NatAcct and captioned Name plus "
        /// N/Acct". It puts the customer itself in as the node's first leaf, then nests the rows
        /// whose ParentCustNum is custNum. Example: rows (top 1, parent 1, cust 2) and (top 1,
        /// parent 2, cust 3) give node 1 holding leaf 1 and node 2, and node 2 holds leaf 2 and
        /// leaf 3. Customer 2 is a parent of some row, customer 3 is not.
        /// </summary>
        private void AddAggregatedNode(int custNum, ParentChildNode parentNode, IEnumerable<StructureData> hierStruct, IEnumerable<CustomerData> customerList)
        {
            var customer = customerList.FirstOrDefault(c => c.CustNum == custNum);

            ParentChildNode node = CreateAggregatedNode(parentNode.Hierarchy, customer.CustID + "NatAcct", customer.Name + " N/Acct");
            parentNode.AddChild(node);
            AddLeafNode(node, customer.CustID, customer.Name);

            var allNodesAtThisLevel = hierStruct.Where(c => c.ParentCustNum == custNum);
            // A direct child counts as a branch when it is itself the parent of some row. Branch
            // rows are taken from this level.
            var branches = allNodesAtThisLevel.Where(c => hierStruct.Any(n => n.ParentCustNum == c.CustNum));
            // Every row at this level that is not a branch is added as a plain leaf, after the
            // branches.
            var leaves = allNodesAtThisLevel.Except(branches);

            // Branches are visited in CustNum order, and each one recurses a level deeper.
            foreach (var branch in branches.OrderBy(c => c.CustNum))
                AddAggregatedNode(branch.CustNum, node, hierStruct, customerList);

            foreach (var leaf in leaves)
            {
                var leafCustomer = customerList.FirstOrDefault(c => c.CustNum == leaf.CustNum);
                AddLeafNode(node, leafCustomer.CustID, leafCustomer.Name);
            }
        }

        private void GetData(IDataProvider dataProvider, MultiValueDictionary<string, CustomerData> customers, MultiValueDictionary<string, StructureData> structure)
        {
            string customersql = string.Format($@"select distinct Company, CustID, CustNum, Name from {Schema}.Customer");
            string hierarchysql = $@"select distinct Company, TopCustNum, ParentCustNum, CustNum from {Schema}.RlsParent order by Company, TopCustNum, ParentCustNum, CustNum";

            System.Data.DataTable customerQueryResult, hierarchyQueryResult;

            if (dataProvider is DatabaseDataProvider dbDataProvider)
            {
                var customerParameterCollection = new QueryParameterCollection(dbDataProvider.DataSource);

                customerQueryResult = dbDataProvider.ExecuteQuery(customersql, customerParameterCollection, System.Threading.CancellationToken.None);
                // Both database queries share one parameter collection, since neither SQL text
                // uses parameters.
                hierarchyQueryResult = dbDataProvider.ExecuteQuery(hierarchysql, customerParameterCollection, System.Threading.CancellationToken.None);
            }
            else if (dataProvider is EpicorServiceLayerDataProvider epicorDataProvider)
            {
                var customerParameterCollection = new QueryParameterCollection(dataProvider.DataSource);

                customerQueryResult = epicorDataProvider.ExecuteQuery(customersql, customerParameterCollection, System.Threading.CancellationToken.None, new Table(Schema, "Customer"));

                var segmentParameterCollection = new QueryParameterCollection(dataProvider.DataSource);

                hierarchyQueryResult = epicorDataProvider.ExecuteQuery(hierarchysql, segmentParameterCollection, System.Threading.CancellationToken.None, new Table(Schema, "RlsParent"));
            }
            else
                throw new NotImplementedException("Unknown data provider: " + dataProvider.GetType().FullName);

            foreach (System.Data.DataRow row in (customerQueryResult?.Rows))
            {
                var categories = new CustomerData
                {
                    Company = row.Field<string>("Company").ToUpper(),
                    CustID = row.Field<string>("CustID"),
                    CustNum = row.Field<int>("CustNum"),
                    Name = row.Field<string>("Name"),
                };

                customers.Add(categories.Company, categories);
            }

            foreach (System.Data.DataRow row in (hierarchyQueryResult?.Rows))
            {
                var category = new StructureData
                {
                    Company = row.Field<string>("Company").ToUpper(),
                    TopCustNum = row.Field<int>("TopCustNum"),
                    ParentCustNum = row.Field<int>("ParentCustNum"),
                    CustNum = row.Field<int>("CustNum")
                };

                structure.Add(category.Company, category);
            }
        }
    }
}
