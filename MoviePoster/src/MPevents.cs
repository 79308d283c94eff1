/*
 * Static helpers that announce display and playback changes as EventGhost network events. The
 * display on and off helpers first switch the display through DisplayControl. Every event name
 * sent starts with "MoviePoster:".
 */
using System;
using MPlayer.DotNet;
using EventGhost;

namespace MoviePoster {
    class MPevents {

        #region control events
        public static void TurnDisplayOn() {
            DisplayControl.turnDisplayOn();
            SendToEventGhost("MoviePoster:TriggerDisplayOn");
        }
        public static void TurnDisplayOff() {
            DisplayControl.turnDisplayOff();
            SendToEventGhost("MoviePoster:TriggerDisplayOff");
        }
        public static void MediaPlaybackStarted() {
            SendToEventGhost("MoviePoster:MediaPlaybackStarted");
        }
        public static void MediaPlaybackStopped() {
            SendToEventGhost("MoviePoster:MediaPlaybackStopped");
        }
        public static void TrailerPlaybackStarted() {
            SendToEventGhost("MoviePoster:TrailerPlaybackStarted");
        }
        public static void TrailerPlaybackStopped() {
            SendToEventGhost("MoviePoster:TrailerPlaybackStopped");
        }
        /// <summary>
        /// For example, imdbid "tt0000001" and title "Example" send
        /// "MoviePoster:PosterDisplayed:tt0000001-Example".
        /// </summary>
        public static void PosterDisplayed(string imdbid,string title) {
            SendToEventGhost("MoviePoster:PosterDisplayed:" + imdbid+"-"+title);
        }

        #endregion
        /// <summary>
        /// Sends nothing unless UseEventGhostControl is set. A send failure is logged and not
        /// rethrown, so callers carry on. The event's payload is a single empty string.
        /// </summary>
        private static void SendToEventGhost(string Event) {
            if (Properties.Settings.Default.UseEventGhostControl == true) {
                try {
                    EventGhost.NetworkEventHandler.SendEventToNetworkEventReceiver(Properties.Settings.Default.EventGhostIP, Properties.Settings.Default.EventGhostPort, Properties.Settings.Default.EventGhostPassword, Event, new string[] { "" });
                }
                catch (Exception ex) {
                    PosterController.LogWriter.WriteLine("Error Sending Event to EventGhost: " + ex.Message);
                }
            }

        }
    }
}
