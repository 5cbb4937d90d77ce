namespace QuasaRia.SharedClientServices.MemberSelection
{
    /// <summary>
    /// How the end of an inclusive date range is given: a specific date, today, or the as-of date.
    /// </summary>
    public enum InclusiveDateMemberSelectionType
    {
        SpecificDate,
        DynamicDateToday,
        AsOfDate
    }
}
