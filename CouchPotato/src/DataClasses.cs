/*
 * Plain data holders for movie entries and fan art images. MovieData and TVData start with empty
 * strings and empty lists. fanartBase has no constructor, so its strings stay null until something
 * fills them, as getFanartbase does. Each image kind is its own subclass of fanartBase, and most
 * add nothing, so the lists in TVData are typed by kind. MovieDisc adds disc fields, and the
 * season banner and poster add a season.
 */
using System.Collections.Generic;

namespace CouchPotato
{
    public class MovieData
    {
        public string imdb_id { get; set; }
        public string tmdb_id { get; set; }
        public string title { get; set; }
        public string type { get; set; }
        
        /// <summary>
        /// These defaults hold only until assignment. getWantedMovieList overwrites them, with null
        /// for imdb_id, title or type when that JSON field is missing.
        /// </summary>
        public MovieData()
        {
            imdb_id = "";
            tmdb_id = "";
            title = "";
            type = "";
        }
    }

    /// <summary>
    /// Fields shared by every image kind. previewUrl is derived from url rather than read from
    /// JSON.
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
        public string disc { get; set; }
        public string disc_type { get; set; }
    }

    public class MovieLogo : fanartBase { }
    public class HDMovieLogo : fanartBase { }
    public class HDMovieClearArt : fanartBase { }
    public class MovieBackground : fanartBase { }
    public class MovieThumb : fanartBase { }
    public class MovieBanner : fanartBase { }
    public class MovieArt : fanartBase { }


    public class TVData
    {
        public string thetvdb_id { get; set; }
        public string name { get; set; }

        public List<ClearLogo> clearLogo { get; set; }
        public List<HDTVLogo> hdtvlogo { get; set; }
        public List<HDClearArt> HDClearArt { get; set; }
        public List<CharacterArt> CharacterArt { get; set; }
        public List<TVPoster> TVPoster { get; set; }
        public List<ClearArt> ClearArt { get; set; }
        public List<SeasonThumb> SeasonThumb { get; set; }
        public List<SeasonBanner> SeasonBanner { get; set; }
        public List<ShowBackground> ShowBackground { get; set; }
        public List<TvThumb> TvThumb { get; set; }
        public List<TVBanner> TVBanner { get; set; }
        public List<SeasonPoster> SeasonPoster { get; set; }

        /// <summary>
        /// All twelve lists start empty, so callers can add to them or enumerate them straight away
        /// without null checks.
        /// </summary>
        public TVData()
        {
            thetvdb_id = "";
            name = "";
            clearLogo = new List<ClearLogo>();
            hdtvlogo = new List<HDTVLogo>();
            HDClearArt = new List<HDClearArt>();
            CharacterArt = new List<CharacterArt>();
            TVPoster = new List<TVPoster>();
            ClearArt = new List<ClearArt>();
            SeasonThumb = new List<SeasonThumb>();
            SeasonBanner = new List<SeasonBanner>();
            ShowBackground = new List<ShowBackground>();
            TvThumb = new List<TvThumb>();
            TVBanner = new List<TVBanner>();
            SeasonPoster = new List<SeasonPoster>();
        }
    }

    #region TVShowImages

    public class ClearLogo : fanartBase {  }

    public class HDTVLogo : fanartBase { }

    public class HDClearArt : fanartBase { }

    public class CharacterArt : fanartBase { }

    public class TVPoster : fanartBase { }

    public class ClearArt : fanartBase { }

    public class SeasonThumb : fanartBase { }

    public class SeasonBanner : fanartBase
    {
        /// <summary>
        /// A public field, unlike the inherited members, which are properties.
        /// </summary>
        public string season;
    }

    //Show Background
    public class ShowBackground : fanartBase { }

    //Show Thumb
    public class TvThumb : fanartBase { }

    //Show Banner
    public class TVBanner : fanartBase { }

    public class SeasonPoster : fanartBase
    {
        public string season;
    }
    #endregion
}
