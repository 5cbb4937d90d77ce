/*
 * Abstract layer between MeasureGroupQuerySpec and standalone measure-group specs such as
 * UnionedMeasureGroupQuerySpec; it adds no members of its own.
 */
using QuasaRia.Core.Reports.Olap;
using Measure = QuasaRia.Core.Catalog.SerializedObjects.Measures.Measure;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using QuasaRia.Core.Catalog.SerializedObjects;
using QuasaRia.Core.Catalog.SerializedObjects.Measures;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Attributes;
using QuasaRia.Core.Catalog.SerializedObjects.Measures.MeasureGroups;
using QuasaRia.Core.Engine.DataProviders.QueryGeneration.QuerySyntax.Factories;

namespace QuasaRia.Core.Engine.DataProviders.DatabaseDataProviders.QueryGeneration.QuerySpecs.MeasureGroups.Standalone
{
    [SuppressMessage("ReSharper", "UnusedMethodReturnValue.Global")]
    abstract class StandaloneMeasureGroupQuerySpec : MeasureGroupQuerySpec
    {
        /// <summary>
        /// Passes all arguments unchanged to MeasureGroupQuerySpec, which rejects a null measure
        /// group or null measures; QuerySpec then rejects a null dimension, report spec, schema or
        /// syntax factory.
        /// </summary>
        public StandaloneMeasureGroupQuerySpec(MeasureGroup measureGroup, IEnumerable<Measure> measures, MeasuresDimension dimension, OlapReportSpec reportSpec, SchemaProvider schema, QuerySyntaxFactory querySyntaxFactory) 
            : base(measureGroup, measures, dimension, reportSpec, schema, querySyntaxFactory)
        {
        }
    }
}
