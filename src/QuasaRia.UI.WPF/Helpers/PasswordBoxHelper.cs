/*
 * Attached properties that let a WPF PasswordBox take part in data binding, since
 * PasswordBox.Password is not a dependency property. Setting BindPassword to true hooks
 * PasswordChanged, so typed text is copied into BoundPassword. When a binding changes
 * BoundPassword, the new text is written back into the box. The private UpdatingPassword flag
 * marks copies that started in the box itself, so the BoundPassword change they cause is not
 * written back into the box again.
 */
using System.Windows;
using System.Windows.Controls;

namespace QuasaRia.UI.WPF.Helpers
{
    public static class PasswordBoxHelper
    {
        public static readonly DependencyProperty BoundPassword =
            DependencyProperty.RegisterAttached("BoundPassword", typeof(string), typeof(PasswordBoxHelper), new PropertyMetadata(string.Empty, OnBoundPasswordChanged));

        public static readonly DependencyProperty BindPassword = DependencyProperty.RegisterAttached(
            "BindPassword", typeof(bool), typeof(PasswordBoxHelper), new PropertyMetadata(false, OnBindPasswordChanged));

        /// <summary>
        /// Per-box flag that is true only while HandlePasswordChanged copies the box's text into
        /// BoundPassword.
        /// </summary>
        private static readonly DependencyProperty UpdatingPassword =
            DependencyProperty.RegisterAttached("UpdatingPassword", typeof(bool), typeof(PasswordBoxHelper), new PropertyMetadata(false));

        private static void OnBoundPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PasswordBox box = d as PasswordBox;

            // Changes to BoundPassword are ignored unless BindPassword is true on the element.
            if (d == null || !GetBindPassword(d))
            {
                return;
            }

            // The handler is detached while Password is assigned, because that assignment raises
            // PasswordChanged and would otherwise copy the same text back; it is attached again
            // afterwards.
            box.PasswordChanged -= HandlePasswordChanged;

            string newPassword = (string)e.NewValue;

            // When the change came from HandlePasswordChanged, the box already holds this text, so
            // it is not assigned again.
            if (!GetUpdatingPassword(box))
            {
                box.Password = newPassword;
            }

            box.PasswordChanged += HandlePasswordChanged;
        }

        private static void OnBindPasswordChanged(DependencyObject dp, DependencyPropertyChangedEventArgs e)
        {
            if (dp is PasswordBox box)
            {
                bool oldValue = (bool)e.OldValue;
                bool newValue = (bool)e.NewValue;

                // Old and new values are handled separately: going from true to false detaches the
                // handler and going from false to true attaches it, so a box has at most this one
                // subscription from here.
                if (oldValue)
                {
                    box.PasswordChanged -= HandlePasswordChanged;
                }

                if (newValue)
                {
                    box.PasswordChanged += HandlePasswordChanged;
                }
            }
        }

        private static void HandlePasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox box = sender as PasswordBox;

            // SetBoundPassword runs OnBoundPasswordChanged synchronously, and the flag set around
            // it makes that callback skip writing the text back into the box.
            SetUpdatingPassword(box, true);
            SetBoundPassword(box, box.Password);
            SetUpdatingPassword(box, false);
        }

        public static void SetBindPassword(DependencyObject dp, bool value)
        {
            dp.SetValue(BindPassword, value);
        }

        public static bool GetBindPassword(DependencyObject dp)
        {
            return (bool)dp.GetValue(BindPassword);
        }

        public static string GetBoundPassword(DependencyObject dp)
        {
            return (string)dp.GetValue(BoundPassword);
        }

        public static void SetBoundPassword(DependencyObject dp, string value)
        {
            dp.SetValue(BoundPassword, value);
        }

        private static bool GetUpdatingPassword(DependencyObject dp)
        {
            return (bool)dp.GetValue(UpdatingPassword);
        }

        private static void SetUpdatingPassword(DependencyObject dp, bool value)
        {
            dp.SetValue(UpdatingPassword, value);
        }
    }
}
