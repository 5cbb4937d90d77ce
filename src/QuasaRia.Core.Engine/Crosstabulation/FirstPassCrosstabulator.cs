namespace QuasaRia.Core.Engine.Crosstabulation
{
    using System.Linq;
    using System.Threading;

    using QuasaRia.Core.Data;
    using QuasaRia.Core.IoC;
    using QuasaRia.Core.Logging;
    using QuasaRia.Core.Olap.Caching;
    using QuasaRia.Core.Olap.Elements.Members;
    using QuasaRia.Core.Olap.Elements.Tuples;
    using QuasaRia.Core.Reports.Olap;
    using QuasaRia.Core.Reports.Olap.Columns;

    /// <summary>
    /// The first crosstabulation pass combines all of the across hierarchy masks to generate the relevant across tuples.
    /// Then combines the grid and across tuples to generate the value for the matching tuples.
    /// </summary>
    internal class FirstPassCrosstabulator : Crosstabulator
    {
        public ConsolidatingTupleCache Execute(OlapReportSpec reportSpec, ConsolidatingTupleCache tupleCache, CancellationToken cancellationToken)
        {
            // First build a new tuple cache for the rows times across columns
            ConsolidatingTupleCache resultCache = new ConsolidatingTupleCache();
            // The result cache is keyed on grid and down dimensions only; across members are added
            // to each tuple below.
            resultCache.Initialise(reportSpec.DimensionsInGrid, reportSpec.DownAxisDimensions);

            // This cache only contains the tuples that need consolidation for the x axis. The x axis grid members are in the filter so we don't need them in the coordinates.
            var acrossColumnDefinitions = reportSpec.AcrossColumnDefinitions;
            // Each distinct down tuple, including consolidation rollups, is combined with every
            // across column.
            foreach (TypedOlapTuple<Member> resultCacheTuple in ConsolidatingTupleCache.GenerateConsolidationDistinctDownTuplesList(tupleCache.DistinctDownTuples))
            {
                foreach (ColumnDefinition columnDefinition in acrossColumnDefinitions)
                {
                    // A cell tuple is the down tuple followed by the column's members, e.g.
                    // (Region, Year) plus (Measure) gives the key for one cell.
                    TypedOlapTuple<Member> resultTuple = new TypedOlapTuple<Member>(resultCacheTuple.Concat(columnDefinition.Tuple.OfType<Member>()));
                    Variant newValue = this.ValueForTuple(tupleCache, resultTuple);
                    TupleValue tupleValue = new TupleValue(resultTuple, newValue);
                    // The rollup flag lets the result cache handle consolidation rows apart from
                    // detail rows.
                    resultCache.Add(tupleValue, resultCacheTuple.IsRollupRowTuple());
                }

                // Cancellation is checked once per down tuple, so a whole row of columns finishes
                // before the pass stops.
                if (cancellationToken.IsCancellationRequested)
                {
                    IocContainer.Instance.Get<IOldLogger>().Debug<FirstPassCrosstabulator>("First Pass Crosstabulator execution cancelled at request of the user.", null);
                    // On cancel the partly filled cache is returned rather than discarded, so
                    // callers get rows only up to that point.
                    return resultCache;
                }
            }

            return resultCache;
        }
    }
}
