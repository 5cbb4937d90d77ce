/*
 * A row for an object listed as deleted. It holds the user's choice, Remove or Leave, as a bound
 * property that raises a change notification only when the value actually changes.
 */
using QuasaRia.Core.ApiClient.Models.RepositoryObjects;
using QuasaRia.UI.WPF.ViewModels.Repository.Objects;

namespace QuasaRia.UI.WPF.ViewModels.Repository.ModifiedObjects
{
    public class DeletedObjectViewModel : ActionRequiredRepositoryObjectViewModel
    {
        #region Instance variables

        /// <summary>
        /// Starts as Remove, because that is the enum's first member and so its zero default. It
        /// stays Remove until the user picks Leave.
        /// </summary>
        private Actions action;

        #endregion

        #region Constructor

        public DeletedObjectViewModel(RepositoryObjectDescriptorModel descriptor)
            : base(descriptor)
        {

        }

        #endregion

        #region Enum

        public enum Actions
        {
            Remove,
            Leave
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
