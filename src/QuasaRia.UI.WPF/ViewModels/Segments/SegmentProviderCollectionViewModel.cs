/*
 * Builds one SegmentProviderViewModel for each segment that GetAllSegments returns from a
 * SegmentProviderCollection taken from the IoC container. SegmentProviders is filled only in the
 * constructor. HasSegmentProviders tells whether that list ended up with any entries.
 */
using QuasaRia.Core.ERP.Generic.Segments;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using System.Collections.ObjectModel;
using System.Linq;

namespace QuasaRia.UI.WPF.ViewModels.Segments
{
    /// <summary>
    /// Handles the management of segments.
    /// </summary>
    public class SegmentProviderCollectionViewModel : QuasaRiaViewModel
    {
        private SegmentProviderCollection segmentProviderCollection;
        public ObservableCollection<SegmentProviderViewModel> SegmentProviders { get; } = new ObservableCollection<SegmentProviderViewModel>();

        public bool HasSegmentProviders
        {
            get { return SegmentProviders.Any(); }
        }

        public SegmentProviderCollectionViewModel()
        {
            segmentProviderCollection = IocContainer.Instance.Get<SegmentProviderCollection>();

            foreach (var sp in segmentProviderCollection.GetAllSegments())
            {
                SegmentProviders.Add(new SegmentProviderViewModel(sp));
            }
        }
    }
}
