/*
 * Pairs a settable IsActive flag with an IsCheckedChanged event for radio-style view models.
 */
using System;

namespace QuasaRia.UI.WPF.Helpers
{
    public interface ICheckableRadioViewModel
    {
        bool IsActive { get; set; }
        event EventHandler<EventArgs> IsCheckedChanged;
    }
}
