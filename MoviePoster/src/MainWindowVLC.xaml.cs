/*
 * Drives one poster display window: it takes PosterDisplayObject values from a PosterController
 * and shows the poster art, tagline, rating and format logos and a header banner, with shader
 * transition effects between images. It can also play trailers in an embedded VLC control, play
 * motion posters through an MPlayerContext or a web control, and list scrolling showtimes. Most
 * public entry points can be reached from non-UI threads, so they reach the WPF dispatcher through
 * Dispatcher.Invoke, often from a short-lived thread created for the purpose. InvokeDisplayUpdate
 * is the main path: it stops any trailer and motion poster and then runs UpdateUI on the
 * dispatcher, which may start posterTimer to cycle through several posters. Window position, size,
 * rotation and per-display flags live in fields, are written back through
 * nfo_tools.updateDisplaySizeAndPosition and are reported by getCurrentDisplayConfig.
 */
#define PosterBox

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using HttpServer;
using System.Xml.Linq;
using MoviePosterCommon;
using MPlayer.DotNet;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using xZune.Vlc;
using xZune.Vlc.Wpf;
using System.Windows.Threading;
using xZune.Vlc.Interop.Media;
using ShowtimeBox;
using Microsoft.WindowsAPICodePack.Dialogs;
using Microsoft.WindowsAPICodePack.Shell;
using System.Reflection;
using System.Xml.Xsl;
using xZune.Vlc.Wpf.Renderers;
using System.Runtime.InteropServices;
using WatTmdb.V3;

namespace MoviePoster
{
    /// <summary>
    /// Interaction logic for MainWindowVLC.xaml
    /// </summary>
    public partial class MainWindowVLC : Window, IMoviePosterView
    {

        /// <summary>
        /// Assigned once in the constructor, which also subscribes to its download and connection
        /// events; settings, paging, pause and exit handlers call back into it.
        /// </summary>
        public PosterController controller;

        /// <summary>
        /// The constructor replaces this instance with a new timer on a 1000 ms interval wired to
        /// mouseTimer_Elapsed, so this initial value is never started.
        /// </summary>
        private System.Timers.Timer mouseTimer = new System.Timers.Timer(1000);
        /// <summary>
        /// The static headertimeoutms is initialised before any instance exists, so this timer
        /// reads 10000. The constructor replaces it again and starts the new one only when the
        /// CycleBanner setting is on.
        /// </summary>
        private System.Timers.Timer headerTimer = new System.Timers.Timer(headertimeoutms);
        private static int headertimeoutms = 10000;

        /// <summary>
        /// Win32 cursor positioning. showmouse uses it to move the pointer to the configured
        /// mouseHideX/mouseHideY point while the window is maximized.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "SetCursorPos")]
        static extern bool SetCursorPos(int X, int Y);

        /// <summary>
        /// Per-display switch. playTrailer and showTrailer do nothing while it is false.
        /// showTrailersOnThisDisplay sets it, and getCurrentDisplayConfig reports it as
        /// showtrailers.
        /// </summary>
        public bool ShowTrilersOnThisDisplay = true;
        /// <summary>
        /// When false, mouseTimer_Elapsed never requests a hide, and showmouseThread turns every
        /// hide request into a show. enableHideMouse sets it.
        /// </summary>
        private bool allowmousehide = true;
        /// <summary>
        /// Shared by updateConnectionStatus, updateRegistrationStatus and InvokeDisplayUpdate,
        /// which reassign it. Other methods call Abort on whatever thread it holds, inside try
        /// blocks, so a null or finished thread is ignored.
        /// </summary>
        Thread updateUIThread;
        /// <summary>
        /// Trailer URL of the display last passed to UpdateUI. The T key, the trailer icon click
        /// and showTrailerForCurrent all play from this value.
        /// </summary>
        string previewUrl;

        /// <summary>
        /// Set from display.motionPosterPath in UpdateUI. showCurrentMotionPoster uses its
        /// extension to choose between the MPlayer grid and the web control.
        /// </summary>
        string motionPosterPath;
        private bool mplayerInitialized = false;
        /// <summary>
        /// Set by InvokeDisplayUpdate before the UI update is queued, so it can name a display
        /// whose UpdateUI has not yet run; getCurrentPoster returns it.
        /// </summary>
        public PosterDisplayObject currentPoster { get; set; }
        /// <summary>
        /// Level from 0 to 100. The plus and minus keys change it in steps of 5, and it goes to the
        /// VLC control and to the MPlayer -volume argument.
        /// </summary>
        int volume;
        /// <summary>
        /// playLocalVideoPoster replaces this with a new context for every motion poster;
        /// stopMotionPosterMP closes whichever context is current.
        /// </summary>
        MPlayerContext mplayerposter = new MPlayerContext();
        /// <summary>
        /// Idle time after which mouseTimer_Elapsed hides the cursor. The constructor sets it to 5
        /// seconds.
        /// </summary>
        TimeSpan TimeoutToHide;
        /// <summary>
        /// Written on each mouse move and compared with DateTime.Now once per mouseTimer tick.
        /// </summary>
        DateTime LastMouseMove;
        /// <summary>
        /// True while showmouse has set the override cursor to none. A mouse move only asks for the
        /// cursor back when this is set.
        /// </summary>
        bool IsHidden = false;
        public int displayid { get; set; }
        public int monitorid { get; set; }
        public displayFunction function;
        /// <summary>
        /// Stored for getCurrentDisplayConfig as onlyShowOnMonitor. Nothing in this window reads it
        /// otherwise.
        /// </summary>
        private bool onlyshowonmonitor { get; set; }
        /// <summary>
        /// Saved window position in device-independent units. Window_Loaded and setStartmaximized
        /// restore it, and the mouse-up, closing and size-change handlers persist it.
        /// </summary>
        private double xpos { get; set; }
        private double ypos { get; set; }
        /// <summary>
        /// Unrotated window size. setRotation swaps height and width when applying quarter turns,
        /// and Window_SizeChanged refreshes both from the actual size.
        /// </summary>
        private double height {  get; set; }
        private double width { get; set; }

        displayLayout layout;
        /// <summary>
        /// Alternation flag for headerTimer_Elapsed. It flips on each tick, and each tick reads it
        /// to pick theaterHeader or the movie header.
        /// </summary>
        bool theaterHeaderOn = false;
        /// <summary>
        /// False while InvokeDisplayUpdate is running and true after it returns; isUpdateComplete
        /// reports it so callers can wait between updates.
        /// </summary>
        bool isUpdated = false;
        /// <summary>
        /// State to return to when minimize toggles a minimized window back.
        /// </summary>
        WindowState previousWindowState = WindowState.Maximized;

        /// <summary>
        /// The new poster image. The transition effect reveals it over oldThumbnail, and
        /// TransitionCompleted hands oldThumbnail to ImageGetter.DisposeImage once the blend is
        /// done.
        /// </summary>
        private BitmapImage currentThumbnail = new BitmapImage();
        private BitmapImage oldThumbnail = new BitmapImage();

        /// <summary>
        /// Rotation in degrees. setRotation turns the layout by it, and playLocalVideoPoster maps
        /// 90, 180 and 270 to MPlayer rotate or flip arguments.
        /// </summary>
        private int rotation { get; set; }

        public bool ShowTriviaOnThisDisplay = true;
        public bool ShowShowtimesOnThisDisplay = true;
        public bool ShowMotionPostersOnThisDisplay = true;
        private int audioDevice { get; set; }
        /// <summary>
        /// Number of distinct showtimes shown. displayShowTimes counts the list once even when it
        /// adds the boxes twice, and scroll uses the count to know when to wrap and page on.
        /// </summary>
        private int ShowtimeCount = 0;

        /// <summary>
        /// Position in imageList of the next poster that showNextPoster will show. UpdateUI resets
        /// it to 0 for each display.
        /// </summary>
        private int imageIndex = 0;
        /// <summary>
        /// Poster list of the current display. When it has entries, posterTimer steps through it
        /// instead of using display.poster.
        /// </summary>
        List<BitmapImage> imageList = new List<BitmapImage>();

        /// <summary>
        /// Header pair. currentHeader is the banner meant for the movie, and oldHeader is only used
        /// by the fading branch of changeHeaderImage.
        /// </summary>
        private BitmapImage currentHeader = new BitmapImage();
        private BitmapImage oldHeader = new BitmapImage();
        /// <summary>
        /// Loaded once in the constructor so headerTimer_Elapsed can alternate it with the movie
        /// header without fetching it again.
        /// </summary>
        private BitmapImage theaterHeader = new BitmapImage();

        private TextBlock tagorig;

        /// <summary>
        /// File name of the current display, returned by current().
        /// </summary>
        private string currentlyPlayingFile = "";

        /// <summary>
        /// Rebuilt in the constructor from the fade settings. WindowFadeOut and WindowFadeIn run
        /// them to dim and restore WindowGrid.
        /// </summary>
        private Storyboard fadeOutSB = new Storyboard();
        private Storyboard fadeInSB = new Storyboard();

        private bool startMaximized {  get; set; }

        /// <summary>
        /// Header chosen by the last UpdateUI. While it is Random, headerTimer_Elapsed leaves the
        /// banner alone.
        /// </summary>
        PosterDisplayHeader headerStatus = PosterDisplayHeader.Random;

        //Transition effect
        private Random rand = new Random();
        private bool _useOrder = true;
        private int _nextEffect, _usedTimes = 0;

        /// <summary>
        /// Recreated by each UpdateUI call so handlers never pile up on one timer. The old timer is
        /// stopped first so it stops advancing posters.
        /// </summary>
        System.Timers.Timer posterTimer = new System.Timers.Timer();
        /// <summary>
        /// Milliseconds each poster stays on screen: the configured interval split evenly across
        /// the poster list.
        /// </summary>
        int subinterval = 0;

        /// <summary>
        /// Set when a NowPlaying display dims the window, so the next non-NowPlaying display knows
        /// it has to fade back in.
        /// </summary>
        bool dimmed = false;
        /// <summary>
        /// Display name shown in the title and in the identify tagline.
        /// </summary>
        string friendlyname = "";

        //showtimes thing
        bool _scrollerReady = true;
        /// <summary>
        /// Background thread running scroll. displayShowTimes aborts and replaces it each time a
        /// new showtime list arrives.
        /// </summary>
        Thread scrollingThread;


        /// <summary>
        /// Builds the UI, sets up the VLC player from the LibVlc folder beside the assembly,
        /// creates the fade storyboards, colours and timers, subscribes to the controller's events
        /// and finally queues the theater info display.
        /// </summary>
        public MainWindowVLC(PosterController con)
        {
           
            currentThumbnail.CacheOption = BitmapCacheOption.None;
            oldThumbnail.CacheOption = BitmapCacheOption.None;
            currentHeader.CacheOption = BitmapCacheOption.None;
            oldHeader.CacheOption = BitmapCacheOption.None;

            PosterController.LogWriter.WriteLine("Init Portrait Layout");

            isUpdated = false;


            InitializeComponent();

            registrationStatusText.Text = "";
            // Kept hidden here; show() and Window_Loaded make it visible once position and size
            // are known.
            Visibility = Visibility.Hidden;


            // At this point updateUIThread is still null, so the Abort inside throws and is
            // swallowed before the new update thread starts.
            updateRegistrationStatus("");
            volume = 100;
            ControlsGrid.Visibility = Visibility.Hidden;
            // Round-tripping the tagline through XamlWriter and XamlReader yields a separate
            // TextBlock with the same property values, not a reference to the original.
            tagorig = XamlReader.Parse(XamlWriter.Save(taglineText)) as TextBlock;

            // The VLC native libraries are looked up under a LibVlc folder next to the executing
            // assembly. The path must be set before Initialize is called.
            string dir = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location),"LibVlc");
            TrailerVLCPlayer.LibVlcPath = dir;
            TrailerVLCPlayer.Initialize(dir);
            // Trailer stop and end both arrive here, so the trailer window is hidden and the
            // controller resumed however playback finishes.
            TrailerVLCPlayer.StateChanged += Player_StateChanged;


            allowmousehide = true;

            // If the settings fail to parse, the exception is only logged and the storyboards stay
            // empty, so dimming becomes a no-op. Example: fadeTimeSecs 3 and fadePercent 0.3 make
            // fadeOutSB take WindowGrid opacity from 1 to 0.3 over 3 seconds, and fadeInSB
            // reverses it.
            try
            {
                fadeOutSB = new Storyboard();
                DoubleAnimation opacityAnimation1 = new DoubleAnimation();
                opacityAnimation1.Duration = new Duration(TimeSpan.FromSeconds(Double.Parse(Properties.Settings.Default.fadeTimeSecs.ToString())));
                opacityAnimation1.From = 1;
                opacityAnimation1.To = Convert.ToDouble(Properties.Settings.Default.fadePercent);
                // Targeting by name, not by object, means the storyboard must be started with
                // Begin(this) so the name is resolved in this window's name scope.
                Storyboard.SetTargetName(opacityAnimation1, WindowGrid.Name);
                Storyboard.SetTargetProperty(opacityAnimation1, new PropertyPath(Grid.OpacityProperty));
                fadeOutSB.Children.Add(opacityAnimation1);

                fadeInSB = new Storyboard();
                DoubleAnimation opacityAnimation2 = new DoubleAnimation();
                opacityAnimation2.Duration = new Duration(TimeSpan.FromSeconds(Double.Parse(Properties.Settings.Default.fadeTimeSecs.ToString())));
                opacityAnimation2.From = Convert.ToDouble(Properties.Settings.Default.fadePercent);
                opacityAnimation2.To = 1;
                Storyboard.SetTargetName(opacityAnimation2, WindowGrid.Name);
                Storyboard.SetTargetProperty(opacityAnimation2, new PropertyPath(Grid.OpacityProperty));
                fadeInSB.Children.Add(opacityAnimation2);


            }
            catch (Exception ex)
            {
                Console.WriteLine("Error setting fade duration: " + ex.Message);
            }

            theaterHeaderOn = false;

            // Fetched once so the header timer can swap back to it cheaply.
            theaterHeader = ImageGetter.getHeaderImage(PosterDisplayHeader.Theater);

            if (Properties.Settings.Default.ShowConnectionStatus)
            {
                connectonStatusText.Visibility = Visibility.Visible;
            }
            else
            {
                connectonStatusText.Visibility = Visibility.Hidden;
            }

            // DragMove throws when the left button is not down, for example on a right click, and
            // the empty catch absorbs that. The scroll viewer and showtime stack get the same
            // handler so the window can also be dragged from the showtime area.
            this.MouseDown += delegate { try { DragMove(); } catch (Exception e) { } };
            ShowtimeScroll.MouseDown += delegate { try { DragMove(); } catch (Exception e) { } };
            showtimeStack.MouseDown += delegate { try { DragMove(); } catch (Exception e) { } };

            // Trailer icon, player grid, progress bar and time labels start hidden and empty.
            // UpdateUI and UpdateUI(progress...) reveal them later.
            TrailerImage.Visibility = Visibility.Hidden;
            MPlayerWPFControlgrid.Visibility = Visibility.Hidden;
            totalTimeTextBlock_Copy.Visibility = System.Windows.Visibility.Hidden;
            totalTimeTextBlock_Copy1.Visibility = System.Windows.Visibility.Hidden;
            progressbar.Visibility = System.Windows.Visibility.Hidden;
            TimeTextBlock.Text = "";
            totalTimeTextBlock.Text = "";

            backgroundImage.Source = ImageGetter.getBackgroundImage();

            //setup text colors:
            try
            {
                // Fallback used unless TextColorHex is longer than 3 characters. A value
                // ColorConverter cannot parse throws, and the empty catch leaves the XAML
                // foregrounds unchanged.
                string sColor = "#F8E19B"; 

                if (Properties.Settings.Default.TextColorHex.Length > 3)
                {
                    sColor = Properties.Settings.Default.TextColorHex;
                }

                System.Windows.Media.Color c = ((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(sColor));
                System.Windows.Media.Brush brush = new SolidColorBrush(c);

                totalTimeTextBlock.Foreground = brush;
                TimeTextBlock.Foreground = brush;
                totalTimeTextBlock_Copy.Foreground = brush;
                totalTimeTextBlock_Copy1.Foreground = brush;
                taglineText.Foreground = brush;
                connectonStatusText.Foreground = brush;
            }
            catch
            {

            }

            // Cursor hiding works in two parts: mouse moves record the time and show the cursor,
            // and the one-second timer hides it after TimeoutToHide of idleness.
            MouseMove += Form1_MouseMove;
            TimeoutToHide = TimeSpan.FromSeconds(5);
            mouseTimer = new System.Timers.Timer();
            mouseTimer.Interval = 1000;
            mouseTimer.Elapsed += mouseTimer_Elapsed;
            mouseTimer.Start();

            headerTimer = new System.Timers.Timer();
            // The banner only alternates between movie and theater headers when CycleBanner is on.
            // Otherwise the timer is never subscribed or started.
            if (Properties.Settings.Default.CycleBanner == true)
            {
                headerTimer.Interval = headertimeoutms;
                headerTimer.Elapsed += headerTimer_Elapsed;
                headerTimer.Start();
            }

            controller = con;

            controller.gettingNewPosters += controller_gettingNewPosters;
            controller.newPostersReady += controller_newPostersReady;
            controller.xbmcConnectionStatusChanged += controller_xbmcConnectionStatusChanged;
            // The first thing shown is the theater logo. showTheaterInfo goes through
            // InvokeDisplayUpdate, which clears and then sets isUpdated itself.
            showTheaterInfo();

            isUpdated = true;

            TransitionEffects.ShrinkTransitionEffect t = new TransitionEffects.ShrinkTransitionEffect();

            PosterController.LogWriter.WriteLine(" MainWindow ready");

        }

    
      /// <summary>
      /// Reads the control's current State rather than the event argument. Either Ended or Stopped
      /// leads to stopTrailer, which hides the trailer window and calls controller.tUnpause. Errors
      /// are ignored.
      /// </summary>
      private void Player_StateChanged(object sender, ObjectEventArgs<xZune.Vlc.Interop.Media.MediaState> e)
        {
            if (TrailerVLCPlayer.State == xZune.Vlc.Interop.Media.MediaState.Ended || TrailerVLCPlayer.State == xZune.Vlc.Interop.Media.MediaState.Stopped)
            {
                PosterController.LogWriter.WriteLine("trailer playback has ended.");
                try
                {
                    stopTrailer();
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Runs on a timer thread every 10 s, and changeHeaderImage marshals the image change.
        /// Trace from theaterHeaderOn false: the first tick re-shows the movie header and sets the
        /// flag, and the second shows theaterHeader. Restoring currentHeader from tempImage keeps
        /// the movie header stored, so the third tick shows it again.
        /// </summary>
        void headerTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            BitmapImage tempImage = currentHeader;

            if (headerStatus != PosterDisplayHeader.Random)
            {
                if (theaterHeaderOn == true)
                {
                    changeHeaderImage(theaterHeader);
                }
                else
                {
                    changeHeaderImage(currentHeader);
                }
                currentHeader = tempImage;
                theaterHeaderOn = !theaterHeaderOn;
            }
        }
        #region Transitions
        /// <summary>
        /// Plays the fadeOut resource from the window's resources. The sender and event arguments
        /// are ignored, so passing MetadataGrid does not change what is animated. A missing
        /// resource or other failure is only logged.
        /// </summary>
        public void FadeOut(object sender, RoutedEventArgs e)
        {
            try
            {
#pragma warning disable CS0618 // Type or member is obsolete
                Storyboard anim = (Storyboard)FindResource("fadeOut");
                anim.Begin(this);
            }
            catch
            {
                PosterController.LogWriter.WriteLine("Error on FadeOut");
            }
        }

        /// <summary>
        /// Counterpart of FadeOut using the fadeIn resource. It is likewise independent of its
        /// arguments.
        /// </summary>
        public void FadeIn(object sender, RoutedEventArgs e)
        {
            try
            {
                Storyboard anim = (Storyboard)FindResource("fadeIn");
                anim.Begin(this);
#pragma warning restore CS0618 // Type or member is obsolete
            }
            catch
            {
                PosterController.LogWriter.WriteLine("Error on FadeIn");
            }
        }

        /// <summary>
        /// Dims WindowGrid to fadePercent with the storyboard built in the constructor. Failures
        /// are ignored.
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
        /// Needs OldThumbnailImage to already hold the outgoing image, which SwapChildren
        /// guarantees. With an empty Transitions.active, rand.Next(0) returns 0 and indexing
        /// throws; ChangePhoto catches and logs that. Progress runs 0 to 1 over 2 s with equal
        /// acceleration and deceleration, so the blend eases in and out.
        /// </summary>
        private void ApplyTransitionEffect()
        {
            // Choose a random effect
            TransitionEffects.TransitionEffect effect = Transitions.active[rand.Next(Transitions.active.Count)];
            PosterController.LogWriter.WriteLine("Using Transition Effect: " + effect.Name);

            // Only effects that derive from RandomizedTransitionEffect take a seed, so each
            // showing of such an effect can vary.
            TransitionEffects.RandomizedTransitionEffect randomizable = effect as TransitionEffects.RandomizedTransitionEffect;
            if (randomizable != null)
            {
                randomizable.RandomSeed = rand.NextDouble();
            }

            DoubleAnimation transition = new System.Windows.Media.Animation.DoubleAnimation(0, 1, new System.Windows.Duration(TimeSpan.FromSeconds(2)), FillBehavior.HoldEnd);
            transition.AccelerationRatio = 0.5;
            transition.DecelerationRatio = 0.5;
            transition.Completed += TransitionCompleted;
            effect.BeginAnimation(TransitionEffects.TransitionEffect.ProgressProperty, transition);

            //Assign source elements
            VisualBrush source = new System.Windows.Media.VisualBrush(OldThumbnailImage);
            source.Viewbox = new Rect(0, 0, OldThumbnailImage.ActualWidth, OldThumbnailImage.ActualHeight);
            source.ViewboxUnits = BrushMappingMode.Absolute;

            effect.OldImage = source;

            // Assigning the effect starts the visible blend. Invoke runs the delegate inline when
            // the caller is already on the dispatcher thread.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ThumbnailImage.Effect = effect;
            }));
        }

        /// <summary>
        /// Handles the end of both poster transitions and showtime box fades, since
        /// applyShowtimesTransition subscribes it too. It removes the thumbnail effect, drops the
        /// old image from the element and passes oldThumbnail to ImageGetter.DisposeImage.
        /// </summary>
        private void TransitionCompleted(object sender, EventArgs e)
        {
            ThumbnailImage.Effect = null;
            OldThumbnailImage.Source = null;
            ImageGetter.DisposeImage(oldThumbnail);
        }

        /// <summary>
        /// First half of a two-step header fade. Progress goes from 1 to 0 over 2 s, using
        /// StatusImage as the old image sized by OldStatusImage's rendered size.
        /// HeaderTransitionCompleted then runs the second half.
        /// </summary>
        private void ApplyHeaderTransitionEffect()
        {
            TransitionEffects.TransitionEffect effect = new TransitionEffects.FadeTransitionEffect();
            PosterController.LogWriter.WriteLine("Using Header Transition Effect: " + effect.Name);
            //Create a transitions

            DoubleAnimation transition = new System.Windows.Media.Animation.DoubleAnimation(1, 0, new System.Windows.Duration(TimeSpan.FromSeconds(2)), FillBehavior.HoldEnd);
            transition.AccelerationRatio = 0.5;
            transition.DecelerationRatio = 0.5;

            //Assign source elements
            VisualBrush source = new System.Windows.Media.VisualBrush(StatusImage);          //The fading-out image
            source.Viewbox = new Rect(0, 0, OldStatusImage.ActualWidth, OldStatusImage.ActualHeight);
            source.ViewboxUnits = BrushMappingMode.Absolute;

            effect.OldImage = source;

            //Apply effect to image and begin animation
            StatusImage.Effect = effect;
            transition.Completed += HeaderTransitionCompleted;
            effect.BeginAnimation(TransitionEffects.TransitionEffect.ProgressProperty, transition);
        }

        /// <summary>
        /// Second half: it clears the first effect, releases the old header via DisposeImage, and
        /// fades StatusImage back in with a fresh effect whose progress runs 0 to 1.
        /// </summary>
        private void HeaderTransitionCompleted(object sender, EventArgs e)
        {
            TransitionEffects.TransitionEffect effect = new TransitionEffects.FadeTransitionEffect();

            StatusImage.Effect = null;
            OldStatusImage.Source = null;
            ImageGetter.DisposeImage(oldHeader);

            //Create a transitions

            DoubleAnimation transition = new System.Windows.Media.Animation.DoubleAnimation(0, 1, new System.Windows.Duration(TimeSpan.FromSeconds(2)), FillBehavior.HoldEnd);
            transition.AccelerationRatio = 0.5;
            transition.DecelerationRatio = 0.5;

            //Assign source elements
            VisualBrush source = new System.Windows.Media.VisualBrush(StatusImage);          //The fading-out image
            source.Viewbox = new Rect(0, 0, StatusImage.ActualWidth, StatusImage.ActualHeight);
            source.ViewboxUnits = BrushMappingMode.Absolute;

            effect.OldImage = source;

            //Apply effect to image and begin animation
            StatusImage.Effect = effect;
            effect.BeginAnimation(TransitionEffects.TransitionEffect.ProgressProperty, transition);
        }

		
        /// <summary>
        /// Does nothing when currentHeader is null. Otherwise it sets the header sources and starts
        /// the header fade, logging any failure.
        /// </summary>
        private void ChangeHeader()
        {
            try
            {
                if (currentHeader != null)
                {
                    SwapHeaderImages();
                    ApplyHeaderTransitionEffect();
                }
            }
            catch (Exception e)
            {
                PosterController.LogWriter.WriteLine("Error changing header image " + e.Message);
            }
        }

        /// <summary>
        /// Three separate synchronous Invoke calls, each finishing before the next. They show the
        /// new header, put the old one underneath and clear any effect left on the old image.
        /// </summary>
        private void SwapHeaderImages()
        {
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                StatusImage.Source = currentHeader;
            }));

            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                OldStatusImage.Source = oldHeader;
            }));

            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                OldStatusImage.Effect = null;
            }));



        }

        /// <summary>
        /// A null currentThumbnail skips everything. With a transition, sources are swapped and an
        /// effect runs; without one, only the two sources are set. Any exception, including one
        /// from an empty effect list, is logged here.
        /// </summary>
        private void ChangePhoto(bool applyTransitionEffect)
        {
            try
            {
                if (currentThumbnail != null)
                {
                    if (applyTransitionEffect)
                    {
                        SwapChildren();
                        ApplyTransitionEffect();
                    }
                    else
                    {
                        Application.Current.Dispatcher.Invoke(new System.Action(() =>
                        {
                            ThumbnailImage.Source = currentThumbnail;
                        }));

                        Application.Current.Dispatcher.Invoke(new System.Action(() =>
                        {
                            OldThumbnailImage.Source = oldThumbnail;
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
        /// The dispatcher round trips let this run from non-UI threads. When already on the UI
        /// thread, Invoke simply runs each delegate in place.
        /// </summary>
        private void SwapChildren()
        {
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                ThumbnailImage.Source = currentThumbnail;
            }));

            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                OldThumbnailImage.Source = oldThumbnail;
            }));

            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                OldThumbnailImage.Effect = null;
            }));


        }
        #endregion


        /// <summary>
        /// Raises Opacity by 1 every 100 ms until it reaches 100, blocking the calling thread
        /// throughout. From 0 that takes 100 steps, or about 10 seconds.
        /// </summary>
        public void fadeWindowIn()
        {
            while (this.Opacity < 100)
            {
                this.Opacity = this.Opacity + 1;
                System.Threading.Thread.Sleep(100);
            }

        }

  

        /// <summary>
        /// Moves the window's top-left corner to the chosen screen's bounds. The index is into
        /// Screen.AllScreens, so with two screens index 2 throws, and the window logs the problem
        /// and closes itself.
        /// </summary>
        public void showOnMonitor(int showOnMonitor)
        {
            try
            {
                System.Windows.Forms.Screen[] screens = System.Windows.Forms.Screen.AllScreens;
                this.Left = screens[showOnMonitor].Bounds.Left;
                this.Top = screens[showOnMonitor].Bounds.Top;

                if (startMaximized)
                {
                    WindowState = WindowState.Maximized;
                }
            }
            catch (Exception e)
            {

                PosterController.LogWriter.WriteLine("Error starting displayID-" + displayid + " on screen " + showOnMonitor + ". Closing window.");
                this.Close();
            }

        }


        /// <summary>
        /// The event arguments are cast to connectionStatusEventArgs three times. Any other
        /// argument type throws InvalidCastException inside this handler.
        /// </summary>
        void controller_xbmcConnectionStatusChanged(object sender, EventArgs e)
        {
            updateConnectionStatus(((MediaPlayerInterface.connectionStatusEventArgs)e).ipAddress, ((MediaPlayerInterface.connectionStatusEventArgs)e).isConnected, ((MediaPlayerInterface.connectionStatusEventArgs)e).connectedHostProperties);
        }

        /// <summary>
        /// Hides the download spinner when the controller reports the new posters are ready.
        /// </summary>
        void controller_newPostersReady(object sender, EventArgs e)
        {
            updateDownloadStatus(false);
        }

        /// <summary>
        /// Shows the download spinner while the controller fetches posters.
        /// </summary>
        void controller_gettingNewPosters(object sender, EventArgs e)
        {
            updateDownloadStatus(true);
        }

        /// <summary>
        /// Recording the time resets the idle countdown. The cursor only comes back if it was
        /// hidden.
        /// </summary>
        private void Form1_MouseMove(object sender, MouseEventArgs e)
        {
            LastMouseMove = DateTime.Now;

            if (IsHidden)
                showmouseThread(true);
        }

        /// <summary>
        /// Runs on a timer thread once a second. It asks for a hide after TimeoutToHide without
        /// movement, and asks again on every tick while the MPlayer motion poster grid is visible.
        /// </summary>
        private void mouseTimer_Elapsed(object sender, EventArgs e)
        {
            TimeSpan timediff = DateTime.Now - LastMouseMove;
            if (timediff >= TimeoutToHide && !IsHidden && allowmousehide)
            {
                showmouseThread(false);
            }

            if (mplayerpostergrid.Visibility == Visibility.Visible)
            {
                if (allowmousehide)
                {
                    showmouseThread(false);
                }
            }
        }
        /// <summary>
        /// allowmousehide is checked when the spawned thread runs, not when the call is made, so
        /// disabling hiding in between still yields a show. The actual cursor change happens in
        /// showmouse on the dispatcher.
        /// </summary>
        private void showmouseThread(bool show)
        {
            try
            {
                ThreadStart UIupdater = delegate
                {
                    if (allowmousehide == false)
                    {
                        show = true;
                    }
                    this.Dispatcher.Invoke(new Action<bool>(showmouse), show);
                };

                Thread updateUIThread = new Thread(UIupdater);
                updateUIThread.Name = "ShowMouseThread";
                updateUIThread.Start();
            }
            catch
            {
            }
        }


        /// <summary>
        /// Sets or clears the application-wide override cursor and records the state. In maximized
        /// mode, with allowMousemoveHide on, it also moves the pointer to the configured point on
        /// every call, whether showing or hiding.
        /// </summary>
        private void showmouse(bool show)
        {
            if (show)
            {
                Mouse.OverrideCursor = Cursors.Arrow;
                IsHidden = false;
            }
            else
            {
                Mouse.OverrideCursor = Cursors.None;
                IsHidden = true;
            }

            if (WindowState == WindowState.Maximized)
            {
                if (Properties.Settings.Default.allowMousemoveHide == true)
                {
                    SetCursorPos(Properties.Settings.Default.mouseHideX, Properties.Settings.Default.mouseHideY);
                }
            }
            Mouse.UpdateCursor();
        }

        #region UpdateUI
        /// <summary>
        /// Marked async but contains no await, so it runs synchronously up to Start. The spawned
        /// thread blocks in Dispatcher.Invoke until ShowTrailerWindow has run.
        /// </summary>
        private async void ShowTrailerWindowThread(bool show)
        {
            ThreadStart ts = delegate
            {
                this.Dispatcher.Invoke(new Action<bool>(ShowTrailerWindow), show);
            };

            Thread t = new Thread(ts);
            t.Name = "UpdateUI trailer window visibility";
            try
            {
                t.Start();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same pattern for the MPlayer motion poster grid. The thread name is shared with the
        /// trailer helper.
        /// </summary>
        private async void ShowMotionPosterMPThread(bool show)
        {
            ThreadStart ts = delegate
            {
                this.Dispatcher.Invoke(new Action<bool>(ShowMotionPosterMP), show);
            };

            Thread t = new Thread(ts);
            t.Name = "UpdateUI trailer window visibility";
            try
            {
               t.Start();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same pattern for the web control motion poster.
        /// </summary>
        private async void ShowMotionPosterWBThread(bool show)
        {
            ThreadStart ts = delegate
            {
                this.Dispatcher.Invoke(new Action<bool>(ShowMotionPosterWB), show);
            };

                Thread t = new Thread(ts);
                t.Name = "UpdateUI trailer window visibility";
            try
            {
                t.Start();
            }
            catch
            {
                
            }
        }


        /// <summary>
        /// Aborts whatever thread updateUIThread currently holds, then stores a new one that calls
        /// UpdateUI(bool, string) on the dispatcher. Both steps swallow exceptions.
        /// </summary>
        public async void updateConnectionStatus(string ip, bool tcpConnected, string HostProperties)
        {
                try
                {
                    updateUIThread.Abort();
                }
                catch { }
                try
                {
                    ThreadStart UIupdater = delegate
                    {
                        this.Dispatcher.Invoke(new Action<bool, string>(UpdateUI), tcpConnected, HostProperties);
                    };

                    updateUIThread = new Thread(UIupdater);
                    updateUIThread.Name = "UpdateUI Connection Status";
                    updateUIThread.Start();
                }
                catch { }
        }

        /// <summary>
        /// Uses the same abort-and-replace pattern on updateUIThread to push registration text onto
        /// the dispatcher.
        /// </summary>
        public async void updateRegistrationStatus(string registrationText)
        {
            try
            {
                updateUIThread.Abort();
            }
            catch { }
            try
            {
                ThreadStart UIupdater = delegate
                {
                    this.Dispatcher.Invoke(new Action<string>(UpdateUIRegistrationtext), registrationText);
                };

                updateUIThread = new Thread(UIupdater);
                updateUIThread.Name = "UpdateUI Registration Status";
                updateUIThread.Start();
            }
            catch { }
        }

        /// <summary>
        /// Declares a local thread with the same name as the field, so this call neither replaces
        /// updateUIThread nor is affected by its Abort calls.
        /// </summary>
        public async void updateLoadingStatus(bool isLoading)
        {
            try
            {
                ThreadStart UIupdater = delegate
                {
                    this.Dispatcher.Invoke(new Action<bool>(showLoadingSpinner), isLoading);
                };

                Thread updateUIThread = new Thread(UIupdater);
                updateUIThread.Name = "UpdateUI loading spinner";
                updateUIThread.Start();
            }
            catch { }
        }

        /// <summary>
        /// Marshals setVideoHeight onto the dispatcher, since the MPlayer playback-started event
        /// arrives off the UI thread.
        /// </summary>
        public async void UpdateVideoHeight(mPlayerWPFViewPort view, int height)
        {
            try
            {
                ThreadStart UIupdater = delegate
                {
                    this.Dispatcher.Invoke(new Action<mPlayerWPFViewPort, int>(setVideoHeight), view, height);
                };

                Thread updateUIThread = new Thread(UIupdater);
                updateUIThread.Name = "UpdateUI postervideoheight";
                updateUIThread.Start();
            }
            catch { }
        }

        /// <summary>
        /// Same local-thread pattern as updateLoadingStatus, for the download spinner.
        /// </summary>
        public async void updateDownloadStatus(bool isLoading)
        {
            try
            {
                ThreadStart UIupdater = delegate
                {
                    this.Dispatcher.Invoke(new Action<bool>(showDownloadSpinner), isLoading);
                };

                Thread updateUIThread = new Thread(UIupdater);
                updateUIThread.Name = "UpdateUI downloading spinner";
                updateUIThread.Start();
            }
            catch { }
        }

        /// <summary>
        /// Marshals progress and time labels to the progress UpdateUI overload. Only a failure to
        /// start the thread is logged; exceptions inside the update are swallowed there.
        /// </summary>
        public void updateTimeDelegate(double progress, string startTime, string endTime, bool visible)
        {
            ThreadStart UIupdater = delegate
            {
                this.Dispatcher.Invoke(new Action<double, string, string, bool>(UpdateUI), progress, startTime, endTime, visible);
            };

            Thread updateUIThread = new Thread(UIupdater);
            updateUIThread.Name = "UpdateUI time progress";

            try
            {
                updateUIThread.Start();
            }
            catch (Exception e)
            {
                PosterController.LogWriter.WriteLine("Error in updateTimeDelegate - " + e.Message);
            }
        }

        /// <summary>
        /// Runs on the dispatcher. Showing makes the player grid visible and calls
        /// controller.tPause. Hiding calls controller.tUnpause before hiding the grid, so the
        /// unpause happens even if hiding throws.
        /// </summary>
        private void ShowTrailerWindow(bool show)
        {
            try
            {
                updateUIThread.Abort();
            }
            catch{ }

            if (show)
            {
                MPlayerWPFControlgrid.Visibility = Visibility.Visible;
                controller.tPause();
            }
            else
            {

                controller.tUnpause();
                try
                {
                    MPlayerWPFControlgrid.Visibility = Visibility.Hidden;
                }
                catch
                {
                    PosterController.LogWriter.WriteLine("Error hiding trailer");
                }
           
            }
        }

        /// <summary>
        /// Showing the MPlayer grid also asks for the cursor to be hidden, because the motion
        /// poster covers the poster area.
        /// </summary>
        private void ShowMotionPosterMP(bool show)
        {
            try
            {
                updateUIThread.Abort();
            }
            catch { }

            if(show)
            {
                mplayerpostergrid.Visibility = Visibility.Visible;
                showmouseThread(false);
            }
            else
            {
                mplayerpostergrid.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// When showing, it polls IsLoaded every 100 ms before making the web control visible. When
        /// hiding, it loads a placeholder page first so the previous content stops, then hides the
        /// control.
        /// </summary>
        private void ShowMotionPosterWB(bool show)
        {

            if(show)
            {
                while (MotionPosterWSC.IsLoaded == false)
                {
                    System.Threading.Thread.Sleep(100);
                }
                MotionPosterWSC.Visibility = System.Windows.Visibility.Visible;
                showmouseThread(false);
            }
            else
            {
                try
                {
                    MotionPosterWSC.LoadHTML(".");
                    MotionPosterWSC.Visibility = System.Windows.Visibility.Hidden;
                }
                catch
                { }


            }
        }

        /// <summary>
        /// A progress of 0 or less leaves the bar and times untouched. visible false always resets
        /// them to 0 and empty and hides them. Example: progress 0 with visible true shows the bar
        /// with whatever values it held before.
        /// </summary>
        private void UpdateUI(double progress, string startTime, string EndTime, bool visible)
        {
            try
            {
                if (progress > 0)
                {
                    progressbar.Value = progress;
                    TimeTextBlock.Text = startTime;
                    totalTimeTextBlock.Text = EndTime;
                }
                if (visible)
                {
                    totalTimeTextBlock_Copy.Visibility = System.Windows.Visibility.Visible;
                    totalTimeTextBlock_Copy1.Visibility = System.Windows.Visibility.Visible;
                    progressbar.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    progressbar.Value = 0;
                    TimeTextBlock.Text = "";
                    totalTimeTextBlock.Text = "";
                    totalTimeTextBlock_Copy.Visibility = System.Windows.Visibility.Hidden;
                    totalTimeTextBlock_Copy1.Visibility = System.Windows.Visibility.Hidden;
                    progressbar.Visibility = System.Windows.Visibility.Hidden;
                }
            }
            catch
            {

            }

        }

        /// <summary>
        /// Shows the connected host after the label, or a no-connection message when the status is
        /// false.
        /// </summary>
        public void UpdateUI(bool connectionStatus, string connectedHost)
        {
            if (connectionStatus == true)
            {
                connectonStatusText.Text = "Connected: " + connectedHost;
            }
            else
            {
                connectonStatusText.Text = "No Connection"; 
            }
        }

        public void UpdateUIRegistrationtext(string registrationText)
        {
            registrationStatusText.Text = registrationText;
        }
        public void setVideoHeight(mPlayerWPFViewPort view, int height)
        {
            view.Height = height;
        }
        /// <summary>
        /// Showing the loading spinner also fades the metadata out. Hiding it leaves the metadata
        /// fade to UpdateUI.
        /// </summary>
        private void showLoadingSpinner(bool show)
        {
            if (show == true)
            {
                FadeOut(this, null);
                loadingSpinner.Visibility = Visibility.Visible;
            }
            else
            {
                loadingSpinner.Visibility = Visibility.Hidden;
            }


        }

        private void showDownloadSpinner(bool show)
        {
            if (show == true)
            {
                downloadSpinner.Visibility = Visibility.Visible;
            }
            else
            {
                downloadSpinner.Visibility = Visibility.Hidden;
            }


        }

        /// <summary>
        /// The local fade flag picks the path. Without fading, currentHeader is replaced and shown
        /// directly. With fading, the previous header becomes oldHeader, both images are set and
        /// ChangeHeader runs the two-step fade. Errors from either path are logged.
        /// </summary>
        private void changeHeaderImage(BitmapImage newHeaderImage)
        {
            bool fade = false;
            try
            {
                if (fade == false)
                {
                    currentHeader = newHeaderImage;
                    Application.Current.Dispatcher.Invoke(new System.Action(() =>
                    {
                        StatusImage.Source = currentHeader;
                    }));
                }
                else
                {
                    try
                    {
                        oldHeader = currentHeader;
                    }
                    catch
                    {
                    }

                    try
                    {

                        currentHeader = newHeaderImage;
                    }
                    catch
                    {
                    }

                    try
                    {
                        Application.Current.Dispatcher.Invoke(new System.Action(() =>
                        {
                            StatusImage.Source = currentHeader;
                            OldStatusImage.Source = oldHeader;
                            OldStatusImage.Effect = null;
                        }));
                    }
                    catch
                    {
                    }
                    try
                    {

                        ChangeHeader();
                    }
                    catch
                    {
                    }
                }

            }
            catch (Exception e)
            {
                PosterController.LogWriter.WriteLine("Error changing header Image : " + e.Message);
            }

        }

        #region UpdateUI
        /// <summary>
        /// Single-poster update with a different flow from UpdateUI. It always runs ChangePhoto
        /// with a transition, sets the header twice, and fades the window in for every
        /// non-NowPlaying display instead of only after dimming.
        /// </summary>
        private void UpdateUI_old(PosterDisplayObject display)
        {
            try
            {
				// Metadata fades out first so the image and text changes happen while it is
				// hidden. FadeIn at the end brings it back.
				FadeOut(MetadataGrid, null);
				
                PosterController.LogWriter.WriteLine("Updating UI started for " + display.title);

                clearShowTimes();
                // Stops any trailer so a new display never starts while the previous trailer is
                // still showing.
                stopTrailer();

                currentlyPlayingFile = display.filename;


				
				try
                {
                    oldThumbnail = currentThumbnail;
                }
                catch { }

                

                try
                {
                    // Freezing makes the bitmap read-only and usable from other threads. If it
                    // cannot be frozen, the exception leaves currentThumbnail unchanged.
                    display.poster.Freeze();
                    currentThumbnail = (BitmapImage)display.poster.GetAsFrozen();
                }
                catch
                {

                }

                try
                {
                    ThumbnailImage.Source = currentThumbnail;
                    
                    OldThumbnailImage.Source = oldThumbnail;
                    OldThumbnailImage.Effect = null;

                }
                catch
                {
                }

                try
                {
                    ChangePhoto(true);
                }
                catch
                {
                }

                // A scratch TextBlock with the same font settings, measured against unlimited
                // space, gives the tagline's natural single-line width. taglineText then takes
                // that width. Example: a tagline measuring 340 units wide sets taglineText.Width
                // to 340.
                try
                {
                    TextBlock test = new TextBlock();

                    // Copy all of the source text block's property values to the destination text block.
                    test.FontFamily = taglineText.FontFamily;
                    test.FontSize = taglineText.FontSize;
                    test.FontStyle = taglineText.FontStyle;
                    test.FontWeight = taglineText.FontWeight;
                    test.FontStretch = taglineText.FontStretch;

                    test.Text = display.tagline;
                    test.UpdateLayout();
                    test.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));

                    taglineText.Width = test.DesiredSize.Width;
                    taglineText.Text = display.tagline;
                    test = null;
                }
                catch
                {

                }

                // The ratings panel appears only when an audience rating string is present. The
                // critic rating and scores are then shown without their own check.
                if (display.RTaudienceRating != null && display.RTaudienceRating.Length > 0)
                {
                    try
                    {
                        RottenTomatoesGrid.Visibility = Visibility.Visible;
                        RTcriticImage.Source = ImageGetter.getRottenTomatoesImage(display.RTcriticRating);
                        RTaudienceImage.Source = ImageGetter.getRottenTomatoesImage(display.RTaudienceRating);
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
                }


                // The first call always shows display.header. The branch that follows may then
                // replace it with userHeader.
                changeHeaderImage(ImageGetter.getHeaderImage(display.header));
                if (display.userHeader == PosterDisplayHeader.Random)
                {
                    changeHeaderImage(ImageGetter.getHeaderImage(display.header));
                }
                else
                {
                    changeHeaderImage(ImageGetter.getHeaderImage(display.userHeader));
                }


                mpaaImage.Source = ImageGetter.getMpaaImage(display.mpaaRating, System.IO.Path.Combine(locations.defaultThemesPath, Properties.Settings.Default.Theme, "Logos", "MPAA"));
                studioImage.Source = ImageGetter.getStudioImage(display.studio);
                resolutionImage.Source = ImageGetter.getResolutionImage(display.resolution);
                audioFormatImage.Source = ImageGetter.getAudioFormatImage(display.audioCodec, display.audioChanels);
                aspectImage.Source = ImageGetter.getAspectImage(display.aspectRatio);
  

                previewUrl = display.trailerURL;

                motionPosterPath = display.motionPosterPath;



                // Motion posters need the per-display switch, the display's own flag and a path
                // longer than 3 characters, so an empty or trivially short path is ignored.
                if (ShowMotionPostersOnThisDisplay && display.ShowMotionPoster && motionPosterPath != null && motionPosterPath.Length > 3)
                {
                    showCurrentMotionPoster();
                }


                // The trailer icon needs the ShowTrailerIcon setting and a trailer URL longer than
                // 7 characters.
                if (Properties.Settings.Default.ShowTrailerIcon && display.trailerURL != null && display.trailerURL.Length > 7)
                {
                    TrailerImage.Visibility = Visibility.Visible;
                }
                else
                {
                    TrailerImage.Visibility = Visibility.Hidden;
                }

                PosterController.LogWriter.WriteLine("Updating UI Finished");

                FadeIn(MetadataGrid, null);

                // NowPlaying displays dim the whole window when dimForNowPlaying is set. Every
                // other display restores full opacity.
                if (display.header == PosterDisplayHeader.NowPlaying && Properties.Settings.Default.dimForNowPlaying)
                {
                    WindowFadeOut(WindowGrid, null);
                }
                else
                {
                    WindowFadeIn(WindowGrid, null);
                }
            }
            catch (Exception e)
            {
                PosterController.LogWriter.WriteLine("Error Updating UI for " + display.title + "-" + display.imdbid + " - " + e.Message);
            }
        }

        /// <summary>
        /// Main display update, run on the dispatcher by InvokeDisplayUpdate. It stops the trailer,
        /// resets the poster cycle, swaps the poster (directly or through posterTimer), then sets
        /// the tagline, ratings, header, logos, motion poster, trailer icon and dimming. Any
        /// exception after the trailer stop is logged under the display's title and imdbid.
        /// </summary>
        private void UpdateUI(PosterDisplayObject display)
        {
           

            try
            {
                stopTrailer();
            }
            catch
            {

            }

            try
            {
                // The previous display's timer must stop first, otherwise it would keep calling
                // showNextPoster against the new imageList.
                posterTimer.Stop();
                posterTimer.Enabled = false;
                imageIndex = 0;
                // Missing lists count as zero, so the division below never sees a null list.
                int posterCount = display.posterList == null ? 0 : display.posterList.Count;

                int fanartCount = display.fanartList == null ? 0 : display.fanartList.Count;

                posterTimer = new System.Timers.Timer();

                // upcomingPosterInterval is in seconds. subinterval starts at the full interval
                // and is divided by the poster count when there is a poster list.
                int interval = Properties.Settings.Default.upcomingPosterInterval * 1000;

                subinterval = interval;

                FadeOut(MetadataGrid, null);

                PosterController.LogWriter.WriteLine("Updating UI started for " + display.title);


                clearShowTimes();

                currentlyPlayingFile = display.filename;



                try
                {
                    oldThumbnail = currentThumbnail;
                }
                catch { }



                // imageList shares the display's own list object. With at least one entry, posters
                // are shown by the timer; otherwise display.poster is frozen and shown at once.
                imageList = display.posterList;
                if (imageList != null && imageList.Count > 0)
                {
                    try
                    {
                        // Example: a 30 second interval and 3 posters give 10000 ms per poster.
                        if (posterCount > 0)
                        {
                            subinterval = interval / posterCount;
                        }
                        posterTimer.Elapsed += posterTimer_Elapsed;
                        // The first tick comes after 10 ms so the first poster appears almost at
                        // once. posterTimer_Elapsed then switches the interval to subinterval.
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
                        display.poster.Freeze();
                        currentThumbnail = (BitmapImage)display.poster.GetAsFrozen();
                        ThumbnailImage.Source = currentThumbnail;

                        OldThumbnailImage.Source = oldThumbnail;
                        OldThumbnailImage.Effect = null;

                    }
                    catch
                    {
                    }

                    try
                    {
                        ChangePhoto(true);
                    }
                    catch
                    {
                    }
                }

                try
                {
                    TextBlock test = new TextBlock();

                    // Copy all of the source text block's property values to the destination text block.
                    test.FontFamily = taglineText.FontFamily;
                    test.FontSize = taglineText.FontSize;
                    test.FontStyle = taglineText.FontStyle;
                    test.FontWeight = taglineText.FontWeight;
                    test.FontStretch = taglineText.FontStretch;

                    test.Text = display.tagline;
                    test.UpdateLayout();
                    test.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));

                    taglineText.Width = test.DesiredSize.Width;
                    taglineText.Text = display.tagline;
                    test = null;
                }
                catch
                {

                }

                if (display.RTaudienceRating != null && display.RTaudienceRating.Length > 0)
                {
                    try
                    {
                        RottenTomatoesGrid.Visibility = Visibility.Visible;
                        RTcriticImage.Source = ImageGetter.getRottenTomatoesImage(display.RTcriticRating);
                        RTaudienceImage.Source = ImageGetter.getRottenTomatoesImage(display.RTaudienceRating);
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
                }


                // None and Random both fall back to the header carried by the display. The chosen
                // value is stored in headerStatus, and Random there stops the banner alternation.
                if (display.userHeader == PosterDisplayHeader.None || display.userHeader == PosterDisplayHeader.Random)
                {
                    changeHeaderImage(ImageGetter.getHeaderImage(display.header));
                    headerStatus = display.header;
                }
                else
                {
                    changeHeaderImage(ImageGetter.getHeaderImage(display.userHeader));
                    headerStatus = display.userHeader;
                }


                mpaaImage.Source = ImageGetter.getMpaaImage(display.mpaaRating, System.IO.Path.Combine(locations.defaultThemesPath, Properties.Settings.Default.Theme, "Logos", "MPAA"));
                studioImage.Source = ImageGetter.getStudioImage(display.studio);
                resolutionImage.Source = ImageGetter.getResolutionImage(display.resolution);
                audioFormatImage.Source = ImageGetter.getAudioFormatImage(display.audioCodec, display.audioChanels);
                aspectImage.Source = ImageGetter.getAspectImage(display.aspectRatio);


                previewUrl = display.trailerURL;

                motionPosterPath = display.motionPosterPath;




                if (ShowMotionPostersOnThisDisplay && display.ShowMotionPoster && motionPosterPath != null && motionPosterPath.Length > 3)
                {
                    showCurrentMotionPoster();
                }


                if (Properties.Settings.Default.ShowTrailerIcon && display.trailerURL != null && display.trailerURL.Length > 7)
                {
                    TrailerImage.Visibility = Visibility.Visible;
                }
                else
                {
                    try
                    {
                        TrailerImage.Visibility = Visibility.Hidden;
                    }
                    catch
                    {
                    }
                }

                PosterController.LogWriter.WriteLine("Updating UI Finished");

                FadeIn(MetadataGrid, null);

                // Only a NowPlaying display dims, and only a display following a dimmed one fades
                // back, so consecutive normal displays do not replay the fade-in.
                if (display.header == PosterDisplayHeader.NowPlaying && Properties.Settings.Default.dimForNowPlaying)
                {
                    WindowFadeOut(WindowGrid, null);
                    dimmed = true;
                }
                else if (dimmed)
                {

                    WindowFadeIn(WindowGrid, null);
                    dimmed = false;
                }
            }
            catch (Exception e)
            {
                PosterController.LogWriter.WriteLine("Error Updating UI for " + display.title + "-" + display.imdbid + " - " + e.Message);
            }
        }
        /// <summary>
        /// Runs on a timer thread. Setting Interval on a running System.Timers.Timer restarts its
        /// countdown, so every tick after the first waits subinterval. The image change is
        /// marshalled because it touches UI elements.
        /// </summary>
        private void posterTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            posterTimer.Interval = subinterval;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                showNextPoster();
            }));
        }

        /// <summary>
        /// Each call moves the current image to the old slot, shows a frozen copy of the next list
        /// entry and advances the index. Once the index reaches the count, later ticks change
        /// nothing, so the last poster stays. Example: a subinterval of 7500 is logged as 7 seconds
        /// because of integer division.
        /// </summary>
        private void showNextPoster()
        {
            if (imageIndex < imageList.Count)
            {
                try
                {
                    oldThumbnail = currentThumbnail;
                    PosterController.LogWriter.WriteLine("Showing Poster " + (imageIndex + 1) + " of " + imageList.Count);

                    currentThumbnail = (BitmapImage)((ImageSource)imageList[imageIndex].GetAsFrozen());

                    imageIndex++;

                    PosterController.LogWriter.WriteLine("Next Image for this poster will show in " + (subinterval / 1000) + " seconds");


                    ThumbnailImage.Source = currentThumbnail;

                    OldThumbnailImage.Source = oldThumbnail;
                    OldThumbnailImage.Effect = null;

                    ChangePhoto(true);
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Marks the window as updating, stops the trailer (which sleeps 500 ms on the caller),
        /// records the new display, shows the spinner and stops any motion poster. It then starts a
        /// thread named threadName that runs UpdateUI on the dispatcher. The spinner is cleared and
        /// isUpdated set right after that thread starts, not when UpdateUI finishes.
        /// </summary>
        public void InvokeDisplayUpdate(PosterDisplayObject display,string threadName)
        {
            isUpdated = false;

            try
            {
                stopTrailer();
                currentPoster = display;
                currentlyPlayingFile = display.filename;
                updateLoadingStatus(true);
                try
                {
                    stopMotionPosterMP();
                    if (MotionPosterWSC.Visibility == System.Windows.Visibility.Visible)
                    {
                        stopMotionPosterWB();
                    }
                }
                catch
                {
                }

                try
                {
                    ThreadStart UIupdater = delegate
                    {
                        this.Dispatcher.Invoke(new Action<PosterDisplayObject>(UpdateUI), display);
                    };

                    updateUIThread = new Thread(UIupdater);
                    while (updateUIThread.ThreadState != System.Threading.ThreadState.Stopped && updateUIThread.ThreadState != System.Threading.ThreadState.Unstarted && updateUIThread.ThreadState != System.Threading.ThreadState.Aborted)
                    {
                        try
                        {
                            Thread.Sleep(100);
                            updateUIThread.Abort();
                        }
                        catch
                        {
                        }
                    }
                    updateUIThread = new Thread(UIupdater);
                    updateUIThread.Name = threadName;
                    updateUIThread.Start();
                }
                catch (Exception e)
                {
                    PosterController.LogWriter.WriteLine("Error in InvokeDisplayUpdate: " + e.Message);
                }
                updateLoadingStatus(false);
                isUpdated = true;
            }
            catch(Exception e)
            {
                PosterController.LogWriter.WriteLine("ERROR INVOKING DISPLAY UPDATE: " + e.Message);
            }
        }
        #endregion
        /// <summary>
        /// The lowercased extension picks the player. Example: "clip.MP4" gives ".mp4", which goes
        /// to MPlayer, while ".swf" and ".gif" go to the web control. Any other extension shows
        /// nothing, and failures are logged with the path.
        /// </summary>
        public void showCurrentMotionPoster()
        {
            
            if (ShowMotionPostersOnThisDisplay && motionPosterPath != null && motionPosterPath.Length > 3)
            {
                string extension = Path.GetExtension(motionPosterPath).ToLower();
                switch (extension)
                {
                    default:
                        break;
                    case ".swf":
                        try
                        {
                            showMotionPosterWB(motionPosterPath);
                        }
                        catch(Exception e)
                        {
                            PosterController.LogWriter.WriteLine("Failed to show MotionPosterWB for " + motionPosterPath + " - " + e.Message);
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
                    case ".avi":
                    case ".mkv":
                    case ".m4v":
                    case ".mov":
                    case ".flv":
                    case ".mpg":
                    case ".divx":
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

        /// <summary>
        /// Stops all playback and shows the theater logo, fitted to the controller's poster size
        /// and centred, under the Theater header with the configured tagline. The bitmap is frozen
        /// because UpdateUI runs through another thread's dispatcher call.
        /// </summary>
        public void showTheaterInfo()
        {
            stopTrailer();
            stopMotionPosterMP();
            stopMotionPosterWB();

            System.Windows.Media.Imaging.BitmapImage poster = ImageGetter.GetBitmapFromImage(ImageGetter.FixedSize(ImageGetter.getTheaterLogo(), PosterController.posterWidth, PosterController.posterHeight, null, "center"));
            poster.Freeze();
            PosterDisplayObject theaterinfo = new PosterDisplayObject();
            theaterinfo.poster = poster;            
            theaterinfo.header = PosterDisplayHeader.Theater;
            theaterinfo.tagline =Properties.Settings.Default.TheaterInfoTagline;
            InvokeDisplayUpdate(theaterinfo, "Invoke Show Theater Info");
        }

        /// <summary>
        /// Runs on the dispatcher. It stops playback and shows an empty frozen poster with
        /// userHeader set to Theater, so UpdateUI shows the theater header and leaves the poster
        /// area blank for the showtime list. The metadata fade-out is queued on a separate thread.
        /// </summary>
        public void showShowtimeInfo()
        {
           
                this.Dispatcher.Invoke(new Action(() =>
                {
                    stopTrailer();
                    stopMotionPosterMP();
                    stopMotionPosterWB();
                    System.Windows.Media.Imaging.BitmapImage poster = new BitmapImage();
                    poster.Freeze();
                    PosterDisplayObject showtimeInfo = new PosterDisplayObject();
                    showtimeInfo.poster = poster;
                    showtimeInfo.header = PosterDisplayHeader.Theater;
                    showtimeInfo.userHeader = PosterDisplayHeader.Theater;
                    showtimeInfo.tagline = "";

                    Thread thread = new Thread(fadeoutthread);
                    thread.Start();

                    InvokeDisplayUpdate(showtimeInfo, "Invoke Show showtime Info");
                }));
              
        }

        /// <summary>
        /// Starts a further thread that invokes FadeOut on the metadata grid, so the calling thread
        /// never waits on the dispatcher.
        /// </summary>
        public void fadeoutthread()
        {
            try
            {
                ThreadStart fadeoutthread = delegate
                {
                    this.Dispatcher.Invoke(new Action<object, RoutedEventArgs>(FadeOut), MetadataGrid, null);
                };

                Thread thread = new Thread(fadeoutthread);
                thread.Start();
            }
            catch
            {

            }
        }
        #region Misc. UI



        /// <summary>
        /// Rotates the layout, and for odd quarter turns swaps the stored size so the window's
        /// outer shape matches the rotated content. Example: 90 gives 1 and swaps, 180 gives 2 and
        /// keeps, 270 gives 3 and swaps. An angle of 45 gives 0 and keeps the size.
        /// </summary>
        private void setRotation(int angle)
        {
            WindowGrid.LayoutTransform = new RotateTransform(angle);
            if (((angle / 90) % 2) != 0)
            {
                Window.Height = this.width;
                Window.Width = this.height;
            }
            else
            {
                Window.Height = this.height;
                Window.Width = this.width;
            }
        }

        
        #endregion

        #region Menu Methods

 

        /// <summary>
        /// Aborts the last tracked UI update thread on close. A null or finished thread is ignored.
        /// </summary>
        private void Window_Closed_1(object sender, EventArgs e)
        {
            try
            {
                updateUIThread.Abort();
            }
            catch
            {
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Stops the controller before closing this window and only then quits the application.
        /// </summary>
        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            
            controller.stop();
            Close();
            controller.quit();
        }



        /// <summary>
        /// While the modal settings dialog is open, cursor hiding, the controller's mouse hiding
        /// and IR processing are all suspended. An OK result restarts the application and returns
        /// before the mouse timer is restarted. Any other result resumes the timer and shows
        /// theater info.
        /// </summary>
        private void showSettings()
        {
            mouseTimer.Stop();
            showmouseThread(true);
            controller.enableMouseHide(false);
            controller.enableIrProcessing(false);
            SettingsWindow settingswindow = new SettingsWindow(controller);
            settingswindow.ShowDialog();
            controller.enableIrProcessing(true);
            controller.enableMouseHide(true);
            if (settingswindow.DialogResult != null)
            {
                if (settingswindow.DialogResult == true)
                {
                    controller.restartApp();
                    return;
                }
            }

            mouseTimer.Start();

            showTheaterInfo();
            
        }

        /// <summary>
        /// Same pause-and-resume pattern around the modal registration dialog. Any exception is
        /// logged.
        /// </summary>
        private void showRegistration()
        {
            try
            {
                mouseTimer.Stop();
                showmouseThread(true);
                RegistrationWindow registrationWindow = new RegistrationWindow();
                registrationWindow.ShowDialog();
                mouseTimer.Start();
                showTheaterInfo();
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


        /// <summary>
        /// Toggles between normal and maximized. After maximizing, the window is hidden and shown
        /// again.
        /// </summary>
        private void CloseButton_Copy_Click(object sender, RoutedEventArgs e)
        {
            if (WindowState == System.Windows.WindowState.Normal)
            {
                WindowState = System.Windows.WindowState.Maximized;
                this.Hide();
                this.Show();
            }
            else
            {
                WindowState = System.Windows.WindowState.Normal;
            }

        }

  

        #endregion

        #region Methods ran by the Server listener

        /// <summary>
        /// Sets wether or not to play trailers on this display.
        /// </summary>
        /// <param name="show"></param>
        /// <returns></returns>
        public bool showTrailersOnThisDisplay(bool show)
        {
            // Returns the value it was given so a remote caller can confirm the new state.
            ShowTrilersOnThisDisplay = show;
            return show;
        }

        public bool showMotionPostersOnThisDisplay(bool show)
        {
            ShowMotionPostersOnThisDisplay = show;
            return show;
        }


        /// <summary>
        /// Does nothing when trailers are off for this display. nfo_tools classifies the URL: local
        /// files go to the VLC player, the link type only reaches playYouTubeVideo, and other types
        /// are ignored.
        /// </summary>
        public void playTrailer(string TrailerUrl)
        {
            if (ShowTrilersOnThisDisplay)
            {
                PosterDisplayTrailerType trailertype = PosterUtilities.nfo_tools.getTrailerType(TrailerUrl);

                switch (trailertype)
                {
                    case PosterDisplayTrailerType.Local:
                        playLocalVideo(TrailerUrl);
                        break;
                    case PosterDisplayTrailerType.YouTubeLink:
                        playYouTubeVideo(TrailerUrl);
                        break;

                    default:
                        break;
                }
            }
        }

        #region newMplayerPoster

        /// <summary>
        /// Builds a new MPlayerContext for each motion poster and assembles its arguments: a rotate
        /// or flip filter from rotation, the audio device from the mPlayerAudioDevice setting,
        /// volume 0 when MuteOn, and -loop 0 when looping. An empty or null path does nothing.
        /// </summary>
        private void playLocalVideoPoster(string path, bool loop)
        {
            if (path != null && path.Length > 0)
            {
                mplayerposter = new MPlayerContext();
                mplayerposter.EndOfStream += mplayerposter_EndOfStream;
                mplayerposter.PlayBackStarted += mplayerposter_PlayBackStarted;

                mplayerposter.ExecutablePath = PosterController.mPlayerLocation;
                mplayerposter.ExecutableName = "mplayer.exe";
                mplayerposter.YoutubeDLExecutablePath = PosterController.mPlayerLocation;
                mplayerposter.YoutubeDLExecutableName = "youtube-dl.exe";
                mplayerposter.YoutubeCookiePath = PosterController.mPlayerLocation + "ytcookie.txt";

                List<string> parameters = new List<string>();

                // Only 90, 180 and 270 add an argument. Any other rotation plays unrotated.
                switch (rotation.ToString())
                {
                    case "0":
                        break;
                    case "90":
                        parameters.Add("-vf rotate=1");
                        break;
                    case "180":
                        parameters.Add("-flip");
                        break;
                    case "270":
                        parameters.Add("-vf rotate=2");
                        break;
                    default:
                        break;
                }

                parameters.Add("-ao dsound:device=" + Properties.Settings.Default.mPlayerAudioDevice);
                parameters.Add("-fixed-vo");
                if (Properties.Settings.Default.MuteOn)
                    parameters.Add("-volume 0");
                else
                    parameters.Add("-volume " + volume);
                parameters.Add("-monitoraspect 0.66");
                if (loop)
                    parameters.Add("-loop 0");

                // The grid is made visible from a separate thread, so the show request and
                // Initialize below are not ordered against each other.
                ShowMotionPosterMPThread(true);


                mplayerposter.Initialize(MPlayerWPFControlPoster.handle(), parameters);
                PosterController.LogWriter.WriteLine("Playing motion Poster File: " + path);
                mplayerposter.OpenFile(path, PosterController.mplayertimeout);

            }
        }

        /// <summary>
        /// Fits the viewport height to the video's aspect at a width of 103. Example: 1920 by 1080
        /// gives 1080 / 1920 × 103 = 57.9, floored to 57. A zero width makes the ratio infinite and
        /// Convert.ToInt32 throws.
        /// </summary>
        void mplayerposter_PlayBackStarted(object sender, EventArgs e)
        {
            int height = ((MPlayerContext)sender).VideoHeight;
            int width = ((MPlayerContext)sender).VideoWidth;
            double ratio = ((((1.0) / ((double)width / (double)height)) * 103.0));
            UpdateVideoHeight(MPlayerWPFControlPoster, Convert.ToInt32(Math.Floor(ratio)));
        }

        void mplayerposter_EndOfStream(object sender, EventArgs e)
        {
            PosterController.LogWriter.WriteLine("mPlayer motionPoster playback has ended.");
        }
        #endregion
   

        /// <summary>
        /// Only writes the URL to the debug output. Nothing is played for this trailer type.
        /// </summary>
        private void playYouTubeVideo(string TrailerUrl)
        {
            System.Diagnostics.Debug.WriteLine("attempting to play "+ TrailerUrl);
        }

        void mplayer_PlayBackStarted(object sender, EventArgs e)
        {
            int height = ((MPlayerContext)sender).VideoHeight;
            int width = ((MPlayerContext)sender).VideoWidth;
            double ratio = ((((1.0) / ((double)width / (double)height)) * 103.0));
        }

        /// <summary>
        /// Two nested stops: once the first completes, the trailer window is shown, and once the
        /// second completes, the media is loaded and played. Only exceptions thrown while
        /// scheduling the inner stop are logged. An empty or null URL does nothing.
        /// </summary>
        private void playLocalVideo(string TrailerUrl)
        {
            if (TrailerUrl != null && TrailerUrl.Length > 0)
            {
                TrailerVLCPlayer.BeginStop(() =>
                {
                    ShowTrailerWindowThread(true);
                    try
                    {
                        TrailerVLCPlayer.BeginStop(() =>
                            {
                                TrailerVLCPlayer.LoadMedia(TrailerUrl);
                                TrailerVLCPlayer.Play();
                            });
                           
                    }
                    catch (Exception e)
                    {
                        PosterController.LogWriter.WriteLine("Error in VLC trailer playback. " + e.Message);
                    }
                });
            }
        }

        private void initMplayer()
        {
            try
            {
                string fileToUse = Path.Combine(PosterController.mPlayerLocation, "init.avi");
                if (fileToUse != null && fileToUse.Length > 0)
                {
                    File.Exists(fileToUse);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error initializing mPlayer: " + e.Message);
            }
        }

        /// <summary>
        /// Requests a stop without waiting for its callback, then sleeps 500 ms on the calling
        /// thread before hiding the trailer window. That hide also calls controller.tUnpause.
        /// </summary>
        private void stopTrailer()
        {
            try
            {
                TrailerVLCPlayer.BeginStop(() => { });
                Thread.Sleep(500);
            }
            catch
            {
            }
            ShowTrailerWindowThread(false);
        }

        /// <summary>
        /// Only acts when the MPlayer grid is visible. It hides the grid from another thread and
        /// calls CloseAll five times on the current context.
        /// </summary>
        private void stopMotionPosterMP()
        {
            if (mplayerpostergrid.Visibility == Visibility.Visible)
            {
                ShowMotionPosterMPThread(false);
                for (int i = 0; i < 5; i++)
                {
                    mplayerposter.CloseAll();
                }
            }
        }

        /// <summary>
        /// Hides the web motion poster only when it is visible. The hide loads a blank page first.
        /// </summary>
        private void stopMotionPosterWB()
        {
            if (MotionPosterWSC.Visibility == System.Windows.Visibility.Visible)
            {
                ShowMotionPosterWBThread(false);
            }
        }



        /// <summary>
        /// Records the end of an MPlayer trailer and hides the trailer window through stopTrailer.
        /// </summary>
        void mplayer_EndOfStream(object sender, EventArgs e)
        {
            PosterController.LogWriter.WriteLine("mPlayer trailer playback has ended.");

            mplayerInitialized = true;
            stopTrailer();
        }
        #endregion

        /// <summary>
        /// A double click on the poster opens its context menu.
        /// </summary>
        private void ThumbnailImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                ThumbnailImage.ContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// Grid visibility decides the action: hidden plays the current display's trailer, visible
        /// stops it.
        /// </summary>
        private void TrailerImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (MPlayerWPFControlgrid.Visibility == System.Windows.Visibility.Hidden)
            {
                playTrailer(previewUrl);
            }
            else
            {
                stopTrailer();
            }

        }

        /// <summary>
        /// Keyboard control of the display. Space pauses, N and P page, S shows showtimes, T
        /// toggles the trailer, 0 mutes VLC and A calls controller.testGetAlternatePosters.
        /// Example: volume 97 plus 5 is clamped to 100, and 3 minus 5 is clamped to 0. O, Q, R and
        /// W do nothing.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {

                case Key.Space:
                    controller.TogglePause();
                    break;
                case Key.D0:
                    TrailerVLCPlayer.ToggleMute();
                    break;
                case Key.A:
                    controller.testGetAlternatePosters();
                    break;
                case Key.OemPlus:
                    if (volume < 100)
                    {
                        volume += 5;
                        if (volume > 100)
                            volume = 100;
                    }
                    TrailerVLCPlayer.Volume = volume;
                    break;
                case Key.OemMinus:
                    if (volume > 0)
                    {
                        volume -= 5;
                        if (volume < 0)
                            volume = 0;
                    }
                    TrailerVLCPlayer.Volume = volume;
                    break;

                case Key.T:
                    showTrailer(previewUrl);
                    break;

                case Key.O:
                    break;
                    
                case Key.P:
                    controller.showPrevious();
                    break;

                case Key.Q:
                    break;

                case Key.N:
                    controller.showNext();
                    break;

                case Key.R:

                    break;
                case Key.S:
                    controller.displayShowtimes();
                    break;

                case Key.W:
                    break;
            }
        }

        #region methods used when info is sent to xbmcResponder

        /// <summary>
        /// Toggles using the trailer grid's visibility. A hidden grid starts the trailer, but only
        /// when this display allows trailers; a visible grid stops it regardless of the flag.
        /// </summary>
        public void showTrailer(string TrailerUrl)
        {
            if (MPlayerWPFControlgrid.Visibility == System.Windows.Visibility.Hidden)
            {
                if (ShowTrilersOnThisDisplay)
                {
                    PosterController.LogWriter.WriteLine("Show Trailer");

                    playTrailer(TrailerUrl);
                }
            }
            else
            {
                    PosterController.LogWriter.WriteLine("Hide Trailer");
                    stopTrailer();
            }

        }


        /// <summary>
        /// Toggles the MPlayer motion poster. When hidden it starts looping playback of the path;
        /// when visible it stops both the motion poster and any trailer.
        /// </summary>
        public void showMotionPosterMP(string TrailerUrl)
        {
            if (mplayerpostergrid.Visibility == System.Windows.Visibility.Hidden)
            {
                PosterController.LogWriter.WriteLine("Show MotionPosterMP");
                playLocalVideoPoster(TrailerUrl, true);
            }
            else
            {
                PosterController.LogWriter.WriteLine("Hide MotionPosterMP");
                stopMotionPosterMP();
                stopTrailer();
            }
        }

        /// <summary>
        /// Toggles the web motion poster. When hidden it loads the HTML page built by nfo_tools
        /// from the path as a file URL; when visible it stops it and any trailer.
        /// </summary>
        public void toggleMotionPosterWB(string TrailerUrl)
        {
            if (MotionPosterWSC.Visibility == System.Windows.Visibility.Hidden)
            {
                ShowMotionPosterWBThread(true);
                PosterController.LogWriter.WriteLine("Show MotionPosterWB");
                try
                {
                    MotionPosterWSC.LoadURL("file:///" + PosterUtilities.nfo_tools.getMotionPosterHTML(TrailerUrl));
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
                stopMotionPosterWB();
                stopTrailer();
            }

        }

        /// <summary>
        /// All of this runs on the dispatcher. The controller is paused, the blank showtime layout
        /// is shown, and the web control then loads Url and is made visible. Navigation errors are
        /// logged with their message.
        /// </summary>
        public void showWebPage(string Url)
        {
            this.Dispatcher.Invoke(new Action(() =>
                {

                    controller.tPause();
                    showShowtimeInfo();
                    controller.tPause();
                    ShowMotionPosterWBThread(true);
                    PosterController.LogWriter.WriteLine("Show Web Page: " + Url);
                    try
                    {
                        MotionPosterWSC.LoadURL(Url);
                        try
                        {
                            MotionPosterWSC.ExecuteJavascript("body { font:normal 10pt Tahoma;overflow:hidden; }");
                        }
                        catch
                        {
                        }

                        ShowMotionPosterWBThread(true);
                    }
                    catch (Exception e)
                    {
                        PosterController.LogWriter.WriteLine("Failed to Navigate to " + Url + "    - " + e.Message);
                    }
                }));

        }

    /// <summary>
    /// Always shows, unlike toggleMotionPosterWB. It loads the generated HTML page for the path and
    /// logs a failed navigation without rethrowing.
    /// </summary>
    public void showMotionPosterWB(string TrailerUrl)
        {
                ShowMotionPosterWBThread(true);
                PosterController.LogWriter.WriteLine("Show MotionPosterWB");
                try
                {
                    MotionPosterWSC.LoadURL("file:///" + PosterUtilities.nfo_tools.getMotionPosterHTML(TrailerUrl));
                    ShowMotionPosterWBThread(true);

                }
                catch
                {
                    PosterController.LogWriter.WriteLine("Failed to Navigate to " + TrailerUrl);
                }
        }



        #endregion
        /// <summary>
        /// Tells the controller this view is closing, then persists the current position together
        /// with the stored width and height under displayid.
        /// </summary>
        private void Window_Closing_1(object sender, CancelEventArgs e)
        {
            controller.closeView(this);
            xpos = Window.Left;
            ypos = Window.Top;
            PosterUtilities.nfo_tools.updateDisplaySizeAndPosition(displayid, xpos, ypos, width, height);
        }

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

        public void updatePlayerStatus()
        {
        }

        /// <summary>
        /// The pause and play button images are swapped by relative URI to reflect the poster
        /// state.
        /// </summary>
        public void pausePosters()
        {
            PlayPauseControlImage.Source = new BitmapImage(new Uri("Images\\buttons\\OSDPauseNF.png", UriKind.Relative));
        }

        public void unPausePosters()
        {
            PlayPauseControlImage.Source = new BitmapImage(new Uri("Images\\buttons\\OSDPlayNF.png", UriKind.Relative));
        }

        /// <summary>
        /// Toggles minimize, remembering the prior state so restoring returns to normal or
        /// maximized as before.
        /// </summary>
        public void minimize()
        {
            if (WindowState != System.Windows.WindowState.Minimized)
            {
                previousWindowState = WindowState;
                WindowState = System.Windows.WindowState.Minimized;
            }
            else
            {
                WindowState = previousWindowState;
            }
                
        }


        #region Initialization methods.
        /// <summary>
        /// Restores the saved position, and the hide/show cycle applies it to the visible window.
        /// When startMaximized is set, the window is placed while normal and only then maximized,
        /// so it maximizes on the monitor containing that position.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Left = xpos;
            this.Top = ypos;

            this.Visibility = Visibility.Hidden;
            this.Visibility = Visibility.Visible;

            if (startMaximized)
            {
                //allow the window positions to load before maximizing it.
                this.WindowState = WindowState.Normal;
                this.Left = xpos;
                this.Top = ypos;
                this.WindowState = WindowState.Normal;
                this.WindowState = System.Windows.WindowState.Maximized;
                this.Visibility = Visibility.Hidden;
                this.Visibility = Visibility.Visible;
            }
        }
        #endregion




        /// <summary>
        /// Lets the controller poll whether the last InvokeDisplayUpdate has returned.
        /// </summary>
        public bool isUpdateComplete()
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

        /// <summary>
        /// Mouse-up ends a drag, so the new position is stored and persisted along with the current
        /// size.
        /// </summary>
        private void Window_MouseUp(object sender, MouseButtonEventArgs e)
        {
            xpos = Window.Left;
            ypos = Window.Top;
            PosterUtilities.nfo_tools.updateDisplaySizeAndPosition(displayid, xpos, ypos, width, height);
        }

        /// <summary>
        /// Stores the level for later trailers and MPlayer sessions and applies it to the VLC
        /// control at once.
        /// </summary>
        public void setVolume(int vol)
        {
            volume = vol;
            TrailerVLCPlayer.Volume = volume;
        }

        public void setMute(bool muted)
        {
            TrailerVLCPlayer.IsMute = muted;
        }

        /// <summary>
        /// Returns the file name of the display last passed to InvokeDisplayUpdate, or an empty
        /// string before any display.
        /// </summary>
        public string current()
        {
            return currentlyPlayingFile;
        }

        /// <summary>
        /// Shows the update message on the dispatcher from a thread named AutoUpdateMessage, so a
        /// caller on another thread is not blocked by the message box. Exceptions, including a null
        /// updateUIThread, are logged.
        /// </summary>
        public void showUpdateMessage(Registration.UpdateInfo info)
        {
            try
            {
                ThreadStart UIupdater = new ThreadStart(delegate
                {
                    this.Dispatcher.Invoke(new Action<Registration.UpdateInfo>(showUpdateMessageUI), info);
                });

                Thread messageThread = new Thread(UIupdater);
                while (updateUIThread.ThreadState != System.Threading.ThreadState.Stopped && updateUIThread.ThreadState != System.Threading.ThreadState.Unstarted && updateUIThread.ThreadState != System.Threading.ThreadState.Aborted)
                {
                    Thread.Sleep(100);
                    messageThread.Abort();
                }

                messageThread = new Thread(UIupdater);
                messageThread.Name = "AutoUpdateMessage";
                messageThread.Start();
            }
            catch (Exception e)
            {
                PosterController.LogWriter.WriteLine("Error in InvokeDisplayUpdate: " + e.Message);
            }


        }

        /// <summary>
        /// Nothing is shown without a version string. A download URL shorter than 5 characters gets
        /// an information box only; otherwise the user is asked whether to download. On yes, the
        /// default file name is the text after the last slash, so "a/b/setup.zip" gives
        /// "setup.zip". When the platform does not support CommonFileDialog, savePath stays empty
        /// before downloadFile is called.
        /// </summary>
        private void showUpdateMessageUI(Registration.UpdateInfo info)
        {
            if (info.Version != null && info.Version.Length > 0)
            {
                if (info.DownloadURL == null || info.DownloadURL.Length < 5)
                {
                    MessageBox.Show("Version " + info.Version + " is now available for download. " + Environment.NewLine + info.releaseNotes + Environment.NewLine + "Please visit http://www.posterapp.example for more details on the newest release.", "Update Available");

                }
                else
                {
                    MessageBoxResult result = MessageBox.Show("Version " + info.Version + " is now available for download. " + Environment.NewLine + info.releaseNotes + Environment.NewLine + "Would you like to download the update now?", "Update Available", MessageBoxButton.YesNo);

                    if (result == MessageBoxResult.Yes)
                    {

                        string savePath = "";

                        if (CommonFileDialog.IsPlatformSupported)
                        {
                            CommonOpenFileDialog dialog = new CommonOpenFileDialog();
                            dialog.EnsureReadOnly = true;
                            dialog.AllowNonFileSystemItems = false;
                            dialog.Multiselect = false;
                            dialog.EnsurePathExists = true;
                            int index = info.DownloadURL.LastIndexOf('/') + 1;

                            string fileName = info.DownloadURL.Substring(index);
                            dialog.DefaultFileName = fileName;

                            try
                            {
                                dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                            }
                            catch { }
                            dialog.Title = "Download Location";

                            try
                            {
                                CommonFileDialogResult result2 = dialog.ShowDialog();

                                if (result2 == CommonFileDialogResult.Ok)
                                {
                                    ShellObject selection = null;
                                    try
                                    {
                                        selection = dialog.FileAsShellObject;
                                    }
                                    catch
                                    {
                                        MessageBox.Show("Error: Could not create a ShellObject from the selected item");
                                    }
                                    // The selected file is where the download is saved. A
                                    // cancelled dialog leaves savePath empty, and that empty path
                                    // is still passed to downloadFile.
                                    savePath = (selection != null) ? selection.ParsingName : string.Empty;
                                }
                            }
                            catch (Exception e)
                            {
                                MessageBox.Show("Couldnt Open File dialog. " + e.Message);
                            }

                        }

                        controller.downloadFile(info.DownloadURL, savePath);
                    }
                }
            }
        }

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
            MessageBox.Show(message);
        }


        /// <summary>
        /// Keeps the stored size equal to the actual window size and persists it with the stored
        /// position. Errors are ignored.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {

            try
            {
                this.height = this.Height;
                this.width = this.Width;

                PosterUtilities.nfo_tools.updateDisplaySizeAndPosition(displayid, xpos, ypos, width, height);

                
            }
            catch
            { 
            }
            
        }

        /// <summary>
        /// Renders the display id as large white text on a 600 by 850 bitmap and shows it as a
        /// theater-header poster with the tagline "ID:" + id + " | " + name, for example "ID:3 |
        /// Lobby". CurrentDispatcher belongs to the calling thread, so the delegate runs on that
        /// thread.
        /// </summary>
        public void identifyDisplay()
        {
            System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
              {
                  Bitmap b = new Bitmap(600, 850);

                  RectangleF rectf = new RectangleF(0, 0, 600, 850);

                  Graphics g = Graphics.FromImage(b);

                  g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                  g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                  g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

                  g.DrawString(displayid.ToString(), new Font("Thaoma", 500), System.Drawing.Brushes.White, rectf);

                  g.Flush();

                  g.Dispose();

                  PosterDisplayObject display = new PosterDisplayObject();
                  display.header = PosterDisplayHeader.Theater;
                  display.imdbid = "0";
                  display.tagline = "ID:" + displayid + " | " + friendlyname;
                  display.poster = ImageGetter.GetBitmapFromImage(b);
                  display.fanartImage = display.poster;
                  InvokeDisplayUpdate(display,"identify display thread");
                  display = null;
              }));
        }

        public void enableHideMouse(bool allowhide)
        {
            this.allowmousehide = allowhide;
        }

        /// <summary>
        /// Stores the monitor index and moves the window to it at once. An invalid index closes the
        /// window through showOnMonitor.
        /// </summary>
        public void setMonitorID(int monitorid)
        {
            this.monitorid = monitorid;
            showOnMonitor(this.monitorid);
        }


        public void setOnlyShowOnMonitor(bool onlyShowOnMonitor)
        {
            this.onlyshowonmonitor = onlyShowOnMonitor;
        }

        /// <summary>
        /// Invoke is synchronous, so every field is filled before the config is returned. The
        /// layout is always reported as portrait, and the size is read from the live window, not
        /// from the stored fields.
        /// </summary>
        public displayConfig getCurrentDisplayConfig()
        {
            displayConfig config = new displayConfig();
            this.Dispatcher.Invoke(new Action(() =>
            {
                    config.layout = displayLayout.portrait;

                    config.audiodevice = this.audioDevice;
                    config.height = this.Height;
                    config.width = this.Width;

                    config.xpos = xpos;
                    config.ypos = ypos;
                    config.rotation = this.rotation;
                    config.startmaximized = startMaximized;


                    config.showtrailers = this.ShowTrilersOnThisDisplay;
                    config.showmotionposters = this.ShowMotionPostersOnThisDisplay;
                    config.monitorid = this.monitorid;
                    config.displayid = this.displayid;
                    config.onlyShowOnMonitor = this.onlyshowonmonitor;
                    config.showtrivia = this.ShowTriviaOnThisDisplay;
                    config.showshowtimes = this.ShowShowtimesOnThisDisplay;
                    config.function = this.function;
            }));
            return config;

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

        /// <summary>
        /// When _scrollerReady is set, "up" targets the current offset divided by ScrollableWidth
        /// plus the percentage as a fraction, and "down" targets 100. Example: offset 50,
        /// scrollable width 200 and 25 percent give 0.25 + 0.25 = 0.5. The animation eases out over
        /// 2 s on the mediator's multiplier.
        /// </summary>
        public void animateScrollViewerHeight(string direction, double percentageOfHeight)
        {
            DoubleAnimation animation = new DoubleAnimation();

            if (_scrollerReady)
            {
                if (direction == "up")
                {
                    animation.From = 0;
                    animation.To = ((ShowtimeScroll.VerticalOffset / ShowtimeScroll.ScrollableWidth) + (percentageOfHeight / 100));
                }
                if (direction == "down")
                {
                    animation.From = 0;
                    animation.To = 100;
                }
            }

            animation.Duration = new Duration(TimeSpan.FromSeconds(2));
            QuarticEase ease = new QuarticEase();
            ease.EasingMode = EasingMode.EaseOut;

            animation.EasingFunction = ease;
            _scrollerReady = false;
            Mediator.BeginAnimation(ScrollViewerOffsetMediator.ScrollableHeightMultiplierProperty, animation);

        }

        /// <summary>
        /// Animates the scroll viewer's attached current offsets from their present values to x and
        /// y over duration milliseconds, with 70 percent deceleration, through one storyboard.
        /// </summary>
        private void ScrollToPosition(double x, double y, double duration)
        {
            DoubleAnimation verticalanim = new DoubleAnimation();

            verticalanim.From = ShowtimeScroll.VerticalOffset;

            verticalanim.To = y;
            verticalanim.DecelerationRatio = .7;
            verticalanim.Duration = new Duration(TimeSpan.FromMilliseconds(duration));

            DoubleAnimation horizontalAnim = new DoubleAnimation();
            horizontalAnim.From = ShowtimeScroll.HorizontalOffset;

            horizontalAnim.To = x;
            horizontalAnim.DecelerationRatio = .7;
            horizontalAnim.Duration = new Duration(TimeSpan.FromMilliseconds(duration));

            // Configure the animation to target de property ScrollViewer.ContentVerticalOffset
            Storyboard storyboard = new Storyboard();
            storyboard.Children.Add(verticalanim);
            storyboard.Children.Add(horizontalAnim);
            Storyboard.SetTarget(verticalanim, ShowtimeScroll);
            Storyboard.SetTargetProperty(verticalanim,
                new PropertyPath(AnimatedScrollViewer.CurrentVerticalOffsetProperty));

            Storyboard.SetTarget(horizontalAnim, ShowtimeScroll);
            Storyboard.SetTargetProperty(horizontalAnim,
                new PropertyPath(AnimatedScrollViewer.CurrentHorizontalOffsetProperty));

            // Play the animation.
            storyboard.Begin();

        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
           
        }

        /// <summary>
        /// Starts the showtime scroll loop on its own thread, because scroll sleeps between steps.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            Thread scrolling = new Thread(scroll);
            scrolling.Start();
        }

        /// <summary>
        /// Called on the dispatcher by scroll. It scrolls vertically only and keeps the horizontal
        /// offset at 0.
        /// </summary>
        void scrollThread(int l, double duration)
        {
            ScrollToPosition(0, l, duration);
        }

        /// <summary>
        /// Endless loop on a background thread; it stops only when aborted. Each step scrolls to i
        /// × 52 over 2000 ms (instantly for i = 0) and then waits 10 s. Example: with 3 showtimes
        /// the offsets are 0, 52 and 104; at i = 3 the index resets to 0, the controller is
        /// unpaused and advanced, and the list jumps back to the top.
        /// </summary>
        void scroll()
        {
            controller.tPause();
            for (int i = 0; i <= ShowtimeCount; i++)
            {
                if (i == ShowtimeCount)
                {
                    i = 0;
                    controller.tUnpause();
                    controller.showNext();
                }

                ThreadStart scroller = delegate
                {
                    this.Dispatcher.Invoke(new Action<int, double>(scrollThread), i * 52, (i == 0 ? 0 : 2000));
                };

                Thread scrollthread = new Thread(scroller);

                while (scrollthread.ThreadState != System.Threading.ThreadState.Stopped && scrollthread.ThreadState != System.Threading.ThreadState.Unstarted && scrollthread.ThreadState != System.Threading.ThreadState.Aborted)
                {
                    Thread.Sleep(100);
                    scrollthread.Abort();
                }
                scrollthread = new Thread(scroller);

                scrollthread.Name = "scrollthread1";
                scrollthread.Start();
                var interval = 10000;
                Thread.Sleep(interval);

            }
        }

        private void updateShowtimeUI()
        {

        }
        #endregion


        /// <summary>
        /// The actual clearing is posted through a separate thread, so it runs on the dispatcher
        /// after this method returns. ShowtimeCount is reset immediately.
        /// </summary>
        public void clearShowTimes()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                Thread clearShowtimesThread = new Thread(clearShowTimesProcess);
                clearShowtimesThread.Start();
            }));

            ShowtimeCount = 0;
        }

        /// <summary>
        /// Detaches each Viewbox's child before removing the children, then hides the stack with
        /// opacity 0. A non-Viewbox child makes the cast throw, which skips the detaching but not
        /// the Clear.
        /// </summary>
        private void clearShowTimesProcess()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    try
                    {
                        foreach (Viewbox v in showtimeStack.Children)
                            v.Child = null;
                    }
                    catch { }

                    showtimeStack.Children.Clear();
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error clearing showtimestack: " + e.Message);
                }
                showtimeStack.Opacity = 0;
            }));



        }
        /// <summary>
        /// Wraps a ShowtimeBoxControl in a 103-wide Viewbox with a GUID-based name registered in
        /// the window's name scope. It makes the stack visible again if a clear set its opacity to
        /// 0, then starts a fade on the new box.
        /// </summary>
        public void addShowtime(ShowTimeObject showtime)
        {
            this.Dispatcher.Invoke(new Action(() =>
           {

               ShowtimeBoxControl stb = new ShowtimeBoxControl();

               stb.setShowtimetext(showtime.ShowtimeText);
               stb.setBackgroundImage(showtime.backgroundImage);
               stb.setClearArtImage(showtime.logo);
               stb.setMpaaImage(showtime.mpaaImage);

               Viewbox viewbox = new Viewbox();
               viewbox.Child = stb;
               viewbox.Width = 103;
               viewbox.Margin = new Thickness(0, 0, 0, 2);
               viewbox.Name = "UniqueName" + Guid.NewGuid().ToString("N");
               RegisterName(viewbox.Name, viewbox);
               if (showtimeStack.Opacity == 0)
                   showtimeStack.Opacity = 100;

               showtimeStack.Children.Add(viewbox);

               applyShowtimesTransition(viewbox);
           }));

        }

        /// <summary>
        /// Fades the box in over 5 s against an empty brush sized to the box. Completion goes to
        /// TransitionCompleted, which also resets the poster image's effect and releases
        /// oldThumbnail.
        /// </summary>
        private void applyShowtimesTransition(Viewbox view)
        {
            TransitionEffects.TransitionEffect effect = new TransitionEffects.FadeTransitionEffect();
            Console.WriteLine("Using Transition Effect: " + effect.Name);

            TransitionEffects.RandomizedTransitionEffect randomizable = effect as TransitionEffects.RandomizedTransitionEffect;
            if (randomizable != null)
            {
                randomizable.RandomSeed = rand.NextDouble();
            }

            DoubleAnimation transition = new System.Windows.Media.Animation.DoubleAnimation(0, 1, new System.Windows.Duration(TimeSpan.FromSeconds(5)), FillBehavior.HoldEnd);
            transition.AccelerationRatio = 0.5;
            transition.DecelerationRatio = 0.5;
            transition.Completed += TransitionCompleted;
            effect.BeginAnimation(TransitionEffects.TransitionEffect.ProgressProperty, transition);

            //Assign source elements


            VisualBrush source = new System.Windows.Media.VisualBrush();
            source.Viewbox = new Rect(0, 0, view.ActualWidth, view.ActualHeight);
            source.ViewboxUnits = BrushMappingMode.Absolute;

            effect.OldImage = source;
            view.Effect = effect;
        }
        /// <summary>
        /// On the dispatcher, it shows the blank showtime layout, adds each showtime and counts it.
        /// With more than 3, the whole list is added a second time so the scroll can run past the
        /// last entry. Example: 5 showtimes give 10 boxes and a count of 5. Any running scroll
        /// thread is then aborted and a new one started.
        /// </summary>
        public void displayShowTimes(List<ShowTimeObject> showtimelist)
        {

            this.Dispatcher.Invoke(new Action(() =>
            {
                ShowtimeCount = 0;
                showShowtimeInfo();
                foreach (ShowTimeObject showtime in showtimelist)
                {
                    addShowtime(showtime);
                    ShowtimeCount++;
                }
                if (ShowtimeCount > 3)
                    foreach (ShowTimeObject showtime in showtimelist)
                    {
                        addShowtime(showtime);
                    }
            }));
            try
            {
                if (scrollingThread != null)
                    scrollingThread.Abort();
                scrollingThread = new Thread(scroll);
                scrollingThread.Start();
            }
            catch { }

        }

        /// <summary>
        /// Applies the new left edge at once and cycles visibility so the visible window picks it
        /// up.
        /// </summary>
        public void setxpos(double xpos)
        {
            this.xpos = xpos;
            this.Left = this.xpos;
            this.Visibility = Visibility.Hidden;
            this.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Applies the new top edge the same way.
        /// </summary>
        public void setypos(double ypos)
        {
            this.ypos = ypos;
            this.Top = this.ypos;
            this.Visibility = Visibility.Hidden;
            this.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Stores the unrotated width and applies it directly. Rotation is not reapplied here.
        /// </summary>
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

        /// <summary>
        /// The title combines the id and friendly name, for example "MoviePoster | ID-3 | Lobby".
        /// </summary>
        public void setDisplayID(int displayid, string friendlyname)
        {
            this.friendlyname = friendlyname;
            this.displayid = displayid;
            Title = "MoviePoster | ID-" + displayid + " | " + friendlyname;
        }

        /// <summary>
        /// Same normal, reposition, maximize order as Window_Loaded, so a window already on screen
        /// maximizes on the monitor containing its saved position.
        /// </summary>
        public void setStartmaximized(bool startmaximized)
        {
            this.startMaximized = startmaximized;
            if (startMaximized)
            {
                //allow the window positions to load before maximizing it.
                this.WindowState = WindowState.Normal;
                this.Left = xpos;
                this.Top = ypos;
                this.WindowState = WindowState.Normal;
                this.WindowState = System.Windows.WindowState.Maximized;
                this.Visibility = Visibility.Hidden;
                this.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Stores the angle for MPlayer arguments and config reporting, then applies the layout
        /// rotation and size swap.
        /// </summary>
        void IMoviePosterView.setRotation(int rotation)
        {
            this.rotation = rotation;
            this.setRotation(this.rotation);
        }

        /// <summary>
        /// Places the window on its monitor, runs initMplayer and shows the window. Any exception
        /// is swallowed and the window stays hidden.
        /// </summary>
        public void show()
        {
            try
            {
                showOnMonitor(monitorid);
                initMplayer();
                this.Show();
            }
            catch { }
        }

        public void setAudioDevice(int audioDevice)
        {
            this.audioDevice = audioDevice;
        }

        /// <summary>
        /// CurrentDispatcher is the calling thread's own dispatcher, so the delegate runs on the
        /// caller's thread and simply returns currentPoster.
        /// </summary>
        public MoviePosterCommon.PosterDisplayObject getCurrentPoster()
        {
            PosterDisplayObject pdo = null;

            System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(new Action(() =>
            {
                pdo = currentPoster;
            }));
            return pdo;
        }

        public void showStatusMessage(string message)
        {
        }
    }
}
