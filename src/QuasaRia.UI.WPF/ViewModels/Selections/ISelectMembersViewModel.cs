/*
 * An internal contract for member selection: it builds the view, gives the dialog title, validates
 * into messages and returns the chosen members.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using QuasaRia.Core.Olap.Elements.Members;
using QuasaRia.Core.Validation;

namespace QuasaRia.UI.WPF.ViewModels.Selections
{
    interface ISelectMembersViewModel
    {
        UserControl CreateUserControl();
        string GetDialogTitle();
        IEnumerable<ValidationMessage> Validate();
        IEnumerable<Member> GetSelectedMembers();
    }
}
