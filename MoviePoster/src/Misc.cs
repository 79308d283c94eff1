/*
 * Declares the shared types for poster displays: enums for content source, a display's role,
 * repeat interval and screen layout, a parameterless callback delegate, and two interfaces. One
 * interface covers a poster window's playback, status, showtime, placement and per-display
 * settings; the other covers a web-based view's layout and casting.
 */
using System.Collections.Generic;
using MoviePosterCommon;
using ShowtimeBox;
using Registration;

namespace MoviePoster
{
	public enum sourceType { customlist, tmdb, cache, customuser};
	public enum displayFunction { primary, auxilary, info };
	public enum repeatType { none, hourly, daily, weekly, monthly, annually }
	public enum displayLayout { portrait, landscape, webportrait, weblandscape, portraitvlc}

	/// <summary>
	/// With no parameters and no return value, any handler bound to this delegate must carry
	/// whatever state it needs itself.
	/// </summary>
	public delegate void Irfunction();
	public interface IMoviePosterView
	{
		bool isUpdateComplete();
		void updatePlayerStatus();
		void showTheaterInfo();
		void showTrailerForCurrent();
		void showTrailer(string trailerUrl);
		void pausePosters();
		void unPausePosters();
		void updateLoadingStatus(bool isLoading);
		void updateDownloadStatus(bool isLoading);
		void updateRegistrationStatus(string RegistrationText);
		/// <summary>
		/// Progress is passed as a number while the start and finish times come as ready-made
		/// strings, so the implementer only displays them; show switches the readout on or off.
		/// </summary>
		void updateTimeDelegate(double progress, string startTime, string finishTime, bool show);
		void InvokeDisplayUpdate(PosterDisplayObject poster, string name);
		void setVolume(int vol);
		void setMute(bool muted);
		void minimize();
		string current();
		void showUpdateMessage(UpdateInfo info);
		void showRegistrationWindow();
		void showSettingsWindow();
		void showMessageBox(string message);
		void showStatusMessage(string message);

		void addShowtime(ShowTimeObject showtime);
		void clearShowTimes();
		void displayShowTimes(List<ShowTimeObject> showtimelist);

		bool showTrailersOnThisDisplay(bool show);
		bool showTriviaOnThisDisplay(bool show);
		bool showShowtimesOnThisDisplay(bool show);
		bool showMotionPostersOnThisDisplay(bool show);
		void show();

		PosterDisplayObject getCurrentPoster();
		void setxpos(double xpos);
		void setypos(double ypos);
		void setWidth(double width);
		void setHeight(double height);
		void setDisplayFunction(displayFunction function);
		void setDisplayID(int displayid, string firendlyname);
		void setMonitorID(int monitorid);
		void setOnlyShowOnMonitor(bool onlyShowOnMonitor);
		void setStartmaximized(bool startmaximized);
		void setRotation(int rotation);
		void setAudioDevice(int audiodevice);
		void setVisualOptions(visualOptions visual);
		void setThemeName(string themeName);
		void identifyDisplay();
		void enableHideMouse(bool allowhide);
		void showOnMonitor(int showOnMonitor);
		/// <summary>
		/// The duration is nullable, so a caller may give a dim percentage without any duration.
		/// </summary>
		void setDisplayDim(decimal dimPercentage, int? dimDuration);
		void showWebPage(string url);

		displayConfig getCurrentDisplayConfig();
	}

	public interface IMoviePosterWebView
	{
		string getURL();
		void setLayout(displayLayout layout);
		void setAutoStartCast(bool autostart);
		void setCastTarget(string castTarget);

		List<string> getCurrentCommandList();
		/// <summary>
		/// startCast names a device but stopCast takes none, so an implementation must remember
		/// which cast it started.
		/// </summary>
		void startCast(string castdevicename);
		void stopCast();
	}
}
