/*
 * Holds the name, comment and target folder for saving an object into the repository. The folder
 * selection, the top folders and the current-folder preference are passed straight through to the
 * attached RepositoryViewModel, so it must be set before any of them is used. While a repository
 * view model is attached, each change to its selected items copies the name of the last selected
 * object into Name.
 */
using System.Collections.Generic;
using System.Linq;
using QuasaRia.Core.Extensions;
using QuasaRia.UI.WPF.Helpers.Preferences;
using QuasaRia.UI.WPF.ViewModels.Repository.Objects;
using QuasaRia.UI.WPF.ViewModels.Repository.Objects.Reports;

namespace QuasaRia.UI.WPF.ViewModels.Repository
{
    public class SaveRepositoryObjectViewModel : QuasaRiaViewModel
    {
        #region Instance Variables

        private string name;
        private string comment;
        /// <summary>
        /// The repository view model this instance subscribes to through PropertyChanged.
        /// </summary>
        private RepositoryViewModel repositoryViewModel;

        public RepositoryViewModel RepositoryViewModel
        {
            get
            {
                return repositoryViewModel;
            }
            set
            {
                // Unsubscribing from the old view model first stops it from overwriting Name. It
                // also stops its event from keeping this instance alive.
                if (repositoryViewModel != value)
                {
                    if (repositoryViewModel != null)
                    {
                        this.repositoryViewModel.PropertyChanged -= this.RepositoryViewModel_PropertyChanged;
                    }

                    this.repositoryViewModel = value;

                    // Assigning null detaches from the old view model without attaching a new one.
                    if (repositoryViewModel != null)
                    {
                        this.repositoryViewModel.PropertyChanged += this.RepositoryViewModel_PropertyChanged;
                    }
                }
            }
        }

        #endregion

        #region Properties

        public string Name
        {
            get { return this.name; }
            set
            {
                if (value != this.name)
                {
                    this.name = value;
                    this.RaisePropertyChanged(() => this.Name);
                }
            }
        }

        public string Comment
        {
            get { return this.comment; }
            set
            {
                if (value != this.comment)
                {
                    this.comment = value;
                    this.RaisePropertyChanged(() => this.Comment);
                }
            }
        }

        /// <summary>
        /// Reads and writes the repository's own selection. The notification here is raised on this
        /// object, on top of anything the repository raises itself.
        /// </summary>
        public RepositoryFolderViewModel SelectedFolder
        {
            get { return this.RepositoryViewModel.SelectedFolder; }
            set
            {
                if (this.RepositoryViewModel.SelectedFolder != value)
                {
                    this.RepositoryViewModel.SelectedFolder = value;
                    this.RaisePropertyChanged(() => this.SelectedFolder);
                }
            }
        }

        public IEnumerable<RepositoryFolderViewModel> TopFolders
        {
            get { return this.RepositoryViewModel.TopFolders; }
            set
            {
                if (value != this.RepositoryViewModel.TopFolders)
                {
                    this.RepositoryViewModel.TopFolders = value;
                    this.RaisePropertyChanged(() => this.TopFolders);
                }
            }
        }

        /// <summary>
        /// Unlike the other pass-through properties, this setter does no equality check and raises
        /// no notification.
        /// </summary>
        public CurrentFolderKey CurrentFolderPreferenceKey
        {
            get { return this.RepositoryViewModel.CurrentFolderPreferenceKey; }
            set { this.RepositoryViewModel.CurrentFolderPreferenceKey = value; }
        }

        #endregion

        #region Methods

        public void SaveCurrentFolder()
        {
            this.RepositoryViewModel.SaveCurrentFolder();
        }

        private void RepositoryViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Matched by string, so this must equal the repository's property name "SelectedItems"
            // exactly.
            if (e.PropertyName == "SelectedItems")
            {
                // The last selected item wins. Selecting a report fills Name with the report's
                // name, overwriting any text the user typed. If nothing is selected, or the last
                // item is not a RepositoryObjectViewModel, Name is left unchanged.
                var lastItem = this.RepositoryViewModel.SelectedItems.LastOrDefault();

                if (lastItem != null && lastItem is RepositoryObjectViewModel)
                {
                    Name = lastItem.Name;
                }
            }
        }

        #endregion
    }
}
