// Stand-in for BlazorContextMenu's MenuAppearingEventArgs and ItemClickEventArgs.
using System;

namespace BlazorContextMenu
{
    /// <summary>
    /// Passed to ContextMenu.OnAppearing just before the menu shows.
    /// </summary>
    public class MenuAppearingEventArgs : EventArgs
    {
        public MenuAppearingEventArgs(object data)
        {
            this.Data = data;
        }

        /// <summary>
        /// The data given to IBlazorContextMenuService.ShowMenu.
        /// </summary>
        public object Data { get; }
    }

    /// <summary>
    /// Passed to Item.OnClick when a menu item is clicked.
    /// </summary>
    public class ItemClickEventArgs : EventArgs
    {
    }
}
