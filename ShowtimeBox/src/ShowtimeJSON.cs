using System.IO;

namespace ShowtimeBox
{
    public class ShowTimeJSON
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
        /// The showtime text
        /// </summary>
        public string ShowtimeText { get; set; }

        /// <summary>
        /// Copies only the paths and text, leaving out the bitmaps. A null show throws
        /// NullReferenceException.
        /// </summary>
        public ShowTimeJSON(ShowTimeObject show)
        {
            this.logoWebPath = show.logoWebPath;
            this.backgroundImageWebPath = show.backgroundImageWebPath;
            this.mpaaImageWebPath = show.mpaaImageWebPath;
            this.ShowtimeText = show.ShowtimeText;
        }
    }
}
