/*
 * Edits a plain date bucketing dimension and mirrors the aging variant with DateBucketMember
 * types. The constructor wraps every model bucket member in a DateBucketMemberViewModel subscribed
 * to MemberPropertyChanged, so DaysInBucket edits recalculate ranges. Drops and new members update
 * the view collection, then the model, then the ranges.
 */
#nullable enable
using QuasaRia.Core.Extensions; 
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap;
using QuasaRia.Core.Reports.Olap;
using System.Linq;
using Xceed.Wpf.Toolkit;
using System.Windows;
using GongSolutions.Wpf.DragDrop;
using QuasaRia.UI.WPF.Helpers.DragDrop;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions.Bucketing.Dates;
using QuasaRia.Core.Olap.Elements.Members.Bucketing.Dates;

namespace QuasaRia.UI.WPF.ViewModels.Bucketing.Dates
{
    public class DateBucketingDimensionViewModel : CommonDateBucketingDimensionViewModel, IDropTarget
    {
        private DateBucketingDimension dimension;
        public DateBucketingDimensionViewModel(ICommonDateBucketingDimension dimension, OlapReport report)
            :base(dimension, report)
        {
            // The cast fails for any other ICommonDateBucketingDimension. This typed field
            // provides CalculateRanges, ReorderMembers and the owner for new DateBucketMember
            // instances.
            this.dimension = (DateBucketingDimension)dimension;

            foreach (DateBucketMember member in dimension.BucketMembers.Cast<DateBucketMember>())
            {
                DateBucketMemberViewModel viewModel = new DateBucketMemberViewModel(member);
                viewModel.PropertyChanged += MemberPropertyChanged;
                Members.Add(viewModel);
            }
        }

        public override void RecalculateRanges()
        {
            ExecuteSafely(() =>
            {
                dimension.CalculateRanges();
                // CalculateRanges runs first so each row's RefreshUI exposes the new EffectiveFrom
                // and EffectiveTo. The cast expects every row to be a DateBucketMemberViewModel.
                Members.Cast<DateBucketMemberViewModel>().ForEach(m => m.RefreshUI());
            });
        }

        public void DragOver(IDropInfo dropInfo)
        {
            DragDropHelper.DragOver<DateBucketingDimensionViewModel>(() =>
            {
                // With no payload the drop is refused. Any other payload is accepted as a move
                // shown with an insert adorner.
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
                DragDropHelper.DropItem(Members, dropInfo);
                // The model order is copied from the already reordered view collection, so the
                // recomputed ranges follow the dropped position.
                dimension.ReorderMembers(Members.Select(m => m.Member));
                RecalculateRanges();
            });
        }

        protected override void AddNewMember()
        {
            ExecuteSafely(() =>
            {
                // The base overload names, subscribes, selects, adds to the model and recalculates
                // the new member.
                DateBucketMemberViewModel viewModel = new DateBucketMemberViewModel(new DateBucketMember(dimension));
                AddNewMember(viewModel);
            });
        }
    }
}
