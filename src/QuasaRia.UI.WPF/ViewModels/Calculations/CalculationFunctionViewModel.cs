/*
 * Holds the display text of one calculation function and matches search text against it.
 */
using System;
using System.Linq;
using QuasaRia.Core;

namespace QuasaRia.UI.WPF.ViewModels.Calculations
{
    public class CalculationFunctionViewModel : QuasaRiaViewModel
    {

        public string Name { get; set; }
        public string Code { get; set; }
        public string Syntax { get; set; }
        public string Description { get; set; }
        public string GroupName { get; set; }

        /// <summary>
        /// Matches when any of Name, Code, Syntax or Description contains searchText, ignoring
        /// case. GroupName is not searched.
        /// </summary>
        public bool Matches(string searchText)
        {
            return (new[] {Name, Code, Syntax, Description})
                .Any(s => s != null && s.IndexOf(searchText, StringComparison.CurrentCultureIgnoreCase) >= 0);
        }
    }
}
