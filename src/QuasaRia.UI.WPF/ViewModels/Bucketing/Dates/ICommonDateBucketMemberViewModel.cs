/*
 * Declares one read-write int, DaysInBucket; nothing here limits its range.
 */
namespace QuasaRia.UI.WPF.ViewModels.Bucketing.Dates
{

    public interface ICommonDateBucketMemberViewModel
    {
        int DaysInBucket { get; set; }
    }
}
