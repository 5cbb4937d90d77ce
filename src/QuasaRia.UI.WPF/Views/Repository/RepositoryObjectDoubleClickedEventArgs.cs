/*
 * Carries the repository object that was double-clicked. The constructor rejects a null item
 * through the contract check, so handlers can read Item without testing it.
 */
using System;
using QuasaRia.Core.Contracts;
using QuasaRia.UI.WPF.ViewModels.Repository.Objects;

namespace QuasaRia.UI.WPF.Views.Repository
{
    public class RepositoryObjectDoubleClickedEventArgs : EventArgs
    {
        public RepositoryObjectViewModel Item { get; private set; }

        public RepositoryObjectDoubleClickedEventArgs(RepositoryObjectViewModel item)
        {
            Contract.RequiresNotNull(item, nameof(item));
            Item = item;
        }
    }
}
