using System.Globalization;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap.Reports.DrillThroughs;
using QuasaRia.Core.Olap.Reports.Formatting;
using QuasaRia.Core.Olap.Reports.Formatting.Borders;
using QuasaRia.Core.Olap.Reports.Formatting.DataFormats.DatesAndTimes;
using QuasaRia.Core.Olap.Reports.Formatting.Defaults;
using QuasaRia.Core.Olap.Reports.Results;
using QuasaRia.Core.Olap.Reports.Serialization;
using QuasaRia.Core.Olap.Reports.Title;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Validation;
using Xunit;

namespace QuasaRia.Tests.Olap
{
    [Collection("IocContainer")]
    public class OlapReportTests
    {
        public OlapReportTests()
        {
            // The report's formatting takes its logger from the container.
            var services = new ServiceCollection();
            IocContainerFactory.InitializeStaticIocContainer(services);
            services.AddLogging();
            IocContainer.Instance.InjectRootServiceProvider(services.BuildServiceProvider());
        }

        [Fact]
        public void ReportSurvivesSaveAndLoad()
        {
            var report = new OlapReport();
            report.Properties.Summary = "Margins by region";
            report.Formatting.ShowGridLines = false;
            var serializer = new OlapReportSerializer();

            string json = serializer.Serialize(report);
            var loaded = serializer.Deserialize(json, out var messages);

            Assert.Contains("\"QuasaRia.Core.Reports.Olap.OlapReport, QuasaRia.Core.Olap\"", json);
            Assert.Empty(messages);
            Assert.Equal((report.Id, "Margins by region", false), (loaded.Id, loaded.Properties.Summary, loaded.Formatting.ShowGridLines));
        }

        [Fact]
        public void TitleExpressionIsEvaluatedAgainstTheReport()
        {
            var report = new OlapReport { Name = "Margins" };

            string title = new TitleEvaluator(report).ProcessExpression("{ReportName()} by {Substring(\"Quarterly\", 0, 7)}", false);

            Assert.Equal("Margins by Quarter", title);
        }

        [Fact]
        public void SingleLetterDateAndTimePresetsShowTheirOwnPart()
        {
            // Example formats 2012-05-14 15:03:06 with the chosen preset.
            string Shown(DateTimeDataFormat format, string description)
            {
                format.DotNetDateTimeFormatString = format.BuiltInFormatStrings.Single(s => s.Description == description).DotNetFormatString;
                return format.Example.Split("  ==  ")[1];
            }

            Assert.Equal(("3", "15", "3", "6"), (Shown(new TimeDataFormat(), "The hour, using a 12-hour clock from 1 to 12"), Shown(new TimeDataFormat(), "The hour, using a 24-hour clock from 0 to 23"), Shown(new TimeDataFormat(), "The minute, from 0 through 59"), Shown(new TimeDataFormat(), "The second, from 0 through 59")));
            Assert.Equal(("5", "12"), (Shown(new DateDataFormat(), "Month from 1 - 12"), Shown(new DateDataFormat(), "The year from 0 - 99")));
        }

        [Fact]
        public void AmPmPresetsGiveTheSpreadsheetItsAmPmCode()
        {
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            try
            {
                string Excel(DateTimeDataFormat format, string dotNet) => format.BuiltInFormatStrings.Single(s => s.DotNetFormatString == dotNet).ExcelFormatString;

                Assert.Equal("AM/PM", Excel(new TimeDataFormat(), "tt"));
                Assert.All(new[] { Excel(new TimeDataFormat(), "t"), Excel(new TimeDataFormat(), "T"), Excel(new DateDataFormat(), "f"), Excel(new DateDataFormat(), "F") }, f => Assert.EndsWith("AM/PM", f));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void DrillThroughWithoutTargetReportFailsValidation()
        {
            var drillThrough = new DrillThroughToReport { Caption = "Details" };

            var message = drillThrough.Validate(new OlapReport()).Single();

            Assert.Equal((ValidationLevel.Error, "Please select a report to drill to."), (message.Level, message.Message));
        }

        [Fact]
        public void RowStyleWithoutColumnStyleKeepsTheRowBorders()
        {
            var row = new FormatStyle();
            row.Border.TopBorder.LineStyle = BorderLineStyle.Double;

            var style = new EffectiveFormatStyle(null, row, null, true, false, true, false);

            Assert.Equal((BorderLineStyle.Double, BorderLineStyle.Inherit), (style.CombinedFormatStyle.Border.TopBorder.LineStyle, style.CombinedFormatStyle.Border.BottomBorder.LineStyle));
        }

        [Fact]
        public void FirstRowAndColumnOfABlockTakeTheInsideBorders()
        {
            var defaults = new Border();
            defaults.InsideHorizontalBorder.LineStyle = BorderLineStyle.Continuous;
            defaults.InsideVerticalBorder.LineStyle = BorderLineStyle.Double;
            var style = new EffectiveFormatStyle(new FormatStyle(), null, null, true, false, true, false);

            style.ApplyDefaultLabelBorder(defaults, true, false, true, false);

            Assert.Equal((BorderLineStyle.Continuous, BorderLineStyle.Double), (style.CombinedFormatStyle.Border.BottomBorder.LineStyle, style.CombinedFormatStyle.Border.RightBorder.LineStyle));
        }

        [Fact]
        public void SubscribingAFormatTheReportHasNoDefaultForReportsItNotFound()
        {
            var report = new OlapReport();
            report.Formatting.SetDefaultFormats(new[] { new DefaultColumnFormat { FormatType = DefaultFormatType.Column } });
            var labels = new DefaultColumnFormat { FormatType = DefaultFormatType.LabelColumn };

            var notFound = new FormattingPlugin { OlapReport = report }.Subscribe(new[] { labels, new DefaultColumnFormat { FormatType = DefaultFormatType.Column } });

            Assert.Same(labels, notFound.Single());
            Assert.Equal(DefaultFormatType.Column, report.Formatting.DefaultFormats.Single().FormatType);
        }
    }
}
