/*
 * Drives a wizard that builds a new OLAP report template in stages. The constructor takes the
 * schema picker from the IoC container. DoCreateReport then makes the OlapReport and its pivot
 * editor from the chosen cube, and DoPivot checks and saves the axes and seeds default selections.
 * SetSelectionControls next saves the managed selections and builds the left-hand selection
 * controls. Each stage reads objects the one before it created, so the calls must run in that
 * order. CanFinish checks the name and short code, and Finish copies the short code onto the
 * template.
 */
using QuasaRia.Core;
using QuasaRia.Core.ApiClient.Models.RepositoryObjects;
using QuasaRia.Core.CommonInterfaces.Schema;
using QuasaRia.Core.Data;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Schema;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Security.SecurityInfo;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.UI.WPF.Helpers.Selections;
using QuasaRia.UI.WPF.ViewModels.RowsAndColumns;
using QuasaRia.UI.WPF.ViewModels.RowsAndColumns.Pivot;
using QuasaRia.UI.WPF.ViewModels.Selections;

using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace QuasaRia.UI.WPF.ViewModels.NewReport
{
    /// <summary>
    /// Every child view model it exposes, and every template property it wraps, works on the single
    /// ReportTemplate instance, so replacing that instance leaves the existing child view models
    /// pointing at the old report.
    /// </summary>
    public class CreateReportTemplateViewModel : QuasaRiaViewModel
    {
        /// <summary>
        /// Used by CanFinish to reject duplicate names. It must be set before CanFinish is read
        /// with a non-blank name and short code, because it is enumerated without a null check.
        /// </summary>
        public IEnumerable<RepositoryObjectDescriptorModel> ExistingTemplates { get; set; }

        /// <summary>
        /// Stays null until DoCreateReport succeeds, and Cancel sets it back to null.
        /// </summary>
        private OlapReport reportTemplate;
        public OlapReport ReportTemplate
        {
            get { return reportTemplate; }
            private set
            {
                if (value != reportTemplate)
                {
                    reportTemplate = value;
                    this.RaisePropertyChanged(() => ReportTemplate);
                }
            }
        }

        private PivotViewModel pivotViewModel;
        public PivotViewModel PivotViewModel
        {
            get { return pivotViewModel; }
            private set
            {
                if (value != pivotViewModel)
                {
                    pivotViewModel = value;
                    this.RaisePropertyChanged(() => PivotViewModel);
                }
            }
        }

        private SelectSchemaViewModel selectSchemaViewModel;
        public SelectSchemaViewModel SelectSchemaViewModel
        {
            get { return selectSchemaViewModel; }
            private set
            {
                if (value != selectSchemaViewModel)
                {
                    selectSchemaViewModel = value;
                    this.RaisePropertyChanged(() => SelectSchemaViewModel);
                }
            }
        }

        private ManageSelectionsViewModel manageSelectionsViewModel;
        public ManageSelectionsViewModel ManageSelectionsViewModel
        {
            get { return manageSelectionsViewModel; }
            private set
            {
                if (value != manageSelectionsViewModel)
                {
                    manageSelectionsViewModel = value;
                    this.RaisePropertyChanged(() => ManageSelectionsViewModel);
                }
            }
        }

        private SelectionsViewModel selectionsViewModel;
        public SelectionsViewModel SelectionsViewModel
        {
            get { return selectionsViewModel; }
            private set
            {
                if (value != selectionsViewModel)
                {
                    selectionsViewModel = value;
                    this.RaisePropertyChanged(() => SelectionsViewModel);
                }
            }
        }

        /// <summary>
        /// Copies the current selection controls back into the template, in the order the controls
        /// list them.
        /// </summary>
        internal void SetSelections()
        {
            // Pushes the selections in their list order; updatingAllSelections is false, so the
            // template's selections are not cleared first.
            ReportTemplate.Selections.SetSelections(SelectionsViewModel.Selections.Select(s => s.Selection), updatingAllSelections: false);
        }

        public string TemplateName
        {
            get { return ReportTemplate?.Name; }
            // Needs ReportTemplate to exist, although the getter returns null safely. While the
            // short code has never been typed by the user, it follows the first character of the
            // name: naming the template "Sales" makes the short code "S".
            set
            {
                if (value != ReportTemplate.Name)
                {
                    ReportTemplate.Name = value;
                    if (shortCodeIsDefault && !string.IsNullOrWhiteSpace(ReportTemplate.Name))
                    {
                        // Writes the field rather than the property so that shortCodeIsDefault
                        // stays true and later name edits keep updating the code.
                        shortCode = ReportTemplate.Name.Substring(0, 1);
                        this.RaisePropertyChanged(() => ShortCode);
                    }

                    this.RaisePropertyChanged(() => TemplateName);
                    // A name change can change whether the template clashes with an existing one,
                    // so CanFinish is re-read.
                    this.RaisePropertyChanged(() => CanFinish);
                }
            }
        }

        private string shortCode;

        public string ShortCode
        {
            get { return shortCode; }
            set
            {
                if (value != shortCode)
                {
                    // Any value set through this property, even one matching the derived default,
                    // stops TemplateName from overwriting the short code again.
                    shortCode = value;
                    shortCodeIsDefault = false;
                    this.RaisePropertyChanged(() => ShortCode);
                    this.RaisePropertyChanged(() => CanFinish);
                }
            }
        }

        public string Summary
        {
            get
            {
                return ReportTemplate?.Properties.Summary;
            }
            set
            {
                // Compares against the getter, so setting a value while ReportTemplate is null
                // fails when it writes to Properties.
                if (Summary != value)
                {
                    ReportTemplate.Properties.Summary = value;
                    this.RaisePropertyChanged(() => Summary);
                }
            }
        }

        /// <summary>
        /// True until the user sets ShortCode, and read only by the TemplateName setter.
        /// </summary>
        private bool shortCodeIsDefault = true;

        public CreateReportTemplateViewModel()
        {
            SelectSchemaViewModel = IocContainer.Instance.Get<SelectSchemaViewModel>();
        }

        /// <summary>
        /// Requires DoPivot to have run first, because it calls Save on the
        /// ManageSelectionsViewModel that DoPivot creates. The wait cursor stays up for the whole
        /// rebuild.
        /// </summary>
        public void SetSelectionControls()
        {
            using (new QuasaRiaWaitCursor())
            {
                try
                {
                    // A TooManyColumnsException thrown by this save is caught, and the selection
                    // controls are still rebuilt.
                    manageSelectionsViewModel.Save();
                }
                catch (Core.Reports.Olap.Axes.TooManyColumnsException)
                {

                }


                // Create the left hand Selection controls based on the report's selections.
                SelectionsViewModel = new SelectionsViewModel(ReportTemplate);

                SelectionsViewModel.SelectorWidth = SelectionsViewModel.DefaultSelectorWidth;

                // Removing a control also removes that selection from the template, which keeps
                // the two lists in step.
                SelectionsViewModel.SelectionRemoved += (sender, args) =>
                {
                    ReportTemplate.Selections.RemoveSelection(args.Selection);
                };

                SelectionsViewModel.SetSelections(ReportTemplate.Selections.SelectionsInOrder());
            }
        }

        /// <summary>
        /// Only the short code is copied here; the name and summary were already written straight
        /// into the template as they were edited.
        /// </summary>
        public void Finish()
        {
            ReportTemplate.ShortCode = shortCode;
        }

        public void Cancel()
        {
            ReportTemplate = null;
        }

        /// <summary>
        /// Requires DoCreateReport to have set PivotViewModel. It returns false when the down axis
        /// is empty, or when the across axis is empty and the user answers No. Only after a true
        /// result are the axes saved, default selections set and a new ManageSelectionsViewModel
        /// built.
        /// </summary>
        public bool DoPivot()
        {
            using (new QuasaRiaWaitCursor())
            {
                bool retval = true;
                UIFactory factory = IocContainer.Instance.Get<UIFactory>();
                // An empty down axis always blocks the pivot, while an empty across axis only asks
                // the user to confirm.
                if (!PivotViewModel.DownDimensions.Any())
                {
                    factory.ShowMessageBox("At least one dimension is required on the down axis.", "No Down Dimensions", MessageBoxButton.OK, MessageBoxImage.Hand);
                    retval = false;
                }
                else if (!PivotViewModel.AcrossDimensions.Any())
                {
                    string message = "You do not have any dimensions on the across axis.  While this will technically work, it may not give the intended results.  Are you sure you want to continue?";
                    retval = factory.ShowMessageBox(message, "No Across Dimensions", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes;

                }

                if (retval)
                {
                    try
                    {
                        PivotViewModel.Save(null);
                    }
                    catch (Core.Reports.Olap.Axes.TooManyColumnsException)
                    {

                    }

                    SetDefaultSelections(ReportTemplate);

                    // Built after the default selections are set, so it starts from the seeded
                    // selections.
                    ManageSelectionsViewModel = new ManageSelectionsViewModel(ReportTemplate, warnedOnAddingFilterForCalculatedDimension: false);
                }

                return retval;
            }
        }

        /// <summary>
        /// Returns false and changes nothing when no cube is selected. Otherwise it replaces
        /// ReportTemplate and PivotViewModel with new instances bound to the chosen cube, its
        /// module and its one schema.
        /// </summary>
        public bool DoCreateReport()
        {
            using (new QuasaRiaWaitCursor())
            {
                bool retval = false;
                if (SelectSchemaViewModel.CubeSelected)
                {
                    ISecurityInfo securityInfo = IocContainer.Instance.Get<ISecurityInfo>();
                    IDataProviderCollection dataProviders = IocContainer.Instance.Get<IDataProviderCollection>();
                    ReportTemplate = new OlapReport(SelectSchemaViewModel.SelectedCube.CubeUniqueName, SelectSchemaViewModel.SelectedCube.ModuleName, new[] { (SchemaIdentifier)SelectSchemaViewModel.SelectedSchema.SchemaIdentifier }, dataProviders, securityInfo);

                    PivotViewModel = new PivotViewModel(ReportTemplate);
                    retval = true;
                }

                return retval;
            }
        }

        /// <summary>
        /// Gathers the down-axis dimensions and then the across-axis ones, and moves the first
        /// measures dimension to the front before asking the report for defaults. For example, down
        /// [Account, Measures] and across [Period] become [Measures, Account, Period].
        /// </summary>
        private void SetDefaultSelections(OlapReport report)
        {
            Core.Collections.UniqueList<Dimension> dimensions = new Core.Collections.UniqueList<Dimension>();
            dimensions.AddRange(report.DownAxis.Dimensions);
            dimensions.AddRange(report.AcrossAxis.Dimensions);

            MeasuresDimension measuresDimension = dimensions.OfType<MeasuresDimension>().FirstOrDefault();
            if (measuresDimension != null)
            {
                dimensions.Remove(measuresDimension);
                dimensions.Insert(0, measuresDimension);
            }

            report.Selections.SetDefaultSelections(dimensions);
        }

        private string validationMessage;
        public string ValidationMessage
        {
            get { return validationMessage; }
            set
            {
                if (value != validationMessage)
                {
                    validationMessage = value;
                    this.RaisePropertyChanged(() => ValidationMessage);
                    // HasValidationMessage is computed from this message, so it is raised together
                    // with it.
                    this.RaisePropertyChanged(() => HasValidationMessage);
                }
            }
        }

        public bool HasValidationMessage => !string.IsNullOrWhiteSpace(ValidationMessage);

        /// <summary>
        /// Reading this sets ValidationMessage as a side effect: the checks run in order (blank
        /// name, blank short code, name already used) and the first one that fails sets the
        /// message. When all pass, the message is cleared. The name check ignores case, so "Sales"
        /// clashes with an existing "SALES".
        /// </summary>
        public bool CanFinish
        {
            get
            {
                bool retval = false;
                if (string.IsNullOrWhiteSpace(ReportTemplate?.Name))
                {
                    ValidationMessage = "The template's name is blank.";
                }
                else if (string.IsNullOrWhiteSpace(ShortCode))
                {
                    ValidationMessage = "The template's ShortCode is blank.";
                }
                else
                {
                    retval = !ExistingTemplates.Any(t => t.Name.CaseInsensitiveEquals(ReportTemplate.Name));
                    if (!retval)
                    {
                        ValidationMessage = "Another template already has that name.";
                    }
                }

                if (retval)
                {
                    ValidationMessage = null;
                }

                return retval;
            }
        }
    }
}
