// Stand-in for the XBMCRPC client library: the Kodi JSON-RPC request and reply types that
// XbmcMediaInterface uses. Member names are Kodi's JSON names; enum values are sent as their names.
namespace XBMCRPC.Application.Property
{
    public enum Name { name, version }

    public class Value
    {
        public string name { get; set; }
        public VersionInfo version { get; set; }
        public class VersionInfo
        {
            public int major { get; set; }
            public int minor { get; set; }
            public string tag { get; set; }
        }
    }
}

namespace XBMCRPC.Player
{
    public enum Type { video, audio, picture }
}

namespace XBMCRPC.Media
{
    public class Artwork
    {
        public string poster { get; set; }
        public string fanart { get; set; }
    }

    public class UniqueID
    {
        public string imdb { get; set; }
    }
}

namespace XBMCRPC.Media.Details
{
    public class Base
    {
        public string thumbnail { get; set; }
    }
}

namespace XBMCRPC.List
{
    public class Item : Media.Details.Base
    {
        public enum typeEnum { Unknown, Movie, Episode, MusicVideo, Song, Picture, Channel }
        public int id { get; set; }
        public typeEnum type { get; set; }
        public string label { get; set; }
    }

    public class Limits
    {
        public int start { get; set; }
        public int end { get; set; }
    }
}

namespace XBMCRPC.List.Fields
{
    public enum AllItem { comment, originaltitle, showtitle, thumbnail }
    public class All : FieldList<AllItem> { }
}

namespace XBMCRPC.Video
{
    public class Streams
    {
        public audioItem[] audio { get; set; }
        public videoItem[] video { get; set; }
        public class audioItem
        {
            public int channels { get; set; }
            public string codec { get; set; }
        }
        public class videoItem
        {
            public double aspect { get; set; }
            public string codec { get; set; }
            public int duration { get; set; }
            public int height { get; set; }
        }
    }
}

namespace XBMCRPC.Video.Fields
{
    public enum MovieItem { imdbnumber, mpaa, genre, title, thumbnail, fanart, tagline, streamdetails, trailer, file, studio }
    public class Movie : FieldList<MovieItem> { }

    public enum EpisodeItem { title, showtitle, runtime, tvshowid, fanart, thumbnail, streamdetails, file }
    public class Episode : FieldList<EpisodeItem> { public static Episode AllFields() => All<Episode>(); }

    public enum TVShowItem { fanart, thumbnail, mpaa, studio }
    public class TVShow : FieldList<TVShowItem> { public static TVShow AllFields() => All<TVShow>(); }
}

namespace XBMCRPC.Video.Details
{
    public class Movie
    {
        public string title { get; set; }
        public string tagline { get; set; }
        public string mpaa { get; set; }
        public string plot { get; set; }
        public string plotoutline { get; set; }
        public string genre { get; set; }
        public string studio { get; set; }
        public string runtime { get; set; }
        public int year { get; set; }
        public string thumbnail { get; set; }
        public string fanart { get; set; }
        public string[] art { get; set; }
        public string trailer { get; set; }
        public string imdbnumber { get; set; }
        public string file { get; set; }
        public Streams streamdetails { get; set; }
    }

    public class Episode
    {
        public string title { get; set; }
        public string showtitle { get; set; }
        public string runtime { get; set; }
        public int tvshowid { get; set; }
        public string thumbnail { get; set; }
        public string fanart { get; set; }
        public string file { get; set; }
        public Streams streamdetails { get; set; }
    }

    public class TVShow
    {
        public string thumbnail { get; set; }
        public string fanart { get; set; }
        public string mpaa { get; set; }
        public string studio { get; set; }
    }
}

namespace XBMCRPC.Video12
{
    public class Streams
    {
        public Video.Streams.audioItem[] audio { get; set; }
        public videoItem[] video { get; set; }
        public class videoItem : Video.Streams.videoItem { }
    }
}

namespace XBMCRPC.Video12.Fields
{
    public enum MovieItem12 { imdbnumber, uniqueid, title, mpaa, genre, thumbnail, fanart, tagline, streamdetails, trailer, file, studio, art }
    public class Movie : FieldList<MovieItem12> { public static Movie AllFields() => All<Movie>(); }

    public enum EpisodeItem12 { tvshowid, originaltitle, rating, title, thumbnail, fanart, file, streamdetails, episode, showtitle, season, art, uniqueid }
    public class Episode : FieldList<EpisodeItem12> { }

    public enum TVShowItem { thumbnail, art, fanart, mpaa, studio }
    public class TVShow12 : FieldList<TVShowItem> { public static TVShow12 AllFields() => All<TVShow12>(); }

    public enum SeasonItem { thumbnail }
    public class Season : FieldList<SeasonItem> { }
}

namespace XBMCRPC.Video12.Details
{
    public class Movie12
    {
        public string title { get; set; }
        public string tagline { get; set; }
        public string mpaa { get; set; }
        public string plot { get; set; }
        public string plotoutline { get; set; }
        public string[] genre { get; set; }
        public string[] studio { get; set; }
        public string runtime { get; set; }
        public int year { get; set; }
        public string thumbnail { get; set; }
        public string fanart { get; set; }
        public Media.Artwork art { get; set; }
        public string trailer { get; set; }
        public string imdbnumber { get; set; }
        public Media.UniqueID uniqueid { get; set; }
        public string file { get; set; }
        public Streams streamdetails { get; set; }
    }

    public class Episode12
    {
        public string title { get; set; }
        public string showtitle { get; set; }
        public string runtime { get; set; }
        public int tvshowid { get; set; }
        public string thumbnail { get; set; }
        public string fanart { get; set; }
        public string file { get; set; }
        public Streams streamdetails { get; set; }
    }

    public class TVShow12
    {
        public string thumbnail { get; set; }
        public string fanart { get; set; }
        public Media.Artwork art { get; set; }
        public string mpaa { get; set; }
        public string[] studio { get; set; }
    }
}

namespace XBMCRPC.Audio.Fields
{
    public enum SongItem { title, artist, duration, year, file }
    public class Song : FieldList<SongItem> { public static Song AllFields() => All<Song>(); }
}

namespace XBMCRPC.Audio.Details
{
    public class Song
    {
        public string file { get; set; }
        public string title { get; set; }
        public string artist { get; set; }
        public string label { get; set; }
        public int duration { get; set; }
        public int year { get; set; }
    }
}

namespace XBMCRPC.Audio12.Fields
{
    public enum SongItem { album, artist, title, thumbnail, year, albumartist, displayartist, duration, file, track, fanart }
    public class Song : FieldList<SongItem> { }
}

namespace XBMCRPC.Audio12.Details
{
    public class Song
    {
        public string file { get; set; }
        public string title { get; set; }
        public string[] artist { get; set; }
        public int duration { get; set; }
        public int year { get; set; }
        public string thumbnail { get; set; }
        public string fanart { get; set; }
    }
}

namespace XBMCRPC.Methods.Player
{
    public class GetActivePlayersResponse
    {
        public int playerid { get; set; }
        public XBMCRPC.Player.Type type { get; set; }
    }

    public class GetItemResponse
    {
        public List.Item item { get; set; }
    }
}

namespace XBMCRPC.Methods.Playlist
{
    public class GetItemsResponse
    {
        public List.Item[] items { get; set; }
    }
}

namespace XBMCRPC.Methods.VideoLibrary
{
    public class GetMovieDetailsResponse { public Video.Details.Movie moviedetails { get; set; } }
    public class GetEpisodeDetailsResponse { public Video.Details.Episode episodedetails { get; set; } }
    public class GetTVShowDetailsResponse { public Video.Details.TVShow tvshowdetails { get; set; } }
}

namespace XBMCRPC.Methods.AudioLibrary
{
    public class GetSongDetailsResponse { public Audio.Details.Song songdetails { get; set; } }
}

namespace XBMCRPC.Methods12.VideoLibrary12
{
    public class GetMovieDetailsResponse { public Video12.Details.Movie12 moviedetails { get; set; } }
    public class GetEpisodeDetailsResponse { public Video12.Details.Episode12 episodedetails { get; set; } }
    public class GetTVShowDetailsResponse { public Video12.Details.TVShow12 tvshowdetails { get; set; } }
    public class GetMoviesResponse { public Video12.Details.Movie12[] movies { get; set; } }
    public class GetRecentlyAddedMoviesResponse { public Video12.Details.Movie12[] movies { get; set; } }
    public class GetSeasonsResponse { }
    public class GetMoviesfilter1 { public int genreid { get; set; } }
}

namespace XBMCRPC.Methods12.AudioLibrary12
{
    public class GetSongDetailsResponse { public Audio12.Details.Song songdetails { get; set; } }
}
