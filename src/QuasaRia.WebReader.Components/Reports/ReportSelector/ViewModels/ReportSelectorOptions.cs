using QuasaRia.SharedClientServices.ReportSelector;

namespace QuasaRia.WebReader.Components.Reports.ReportSelector.ViewModels
{
    /// <summary>
    ///     User defined parameters for how the report selector should
    ///     obtain data and display that data on the client.
    /// </summary>
    public class ReportSelectorOptions
    {
        /// <summary>
        ///     Pri-loaded collection of folders and reports.
        /// 
        ///     To save on client/server comms overhead we advise to
        ///     load the folders and reports when
        ///     <see cref="QuasaRia.WebReader.Components.Reports.ReportSelector.ReportSelector"/>
        ///     is instantiated, and you can
        ///     cache it for later re-use then in its parent component.
        /// 
        ///     If this collection is null, then the report selector
        ///     will load them from the server. This is not recommended
        ///     because the client would have to wait until that request
        ///     completed asynchronously.
        /// </summary>
        public FoldersAndReportsResult? FoldersAndReports{get;init;}

        /// <summary>
        ///     How should reports be displayed on the client?
        ///     List view or card view?
        /// </summary>
        public ReportSelectorItemDisplayMode ItemDisplayMode { get; init; }
    }
}
