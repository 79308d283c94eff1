/*
 * Holds the parsed result of a movie artwork lookup: the movie's ids and title plus one list per
 * image category, each element a fanartBase subclass carrying the shared image fields. The
 * constructor sets every string to "" and every list to a new empty list, so the parser can Add
 * without null checks and a failed lookup still returns empty lists. Apart from MovieDisc's two
 * extra fields, the subclasses add nothing; they only give each category its own type.
 */
using System.Collections.Generic;

namespace fanartTV
{
    public class MovieData
    {
        public string imdb_id { get; set; }
        public string tmdb_id { get; set; }
        /// <summary>
        /// Starts empty; getMovieData sets it from the reply's name, which can leave it null when
        /// that property is missing.
        /// </summary>
        public string title { get; set; }
        public List<MovieDisc> movieDiscs { get; set; }
        public List<MovieLogo> movieLogos { get; set; }
        public List<HDMovieLogo> HDMovieLogos { get; set; }
        public List<HDMovieClearArt> HDMovieClearArt { get; set; }
        public List<MovieBackground> MovieBackground { get; set; }
        public List<MovieThumb> MovieThumb { get; set; }
        public List<MovieBanner> MovieBanner { get; set; }
        public List<MoviePoster> MoviePoster { get; set; }
        public List<MovieArt> MovieArt { get; set; }
        public MovieData()
        {
            imdb_id = "";
            tmdb_id = "";
            title = "";
            movieDiscs = new List<MovieDisc>();
            movieLogos = new List<MovieLogo>();
            HDMovieLogos = new List<HDMovieLogo>();
            HDMovieClearArt = new List<HDMovieClearArt>();
            MovieBackground = new List<MovieBackground>();
            MovieThumb = new List<MovieThumb>();
            MovieBanner = new List<MovieBanner>();
            MoviePoster = new List<MoviePoster>();
            MovieArt = new List<MovieArt>();
        }
    }
    /// <summary>
    /// Every field is a string, likes included, as cast from the JSON tokens; previewUrl is derived
    /// from url rather than read from the reply.
    /// </summary>
    public class fanartBase
    {
        public string id { get; set; }
        public string url { get; set; }
        public string lang { get; set; }
        public string likes { get; set; }
        public string previewUrl { get; set; }
    }
    public class MovieDisc : fanartBase
    {
        /// <summary>
        /// Set only for disc images, straight from the moviedisc element; getFanartbase does not
        /// touch it.
        /// </summary>
        public string disc { get; set; }
        public string disc_type { get; set; }
        public MovieDisc() : base() { }
    }
    public class MovieLogo : fanartBase
    {
        public MovieLogo() : base() { }
    }
    public class HDMovieLogo : fanartBase
    {
        public HDMovieLogo() : base() { }
    }
    public class HDMovieClearArt : fanartBase
    {
        public HDMovieClearArt() : base() { }
    }
    public class MovieBackground : fanartBase
    {
        public MovieBackground() : base() { }
    }
    public class MovieThumb : fanartBase
    {
        public MovieThumb() : base() { }
    }
    public class MovieBanner : fanartBase
    {
        public MovieBanner() : base() { }
    }
    public class MoviePoster : fanartBase
    {
        public MoviePoster() : base() { }
    }
    public class MovieArt : fanartBase
    {
        public MovieArt() : base() { }
    }
}
