/*
 * Lets the user pick a dimension of a report and lists the hierarchies that the dimension's
 * configured importers produce for every connection selected in the report. SetDimensions has to
 * run first, because it stores the report that retrieval, Commit and the message panel use.
 * Choosing a dimension triggers RetrieveHierarchies, which finds the dimension in each selected
 * provider's schema, creates the importers by reflection, and fills HierarchiesInDimension with
 * HiearchyViewModel items tagged by connection name. Bill of materials importers also set up a
 * part selection and its view model. ImportCommand re-runs retrieval, Commit writes the chosen
 * part back into the report's selections, and failures are logged and shown in
 * MessagePanelViewModel.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.ERP.Epicor.Hierarchies;
using QuasaRia.Core.ERP.Generic.Hierarchies;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Logging;
using QuasaRia.Core.Olap.DataProviders;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Olap.Elements.Hierarchies;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Olap.Elements.Members.Connections;
using QuasaRia.Core.Olap.Elements.Members.Data;
using QuasaRia.Core.Olap.Elements.Members.Variables;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.Core.Olap.Selections.Variables;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.Core.Reports.Olap.Plugins;
using QuasaRia.Core.Security.ClaimTypes.ReportDesign.Calculations;
using QuasaRia.UI.WPF.Helpers;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.ViewModels.Messages;
using QuasaRia.UI.WPF.ViewModels.Selections.Variables;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace QuasaRia.UI.WPF.ViewModels.Hierarchies.Import
{
    /// <summary>
    /// The View Model for when a hierarchy is selected in a set of hierarchies
    /// </summary>
    public class HiearchyViewModel : QuasaRiaViewModel
    {
        /// <summary>
        /// Backing field for IsChecked; it starts false, so a new item is unchecked.
        /// </summary>
        private bool isChecked;

        /// <summary>
        /// Initializes a new instance of the <see cref="HiearchyViewModel"/> class.
        /// </summary>
        /// <param name="hierarchy"></param>
        /// <param name="connectionName"></param>
        public HiearchyViewModel(Hierarchy hierarchy, string connectionName)
        {
            // Both arguments are required; an empty connection name is rejected as well as a null
            // one.
            Contract.RequiresNotNull(hierarchy, "hierarchy");
            Contract.RequiresNotNullOrEmpty(connectionName, "connectionName");

            this.Hierarchy = hierarchy;
            this.ConnectionName = connectionName;
        }

        /// <summary>
        /// Gets the selected <see cref="Hierarchy"/>.
        /// </summary>
        /// <value>
        /// The selected <see cref="Hierarchy"/>.
        /// </value>
        public Hierarchy Hierarchy { get; private set; }

        /// <summary>
        /// Gets the name of the connection.
        /// </summary>
        /// <value>
        /// The name of the connection.
        /// </value>
        public string ConnectionName { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is checked.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is checked; otherwise, <c>false</c>.
        /// </value>
        public bool IsChecked
        {
            get
            {
                return this.isChecked;
            }

            set
            {
                // Only a real change raises PropertyChanged, so setting the same value again does
                // not notify bindings.
                if (this.isChecked != value)
                {
                    isChecked = value;
                    RaisePropertyChanged(() => IsChecked);
                }
            }
        }
    }

    /// <summary>
    /// A view model for importing <see cref="Hierarchy"/> from an <see cref="IDataProvider"/>.
    /// </summary>
    public class HierarchyImportViewModel : QuasaRiaViewModel
    {
        /// <summary>
        /// Built in the constructor; its parameter is ignored and it calls ImportHierarchies, which
        /// does nothing until a bill of materials view model exists.
        /// </summary>
        public RelayCommand ImportCommand { get; protected set; }

        /// <summary>
        /// Setting this through SelectedDimension runs a full hierarchy retrieval.
        /// </summary>
        private DataDimension selectedDimension;

        public MessagePanelViewModel MessagePanelViewModel { get; } = new MessagePanelViewModel();

        public ObservableCollection<DataDimension> Dimensions { get; } = new ObservableCollection<DataDimension>();

        /// <summary>
        /// Cleared at the start of every retrieval, then filled with the results of every matching
        /// connection and importer.
        /// </summary>
        public ObservableCollection<HiearchyViewModel> HierarchiesInDimension { get; } = new ObservableCollection<HiearchyViewModel>();

        private HiearchyViewModel selectedHierarchy;

        private OlapReport report;

        /// <summary>
        /// Created at most once, during the first retrieval that meets a
        /// BillOfMaterialsHierarchyImporter, and not reset by any shown code; ShowBoMControl
        /// depends on it.
        /// </summary>
        private BOMPartDimensionSelectionViewModel bomPartDimensionSelectionViewModel;

        /// <summary>
        /// Set during retrieval from AllowHierarchyTrimming of each importer created in that
        /// retrieval.
        /// </summary>
        private bool importOptionsAvailable;

        /// <summary>
        /// Initializes a new instance of the <see cref="HierarchyImportViewModel"/> class.
        /// </summary>
        public HierarchyImportViewModel()
        {
            var calculationClaimTypes = new CalculationClaimTypes();
            // The command is registered with the Unsecured claim from CalculationClaimTypes.
            this.ImportCommand = new RelayCommand("Import",
                calculationClaimTypes.Unsecured,
                p => ImportHierarchies());
        }

        /// <summary>
        /// Gets or sets the selected <see cref="DataDimension"/>.
        /// </summary>
        /// <value>
        /// The selected <see cref="DataDimension"/>.
        /// </value>
        public DataDimension SelectedDimension
        {
            get
            {
                return this.selectedDimension;
            }

            set
            {
                // Assigning the current dimension again does not query the providers again.
                if(this.selectedDimension != value)
                {
                    this.selectedDimension = value;
                    // Retrieval runs synchronously under a wait cursor before the change
                    // notifications are raised. ImportOptionsAvailable is raised here
                    // unconditionally, even if retrieval left its value unchanged.
                    RetrieveHierarchies();

                    RaisePropertyChanged(() => SelectedDimension);
                    RaisePropertyChanged(() => ImportOptionsAvailable);
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected <see cref="HiearchyViewModel"/>.
        /// </summary>
        /// <value>
        /// The selected <see cref="HiearchyViewModel"/>.
        /// </value>
        public HiearchyViewModel SelectedHierarchy
        {
            get
            {
                return this.selectedHierarchy;
            }

            set
            {
                if (this.selectedHierarchy != value)
                {
                    this.selectedHierarchy = value;
                    RaisePropertyChanged(() => SelectedHierarchy);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [import options available].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [import options available]; otherwise, <c>false</c>.
        /// </value>
        public bool ImportOptionsAvailable
        {
            get
            {
                return this.importOptionsAvailable;
            }

            set
            {
                if (this.importOptionsAvailable != value)
                {
                    this.importOptionsAvailable = value;
                    RaisePropertyChanged(() => ImportOptionsAvailable);
                }
            }
        }

        /// <summary>
        /// Enumeration representing import level strategy.
        /// </summary>
        public enum ImportLevelOptions
        {
            WholeHierarchy,
            LeavesAndImmediateParent,
            SpecificLevel
        }

        /// <summary>
        /// The default strategy is leaves and their immediate parent.
        /// </summary>
        private ImportLevelOptions importLevelOption = ImportLevelOptions.LeavesAndImmediateParent;
        
        public ImportLevelOptions ImportLevelOption
        {
            get
            {
                return this.importLevelOption;
            }

            set
            {
                if(this.importLevelOption != value)
                {
                    this.importLevelOption = value;
                    RaisePropertyChanged(() => ImportLevelOption);
                    // IsSpecificLevel is derived from this value, so it is notified along with it.
                    RaisePropertyChanged(() => IsSpecificLevel);
                }
            }
        }
        
        /// <summary>
        /// Returns true if <see cref="ImportLevelOption"/> is equal to <see cref="ImportLevelOptions.SpecificLevel"/>.
        /// </summary>
        public bool IsSpecificLevel
        {
            get { return this.importLevelOption == ImportLevelOptions.SpecificLevel; }
        }

        /// <summary>
        /// Default level 2; the setter ignores zero and negative values, so setting 0 keeps the old
        /// level.
        /// </summary>
        private int importLevel = 2;

        public int ImportLevel
        {
            get
            {
                return this.importLevel; 
            }

            set
            {
                if(value != this.importLevel && value > 0)
                {
                    this.importLevel = value;
                    RaisePropertyChanged(() => ImportLevel);
                }
            }
        }

        /// <summary>
        /// Gets the bo m part dimension selection view model.
        /// </summary>
        /// <value>
        /// The bo m part dimension selection view model.
        /// </value>
        public BOMPartDimensionSelectionViewModel BOMPartDimensionSelectionViewModel
        {
            get
            {
                return this.bomPartDimensionSelectionViewModel;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [show bo m control].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [show bo m control]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowBoMControl
        {
            // True once retrieval has created the bill of materials view model; its change is
            // raised when that happens.
            get { return this.bomPartDimensionSelectionViewModel != null; }
        }

        public void SetDimensions(IEnumerable<DataDimension> dimensions, OlapReport report)
        {
            Contract.RequiresNotNull(dimensions, "dimensions");
            Contract.RequiresNotNull(report, "report");

            // The report is kept for later retrievals and Commit, and is also given to the message
            // panel.
            this.report = report;
            this.MessagePanelViewModel.Report = report;

            // Hierarchies from the previous dimension list are dropped, but SelectedDimension
            // itself is not reset here.
            this.Dimensions.Clear();
            this.HierarchiesInDimension.Clear();
            this.SelectedHierarchy = null;
            // Dimensions are shown sorted by caption. Note that the sequence is enumerated again
            // by Count and First.
            dimensions.OrderBy(d => d.Caption).ForEach(this.Dimensions.Add);

            // With exactly one dimension it is selected automatically, which triggers retrieval.
            // With three dimensions nothing is selected and the user chooses one.
            if(dimensions.Count() == 1)
            {
                SelectedDimension = dimensions.First();
            }
        }

        public void ImportHierarchies()
        {
            // Re-running retrieval picks up the part currently chosen in the bill of materials
            // view model; without that view model the command has no effect.
            if(bomPartDimensionSelectionViewModel != null)
            {
                RetrieveHierarchies();
            }
        }

        public void Commit()
        {
            if(bomPartDimensionSelectionViewModel != null)
            {
                // The part chosen in the bill of materials control becomes the single value of the
                // variable.
                var partMember = this.bomPartDimensionSelectionViewModel.BOMPartMemberVariableViewModel.BOMPartMemberMember;
                // The report's existing part variable selection is preferred. Otherwise the
                // selection held by the view model is used, which is the one built during
                // retrieval when the report had none.
                var selection = this.report.Selections.SelectionsInOrder().OfType<BOMPartVariableSelection>().FirstOrDefault();
                if(selection == null)
                {
                    selection = (BOMPartVariableSelection)this.bomPartDimensionSelectionViewModel.Selection;
                }

                selection.UpdateVariableValues(new BOMPartVariableMember[] { partMember });
                // Storing the selection in the report is what makes the chosen part take effect
                // there.
                this.report.Selections.SetSelection(selection);
            }
        }

        private void RetrieveHierarchies()
        {
            try
            {
                using (new QuasaRiaWaitCursor())
                {
                    // Clearing first means each retrieval replaces the list rather than appending
                    // to it.
                    this.HierarchiesInDimension.Clear();

                    var reportProviders = IocContainer.Instance.Get<IDataProviderCollection>();
                    // Only members of the provider connection dimension that appear in the
                    // report's connection selection are queried.
                    var connectionIds = report.Selections.ConnectionSelection();
                    // A cache local to this retrieval: equal importer settings met on several
                    // connections share one importer instance.
                    var hierarchyImporters = new Dictionary<HierarchyImporterSetting, IHierarchyImporter>();
                    foreach(ConnectionMember connectionMember in reportProviders.ConnectionDimension.Members)
                    {
                        if(connectionIds.Contains(connectionMember))
                        {
                            var dataProvider = reportProviders.Get(connectionMember);
                            // The selected dimension is looked up by unique name in this
                            // provider's schema for the report's cube; connections without it are
                            // skipped.
                            var dimension = (DataDimension)dataProvider.Schema.GetDimension(report.CubeUniqueName, SelectedDimension.UniqueName);
                            if(dimension != null)
                            {
                                foreach(var hierarchyImporterSetting in dimension.HierarchyImporters)
                                {
                                    IHierarchyImporter hierarchyImporter;
                                    if(!hierarchyImporters.TryGetValue(hierarchyImporterSetting, out hierarchyImporter))
                                    {
                                        // The importer is created from the setting's assembly and
                                        // type names. A type that is not an IHierarchyImporter
                                        // makes the cast throw, and the catch below handles it.
                                        hierarchyImporter = (IHierarchyImporter)
                                            Activator.CreateInstance(hierarchyImporterSetting.AssemblyName, hierarchyImporterSetting.TypeName).Unwrap();
                                        hierarchyImporters[hierarchyImporterSetting] = hierarchyImporter;
                                        // The last newly created importer wins. For example,
                                        // importers with trimming true and then false leave this
                                        // false.
                                        this.ImportOptionsAvailable = hierarchyImporter.AllowHierarchyTrimming;
                                    }

                                    HierarchyImportArguments arguments;
                                    if(hierarchyImporter is BillOfMaterialsHierarchyImporter)
                                    {
                                        // A bill of materials import needs a part variable
                                        // selection. The report's own selection is reused when one
                                        // exists.
                                        var selection = this.report.Selections.SelectionsInOrder().OfType<BOMPartVariableSelection>().FirstOrDefault();
                                        if(selection == null)
                                        {
                                            var selectionDimension = (DataDimension)report.Schema.GetDimension(report.CubeUniqueName, hierarchyImporter.FilterControlDimensionName);
                                            // The part comes from the first DimensionMember
                                            // selected in the importer's filter control dimension,
                                            // and is null when none is selected.
                                            var selected = ((SingleDimensionSelection)report.Selections.GetSelection(selectionDimension)).SelectedMembers.OfType<DimensionMember>().FirstOrDefault();
                                            var memberVariable = new BOMPartVariableMember();
                                            memberVariable.PartMember = selected;
                                            var variableDim = new BOMPartVariableDimension();
                                            variableDim.PartDimension = selectionDimension;
                                            variableDim.VariableMember = memberVariable;
                                            selection = new BOMPartVariableSelection(variableDim);
                                            // The new variable dimension is passed to the
                                            // VariablesPlugin, but the selection is only added to
                                            // the report by Commit.
                                            this.report.PluginManager.Get<VariablesPlugin>().UpdateBoMVariable(variableDim);
                                        }

                                        // The view model is built from the first selection found
                                        // or created; later retrievals keep it.
                                        if (this.bomPartDimensionSelectionViewModel == null)
                                        {
                                            this.bomPartDimensionSelectionViewModel = new BOMPartDimensionSelectionViewModel(selection, this.report);
                                            RaisePropertyChanged(() => BOMPartDimensionSelectionViewModel);
                                            RaisePropertyChanged(() => ShowBoMControl);
                                        }
                                    }

                                    // Arguments are created for every importer; bill of materials
                                    // arguments also get the report and the part chosen in the
                                    // view model.
                                    arguments = hierarchyImporter.CreateImportArguments(dimension, report, hierarchyImporterSetting);
                                    if(hierarchyImporter is BillOfMaterialsHierarchyImporter)
                                    {
                                        ((EpicorBillOfMaterialsHierarchyImportArguments)arguments).SetPart(this.report, this.bomPartDimensionSelectionViewModel.BOMPartMember);
                                    }

                                    // A validation failure throws, which ends the whole retrieval
                                    // in the catch. Hierarchies added before that point stay in
                                    // the list.
                                    arguments.Validate();
                                    // Each importer's hierarchies are sorted by caption and
                                    // appended in connection-then-importer order, each tagged with
                                    // the provider's connection name.
                                    hierarchyImporter.Import(dimension, dataProvider, arguments)
                                        .OrderBy(h => h.Caption)
                                        .ForEach(h =>
                                        {
                                            this.HierarchiesInDimension.Add(new HiearchyViewModel(h, dataProvider.ConnectionName));
                                        });
                                }
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // Any exception during retrieval is logged with its message and shown in the
                // message panel instead of propagating to the caller or binding.
                IocContainer.Instance.Get<IOldLogger>().Error<HierarchyImportViewModel>(ex.Message, ex);
                this.MessagePanelViewModel.SetError(new Exception[] { ex });
            }
        }
    }
}
