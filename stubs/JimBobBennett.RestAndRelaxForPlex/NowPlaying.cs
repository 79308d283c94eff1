// Stands in for JimBobBennett.RestAndRelaxForPlex's NowPlaying: what the connected Plex servers are
// playing, as ConnectionManager last read it from their /status/sessions.
using System.Collections.Generic;
using JimBobBennett.JimLib.Xamarin.Images;
using JimBobBennett.RestAndRelaxForPlex.PlexObjects;

namespace JimBobBennett.RestAndRelaxForPlex
{
    public class NowPlaying
    {
        public NowPlaying(ImageHelper imageHelper)
        {
        }

        // Each refresh puts new lists in place, so a reader never sees a list change.
        public List<Video> VideosNowPlaying { get; internal set; } = new List<Video>();
        public List<Track> TracksNowPlaying { get; internal set; } = new List<Track>();
    }
}
