/*
 * Hosts the element captions panel. Its view model is resolved from the container once in the
 * constructor and used as the DataContext. It also defines the same attached property found on the
 * bucketing view, which lets markup merge a command binding collection into an element's
 * CommandBindings whenever a new collection is assigned.
 */
namespace QuasaRia.UI.WPF.Views.Captions.ElementCaptions
{
    using QuasaRia.UI.WPF.ViewModels.Captions.ElementCaptions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using QuasaRia.Core.IoC;

    /// <summary>
    /// Interaction logic for ElementCaptionsView.xaml
    /// </summary>
    public partial class ElementCaptionsView : UserControl
    {
        #region Constructor
        public ElementCaptionsView()
        {
            InitializeComponent();
            this.ViewModel = IocContainer.Instance.Get<ElementCaptionsViewModel>();
            this.DataContext = this.ViewModel;
        }
        #endregion Constructor

        #region Properties

        #region ViewModel Property
        public ElementCaptionsViewModel ViewModel { get; private set; }
        #endregion //ViewModel

        #endregion Properties

        #region RegisterCommandBindings

        #region RegisterCommandBindingsProperty

        /// <summary>
        /// It is registered with this view as owner and a null default, so elements that never set
        /// it get no extra bindings.
        /// </summary>
        public static DependencyProperty RegisterCommandBindingsProperty =
            DependencyProperty.RegisterAttached(
                "RegisterCommandBindings",
                typeof(CommandBindingCollection),
                typeof(ElementCaptionsView),
                new PropertyMetadata(null, OnRegisterCommandBindingChanged));

        #endregion

        #region SetRegisterCommandBindings
        public static void SetRegisterCommandBindings(UIElement element, CommandBindingCollection value)
        {
            if (element != null)
                element.SetValue(RegisterCommandBindingsProperty, value);
        }
        #endregion //SetRegisterCommandBindings

        #region GetRegisterCommandBindings
        /// <summary>
        /// A null element yields null, and a stored value that is not a CommandBindingCollection
        /// also yields null through the as cast.
        /// </summary>
        public static CommandBindingCollection GetRegisterCommandBindings(UIElement element)
        {
            return element?.GetValue(RegisterCommandBindingsProperty) as CommandBindingCollection;
        }
        #endregion //GetRegisterCommandBindings

        #region OnRegisterCommandBindingChanged
        /// <summary>
        /// Only UIElements carry CommandBindings, so other dependency objects are skipped. Each new
        /// non-null value is added on top of whatever bindings the element already has.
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
    }
}
