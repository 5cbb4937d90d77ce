/*
 * Code-behind for the variables editor. It resolves its view model from the IoC container and sets
 * the control's language to the current culture. It also defines the attached property
 * RegisterCommandBindings, which copies a CommandBindingCollection into the CommandBindings of any
 * UIElement. DesignMode switches the minimum width, and a focus handler selects all of a text
 * box's text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Globalization;
using System.Data;


using QuasaRia.Core.Reports.Olap;
using QuasaRia.UI.WPF.ViewModels.Variables;
using QuasaRia.UI.WPF.ViewModels.Repository;
using QuasaRia.Core.IoC;

namespace QuasaRia.UI.WPF.Views.Variables
{
    /// <summary>
    /// Interaction logic for VariablesView.xaml
    /// </summary>
    public partial class VariablesView : UserControl
    {
        #region RegisterCommandBindings

        /// <summary>
        /// The change callback appends the new bindings to the element's own collection. Setting a
        /// different collection later therefore adds to the earlier bindings rather than replacing
        /// them.
        /// </summary>
        public static DependencyProperty RegisterCommandBindingsProperty =
             DependencyProperty.RegisterAttached("RegisterCommandBindings", typeof(CommandBindingCollection), typeof(VariablesView), new PropertyMetadata(null, new PropertyChangedCallback(OnRegisterCommandBindingChanged)));
        public static void SetRegisterCommandBindings(UIElement element, CommandBindingCollection value)
        {
            // A null element is ignored here and makes the getter return null.
            if (element != null)
                element.SetValue(RegisterCommandBindingsProperty, value);
        }
        public static CommandBindingCollection GetRegisterCommandBindings(UIElement element)
        {
            if (element == null)
                return null;
            return (CommandBindingCollection)element.GetValue(RegisterCommandBindingsProperty);
        }
        /// <summary>
        /// Only UIElements with a non-null new collection are handled. Clearing the property leaves
        /// the bindings already copied in place.
        /// </summary>
        static void OnRegisterCommandBindingChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var uiElem = sender as UIElement;
            if (uiElem != null)
            {
                CommandBindingCollection bindings = e.NewValue as CommandBindingCollection;
                if (bindings != null)
                {
                    uiElem.CommandBindings.AddRange(bindings);
                }
            }
        }

        #endregion RegisterCommandBindings

        private bool designMode;
        public VariablesViewModel ViewModel { get; private set; }
        public bool DesignMode { 
            get { return this.designMode; }
            set { 
                this.designMode = value;
                // Design mode sets MinWidth to 1200 and normal mode to 900. The current width
                // itself is not touched.
                this.MinWidth = designMode ? 1200 : 900;
            }
        }

        public VariablesView()
       {
            InitializeComponent();

            // The view model is resolved in the constructor, so it and the data context exist
            // before the control loads.
            this.ViewModel = IocContainer.Instance.Get<VariablesViewModel>();
            this.DataContext = ViewModel;

            // WPF bindings format numbers and dates as en-US unless Language is set, so this makes
            // them follow the user's current culture.
            this.Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
        }

        /// <summary>
        /// Selecting the whole text when the box gets focus lets typing replace the existing value.
        /// </summary>
        private void SelectAllOnFocus(object sender, RoutedEventArgs e)
        {
            var tb = sender as TextBox;
            tb.SelectAll();
        }
    }
}
