/*
 * Exposes a segment provider result to WPF data grids. It adds the result's segments and mapped
 * segments to observable collections and builds grid columns for each by reflection. Column sets
 * are built once, in the constructor, from the runtime type of the first item in each collection.
 * An empty collection therefore gets no columns, and later changes to the collections do not
 * rebuild them. Both builders place a fixed list of preferred property names first, in that order,
 * followed by every other public instance property. Each column gets a title-cased header and a
 * binding through DataCellViewValueConverter.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.ERP.Epicor.Segments;
using QuasaRia.Core.ERP.Generic.Segments;
using QuasaRia.UI.WPF.Helpers.Converters.Cells;
using Humanizer;
using static QuasaRia.Core.ERP.Generic.Segments.SegmentProviderCollection;

namespace QuasaRia.UI.WPF.ViewModels.Segments
{
    public class SegmentProviderViewModel : QuasaRiaViewModel
    {
        public bool HasMappedSegments => MappedSegments.Any();
        private readonly SegmentProviderResult segmentProviderResult;
        /// <summary>
        /// The null-conditional read covers the field before it is set; the constructor assigns it
        /// after the null check.
        /// </summary>
        public string ConnectionName => segmentProviderResult?.ConnectionName;
        public ObservableCollection<Segment> Segments { get; } = new ObservableCollection<Segment>();
        public ObservableCollection<MappedSegment> MappedSegments { get; } = new ObservableCollection<MappedSegment>();
        public ObservableCollection<DataGridColumn> SegmentColumnCollection { get; } = new ObservableCollection<DataGridColumn>();
        public ObservableCollection<DataGridColumn> MappedSegmentColumnCollection { get; } = new ObservableCollection<DataGridColumn>();

        public SegmentProviderViewModel(SegmentProviderResult segmentProviderResult) {
            Contract.RequiresNotNull(segmentProviderResult, nameof(segmentProviderResult));

            segmentProviderResult.Segments.ForEach(Segments.Add);
            segmentProviderResult.MappedSegments.ForEach(MappedSegments.Add);
            this.segmentProviderResult = segmentProviderResult;

            LoadSegmentColumns();
            LoadMappedSegmentColumns();
        }

        private void LoadSegmentColumns() {
            SegmentColumnCollection.Clear();
            // Columns follow the first segment's runtime type, and items of other types are bound
            // by the same property names.
            var firstSegment = Segments.FirstOrDefault();
            if (firstSegment != null) {
                var segmentProperties = firstSegment.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
                var displayColumnNames = new[] { "Company", "ChartOfAccountsCode", "SegmentNumber", "SegmentName" };
                var displayColumns = new List<PropertyInfo>();
                // Preferred names that the type lacks are skipped, so the listed order holds among
                // those present. For example, properties SegmentName, Extra and Company come out
                // as Company, SegmentName, Extra.
                foreach (var displayColumn in displayColumnNames) {
                    var segmentProperty = segmentProperties.FirstOrDefault(p => p.Name == displayColumn);
                    if (segmentProperty != null)
                    {
                        displayColumns.Add(segmentProperty);
                    }
                }

                // Except receives a copy of displayColumns, so the list being appended to is not
                // also the sequence read during Except's lazy enumeration. The remaining
                // properties keep the order GetProperties returned them in.
                displayColumns.AddRange(segmentProperties.Except(
                    new List<PropertyInfo>(displayColumns)));
                foreach (var property in displayColumns) {
                    // Humanize with title casing turns a name such as ChartOfAccountsCode into the
                    // header Chart Of Accounts Code. Each column gets its own converter instance.
                    var column = new DataGridTextColumn {
                        Header = property.Name.Humanize(LetterCasing.Title),
                        Binding = new System.Windows.Data.Binding(property.Name) {
                            Converter = new DataCellViewValueConverter()
                        }
                    };
                    SegmentColumnCollection.Add(column);
                }
            }
        }

        private void LoadMappedSegmentColumns() {
            MappedSegmentColumnCollection.Clear();
            // The explicit cast requires the first mapped segment, when there is one, to be an
            // EpicorMappedSegment, or it throws InvalidCastException. An empty collection yields
            // null and no columns. GetType then reads the runtime type, which may be a subclass.
            var firstMappedSegment = (EpicorMappedSegment)MappedSegments.FirstOrDefault();
            if (firstMappedSegment != null) {
                var mappedSegmentProperties = firstMappedSegment.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
                // The mapping identity comes first, then source fields, then target fields. The
                // same skip-and-append ordering as in LoadSegmentColumns applies.
                var displayColumnNames = new[] { 
                    "MappingId",
                    "MappingDisplayName",
                    "MappingDetailedDescription",
                    "SourceCompany",
                    "SourceCOACode",
                    "SourceSegmentNumber",
                    "SourceSegmentCode",
                    "SourceSegmentName",
                    "SourceSegmentDescription",
                    "SourceSegmentAbbreviation",
                    "SourceSegmentCategory",
                    "SourceSegmentActiveFlag",
                    "TargetCompany",
                    "TargetCOACode",
                    "TargetSegmentNumber",
                    "TargetSegmentCode",
                    "TargetSegmentName",
                    "TargetSegmentDescription",
                    "TargetSegmentAbbreviation",
                    "TargetSegmentCategory",
                    "TargetSegmentActiveFlag"
                };
                var displayColumns = new List<PropertyInfo>();
                foreach (var displayColumn in displayColumnNames) {
                    var segmentProperty = mappedSegmentProperties.FirstOrDefault(p => p.Name == displayColumn);
                    if (segmentProperty != null)
                    {
                        displayColumns.Add(segmentProperty);
                    }
                }

                // Except gets a copy here for the same reason as above. Properties not named in
                // the array follow the named ones.
                displayColumns.AddRange(mappedSegmentProperties.Except(
                    new List<PropertyInfo>(displayColumns)));

                foreach (var property in displayColumns) {
                    var column = new DataGridTextColumn {
                        Header = property.Name.Humanize(LetterCasing.Title),
                        Binding = new System.Windows.Data.Binding(property.Name) {
                            Converter = new DataCellViewValueConverter()
                        }
                    };
                    MappedSegmentColumnCollection.Add(column);
                }
            }
        }
    }
}
