using System.Windows.Media.Imaging;
using System.IO;

namespace ShowtimeBox
{
    /// <summary>
    /// Holds both the web paths and the loaded bitmaps for one showing.
    /// </summary>
    public class ShowTimeObject
    {
        /// <summary>
        /// Web Path of user defined logo
        /// </summary>
        public string logoWebPath { get; set; }
        
        /// <summary>
        /// Web Path of user defined background image
        /// </summary>
        public string backgroundImageWebPath { get; set; }

        /// <summary>
        /// Web Path of user defined mpaa image
        /// </summary>
        public string mpaaImageWebPath { get; set; }

        /// <summary>
        /// The logo 
        /// </summary>
        public BitmapImage logo { get; set; }

        /// <summary>
        /// The background image
        /// </summary>
        public BitmapImage backgroundImage { get; set; }

        /// <summary>
        /// The MPAA image
        /// </summary>
        public BitmapImage mpaaImage { get; set; }

        /// <summary>
        /// The showtime text
        /// </summary>
        public string ShowtimeText { get; set; }

        /// <summary>
        /// Strings start empty rather than null. Images start null, and the controls' setters skip
        /// null images, so an unloaded picture leaves the panel unchanged.
        /// </summary>
        public ShowTimeObject()
        {
            this.logo = null;
            this.backgroundImage = null;
            this.mpaaImage = null;
            this.ShowtimeText = "";
            this.logoWebPath = "";
            this.backgroundImageWebPath = "";
            this.mpaaImageWebPath = "";
        }

    }

    public class showtimeinstance 
    {
        public ShowTimeObject showtimeData {get;set;}
        public string imdbid { get; set;}
        public string showtimeguid { get; set;} 

        public showtimeinstance()
        {
         // A new instance always has showtimeData set, so its fields can be read without a null
         // check.
         this.showtimeData = new ShowTimeObject(); 
         this.imdbid = "";
         this.showtimeguid = "";
        }
    }
}
