/*
 * Abstract base for dimension security item view models: it holds the wrapped item, rejects null
 * in the constructor, and passes Name and Description straight through from it.
 */
using QuasaRia.Core;
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.DimensionSecurity;
using QuasaRia.Core.Olap.Selections;

namespace QuasaRia.UI.WPF.ViewModels.DimensionSecurity
{
    public abstract class DimensionSecurityItemViewModel : QuasaRiaViewModel
    {
        protected DimensionSecurityItem item;

        public string Name => item.Name;

        public string Description => item.Description;

        public DimensionSecurityItemViewModel(DimensionSecurityItem item)
        {
            Contract.RequiresNotNull(item, nameof(item));
            this.item = item;
        }
    }
}
