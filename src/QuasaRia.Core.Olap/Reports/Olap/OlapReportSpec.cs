/*
 * OlapReportSpec holds the definition of an OLAP report: column definitions split into down and
 * across axes, selections, captions, calculation and dimension ordering, variables and which data
 * sources to include. Because serialization is opt-in, only members marked JsonProperty are
 * written to and read from JSON. Members without it, such as CalculationProcessors, IsSchemaQuery,
 * SecurityInfo and DataSourceInclusionMode, exist only at run time. DimensionsInGrid,
 * CrossTabColumns and CrossTabColumnsCount are recomputed from the axis lists on every access.
 * Clone gives the copy its own collections so that changing them leaves the source untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Collections.Dictionaries;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Bucketing;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Olap.Elements.Members.Data;
using QuasaRia.Core.Olap.Elements.Tuples;
using QuasaRia.Core.Olap.Reports.Calculations;
using QuasaRia.Core.Olap.Reports.Captions;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Reports.Olap.Captions;
using QuasaRia.Core.Reports.Olap.Columns;
using QuasaRia.Core.Security.SecurityInfo;
using Newtonsoft.Json;

namespace QuasaRia.Core.Reports.Olap
{
    /// <summary>
    /// With OptIn, a property added here is skipped by Newtonsoft.Json unless it also gets
    /// JsonProperty.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class OlapReportSpec : ReportSpec
    {
        [JsonProperty]
        public Guid ReportId { get; set; }

        //Structure Properties
        [JsonProperty] public List<ColumnDefinition> ColumnDefinitions { get; private set; } = new List<ColumnDefinition>();
        [JsonProperty] public List<ColumnDefinition> AcrossColumnDefinitions { get; private set; } = new List<ColumnDefinition>();
        [JsonProperty] public List<ColumnDefinition> DownColumnDefinitions { get; private set; } = new List<ColumnDefinition>();
        [JsonProperty] public List<ISelection> Selections { get; private set; } = new List<ISelection>();
        [JsonProperty] public List<ISelection> DimensionSecuritySelections { get; private set; } = new List<ISelection>();
        [JsonProperty] public JsonSerializableDictionary<OlapTuple, MemberCaption> MemberCaptions { get; private set; } = new JsonSerializableDictionary<OlapTuple, MemberCaption>();
        [JsonProperty] public JsonSerializableDictionary<QuasaRia.Core.Olap.Elements.Members.Member, ElementCaption> ElementCaptionsBySelectionMember { get; private set; } = new JsonSerializableDictionary<QuasaRia.Core.Olap.Elements.Members.Member, ElementCaption>();
        [JsonProperty] public List<MeasureMember> InjectedMeasures { get; private set; } = new List<MeasureMember>();
        [JsonProperty] public List<VariableDimension> Variables { get; set; } = new List<VariableDimension>();
        /// <summary>
        /// The initializer makes the default true, but the JSON default for bool is false. Include
        /// forces false to be written even under settings that ignore defaults, so a saved false is
        /// not read back as true.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)] public bool HideRowsWithoutValues { get; set; } = true;
        [JsonProperty] public Hierarchy ActiveHierarchy { get; set; }
        [JsonProperty] public SubtotalHierarchy ColumnSubtotals { get; set; }
        [JsonProperty] public List<Dimension> DownAxisDimensions { get; set; } = new List<Dimension>();
        [JsonProperty] public List<Dimension> AcrossAxisDimensions { get; set; } = new List<Dimension>();
        [JsonProperty] public List<CalculatedMember> CalculationOrder { get; set; } = new List<CalculatedMember>();
        [JsonProperty] public List<BucketingDimension> BucketingDimensions { get; set; } = new List<BucketingDimension>();
        [JsonProperty] public List<CalculatedDimension> CalculatedDimensionOrder { get; set; } = new List<CalculatedDimension>();
        public Dictionary<string, CalculationProcessor> CalculationProcessors = new Dictionary<string, CalculationProcessor>();
        public bool IsSchemaQuery { get; set; }
        [JsonProperty] public bool HideColumnsWithoutData { get; set; }
        [JsonProperty] public string CubeUniqueName { get; set; }
        [JsonProperty] public MeasuresDimension MeasuresDimension { get; set; }
        /// <summary>
        /// Union keeps down-axis dimensions first, then across-axis ones, and drops a dimension
        /// that appears on both axes. The sequence is lazy, so it reflects the lists at the moment
        /// it is enumerated.
        /// </summary>
        public IEnumerable<Dimension> DimensionsInGrid => DownAxisDimensions.Union(AcrossAxisDimensions);
        /// <summary>
        /// Each call enumerates CrossTabColumns again, repeating the union, filter and sort.
        /// </summary>
        public int CrossTabColumnsCount => CrossTabColumns.Count();
        public IEnumerable<ColumnDefinition> CrossTabColumns
        {
            get
            {
                // Value columns whose ColumnVisible is false are removed from the cross-tab set.
                // Hidden value columns are therefore never counted in CrossTabColumnsCount.
                var hiddenValueColumns = ColumnDefinitions.Where(c => c.ColumnType == ColumnType.Value && !c.ColumnVisible);
                // Hidden columns are looked up in ColumnDefinitions but removed from the axis
                // lists, so Except matches them using ColumnDefinition equality. For example, down
                // {A, ordinal 2} and across {B, ordinal 0; C, ordinal 1, a hidden value column}
                // yield B then A.
                return DownColumnDefinitions.Union(AcrossColumnDefinitions).Except(hiddenValueColumns).OrderBy(c => c.Ordinal);
            }
        }
        public ISecurityInfo SecurityInfo { get; set; }
        public bool ExcludeInactiveMembersInSchemaQuery { get; set; }

        /// <summary>
        /// The value chosen here drives IncludeErpDataSources and IncludePlanningDataSources below.
        /// </summary>
        public enum InclusionMode 
        {
            ErpAndPlanning,
            ErpOnly,
            PlanningOnly
        }

        /// <summary>
        /// With the default ErpOnly, IncludeErpDataSources is true and IncludePlanningDataSources
        /// is false.
        /// </summary>
        public InclusionMode DataSourceInclusionMode { get; set; } = InclusionMode.ErpOnly;

        /// <summary>
        /// True for ErpAndPlanning and ErpOnly; false only for PlanningOnly.
        /// </summary>
        public bool IncludeErpDataSources => DataSourceInclusionMode == InclusionMode.ErpAndPlanning || DataSourceInclusionMode == InclusionMode.ErpOnly;

        /// <summary>
        /// True for ErpAndPlanning and PlanningOnly; false only for ErpOnly.
        /// </summary>
        public bool IncludePlanningDataSources => DataSourceInclusionMode == InclusionMode.ErpAndPlanning || DataSourceInclusionMode == InclusionMode.PlanningOnly;

        public override Object Clone()
        {
            // The cast throws if base.Clone returns an object that is not an OlapReportSpec.
            var baseClone = (OlapReportSpec)base.Clone();
            // Each list is copied, so adding to or removing from the clone's lists does not change
            // this spec. The elements themselves are the same objects in both.
            baseClone.ColumnDefinitions = new List<ColumnDefinition>(ColumnDefinitions);
            baseClone.AcrossColumnDefinitions = new List<ColumnDefinition>(AcrossColumnDefinitions);
            baseClone.DownColumnDefinitions = new List<ColumnDefinition>(DownColumnDefinitions);
            baseClone.Selections = new List<ISelection>(Selections);
            // The null-conditional keeps a null hierarchy null instead of throwing; a non-null one
            // is cloned rather than shared.
            baseClone.ActiveHierarchy = (Hierarchy)ActiveHierarchy?.Clone();
            baseClone.ColumnSubtotals = (SubtotalHierarchy)ColumnSubtotals?.Clone();
            baseClone.DownAxisDimensions = new List<Dimension>(DownAxisDimensions);
            baseClone.AcrossAxisDimensions = new List<Dimension>(AcrossAxisDimensions);
            baseClone.CalculationOrder = new List<CalculatedMember>(CalculationOrder);
            baseClone.BucketingDimensions = new List<BucketingDimension>(BucketingDimensions);
            baseClone.InjectedMeasures = new List<MeasureMember>(InjectedMeasures);
            baseClone.DimensionSecuritySelections = new List<ISelection>(DimensionSecuritySelections);
            baseClone.CalculatedDimensionOrder = new List<CalculatedDimension>(CalculatedDimensionOrder);
            // A fresh dictionary is filled key by key. The tuples and captions are shared with
            // this spec, but entries can be changed independently.
            baseClone.MemberCaptions = new JsonSerializableDictionary<OlapTuple, MemberCaption>();
            foreach(var captionTuple in MemberCaptions.Keys)
            {
                baseClone.MemberCaptions[captionTuple] = MemberCaptions[captionTuple];
            }
            // Unlike the other lists, each variable is cloned individually, so changing a variable
            // on the copy does not affect this spec.
            baseClone.Variables = Variables.Select(d => (VariableDimension)d.Clone()).ToList();
            return baseClone;
        }
    }
}
