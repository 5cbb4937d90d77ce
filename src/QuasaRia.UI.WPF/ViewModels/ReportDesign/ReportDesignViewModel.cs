/*
 * Backs the report design panel: SetReport stores an OLAP report and calls Refresh, which rebuilds
 * AvailableDimensions from the report's dimensions minus variable dimensions and then raises
 * DimensionsRefreshed so listeners can react to the new list. Showing the panel through Visible
 * also shows the header message, and that setter starts a background timer that hides the message
 * again after ten seconds. The constructor picks the header text from the application's reader
 * mode and wires ClosePanelViewCommand to hide the panel. Refresh reads Report, so a report has to
 * be supplied through SetReport or Report before it is called.
 */
using System;

using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using QuasaRia.Core.Extensions;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Olap.Elements.Dimensions.Variables;
using QuasaRia.Core.Reports.Olap;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.ViewModels.Generic.Dimensions.DimensionTreeView;
using QuasaRia.Core.Security.ClaimTypes;


namespace QuasaRia.UI.WPF.ViewModels.ReportDesign
{
    public class ReportDesignViewModel : QuasaRiaViewModel
    {
        private DimensionViewModel selectedDimension;
        private OlapReport report;
        private bool headerMessageVisible;
        private bool visible;
        private bool enabled;

        public ObservableCollection<DimensionViewModel> AvailableDimensions { get; } = new ObservableCollection<DimensionViewModel>();
        public ObservableCollection<DimensionViewModel> CuratedDimensions { get; } = new ObservableCollection<DimensionViewModel>();
        
        public DimensionViewModel SelectedDimension
        {
            get => selectedDimension;
            set
            {
                if (selectedDimension == value)
                {
                    return;
                }

                selectedDimension = value;
                
                RaisePropertyChanged(() => SelectedDimension);
            }
        }
        
        public OlapReport Report
        {
            get => report;
            set
            {
                if (report == value)
                {
                    return;
                }

                report = value;
                
                RaisePropertyChanged(() => Report);
            }
        }

        // Hack to prevent shifting of grid header
        // Header message is initialized into the grid header (which determines its size at runtime) and then removed on panel to stop width shifting issues
        public bool Visible
        {
            get => visible;
            set
            {
                if (visible == value)
                {
                    return;
                }

                visible = value;
                // Only the change to visible touches the header message; hiding the panel leaves
                // HeaderMessageVisible as it is.
                if (visible)
                {
                    HeaderMessageVisible = true;
                }
                RaisePropertyChanged(() => Visible);
                
            }
        }

        public bool Enabled  
        {    
            get => enabled;    
            set   
            {            
                if (enabled == value)   
                {    
                    return;    
                }  
                enabled = value;        
                RaisePropertyChanged(() => Enabled);    
            }    
        }   

        public double DesignViewWidth
        {
            get => designViewWidth;
            set
            {
                if (designViewWidth == value)
                {
                    return;
                }

                designViewWidth = value;
                
                RaisePropertyChanged(() => DesignViewWidth);
            }
        }
		
        public event EventHandler<EventArgs> DimensionsRefreshed;

        public string HeaderMessage { get; private set; }

        public bool HeaderMessageVisible
        {
            get => headerMessageVisible;
            set
            {
                if (headerMessageVisible == value)
                {
                    return;
                }
                
                headerMessageVisible = value;

                // The early return skips equal values, so setting true while already true starts
                // no second timer. Each change from false to true starts one task that sleeps ten
                // seconds on a pool thread and then sets the property back to false through this
                // same setter.
                if (headerMessageVisible)
                {
                    Task.Run(() =>
                    {
                        Thread.Sleep(TimeSpan.FromSeconds(10));
                        HeaderMessageVisible = false;
                    });
                }

                RaisePropertyChanged(() => HeaderMessageVisible);
            }
        }
        
        public RelayCommand ClosePanelViewCommand { get; private set; }
        
        /// <summary>
        /// The panel starts at a width of 250 until a view sets DesignViewWidth.
        /// </summary>
        private double designViewWidth = 250;

		public ReportDesignViewModel()
		{
			
				// In reader mode the message leaves out filters as a drop target.
				if (Core.CommonInterfaces.Application.ApplicationInfo.Instance.IsReader)
				{
					HeaderMessage = "Drag and drop dimensions into the grid.";
				}
				else
				{
					HeaderMessage = "Drag and drop dimensions into the grid or filters.";
				}
				
            var claimTypes = new ClaimTypes();
         
            // The command passes claimTypes.Unsecured as its claim and only hides the panel by
            // setting Visible to false.
            ClosePanelViewCommand = new RelayCommand("Close",
                claimTypes.Unsecured,
                p => Visible = false);
		}

        public void SetReport(OlapReport report)
        {
			QuasaRia.Core.Contracts.Contract.RequiresNotNull(report, "report");

            Report = report;

            Refresh();
        }

        public void Refresh()
        {
            // Clearing first means repeated calls replace the list instead of appending a second
            // copy of every dimension.
            AvailableDimensions.Clear();
            // Variable dimensions are filtered out here, so they never appear in the available
            // list.
            var dimensions = Report.AvailableDimensions().Where(d => d is VariableDimension == false);
            AvailableDimensions.AddRange(dimensions.Select(d => DimensionViewModel.Create(d, false)));
            // The event is raised after the list is fully rebuilt, so handlers see the new
            // contents; it is raised even when the list ends up empty.
            DimensionsRefreshed?.Invoke(this, new EventArgs());
        }
    }
}
