/*
 * Hosts a user control that asks its containing dialog to close when a list item is
 * double-clicked, by raising CloseRequested from the ICanRequestClose contract.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using QuasaRia.UI.WPF.Dialogs;

namespace QuasaRia.UI.WPF.Views.Generic.Dimensions;

public partial class DimensionBasicView : UserControl, ICanRequestClose
{
    public event EventHandler<RequestCloseDialogEventArgs>? CloseRequested;

    public DimensionBasicView()
    {
        this.InitializeComponent();
    }

    private void ListBoxItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // Empty arguments carry no result, so the dialog host must read any selection from
        // elsewhere.
        this.CloseRequested?.Invoke(this, RequestCloseDialogEventArgs.Empty);
    }
}
