namespace QuasaRia.SharedClientServices.MemberSelection
{
    /// <summary>
    /// The kind of date filter chosen in the date member selection.
    /// </summary>
    public enum DateMemberSelectionType
    {
        NoDateFilter,
        SingleDate,
        InclusiveDateRange,
        DynamicDateToday,
        AsOfDate,
        NullDate,
        CustomFilter
    }
}
