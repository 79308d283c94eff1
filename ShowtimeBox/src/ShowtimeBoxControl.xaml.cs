/*
 * Sets showtime text and three pictures (background, clear art, MPAA) on a WPF user control. Each
 * change runs on the control's UI thread through a blocking Dispatcher.Invoke, and null images are
 * skipped. Every image setter wraps its freeze-and-assign step in a try inside the dispatched
 * action, so a failure is swallowed on the UI thread, the caller never sees it, and the picture on
 * screen keeps its earlier value. A private helper converts a System.Drawing image to a
 * BitmapImage through an in-memory PNG.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace ShowtimeBox
{
    /// <summary>
    /// Interaction logic for ShowtimeBoxControl.xaml
    /// </summary>
    public partial class ShowtimeBoxControl : System.Windows.Controls.UserControl
    {
        public ShowtimeBoxControl()
        {
            InitializeComponent();
        }

        public void setShowtimetext(string text)
        {
            // Runs synchronously on the UI thread, so the calling thread waits until the label
            // holds the text.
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
                        try
                        {
                            // A frozen bitmap is read-only and may be used across threads; if
                            // Freeze throws, the assignment below is skipped.
                            image.Freeze();
                            BackgroundImage.Source = image;
                            BackgroundImage.Source.Freeze();
                        }
                        catch 
                        {
                        }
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
                    try
                    {
                        image.Freeze();
                        clearartImage.Source = image;
                    }
                    catch
                    { 
                        
                    }
                }));
            }
        }

        public void setMpaaImage(System.Windows.Media.Imaging.BitmapImage image)
        {
            if(image != null)
            {
                this.Dispatcher.Invoke(new System.Action(() => 
                {
                    try
                    {
                        image.Freeze();
                        mpaaImage.Source = image;
                    }
                    catch 
                    { 
                    
                    }
                }));
            }
        }

        private static BitmapImage GetBitmapFromImage(System.Drawing.Image retreievedImage)
        {
            System.Windows.Media.Imaging.BitmapImage bitmap = new BitmapImage();
            try
            {
                using (var memory = new System.IO.MemoryStream())
                {
                    // PNG keeps the pixels lossless; rewinding to 0 lets the decoder start at the
                    // beginning, and OnLoad reads everything at EndInit, so the stream may then be
                    // disposed. On any failure, the bitmap created above is returned without a
                    // finished load.
                    retreievedImage.Save(memory, System.Drawing.Imaging.ImageFormat.Png);

                    memory.Position = 0;
                    bitmap.BeginInit();
                    bitmap.StreamSource = memory;
                    bitmap.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                    bitmap.EndInit();
                    memory.Dispose();
                }
            }
            catch (Exception ex)
            {
            }
            return bitmap;
        }
    }
}
