/*
 * Event arguments for closing a dialog, carrying a Windows Forms DialogResult as a public field on
 * top of the priority event base.
 */
using System.Windows.Forms;
using QuasaRia.Core.Events;

namespace QuasaRia.UI.WPF.Helpers
{
    public class CloseDialogEventArgs : PriorityEventHandlerEventArgs
    {
        #region Constructors
        public CloseDialogEventArgs() { }
        #endregion

        #region Public Properties
        public DialogResult DialogResult;
        #endregion
    }
}
