using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MediaPlayerInterface.MediaPlayerInterface
{
    // Inside this namespace "MediaPlayerInterface.x" would bind to this inner namespace, so the
    // outer namespace's types are named unqualified.
    public interface IMediaPlayerInterface
    {
        /// <summary>
        /// AddToLog is typed with plain EventArgs, so any payload a plug-in sends has to be a
        /// subclass that handlers cast to.
        /// </summary>
        event EventHandler<EventArgs> AddToLog;
        event EventHandler LibraryUpdated;
        event EventHandler mediaPlayerCommandRecieved;
        event EventHandler PlaybackStarted;
        event EventHandler PlaybackStopped;
        event EventHandler ProgressUpdated;
        event EventHandler showTheaterInfo;
        event EventHandler showPoster;
        event EventHandler showTrailer;
        event EventHandler hideTrailer;
        event EventHandler mediaPlayerConnectionStatusChanged;
        event EventHandler testMediaPlayerConnectionStatusChanged;

        bool tcpConnected { get; }

        bool InitInterface();
        Task<string> getConnectedHostProperties();
        void startListening();
        void stopListening();
        /// <summary>
        /// Callers can only get three distinct values back: 0, 1 and 2. The aliased names in
        /// playbackStatus compare equal to their group.
        /// </summary>
        playbackStatus getPlaybackStatus();
        string getPosterDisplayObjectinfo(string ItemId, string UserId);
        string executeCommand(string command, string[] args);
        /// <summary>
        /// playerProgress is resolved through MoviePosterCommon, unlike the unqualified types that
        /// come from the outer namespace.
        /// </summary>
        Task<MoviePosterCommon.playerProgress> getPlayerProgress();
        void setPluginConfigLocation(string configRootPath, int instance);
        void loadSettings();
        bool isActive();
        MediaPlayerSettings getSettings();
        MoviePosterCommon.PosterDisplayObject getNowPlaying();
        bool isMediaPlaying();
        MediaArtwork getNowPlayingArtwork();
        List<MoviePosterCommon.posterListObject> getPosterLibrary();
        bool getlistfromlibrary();
        PluginTestResult testConnection(MediaPlayerSettings settings);
        int getPriority();
    }
}
