/*
 * Keeps per-hierarchy lists of collapsed row data for an OLAP report, keyed by string, as its only
 * JSON-serialized state, and adds no behaviour of its own. The report and security info come from
 * the base constructor or a later Initialize call.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.Core.Reports.Plugins;
using QuasaRia.Core.Collections.Dictionaries;

namespace QuasaRia.Core.Reports.Olap.Plugins
{
   [JsonObject(MemberSerialization.OptIn)]
   [PluginPriority(PluginPriorityValue)]
   [Obsolete("Expand/Collapse is handled by the hierarchy plugin.")]
   public class HierarchyExpansionPlugin : OlapPlugin
   {
      const double PluginPriorityValue = 200.0;

      #region Constructors/Destructors/Cleanup

      public HierarchyExpansionPlugin(OlapReport report, ISecurityInfo securityInfo)
         : base(report, securityInfo)
      { }

      /// <summary>
      /// Leaves Report and OlapReport null until Initialize or ResetNonPersistables supplies them.
      /// </summary>
      public HierarchyExpansionPlugin()
      { }

      #endregion

      #region Properties

      #region Data Fields

      /// <summary>
      /// Returns the live dictionary, so changes made by callers are serialized with the plugin.
      /// </summary>
      public JsonSerializableDictionary<string, List<HierarchyDataByRow>> CollapsedRowsByHierarchy => collapsedRowsByHierarchy;

      /// <summary>
      /// Starts as an empty dictionary, so a newly built plugin has no collapsed rows.
      /// </summary>
      [JsonProperty]
      JsonSerializableDictionary<string, List<HierarchyDataByRow>> collapsedRowsByHierarchy = new JsonSerializableDictionary<string, List<HierarchyDataByRow>>();

      #endregion

      #endregion
   }
}
