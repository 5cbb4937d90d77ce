/*
 * Event data carrying the ISelection that changed, assigned through its property after
 * construction.
 */
using QuasaRia.Core.Olap.Selections;
using System;

namespace QuasaRia.UI.WPF.Helpers.Selections
{
    public class SelectionChangedEventArgs : EventArgs
    {
        #region Constructors

        public SelectionChangedEventArgs()
        {
        }

        #endregion

        #region Properties

        public ISelection Selection { get; set; }

        #endregion
    }
}
