/*
 * Declares the contracts for find and replace. An action reports whether its selection contains
 * text, replaces that text, and can return a warning about sub-items. A searchable view model
 * exposes an expression and a calculated member, and the settings pair a find element with a
 * replace element.
 */
using System.Collections.Generic;
using QuasaRia.Core.Olap.Elements;
using QuasaRia.Core.Olap.Elements.Members.Calculations;
using QuasaRia.Core.Olap.Selections;
using QuasaRia.UI.WPF.ViewModels.Selections;

namespace QuasaRia.UI.WPF.Helpers.FindReplace
{
    public interface ISearchAndReplaceAction
    {
        ISearchableViewModel ViewModel { get; }
        string SelectionText { get; }
        bool Contains(string findText);
        void Replace(string findText, string replaceText);
        string SubItemsContainTextWarning(string findText);
    }

    /// <summary>
    /// Because it is internal, only this assembly sees it. It extends the searchable contract with
    /// a condition list and a filter selections view model.
    /// </summary>
    internal interface ISearchableConditionViewModel : ISearchableViewModel
    {
        List<ISelection> Condition { get; set; }

        SelectionsViewModel FilterSelectionsViewModel { get; set; }
    }
    public interface ISearchableViewModel
    {
        string Expression { get; set; }
        CalculatedMember CalculatedMember { get; set; }
    }
    public interface IFindAndReplaceSettings
    {
        OlapElement FindItem { get; set; }
        OlapElement ReplaceItem { get; set; }
    }
}
