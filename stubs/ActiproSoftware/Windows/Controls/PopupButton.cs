// Stand-in for ActiproSoftware.Windows.Controls.PopupButton (ActiproSoftware WPF Shared, not served here).
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ActiproSoftware.Windows.Controls
{
    /// <summary>
    /// A button that shows its <see cref="PopupContent"/> in a popup below itself when clicked.
    /// </summary>
    public class PopupButton : Button
    {
        /// <summary>
        /// Identifies the <see cref="IsPopupOpen"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsPopupOpenProperty = DependencyProperty.Register(
            nameof(IsPopupOpen), typeof(bool), typeof(PopupButton), new PropertyMetadata(false, OnIsPopupOpenChanged));

        private readonly Popup popup = new Popup { StaysOpen = false };

        public PopupButton()
        {
            this.popup.PlacementTarget = this;
            this.popup.Closed += (s, e) =>
            {
                this.IsPopupOpen = false;
                this.PopupClosed?.Invoke(this, new RoutedEventArgs());
            };
        }

        /// <summary>
        /// Occurs before the popup opens; a handler can cancel the opening.
        /// </summary>
        public event EventHandler<CancelRoutedEventArgs> PopupOpening;

        /// <summary>
        /// Occurs after the popup has closed.
        /// </summary>
        public event RoutedEventHandler PopupClosed;

        /// <summary>
        /// Gets or sets whether the popup is open.
        /// </summary>
        public bool IsPopupOpen
        {
            get => (bool)this.GetValue(IsPopupOpenProperty);
            set => this.SetValue(IsPopupOpenProperty, value);
        }

        /// <summary>
        /// Gets or sets the content shown in the popup.
        /// </summary>
        public object PopupContent
        {
            get => this.popup.Child;
            set => this.popup.Child = value as UIElement ?? new ContentPresenter { Content = value };
        }

        /// <summary>
        /// Toggles the popup.
        /// </summary>
        protected override void OnClick()
        {
            base.OnClick();
            this.IsPopupOpen = !this.IsPopupOpen;
        }

        private static void OnIsPopupOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = (PopupButton)d;
            if ((bool)e.NewValue)
            {
                var args = new CancelRoutedEventArgs();
                button.PopupOpening?.Invoke(button, args);
                if (args.Cancel)
                {
                    button.IsPopupOpen = false;
                    return;
                }

                button.popup.IsOpen = true;
            }
            else
            {
                button.popup.IsOpen = false;
            }
        }
    }
}
