/*
 * A user control that shows its Image while the pointer is over it and hides it again on leave.
 * Hidden keeps the image's layout space, so the surrounding content does not shift.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Drawing;

namespace MoviePoster {
    /// <summary>
    /// Interaction logic for ImageCheckbox.xaml
    /// </summary>
    public partial class ImageCheckbox : UserControl {
        public ImageCheckbox() {
            InitializeComponent();
        }

        private void Checkbox_MouseEnter(object sender, MouseEventArgs e) {
            Image.Visibility = Visibility.Visible;
        }

        private void Checkbox_MouseLeave(object sender, MouseEventArgs e) {
            Image.Visibility = Visibility.Hidden;
        }
    }
}
