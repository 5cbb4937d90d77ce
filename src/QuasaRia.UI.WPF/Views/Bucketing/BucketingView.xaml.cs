/*
 * Hosts the bucketing panel and lets its XAML attach command bindings to elements. It also filters
 * the days-in-bucket input. The view model is resolved from the container in the constructor and
 * kept both as the DataContext and as the ViewModel property.
 */
using System.Windows.Controls;
using System.Windows;
using System.Linq;
using QuasaRia.UI.WPF.ViewModels.Bucketing;
using QuasaRia.Core.IoC;
using System.Windows.Input;

namespace QuasaRia.UI.WPF.Views.Bucketing
{
    /// <summary>
    /// Interaction logic for BucketingView.xaml
    /// </summary>
    public partial class BucketingView : UserControl
    {
        #region Constructor
        public BucketingView()
        {    
            InitializeComponent();
            ViewModel = IocContainer.Instance.Get<BucketingViewModel>();
            DataContext = ViewModel;
        }
        #endregion //Constructor

        #region ViewModel Property
        /// <summary>
        /// The setter is private, so only the constructor assigns it and callers see the instance
        /// that is also the DataContext.
        /// </summary>
        public BucketingViewModel ViewModel { get; private set; }
        #endregion //ViewModel

        #region RegisterCommandBindings

        #region RegisterCommandBindingsProperty

        /// <summary>
        /// The attached property exists so markup can hand a CommandBindingCollection to any
        /// element. Its change callback copies those bindings into the element's own
        /// CommandBindings.
        /// </summary>
        public static DependencyProperty RegisterCommandBindingsProperty =
            DependencyProperty.RegisterAttached(
                "RegisterCommandBindings",
                typeof(CommandBindingCollection),
                typeof(BucketingView),
                new PropertyMetadata(null, OnRegisterCommandBindingChanged));

        #endregion

        #region SetRegisterCommandBindings
        public static void SetRegisterCommandBindings(UIElement element, CommandBindingCollection value)
        {
            // A null element is ignored rather than throwing, and the getter likewise returns null
            // for a null element.
            if (element != null)
                element.SetValue(RegisterCommandBindingsProperty, value);
        }
        #endregion //SetRegisterCommandBindings

        #region GetRegisterCommandBindings
        public static CommandBindingCollection GetRegisterCommandBindings(UIElement element)
        {
            return element?.GetValue(RegisterCommandBindingsProperty) as CommandBindingCollection;
        }
        #endregion //GetRegisterCommandBindings

        #region OnRegisterCommandBindingChanged
        /// <summary>
        /// Each time a non-null collection is assigned, its bindings are appended. Any bindings
        /// added by an earlier value stay, and assigning null adds nothing.
        /// </summary>
        private static void OnRegisterCommandBindingChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is UIElement element)
            {
                if (e.NewValue is CommandBindingCollection command)
                {
                    element.CommandBindings.AddRange(command);
                }
            }
        }
        #endregion //OnRegisterCommandBindingChanged

        #endregion //RegisterCommandBindings
        /// <summary>
        /// Setting Handled blocks the typed text if any character is not a digit. For example, "7"
        /// gets through, while "7a" or "-" is rejected, and empty text is not blocked.
        /// </summary>
        private void DaysInBucketPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = e.Text.Any(c => !char.IsDigit(c));
        }
    }
}
