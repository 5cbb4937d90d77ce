/*
 * Three kinds of starting date; TodayMember is first, so it is the zero default.
 */
namespace QuasaRia.UI.WPF.ViewModels.Bucketing.Dates
{

    public enum StartingDateMemberType
    {
        TodayMember,

        AsOfDateMember,

        FixedDateMember
    }
   
}
