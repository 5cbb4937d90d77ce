using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;
using QuasaRia.Core.Data;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap.Reports.Formatting;
using QuasaRia.Core.Olap.Reports.Results;
using QuasaRia.Core.Olap.Reports.Results.Grid;
using QuasaRia.Core.Playlists.Results;
using QuasaRia.Core.Reports.Olap.Results;
using QuasaRia.Core.Validation;
using Xunit;

namespace QuasaRia.Tests.Playlists
{
    /// <summary>
    /// A playlist run compared with its benchmark, as the regression test item does after each run.
    /// </summary>
    [Collection("IocContainer")]
    public class PlaylistItemResultTests
    {
        public PlaylistItemResultTests()
        {
            var services = new ServiceCollection();
            IocContainerFactory.InitializeStaticIocContainer(services);
            services.AddLogging();
            IocContainer.Instance.InjectRootServiceProvider(services.BuildServiceProvider());
        }

        private static PlaylistItemResult Result(decimal amount, params ValidationMessage[] messages)
        {
            var olap = new OlapQueryResult();
            olap.InitializeResultGrid(1, 1);
            olap.ColumnHeaders.Add(new ColumnHeader { Caption = "Amount" });
            var row = olap.RawDataGrid.NewRow(null);
            row.Add(new DataCell { Value = new Variant(amount) });
            olap.RawDataGrid.AddRow(row);
            return new PlaylistItemResult { ItemId = Guid.NewGuid(), StatusCode = StatusCode.RunOK, ReportResults = olap, ValidationMessages = new List<ValidationMessage>(messages) };
        }

        [Fact]
        public void ChangedValueIsMarkedOnTheRunAgainstTheBenchmark()
        {
            var same = Result(10m);
            same.CompareAndSetErrors(Result(10m));
            var changed = Result(12m);
            changed.CompareAndSetErrors(Result(10m), true);

            Assert.Equal(StatusCode.RunOK, same.StatusCode);
            Assert.Equal(StatusCode.DataDifferent, changed.StatusCode);
            var cell = ((OlapQueryResult)changed.ReportResults).RawDataGrid[0][0];
            Assert.True(cell.Benchmark.HasValueVariance);
            Assert.Equal(10m, cell.Benchmark.Value.GetValueAsDecimal());
        }

        [Fact]
        public void ChangedMessagesWinAndFailedRunsAreNotCompared()
        {
            var run = Result(12m, ValidationMessage.Warning("Filter removed"));
            run.CompareAndSetErrors(Result(10m));
            var failed = Result(12m);
            failed.StatusCode = StatusCode.RunWithErrors;
            failed.CompareAndSetErrors(Result(10m));

            Assert.Equal(StatusCode.ValidationMessagesChanged, run.StatusCode);
            Assert.Equal(StatusCode.RunWithErrors, failed.StatusCode);
        }

        [Fact]
        public void RunWithoutResultsOrFormatsIsMarkedDifferent()
        {
            var noResults = Result(10m);
            noResults.ReportResults = null;
            noResults.CompareAndSetErrors(Result(10m));
            var formatted = Result(10m);
            ((OlapQueryResult)formatted.ReportResults).RawDataGrid[0][0].CellFormats = new EffectiveFormatStyle(null, null, new FormatStyle(), false, false, false, false);
            var plain = Result(10m);
            plain.CompareAndSetErrors(formatted);

            Assert.Equal(StatusCode.DataDifferent, noResults.StatusCode);
            Assert.Equal(StatusCode.FormattingDifferent, plain.StatusCode);
            Assert.True(((OlapQueryResult)plain.ReportResults).RawDataGrid[0][0].Benchmark.FormattingDifferent);
        }
    }
}
