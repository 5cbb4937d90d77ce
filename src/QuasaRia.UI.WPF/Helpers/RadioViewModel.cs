/*
 * View model for a group of mutually exclusive checkable items. Each added item's IsCheckedChanged
 * is subscribed, and when an item reports itself active it becomes SelectedItem. Assigning
 * SelectedItem clears IsActive on every item in Items and then sets it on the selected one only.
 * SelectedItem can also be set directly, including to null, which leaves no item active.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using QuasaRia.Core.Extensions;
using QuasaRia.UI.WPF.ViewModels;

namespace QuasaRia.UI.WPF.Helpers
{
    public class RadioViewModel : QuasaRiaViewModel
    {
        public ObservableCollection<ICheckableRadioViewModel> Items { get; } = new ObservableCollection<ICheckableRadioViewModel>();

        private ICheckableRadioViewModel selectedItem;
        public ICheckableRadioViewModel SelectedItem
        {
            get => selectedItem;
            set
            {
                if (selectedItem != value)
                {
                    selectedItem = value;
                    // Every item is cleared before the new selection is marked, which keeps at
                    // most one item in Items active.
                    Items.ForEach(i => i.IsActive = false);

                    if (selectedItem != null)
                    {
                        selectedItem.IsActive = true;
                    }
                    RaisePropertyChanged(() => SelectedItem);
                }
            }
        }

        public string GroupName => "Radio";

        public RadioViewModel(IEnumerable<ICheckableRadioViewModel> items)
        {
            foreach (var item in items)
            {
                Add(item);
            }
        }

        public void Add(ICheckableRadioViewModel item)
        {
            item.IsCheckedChanged += OnCheckChanged;
            Items.Add(item);
        }

        public void Remove(ICheckableRadioViewModel item)
        {
            Items.Remove(item);
        }

        /// <summary>
        /// Only activations change the selection; an item reporting that it became inactive is
        /// ignored, so unchecking one does not clear SelectedItem.
        /// </summary>
        private void OnCheckChanged(object sender, System.EventArgs e)
        {
            var radio = (ICheckableRadioViewModel)sender;
            if (radio.IsActive)
            {
                SelectedItem = radio;
            }
        }
    }
}
