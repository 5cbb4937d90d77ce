using QuasaRia.Core.Collections;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Data.Columns;
using QuasaRia.Core.Data.Columns.Calculated;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Columns;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Olap.Reports.Calculations;
using QuasaRia.Core.Reports.Olap;
using Measure = QuasaRia.Core.Catalog.SerializedObjects.Measures.Measure;
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions.Bucketing;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Where;
using System.Diagnostics.CodeAnalysis;
using QuasaRia.Core.Catalog.SerializedObjects.Measures;
using QuasaRia.Core.Catalog.SerializedObjects.Measures.MeasureGroups;

namespace QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration.QuerySpecs.MeasureGroups
{
    /// <summary>
    /// Query part for one group of measures. It holds the group, the measures asked for and the
    /// measures dimension passed to the base.
    /// </summary>
    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Global")]
    public abstract class MeasureGroupQuerySpec : QuerySpec
    {
        protected MeasuresDimension measuresDimension;
        protected IEnumerable<Measure> measures;
        protected MeasureGroup measureGroup;

        /// <summary>
        /// The measures this spec actually serves. HasMeasures depends on it, so an empty result
        /// marks the spec as having no measures.
        /// </summary>
        internal abstract IEnumerable<Measure> RelevantMeasures();

        public virtual MeasureGroup MeasureGroup { get { return measureGroup; } protected set { measureGroup = value; } }
        public virtual bool HasMeasures => RelevantMeasures().Any();
        
        /// <summary>
        /// For planning sub tables: a table might manage data for one hierarchy in plan mode, but two
        /// hierarchies in actual mode. 
        /// So, if we are querying for actual data, we need to use different columns for the dimension columns in the Join to 
        /// the plan mode columns.
        /// Keys=Original column that should be substituted, Value=Column to substitute for it
        /// </summary>
        [SuppressMessage("ReSharper", "MemberCanBeProtected.Global")]
        public Dictionary<Column, CalculatedColumn> PlanningHierarchySubstituteColumns { get; set; }

        /// <summary>
        /// The measure group and the measures must be non-null; an empty measures sequence is
        /// allowed. The base constructor checks the other arguments first.
        /// </summary>
        public MeasureGroupQuerySpec(MeasureGroup measureGroup, IEnumerable<Catalog.SerializedObjects.Measures.Measure> measures, MeasuresDimension dimension, OlapReportSpec reportSpec, SchemaProvider schema, QuerySyntaxFactory querySyntaxFactory)
            : base(dimension, reportSpec, schema, querySyntaxFactory)
        {
            Contract.RequiresNotNull(measureGroup, nameof(measureGroup));
            Contract.RequiresNotNull(measures, nameof(measures));
            MeasureGroup = measureGroup;
            this.measures = measures;
            // Stored as the derived type as well, so that subclasses can reach it without a cast.
            measuresDimension = dimension;
        }
    }
}
