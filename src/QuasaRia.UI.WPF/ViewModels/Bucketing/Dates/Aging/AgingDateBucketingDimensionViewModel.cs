/*
 * Edits an aging date bucketing dimension. The constructor wraps each model bucket member in an
 * AgingDateBucketMemberViewModel and hooks it to the shared MemberPropertyChanged handler, so
 * editing DaysInBucket leads to a range recalculation. Drops and additions first change the view
 * collection, then bring the model dimension into line, then call RecalculateRanges.
 * RecalculateRanges has the model compute the ranges and then refreshes every row. DragOver offers
 * a move with an insert adorner for any non-null payload.
 */
#nullable enable
using QuasaRia.Core.Extensions; 
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Reports.Olap;
using System.Linq;
using GongSolutions.Wpf.DragDrop;

using System.Windows;
using QuasaRia.UI.WPF.Helpers.DragDrop;
using QuasaRia.Core.Olap.Elements.Members.Bucketing.Dates;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions.Bucketing.Dates;

namespace QuasaRia.UI.WPF.ViewModels.Bucketing.Dates.Aging
{
    public class AgingDateBucketingDimensionViewModel : CommonDateBucketingDimensionViewModel, IDropTarget
    {
        private AgingDateBucketingDimension dimension;
        public AgingDateBucketingDimensionViewModel(ICommonDateBucketingDimension dimension, OlapReport report)
            :base(dimension, report)
        {
            // The cast throws if a different ICommonDateBucketingDimension implementation is
            // passed in. This typed field supplies CalculateRanges, ReorderMembers and the owner
            // for new AgingDateBucketMember instances.
            this.dimension = (AgingDateBucketingDimension)dimension;

            foreach (AgingDateBucketMember member in dimension.BucketMembers.Cast<AgingDateBucketMember>())
            {
                AgingDateBucketMemberViewModel viewModel = new AgingDateBucketMemberViewModel(member);
                viewModel.PropertyChanged += MemberPropertyChanged;
                Members.Add(viewModel);
            }
        }

        public override void RecalculateRanges()
        {
            ExecuteSafely(() =>
            {
                dimension.CalculateRanges();
                // Rows are refreshed after CalculateRanges so they read the newly computed
                // EffectiveFrom and EffectiveTo. The cast expects every row to be an aging member
                // view model.
                Members.Cast<AgingDateBucketMemberViewModel>().ForEach(m => m.RefreshUI());
            });
        }

        public void DragOver(IDropInfo dropInfo)
        {
            DragDropHelper.DragOver<AgingDateBucketingDimensionViewModel>(() =>
            {
                if (dropInfo.Data == null)
                {
                    dropInfo.Effects = DragDropEffects.None;
                    return;
                }
                dropInfo.Effects = DragDropEffects.Move;
                dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
            });
        }

        public void Drop(IDropInfo dropInfo)
        {
            ExecuteSafely(() =>
            {
                // The view collection is reordered first, and its resulting order is then pushed
                // into the model. Ranges are recalculated only after both sequences match, so they
                // follow the new order.
                DragDropHelper.DropItem(Members, dropInfo);
                dimension.ReorderMembers(Members.Select(m => m.Member));
                RecalculateRanges();
            });
        }

        protected override void AddNewMember()
        {
            ExecuteSafely(() =>
            {
                // The new member is bound to this dimension. The base overload then names it,
                // subscribes to it, selects it, adds it to the model and recalculates.
                AgingDateBucketMemberViewModel viewModel = new AgingDateBucketMemberViewModel(new AgingDateBucketMember(dimension));
                AddNewMember(viewModel);
            });
        }
    }
}
