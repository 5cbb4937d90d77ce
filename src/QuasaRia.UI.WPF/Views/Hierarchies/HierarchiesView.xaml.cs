/*
 * Code-behind that creates its own HierarchiesViewModel, makes it the data context, and defines an
 * attached property for markup. Setting RegisterCommandBindings on an element copies the given
 * command bindings into that element's own CommandBindings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using QuasaRia.UI.WPF.ViewModels.Hierarchies;
using QuasaRia.UI.WPF.ViewModels.Hierarchies.Totals;

namespace QuasaRia.UI.WPF.Views.Hierarchies
{
    public partial class HierarchiesView : UserControl
    {
        public static DependencyProperty RegisterCommandBindingsProperty =
            DependencyProperty.RegisterAttached
            (
                "RegisterCommandBindings",
                typeof(CommandBindingCollection),
                typeof(HierarchiesView),
                new PropertyMetadata(null, OnRegisterCommandBindingChanged)
            );

        public HierarchiesView()
        {
            InitializeComponent();
            DataContext = ViewModel;
        }

        public HierarchiesViewModel ViewModel { get; } = new HierarchiesViewModel();

        /// <summary>
        /// A null element is ignored here, and the getter returns null for it.
        /// </summary>
        public static void SetRegisterCommandBindings(UIElement element, CommandBindingCollection value)
        {
            if (element != null)
                element.SetValue(RegisterCommandBindingsProperty, value);
        }

        public static CommandBindingCollection GetRegisterCommandBindings(UIElement element)
        {
            return element?.GetValue(RegisterCommandBindingsProperty) as CommandBindingCollection;
        }

        /// <summary>
        /// Bindings are only ever added: a replacement value appends its collection without
        /// removing the entries added before it. Null values and non-UIElement targets are ignored.
        /// </summary>
        private static void OnRegisterCommandBindingChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is UIElement element)
                if (e.NewValue is CommandBindingCollection commandBindings)
                    element.CommandBindings.AddRange(commandBindings);
        }
    }
}
