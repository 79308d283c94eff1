/*
 * Sets showtime text and three pictures (background, clear art, MPAA) on a WPF user control. Each
 * change runs on the control's UI thread through a blocking Dispatcher.Invoke, so other threads
 * may call the setters. Image setters freeze the bitmap before assigning it and ignore null. A
 * private helper turns a System.Drawing image into a BitmapImage through an in-memory PNG.
 */
namespace ShowtimeBox
{
    /// <summary>
    /// Interaction logic for BigShowtimeBoxControl.xaml
    /// </summary>
    public partial class BigShowtimeBoxControl : System.Windows.Controls.UserControl
    {
        public BigShowtimeBoxControl()
        {
            InitializeComponent();
        }

        public void setShowtimetext(string text)
        {
            // Invoke is synchronous, so the caller waits until the UI thread has set the label.
            this.Dispatcher.Invoke(new System.Action(() => ShowtimetextBox.Content = text));
        }

        public void setBackgroundImage(System.Windows.Media.Imaging.BitmapImage image)
        {
            try
            {
                if (image != null)
                {
                    this.Dispatcher.Invoke((new System.Action(() =>
                    {
                        // Freezing makes the bitmap read-only and shareable across threads; an
                        // exception here comes back through Invoke to the outer catch, which
                        // discards it.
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
                this.Dispatcher.Invoke(new System.Action(() =>
                {
                    // Unlike the background setter, nothing catches here, so a failing Freeze
                    // reaches the caller of this method.
                    image.Freeze();
                    clearartImage.Source = image;
                }));
            }
        }

        public void setMpaaImage(System.Windows.Media.Imaging.BitmapImage image)
        {
            if (image != null)
            {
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

                    // Rewinding lets the decoder read the PNG from its first byte; OnLoad reads
                    // the whole stream during EndInit, so the bitmap stays valid after the stream
                    // is disposed.
                    memory.Position = 0;
                    bitmap.BeginInit();
                    bitmap.StreamSource = memory;
                    bitmap.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                    bitmap.EndInit();
                    memory.Dispose();
                }
            }
            catch (System.Exception ex)
            {
            }
            return bitmap;
        }
    }
}
