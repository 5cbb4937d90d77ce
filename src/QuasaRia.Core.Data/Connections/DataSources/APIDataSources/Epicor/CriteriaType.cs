namespace QuasaRia.Core.Data.Connections.DataSources.ApiDataSources.Epicor
{
    /// <summary>
    /// The kind of a BAQ where-clause row: a criterion, or an opening or closing parenthesis.
    /// </summary>
    public enum CriteriaType
    {
        Criteria = 0,
        OpenP = 1,
        ClosedP = 2
    }
}
