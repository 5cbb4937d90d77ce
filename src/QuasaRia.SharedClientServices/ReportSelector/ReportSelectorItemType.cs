namespace QuasaRia.SharedClientServices.ReportSelector
{
    public enum ReportSelectorItemType
    {
        Folder,
        Report
    }
}
