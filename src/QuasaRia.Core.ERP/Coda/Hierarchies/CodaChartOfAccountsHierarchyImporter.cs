/*
 * Builds account hierarchies from three database queries: hierarchy headers, level paths and
 * account assignments. GetData fills a dictionary keyed by hierarchy code in a fixed order. First
 * the headers, then the level and leaf rows, then the account codes, each step looking up entries
 * the previous step created. Import then walks each hierarchy's top levels by sequence number
 * under a single root captioned with the pluralized dimension caption. Branches with no accounts
 * are dropped, and a hierarchy whose root ends up with no children is not returned.
 */
using QuasaRia.Core.Collections;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Exceptions;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Data;
using QuasaRia.Core.Data.Parameters;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using QuasaRia.Core.ERP.Generic.Hierarchies;
using QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders;
using Humanizer;

namespace QuasaRia.Core.ERP.Coda.Hierarchies
{
  public class CodaChartOfAccountsHierarchyImporter : ParentChildHierarchyImporter
  {

    public override bool AllowHierarchyTrimming { get { return true; } }


    /// <summary>
    /// Count of numbered level column groups; both queries and both row parsers loop 1..NumLevels,
    /// so overriding it changes the SQL column lists and the parsing together.
    /// </summary>
    protected virtual int NumLevels { get { return 12; } }

    public override IEnumerable<Hierarchy> Import(Dimension dimension, IDataProvider dataProvider, HierarchyImportArguments importArguments)
    {
      Contract.RequiresNotNull(dataProvider, "dataProvider");
      Contract.RequiresNotNull(dimension, "dimension");

      // Use intermediary data structures to perform the construct, ensuring all the fields have the type of existing object type.
      var erpHierarchies = new List<Hierarchy>();
      // Keyed by hierarchy code and filled entirely by GetData before any node is built.
      var hierarchies = new Dictionary<string, HierarchyAccountGroup>();

      // Query all the data we need up front
      GetData(dataProvider, hierarchies);

      foreach (var hierarchy in hierarchies.Values)
      {
        // Create hierarchy
        var uhierarchy = new ParentChildHierarchy(dimension);
        uhierarchy.DefaultExpandCollapseBehavior = DefaultExpandCollapseBehavior.Collapsed;
        uhierarchy.UniqueName = dimension.CreateChildUniqueName(hierarchy.HierarchyCode);
        // The single root that all top-level nodes hang under; the loop below reaches it through
        // RootNodes.First().
        uhierarchy.AddRootNode(dimension.Caption.Pluralize());

        // Descend through (in order),
        foreach (var l0level in hierarchy.Levels.Values.Where(l => l.Parent == null).OrderBy(l => l.SequenceNum))
        {
          AddAggregatedNode(uhierarchy.RootNodes.First(), l0level);
        }

        // A hierarchy whose levels hold no account codes leaves the root childless and is skipped
        // here.
        if (uhierarchy.RootNodes.Any(n => n.HasChildren))
        {
          // Omit empty hierarchies
          erpHierarchies.Add(uhierarchy);
        }
      }

      return erpHierarchies;
    }

    /// <summary>
    /// Builds the node first, recurses into children in ChildLevels order (the row order of the
    /// levels query), and only then attaches it to parentNode if it gained any child, so empty
    /// branches disappear from the bottom up.
    /// </summary>
    private void AddAggregatedNode(ParentChildNode parentNode, HierarchyAccountLevel level)
    {
      var node = CreateAggregatedNode(parentNode.Hierarchy, level.Name, level.Caption);

      // Recursively process this node for grouping
      foreach (var childlevel in level.ChildLevels)
      {
        // Leaves derive from HierarchyAccountLevel, so this type test is what separates
        // account-bearing leaves from further grouping levels.
        if(childlevel is HierarchyAccountLeaf)
        {
          var leaf = childlevel as HierarchyAccountLeaf;
          foreach (var acccode in leaf.AccountCodes.OrderBy(a => a))
          {
            AddLeafNode(node, acccode, acccode);
          }
        }
        else
        {
          AddAggregatedNode(node, childlevel);
        }
      }

      if (node.Children.Any())
      {
        parentNode.AddChild(node);
      }
    }

    private void GetData(IDataProvider dataProvider, Dictionary<string, HierarchyAccountGroup> hierarchies)
    {
      // Only hierarchies with no deletion date are loaded; level and account rows for any other
      // code are skipped later.
      var groupsSql = @"Select Code, Name from oas_him where deldate is null;";

      var levelsSql = new System.Text.StringBuilder("Select Code ");
      for (int l = 1; l <= NumLevels; l++)
      {
        // For l = 1 this appends ", l1name, l1hdrtxt, l1order".
        levelsSql.Append(String.Format(", l{0}name, l{1}hdrtxt, l{2}order", l, l, l));
      }
      // Ordering by code and lstseqno fixes the order in which child levels and leaves are
      // appended, which AddAggregatedNode keeps.
      levelsSql.Append(", leafname, leafhdrtxt, leaforder from oas_himlist order by code, lstseqno");

      var accountsSql = new System.Text.StringBuilder("Select hierarchy ");
      for (int l = 1; l <= NumLevels; l++)
      {
        accountsSql.Append(String.Format(", l{0}name", l));
      }
      accountsSql.Append(", leafname, cmpcode, acccode from oas_himint");

      // The cast requires a DatabaseDataProvider; any other provider raises InvalidCastException
      // here.
      var databaseConnection = ((DatabaseDataProvider)dataProvider).DatabaseConnection;

      DataTable groupsData = databaseConnection.ExecuteQuery(groupsSql, new QueryParameterCollection(databaseConnection));
      DataTable levelsData = databaseConnection.ExecuteQuery(levelsSql.ToString(), new QueryParameterCollection(databaseConnection));
      DataTable accountsData = databaseConnection.ExecuteQuery(accountsSql.ToString(), new QueryParameterCollection(databaseConnection));

      // Order matters: levels need the hierarchies, and account codes need the leaves built by
      // ExtractHierarchyLevels.
      ExtractHierarchies(hierarchies, groupsData);
      ExtractHierarchyLevels(hierarchies, levelsData);
      ExtractAccountCodes(hierarchies, accountsData);
    }

    private void ExtractHierarchies(Dictionary<string, HierarchyAccountGroup> hierarchies, DataTable table)
    {
      foreach (DataRow dataRow in table.Rows)
      {
        var code = dataRow.Field<string>("code");
        var hierarchy = new HierarchyAccountGroup() { HierarchyCode = code, HierarchyName = dataRow.Field<string>("name") };

        // A repeated code overwrites the earlier entry.
        hierarchies[code] = hierarchy;
      }
    }

    private void ExtractHierarchyLevels(Dictionary<string, HierarchyAccountGroup> hierarchies, DataTable table)
    {
      foreach (DataRow dataRow in table.Rows)
      {
        var hierarchyCode = dataRow.Field<string>("code");
        HierarchyAccountGroup hierarchy;
        if (!hierarchies.TryGetValue(hierarchyCode, out hierarchy))
        {
          continue;
        }

        HierarchyAccountLevel prevLevel = null;
        bool lastlevel = false;
        // Stops at the first blank level name, so any names after a gap are ignored.
        for (int l = 1; !lastlevel && l <= NumLevels; l++)
        {
          var levelName = dataRow.Field<string>(String.Format("l{0}name", l));
          lastlevel = String.IsNullOrWhiteSpace(levelName);
          if (!lastlevel)
          {

            // Built the same way as GetUniqueName: a row with l1name "A" and l2name " B " gives
            // "[A]" then "[A].[B]".
            var qualifiedName = (prevLevel == null ? "" : prevLevel.GetUniqueName() + ".") + "[" + levelName.Trim() + "]";
            HierarchyAccountLevel level;
            // Rows sharing a path prefix reuse the existing level, so each distinct path yields
            // one level object and one entry in its parent's ChildLevels.
            if (!hierarchy.Levels.TryGetValue(qualifiedName, out level))
            {
              level = new HierarchyAccountLevel()
              {
                Name = levelName,
                Caption = dataRow.Field<string>(String.Format("l{0}hdrtxt", l)),
                SequenceNum = dataRow.Field<short>(String.Format("l{0}order", l)),
                Parent = prevLevel
              };

              hierarchy.Levels[level.GetUniqueName()] = level;

              if(prevLevel != null)
              {
                prevLevel.ChildLevels.Add(level);
              }
            }

            prevLevel = level;
          }
        }

        // Add leaves too
        var leaf = new HierarchyAccountLeaf()
        {
          Name = dataRow.Field<string>("leafname"),
          Caption = dataRow.Field<string>("leafhdrtxt"),
          SequenceNum = dataRow.Field<short>("leaforder"),
          Parent = prevLevel
        };
        // The leaf hangs under the deepest level reached in this row, keyed by its full path such
        // as "[A].[B].[L]".
        hierarchy.Leaves[leaf.GetUniqueName()] = leaf;
        if (prevLevel != null)
        {
          prevLevel.ChildLevels.Add(leaf);
        }
      }
    }

    /// <summary>
    /// Rebuilds each row's leaf path from its level and leaf columns and attaches the account code
    /// to the matching leaf.
    /// </summary>
    private void ExtractAccountCodes(Dictionary<string, HierarchyAccountGroup> hierarchies, DataTable table)
    {

      foreach (DataRow dataRow in table.Rows)
      {
        var hierarchyCode = dataRow.Field<string>("hierarchy");
        var uniqueNameBuilder = new StringBuilder();
        var delimiter = string.Empty;
        // With l1 "A", l2 "B", the rest blank and leaf "L", the builder yields "[A].[B].[L]",
        // matching the key stored in Leaves.
        for (int l = 1; l <= NumLevels; l++)
        {
          var levelName = dataRow.Field<string>(String.Format("l{0}name", l));
          if (!String.IsNullOrWhiteSpace(levelName))
          {
            // Trimmed as in GetUniqueName, so names with padding match their leaf.
            uniqueNameBuilder.Append(delimiter + "[" + levelName.Trim() + "]");
          }
          delimiter = ".";
        }
        var leafName = dataRow.Field<string>("leafname");
        uniqueNameBuilder.Append(delimiter + "[" + leafName?.Trim() + "]");

        HierarchyAccountGroup hierarchy;
        HierarchyAccountLeaf leaf;
        // Rows whose hierarchy or leaf path is unknown are ignored.
        if(hierarchies.TryGetValue(hierarchyCode, out hierarchy) && hierarchy.Leaves.TryGetValue(uniqueNameBuilder.ToString(), out leaf))
        {
          var acccode = dataRow.Field<string>("acccode");
          // Keeps the text before the first dot: "1000.X" becomes "1000"; a dot at position 0
          // leaves the code unchanged.
          var dotIdx = acccode.IndexOf(".");
          if (dotIdx> 0)
          {
            acccode = acccode.Substring(0, dotIdx);
          }
          leaf.AccountCodes.Add(acccode);
        }
      }
    }

    /// <summary>
    /// Node of the intermediate tree; Parent gives the path used as the key, and ChildLevels holds
    /// both sublevels and leaves.
    /// </summary>
    protected class HierarchyAccountLevel
    {
      private List<HierarchyAccountLevel> _childLevels = new List<HierarchyAccountLevel>();
      public string Name { get; set; }
      public string Caption { get; set; }
      public int SequenceNum { get; set; }
      public HierarchyAccountLevel Parent { get; set; }

      public List<HierarchyAccountLevel> ChildLevels { get { return _childLevels; } }

      /// <summary>
      /// Recurses up the Parent chain, trimming each name: a level "B" under "A" yields "[A].[B]".
      /// </summary>
      public string GetUniqueName()
      {
        var str = "[" + Name.Trim() + "]";

        if(Parent != null)
        {
          str = Parent.GetUniqueName() + "." + str;
        }

        return str;
      }
    }



    /// <summary>
    /// A level that carries the account codes gathered by ExtractAccountCodes.
    /// </summary>
    protected class HierarchyAccountLeaf : HierarchyAccountLevel
    {
      private UniqueList<string> _accountCodes = new UniqueList<string>();
      public UniqueList<string> AccountCodes { get { return _accountCodes; } }


    }

    /// <summary>
    /// One hierarchy's levels and leaves, each dictionary keyed by GetUniqueName paths.
    /// </summary>
    protected class HierarchyAccountGroup
    {
      private Dictionary<string, HierarchyAccountLevel> _levels = new Dictionary<string, HierarchyAccountLevel>();
      private Dictionary<string, HierarchyAccountLeaf> _leaves = new Dictionary<string, HierarchyAccountLeaf>();

      public string HierarchyCode { get; set; }
      public string HierarchyName { get; set; }

      public Dictionary<string, HierarchyAccountLevel> Levels { get { return _levels; } }

      public Dictionary<string, HierarchyAccountLeaf> Leaves { get { return _leaves; } }

    }

  }
}
