using System;

namespace MoviePosterCommon
{
    public static class APIKeys
    {
        public const string tmdbkey = "YOUR_TMDB_API_KEY";
        public const string fanartTVkey = "YOUR_FANARTTV_API_KEY";
    }

    /// <summary>
    /// One entry of a poster list: the id to look up and where it came from.
    /// </summary>
    public class posterListObject
    {
        public string posterid { get; set; }
        public string title { get; set; }
        public string source { get; set; }
        public string webThumbnail { get; set; }
        public string preferreddisplayid { get; set; }
        public bool? cached { get; set; }

        public posterListObject(string posterid, string title = "", string source = "", string webThumbnail = "", string preferreddisplayid = "", bool? cached = null)
        {
            this.posterid = posterid;
            this.title = title;
            this.source = source;
            this.webThumbnail = webThumbnail;
            this.preferreddisplayid = preferreddisplayid;
            this.cached = cached;
        }

        /// <summary>
        /// Entries with the same posterid are the same title, whatever source listed them: the poster
        /// list's Distinct and Contains keep each title once.
        /// </summary>
        public override bool Equals(object obj)
        {
            posterListObject other = obj as posterListObject;
            return other != null && other.posterid == posterid;
        }

        public override int GetHashCode()
        {
            return posterid == null ? 0 : posterid.GetHashCode();
        }
    }

    /// <summary>
    /// Where the player is in the current file: progress in percent (0-100) and the wall-clock
    /// start and finish of the title.
    /// </summary>
    public class playerProgress
    {
        public double progress { get; set; }
        public DateTime startTime { get; set; }
        public DateTime finishTime { get; set; }
        public string file { get; set; }

        public playerProgress()
        {
        }

        // Every caller passes "" as the last argument; nothing reads it.
        public playerProgress(double progress, DateTime startTime, DateTime finishTime, string file, string title)
        {
            this.progress = progress;
            this.startTime = startTime;
            this.finishTime = finishTime;
            this.file = file;
        }

        public bool equals(playerProgress other)
        {
            return other != null
                && progress.Equals(other.progress)
                && startTime == other.startTime
                && finishTime == other.finishTime
                && file == other.file;
        }
    }

    public class PosterDisplayHeaderObject
    {
        public PosterDisplayHeader id { get; set; }
        public string Name { get; set; }
        public string Imagepath { get; set; }
    }

    public class ExtraArtObject
    {
        public string backgroundImage { get; set; }
        public string bannerImage { get; set; }
        public string discImage { get; set; }
        public string logo { get; set; }
    }
}
