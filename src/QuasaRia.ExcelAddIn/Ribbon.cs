using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using QuasaRia.Excel.AddIn.Properties;
using QuasaRia.Excel.AddIn.ViewModels;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.ViewModels.DrillThroughs;
using Microsoft.Office.Core;

namespace QuasaRia.Excel.AddIn
{
    /// <summary>
    /// The add-in's ribbon (Ribbon.xml): a button executes its command of the
    /// <see cref="ExcelAddInViewModel"/>, and is enabled while that command can execute.
    /// </summary>
    [ComVisible(true)]
    public class Ribbon : IRibbonExtensibility
    {
        private IRibbonUI ribbon;
        private List<DrillThroughMenuItemViewModel> drillThroughs = new List<DrillThroughMenuItemViewModel>();

        private static ExcelAddInViewModel ViewModel => Globals.ThisAddIn.ViewModel;

        /// <summary>
        /// Returns the ribbon XML.
        /// </summary>
        /// <param name="ribbonID">The id of the ribbon Office asks for.</param>
        /// <returns>The ribbon XML.</returns>
        public string GetCustomUI(string ribbonID)
        {
            using (var reader = new StreamReader(typeof(Ribbon).Assembly.GetManifestResourceStream("QuasaRia.Excel.AddIn.Ribbon.xml")))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Called by Office once the ribbon is loaded: the ribbon is refreshed when the view model's state or Excel's selection changes.
        /// </summary>
        /// <param name="ribbonUI">The loaded ribbon.</param>
        public void Ribbon_Load(IRibbonUI ribbonUI)
        {
            this.ribbon = ribbonUI;
            ViewModel.StateChanged += (s, e) => this.ribbon.Invalidate();
            ViewModel.SelectionChanged += (s, e) => this.ribbon.InvalidateControl("Drill");
        }

        public Bitmap LoadImage(string imageName) => (Bitmap)Resources.ResourceManager.GetObject(imageName, Resources.Culture);

        public bool GetEnabled(IRibbonControl control) => this.CommandOf(control.Id)?.CanExecute(null) ?? ViewModel.HasActiveReport;

        /// <summary>
        /// The buttons' callback: executes the command of the clicked button.
        /// </summary>
        /// <param name="control">The clicked button.</param>
        public void OnAction(IRibbonControl control) => this.CommandOf(control.Id).Execute(null);

        public void OnShowSidePanel(IRibbonControl control) => ViewModel.ShowSidePanel();

        /// <summary>
        /// Builds the Drill menu: one button for each drill-through visible from the selected cell of the active report.
        /// </summary>
        /// <param name="control">The Drill menu.</param>
        /// <returns>The menu XML.</returns>
        public string GetDrillContent(IRibbonControl control)
        {
            ExcelReportViewModel report = ViewModel.ActiveReport;
            this.drillThroughs = report == null
                ? new List<DrillThroughMenuItemViewModel>()
                : report.VisibleDrillThroughs(report.GetSelectedCell()).ToList();

            XNamespace ns = "http://schemas.microsoft.com/office/2009/07/customui";
            return new XElement(
                ns + "menu",
                this.drillThroughs.Select((d, i) => new XElement(
                    ns + "button",
                    new XAttribute("id", "Drill" + i),
                    new XAttribute("label", d.DrillThrough.Caption),
                    new XAttribute("onAction", nameof(this.OnDrill))))).ToString();
        }

        public void OnDrill(IRibbonControl control) => ViewModel.DrillThroughCommand.Execute(this.drillThroughs[int.Parse(control.Id.Substring("Drill".Length))]);

        private RelayCommand CommandOf(string controlId)
        {
            switch (controlId)
            {
                case "OpenReport": return ViewModel.OpenReportCommand;
                case "CloseReport": return ViewModel.CloseReportCommand;
                case "MoveReport": return ViewModel.MoveReportCommand;
                case "RunReport": return ViewModel.RunReportCommand;
                case "RunAllReports": return ViewModel.RunAllReportsCommand;
                case "About": return ViewModel.AboutCommand;
                case "Login": return ViewModel.LoginCommand;
                case "ChangePassword": return ViewModel.ChangePasswordCommand;
                case "WorkbookOptions": return ViewModel.WorkbookOptionsCommand;
                case "AddInOptions": return ViewModel.AddInOptionsCommand;
                case "AutoSave": return ViewModel.ShowAutoSaveViewCommand;
                case "LinkedFilters": return ViewModel.EditLinkedFiltersCommand;
                case "SubmitPlanningValues": return ViewModel.SubmitPlanningValuesCommand;
                case "PreviewPlanningSubmissions": return ViewModel.PreviewPlanningSubmissionsCommand;
                case "Drill": return ViewModel.DrillThroughCommand;
                default: return null;
            }
        }
    }
}
