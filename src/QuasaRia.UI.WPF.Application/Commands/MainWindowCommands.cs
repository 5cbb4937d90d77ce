/*
 * Declares the routed Exit command that main window bindings can attach handlers to.
 */
using System.Windows.Input;


namespace QuasaRia.UI.WPF.Application.Commands
{
    public class MainWindowCommands
    {
        public static readonly RoutedUICommand ExitCommand = new RoutedUICommand("Exit", "Exit", typeof(MainWindowCommands));

    }
}
