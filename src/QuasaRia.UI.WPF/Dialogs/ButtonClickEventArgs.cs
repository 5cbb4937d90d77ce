/*
 * Carries an OK or Cancel handler's verdict back to the closing dialog: whether closing may
 * proceed, plus any validation messages to show.
 */
using QuasaRia.Core.Validation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuasaRia.UI.WPF.Dialogs
{
    public class ButtonClickEventArgs : EventArgs
    {
        public bool CanContinue { get; set; } = true;
        public IEnumerable<ValidationMessage> ValidationMessages { get; set; }

        public bool HasMessage => ValidationMessages != null && ValidationMessages.Any();
    }
}
