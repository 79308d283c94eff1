/*
 * Holds the parsed result of a TV show artwork lookup: the show's ids and name plus one list per
 * image category, set up like MovieData with empty strings and empty lists by default. Each
 * category type derives from fanartBase, and SeasonBanner and SeasonPoster add a season field of
 * their own.
 */
using System.Collections.Generic;

namespace fanartTV
{
    /// <summary>
    /// getTVData fills only name, thetvdb_id, ShowBackground, hdtvlogo, clearLogo and TVBanner; the
    /// other lists stay empty after it, but all are created so callers can iterate any of them.
    /// </summary>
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
        /// Every list is created here, so none is null even when the reply lacks that category or
        /// the request fails.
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
    public class ClearLogo : fanartBase
    {
        public ClearLogo() : base() { }
    }
    public class HDTVLogo : fanartBase
    {
        public HDTVLogo() : base() { }
    }
    public class HDClearArt : fanartBase
    {
        public HDClearArt() : base() { }
    }
    public class CharacterArt : fanartBase
    {
        public CharacterArt() : base() { }
    }
    public class TVPoster : fanartBase
    {
        public TVPoster() : base() { }
    }
    public class ClearArt : fanartBase
    {
        public ClearArt() : base() { }
    }
    public class SeasonThumb : fanartBase
    {
        public SeasonThumb() : base() { }
    }
    public class SeasonBanner : fanartBase
    {
        /// <summary>
        /// Stays null unless set elsewhere: getFanartbase copies only the base fields.
        /// </summary>
        public string season;
        public SeasonBanner() : base() { }
    }
    public class ShowBackground : fanartBase
    {
        public ShowBackground() : base() { }
    }
    public class TvThumb : fanartBase
    {
        public TvThumb() : base() { }
    }
    public class TVBanner : fanartBase
    {
        public TVBanner() : base() { }
    }
    public class SeasonPoster : fanartBase
    {
        /// <summary>
        /// Same as SeasonBanner's season: nothing in getFanartbase sets it.
        /// </summary>
        public string season;
        public SeasonPoster() : base() { }
    }
}
