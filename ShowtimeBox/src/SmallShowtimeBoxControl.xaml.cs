/*
 * Sets showtime text and three pictures (background, clear art, MPAA) on a WPF user control. Each
 * change runs on the control's UI thread through a blocking Dispatcher.Invoke, and null images are
 * ignored. Each image setter first tries to freeze the bitmap on the calling thread, then freezes
 * and assigns it inside the dispatched action; only the background setter catches failures. A
 * private helper converts a System.Drawing image to a BitmapImage via an in-memory PNG.
 */
namespace ShowtimeBox
{
    /// <summary>
    /// Interaction logic for SmallShowtimeBoxControl.xaml
    /// </summary>
    public partial class SmallShowtimeBoxControl : System.Windows.Controls.UserControl
    {
        public SmallShowtimeBoxControl()
        {
            InitializeComponent();
        }

        public void setShowtimetext(string text)
        {
            this.Dispatcher.Invoke(new System.Action(() => ShowtimetextBox.Content = text));
        }

        public void setBackgroundImage(System.Windows.Media.Imaging.BitmapImage image)
        {
            try
            {
                if (image != null)
                {
                    // CheckAccess is true only when the calling thread owns the bitmap; freezing
                    // it there makes it usable on the UI thread, where the second Freeze finds it
                    // already frozen.
                    if (image.CheckAccess()) image.Freeze();
                    this.Dispatcher.Invoke((new System.Action(() =>
                    {
                        image.Freeze();
                        BackgroundImage.Source = image;
                        BackgroundImage.Source.Freeze();
                    })));
                }
            }
            catch
            {

            }
        }

        public void setClearArtImage(System.Windows.Media.Imaging.BitmapImage image)
        {
            if (image != null)
            {
                if (image.CheckAccess()) image.Freeze();
                this.Dispatcher.Invoke(new System.Action(() =>
                {
                    // No catch here, so an exception from Freeze or the assignment reaches the
                    // caller through Invoke.
                    image.Freeze();
                    clearartImage.Source = image;
                }));
            }
        }

        public void setMpaaImage(System.Windows.Media.Imaging.BitmapImage image)
        {
            if (image != null)
            {
                if (image.CheckAccess()) image.Freeze();
                this.Dispatcher.Invoke(new System.Action(() =>
                {
                    image.Freeze();
                    mpaaImage.Source = image;
                }));
            }
        }

        /// <summary>
        /// Convert an bitmap from System.Drawing to System.Windows.Media.Imaging library.
        /// </summary>
        /// <param name="retreievedImage">The source bitmap from System.Drawing to load image from.</param>
        /// <returns>The converted bitmap in new library and format.</returns>
        private static System.Windows.Media.Imaging.BitmapImage GetBitmapFromImage(System.Drawing.Image retreievedImage)
        {
            System.Windows.Media.Imaging.BitmapImage bitmap = new System.Windows.Media.Imaging.BitmapImage();
            try
            {
                using (var memory = new System.IO.MemoryStream())
                {
                    retreievedImage.Save(memory, System.Drawing.Imaging.ImageFormat.Png);

                    // Rewinds so the decoder reads the PNG from its first byte; OnLoad makes
                    // EndInit read the whole stream before the using block disposes it.
                    memory.Position = 0;
                    bitmap.BeginInit();
                    bitmap.StreamSource = memory;
                    bitmap.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                    bitmap.EndInit();
                }
            }
            catch (System.Exception ex)
            {
            }
            // If saving or decoding throws, the BitmapImage created above is still returned,
            // without a completed load.
            return bitmap;
        }
    }
}
