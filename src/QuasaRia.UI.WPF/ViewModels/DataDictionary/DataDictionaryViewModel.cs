/*
 * Holds the data dictionary for one selected dimension as one entry per connection, shown as
 * selectable tabs. SetDimension is the entry point. Under a wait cursor it validates its inputs,
 * clears the previous entries and asks the schema provider for the dimension's dictionary info in
 * the given cube. It then adds one ConnectionDataDictionaryViewModel per key of that result, with
 * the key as the connection name and its value as the fields. Finally it raises the change for
 * HasDataDictionaryInfo and moves the selection back to the first tab when any entry exists.
 */
using QuasaRia.Core.Contracts;
using QuasaRia.Core.Olap.Elements.Dimensions;
using QuasaRia.Core.Olap.Schema;
using QuasaRia.UI.WPF.Helpers;
using System.Collections.ObjectModel;
using System.Linq;

namespace QuasaRia.UI.WPF.ViewModels.DataDictionary
{
    public class DataDictionaryViewModel : QuasaRiaViewModel
    {
        public ObservableCollection<ConnectionDataDictionaryViewModel> ConnectionDataDictionaryInfos { get; } = new ObservableCollection<ConnectionDataDictionaryViewModel>();

        public bool HasDataDictionaryInfo
        {
            get
            {
                return ConnectionDataDictionaryInfos.Any();
            }
        }

        /// <summary>
        /// Index of the displayed connection entry. The setter raises PropertyChanged only when the
        /// value actually changes.
        /// </summary>
        private int selectedTabIndex = 0;
        public int SelectedTabIndex
        {
            get { return selectedTabIndex; }
            set
            {
                if (this.selectedTabIndex != value)
                {
                    this.selectedTabIndex = value;
                    RaisePropertyChanged(() => SelectedTabIndex);
                }
            }
        }

        public void SetDimension(Dimension dimension, ISchemaProvider schema, string cubeUniqueName)
        {
            using (new QuasaRiaWaitCursor())
            {
                Contract.RequiresNotNull(dimension, "dimension");
                Contract.RequiresNotNull(schema, "schema");
                Contract.RequiresNotNullOrEmpty(cubeUniqueName, "cubeUniqueName");

                // Clearing first keeps entries from a previously set dimension from mixing with
                // the new ones.
                this.ConnectionDataDictionaryInfos.Clear();

                var dictionaryInfo = schema.GetDataDictionaryInfo(dimension, cubeUniqueName);

                // Each key becomes one entry, in the dictionary's enumeration order. The entry's
                // constructor rejects a null or empty key and a null field list.
                foreach (var key in dictionaryInfo.Keys)
                {
                    ConnectionDataDictionaryInfos.Add(
                        new ConnectionDataDictionaryViewModel(dimension, key, dictionaryInfo[key]));
                }

                // HasDataDictionaryInfo is computed rather than stored, so its change must be
                // raised by hand after the collection is rebuilt.
                RaisePropertyChanged(() => HasDataDictionaryInfo);

                // Resetting to 0 keeps the selection on an existing entry after a shorter list
                // replaces a longer one. When the list is empty, the old index is left unchanged.
                if (HasDataDictionaryInfo)
                {
                    SelectedTabIndex = 0;
                }
            }
        }
    }
}
