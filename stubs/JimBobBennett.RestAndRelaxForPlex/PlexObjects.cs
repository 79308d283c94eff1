// Stands in for JimBobBennett.RestAndRelaxForPlex's PlexObjects: the items of a Plex server's XML
// replies (MediaContainer children), read from the element attributes the Plex HTTP API sends.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using JimBobBennett.RestAndRelaxForPlex.Connection;

namespace JimBobBennett.RestAndRelaxForPlex.PlexObjects
{
    public enum PlayerState { unknown, playing, paused }
    public enum VideoType { unknown, movie }
    public enum SectionType { Unknown, Movie }
    // Plex's streamType numbers.
    public enum StreamType { Video = 1, Audio = 2 }

    // A Plex reply; the plug-in builds one and uses nothing of it.
    public class MediaContainer
    {
    }

    public class User
    {
        public string AuthenticationToken { get; set; }
    }

    public class Player
    {
        public string Title { get; set; }
        public string Address { get; set; }
        public string MachineIdentifier { get; set; }
        public PlayerState State { get; set; }
    }

    public class ExternalIds
    {
        public string ImdbId { get; set; }
        public string TmdbId { get; set; }
    }

    /// <summary>
    /// A library section (/library/sections).
    /// </summary>
    public class Directory
    {
        internal Directory(XElement e)
        {
            key = (string)e.Attribute("key");
            sectionType = (string)e.Attribute("type") == "movie" ? SectionType.Movie : SectionType.Unknown;
        }

        public string key { get; set; }
        public SectionType sectionType { get; set; }
    }

    public class Media
    {
        internal Media(XElement e)
        {
            videoResolution = (string)e?.Attribute("videoResolution") ?? "";
            Parts = e == null ? new List<Part>() : e.Elements("Part").Select(p => new Part(p, e)).ToList();
        }

        public string videoResolution { get; set; }
        public List<Part> Parts { get; set; }
    }

    public class Part
    {
        internal Part(XElement e, XElement media)
        {
            file = (string)e.Attribute("file");
            Streams = e.Elements("Stream").Select(s => new Stream(s, media)).ToList();
        }

        public string file { get; set; }
        public List<Stream> Streams { get; set; }
    }

    public class Stream
    {
        internal Stream(XElement e, XElement media)
        {
            StreamType = (StreamType)((int?)e.Attribute("streamType") ?? 0);
            selected = (string)e.Attribute("selected");
            channels = (string)e.Attribute("channels");
            codec = (string)e.Attribute("codec");
            // A video stream seldom carries its own ratio; the media's then holds.
            aspectRatio = PlexItem.ReadDouble(e.Attribute("aspectRatio") ?? media.Attribute("aspectRatio"));
        }

        public StreamType StreamType { get; set; }
        public string selected { get; set; }
        public string channels { get; set; }
        public string codec { get; set; }
        public double aspectRatio { get; set; }
    }

    /// <summary>
    /// Key is the actor (Plex "tag") and Tag the character (Plex "role"): the plug-in fills
    /// PosterDisplayObject.cast, actor to character, with Key to Tag.
    /// </summary>
    public class Role
    {
        public string Key { get; set; }
        public string Tag { get; set; }
    }

    /// <summary>
    /// What videos and tracks share. Progress is viewOffset / duration (0 to 1); Duration is in ms.
    /// </summary>
    public abstract class PlexItem
    {
        internal PlexItem(XElement e, PlexServerConnection server)
        {
            Title = (string)e.Attribute("title");
            Summary = (string)e.Attribute("summary");
            Year = (int?)(e.Attribute("year") ?? e.Attribute("parentYear")) ?? 0;
            Duration = (long?)e.Attribute("duration") ?? 0;
            Progress = Duration > 0 ? ((long?)e.Attribute("viewOffset") ?? 0) / (double)Duration : 0;
            Art = (string)e.Attribute("art");
            Media = new Media(e.Element("Media"));
            XElement player = e.Element("Player");
            if (player != null)
            {
                PlayerState state;
                Enum.TryParse((string)player.Attribute("state"), out state);
                Player = new Player
                {
                    Title = (string)player.Attribute("title"),
                    Address = (string)player.Attribute("address"),
                    MachineIdentifier = (string)player.Attribute("machineIdentifier"),
                    State = state
                };
            }
            PlexServerConnection = server;
            ConnectionUri = server.ConnectionUri;
        }

        internal static double ReadDouble(XAttribute a)
        {
            double d;
            return a != null && double.TryParse(a.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0;
        }

        public string Title { get; set; }
        public string Summary { get; set; }
        public int Year { get; set; }
        public long Duration { get; set; }
        public double Progress { get; set; }
        public string Art { get; set; }
        public string VideoImageSource { get; set; }
        public string ConnectionUri { get; set; }
        public Media Media { get; set; }
        public Player Player { get; set; }
        public PlayerState PlayerState { get { return Player == null ? PlayerState.unknown : Player.State; } }
        public PlexServerConnection PlexServerConnection { get; set; }
    }

    public class Video : PlexItem
    {
        internal Video(XElement e, PlexServerConnection server) : base(e, server)
        {
            Type = (string)e.Attribute("type");
            VideoType = Type == "movie" ? VideoType.movie : VideoType.unknown;
            Tagline = (string)e.Attribute("tagline");
            Studio = (string)e.Attribute("studio");
            contentRating = (string)e.Attribute("contentRating");
            rating = ReadDouble(e.Attribute("rating"));
            // An episode shows its series' poster.
            VideoImageSource = (string)e.Attribute("grandparentThumb") ?? (string)e.Attribute("thumb");
            Roles = e.Elements("Role").Select(r => new Role { Key = (string)r.Attribute("tag"), Tag = (string)r.Attribute("role") }).ToList();
            // Ids come from the guid ("com.plexapp.agents.imdb://tt0133093?lang=en") or, with newer
            // agents, from <Guid id="imdb://tt0133093"/> children.
            ExternalIds = new ExternalIds();
            foreach (string guid in e.Elements("Guid").Select(g => (string)g.Attribute("id")).Concat(new[] { (string)e.Attribute("guid") }))
            {
                if (guid == null) continue;
                string id = guid.Split(new[] { "://" }, StringSplitOptions.None).Last().Split('?')[0];
                if (guid.StartsWith("imdb://") || guid.Contains(".imdb://"))
                    ExternalIds.ImdbId = ExternalIds.ImdbId ?? id;
                else if (guid.StartsWith("tmdb://") || guid.Contains(".themoviedb://"))
                    ExternalIds.TmdbId = ExternalIds.TmdbId ?? id;
            }
        }

        public string Type { get; set; }
        public VideoType VideoType { get; set; }
        public string Tagline { get; set; }
        public string Studio { get; set; }
        public string contentRating { get; set; }
        public double rating { get; set; }
        public ExternalIds ExternalIds { get; set; }
        public List<Role> Roles { get; set; }
    }

    public class Track : PlexItem
    {
        internal Track(XElement e, PlexServerConnection server) : base(e, server)
        {
            Artist = (string)e.Attribute("grandparentTitle");
            // A track shows its album's cover.
            VideoImageSource = (string)e.Attribute("parentThumb") ?? (string)e.Attribute("thumb");
        }

        public string Artist { get; set; }
    }
}
