// Stand-in for the Xceed Extended WPF Toolkit's ColorPicker and TimePicker: plain WPF controls with the
// members the settings screen uses.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class ColorPicker : Control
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
                SelectedColorChanged?.Invoke(this, new RoutedPropertyChangedEventArgs<Color?>(old, value));
            }
        }
    }

    public class TimePicker : Control
    {
        public DateTime Value { get; set; }
    }
}
