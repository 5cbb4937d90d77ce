/*
 * A row for an object listed as modified. It holds the user's choice, Reload or Detach Report, as
 * a bound property that raises a change notification only when the value actually changes.
 */
using QuasaRia.Core.ApiClient.Models.RepositoryObjects;
using QuasaRia.Core.Contracts;
using QuasaRia.UI.WPF.ViewModels.Repository.Objects;
using System;
using System.ComponentModel;

namespace QuasaRia.UI.WPF.ViewModels.Repository.ModifiedObjects
{
    public class ModifiedObjectViewModel : ActionRequiredRepositoryObjectViewModel
    {
        #region Instance variables

        /// <summary>
        /// Starts as Reload, because that is the enum's first member and so its zero default. It
        /// stays Reload until the user picks DetachReport.
        /// </summary>
        private Actions action;

        #endregion

        #region Constructor

        public ModifiedObjectViewModel(RepositoryObjectDescriptorModel descriptor)
            : base(descriptor)
        {

        }

        #endregion

        #region Enum

        public enum Actions
        {
            
            /// <summary>
            /// The Description attributes carry readable text, such as "Detach Report" for
            /// DetachReport. The enums of the deleted and missing rows have no such text.
            /// </summary>
            [Description("Reload")]
            Reload,
            [Description("Detach Report")]
            DetachReport
        }

        #endregion

        #region Properties

        // HACK: action property just needed for MVVM because the WPF binding system doesn't work with enums very well
        public Actions Action
        {
            get { return this.action; }
            set
            {
                // Equal values are skipped. A binding that writes back the same value therefore
                // raises no PropertyChanged.
                if (this.action != value)
                {
                    this.action = value;
                    this.RaisePropertyChanged(() => this.Action);
                }
            }
        }

        #endregion
    }
}
