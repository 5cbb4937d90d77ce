/*
 * Hosts a WPF ExcelActionsPane inside a WinForms user control through an ElementHost, and passes
 * report progress, start time and status straight through to the pane's view model. The
 * parameterless constructor builds a default pane in InitializeComponent, and the two-argument
 * constructor then replaces it with one built from the given selections and cancel command. Once
 * the host's window handle exists, the WPF root visual takes the host's name for UI Automation. On
 * Disposed, the handler unhooks events, disposes the host and drops the pane reference.
 */
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.ViewModels.Selections;
using QuasaRia.UI.WPF.Views;
using System;
using System.Drawing;
using System.Windows.Automation;
using System.Windows.Forms;
using System.Windows.Interop;

namespace QuasaRia.Excel.AddIn.SidePanels
{
    /// <summary>
    /// A winforms user control hosting a WPF control (<see cref="ExcelActionsPane"/>).
    /// </summary>
    public class ReportControlPane : UserControl
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Integration.ElementHost elementHost;
        private ExcelActionsPane excelActionsPane;

        /// <summary>
        /// Gets or sets whether a report is in progress, a backer for calling into <see cref="ExcelActionsPaneViewModel"/>.
        /// </summary>
        public bool ReportInProgress
        {
            get
            {
                // The null-conditional makes this return false once the pane reference has been
                // cleared on dispose; the string getters below return null in that case.
                return excelActionsPane?.ViewModel.ReportInProgress ?? false;
            }
            set
            {
                excelActionsPane.ViewModel.ReportInProgress = value;
            }
        }

        /// <summary>
        /// Gets or sets the time that a report was first started, a backer for calling into <see cref="ExcelActionsPaneViewModel"/>.
        /// </summary>
        public string ReportStartTime
        {
            get
            {
                return excelActionsPane?.ViewModel.ReportStartTime;
            }
            set
            {
                excelActionsPane.ViewModel.ReportStartTime = value;
            }
        }

        /// <summary>
        /// Gets or sets the current status of a report, a backer for calling into <see cref="ExcelActionsPaneViewModel"/>.
        /// </summary>
        public string ReportStatus
        {
            get
            {
                return excelActionsPane?.ViewModel.ReportStatus;
            }
            set
            {
                excelActionsPane.ViewModel.ReportStatus = value;
            }
        }

        public bool VisibleBeingChangedByCode { get; internal set; }

        public ReportControlPane()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chaining to this() runs InitializeComponent first, so elementHost already exists when
        /// the new pane is assigned.
        /// </summary>
        public ReportControlPane(SelectionsViewModel selectionsViewModel, RelayCommand cancelRunningReportCommand) : this()
        {
            excelActionsPane = new ExcelActionsPane(selectionsViewModel, cancelRunningReportCommand);
            // This replaces the default pane that InitializeComponent put in the host.
            elementHost.Child = excelActionsPane;

            // See https://stackoverflow.com/questions/2446492/using-automationproperties-with-wpf-controls-hosted-in-winforms-windows
            elementHost.HandleCreated += SetAutomationPropertiesNameProperty;
            Disposed += ReportControlPane_Disposed;
        }

        private void SetAutomationPropertiesNameProperty(object sender, EventArgs e)
        {
            // The WPF visual only has an HwndSource after the host's handle is created, which is
            // why this runs from HandleCreated. The name comes from elementHost.Name, which
            // InitializeComponent sets to "elementHost".
            AutomationProperties.SetName((HwndSource.FromVisual(elementHost.Child) as HwndSource).RootVisual, elementHost.Name);
        }

        private void ReportControlPane_Disposed(object sender, EventArgs e)
        {
            // Ensure that we're disposed off. Inspired from https://stackoverflow.com/a/41207763 on Excel telemetry indicating an leaking object.
            elementHost.HandleCreated -= SetAutomationPropertiesNameProperty;
            elementHost.Dispose();
            // After this the pass-through getters fall back to false or null.
            excelActionsPane = null;
            // The handler unsubscribes itself, so it does not keep a reference to this control.
            Disposed -= ReportControlPane_Disposed;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.elementHost = new System.Windows.Forms.Integration.ElementHost();
            this.excelActionsPane = new QuasaRia.UI.WPF.Views.ExcelActionsPane();
            this.SuspendLayout();
            // 
            // elementHost
            // 
            this.elementHost.BackColor = System.Drawing.Color.White;
            this.elementHost.Dock = System.Windows.Forms.DockStyle.Fill;
            this.elementHost.ForeColor = System.Drawing.Color.Black;
            this.elementHost.Location = new System.Drawing.Point(0, 0);
            this.elementHost.Name = "elementHost";
            this.elementHost.Size = new System.Drawing.Size(150, 150);
            this.elementHost.TabIndex = 0;
            this.elementHost.Text = "excelActionsPane";
            this.elementHost.Child = this.excelActionsPane;
            // 
            // ReportControlPane
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.elementHost);
            this.Name = "ReportControlPane";
            this.ResumeLayout(false);
        }
    }
}
