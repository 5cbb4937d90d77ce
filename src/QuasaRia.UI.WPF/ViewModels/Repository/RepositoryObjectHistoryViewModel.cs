/*
 * Loads a repository object's version history from the server API when constructed and exposes
 * each entry as a selectable RepositoryObjectViewModel. The open-version command sets
 * RequestToOpenSpecificVersion and calls CloseAction, so the flag and the selected entries stay
 * readable after the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using QuasaRia.Core.ApiClient;
using QuasaRia.Core.ApiClient.Models.RepositoryObjects;
using QuasaRia.Core.IoC;
using QuasaRia.Core.Security.ClaimTypes;
using QuasaRia.UI.WPF.Helpers.Commands;
using QuasaRia.UI.WPF.ViewModels.Repository.Objects;

namespace QuasaRia.UI.WPF.ViewModels.Repository
{
    public class RepositoryObjectHistoryViewModel : QuasaRiaViewModel
    {
        public ObservableCollection<RepositoryObjectViewModel> History { get; } = new ObservableCollection<RepositoryObjectViewModel>();
        /// <summary>
        /// Re-evaluated on every read, so it reflects the current IsSelected flags.
        /// </summary>
        public IEnumerable<RepositoryObjectViewModel> SelectedItems => this.History.Where(c => c.IsSelected).AsEnumerable();
        public RelayCommand OpenVersionCommand { get; private set; }
        public bool RequestToOpenSpecificVersion { get; private set; }

        public Action CloseAction { get; set; }

        public RepositoryObjectHistoryViewModel(RepositoryAttributesViewModel repositoryObjectModel)
        {
            ClaimTypes claimTypes = new ClaimTypes();
            this.OpenVersionCommand = new RelayCommand("Open Version", claimTypes.Unsecured, p => OpenVersion(p));

            // The request runs synchronously inside the constructor, with the object's Guid passed
            // as a string.
            var apiResult = IocContainer.Instance.Get<QuasaRiaServerApi>()
                                        .RepositoryObjects.History(repositoryObjectModel.Id.ToString(), false, 0);
            // If the call fails, History stays empty and no error is reported.
            if (apiResult.ResultOk)
            {
                foreach(RepositoryObjectDescriptorModel item in apiResult.Result)
                {
                    var repositoryObjectViewModel = new RepositoryObjectViewModel(item);

                    this.History.Add(repositoryObjectViewModel);
                }
            }
        }

        private void OpenVersion(object parameter)
        {
            // Set before CloseAction runs, so the flag is already true when the close handler
            // executes; CloseAction must be assigned before the command is executed.
            this.RequestToOpenSpecificVersion = true;
            this.CloseAction.Invoke();
        }
    }
}
