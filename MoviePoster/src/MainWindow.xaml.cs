/*
 * Drives one poster display window: a controller hands it display objects and the window shows
 * them. InvokeDisplayUpdate stops any running media and queues UpdateUI onto the dispatcher, and
 * UpdateUI then sets the poster with a shader transition, the header banner, ratings, logos and
 * tagline, and starts motion posters and theme audio. Three separate mplayer contexts play
 * trailers, motion posters and theme audio inside hosted controls, and a web control shows GIF/SWF
 * motion posters and pages. Most entry points can be called from any thread: they start a
 * short-lived thread that calls Dispatcher.Invoke, and several of them share and abort the
 * updateUIThread field. Setup runs in a fixed order: the controller calls the setters, then show()
 * places the window on its monitor and plays init.avi. Only when that stream ends does
 * mplayerInitialized become true, and stopTrailer does nothing before then.
 */
#pragma warning disable 1591

namespace MoviePoster
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Net;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Timers;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Imaging;


    using Awesomium.Core;
    using Awesomium.Windows.Controls;

    using Microsoft.Win32;

    using MoviePosterCommon;

    using MPlayer.DotNet;

    using PosterUtilities;

    using Registration;

    using TransitionEffects;

    using UsbHid;
    using System.Drawing.Drawing2D;
    using System.Windows.Interop;

    using Brush = System.Windows.Media.Brush;
    using FontFamily = System.Windows.Media.FontFamily;
    using ColorConverter = System.Windows.Media.ColorConverter;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IMoviePosterView
    {

        /// <summary>
        /// Source of posters and playback control. The constructor subscribes to its fetch and
        /// connection events. Keys, buttons and dialogs forward pause, next, previous, showtimes,
        /// restart and quit to it.
        /// </summary>
        public PosterController controller;

        /// <summary>
        /// Header cycle period in milliseconds. With CycleBanner on, 10000 makes the banner swap
        /// between the theater header and the current header every 10 seconds.
        /// </summary>
        private static int headertimeoutms = 10000;

        #region Declare Properties

        /// <summary>
        /// Set by InvokeDisplayUpdate before the UI update is queued, so it can name a poster whose
        /// UpdateUI has not run yet.
        /// </summary>
        public PosterDisplayObject currentPoster { get; set; }
        public int displayid { get; set; }

        public int monitorid { get; set; }

        private bool onlyshowonmonitor { get; set; }

        /// <summary>
        /// Saved window position. Window_Loaded and setStartmaximized apply it, and Window_MouseUp
        /// and Window_Closing_1 refresh it from the window before saving.
        /// </summary>
        private double xpos { get; set; }

        private double ypos { get; set; }

        /// <summary>
        /// Last known window size. Window_SizeChanged refreshes it, and setRotation swaps height
        /// and width for quarter-turn angles.
        /// </summary>
        private double height { get; set; }

        private double width { get; set; }

        /// <summary>
        /// Rotation in degrees. setRotation applies it to WindowGrid, and each video launcher turns
        /// 90, 180 and 270 into mplayer options; any other value adds no rotation option.
        /// </summary>
        private int rotation { get; set; }

        private bool startMaximized { get; set; }

        /// <summary>
        /// DirectSound device index used for trailers and init playback. Theme audio and motion
        /// posters read mPlayerAudioDevice from settings instead.
        /// </summary>
        private int audioDevice { get; set; }

        /// <summary>
        /// The constructor replaces this with a new timer of 50000 ms, so the one-second instance
        /// here never runs.
        /// </summary>
        private System.Timers.Timer mouseTimer = new System.Timers.Timer(1000);
        /// <summary>
        /// The constructor also replaces this one. The new timer gets the 10-second interval and
        /// handler only when CycleBanner is set.
        /// </summary>
        private System.Timers.Timer headerTimer = new System.Timers.Timer((double)headertimeoutms);

        /// <summary>
        /// Shared by the connection, registration and status updaters, by InvokeDisplayUpdate and
        /// by the close handler. Each one aborts whatever thread is stored here before storing its
        /// own. Abort on the initial null throws, and the surrounding empty catch swallows it.
        /// </summary>
        private Thread updateUIThread;

        /// <summary>
        /// Gates playTrailer and showTrailer. getCurrentDisplayConfig reports it as showtrailers.
        /// </summary>
        public bool ShowTrilersOnThisDisplay = true;

        /// <summary>
        /// When false, showmouseThread always shows the cursor and both hide paths in
        /// mouseTimer_Elapsed are skipped.
        /// </summary>
        private bool allowmousehide = true;

        /// <summary>
        /// Trailer URL of the current poster, used by the T key, the trailer icon and
        /// showTrailerForCurrent.
        /// </summary>
        private string previewUrl;

        private string motionPosterPath;

        /// <summary>
        /// Set only in mplayer_EndOfStream. Until the trailer player has ended a stream once
        /// (normally the init.avi played by initMplayer), stopTrailer closes nothing.
        /// </summary>
        private bool mplayerInitialized;

        /// <summary>
        /// Trailer player context. playYouTubeVideo, playLocalVideo and initMplayer each replace it
        /// with a new context, and the volume, mute and key commands go only to this one.
        /// </summary>
        private MPlayer.DotNet.MPlayerContext mplayer = new MPlayer.DotNet.MPlayerContext();
        /// <summary>
        /// Looping motion-poster context, replaced on every playLocalVideoPoster call and closed by
        /// stopMotionPosterMP.
        /// </summary>
        private MPlayer.DotNet.MPlayerContext mplayerposter = new MPlayer.DotNet.MPlayerContext();
        /// <summary>
        /// Theme audio context, replaced on every playLocalAudio call that has a path and closed by
        /// stopThemeAudio.
        /// </summary>
        private MPlayer.DotNet.MPlayerContext mplayeraudio = new MPlayer.DotNet.MPlayerContext();

        /// <summary>
        /// Volume from 0 to 100, written into each player command line and changed in steps of 5 by
        /// the plus and minus keys.
        /// </summary>
        private int volume;

        /// <summary>
        /// Idle span before the cursor hides, set to 5 seconds in the constructor and compared with
        /// the time since LastMouseMove on each mouse timer tick.
        /// </summary>
        TimeSpan TimeoutToHide;
        DateTime LastMouseMove;
        /// <summary>
        /// True while the cursor override is Cursors.None. Form1_MouseMove restores the cursor only
        /// when this is set, so ordinary movement costs no thread.
        /// </summary>
        bool IsHidden;

        /// <summary>
        /// State restored when minimize() is called while already minimized.
        /// </summary>
        private WindowState previousWindowState = WindowState.Maximized;

        private displayLayout layout;

        /// <summary>
        /// Flip flag of the header cycle. When true, the next tick shows the theater header.
        /// </summary>
        private bool theaterHeaderOn;

        /// <summary>
        /// Poster image pair. On each change the outgoing image moves to oldThumbnail, fills
        /// OldThumbnailImage and feeds the transition shader, and TransitionCompleted disposes it.
        /// </summary>
        BitmapImage currentThumbnail = new BitmapImage();
        BitmapImage oldThumbnail = new BitmapImage();
        /// <summary>
        /// False while InvokeDisplayUpdate is running; isUpdateComplete reports it to the
        /// controller.
        /// </summary>
        private bool isUpdated;
        #endregion Declare Properties
        /// <summary>
        /// Stored by setDisplayFunction and only reported back through getCurrentDisplayConfig.
        /// </summary>
        public displayFunction function;
        public bool ShowTriviaOnThisDisplay = true;
        public bool ShowShowtimesOnThisDisplay = true;
        public bool ShowMotionPostersOnThisDisplay = true;


        /// <summary>
        /// Visibility flags read by applyVisualOptions, by the progress UpdateUI and by the trailer
        /// icon logic in UpdateUI.
        /// </summary>
        public visualOptions visualOptions = new visualOptions();

        /// <summary>
        /// Theme folder name below locations.defaultThemesPath. It picks banners, logos, the
        /// background and the theater header; setThemeName changes it.
        /// </summary>
        public string themeName = Properties.Settings.Default.Theme;

        /// <summary>
        /// Posters to cycle for the current display object; posterTimer steps through it with
        /// imageIndex.
        /// </summary>
        private List<BitmapImage> imageList = new List<BitmapImage>();

        /// <summary>
        /// Number of distinct showtimes listed. scroll() uses it as the row count before wrapping
        /// back to the top.
        /// </summary>
        private int ShowtimeCount;

        /// <summary>
        /// Filename of the display object last applied, returned by current().
        /// </summary>
        private string currentlyPlayingFile;

        /// <summary>
        /// True while WindowGrid is dimmed for a NowPlaying header, so each fade runs once per
        /// change of state.
        /// </summary>
        private bool dimmed;

        private BitmapImage currentHeader = new BitmapImage();
        private BitmapImage oldHeader = new BitmapImage();
        /// <summary>
        /// DuringMovie header of the current theme, used as the alternate image in the header
        /// cycle.
        /// </summary>
        private BitmapImage theaterHeader = new BitmapImage();

        /// <summary>
        /// Built in the constructor from fadeTimeSecs and fadePercent; WindowFadeOut and
        /// WindowFadeIn start them.
        /// </summary>
        private Storyboard fadeOutSB = new Storyboard();
        private Storyboard fadeInSB = new Storyboard();

        private bool _useOrder = true;

        /// <summary>
        /// One status image per plugin id, created the first time that plugin reports a connection
        /// status.
        /// </summary>
        private Dictionary<string, System.Windows.Controls.Image> pluginicons = new Dictionary<string, System.Windows.Controls.Image>();

        /// <summary>
        /// Recreated on every UpdateUI, which stops the previous timer first so an older poster
        /// list stops advancing.
        /// </summary>
        private System.Timers.Timer posterTimer = new System.Timers.Timer();

        #region Main Functions
        /// <summary>
        /// The main window.
        /// </summary>
        /// <param name="con">
        /// The con.
        /// </param>
        public MainWindow(PosterController con)
        {
            // The window stays hidden through construction; show() places it on its monitor and
            // shows it.
            ShowtimeCount = 0;
            this.Hide();

            // With BitmapCacheOption.None no in-memory copy is kept, so image data is read from
            // its source on demand.
            currentThumbnail.CacheOption = BitmapCacheOption.None;
            oldThumbnail.CacheOption = BitmapCacheOption.None;

            currentHeader.CacheOption = BitmapCacheOption.None;
            oldHeader.CacheOption = BitmapCacheOption.None;
            PosterController.LogWriter.WriteLine("Init Portrait Layout");

            this.isUpdated = false;
            // Every named element used below exists only after InitializeComponent, so it has to
            // come before them.
            InitializeComponent();

            this.registrationStatusText.Text = "";
            this.Visibility = Visibility.Hidden;
            // This clears the same label again, but through a worker thread and the dispatcher, so
            // it lands after the constructor's direct assignment.
            this.updateRegistrationStatus("");

            this.volume = 100;
            this.ControlsGrid.Visibility = Visibility.Hidden;

            // Round-tripping through XamlWriter.Save and XamlReader.Parse produces a detached
            // TextBlock that copies the tagline's XAML-set properties.
            tagorig = XamlReader.Parse(XamlWriter.Save(taglineText)) as TextBlock;

            this.allowmousehide = true;

            // GENERATE INITIAL FADE AND SHADE IN and OUT STORYBOARDS FOR POSTER TRANSITIONS
            try
            {
                // The dim animation runs from full opacity down to fadePercent. For example,
                // fadeTimeSecs 3 and fadePercent 0.4 take WindowGrid from 1 to 0.4 in 3 seconds.
                this.fadeOutSB = new Storyboard();
                DoubleAnimation fadeOut = new DoubleAnimation();
                fadeOut.Duration = new Duration(TimeSpan.FromSeconds((double)Properties.Settings.Default.fadeTimeSecs));
                fadeOut.From = 1;
                fadeOut.To = Convert.ToDouble(Properties.Settings.Default.fadePercent);
                // The target is given by name, so Begin(this) has to resolve WindowGrid in the
                // window's name scope.
                Storyboard.SetTargetName(fadeOut, WindowGrid.Name);
                Storyboard.SetTargetProperty(fadeOut, new PropertyPath("Opacity"));
                fadeOutSB.Children.Add(fadeOut);

                // Mirror of the dim animation: it brings WindowGrid back from fadePercent to full
                // opacity over the same duration.
                this.fadeInSB = new Storyboard();
                DoubleAnimation fadeIn = new DoubleAnimation();
                fadeIn.Duration = new Duration(TimeSpan.FromSeconds(Properties.Settings.Default.fadeTimeSecs));
                fadeIn.From = Convert.ToDouble(Properties.Settings.Default.fadePercent);
                fadeIn.To = 1;
                Storyboard.SetTargetName(fadeIn, WindowGrid.Name);
                Storyboard.SetTargetProperty(fadeIn, new PropertyPath("Opacity"));
                fadeInSB.Children.Add(fadeIn);
            }
            catch (Exception e)
            {
                // On failure the two empty storyboards assigned just before remain in place, so
                // WindowFadeOut and WindowFadeIn animate nothing.
                Console.WriteLine("Error setting fade duration: " + e.Message);
            }

            theaterHeaderOn = false;
            // Loaded once here. setThemeName reloads it when the theme changes, and
            // headerTimer_Elapsed alternates to it.
            theaterHeader = ImageGetter.getHeaderImage(PosterDisplayHeader.DuringMovie, themeName, "");

            // Initial state only; applyVisualOptions sets this grid again from showpluginstatus.
            if (Properties.Settings.Default.ShowConnectionStatus)
            {
                ConnectionStatusGrid.Visibility = Visibility.Visible;
            }
            else
            {
                ConnectionStatusGrid.Visibility = Visibility.Hidden;
            }
            // Enable Form Dragging
            this.MouseDown += new System.Windows.Input.MouseButtonEventHandler(delegate { try { DragMove(); } catch (Exception) { } });
            // DragMove throws InvalidOperationException unless the left button is down, so the
            // empty catch makes other buttons harmless. The scroll viewer and showtime stack get
            // their own handlers so dragging works over them too.
            this.ShowtimeScroll.MouseDown += new System.Windows.Input.MouseButtonEventHandler(delegate { try { DragMove(); } catch (Exception) { } });
            this.showtimeStack.MouseDown += new System.Windows.Input.MouseButtonEventHandler(delegate { try { DragMove(); } catch (Exception) { } });

            TrailerImage.Visibility = Visibility.Hidden;
            // The trailer icon starts hidden and above other elements. UpdateUI shows it only for
            // posters with a usable trailer URL.
            FrameworkElementExt.BringToFront(TrailerImage);

            MPlayerWPFControlgrid.Visibility = Visibility.Hidden;
            startTimeHeaderText.Visibility = Visibility.Hidden;
            endTimeHeaderText.Visibility = Visibility.Hidden;
            progressbar.Visibility = Visibility.Hidden;
            TimeTextBlock.Text = "";
            totalTimeTextBlock.Text = "";

            backgroundImage.Source = ImageGetter.getBackgroundImage(themeName);
            try
            {
                // Defaults used when a color setting is too short to be a color value.
                String endTimeColor = "#FFFFFF";
                String startTimeColor = "#A9A9A9";
                String timeClockColor = "#FFFFFF";
                String starColorCode1 = "#FF9B9B9B";
                String starColorCode2 = "#F5F5F5";
                String starColorCode3 = "#FFEAE8E8";

                // A setting counts as a color only when it is longer than 3 characters: "#FFF" (4)
                // passes and "" fails. All three text-color checks read TextColorHex, so
                // timeClockColor and timeTextColor apply only when TextColorHex is also set.
                if (Properties.Settings.Default.TextColorHex.Length > 3)
                {
                    endTimeColor = Properties.Settings.Default.TextColorHex;
                }

                if (Properties.Settings.Default.TextColorHex.Length > 3)
                {
                    timeClockColor = Properties.Settings.Default.timeClockColor;
                }

                if (Properties.Settings.Default.TextColorHex.Length > 3)
                {
                    startTimeColor = Properties.Settings.Default.timeTextColor;
                }

                if (Properties.Settings.Default.StarColor1.Length > 3)
                {
                    starColorCode1 = Properties.Settings.Default.StarColor1;
                }

                if (Properties.Settings.Default.StarColor2.Length > 3)
                {
                    starColorCode2 = Properties.Settings.Default.StarColor2;
                }

                if (Properties.Settings.Default.StarColor3.Length > 3)
                {
                    starColorCode3 = Properties.Settings.Default.StarColor3;
                }

                // ConvertFromString throws on text it cannot parse. The outer catch then skips all
                // the foreground assignments below, which keep their XAML values.
                Brush endTimeBrush = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString(endTimeColor));
                Brush startTimeBrush = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString(startTimeColor));
                Brush timeClockBrush = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString(timeClockColor));
                try
                {
                    // If any line here throws, the fonts after it keep their XAML values while the
                    // earlier ones stay changed.
                    this.totalTimeTextBlock.FontFamily = new FontFamily(Properties.Settings.Default.timeClockFont);
                    this.taglineText.FontFamily = new FontFamily(Properties.Settings.Default.textFont);
                    this.statusMessageText.FontFamily = new FontFamily(Properties.Settings.Default.textFont);
                    this.TimeTextBlock.FontFamily = new FontFamily(Properties.Settings.Default.timeClockFont);
                    this.startTimeHeaderText.FontFamily = new FontFamily(Properties.Settings.Default.timeTextFont);
                    this.endTimeHeaderText.FontFamily = new FontFamily(Properties.Settings.Default.timeTextFont);
                }
                catch
                {
                }
                try
                {
                    // Replaces the first three stops in place, keeping the offsets of the named
                    // XAML stops. This needs at least three stops in the collection, or the
                    // indexer throws and the stars keep their XAML brush.
                    GradientStopCollection stops = this.starColorBrush.GradientStops;
                    stops[0] = new GradientStop((System.Windows.Media.Color)ColorConverter.ConvertFromString(starColorCode1), this.starColorOutline.Offset);
                    stops[1] = new GradientStop((System.Windows.Media.Color)ColorConverter.ConvertFromString(starColorCode2), this.starColor2.Offset);
                    stops[2] = new GradientStop((System.Windows.Media.Color)ColorConverter.ConvertFromString(starColorCode3), this.starColorFill.Offset);
                    RadialGradientBrush radialGradientBrush = new RadialGradientBrush(stops);
                    this.starRating.Foreground = radialGradientBrush;
                }
                catch
                {
                }
                // Clock color goes to the elapsed and total times, the time-text color to both
                // start/end labels, and the text color to the tagline and status line.
                totalTimeTextBlock.Foreground = timeClockBrush;
                TimeTextBlock.Foreground = timeClockBrush;
                startTimeHeaderText.Foreground = startTimeBrush;
                endTimeHeaderText.Foreground = startTimeBrush;
                taglineText.Foreground = endTimeBrush;
                statusMessageText.Foreground = endTimeBrush;
            }
            catch
            {
            }
            this.MouseMove += new MouseEventHandler(Form1_MouseMove);

            TimeoutToHide = TimeSpan.FromSeconds(5);

            mouseTimer = new System.Timers.Timer();
            // The idle check runs every 50 seconds, so with the 5-second timeout the cursor hides
            // between 5 and 55 seconds after the last move.
            mouseTimer.Interval = 50000;
            mouseTimer.Elapsed += new ElapsedEventHandler(mouseTimer_Elapsed);
            mouseTimer.Start();

            // HEADERS CYCLE
            headerTimer = new System.Timers.Timer();
            // Without CycleBanner the timer is created but never started and has no handler.
            if (Properties.Settings.Default.CycleBanner)
            {
                headerTimer.Interval = headertimeoutms;
                headerTimer.Elapsed += new ElapsedEventHandler(headerTimer_Elapsed);
                headerTimer.Start();
            }

            controller = con;
            // Fetch start and finish toggle the download spinner; connection events update the
            // per-plugin icons.
            controller.gettingNewPosters += new System.EventHandler(controller_gettingNewPosters);
            controller.newPostersReady += new System.EventHandler(controller_newPostersReady);
            controller.xbmcConnectionStatusChanged += controller_xbmcConnectionStatusChanged;
            // The first thing shown is the theater logo, passed through the same
            // InvokeDisplayUpdate path as any poster.
            showTheaterInfo();
            this.isUpdated = true;
            new ShrinkTransitionEffect();
            PosterController.LogWriter.WriteLine(" MainWindow ready");
        }

        private void headerTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // changeHeaderImage overwrites currentHeader, so the value is saved here and restored
            // afterwards. That way currentHeader keeps the poster's header even while the theater
            // header is on screen.
            BitmapImage tempHeader = currentHeader;

            // Cycling waits until UpdateUI has set a header. headerStatus starts as Blank, and
            // while it is Blank the ticks change nothing.
            if (headerStatus != PosterDisplayHeader.Blank)
            {
                // Trace: the flag is false, so the tick shows currentHeader and sets the flag; the
                // next tick shows theaterHeader and clears it, so the two alternate each period.
                if (theaterHeaderOn)
                {
                    changeHeaderImage(theaterHeader);
                }
                else
                {
                    changeHeaderImage(currentHeader);
                }

                currentHeader = tempHeader;
                theaterHeaderOn = !theaterHeaderOn;
            }
        }

        /// <summary>
        /// Runs the window's XAML "fadeOut" resource; the sender and arguments are not used. If no
        /// resource has that key, FindResource throws and the error is logged.
        /// </summary>
        public void FadeOut(object sender, RoutedEventArgs e)
        {
            try
            {
                Storyboard sb = (System.Windows.Media.Animation.Storyboard)this.FindResource("fadeOut");
                sb.Begin(this);
            }
            catch
            {
                PosterController.LogWriter.WriteLine("Error on FadeOut");
            }
        }

        /// <summary>
        /// Counterpart of FadeOut, using the "fadeIn" resource. UpdateUI calls the pair around its
        /// metadata changes.
        /// </summary>
        public void FadeIn(object sender, RoutedEventArgs e)
        {
            try
            {
                Storyboard sb = (System.Windows.Media.Animation.Storyboard)this.FindResource("fadeIn");
                sb.Begin(this);
            }
            catch
            {
                PosterController.LogWriter.WriteLine("Error on FadeIn");
            }
        }

        /// <summary>
        /// Starts the code-built dimming storyboard on WindowGrid, with failures ignored. UpdateUI
        /// pairs it with WindowFadeIn through the dimmed flag.
        /// </summary>
        public void WindowFadeOut(object sender, RoutedEventArgs e)
        {
            try
            {
                fadeOutSB.Begin(this);
            }
            catch
            {
            }
        }

        public void WindowFadeIn(object sender, RoutedEventArgs e)
        {
            try
            {
                fadeInSB.Begin(this);
            }
            catch
            {
            }
        }

        /// <summary>
        /// One generator for all random effect choices and shader seeds.
        /// </summary>
        Random rand = new Random();

        private void ApplyTransitionEffect(TransitionEffect transition)
        {
            TransitionEffect effect;
            // An effect is drawn at random even when a transition is passed in; the given one then
            // replaces it. An empty active list makes Next return 0 and the indexer throw, which
            // ChangePhoto catches and logs.
            effect = Transitions.active[this.rand.Next(Transitions.active.Count)];

            if (transition != null)
            {
                effect = transition;
            }

            PosterController.LogWriter.WriteLine("Using Transition Effect: " + effect.Name);
            RandomizedTransitionEffect randomized = effect as RandomizedTransitionEffect;
            // Randomized shaders get a fresh seed for each transition, so their pattern differs
            // every time.
            if (randomized != null)
            {
                randomized.RandomSeed = this.rand.NextDouble();
            }

            // Progress goes from 0 to 1 in 2 seconds, speeding up in the first half and slowing in
            // the second. HoldEnd keeps it at 1 until TransitionCompleted removes the effect.
            DoubleAnimation animation = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromSeconds(2)), FillBehavior.HoldEnd);
            animation.AccelerationRatio = 0.5;
            animation.DecelerationRatio = 0.5;
            animation.Completed += TransitionCompleted;
            effect.BeginAnimation(TransitionEffect.ProgressProperty, animation);


            // The old poster is captured as a VisualBrush with an absolute viewbox in its actual
            // pixels, and that brush is the shader's old-image input.
            VisualBrush myBrush = new VisualBrush(OldThumbnailImage);
            myBrush.Viewbox = new Rect(0, 0, OldThumbnailImage.ActualWidth, OldThumbnailImage.ActualHeight);
            myBrush.ViewboxUnits = BrushMappingMode.Absolute;

            effect.OldImage = myBrush;
            App.Current.Dispatcher.Invoke(new Action(() =>
            {
                // Attaching the effect to the new image starts the blend from old to new.
                this.ThumbnailImage.Effect = effect;
            }));
        }

        /// <summary>
        /// The transition completed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void TransitionCompleted(object sender, EventArgs e)
        {
            // Removing the effect leaves the new poster plain, and the old image is released and
            // disposed. This handler also runs when a showtime fade finishes.
            this.ThumbnailImage.Effect = null;
            this.OldThumbnailImage.Source = null;
            ImageGetter.DisposeImage(this.oldThumbnail);
        }

        private void ApplyHeaderTransitionEffect()
        {
            // Banner changes always use a plain fade, in two stages: this method fades out and
            // HeaderTransitionCompleted fades back in.
            TransitionEffect headereffect;
            headereffect = new FadeTransitionEffect();

            PosterController.LogWriter.WriteLine("Using Header Transition Effect: " + headereffect.Name);

            // Progress falls from 1 to 0 over 2 seconds. The brush shows StatusImage itself, with
            // its viewbox sized by OldStatusImage.
            DoubleAnimation animation = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromSeconds(2)), FillBehavior.HoldEnd);
            animation.AccelerationRatio = 0.5;
            animation.DecelerationRatio = 0.5;

            VisualBrush myBrush = new VisualBrush(StatusImage);
            myBrush.Viewbox = new Rect(0, 0, OldStatusImage.ActualWidth, OldStatusImage.ActualHeight);
            myBrush.ViewboxUnits = BrushMappingMode.Absolute;

            headereffect.OldImage = myBrush;
            StatusImage.Effect = headereffect;
            animation.Completed += HeaderTransitionCompleted;
            headereffect.BeginAnimation(TransitionEffect.ProgressProperty, animation);
        }

        /// <summary>
        /// The transition completed.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void HeaderTransitionCompleted(object sender, EventArgs e)
        {
            TransitionEffect headereffect;
            headereffect = new FadeTransitionEffect();

            // Clears the first stage's effect, drops and disposes the previous header, then starts
            // a 2-second fade from 0 to 1 over the new banner.
            StatusImage.Effect = null;
            OldStatusImage.Source = null;

            ImageGetter.DisposeImage(this.oldHeader);

            DoubleAnimation animation = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromSeconds(2)), FillBehavior.HoldEnd);
            animation.AccelerationRatio = 0.5;
            animation.DecelerationRatio = 0.5;

            VisualBrush myBrush = new VisualBrush(StatusImage);
            myBrush.Viewbox = new Rect(0, 0, StatusImage.ActualWidth, StatusImage.ActualHeight);
            myBrush.ViewboxUnits = BrushMappingMode.Absolute;

            headereffect.OldImage = myBrush;
            StatusImage.Effect = headereffect;
            headereffect.BeginAnimation(TransitionEffect.ProgressProperty, animation);
        }

        /// <summary>
        /// The change header.
        /// </summary>
        private void ChangeHeader()
        {
            try
            {
                // Nothing happens without a current header; otherwise the images are swapped
                // before the fade starts so the fade runs over the new banner.
                if (this.currentHeader != null)
                {
                    this.SwapHeaderImages();
                    this.ApplyHeaderTransitionEffect();
                }
            }
            catch (Exception e)
            {
                PosterController.LogWriter.WriteLine("Error changing header image " + e.Message);
            }
        }

        /// <summary>
        /// The swap header images.
        /// </summary>
        private void SwapHeaderImages()
        {
            // Each Invoke runs synchronously and in order: new header, then old header, then the
            // old image's effect is cleared.
            App.Current.Dispatcher.Invoke(
                new Action(
                    () =>
                    {
                        this.StatusImage.Source = this.currentHeader;
                    }));

            App.Current.Dispatcher.Invoke(
                new Action(
                    () =>
                    {
                        this.OldStatusImage.Source = this.oldHeader;
                    }));

            App.Current.Dispatcher.Invoke(
                new Action(
                    () =>
                    {
                        this.OldStatusImage.Effect = null;
                    }));
        }

        private void ChangePhoto(bool applyTransitionEffect, TransitionEffect transition)
        {
            try
            {
                // With a transition, SwapChildren sets both images and then the shader runs.
                // Without one, both sources are just assigned. Any exception is logged and the
                // previous poster stays.
                if (this.currentThumbnail != null)
                {
                    if (applyTransitionEffect)
                    {
                        this.SwapChildren();
                        this.ApplyTransitionEffect(transition);
                    }
                    else
                    {
                        App.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            this.ThumbnailImage.Source = this.currentThumbnail;
                        }));

                        App.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            this.OldThumbnailImage.Source = this.oldThumbnail;
                        }));
                    }
                }
            }
            catch (Exception e)
            {
                PosterController.LogWriter.WriteLine("Error changing poster image: " + e.Message);
            }
        }

        /// <summary>
        /// The swap children.
        /// </summary>
        private void SwapChildren()
        {
            // Three synchronous dispatcher calls put the new image on top and the old one beneath,
            // without an effect on the old one.
            App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    this.ThumbnailImage.Source = this.currentThumbnail;
                }));

            App.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.OldThumbnailImage.Source = this.oldThumbnail;
            }));

            App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    this.OldThumbnailImage.Effect = null;
                }));
        }

        public void fadeWindowIn()
        {
            // Raises Opacity by 1.0 every 100 ms until it reaches 100. From 0 that is 100 steps,
            // about 10 seconds, during which the calling thread is blocked.
            while (this.Opacity < 100)
            {
                this.Opacity += 1.0;
                Thread.Sleep(100);
            }
        }

        public void showOnMonitor(int showOnMonitor)
        {
            try
            {
                // Places the window at the top-left of the chosen screen. For example, monitor 1
                // on a two-screen system is the second entry of AllScreens.
                System.Windows.Forms.Screen[] screens = System.Windows.Forms.Screen.AllScreens;
                this.Left = screens[showOnMonitor].Bounds.Left;
                this.Top = screens[showOnMonitor].Bounds.Top;
                if (startMaximized)
                    WindowState = System.Windows.WindowState.Maximized;
            }
            catch (Exception)
            {
                PosterController.LogWriter.WriteLine("Error starting displayID-" + displayid + " on screen " + showOnMonitor + ". Closing window.");
                this.Close();
            }
        }

        #endregion Main Functions

        #region Event Handling
        private void controller_xbmcConnectionStatusChanged(object sender, EventArgs e)
        {
            try
            {
                System.Windows.Controls.Image icon;
                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // The event arguments are cast to the status type, so any other argument type
                    // throws inside Invoke, and that exception is logged through Console.
                    MediaPlayerInterface.connectionStatusEventArgs status = (MediaPlayerInterface.connectionStatusEventArgs)e;
                    icon = getNextIconPosition(status.pluginID);
                    icon.Source = ImageGetter.GetBitmapFromImage(status.icon);
                    if (status.isConnected)
                    {
                        // A connected plugin shows its host description as the tooltip, or an
                        // empty tooltip when it has none.
                        icon.ToolTip = status.connectedHostProperties != null ? status.connectedHostProperties : "";
                    }
                    else
                    {
                        icon.ToolTip = "No Connection";
                    }
                }));
            }
            catch (Exception ex)
            {
                Console.WriteLine("error setting plugin icon: " + ex.Message);
            }
        }

        private System.Windows.Controls.Image getNextIconPosition(string id)
        {
            System.Windows.Controls.Image icon;
            // Icons are kept per plugin id, so repeated status events for one plugin update one
            // icon instead of adding more.
            if (pluginicons.ContainsKey(id))
            {
                icon = pluginicons[id];
                DockPanel.SetDock(icon, Dock.Right);
            }
            else
            {
                // A new plugin gets a 14x11 generic icon plus a 0.1-wide spacer, both docked
                // right, so later plugins line up to the left of earlier ones.
                icon = new System.Windows.Controls.Image();
                icon.Height = 11;
                icon.Width = 14;
                icon.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                icon.VerticalAlignment = VerticalAlignment.Bottom;
                Uri iconUri = new Uri("/MoviePoster;component/Images/icon-generic-connected.png", UriKind.Relative);
                icon.Source = new BitmapImage(iconUri);
                ConnectionStatusGrid.Children.Add(icon);
                DockPanel.SetDock(icon, Dock.Right);

                System.Windows.Controls.Image spacer = new System.Windows.Controls.Image();
                spacer.Height = 10;
                spacer.Width = 0.1;
                ConnectionStatusGrid.Children.Add(spacer);
                DockPanel.SetDock(spacer, Dock.Right);
                ConnectionStatusGrid.InvalidateVisual();
                pluginicons.Add(id, icon);
            }
            return icon;
        }

        private void controller_newPostersReady(object sender, EventArgs e)
        {
            // Fetch finished: the download spinner hides. The change goes through a thread and the
            // dispatcher, so it can arrive after the event returns.
            updateDownloadStatus(false);
        }

        private void controller_gettingNewPosters(object sender, EventArgs e)
        {
            updateDownloadStatus(true);
        }

        /// <summary>
        /// The form 1_ mouse move.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void Form1_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Every move records the time for the idle check; the cursor is restored only when it
            // is currently hidden.
            this.LastMouseMove = System.DateTime.Now;
            if (this.IsHidden == true)
            {
                this.showmouseThread(true);
            }
        }

        private void mouseTimer_Elapsed(object sender, EventArgs e)
        {
            // Check whether we need to hide/show
            if (DateTime.Now - LastMouseMove >= TimeoutToHide && !this.IsHidden)
            {
                if (allowmousehide)
                {
                    this.showmouseThread(false);
                }
            }

            // While the mplayer motion poster is visible, the cursor is hidden on every tick even
            // if the mouse moved recently.
            if (this.mplayerpostergrid.Visibility == Visibility.Visible && allowmousehide)
            {
                this.showmouseThread(false);
            }
        }

        #endregion Event Handling

        #region Thread Invokes
        private void showmouseThread(bool show)
        {
            try
            {
                // The request goes through a new thread and Dispatcher.Invoke, so any thread can
                // call this. When hiding is disabled the request is turned into a show.
                new Thread(new ThreadStart(delegate
                {
                    object[] objArray1 = new object[1];
                    if (!allowmousehide)
                        show = true;
                    objArray1[0] = show;
                    this.Dispatcher.Invoke(new Action<bool>(this.showmouse), objArray1);
                })) { Name = "ShowMouseThread" }.Start();
            }
            catch
            {
            }
        }

        private void showmouse(bool show)
        {
            if (show)
            {
                // The cursor is replaced for the whole application through Mouse.OverrideCursor,
                // not just for this window, and IsHidden records the result.
                Mouse.OverrideCursor = Cursors.Arrow;
                this.IsHidden = false;
            }
            else
            {
                Mouse.OverrideCursor = Cursors.None;
                this.IsHidden = true;
            }
            // When maximized and allowMousemoveHide is set, the pointer also jumps to the
            // configured coordinates, for both show and hide.
            if (WindowState == WindowState.Maximized && Properties.Settings.Default.allowMousemoveHide)
                SetCursorPos(Properties.Settings.Default.mouseHideX,
                                   Properties.Settings.Default.mouseHideY);
            Mouse.UpdateCursor();
        }

        /// <summary>
        /// Win32 call that moves the pointer to absolute screen coordinates.
        /// </summary>
        [DllImport("User32.dll")]
        private static extern bool SetCursorPos(int X, int Y);

        private async void ShowTrailerWindowThread(bool show)
        {
            // The method is async but never awaits, so it runs synchronously: it only starts a
            // thread that runs ShowTrailerWindow on the dispatcher. If the thread cannot start,
            // the request is dropped.
            Thread updateUITimeThread = new Thread(delegate ()
            {
                object[] objArray1 = new object[1];
                objArray1[0] = show;
                this.Dispatcher.Invoke(new Action<bool>(this.ShowTrailerWindow), objArray1);
            });
            updateUITimeThread.Name = "UpdateUI trailer window visibility";
            try
            {
                updateUITimeThread.Start();
            }
            catch
            {
            }
        }

        private async void ShowMotionPosterMPThread(bool show)
        {
            // Same pattern for the mplayer motion-poster grid: a worker thread calls
            // ShowMotionPosterMP through the dispatcher.
            Thread updateUITimeThread = new Thread(delegate ()
            {
                object[] objArray1 = new object[1];
                objArray1[0] = show;
                this.Dispatcher.Invoke(new Action<bool>(this.ShowMotionPosterMP), objArray1);
            });
            updateUITimeThread.Name = "UpdateUI trailer window visibility";
            try
            {
                updateUITimeThread.Start();
            }
            catch
            {
            }
        }

        private async void ShowMotionPosterWBThread(bool show)
        {
            // Same pattern for the web control; ShowMotionPosterWB itself waits for the control to
            // load before showing it.
            Thread updateUITimeThread = new Thread(delegate ()
            {
                object[] objArray1 = new object[1];
                objArray1[0] = show;
                this.Dispatcher.Invoke(new Action<bool>(this.ShowMotionPosterWB), objArray1);
            });
            updateUITimeThread.Name = "UpdateUI trailer window visibility";
            try
            {
                updateUITimeThread.Start();
            }
            catch
            {
            }
        }

        public async void updateConnectionStatus(IPAddress ip, Boolean tcpConnected, String HostProperties)
        {
            try
            {
                // Aborting the shared thread first is meant to leave only the newest UI request in
                // flight. The abort can also cancel a pending poster update started by
                // InvokeDisplayUpdate.
                this.updateUIThread.Abort();
            }
            catch
            {
            }
            try
            {
                ThreadStart updateLabel = delegate ()
                {
                    // The values travel as an object array matching the parameters of
                    // UpdateUI(bool, string).
                    object[] objArray1 = new object[2];
                    objArray1[0] = tcpConnected;
                    objArray1[1] = HostProperties;
                    this.Dispatcher.Invoke(new Action<bool, String>(this.UpdateUI),
                        objArray1
                    );
                };
                this.updateUIThread = new Thread(updateLabel);
                this.updateUIThread.Name = "UpdateUI Connection Status";
                this.updateUIThread.Start();
            }
            catch
            {
            }
        }

        public async void updateRegistrationStatus(string registrationText)
        {
            // Same abort-and-replace pattern as updateConnectionStatus, for the registration
            // label.
            try
            {
                this.updateUIThread.Abort();
            }
            catch
            {
            }
            try
            {
                ThreadStart updateLabel = delegate ()
                {
                    object[] objArray1 = new object[1];
                    objArray1[0] = registrationText;
                    this.Dispatcher.Invoke(new Action<string>(this.UpdateUIRegistrationtext),
                        objArray1
                    );
                };
                this.updateUIThread = new Thread(updateLabel);
                this.updateUIThread.Name = "UpdateUI Registration Status";
                this.updateUIThread.Start();
            }
            catch
            {
            }
        }

        public async void updateStatusMessage(string statusText)
        {
            // Same pattern again, for the status line under the tagline; showStatusMessage
            // forwards here.
            try
            {
                this.updateUIThread.Abort();
            }
            catch
            {
            }
            try
            {
                ThreadStart updateLabel = delegate ()
                {
                    object[] objArray1 = new object[1];
                    objArray1[0] = statusText;
                    this.Dispatcher.Invoke(new Action<string>(this.UpdateUIStatustext),
                        objArray1
                    );
                };
                this.updateUIThread = new Thread(updateLabel);
                this.updateUIThread.Name = "UpdateUI Registration Status";
                this.updateUIThread.Start();
            }
            catch
            {
            }
        }

        public async void updateLoadingStatus(Boolean isLoading)
        {
            try
            {
                // Unlike the status updaters, this does not use the shared thread field, so
                // spinner requests never cancel each other or a poster update.
                Thread updateUITimeThread = new Thread(delegate ()
                {
                    object[] objArray1 = new object[1];
                    objArray1[0] = isLoading;
                    this.Dispatcher.Invoke(new Action<bool>(this.showLoadingSpinner),
                        objArray1
                    );
                });
                updateUITimeThread.Name = "UpdateUI loading spinner";
                updateUITimeThread.Start();
            }
            catch
            {
            }
        }

        public async void UpdateVideoHeight(mPlayerWPFViewPort view, int height)
        {
            try
            {
                // Sets a player viewport's height on the UI thread; the playback-started handlers
                // call this with the height derived from the video's aspect ratio.
                Thread updateUITimeThread = new Thread(delegate ()
                {
                    object[] objArray1 = new object[2];
                    objArray1[0] = view;
                    objArray1[1] = height;
                    this.Dispatcher.Invoke(new Action<mPlayerWPFViewPort, int>(this.setVideoHeight),
                        objArray1
                    );
                });
                updateUITimeThread.Name = "UpdateUI postervideoheight";
                updateUITimeThread.Start();
            }
            catch
            {
            }
        }
        public async void updateDownloadStatus(Boolean isLoading)
        {
            try
            {
                // Download spinner on or off, marshaled the same way as the loading spinner.
                Thread updateUITimeThread = new Thread(delegate ()
                {
                    object[] objArray1 = new object[1];
                    objArray1[0] = isLoading;
                    this.Dispatcher.Invoke(new Action<bool>(this.showDownloadSpinner),
                        objArray1
                    );
                });
                updateUITimeThread.Name = "UpdateUI downloading spinner";
                updateUITimeThread.Start();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Delegate and thread used only for playback progress, separate from updateUIThread, so
        /// progress updates and status updates do not abort each other.
        /// </summary>
        ThreadStart updateTime;
        Thread updateTimeThread2;
        public void updateTimeDelegate(double progress, String startTime, String endTime, Boolean visible)
        {
            try
            {
                this.updateTime = null;
            }
            catch
            {
            }
            // Builds the call to UpdateUI(progress, start, end, visible). The previous progress
            // thread is aborted below, so only the latest position is pushed.
            this.updateTime = delegate ()
            {
                object[] objArray1 = new object[4];
                objArray1[0] = progress;
                objArray1[1] = startTime;
                objArray1[2] = endTime;
                objArray1[3] = visible;
                this.Dispatcher.Invoke(new Action<double, String, String, bool>(this.UpdateUI),
                    objArray1
                );
            };
            try
            {
                this.updateTimeThread2.Abort();
                this.updateTimeThread2 = null;
            }
            catch
            {
            }
            this.updateTimeThread2 = new Thread(this.updateTime);
            this.updateTimeThread2.Name = "UpdateUI time progress";
            try
            {
                this.updateTimeThread2.Start();
            }
            catch (Exception e)
            {
                PosterController.LogWriter.WriteLine("Error in updateTimeDelegate - " + e.Message);
            }
        }

        #endregion Thread Invokes

        #region UI Updates

        private void ShowTrailerWindow(bool show)
        {
            try
            {
                // This runs on the UI thread, so aborting the shared thread here can cancel a
                // queued poster or status update.
                this.updateUIThread.Abort();
            }
            catch
            {
            }
            if (show)
            {
                // Showing the trailer pauses the poster rotation, and hiding it resumes the
                // rotation, so the two always change together.
                this.MPlayerWPFControlgrid.Visibility = Visibility.Visible;
                this.controller.tPause();
            }
            else
            {
                this.MPlayerWPFControlgrid.Visibility = Visibility.Hidden;
                this.controller.tUnpause();
            }
        }

        private void ShowMotionPosterMP(bool show)
        {
            try
            {
                this.updateUIThread.Abort();
            }
            catch
            {
            }
            if (show)
            {
                // Showing an mplayer motion poster also hides the cursor, unless mouse hiding is
                // disabled.
                mplayerpostergrid.Visibility = Visibility.Visible;
                showmouseThread(false);
            }
            else
            {
                this.mplayerpostergrid.Visibility = Visibility.Hidden;
            }
        }

        private void ShowMotionPosterWB(bool show)
        {
            if (show)
            {
                // Showing is deferred until the web control has loaded.
                if (!this.MotionPosterWSC.IsLoaded)
                {
                    // The handler removes itself before calling again, so it runs once, even if
                    // several show requests arrived before the control loaded.
                    RoutedEventHandler onLoaded = null;
                    onLoaded = delegate
                    {
                        this.MotionPosterWSC.Loaded -= onLoaded;
                        ShowMotionPosterWB(true);
                    };
                    this.MotionPosterWSC.Loaded += onLoaded;
                    return;
                }
                MotionPosterWSC.Visibility = Visibility.Visible;
                showmouseThread(false);
            }
            else
            {
                try
                {
                    // Loading a trivial page drops the previous motion poster or web page before
                    // the control is hidden.
                    this.MotionPosterWSC.LoadHTML(".");
                    MotionPosterWSC.Visibility = Visibility.Hidden;
                }
                catch
                { }
            }
        }

        private void UpdateUI(double progress, String startTime, String EndTime, Boolean visible)
        {
            try
            {
                // A progress of 0 or less keeps the current bar value and time texts; only
                // positive values update them.
                if (progress > 0)
                {
                    this.progressbar.Value = (double)progress;
                    this.TimeTextBlock.Text = startTime;
                    this.totalTimeTextBlock.Text = EndTime;
                }
                // When visible and showstartendtimes is on, the labels and bar are shown. When it
                // is off they are hidden and the time texts cleared. When not visible, everything
                // is reset and hidden.
                if (visible)
                {
                    if (visualOptions.showstartendtimes)
                    {
                        this.startTimeHeaderText.Visibility = Visibility.Visible;
                        this.endTimeHeaderText.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.startTimeHeaderText.Visibility = Visibility.Hidden;
                        this.endTimeHeaderText.Visibility = Visibility.Hidden;
                        this.TimeTextBlock.Text = "";
                        this.totalTimeTextBlock.Text = "";
                    }
                    if (visualOptions.showstartendtimes)
                    {
                        this.progressbar.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.progressbar.Visibility = Visibility.Hidden;
                    }
                }
                else
                {
                    this.progressbar.Value = 0;
                    this.TimeTextBlock.Text = "";
                    this.totalTimeTextBlock.Text = "";
                    this.startTimeHeaderText.Visibility = Visibility.Hidden;
                    this.endTimeHeaderText.Visibility = Visibility.Hidden;
                    this.progressbar.Visibility = Visibility.Hidden;
                }
            }
            catch
            { }
        }

        public void UpdateUI(Boolean connectionStatus, String connectedHost)
        {
            if (connectionStatus)
            {
                // The connection label shows the host string after "Connected: ", or "No
                // Connection" when disconnected.
                connectonStatusText.Text = "Connected: " + connectedHost;
            }
            else
            {
                connectonStatusText.Text = "No Connection";
            }
        }

        public void UpdateUIRegistrationtext(String registrationText)
        {
            this.registrationStatusText.Text = registrationText;
        }

        public void UpdateUIStatustext(String registrationText)
        {
            this.statusMessageText.Text = registrationText;
        }

        public void setVideoHeight(mPlayerWPFViewPort view, int height)
        {
            view.Height = height;
        }

        private void showLoadingSpinner(Boolean show)
        {
            if (show)
            {
                // Showing the loading spinner also starts the window's fadeOut resource; UpdateUI
                // runs fadeIn when it finishes.
                FadeOut(this, null);
                this.loadingSpinner.Visibility = Visibility.Visible;
            }
            else
            {
                this.loadingSpinner.Visibility = Visibility.Hidden;
            }
        }

        private void showDownloadSpinner(Boolean show)
        {
            if (show)
            {
                this.downloadSpinner.Visibility = Visibility.Visible;
            }
            else
            {
                this.downloadSpinner.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Header currently shown. UpdateUI compares against it so an unchanged banner is not
        /// reloaded, and the header cycle waits while it is Blank.
        /// </summary>
        PosterDisplayHeader headerStatus = PosterDisplayHeader.Blank;

        private string getAnimatedHeaderPath(PosterDisplayHeader headerType)
        {
            string animatedFile = "";
            // Maps a header type to a GIF in the theme's Banners folder; for example FoodCourt
            // maps to "Movie Night.gif". Any other value returns an empty string, for which
            // File.Exists is false.
            switch (headerType)
            {
                case PosterDisplayHeader.Comingsoon:
                    animatedFile = Path.Combine(locations.defaultThemesPath, themeName, "Banners", "Coming Soon.gif");
                    break;

                case PosterDisplayHeader.Featuring:
                    animatedFile = Path.Combine(locations.defaultThemesPath, themeName, "Banners", "Featuring.gif");
                    break;

                case PosterDisplayHeader.Boxoffice:
                    animatedFile = Path.Combine(locations.defaultThemesPath, themeName, "Banners", "Box Office.gif");
                    break;

                case PosterDisplayHeader.Concession:
                    animatedFile = Path.Combine(locations.defaultThemesPath, themeName, "Banners", "Concessions.gif");
                    break;

                case PosterDisplayHeader.FeaturePresentation:
                    animatedFile = Path.Combine(locations.defaultThemesPath, themeName, "Banners", "Feature Presentation.gif");
                    break;

                case PosterDisplayHeader.FoodCourt:
                    animatedFile = Path.Combine(locations.defaultThemesPath, themeName, "Banners", "Movie Night.gif");
                    break;

                case PosterDisplayHeader.DuringMovie:
                    animatedFile = Path.Combine(locations.defaultThemesPath, themeName, "Banners", "Welcome.gif");
                    break;
            }
            return animatedFile;
        }

        private void setAnimatedHeader(PosterDisplayHeader header)
        {
            Console.WriteLine("Setting Animated Header: " + header);
            string animatedFile;
            animatedFile = getAnimatedHeaderPath(header);
            try
            {
                // The GIF is loaded from the path. An empty path makes the Uri constructor throw,
                // and the catch logs it, leaving the banner unchanged.
                var image = new BitmapImage();
                image.BeginInit();
                image.UriSource = new Uri(animatedFile);
                image.EndInit();
                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // Attached properties of the animated-GIF library: speed ratio 1 plays at the
                    // file's own timing, and the animated source takes over StatusImage.
                    WpfAnimatedGif.ImageBehavior.SetAnimationSpeedRatio(StatusImage, 1);
                }));
                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    WpfAnimatedGif.ImageBehavior.SetAnimatedSource(StatusImage, image);
                }));
            }
            catch (Exception e)
            {
                Console.WriteLine("Error Setting Animated header image: " + e.Message);
            }
        }

        private void changeHeaderImage(BitmapImage newHeaderImage)
        {
            try
            {
                this.currentHeader = newHeaderImage;

                App.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        // Clears the animated source first so a running GIF animation stops
                        // driving StatusImage before the still header is assigned.
                        WpfAnimatedGif.ImageBehavior.SetAnimatedSource(StatusImage, null);
                    }));

                App.Current.Dispatcher.Invoke(
                new Action(
                    () =>
                    {
                        this.StatusImage.Source = this.currentHeader;
                    }));
            }
            catch (Exception e)
            {
                PosterController.LogWriter.WriteLine("Error changing header Image : " + e.Message);
            }
        }

        #endregion UI Updates

        int imageIndex;
        /// <summary>
        /// XAML copy of the tagline made in the constructor; no other method here reads it.
        /// </summary>
        System.Windows.Controls.TextBlock tagorig;
        /// <summary>
        /// Applies one display object. InvokeDisplayUpdate runs this on the UI thread. Any
        /// exception outside the inner try blocks ends the update partway and is logged with the
        /// title and id.
        /// </summary>
        private void UpdateUI(PosterDisplayObject display)
        {
            try
            {
                // The old timer is stopped before being replaced; otherwise it would keep calling
                // showNextPoster over the new list.
                posterTimer.Stop();
                posterTimer.Enabled = false;
                this.imageIndex = 0;
                int imageCount = display.posterList == null ? 0 : display.posterList.Count;

                posterTimer = new System.Timers.Timer();
                // Seconds from settings become milliseconds. Example: 30 seconds with 3 posters
                // gives a subinterval of 10000 ms per image.
                int interval = Properties.Settings.Default.upcomingPosterInterval * 1000;
                subinterval = interval;
                FadeOut(MetadataGrid, null);
                PosterController.LogWriter.WriteLine("Updating UI started for " + display.title + " : " + display.imdbid);
                // displayShowTimes sets this once so the showtime update it triggers keeps the
                // boxes just added; any other update clears them.
                if (keepShowtimesOnUpdate)
                {
                    keepShowtimesOnUpdate = false;
                }
                else
                {
                    clearShowTimes();
                }
                // Stops any trailer before switching. This can block for about a second once the
                // trailer player is initialized.
                stopTrailer();
                currentlyPlayingFile = display.filename;

                // changing the image
                try
                {
                    // The outgoing poster becomes the old image for the next transition.
                    this.oldThumbnail = this.currentThumbnail;
                }
                catch
                {
                }

                imageList = display.posterList;
                if (imageList != null && imageList.Count > 0)
                {
                    try
                    {
                        if ((imageCount > 0))
                        {
                            // imageCount is positive in this branch, so the division is safe. For
                            // example, 20000 ms and 4 posters give 5000 ms per poster.
                            subinterval = interval / ((imageCount));
                        }

                        // start viewing images...
                        posterTimer.Elapsed += new System.Timers.ElapsedEventHandler(posterTimer_Elapsed);
                        // The first tick comes after 10 ms, so the first poster appears almost at
                        // once; posterTimer_Elapsed then changes the interval to the subinterval.
                        posterTimer.Interval = 10;
                        posterTimer.Enabled = true;
                        posterTimer.Start();
                    }
                    catch
                    {
                    }
                }
                else
                {
                    try
                    {
                        if (ShowMotionPostersOnThisDisplay && display.ShowMotionPoster && display.motionPosterPath != null && display.motionPosterPath.Length > 3)
                        {
                            // For motion posters the still poster and fanart become a 1x1
                            // transparent bitmap, so only the motion poster shows.
                            display.thumbnail = "transparent.png";
                            Bitmap bmp = new Bitmap(1, 1, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                            using (Graphics gr = Graphics.FromImage(bmp))
                            {
                                gr.Clear(System.Drawing.Color.Transparent);
                            }
                            display.poster = ImageGetter.GetBitmapFromImage(bmp);
                            display.background = "transparent.png";
                            display.fanartImage = ImageGetter.GetBitmapFromImage(bmp);
                        }

                        // The poster is frozen and a frozen copy is cast to BitmapImage so it can
                        // be used across threads. A null poster throws here, the catch skips it,
                        // and the old thumbnail stays.
                        display.poster.Freeze();
                        this.currentThumbnail = (BitmapImage)display.poster.GetAsFrozen();

                        this.ThumbnailImage.Source = this.currentThumbnail;

                        this.OldThumbnailImage.Source = this.oldThumbnail;
                        this.OldThumbnailImage.Effect = null;
                    }
                    catch
                    {
                    }

                    // Apply transition effect whenever new poster is displayed
                    try
                    {
                        TransitionEffect transition = null;

                        // Upcoming and theater displays always fade; every other type passes null
                        // and gets a random active effect.
                        if ((display.type == PosterDisplayMediaType.Upcoming)
                            || (display.type == PosterDisplayMediaType.Theater))
                        {
                            transition = new FadeTransitionEffect();
                            transition.Name = "Fade";
                        }

                        this.ChangePhoto(true, transition);
                    }
                    catch
                    {
                    }
                }
                try
                {
                    // A detached copy of the tagline's font settings is measured with unlimited
                    // space, which gives the single-line natural width. The real tagline is then
                    // set to that width.
                    TextBlock promoTextBlock = new TextBlock();
                    promoTextBlock.FontFamily = this.taglineText.FontFamily;
                    promoTextBlock.FontSize = this.taglineText.FontSize;
                    promoTextBlock.FontStyle = this.taglineText.FontStyle;
                    promoTextBlock.FontWeight = this.taglineText.FontWeight;
                    promoTextBlock.FontStretch = this.taglineText.FontStretch;
                    promoTextBlock.Text = display.tagline;
                    promoTextBlock.UpdateLayout();
                    promoTextBlock.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
                    taglineText.Width = promoTextBlock.DesiredSize.Width;
                    taglineText.Text = display.tagline;
                    promoTextBlock = null;
                }
                catch
                {
                }

                StarGrid.Visibility = Visibility.Hidden;
                // An audience rating string longer than 5 characters selects the critic/audience
                // images. Otherwise a positive vote average shows stars; with neither, both grids
                // are hidden.
                if (display.RTaudienceRating != null && display.RTaudienceRating.Length > 5)
                {
                    // Show rotten tomatoes

                    try
                    {
                        StarGrid.Visibility = Visibility.Hidden;
                        RottenTomatoesGrid.Visibility = Visibility.Visible;
                        RTcriticImage.Source = ImageGetter.getRottenTomatoesImage(display.RTcriticRating, themeName);
                        RTaudienceImage.Source = ImageGetter.getRottenTomatoesImage(display.RTaudienceRating, themeName);
                        CriticScoreText.Text = display.RTcriticScore;
                        AudienceScoreText.Text = display.RTaudienceScore;
                    }
                    catch
                    {
                    }
                }
                else
                {
                    RottenTomatoesGrid.Visibility = Visibility.Hidden;

                    if (display.TmdbVoteAverage > 0)
                    {
                        StarGrid.Visibility = Visibility.Visible;
                        // The vote average is divided by 10 for the star control; for example, 7.5
                        // becomes 0.75.
                        this.starRating.Value = display.TmdbVoteAverage / 10;
                    }
                    else
                    {
                        this.StarGrid.Visibility = Visibility.Hidden;
                    }
                }

                try
                {
                    // Animated banners are used only when enabled and the GIF for display.header
                    // exists. A user header, when set, takes precedence over display.header in
                    // both branches.
                    if (Properties.Settings.Default.UseAnimatedBanners == true && File.Exists(getAnimatedHeaderPath(display.header)))
                    {
                        Console.WriteLine("checking if we need to change the Header: " + display.header);
                        if (display.userHeader == PosterDisplayHeader.None)
                        {
                            // The banner is reloaded only when the chosen header differs from
                            // headerStatus, so consecutive posters with the same header keep the
                            // banner, and its animation, running.
                            if (headerStatus != display.header)
                            {
                                setAnimatedHeader(display.header);
                                headerStatus = display.header;
                            }
                        }
                        else
                        {
                            if (headerStatus != display.userHeader)
                            {
                                setAnimatedHeader(display.userHeader);
                                headerStatus = display.userHeader;
                            }
                        }
                    }
                    else
                    {
                        if (display.userHeader == PosterDisplayHeader.None)
                        {
                            if (headerStatus != display.header)
                            {
                                Console.WriteLine("Setting  Header: " + display.header);
                                changeHeaderImage(ImageGetter.getHeaderImage(display.header, themeName, ""));
                                headerStatus = display.header;
                            }
                        }
                        else if (headerStatus != display.userHeader)
                        {
                            Console.WriteLine("Setting user Header: " + display.header);
                            changeHeaderImage(ImageGetter.getHeaderImage(display.userHeader, themeName, display.userHeaderImage));
                            headerStatus = display.userHeader;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("errorSetting header image: " + ex.Message);
                }

                // Every logo lookup takes the theme name; the MPAA lookup also gets the theme's
                // Logos/MPAA folder.
                this.mpaaImage.Source = ImageGetter.getMpaaImage(display.mpaaRating, Path.Combine(locations.defaultThemesPath, themeName, "Logos", "MPAA"), themeName);
                this.studioImage.Source = ImageGetter.getStudioImage(display.studio, themeName);
                this.resolutionImage.Source = ImageGetter.getResolutionImage(display.resolution, themeName);
                this.audioFormatImage.Source = ImageGetter.getAudioFormatImage(display.audioCodec, display.audioChanels, themeName);
                this.aspectImage.Source = ImageGetter.getAspectImage(display.aspectRatio, themeName);

                previewUrl = display.trailerURL;

                motionPosterPath = display.motionPosterPath;

                // The same check used inside showCurrentMotionPoster: the display must allow a
                // motion poster and the path must be longer than 3 characters.
                if (ShowMotionPostersOnThisDisplay && display.ShowMotionPoster && motionPosterPath != null && motionPosterPath.Length>3)
                {
                    showCurrentMotionPoster();
                }

                // SHOW THEME AUDIO
                playLocalAudio(display.themeAudioPath, true);

                // show or hide trailer icons
                if (visualOptions.showtrailericon && (display.trailerURL != null && display.trailerURL.Length > 7))
                {
                    // The trailer icon appears only when the option is on and the trailer URL is
                    // longer than 7 characters. Otherwise any trailer is stopped and the icon
                    // hidden.
                    App.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        TrailerImage.Visibility = Visibility.Visible;
                    }));
                }
                else
                {
                    stopTrailer();
                    App.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        TrailerImage.Visibility = Visibility.Hidden;
                    }));
                }

                PosterController.LogWriter.WriteLine("Updating UI Finished");

                FadeIn(MetadataGrid, null);

                // A NowPlaying header with dimForNowPlaying dims WindowGrid once. Any other header
                // restores it once, and the dimmed flag keeps either fade from running twice.
                if (display.header == PosterDisplayHeader.NowPlaying && Properties.Settings.Default.dimForNowPlaying)
                {
                    if (this.dimmed == false)
                    {
                        dimmed = true;
                        WindowFadeOut(WindowGrid, null);
                    }
                }
                else
                {
                    if (dimmed == true)
                    {
                        WindowFadeIn(WindowGrid, null);
                        dimmed = false;
                    }
                }
            }
            catch (Exception e)
            {
                PosterController.LogWriter.WriteLine("Error Updating UI for " + display.title + "-" + display.imdbid + " - " + e.Message);
            }
        }

        private int _nextEffect;
        private int _usedTimes;
        int subinterval;

        void posterTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Once the first 10 ms tick has fired, later ticks use the per-poster subinterval. The
            // timer fires on a pool thread, so the poster change is passed to the dispatcher.
            posterTimer.Interval = subinterval;
            App.Current.Dispatcher.Invoke(new Action(() =>
            {
                showNextPoster();
            }));
        }

        void showNextPoster()
        {
            // After the last poster the timer keeps ticking but nothing changes. For example, 3
            // posters at 10 s show at 0.01 s, 10.01 s and 20.01 s.
            if (imageIndex < imageList.Count)
            {
                try
                {
                    this.oldThumbnail = this.currentThumbnail;
                    PosterController.LogWriter.WriteLine("Showing Poster " + (imageIndex + 1) + " of " + imageList.Count);
                    // Uses a frozen copy so the image can be used on any thread, and advances the
                    // index before the change so a failed change does not show the same poster
                    // again.
                    this.currentThumbnail = (BitmapImage)imageList[imageIndex].GetAsFrozen();
                    imageIndex++;
                    PosterController.LogWriter.WriteLine("Next Image for this poster will show in " + subinterval / 1000 + " seconds");
                    this.ThumbnailImage.Source = this.currentThumbnail;

                    this.OldThumbnailImage.Source = this.oldThumbnail;
                    this.OldThumbnailImage.Effect = null;

                    TransitionEffect transition = null;
                    // Posters inside one display always fade into each other, never a random
                    // effect.
                    FadeTransitionEffect fadetransition = new FadeTransitionEffect();
                    fadetransition.Name = "Fade";
                    transition = fadetransition;

                    this.ChangePhoto(true, transition);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Main entry for showing a display object from any thread. It records it, stops motion
        /// posters and theme audio, and queues UpdateUI on the dispatcher through the shared update
        /// thread.
        /// </summary>
        public void InvokeDisplayUpdate(PosterDisplayObject display, String threadName)
        {
            isUpdated = false;
            try
            {
                currentPoster = display;
                this.currentlyPlayingFile = display.filename;
                updateLoadingStatus(true);

                try
                {
                    // Media from the previous poster is stopped here, before the new one is
                    // queued. The web-based motion poster is stopped only if it is visible.
                    stopMotionPosterMP();
                    stopThemeAudio();

                    if (this.MotionPosterWSC.Visibility == Visibility.Visible)
                    {
                        stopMotionPosterWB();
                    }
                }
                catch
                {
                }

                try
                {
                    ThreadStart updateLabel = delegate ()
                    {
                        object[] objArray1 = new object[1];
                        objArray1[0] = display;
                        this.Dispatcher.Invoke(new Action<PosterDisplayObject>(this.UpdateUI),
                            objArray1
                        );
                    };

                    this.updateUIThread = new Thread(updateLabel);

                    // The thread just created is Unstarted, so this loop ends at once and the
                    // second thread below is the one that runs.
                    while ((this.updateUIThread.ThreadState != ThreadState.Stopped)
                            && (this.updateUIThread.ThreadState != ThreadState.Unstarted)
                            && (this.updateUIThread.ThreadState != ThreadState.Aborted))
                    {
                        try
                        {
                            Thread.Sleep(100);
                            this.updateUIThread.Abort();
                        }
                        catch
                        {
                        }
                    }
                    this.updateUIThread = new Thread(updateLabel);
                    this.updateUIThread.Name = threadName;
                    this.updateUIThread.Start();
                }
                catch (Exception e)
                {
                    PosterController.LogWriter.WriteLine("Error in InvokeDisplayUpdate: " + e.Message);
                }

                // The spinner is hidden and isUpdated set right after the update thread starts,
                // not when UpdateUI finishes on the dispatcher.
                updateLoadingStatus(false);
                this.isUpdated = true;
            }
            catch (Exception e)
            {
                PosterController.LogWriter.WriteLine("ERROR INVOKING DISPLAY UPDATE: " + e.Message);
            }
        }

        public void showCurrentMotionPoster()
        {

            if (ShowMotionPostersOnThisDisplay && motionPosterPath != null && motionPosterPath.Length > 3)
            {
                // The extension is compared in lowercase, so ".MP4" matches ".mp4". GIF and SWF go
                // to the web control, the listed video types to mplayer, and any other extension
                // shows nothing.
                switch (Path.GetExtension(motionPosterPath).ToLower())
                {
                    case ".mp4":
                        try
                        {
                            showMotionPosterMP(motionPosterPath);
                        }
                        catch (Exception e)
                        {
                            PosterController.LogWriter.WriteLine("Failed to show MotionPosterMP for " + motionPosterPath + " - " + e.Message);
                        }
                        break;
                    case ".gif":
                        try
                        {
                            showMotionPosterWB(motionPosterPath);
                        }
                        catch (Exception e)
                        {
                            PosterController.LogWriter.WriteLine("Failed to show MotionPosterWB for " + motionPosterPath + " - " + e.Message);
                        }
                        break;
                    case ".avi":
                        try
                        {
                            showMotionPosterMP(motionPosterPath);
                        }
                        catch (Exception e)
                        {
                            PosterController.LogWriter.WriteLine("Failed to show MotionPosterMP for " + motionPosterPath + " - " + e.Message);
                        }
                        break;
                    case ".mkv":
                        try
                        {
                            showMotionPosterMP(motionPosterPath);
                        }
                        catch (Exception e)
                        {
                            PosterController.LogWriter.WriteLine("Failed to show MotionPosterMP for " + motionPosterPath + " - " + e.Message);
                        }
                        break;
                    case ".m4v":
                        try
                        {
                            showMotionPosterMP(motionPosterPath);
                        }
                        catch (Exception e)
                        {
                            PosterController.LogWriter.WriteLine("Failed to show MotionPosterMP for " + motionPosterPath + " - " + e.Message);
                        }
                        break;
                    case ".mov":
                        try
                        {
                            showMotionPosterMP(motionPosterPath);
                        }
                        catch (Exception e)
                        {
                            PosterController.LogWriter.WriteLine("Failed to show MotionPosterMP for " + motionPosterPath + " - " + e.Message);
                        }
                        break;
                    case ".flv":
                        try
                        {
                            showMotionPosterMP(motionPosterPath);
                        }
                        catch (Exception e)
                        {
                            PosterController.LogWriter.WriteLine("Failed to show MotionPosterMP for " + motionPosterPath + " - " + e.Message);
                        }
                        break;
                    case ".mpg":
                        try
                        {
                            showMotionPosterMP(motionPosterPath);
                        }
                        catch (Exception e)
                        {
                            PosterController.LogWriter.WriteLine("Failed to show MotionPosterMP for " + motionPosterPath + " - " + e.Message);
                        }
                        break;
                    case ".swf":
                        try
                        {
                            showMotionPosterWB(motionPosterPath);
                        }
                        catch (Exception e)
                        {
                            PosterController.LogWriter.WriteLine("Failed to show MotionPosterWB for " + motionPosterPath + " - " + e.Message);
                        }
                        break;
                    case ".divx":
                        try
                        {
                            showMotionPosterMP(motionPosterPath);
                        }
                        catch (Exception e)
                        {
                            PosterController.LogWriter.WriteLine("Failed to show MotionPosterMP for " + motionPosterPath + " - " + e.Message);
                        }
                        break;
                    case ".xvid":
                        try
                        {
                            showMotionPosterMP(motionPosterPath);
                        }
                        catch (Exception e)
                        {
                            PosterController.LogWriter.WriteLine("Failed to show MotionPosterMP for " + motionPosterPath + " - " + e.Message);
                        }
                        break;
                }
            }
        }

        public void showTheaterInfo()
        {
            stopTrailer();
            stopThemeAudio();
            stopMotionPosterMP();
            stopMotionPosterWB();
            // The theme's theater logo is resized to the controller's poster size and frozen so
            // the dispatcher thread can use it.
            BitmapImage nowPlayingImage = ImageGetter.GetBitmapFromImage(ImageGetter.FixedSize(ImageGetter.getTheaterLogo(themeName), PosterController.posterWidth,
                PosterController.posterHeight));
            nowPlayingImage.Freeze();
            PosterDisplayObject display = new PosterDisplayObject();
            display.poster = nowPlayingImage;
            // Theater info always uses the DuringMovie header and the TheaterInfoTagline setting,
            // and is a Theater type, so it fades in.
            display.header = PosterDisplayHeader.DuringMovie;
            display.tagline = Properties.Settings.Default.TheaterInfoTagline;
            display.type = PosterDisplayMediaType.Theater;
            InvokeDisplayUpdate(display, "Invoke Show Theater Info");
        }

        public void showShowtimeInfo()
        {
            // The whole body runs on the UI thread. Media is stopped, a blank frozen poster is
            // shown with the DuringMovie header, and the metadata is faded out.
            this.Dispatcher.Invoke(new Action(() =>
            {
                stopTrailer();
                stopThemeAudio();
                stopMotionPosterMP();
                stopMotionPosterWB();
                BitmapImage showtimesTitle = new BitmapImage();
                showtimesTitle.Freeze();
                PosterDisplayObject display = new PosterDisplayObject();
                display.poster = showtimesTitle;
                display.header = PosterDisplayHeader.DuringMovie;
                // The user header is set too, so UpdateUI's header choice resolves to DuringMovie
                // whether or not animated banners are on.
                display.userHeader = PosterDisplayHeader.DuringMovie;

                display.tagline = "";
                Thread headerFadeout = new Thread(fadeoutthread);
                headerFadeout.Start();
                InvokeDisplayUpdate(display, "Invoke Show showtime Info");
            }));
        }

        public void fadeoutthread()
        {
            try
            {
                // Two thread hops end in FadeOut on the dispatcher. MetadataGrid is passed as
                // sender, but FadeOut ignores it and fades the window's resource target.
                Thread updateTimeThread = new Thread(delegate ()
                {
                    object[] objArray1 = new object[2];
                    objArray1[0] = MetadataGrid;
                    objArray1[1] = null;
                    this.Dispatcher.Invoke(new Action<object, RoutedEventArgs>(this.FadeOut),
                        objArray1
                    );
                });
                updateTimeThread.Start();
            }
            catch
            {
            }
        }

        private void setRotation(int angle)
        {
            WindowGrid.LayoutTransform = new RotateTransform(angle);
            // A quarter turn swaps the window's width and height. Examples: 90 gives 1, odd, so
            // swapped; 180 gives 2, even, so kept; 270 gives 3, swapped; 45 gives 0, kept.
            if (angle / 90 % 2 != 0)
            {
                this.Window.Height = width;
                this.Window.Width = height;
            }
            else
            {
                this.Window.Height = height;
                this.Window.Width = width;
            }
        }

        private void Window_Closed_1(object sender, EventArgs e)
        {
            try
            {
                // Aborts any pending UI update when the window closes; a null or finished thread
                // is ignored.
                this.updateUIThread.Abort();
            }
            catch
            {
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            // The controller stops first, then the window closes, then the controller quits the
            // application.
            controller.stop();
            this.Close();
            controller.quit();
        }

        private void showSettings()
        {
            // While the modal settings dialog is open, cursor hiding and IR input are off and the
            // cursor is shown.
            this.mouseTimer.Stop();
            this.showmouseThread(true);
            controller.enableMouseHide(false);
            controller.enableIrProcessing(false);
            SettingsWindow window = new SettingsWindow(controller);
            window.ShowDialog();
            controller.enableIrProcessing(true);
            controller.enableMouseHide(true);
            // An OK result restarts the application so the new settings take effect. Otherwise
            // timers resume and the theater info comes back.
            if (window.DialogResult.HasValue && window.DialogResult.Value)
            {
                controller.restartApp();
            }
            else
            {
                this.mouseTimer.Start();
                this.showTheaterInfo();
            }
        }

        private void showRegistration()
        {
            try
            {
                // Same modal pattern for registration, without disabling IR. Afterwards the
                // theater info is always shown again.
                this.mouseTimer.Stop();
                this.showmouseThread(true);
                RegistrationWindow window = new RegistrationWindow();
                window.ShowDialog();
                this.mouseTimer.Start();
                this.showTheaterInfo();
            }
            catch (Exception e)
            {
                PosterController.LogWriter.WriteLine("Error showing registration Window: " + e.Message);
            }
        }

        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            showSettings();
        }

        private void CloseButton_Copy_Click(object sender, RoutedEventArgs e)
        {
            // Toggles between maximized and normal. After maximizing, the window is hidden and
            // shown again to redraw it.
            if (WindowState == WindowState.Normal)
            {
                WindowState = WindowState.Maximized;
                this.Hide();
                this.Show();
            }
            else
            {
                WindowState = WindowState.Normal;
            }
        }

        #region Interface functions ...
        public bool showTrailersOnThisDisplay(bool show)
        {
            // Both setters return the value they were given, not the previous one.
            ShowTrilersOnThisDisplay = show;
            return show;
        }

        public bool showMotionPostersOnThisDisplay(bool show)
        {
            ShowMotionPostersOnThisDisplay = show;
            return show;
        }

        public void playTrailer(string TrailerUrl)
        {
            if (ShowTrilersOnThisDisplay)
            {
                // The URL type decides the player: internet URLs stream, local ones play from
                // disk, and other types do nothing. When trailers are off for this display,
                // nothing plays.
                switch (PosterUtilities.nfo_tools.getTrailerType(TrailerUrl))
                {
                    case PosterDisplayTrailerType.Internet:
                        playYouTubeVideo(TrailerUrl);
                        return;
                    case PosterDisplayTrailerType.Local:
                        playLocalVideo(TrailerUrl);
                        return;
                }
            }
        }

        void playLocalAudio(String path, Boolean loop)
        {
            // A null or empty path does nothing and leaves any earlier audio context in place.
            // Otherwise a new context replaces the field.
            if (path != null && path.Length > 0)
            {
                mplayeraudio = new MPlayerContext();

                mplayeraudio.EndOfStream += new EventHandler(mplayeraudio_EndOfStream);

                mplayeraudio.PlayBackStarted += new System.EventHandler(mplayeraudio_PlayBackStarted);

                mplayeraudio.ExecutablePath = PosterController.mPlayerLocation;
                mplayeraudio.ExecutableName = "mplayer.exe";
                mplayeraudio.VideoMode = MPlayerVideoModeName.Windowed;
                mplayeraudio.YoutubeDLExecutablePath = PosterController.mPlayerLocation;
                mplayeraudio.YoutubeDLExecutableName = "youtube-dl.exe";
                mplayeraudio.YoutubeCookiePath = PosterController.mPlayerLocation + "ytcookie.txt";
                List<String> commandoptions = new List<string>();

                // Theme audio uses the DirectSound device from settings, not this display's
                // audioDevice.
                commandoptions.Add("-ao dsound:device=" + Properties.Settings.Default.mPlayerAudioDevice);

                // -fixed-vo tells mplayer to keep one video output for every file it plays.
                commandoptions.Add("-fixed-vo");

                // Mute in settings wins over the volume field; the chosen level is fixed at
                // launch.
                if (Properties.Settings.Default.MuteOn)
                {
                    commandoptions.Add("-volume 0");
                }
                else
                {
                    commandoptions.Add("-volume " + volume);
                }

                if (loop)
                {
                    // "-loop 0" makes mplayer repeat the file without end, so theme audio runs
                    // until stopThemeAudio closes it.
                    commandoptions.Add("-loop 0");
                }

                // The player is bound to the audio host control's window handle, then the file
                // opens with the controller's timeout.
                mplayeraudio.Initialize(this.MPlayerWPFControlAudio.handle(), commandoptions);
                PosterController.LogWriter.WriteLine("Playing theme audio File: " + path);
                mplayeraudio.OpenFile(path, PosterController.mplayertimeout);
            }
        }

        void playLocalVideoPoster(String path, Boolean loop)
        {
            if (path != null && path.Length > 0)
            {
                mplayerposter = new MPlayerContext();

                mplayerposter.EndOfStream += new EventHandler(mplayerposter_EndOfStream);

                mplayerposter.PlayBackStarted += new System.EventHandler(mplayerposter_PlayBackStarted);

                mplayerposter.ExecutablePath = PosterController.mPlayerLocation;
                mplayerposter.ExecutableName = "mplayer.exe";
                mplayer.VideoMode = MPlayerVideoModeName.Windowed;
                mplayerposter.YoutubeDLExecutablePath = PosterController.mPlayerLocation;
                mplayerposter.YoutubeDLExecutableName = "youtube-dl.exe";
                mplayerposter.YoutubeCookiePath = PosterController.mPlayerLocation + "ytcookie.txt";
                List<String> commandoptions = new List<string>();
                // Rotation mapping: 90 gives the rotate=1 filter, 270 gives rotate=2, 180 gives
                // -flip, and any other angle adds nothing.
                switch (rotation.ToString())
                {
                    case "90":
                        commandoptions.Add("-vf rotate=1");
                        break;
                    case "180":
                        commandoptions.Add("-flip");
                        break;
                    case "270":
                        commandoptions.Add("-vf rotate=2");
                        break;
                }

                commandoptions.Add("-ao dsound:device=" + Properties.Settings.Default.mPlayerAudioDevice);

                commandoptions.Add("-fixed-vo");

                if (Properties.Settings.Default.MuteOn)
                {
                    commandoptions.Add("-volume 0");
                }
                else
                {
                    commandoptions.Add("-volume " + volume);
                }

                if (loop)
                {
                    commandoptions.Add("-loop 0");
                }
                // The motion-poster grid is shown, through a thread and the dispatcher, before the
                // player starts in its host control.
                this.ShowMotionPosterMPThread(true);

                mplayerposter.Initialize(this.MPlayerWPFControlPoster.handle(), commandoptions);
                PosterController.LogWriter.WriteLine("Playing motion Poster File: " + path);
                mplayerposter.OpenFile(path, PosterController.mplayertimeout);
            }
        }

        private void mplayerposter_PlayBackStarted(object sender, EventArgs e)
        {
            // The viewport height comes from the aspect ratio at a fixed width of 103. For
            // 1920x1080 that is 1080/1920*103 = 57.94, floored to 57. A zero width gives infinity,
            // and Convert.ToInt32 then throws OverflowException.
            int height = ((MPlayerContext)sender).VideoHeight;
            int width = ((MPlayerContext)sender).VideoWidth;

            double AspectRatio = ((1 / (((double)width) / ((double)height))) * 103);

            UpdateVideoHeight(MPlayerWPFControlPoster, Convert.ToInt32(Math.Floor(AspectRatio)));
        }

        private void mplayerposter_EndOfStream(object sender, EventArgs e)
        {
            PosterController.LogWriter.WriteLine("mPlayer motionPoster playback has ended.");
        }

        private void mplayeraudio_PlayBackStarted(object sender, EventArgs e)
        {
            // When theme audio starts, the motion-poster viewport height is set to 0.
            UpdateVideoHeight(MPlayerWPFControlPoster, 0);
        }

        private void mplayeraudio_EndOfStream(object sender, EventArgs e)
        {
            PosterController.LogWriter.WriteLine("mPlayer audio playback has ended.");
        }



        private void playYouTubeVideo(string TrailerUrl)
        {
            if (TrailerUrl != null && TrailerUrl.Length > 0)
            {
                mplayer = new MPlayerContext();

                mplayer.EndOfStream += new EventHandler(mplayer_EndOfStream);

                mplayer.PlayBackStarted += new System.EventHandler(mplayer_PlayBackStarted);

                mplayer.ExecutablePath = PosterController.mPlayerLocation;
                mplayer.ExecutableName = "mplayer.exe";
                mplayer.VideoMode = MPlayerVideoModeName.Windowed;
                mplayer.YoutubeDLExecutablePath = PosterController.mPlayerLocation;
                mplayer.YoutubeDLExecutableName = "youtube-dl.exe";
                mplayer.YoutubeCookiePath = Path.Combine(PosterController.mPlayerLocation, "ytcookie.txt");
                List<String> commandoptions = new List<string>();

                // Same rotation mapping as the motion-poster launcher.
                switch (rotation.ToString())
                {
                    case "90":
                        commandoptions.Add("-vf rotate=1");
                        break;
                    case "180":
                        commandoptions.Add("-flip");
                        break;
                    case "270":
                        commandoptions.Add("-vf rotate=2");
                        break;
                }

                // Trailers use this display's own audioDevice index.
                commandoptions.Add("-ao dsound:device=" + audioDevice);

                commandoptions.Add("-fixed-vo");

                // Trailers get a 16:9 monitor aspect, stay on top, and skip fontconfig.
                commandoptions.Add("-monitoraspect 16:9");

                commandoptions.Add("-ontop");

                commandoptions.Add("-nofontconfig");


                if (Properties.Settings.Default.MuteOn)
                {
                    commandoptions.Add("-volume 0");
                }
                else
                {
                    commandoptions.Add("-volume " + volume);
                }

                // The trailer grid appears, and the poster rotation pauses, before the stream
                // starts.
                this.ShowTrailerWindowThread(true);

                mplayer.Initialize(this.MPlayerWPFControl1.handle(), commandoptions);
                // The stream format comes from the youtubefmt setting.
                mplayer.fmt = Properties.Settings.Default.youtubefmt.ToString();

                // A value without either YouTube host prefix is treated as a bare video id and
                // gets the embed path prepended.
                if (!TrailerUrl.Contains("http://www.youtube.com/") && !TrailerUrl.Contains("https://www.youtube.com/"))
                {
                    TrailerUrl = "https://www.youtube.com/v/" + TrailerUrl;
                }

                PosterController.LogWriter.WriteLine("Playing trailer Stream: " + TrailerUrl);
                mplayer.OpenYouTubeStream(TrailerUrl);
            }
        }

        void mplayer_PlayBackStarted(object sender, EventArgs e)
        {
            int height = ((MPlayerContext)sender).VideoHeight;
            int width = ((MPlayerContext)sender).VideoWidth;

            // Same aspect-to-height rule as the motion poster, applied to the trailer viewport.
            double AspectRatio = ((1 / (((double)width) / ((double)height))) * 103);

            UpdateVideoHeight(MPlayerWPFControl1, Convert.ToInt32(Math.Floor(AspectRatio)));
        }

        private void playLocalVideo(string TrailerUrl)
        {
            if (TrailerUrl != null && TrailerUrl.Length > 0)
            {
                mplayer = new MPlayerContext();

                mplayer.EndOfStream += new EventHandler(mplayer_EndOfStream);

                mplayer.PlayBackStarted += new System.EventHandler(mplayer_PlayBackStarted);

                mplayer.ExecutablePath = PosterController.mPlayerLocation;
                mplayer.ExecutableName = "mplayer.exe";
                mplayer.YoutubeDLExecutablePath = PosterController.mPlayerLocation;
                mplayer.YoutubeDLExecutableName = "youtube-dl.exe";
                mplayer.YoutubeCookiePath = PosterController.mPlayerLocation + "ytcookie.txt";
                List<String> commandoptions = new List<string>();
                switch (rotation.ToString())
                {
                    case "90":
                        commandoptions.Add("-vf rotate=1");
                        break;
                    case "180":
                        commandoptions.Add("-flip");
                        break;
                    case "270":
                        commandoptions.Add("-vf rotate=2");
                        break;
                }

                commandoptions.Add("-ao dsound:device=" + audioDevice);

                commandoptions.Add("-monitoraspect 16:9");

                // Local trailers differ from streams by -nosub, and they open as files with the
                // controller's timeout.
                commandoptions.Add("-nosub");

                commandoptions.Add("-fixed-vo");

                if (Properties.Settings.Default.MuteOn)
                {
                    commandoptions.Add("-volume 0");
                }
                else
                {
                    commandoptions.Add("-volume " + volume);
                }

                commandoptions.Add("-ontop");

                commandoptions.Add("-nofontconfig");

                this.ShowTrailerWindowThread(true);

                mplayer.Initialize(this.MPlayerWPFControl1.handle(), commandoptions);
                mplayer.fmt = Properties.Settings.Default.youtubefmt.ToString();
                PosterController.LogWriter.WriteLine("Playing trailer File: " + TrailerUrl);
                mplayer.OpenFile(TrailerUrl, PosterController.mplayertimeout);
            }
        }

        private void initMplayer()
        {
            try
            {
                // Plays init.avi from the mplayer folder, hidden, so the trailer player ends one
                // stream and sets mplayerInitialized. Without the file nothing plays and
                // stopTrailer stays inactive.
                String path = Path.Combine(PosterController.mPlayerLocation,"init.avi");

                if (path != null && path.Length > 0 && File.Exists(path))
                {
                    mplayer = new MPlayerContext();

                    mplayer.EndOfStream += new EventHandler(mplayer_EndOfStream);

                    mplayer.PlayBackStarted += new System.EventHandler(mplayer_PlayBackStarted);

                    mplayer.ExecutablePath = PosterController.mPlayerLocation;
                    mplayer.ExecutableName = "mplayer.exe";
                    mplayer.YoutubeDLExecutablePath = PosterController.mPlayerLocation;
                    mplayer.YoutubeDLExecutableName = "youtube-dl.exe";
                    mplayer.YoutubeCookiePath = Path.Combine(PosterController.mPlayerLocation, "ytcookie.txt");
                    List<String> commandoptions = new List<string>();
                    switch (rotation.ToString())
                    {
                        case "90":
                            commandoptions.Add("-vf rotate=1");
                            break;
                        case "180":
                            commandoptions.Add("-flip");
                            break;
                        case "270":
                            commandoptions.Add("-vf rotate=2");
                            break;
                    }

                    commandoptions.Add("-ao dsound:device=" + audioDevice);

                    commandoptions.Add("-monitoraspect 16:9");

                    commandoptions.Add("-fixed-vo");

                    if (Properties.Settings.Default.MuteOn)
                    {
                        commandoptions.Add("-volume 0");
                    }
                    else
                    {
                        commandoptions.Add("-volume " + volume);
                    }

                    commandoptions.Add("-ontop");

                    commandoptions.Add("-nofontconfig");

                    // The grid stays hidden, but this also unpauses the controller through
                    // ShowTrailerWindow.
                    this.ShowTrailerWindowThread(false);

                    mplayer.Initialize(this.MPlayerWPFControl1.handle(), commandoptions);
                    mplayer.fmt = Properties.Settings.Default.youtubefmt.ToString();
                    PosterController.LogWriter.WriteLine("Initializing mPlayer on DisplayID" + displayid + ":Playing File: " + path);
                    // The startup file gets twenty times the usual open timeout.
                    mplayer.OpenFile(path, (PosterController.mplayertimeout * 20));
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error initializing mPlayer: " + e.Message);
            }
        }

        private void stopTrailer()
        {
            if (mplayerInitialized)
            {
                ShowTrailerWindowThread(false);
                // CloseAll is sent 5 times, 200 ms apart, so a stop blocks the calling thread for
                // about one second.
                for (int i = 0; i < 5; i++)
                {
                    mplayer.CloseAll();
                    Thread.Sleep(200);
                }
            }
        }

        private void stopMotionPosterMP()
        {
            // Acts only while the mplayer motion-poster grid is visible, and then uses the same
            // 5-attempt close loop.
            if (mplayerpostergrid.Visibility == Visibility.Visible)
            {
                ShowMotionPosterMPThread(false);
                for (int i = 0; i < 5; i++)
                {
                    mplayerposter.CloseAll();
                    Thread.Sleep(200);
                }
            }
        }

        private void stopThemeAudio()
        {
            // Theme audio is closed on every call, whether or not it is playing. Each attempt has
            // its own try, so one failure does not skip the rest.
            for (int i = 0; i < 5; i++)
            {
                try
                {
                    mplayeraudio.CloseAll();
                    Thread.Sleep(200);
                }
                catch
                { }
            }
        }

        private void stopMotionPosterWB()
        {
            // Hiding the web motion poster also loads a blank page in it (see ShowMotionPosterWB).
            if (MotionPosterWSC.Visibility == Visibility.Visible)
            {
                this.ShowMotionPosterWBThread(false);
            }
        }

        void mplayer_EndOfStream(object sender, EventArgs e)
        {
            PosterController.LogWriter.WriteLine("mPlayer trailer playback has ended.");
            // The first end of stream, usually init.avi, marks the trailer player ready;
            // stopTrailer then hides the grid and resumes the posters.
            mplayerInitialized = true;
            this.stopTrailer();
        }



        #endregion functions

        private void ThumbnailImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a double click opens the poster's context menu.
            if (e.ClickCount == 2)
            {
                this.ThumbnailImage.ContextMenu.IsOpen = true;
            }
        }

        private void TrailerImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The trailer icon toggles: it plays the current trailer when the trailer grid is
            // hidden and stops it otherwise.
            if (MPlayerWPFControlgrid.Visibility == Visibility.Hidden)
            {
                playTrailer(previewUrl);
            }
            else
            {
                stopTrailer();
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.T:
                    showTrailer(previewUrl);
                    break;

                case Key.A:
                    controller.testGetAlternatePosters();
                    break;

                case Key.P:
                    controller.showPrevious();
                    break;

                case Key.N:
                    controller.showNext();
                    break;

                case Key.Space:
                    controller.TogglePause();
                    break;

                case Key.S:
                    controller.displayShowtimes();
                    break;

                case Key.D0:
                    // Digit 0 sends "m" to the trailer player.
                    mplayer.SendCommand("m");
                    break;

                case Key.OemPlus:
                    // Volume moves in steps of 5 and is clamped; for example, 98 becomes 103 and
                    // then 100. The new level is sent to the trailer player even when it did not
                    // change.
                    if (this.volume < 100)
                    {
                        this.volume = this.volume + 5;
                        if (this.volume > 100)
                        {
                            this.volume = 100;
                        }
                    }

                    mplayer.SendCommand("volume " + this.volume + " 1");
                    break;

                case Key.OemMinus:
                    if (this.volume > 0)
                    {
                        this.volume = this.volume - 5;
                        if (this.volume < 0)
                        {
                            this.volume = 0;
                        }
                    }

                    mplayer.SendCommand("volume " + this.volume + " 1");
                    break;
            }
        }

        public void showTrailer(string TrailerUrl)
        {
            // Toggle on the trailer grid's visibility; showing also needs trailers enabled for
            // this display.
            if (MPlayerWPFControlgrid.Visibility == Visibility.Hidden)
            {
                if (ShowTrilersOnThisDisplay)
                {
                    PosterController.LogWriter.WriteLine("Show Trailer");
                    this.playTrailer(TrailerUrl);
                }
            }
            else
            {
                PosterController.LogWriter.WriteLine("Hide Trailer");
                stopTrailer();
            }
        }

        public void showMotionPosterMP(string TrailerUrl)
        {
            // Toggle on the motion-poster grid. Hiding also calls stopTrailer.
            if (mplayerpostergrid.Visibility == Visibility.Hidden)
            {
                PosterController.LogWriter.WriteLine("Show MotionPosterMP");
                this.playLocalVideoPoster(TrailerUrl, true);
            }
            else
            {
                PosterController.LogWriter.WriteLine("Hide MotionPosterMP");
                stopMotionPosterMP();
                this.stopTrailer();
            }
        }

        public void toggleMotionPosterWB(string TrailerUrl)
        {
            if (MotionPosterWSC.Visibility == Visibility.Hidden)
            {
                ShowMotionPosterWBThread(true);
                PosterController.LogWriter.WriteLine("Show MotionPosterWB");
                try
                {
                    // The path is turned into an HTML wrapper by nfo_tools and loaded as a file
                    // URI. The show request is sent both before and after navigation.
                    MotionPosterWSC.Source = new System.Uri("file:///" + PosterUtilities.nfo_tools.getMotionPosterHTML(TrailerUrl));

                    ShowMotionPosterWBThread(true);
                }
                catch
                {
                    PosterController.LogWriter.WriteLine("Failed to Navigate to " + TrailerUrl);
                }
            }
            else
            {
                PosterController.LogWriter.WriteLine("Hide MotionPosterWB");
                this.stopMotionPosterWB();
                this.stopTrailer();
            }
        }

        public void showWebPage(string Url)
        {
            // Runs on the UI thread. It pauses the rotation, clears to the showtime layout, then
            // loads and reloads the URL in the web control.
            this.Dispatcher.Invoke(new Action(() =>
            {
                controller.tPause();
                showShowtimeInfo();
                controller.tPause();
                    ShowMotionPosterWBThread(true);
                    PosterController.LogWriter.WriteLine("Show Web Page: " + Url);
                    try
                    {
                        MotionPosterWSC.Source = new Uri(Url);
                        // Reload(true) skips the cache. The following ExecuteJavascript call gets
                        // a CSS rule as its script, and any exception it raises is ignored.
                        this.MotionPosterWSC.Reload(true);
                        try
                        {
                            this.MotionPosterWSC.ExecuteJavascript("body { font:normal 10pt Tahoma;overflow:hidden; }");
                        }
                        catch
                        { }
                        ShowMotionPosterWBThread(true);
                    }
                    catch (Exception ex)
                    {
                        PosterController.LogWriter.WriteLine("Failed to Navigate to " + Url + "    - " + ex.Message);

                    }
                
            }));
        }

        public void showMotionPosterWB(string TrailerUrl)
        {
            ShowMotionPosterWBThread(true);
            PosterController.LogWriter.WriteLine("Show MotionPosterWB");
            try
            {
                // Unlike toggleMotionPosterWB this always shows, with no hide branch.
                MotionPosterWSC.Source = new System.Uri("file:///" + PosterUtilities.nfo_tools.getMotionPosterHTML(TrailerUrl));
                ShowMotionPosterWBThread(true);
            }
            catch
            {
                PosterController.LogWriter.WriteLine("Failed to Navigate to " + TrailerUrl);
            }
        }

        #region Rotation
        private void Window_Closing_1(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The controller is told first, then the final position is read and saved if
            // autoSavePosition is on.
            controller.closeView(this);

            xpos = this.Window.Left;
            ypos = this.Window.Top;

            if (Properties.Settings.Default.autoSavePosition)
            {
                PosterUtilities.nfo_tools.updateDisplaySizeAndPosition(this.displayid, this.xpos, this.ypos, this.width, this.height);
            }
        }
        #endregion Rotation

        private void PrevControlImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            controller.showPrevious();
        }

        private void PlayPauseControlImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            controller.TogglePause();
        }

        private void NextControlImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            controller.showNext();
        }

        #region Interface functions ...
        public void updatePlayerStatus()
        {
        }

        public void pausePosters()
        {
            // The button shows the pause image while posters are paused and the play image while
            // they run.
            this.PlayPauseControlImage.Source = new BitmapImage(new Uri("Images\\buttons\\OSDPauseNF.png", UriKind.Relative));
        }

        public void unPausePosters()
        {
            this.PlayPauseControlImage.Source = new BitmapImage(new Uri("Images\\buttons\\OSDPlayNF.png", UriKind.Relative));
        }

        public void minimize()
        {
            // Toggle: minimize and remember the current state, or restore the remembered state if
            // already minimized.
            if (WindowState != System.Windows.WindowState.Minimized)
            {
                this.previousWindowState = WindowState;
                WindowState = System.Windows.WindowState.Minimized;
            }
            else
            {
                WindowState = this.previousWindowState;
            }
        }

        #endregion functions

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The saved position is applied and visibility cycled to redraw. For maximized
            // displays the window goes back to normal, moves, then maximizes again so it maximizes
            // on the monitor that contains the saved position.
            this.Window.Left = xpos;
            this.Window.Top = ypos;
            this.Window.Visibility = Visibility.Hidden;
            this.Window.Visibility = Visibility.Visible;
            if (startMaximized)
            {
                // CHANGED 1/31/15 - BORDERLESS WINDOW/MULTI MONITORS DISPLAY ON SAME MONITOR ISSUE
                WindowState = System.Windows.WindowState.Normal;
                this.Window.Left = xpos;
                this.Window.Top = ypos;
                WindowState = System.Windows.WindowState.Normal;
                WindowState = System.Windows.WindowState.Maximized;
                this.Window.Visibility = Visibility.Hidden;
                this.Window.Visibility = Visibility.Visible;
            }
        }

        public Boolean isUpdateComplete()
        {
            return isUpdated;
        }

        public void showTrailerForCurrent()
        {
            showTrailer(previewUrl);
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
        }

        private void Window_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // After a drag ends, the new top-left is read and saved when autoSavePosition is on.
            xpos = this.Window.Left;
            ypos = this.Window.Top;
            if (Properties.Settings.Default.autoSavePosition)
            {
                PosterUtilities.nfo_tools.updateDisplaySizeAndPosition(this.displayid, this.xpos, this.ypos, this.width, this.height);
            }
        }

        public void setVolume(int vol)
        {
            volume = vol;
            // Only the trailer player gets the command ("volume N 1" is an absolute level). Theme
            // and motion-poster audio pick up the volume at their next launch.
            mplayer.SendCommand("volume " + vol + " 1");
        }

        public void setMute(Boolean muted)
        {
            // mplayer's mute command takes 1 for muted and 0 for unmuted.
            int muted2 = 0;
            if (muted)
            {
                muted2 = 1;
            }
            mplayer.SendCommand("mute " + muted2 + " 1");
        }

        public string current()
        {
            return currentlyPlayingFile;
        }

        public void showUpdateMessage(UpdateInfo info)
        {
            try
            {
                ThreadStart updateLabel = delegate ()
                {
                    object[] objArray1 = new object[1];
                    objArray1[0] = info;
                    this.Dispatcher.Invoke(new Action<UpdateInfo>(this.showUpdateMessageUI),
                        objArray1
                    );
                };

                // The local variable shadows the field. The loop checks the field's state but
                // aborts this new, unstarted thread, and the thread started here is never stored
                // in the field.
                Thread updateUIThread = new Thread(updateLabel);
                while ((this.updateUIThread.ThreadState != ThreadState.Stopped)
                        && (this.updateUIThread.ThreadState != ThreadState.Unstarted)
                        && (this.updateUIThread.ThreadState != ThreadState.Aborted))
                {
                    Thread.Sleep(100);
                    updateUIThread.Abort();
                }
                updateUIThread = new Thread(updateLabel);
                updateUIThread.Name = "AutoUpdateMessage";
                updateUIThread.Start();
            }
            catch (Exception e)
            {
                PosterController.LogWriter.WriteLine("Error in InvokeDisplayUpdate: " + e.Message);
            }
        }

        private void showUpdateMessageUI(UpdateInfo info)
        {
            // Nothing is shown without a version. A download URL shorter than 5 characters gives
            // an information box only; otherwise the user is asked whether to download.
            if (info.Version != null && info.Version.Length > 0)
            {
                if (info.DownloadURL == null || info.DownloadURL.Length < 5)
                {
                    System.Windows.MessageBox.Show("Version " + info.Version + " is now available for download. " +
                        Environment.NewLine + info.releaseNotes + Environment.NewLine +
                        "Please visit http://www.app-updates.example for more details on the newest release.", "Update Available");
                }
                else
                {
                    if (System.Windows.MessageBox.Show("Version " + info.Version + " is now available for download. " +
                       Environment.NewLine + info.releaseNotes + Environment.NewLine +
                      "Would you like to download the update now?", "Update Available", System.Windows.MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        String filePath = "";
                        if (Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialog.IsPlatformSupported)
                        {
                            Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog dlg = new Microsoft.WindowsAPICodePack.Dialogs.CommonOpenFileDialog();
                            dlg.EnsureReadOnly = true;
                            dlg.AllowNonFileSystemItems = false;
                            dlg.Multiselect = false;
                            dlg.EnsurePathExists = true;

                            // The default file name is the text after the last slash; for example,
                            // ".../files/setup.exe" gives "setup.exe". With no slash the index is
                            // 0 and the whole URL is used.
                            int index = info.DownloadURL.LastIndexOf('/') + 1;
                            string file = info.DownloadURL.Substring(index);
                            dlg.DefaultFileName = file;
                            try
                            {
                                dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                            }
                            catch
                            {
                            }
                            dlg.Title = "Download Location";
                            try
                            {
                                if (dlg.ShowDialog() == Microsoft.WindowsAPICodePack.Dialogs.CommonFileDialogResult.Ok)
                                {
                                    Microsoft.WindowsAPICodePack.Shell.ShellObject selectedItem = null;
                                    try
                                    {
                                        selectedItem = dlg.FileAsShellObject;
                                    }
                                    catch
                                    {
                                        System.Windows.MessageBox.Show("Error: Could not create a ShellObject from the selected item");
                                    }
                                    // The selected file is where the download is saved. A
                                    // missing item leaves an empty path, still passed on.
                                    filePath = selectedItem != null ? selectedItem.ParsingName : String.Empty;
                                }
                            }
                            catch (Exception e)
                            {
                                System.Windows.MessageBox.Show("Couldnt Open File dialog. " + e.Message);
                            }
                        }
                        // The download starts with whatever path was chosen. An unsupported
                        // platform, a cancelled dialog or a failed dialog leaves the path empty,
                        // and it is still passed.
                        controller.downloadFile(info.DownloadURL, @filePath);
                    }
                }
            }
        }

        #region IMediaPosterView Members


        public void showRegistrationWindow()
        {
            showRegistration();
        }

        public void showSettingsWindow()
        {
            showSettings();
        }

        public void showMessageBox(string message)
        {
            System.Windows.MessageBox.Show(message);
        }

        private void updateShowtimeUI()
        {
        }

        public void addShowtime(ShowtimeBox.ShowTimeObject showtime)
        {
            this.Dispatcher.Invoke(new Action(() =>
                {
                    // Each showtime becomes a control inside a 103-wide Viewbox that scales it to
                    // the column width.
                    ShowtimeBox.ShowtimeBoxControl showtimeNode = new ShowtimeBox.ShowtimeBoxControl();
                    showtimeNode.setShowtimetext(showtime.ShowtimeText);
                    showtimeNode.setBackgroundImage(showtime.backgroundImage);
                    showtimeNode.setClearArtImage(showtime.logo);
                    showtimeNode.setMpaaImage(showtime.mpaaImage);
                    Viewbox v = new Viewbox();
                    v.Child = showtimeNode;
                    v.Width = 103;
                    v.Margin = new Thickness(0, 0, 0, 2);
                    // "N" formatting gives 32 hex digits, making a valid unique element name.
                    // Registering it puts the box in the window's name scope.
                    v.Name = "UniqueName" + Guid.NewGuid().ToString("N");
                    this.RegisterName(v.Name, v);
                    // clearShowTimesProcess sets the stack's opacity to 0, and the first added box
                    // makes the stack visible again.
                    if (showtimeStack.Opacity==0)
                    {
                        showtimeStack.Opacity = 100;
                    }
                    showtimeStack.Children.Add(v);
                    applyShowtimesTransition(v);
                }));
        }

        private void applyShowtimesTransition(Viewbox view)
        {
            TransitionEffect effect;
            effect = new FadeTransitionEffect();

            Console.WriteLine("Using Transition Effect: " + effect.Name);
            RandomizedTransitionEffect randomized = effect as RandomizedTransitionEffect;
            if (randomized != null)
            {
                randomized.RandomSeed = this.rand.NextDouble();
            }

            // Each box fades in over 5 seconds. Its completion runs TransitionCompleted, which
            // also clears the poster effect and the old poster.
            DoubleAnimation animation = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromSeconds(5)), FillBehavior.HoldEnd);
            animation.AccelerationRatio = 0.5;
            animation.DecelerationRatio = 0.5;
            animation.Completed += TransitionCompleted;
            effect.BeginAnimation(TransitionEffect.ProgressProperty, animation);


            // The brush has no visual, so the shader's old image is empty and the box fades in
            // from nothing.
            VisualBrush myBrush = new VisualBrush();
            myBrush.Viewbox = new Rect(0, 0, view.ActualWidth, view.ActualHeight);
            myBrush.ViewboxUnits = BrushMappingMode.Absolute;

            effect.OldImage = myBrush;
            view.Effect = effect;
        }


        private void clearShowTimesProcess()
        {
            this.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        try
                        {
                            // Detaching each Viewbox child before clearing frees the showtime
                            // controls from their parents. The stack is then emptied and made
                            // transparent.
                            foreach (Viewbox v in showtimeStack.Children)
                            {
                                v.Child = null;
                            }
                        }
                        catch
                        {
                        }
                        showtimeStack.Children.Clear();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Error clearing showtimestack: " + ex.Message);
                    }
                    showtimeStack.Opacity = 0;
                }
                ));
        }

        public void clearShowTimes()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                // The clearing thread calls back into the dispatcher, so the stack clears slightly
                // later. ShowtimeCount is reset at once.
                Thread clearShowtimesThread = new Thread(clearShowTimesProcess);
                clearShowtimesThread.Start();
            }));
            ShowtimeCount = 0;
        }

        private bool keepShowtimesOnUpdate;
        private Thread scrollthread2;

        public void displayShowTimes(List<ShowtimeBox.ShowTimeObject> showtimelist)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                // Clears synchronously, marks the next update to keep the showtimes, then shows
                // the blank showtime layout before adding boxes.
                ShowtimeCount = 0;
                clearShowTimesProcess();
                keepShowtimesOnUpdate = true;
                showShowtimeInfo();
                foreach (ShowtimeBox.ShowTimeObject showtime in showtimelist)
                {
                    addShowtime(showtime);
                    ShowtimeCount++;
                }
                // With more than 3 showtimes the list is added twice while ShowtimeCount keeps the
                // single count. For example, 5 showtimes give 10 boxes, and scrolling wraps after
                // 5 rows, where the second copy looks like the first.
                if (ShowtimeCount > 3)
                {
                    foreach (ShowtimeBox.ShowTimeObject showtime in showtimelist)
                    {
                        addShowtime(showtime);
                    }
                }
            }));
            try
            {
                // Any previous scroller is aborted (null is ignored) and a new one starts, which
                // pauses the rotation while it runs.
                scrollthread2.Abort();
            }
            catch
            {
            }
            try
            {
                scrollthread2 = new Thread(new ThreadStart(scroll));
                scrollthread2.Start();
            }
            catch
            {
            }
        }

        public void setxpos(double xpos)
        {
            this.xpos = xpos;
            this.Window.Left = this.xpos;
            // Cycling visibility forces the window to redraw at the new position.
            this.Window.Visibility = Visibility.Hidden;
            this.Window.Visibility = Visibility.Visible;
        }

        public void setypos(double ypos)
        {
            this.ypos = ypos;
            this.Window.Top = this.ypos;
            this.Window.Visibility = Visibility.Hidden;
            this.Window.Visibility = Visibility.Visible;
        }

        public void setWidth(double width)
        {
            this.width = width;
            this.Width = this.width;
        }

        public void setHeight(double height)
        {
            this.height = height;
            this.Height = this.height;
        }


        String friendlyname = "";
        public void setDisplayID(int displayid, string friendlyname)
        {
            this.friendlyname = friendlyname;
            this.displayid = displayid;
            // For example, display 2 named "Lobby" gets the title "MoviePoster | ID-2 | Lobby".
            this.Title = "MoviePoster | ID-" + displayid + " | " + friendlyname;
        }

        public void setStartmaximized(bool startmaximized)
        {
            this.startMaximized = startmaximized;
            // The same normal, move, maximize sequence as Window_Loaded, applied right away.
            if (startMaximized)
            {
                // CHANGED 1/31/15 - BORDERLESS WINDOW/MULTI MONITORS DISPLAY ON SAME MONITOR ISSUE
                WindowState = System.Windows.WindowState.Normal;
                this.Window.Left = xpos;
                this.Window.Top = ypos;
                WindowState = System.Windows.WindowState.Normal;
                WindowState = System.Windows.WindowState.Maximized;
                this.Window.Visibility = Visibility.Hidden;
                this.Window.Visibility = Visibility.Visible;
            }
        }

        void IMoviePosterView.setRotation(int rotation)
        {
            this.rotation = rotation;
            // Stores the angle for the video launchers and applies it to the layout and window
            // size.
            setRotation(this.rotation);
        }

        public void show()
        {
            // Order matters: position on the monitor, start the hidden init playback on its own
            // thread, then show. Any exception is swallowed.
            try
            {
                this.showOnMonitor(this.monitorid);
                Thread updateInitThread = new Thread(new ThreadStart(this.initMplayer));
                updateInitThread.Start();
                this.Show();
            }
            catch
            {
            }
        }

        public void setAudioDevice(int audioDevice)
        {
            this.audioDevice = audioDevice;
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                // Each resize updates the stored size, which setRotation and the position save
                // use.
                height = this.Height;
                width = this.Width;
                if (Properties.Settings.Default.autoSavePosition)
                {
                    PosterUtilities.nfo_tools.updateDisplaySizeAndPosition(this.displayid, this.xpos, this.ypos, this.width, this.height);
                }
            }
            catch
            {
            }
        }

        public void identifyDisplay()
        {
            // Loads the identify page in the web control, then shows a 600x850 poster with the
            // display id drawn large and a tagline of id and friendly name.
            showWebPage("identifydisplay.html");
            System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
            {
                // CurrentDispatcher belongs to the calling thread, so this Invoke runs the drawing
                // on the caller's own thread.
                Bitmap nowPlayingImage = new Bitmap(600, 850);
                RectangleF rectf = new RectangleF(0, 0, 600, 850);
                Graphics g = Graphics.FromImage(nowPlayingImage);
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;

                g.DrawString(displayid.ToString(), new Font("Thaoma", 500), System.Drawing.Brushes.White, rectf);
                g.Flush();
                g.Dispose();
                PosterDisplayObject display = new PosterDisplayObject();

                display.header = PosterDisplayHeader.DuringMovie;
                display.imdbid = "0";
                display.tagline = "ID:" + displayid + " | " + friendlyname;
                display.poster = ImageGetter.GetBitmapFromImage(nowPlayingImage);
                display.fanartImage = display.poster;

                InvokeDisplayUpdate(display, "identify display thread");
                display = null;
            }));
        }

        public void enableHideMouse(bool allowhide)
        {
            allowmousehide = allowhide;
        }

        public void setMonitorID(int monitorid)
        {
            this.monitorid = monitorid;
            // Moves the window to the new monitor right away.
            showOnMonitor(monitorid);
        }

        public void setOnlyShowOnMonitor(Boolean onlyShowOnMonitor)
        {
            this.onlyshowonmonitor = onlyShowOnMonitor;
        }


        public displayConfig getCurrentDisplayConfig()
        {
            displayConfig display = new displayConfig();
            // Invoke is synchronous, so all fields are filled before the config is returned. The
            // layout is always reported as portrait and the size is read live from the window.
            this.Dispatcher.Invoke(new Action(() =>
            {
                display.layout = displayLayout.portrait;
                display.audiodevice = audioDevice;
                display.height = this.Height;
                display.width = this.Width;
                display.xpos = xpos;
                display.ypos = ypos;
                display.rotation = rotation;
                display.startmaximized = startMaximized;
                display.showtrailers = ShowTrilersOnThisDisplay;
                display.showmotionposters = ShowMotionPostersOnThisDisplay;
                display.monitorid = monitorid;
                display.displayid = displayid;
                display.onlyShowOnMonitor = onlyshowonmonitor;
                display.showtrivia = ShowTriviaOnThisDisplay;
                display.showshowtimes = ShowShowtimesOnThisDisplay;
                display.function = function;
                display.visualoptions = visualOptions;

                // Reports whether the window is maximized right now, separate from the
                // startmaximized preference.
                display.isMaximized = WindowState==WindowState.Maximized ? true : false;
            }));
            return display;
        }

        public bool showTriviaOnThisDisplay(bool show)
        {
            ShowTriviaOnThisDisplay = show;
            return ShowTriviaOnThisDisplay;
        }

        public bool showShowtimesOnThisDisplay(bool show)
        {
            ShowShowtimesOnThisDisplay = show;
            return ShowShowtimesOnThisDisplay;
        }

        public void setDisplayFunction(displayFunction function)
        {
            this.function = function;
        }


        private void Window_Initialized(object sender, EventArgs e)
        {
        }

        public void setThemeName(string themeName)
        {
            // Reloads only when the theme actually changes: the cycle's theater header and the
            // background image.
            if (this.themeName != themeName)
            {
                this.themeName = themeName;
                this.theaterHeader = ImageGetter.getHeaderImage(PosterDisplayHeader.DuringMovie, themeName, "");


                App.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            this.backgroundImage.Source = ImageGetter.getBackgroundImage(this.themeName);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("Error setting background image source. " + e.Message);
                        }
                    }));
            }
        }

        public void setVisualOptions(visualOptions visual)
        {
            // Replaces the options and immediately applies their visibility.
            visualOptions = visual;
            applyVisualOptions();
        }

        public void applyVisualOptions()
        {
            // Each option switches one element between visible and hidden on the dispatcher.
            if (visualOptions.showaspect)
            {
                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    aspectImage.Visibility = Visibility.Visible;
                }));
            }
            else
            {
                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    aspectImage.Visibility = Visibility.Hidden;
                }));
            }

            if (visualOptions.showaudio)
            {
                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    audioFormatImage.Visibility = Visibility.Visible;
                }));
            }
            else
            {
                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    audioFormatImage.Visibility = Visibility.Hidden;
                }));
            }

            if (visualOptions.showclock)
            {
                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    statusMessageText.Visibility = Visibility.Visible;
                }));
            }
            else
            {
                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    statusMessageText.Visibility = Visibility.Hidden;
                }));
            }

            if (visualOptions.showheader)
            {
                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    HeaderImagesGrid.Visibility = Visibility.Visible;
                }));
            }
            else
            {
                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    HeaderImagesGrid.Visibility = Visibility.Hidden;
                }));
            }

            if (visualOptions.showmpaa)
            {
                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    mpaaImage.Visibility = Visibility.Visible;
                }));
            }
            else
            {
                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    mpaaImage.Visibility = Visibility.Hidden;
                }));
            }

            if (visualOptions.showpluginstatus)
            {
                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ConnectionStatusGrid.Visibility = Visibility.Visible;
                }));
            }
            else
            {
                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ConnectionStatusGrid.Visibility = Visibility.Hidden;
                }));
            }

            if (visualOptions.showrating)
            {
                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    RatingsGrid.Visibility = Visibility.Visible;
                }));
            }
            else
            {
                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    RatingsGrid.Visibility = Visibility.Hidden;
                }));
            }


            if (visualOptions.showresolution)
            {
                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    resolutionImage.Visibility = Visibility.Visible;
                }));
            }
            else
            {
                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    resolutionImage.Visibility = Visibility.Hidden;
                }));
            }

            if (visualOptions.showstudio)
            {
                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    studioImage.Visibility = Visibility.Visible;
                }));
            }
            else
            {
                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    studioImage.Visibility = Visibility.Hidden;
                }));
            }

            if (visualOptions.showtagline)
            {
                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    taglineText.Visibility = Visibility.Visible;
                }));
            }
            else
            {
                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    taglineText.Visibility = Visibility.Hidden;
                }));
            }


            // When on, the start/end labels and both time texts are shown. When off, only the
            // trailer icon is hidden; those labels stay as they are.
            if (visualOptions.showstartendtimes)
            {
                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    startTimeHeaderText.Visibility = Visibility.Visible;
                    endTimeHeaderText.Visibility = Visibility.Visible;
                    TimeTextBlock.Visibility = Visibility.Visible;
                    totalTimeTextBlock.Visibility = Visibility.Visible;
                }));
            }
            else
            {
                App.Current.Dispatcher.Invoke(new Action(() =>
                {
                    TrailerImage.Visibility = Visibility.Hidden;
                }));
            }
        }

        /// <summary>
        /// Starts true and is set false by the first animateScrollViewerHeight call; nothing here
        /// sets it back.
        /// </summary>
        Boolean _scrollerReady = true;
        public void animateScrollViewerHeight(string direction, double percentageOfHeight)
        {
            var anim = new DoubleAnimation();
            if (_scrollerReady == true)
            {
                // "up" animates the multiplier from 0 to the current offset ratio plus the
                // percentage, where 50 adds 0.5. "down" goes from 0 to 100. Any other direction,
                // or a later call, runs with no From or To.
                if (direction == "up")
                {
                    anim.From = 0;
                    anim.To = (ShowtimeScroll.VerticalOffset / ShowtimeScroll.ScrollableWidth) + percentageOfHeight / 100;
                }

                if (direction == "down")
                {
                    anim.From = 0;
                    anim.To = 100;
                }
            }
            anim.Duration = new Duration(TimeSpan.FromSeconds(2));
            // A quartic ease-out makes the 2-second move fast at first and slow at the end.
            var easingFunction = new QuarticEase();
            easingFunction.EasingMode = EasingMode.EaseOut;
            anim.EasingFunction = easingFunction;
            _scrollerReady = false;
            Mediator.BeginAnimation(ScrollViewerOffsetMediator.ScrollableHeightMultiplierProperty,
                anim);
        }

        private void ScrollToPosition(double x, double y, double duration)
        {
            var anim = new DoubleAnimation();
            // Vertical and horizontal offsets animate together from their current values over the
            // given milliseconds, slowing over the last 70 percent.
            anim.From = ShowtimeScroll.VerticalOffset;
            anim.To = y;
            anim.DecelerationRatio = 0.7;
            anim.Duration = new Duration(TimeSpan.FromMilliseconds(duration));
            var anim2 = new DoubleAnimation();
            anim2.From = ShowtimeScroll.HorizontalOffset;
            anim2.To = x;
            anim2.DecelerationRatio = 0.7;
            anim2.Duration = new Duration(TimeSpan.FromMilliseconds(duration));
            var sb = new Storyboard();
            sb.Children.Add(anim);
            sb.Children.Add(anim2);
            Storyboard.SetTarget(anim, ShowtimeScroll);
            Storyboard.SetTargetProperty(anim,
                new PropertyPath(AnimatedScrollViewer.CurrentVerticalOffsetProperty));
            Storyboard.SetTarget(anim2, ShowtimeScroll);
            Storyboard.SetTargetProperty(anim2,
                new PropertyPath(AnimatedScrollViewer.CurrentHorizontalOffsetProperty));
            sb.Begin();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            // Starts the showtime scroller by hand on its own thread.
            Thread scrollthread = new Thread(new ThreadStart(scroll));
            scrollthread.Start();
        }

        private void scrollThread(int l, double duration)
        {
            // Scrolls only vertically; x is always 0.
            ScrollToPosition(0, l, duration);
        }

        private void scroll()
        {
            // Pauses the rotation while showtimes scroll, one row every 10 seconds, without end.
            this.controller.tPause();
            for (int i = 0; i <= ShowtimeCount; i++)
            {
                // At the last row the index goes back to 0, so the loop never ends by itself. If
                // the rotation is not paused in settings, it resumes and moves to the next poster
                // there.
                if (i == ShowtimeCount)
                {
                    i = 0;

                    if (!Properties.Settings.Default.paused)
                    {
                        this.controller.tUnpause();
                        this.controller.showNext();
                    }
                }
                ThreadStart updateLabel = delegate ()
                {
                    object[] objArray1 = new object[2];
                    // Each row is 52 units tall; for example, row 3 scrolls to 156. Row 0 jumps
                    // back at once with duration 0, and other rows move over 2000 ms.
                    objArray1[0] = i * 52;
                    objArray1[1] = i == 0 ? 0 : 2000;
                    this.Dispatcher.Invoke(new Action<int, double>(this.scrollThread),
                        objArray1
                    );
                };

                Thread updateUIThread = new Thread(updateLabel);
                // The thread just created is Unstarted, so this wait loop ends at once.
                while ((updateUIThread.ThreadState != ThreadState.Stopped)
                        && (updateUIThread.ThreadState != ThreadState.Unstarted)
                        && (updateUIThread.ThreadState != ThreadState.Aborted))
                {
                    Thread.Sleep(100);
                    updateUIThread.Abort();
                }
                updateUIThread = new Thread(updateLabel);
                updateUIThread.Name = "scrollthread1";
                updateUIThread.Start();
                // Ten seconds on each row before moving to the next.
                Thread.Sleep(10000);
            }
        }

        public PosterDisplayObject getCurrentPoster()
        {
            PosterDisplayObject pdo = null;
            // CurrentDispatcher is the calling thread's own dispatcher, so the read runs inline.
            System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
            {
                pdo = currentPoster;
            }));
            return pdo;
        }

        public void showStatusMessage(string message)
        {
            updateStatusMessage(message);
        }

        private void conectionSlot0_SourceUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
        }

        public void setDisplayDim(decimal dimPercentage, int? dimDuration)
        {
            this.Dispatcher.Invoke(new Action(() =>
                {
                    // Uses fadeTimeSecs unless a duration is passed in seconds. It fades from the
                    // current opacity to dimPercentage; for example, 0.3 leaves WindowGrid at 30
                    // percent.
                    int duration = Properties.Settings.Default.fadeTimeSecs;
                    if (dimDuration != null)
                    {
                        duration = dimDuration.Value;
                    }
                    Storyboard sb = new Storyboard();
                    DoubleAnimation fadeOut = new DoubleAnimation();
                    fadeOut.Duration = new Duration(TimeSpan.FromSeconds((double)duration));
                    fadeOut.From = this.WindowGrid.Opacity;
                    fadeOut.To = Convert.ToDouble(dimPercentage);
                    Storyboard.SetTargetName(fadeOut, WindowGrid.Name);
                    Storyboard.SetTargetProperty(fadeOut, new PropertyPath("Opacity"));
                    sb.Children.Add(fadeOut);
                    try
                    {
                        sb.Begin(this);
                    }
                    catch
                    {

                    }
                }));
        }

        #endregion
    }
}
#pragma warning restore 1591
