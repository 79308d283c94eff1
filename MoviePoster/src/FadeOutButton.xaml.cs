/*
 * User control code-behind that only runs InitializeComponent; appearance and behaviour come from
 * its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace MoviePoster
{
    /// <summary>
    /// Interaction logic for FadeOutButton.xaml
    /// </summary>
    public partial class FadeOutButton : UserControl
    {
        public FadeOutButton()
        {
            InitializeComponent();
        }
    }
}
