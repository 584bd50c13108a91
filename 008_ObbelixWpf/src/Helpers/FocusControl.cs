/*
 * Lets a bound bool drive focus: the IsFocused attached property calls the SetFocus and ClearFocus
 * extensions, which set or clear the focused element of the object's focus scope via FocusManager.
 */
using System.Windows;
using System.Windows.Input;

namespace Obbelix.Wpf.Helpers
{
    public static class FocusControl
    {
        public static readonly DependencyProperty IsFocusedProperty = DependencyProperty.RegisterAttached("IsFocused", typeof(bool), typeof(FocusControl),
            new UIPropertyMetadata(false, OnIsFocusedPropertyChanged));

        public static bool GetIsFocused(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsFocusedProperty);
        }

        public static void SetIsFocused(DependencyObject obj, bool value)
        {
            obj.SetValue(IsFocusedProperty, value);
        }

        /// <summary>
        /// Runs only when the value changes, so setting true while already true does not refocus.
        /// </summary>
        private static void OnIsFocusedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                d.SetFocus();
            }
            else
            {
                d.ClearFocus();
            }
        }

        public static void ClearFocus(this DependencyObject obj)
        {
            // Clears the scope's focused element, whichever element held it.
            FocusManager.SetFocusedElement(FocusManager.GetFocusScope(obj), null);
        }

        /// <summary>
        /// Without input, the object itself gets focus, so it must implement IInputElement or the
        /// cast throws.
        /// </summary>
        public static void SetFocus(this DependencyObject obj, IInputElement input = null)
        {
            if (input == null)
            {
                input = (IInputElement)obj;
            }
            FocusManager.SetFocusedElement(FocusManager.GetFocusScope(obj), input);
        }
    }
}
