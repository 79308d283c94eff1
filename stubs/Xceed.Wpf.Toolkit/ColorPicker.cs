// Stand-in for the Xceed Extended WPF Toolkit's ColorPicker and TimePicker: plain WPF text boxes with
// the members the settings screen uses. The colour picker shows SelectedColor as #AARRGGBB and takes
// a typed colour (#AARRGGBB, #RRGGBB or a colour name); the time picker shows and takes Value's time
// of day. A typed value is taken when the box loses the keyboard focus; one that cannot be read is
// put back to the value held.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class ColorPicker : TextBox
    {
        private Color? selectedColor;

        public event RoutedPropertyChangedEventHandler<Color?> SelectedColorChanged;

        public Color? SelectedColor
        {
            get { return selectedColor; }
            set
            {
                Color? old = selectedColor;
                selectedColor = value;
                Text = value.HasValue ? value.Value.ToString() : "";
                if (old != value)
                    SelectedColorChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<Color?>(old, value));
            }
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            try
            {
                SelectedColor = (Color)ColorConverter.ConvertFromString(Text.Trim());
            }
            catch (FormatException)
            {
                SelectedColor = selectedColor;
            }
        }
    }

    public class TimePicker : TextBox
    {
        private DateTime value;

        public DateTime Value
        {
            get { return value; }
            set
            {
                this.value = value;
                Text = value.ToString("t", CultureInfo.CurrentCulture);
            }
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            DateTime typed;
            Value = DateTime.TryParse(Text, CultureInfo.CurrentCulture, DateTimeStyles.NoCurrentDateDefault, out typed) ? typed : value;
        }
    }
}
