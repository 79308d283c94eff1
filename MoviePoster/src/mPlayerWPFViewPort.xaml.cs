/*
 * A control that hosts a Windows Forms area and exposes its native window handle as an int. Layout
 * errors raised by that host are swallowed instead of thrown.
 */
using System.Windows;
using System.Windows.Controls;

namespace MoviePoster {
    /// <summary>
    /// Interaction logic for mPlayerWPFViewPort.xaml
    /// </summary>
    public partial class mPlayerWPFViewPort : UserControl {
        public mPlayerWPFViewPort() {
            InitializeComponent();
        }

        public int handle() {
            return (int)windowsFormsHost1.Handle;
        }

        private void windowsFormsHost1_LayoutError(object sender, System.Windows.Forms.Integration.LayoutExceptionEventArgs e) {
            e.ThrowException = false;
            return;
        }
    }
}
