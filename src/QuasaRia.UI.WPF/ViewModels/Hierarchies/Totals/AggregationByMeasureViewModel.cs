using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Validation;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.UI.WPF.Models.Hierarchies;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;

namespace QuasaRia.UI.WPF.ViewModels.Hierarchies.Totals
{
    /// <summary>
    /// A view model for managing <see cref="Aggregation"/> by measure.
    /// </summary>
    public class AggregationByMeasureViewModel : QuasaRiaViewModel
    {
        private OlapReport report;

        private bool hasChanges;

        /// <summary>
        /// Gets a value indicating whether this instance has changes.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has changes; otherwise, <c>false</c>.
        /// </value>
        [TrackChangeProperty]
        public bool HasChanges
        {
            get
            {
                return this.hasChanges;
            }

            private set
            {
                if(this.hasChanges != value)
                {
                    this.hasChanges = value;
                    RaisePropertyChanged(() => this.HasChanges);
                }
            }
        }

        [TrackChangeProperty]
        public ObservableCollection<AggregationModel> Aggregations { get; } = new ObservableCollection<AggregationModel>();

        /// <summary>
        /// Initializes a new instance of the <see cref="AggregationByMeasureViewModel"/> class.
        /// </summary>
        public AggregationByMeasureViewModel()
        { }

        /// <summary>
        /// Sets the report.
        /// </summary>
        /// <param name="report">The report.</param>
        /// <param name="measureAggregations">The measure aggregations.</param>
        public void SetReport(OlapReport report, IEnumerable<KeyValuePair<Member, Aggregation>> measureAggregations)
        {
            Contract.RequiresNotNull(report, "report");
            Contract.RequiresNotNull(measureAggregations, "measureAggregations");

            this.report = report;

            // Each model is subscribed so that an edit to one measure's aggregation is re-raised
            // as a change of Aggregations. Calling this again appends further models and adds
            // another collection handler, so each change is then raised more than once.
            foreach(var kvp in measureAggregations)
            {
                var aggregate = new AggregationModel(kvp.Key, kvp.Value);
                this.Aggregations.Add(aggregate);
                aggregate.PropertyChanged += OnPropertyChanged;
            }

            // The collection handler is attached after the initial items are added, so loading the
            // items raises no collection-change notifications.
            this.Aggregations.CollectionChanged += OnCollectionChanged;
        }

        /// <summary>
        /// Any property change on any model is reported as Aggregations changing, which lets change
        /// tracking on that property see the edit. HasChanges is not set here.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(() => this.Aggregations);
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(() => this.Aggregations);
        }

        /// <summary>
        /// Validates this instance.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<ValidationMessage> Validate()
        {
            return new List<ValidationMessage>().AsEnumerable();
        }
    }
}
