/*
 * Drives one landscape poster display window. A PosterController pushes PosterDisplayObject
 * instances through InvokeDisplayUpdate, which runs UpdateUI on the dispatcher to fill the fanart,
 * header banner, ratings, logos and tagline, and then starts trailers, motion posters (mplayer for
 * video files, the web control for swf and gif) or showtime boxes. Most public entry points start
 * a short-lived thread that calls Dispatcher.Invoke, and several of them share and abort the
 * updateUIThread field. System.Timers timers drive banner cycling, fanart rotation and cursor
 * hiding, each handing its work back to the UI thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MPlayer.DotNet;
using System.Collections.Generic;
using Registration;
using System.Linq;
using System.Diagnostics;
using System.Windows.Media.Imaging;
using System.IO;
using System.Threading;
using System.Windows.Media;
using MoviePosterCommon;
using System.Windows.Media.Effects;
using TransitionEffects;  // for transition effect
using PosterUtilities;  // for nfo tools
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Timers;
using ShowtimeBox;
using System.Security.Cryptography;
using nfo = PosterUtilities.nfo_tools;
using imgutil = MoviePoster.ImageGetter;
using Awesomium.Windows.Controls;
using System.Windows.Media.Animation;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using Size = System.Windows.Size;
using Timer = System.Timers.Timer;
using Bitmap = System.Drawing.Bitmap;
using Graphics = System.Drawing.Graphics;
using RectangleF = System.Drawing.RectangleF;
using Font = System.Drawing.Font;
using xamlSpinnersWPF;
using System.Windows.Markup;


namespace MoviePoster
{
    /// <summary>
    /// Interaction logic for secondaryWindow.xaml
    /// </summary>

    public partial class SecondaryWindow : Window, IMoviePosterView
    {
        /// <summary>
        /// Native call used by showmouse to park the real cursor at the configured
        /// mouseHideX/mouseHideY screen coordinates when the window is maximized. Its return value
        /// is ignored.
        /// </summary>
        [DllImport("User32.dll")]
        private static extern bool SetCursorPos(Int32 X, Int32 Y);

        #region Properties
        /// <summary>
        /// displayid names this view in the window title, log lines, saved size and position
        /// records and the returned display config.
        /// </summary>
        public int displayid { get; set; }
        /// <summary>
        /// monitorid is an index into System.Windows.Forms.Screen.AllScreens, used by
        /// showOnMonitor. The first screen is 0.
        /// </summary>
        public int monitorid { get; set; }
        
        
        /// <summary>
        /// Only stored by setOnlyShowOnMonitor and reported back through getCurrentDisplayConfig.
        /// </summary>
        private bool onlyshowonmonitor { get; set; }
        /// <summary>
        /// xpos and ypos hold the last known window position. They are refreshed on mouse-up and on
        /// closing, and applied on load, by setxpos/setypos and by setStartmaximized.
        /// </summary>
        private double xpos { get; set; }
        private double ypos { get; set; }
        /// <summary>
        /// height and width hold the layout size. setRotation swaps them onto the window for odd
        /// quarter turns, and Window_SizeChanged overwrites them with the actual window size, which
        /// is what gets saved.
        /// </summary>
        private double height { get; set; }
        private double width { get; set; }
        
        /// <summary>
        /// Angle in degrees. It feeds both the WindowGrid layout transform and the mplayer
        /// rotate/flip arguments; only 90, 180 and 270 produce player arguments.
        /// </summary>
        private int rotation { get; set; }
        private bool startMaximized { get; set; }
        /// <summary>
        /// DirectSound device index passed to mplayer for trailers and the init clip. Motion
        /// posters use the mPlayerAudioDevice setting instead.
        /// </summary>
        private int audioDevice { get; set; }
        #endregion

        /// <summary>
        /// The constructor replaces this instance with a fresh timer, which is only wired up and
        /// started when the CycleBanner setting is on.
        /// </summary>
        private Timer headerTimer = new Timer((double)headertimeoutms);
        /// <summary>
        /// Gate checked by playTrailer. When false, trailer requests for this display are ignored.
        /// </summary>
        public bool ShowTrilersOnThisDisplay = true;
        /// <summary>
        /// When false, every hide request in showmouseThread is turned into a show, so the cursor
        /// stays visible.
        /// </summary>
        private bool allowmousehide = true;
        private PosterController controller;

        /// <summary>
        /// There are two separate player contexts. mplayer plays trailers in MPlayerWPFControl1 and
        /// mplayerposter plays looping motion posters in MPlayerWPFControlPoster, so stopping one
        /// does not close the other. Each play call replaces the instance with a new context.
        /// </summary>
        private MPlayerContext mplayer = new MPlayerContext();
        private MPlayerContext mplayerposter = new MPlayerContext();
        /// <summary>
        /// Polls the idle time. Together with TimeoutToHide, LastMouseMove and IsHidden, it decides
        /// when showmouse hides the cursor.
        /// </summary>
        private Timer mouseTimer;

        private TimeSpan TimeoutToHide;
        private DateTime LastMouseMove;
        private bool IsHidden;

        /// <summary>
        /// Remembered by minimize, so that restoring from minimized returns to Normal or Maximized
        /// as it was before.
        /// </summary>
        private WindowState previousWindowState = WindowState.Maximized;

        private displayLayout layout;

        /// <summary>
        /// Last display object handed to InvokeDisplayUpdate, returned by getCurrentPoster.
        /// </summary>
        public PosterDisplayObject currentPoster;

        /// <summary>
        /// currentThumbnail is the image in ThumbnailImage and oldThumbnail is the outgoing one in
        /// OldThumbnailImage. Every photo change moves current to old before loading the next
        /// image, so the transition effect has both to blend.
        /// </summary>
        private BitmapImage currentThumbnail = new BitmapImage();
        private BitmapImage oldThumbnail = new BitmapImage();
        /// <summary>
        /// Banner cycle period in milliseconds. It is static so the headerTimer field initializer
        /// can use it before the constructor runs.
        /// </summary>
        private static int headertimeoutms = 10000;
        /// <summary>
        /// Flips on every banner tick. When true, the next tick shows theaterHeader; when false, it
        /// shows currentHeader.
        /// </summary>
        private bool theaterHeaderOn;
        public bool ShowTriviaOnThisDisplay = true;
        public bool ShowShowtimesOnThisDisplay = true;
        /// <summary>
        /// Set false when InvokeDisplayUpdate begins and true once it has started its UI thread. It
        /// is read through isUpdateComplete.
        /// </summary>
        private bool isUpdated;
        public displayFunction function;
        public bool ShowMotionPostersOnThisDisplay = true;

        /// <summary>
        /// Fanart images cycled by posterTimer for the current poster. showNextPoster walks through
        /// it with imageIndex.
        /// </summary>
        List<System.Windows.Media.Imaging.BitmapImage> imageList = new List<BitmapImage>();

        /// <summary>
        /// Window-wide dim storyboards, rebuilt in the constructor to animate WindowGrid opacity
        /// between 1 and the fadePercent setting.
        /// </summary>
        private Storyboard fadeOutSB = new Storyboard();
        private Storyboard fadeInSB = new Storyboard();
        /// <summary>
        /// currentHeader is the movie's banner restored after each cycling tick; oldHeader is
        /// disposed when the header fade finishes.
        /// </summary>
        private BitmapImage currentHeader = new BitmapImage();
        private BitmapImage oldHeader = new BitmapImage();
        /// <summary>
        /// Banner shown on alternate ticks while cycling. It is reloaded by setThemeName for the
        /// chosen theme.
        /// </summary>
        private BitmapImage theaterHeader = new BitmapImage();


        public String themeName = "Default";
        /// <summary>
        /// Per-display visibility flags applied by applyVisualOptions and also consulted by the
        /// progress UpdateUI overload.
        /// </summary>
        public visualOptions visualOptions = new visualOptions();

        /// <summary>
        /// Shared handle for the latest status, registration, connection or poster update thread.
        /// Each new request of those kinds aborts the previous thread before replacing it, and
        /// ShowTrailerWindow, ShowMotionPosterMP and Window_Closed_1 abort it as well.
        /// </summary>
        private Thread updateUIThread;


        /// <summary>
        /// Number of distinct showtimes. scroll uses it as the wrap point even when the stack holds
        /// a duplicated second copy of the boxes.
        /// </summary>
        private  int ShowtimeCount=0;
        /// <summary>
        /// Position of the next fanart image in imageList. It is reset to 0 for every poster.
        /// </summary>
        private int imageIndex = 0;
        private Random rand = new Random();

        /// <summary>
        /// Set by UpdateUI from the display's header or user header. Banner cycling does nothing
        /// while it is Blank.
        /// </summary>
        private PosterDisplayHeader headerStatus = PosterDisplayHeader.Blank;
        /// <summary>
        /// Trailer URL of the current display, used by the T key, the trailer icon and
        /// showTrailerForCurrent.
        /// </summary>
        private String previewUrl;
        /// <summary>
        /// Motion poster path of the current display, checked again by showCurrentMotionPoster.
        /// </summary>
        private String motionPosterPath;

        private bool _useOrder = true;
        /// <summary>
        /// Only set by mplayer_EndOfStream. Until a trailer context has reached end of stream once,
        /// stopTrailer does nothing.
        /// </summary>
        private bool mplayerInitialized;

        /// <summary>
        /// Deep copy of taglineText, made in the constructor by saving it to XAML and parsing it
        /// back.
        /// </summary>
        private TextBlock tagorig;

        /// <summary>
        /// One status icon per plugin id, so repeated connection events update the same Image
        /// instead of adding new ones.
        /// </summary>
        private Dictionary<string, Image> pluginicons = new Dictionary<string, Image>();

        /// <summary>
        /// Trailer volume from 0 to 100. The keypad keys change it in steps of 5, and it is passed
        /// as the -volume argument whenever a player starts.
        /// </summary>
        private int volume;

        /// <summary>
        /// File name of the display most recently sent, returned by current().
        /// </summary>
        private string currentlyPlayingFile;
        private int _nextEffect;
        private int _usedTimes;
        /// <summary>
        /// Drives fanart rotation. UpdateUI stops it and replaces it with a new instance for every
        /// poster.
        /// </summary>
        private Timer posterTimer = new Timer();
        /// <summary>
        /// Cleared by animateScrollViewerHeight. While it is false, later calls leave the
        /// animation's From and To unset.
        /// </summary>
        private bool _scrollerReady = true;
        /// <summary>
        /// Background thread running scroll. displayShowTimes starts a new one only when none is
        /// alive.
        /// </summary>
        private Thread showtimeScrollThread;
        
        #region Main


        /// <summary>
        /// Builds the view around a controller. It sets fonts, colours, fade storyboards and timers
        /// from the application settings, wires drag handlers, subscribes to the controller's
        /// events, and finishes by sending the theater info poster. isUpdated only becomes true at
        /// the very end, after that first update has been started.
        /// </summary>
        public SecondaryWindow(PosterController con)
        {
            //create new bitmapchache so we can dispose of it properly when we are done.
            currentThumbnail.CacheOption = BitmapCacheOption.None;
            oldThumbnail.CacheOption = BitmapCacheOption.None;
            currentHeader.CacheOption = BitmapCacheOption.None;
            oldHeader.CacheOption = BitmapCacheOption.None;
            


            PosterController.LogWriter.WriteLine("Init Landscape Layout");
            isUpdated = false;
            InitializeComponent();

            registrationStatusText.Text = "";
            this.Visibility = Visibility.Hidden;
            // Goes through the abort-and-replace helper thread, so the registration text is
            // cleared again once the dispatcher gets to it.
            updateRegistrationStatus("");



            volume = 100;
            ControlsGrid.Visibility = Visibility.Hidden;
            tagorig = XamlReader.Parse(XamlWriter.Save(taglineText)) as TextBlock;
            allowmousehide = true;
            
            //Set Up Fade Storybaords
            try
            {
                // Worked example: fadePercent 0.3 and fadeTimeSecs 2 take WindowGrid opacity from
                // 1 down to 0.3 over two seconds; fadeIn runs the same range back up. A setting
                // that fails to convert is only printed to the console, leaving whichever
                // storyboards were already built.
                fadeOutSB = new Storyboard();

                DoubleAnimation daFadeOut = new DoubleAnimation();
                daFadeOut.Duration = new Duration(TimeSpan.FromSeconds(Properties.Settings.Default.fadeTimeSecs));

                daFadeOut.From = 1;
                daFadeOut.To = Convert.ToDouble(Properties.Settings.Default.fadePercent);
                Storyboard.SetTargetName(daFadeOut, WindowGrid.Name);
                Storyboard.SetTargetProperty(daFadeOut, new PropertyPath(Grid.OpacityProperty));
                fadeOutSB.Children.Add(daFadeOut);


                fadeInSB = new Storyboard();
                DoubleAnimation daFadeIn = new DoubleAnimation();
                daFadeIn.Duration = new Duration(TimeSpan.FromSeconds(Properties.Settings.Default.fadeTimeSecs));

                daFadeIn.From = Convert.ToDouble(Properties.Settings.Default.fadePercent);
                daFadeIn.To = 1;
                Storyboard.SetTargetName(daFadeIn, WindowGrid.Name);
                Storyboard.SetTargetProperty(daFadeIn, new PropertyPath(Grid.OpacityProperty));
                fadeInSB.Children.Add(daFadeIn);


            }
            catch (Exception e)
            {
                Console.WriteLine("Error setting fade duration: " + e.Message);
            }

            theaterHeaderOn = false;
            // Loaded with the default theme name. setThemeName reloads it once the real theme is
            // known.
            theaterHeader = imgutil.getHeaderImage(PosterDisplayHeader.NotPlaying, themeName, "");

            // The initial plugin icon strip visibility comes from ShowConnectionStatus;
            // applyVisualOptions later overrides it with showpluginstatus.
            if (Properties.Settings.Default.ShowConnectionStatus)
            {
                ConnectionStatusGrid.Visibility = Visibility.Visible;
            }

            else
            {
                ConnectionStatusGrid.Visibility = Visibility.Hidden;
            }

            #region MainImageEvents

            // Pressing on the poster, the old poster, the showtime stack or the scroll area drags
            // the whole window. DragMove throws when the left button is not down, so those
            // exceptions are swallowed.
            ThumbnailImage.MouseDown += (a, b) =>
            {
                try
                {
                    this.DragMove();
                }

                catch (Exception e)
                {
                    
                }


            };

            OldThumbnailImage.MouseDown += (a, b) =>
            {
                try
                {
                    this.DragMove();
                }
                catch (Exception e)
                {
                    
                }

            };

            showtimeStack.MouseDown += (a, b) =>
            {
                try
                {
                    this.DragMove();
                }

                catch (Exception e)
                {
                    
                }


            };

            ShowtimeScroll.MouseDown += (a, b) =>
            {
                try
                {
                    this.DragMove();
                }

                catch (Exception e)
                {
                    
                }


            };
            ShowtimeScroll.MouseDown += (a, b) =>
            {
                try
                {
                    this.DragMove();
                }

                catch (Exception e)
                {
                    
                }


            };
            #endregion
            TrailerImage.Visibility = Visibility.Hidden;


            // Raises the trailer icon above its sibling elements so it stays on top of the poster
            // images.
            FrameworkElementExt.BringToFront(TrailerImage);

            MPlayerWPFControlgrid.Visibility = Visibility.Hidden;
            startTimeHeaderText.Visibility = Visibility.Hidden;
            endTimeHeaderText.Visibility = Visibility.Hidden;
            progressbar.Visibility = Visibility.Hidden;
            TimeTextBlock.Text = "";
            totalTimeTextBlock.Text = "";
            // Background image comes from the theme, which is still "Default" at this point.
            backgroundImage.Source = imgutil.getBackgroundImage(themeName);
            try
            {
                string defaulttexthex = "#FFFFFF";
                string defaultTimeTexthex = "#A9A9A9";
                string defaultClockHex = "#FFFFFF";
                // A colour setting replaces its default only when longer than three characters, so
                // an empty setting keeps "#FFFFFF". If ConvertFromString throws on an unparsable
                // value, the outer catch skips every font and colour assignment that follows.
                if (Properties.Settings.Default.TextColorHex.Length > 3)
                {
                    defaulttexthex = Properties.Settings.Default.TextColorHex;
                }

                if (Properties.Settings.Default.timeClockColor.Length > 3)
                {
                    defaultClockHex = Properties.Settings.Default.timeClockColor;
                }

                if (Properties.Settings.Default.timeTextColor.Length > 3)
                {
                    defaultTimeTexthex = Properties.Settings.Default.timeTextColor;
                }

                Brush defaultBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(defaulttexthex));
                Brush defaultTimeBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(defaultTimeTexthex));
                Brush defaultClockBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(defaultClockHex));

                // A font that cannot be built stops the remaining font assignments but not the
                // colour assignments below.
                try
                {
                    totalTimeTextBlock.FontFamily = new System.Windows.Media.FontFamily(Properties.Settings.Default.timeClockFont);
                    taglineText.FontFamily = new System.Windows.Media.FontFamily(Properties.Settings.Default.textFont);
                    statusMessageText.FontFamily = new System.Windows.Media.FontFamily(Properties.Settings.Default.textFont);
                    TimeTextBlock.FontFamily = new System.Windows.Media.FontFamily(Properties.Settings.Default.timeClockFont);
                    startTimeHeaderText.FontFamily = new System.Windows.Media.FontFamily(Properties.Settings.Default.timeTextFont);
                    endTimeHeaderText.FontFamily = new System.Windows.Media.FontFamily(Properties.Settings.Default.timeTextFont);

                }

                catch
                {
                    
                }
               
                totalTimeTextBlock.Foreground = defaultClockBrush;
                TimeTextBlock.Foreground = defaultClockBrush;

                startTimeHeaderText.Foreground = defaultTimeBrush;
                endTimeHeaderText.Foreground = defaultTimeBrush;

                taglineText.Foreground = defaultBrush;
                statusMessageText.Foreground = defaultBrush;
            }

            catch
            {
                
            }


            

            MouseMove += Form1_MouseMove;
            // Worked example: with a 5 second idle limit and a 50 second poll, the cursor hides on
            // the first tick that finds at least 5 seconds without movement, which is somewhere
            // between about 5 and 55 seconds after the last move.
            TimeoutToHide = TimeSpan.FromSeconds(5); //Time to wait (in seconds) the mouse to be idle before hide the control
            mouseTimer = new Timer();
            mouseTimer.Interval = 50000; //Timer interval (in milliseconds)
            mouseTimer.Elapsed += mouseTimer_Elapsed;
            mouseTimer.Start();

            

            headerTimer = new Timer();
            // Banner cycling only runs when CycleBanner is set. Otherwise the timer exists but is
            // never started.
            if (Properties.Settings.Default.CycleBanner)
            {
                headerTimer.Interval = headertimeoutms; //headercycle time in milliseconds
                headerTimer.Elapsed += headerTimer_Elapsed;
                headerTimer.Start();
            }

            
            
            // Main window events
            controller = con;
            // The download spinner follows gettingNewPosters and newPostersReady, and the plugin
            // icons follow the connection status event.
            controller.gettingNewPosters += controller_gettingNewPosters;
            controller.newPostersReady += controller_newPostersReady;
            controller.xbmcConnectionStatusChanged += controller_xbmcConnectionStatusChanged;

            this.Visibility = Visibility.Hidden;
            this.Visibility = Visibility.Visible;



            // The theater logo is the first content shown, before any controller data arrives.
            showTheaterInfo();
            
            isUpdated = true;

            new ShrinkTransitionEffect();

        }

        #endregion



        /// <summary>
        /// Runs on a timer thread every headertimeoutms, 10 seconds. tempBannerImage keeps the
        /// movie banner because changeHeaderImage overwrites currentHeader, and restoring it
        /// afterwards means the display alternates: with the flag false a tick shows currentHeader
        /// and sets the flag, and the next tick shows theaterHeader and clears it. Nothing changes
        /// while headerStatus is Blank.
        /// </summary>
        private void headerTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            //rotate banners if needed
            BitmapImage tempBannerImage = currentHeader;
            
            
            PosterDisplayHeader neededHeader = this.headerStatus;

            if (neededHeader != PosterDisplayHeader.Blank)
            {
                if (theaterHeaderOn == true)
                {
                    changeHeaderImage(theaterHeader);
                }

                else
                {
                    changeHeaderImage(currentHeader);
                }

                currentHeader = tempBannerImage;
                theaterHeaderOn = !theaterHeaderOn;
            }
        }

        #region storyboardFadeOut
        /// <summary>
        /// Plays the window resource keyed "fadeOut" on this window, used to hide MetadataGrid
        /// while UpdateUI refills it. A missing key, a wrong resource type or a call from a non-UI
        /// thread throws, and that is only logged.
        /// </summary>
        public void FadeOut(object sender, RoutedEventArgs e)
        {
            try
            {
                Storyboard sb = (Storyboard)this.FindResource("fadeOut");
                sb.Begin(this);
            }

            catch
            {
                PosterController.LogWriter.WriteLine("Error on FadeOut");
            }

        }
        #endregion

        #region storyboardFadeIn
        /// <summary>
        /// Counterpart of FadeOut using the "fadeIn" resource, run at the end of UpdateUI.
        /// </summary>
        public void FadeIn(object sender, RoutedEventArgs e)
        {
            try
            {
                Storyboard sb = (Storyboard)this.FindResource("fadeIn");
                sb.Begin(this);
            }

            catch
            {
                PosterController.LogWriter.WriteLine("Error on FadeIn");
            }

        }
        #endregion

        #region storyboardFadeOut
        /// <summary>
        /// Plays the constructor-built dim storyboard, whose target is resolved by WindowGrid's
        /// name in this window's name scope. UpdateUI uses it once per stretch of NowPlaying
        /// posters; errors are swallowed.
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
        #endregion

        #region storyboardFadeIn
        /// <summary>
        /// Restores WindowGrid from the fadePercent level to full opacity.
        /// </summary>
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
        #endregion

        #region ApplyTransitionEffect
        /// <summary>
        /// Blends OldThumbnailImage into ThumbnailImage with a shader transition over two seconds.
        /// The given transition is used when not null; otherwise a random member of
        /// Transitions.active is used. Any failure is logged and leaves the image without an
        /// effect.
        /// </summary>
        private void ApplyTransitionEffect(TransitionEffect transition)
        {
            try
            {
                // The random pick is made even when a transition is passed in. With an empty
                // active list, rand.Next(0) returns 0 and the indexer throws, so the catch logs it
                // and no effect is applied at all.
                TransitionEffect effect = Transitions.active[rand.Next(Transitions.active.Count)];

                if (transition != null)
                {
                    effect = transition;
                }

                Console.WriteLine("Using Transition Effect: " + effect.Name);

                // Randomised effects get a fresh seed, so their pattern differs from one change to
                // the next.
                RandomizedTransitionEffect random = effect as RandomizedTransitionEffect;
                if (random != null)
                    random.RandomSeed = rand.NextDouble();

                // ***** SETUP AND INVOKE ANIMATION *************************************************
                DoubleAnimation animation = new DoubleAnimation(  // Create the desired animation
                        0, 1,
                        new Duration(TimeSpan.FromSeconds(2)),
                        FillBehavior.HoldEnd);


                // With acceleration and deceleration both at 0.5, progress eases in for the first
                // second and eases out for the second.
                animation.AccelerationRatio = 0.5;
                animation.DecelerationRatio = 0.5;

                // When progress reaches 1, TransitionCompleted removes the effect and blanks
                // OldThumbnailImage.
                animation.Completed += TransitionCompleted;

                effect.BeginAnimation(TransitionEffect.ProgressProperty, animation);
                // *** IMPORTANT: ONLY REFERENCE EFFECTS WITHIN THE LAMBDAS  ***
                // *** IF YOU USE VARIABLES YOU WILL ENCOUNTER WEIRDNESS!!!  ***

                // **** SET THE TRANSITION EFFECT FROM OLD TO NEW ***********************************
                var oldImageBrush = new VisualBrush(OldThumbnailImage);
                // The VisualBrush renders OldThumbnailImage as the outgoing picture. An absolute
                // viewbox sized to its ActualWidth and ActualHeight maps it one to one, so an
                // image that has not been laid out yet gives an empty viewbox.
                oldImageBrush.Viewbox = new Rect(0, 0, OldThumbnailImage.ActualWidth, OldThumbnailImage.ActualHeight);
                oldImageBrush.ViewboxUnits = BrushMappingMode.Absolute;

                effect.OldImage = oldImageBrush;
                // The effect goes on ThumbnailImage, which already holds the new image, so
                // progress 0 shows the old picture and 1 shows the new one.
                ThumbnailImage.Effect = effect;
            }
            catch (Exception e)
            {
                PosterController.LogWriter.WriteLine("Error in apply transition effect: " + e.Message);
            }
        }
        #endregion

        //Transition clean-up
        #region TransitionCompleted
        private void TransitionCompleted(object sender, EventArgs e)
        {
            // Also runs when a showtime box fade finishes, since applyShowtimesTransition hooks
            // the same handler; in that case it still resets the thumbnail images.
            ThumbnailImage.Effect = null;
            OldThumbnailImage.Source = new BitmapImage();
        }
        #endregion

        #region HeaderTransitionCompleted
        /// <summary>
        /// First half of a two-stage header fade: effect progress on StatusImage runs from 1 to 0
        /// over two seconds, then HeaderTransitionCompleted starts the second half. The brush
        /// captures StatusImage itself, but its viewbox size comes from OldStatusImage.
        /// </summary>
        private void ApplyHeaderTransitionEffect()
        {
            TransitionEffect effect = new FadeTransitionEffect();
            PosterController.LogWriter.WriteLine("Using Header Transition Effect: " + effect.Name);

            // ***** SETUP AND INVOKE ANIMATION *************************************************
            DoubleAnimation animation = new DoubleAnimation(  // Create the desired animation
                    1, 0,
                    new Duration(TimeSpan.FromSeconds(2)),
                    FillBehavior.HoldEnd);
            animation.AccelerationRatio = 0.5;
            animation.DecelerationRatio = 0.5;
            // *** IMPORTANT: ONLY REFERENCE EFFECTS WITHIN THE LAMBDAS  ***
            // *** IF YOU USE VARIABLES YOU WILL ENCOUNTER WEIRDNESS!!!  ***
            // **** SET THE TRANSITION EFFECT FROM OLD TO NEW ***********************************
            var oldBannerImageBrush = new VisualBrush(StatusImage);
            oldBannerImageBrush.Viewbox = new Rect(0, 0, OldStatusImage.ActualWidth, OldStatusImage.ActualHeight);
            oldBannerImageBrush.ViewboxUnits = BrushMappingMode.Absolute;
            effect.OldImage = oldBannerImageBrush;
            StatusImage.Effect = effect;
            animation.Completed += HeaderTransitionCompleted;
            effect.BeginAnimation(TransitionEffect.ProgressProperty, animation);
        }
        #endregion

        #region HeaderTransitionCompleted
        /// <summary>
        /// Second stage: clears the first effect, drops OldStatusImage, disposes oldHeader through
        /// ImageGetter, and fades StatusImage back in with a new effect from 0 to 1 over two
        /// seconds. No completion handler is attached here, so that effect stays on StatusImage,
        /// held at full progress.
        /// </summary>
        private void HeaderTransitionCompleted(object sender, EventArgs e)
        {
            TransitionEffect effect = new FadeTransitionEffect();
            StatusImage.Effect = null;
            OldStatusImage.Source = null;
            ImageGetter.DisposeImage(this.oldHeader);

            // ***** SETUP AND INVOKE ANIMATION *************************************************
            DoubleAnimation animation = new DoubleAnimation(  // Create the desired animation
                    0, 1,
                    new Duration(TimeSpan.FromSeconds(2)),
                    FillBehavior.HoldEnd);
            animation.AccelerationRatio = 0.5;
            animation.DecelerationRatio = 0.5;
            // *** IMPORTANT: ONLY REFERENCE EFFECTS WITHIN THE LAMBDAS  ***
            // *** IF YOU USE VARIABLES YOU WILL ENCOUNTER WEIRDNESS!!!  ***

            // **** SET THE TRANSITION EFFECT FROM OLD TO NEW ***********************************
            var oldBannerImageBrush = new VisualBrush(StatusImage);
            oldBannerImageBrush.Viewbox = new Rect(0, 0, StatusImage.ActualWidth, StatusImage.ActualHeight);
            oldBannerImageBrush.ViewboxUnits = BrushMappingMode.Absolute;
            effect.OldImage = oldBannerImageBrush;

            StatusImage.Effect = effect;
            effect.BeginAnimation(TransitionEffect.ProgressProperty, animation);
        }
        #endregion

        //rotate banners if needed
        #region ChangeBanner
        private void ChangeHeader()
        {
            // Puts currentHeader and oldHeader into their Image controls and then runs the
            // two-stage header fade. Nothing happens while currentHeader is null, and errors are
            // logged.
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
        #endregion

        //rotate thumbnail and fanart if needed
        #region ChangePhoto
        private void ChangePhoto(bool applyTransitionEffect, TransitionEffect transition)
        {
            // With applyTransitionEffect set, SwapChildren writes the current and old thumbnails
            // into their Image controls and ApplyTransitionEffect blends them. Without it, the
            // images are only swapped through the dispatcher. Nothing happens while
            // currentThumbnail is null.
            try
            {
                if (currentThumbnail != null)
                {
                    if (applyTransitionEffect)
                    {
                        SwapChildren();
                        ApplyTransitionEffect(transition);
                    }
                    else
                    {
                        // just update the display
                        Application.Current.Dispatcher.Invoke(new Action(() => { ThumbnailImage.Source = currentThumbnail; }));
                        Application.Current.Dispatcher.Invoke(new Action(() => { OldThumbnailImage.Source = oldThumbnail; }));
                    }
                }
            }
            catch (Exception e)
            {
                PosterController.LogWriter.WriteLine("Error changePhoto: " + e.Message);
            }
        }
        #endregion

        /// <summary>
        /// Each assignment is its own Invoke onto the application dispatcher. The old banner's
        /// effect is cleared so that only StatusImage carries a transition.
        /// </summary>
        private void SwapHeaderImages()
        {
            Application.Current.Dispatcher.Invoke(new Action(() => { StatusImage.Source = currentHeader; }));
            Application.Current.Dispatcher.Invoke(new Action(() => { OldStatusImage.Source = oldHeader; }));
            Application.Current.Dispatcher.Invoke(new Action(() => { OldStatusImage.Effect = null; }));

        }

        #region SwapChildren

        //swaps old and current child images
        private void SwapChildren()
        {
            // Same pattern for the poster images. OldThumbnailImage must carry no effect because
            // it is the source of the brush in ApplyTransitionEffect.
            try
            {
                Application.Current.Dispatcher.Invoke(new Action(() => { ThumbnailImage.Source = currentThumbnail; }));
                Application.Current.Dispatcher.Invoke(new Action(() => { OldThumbnailImage.Source = oldThumbnail; }));
                Application.Current.Dispatcher.Invoke(new Action(() => { OldThumbnailImage.Effect = null; }));
            }
            catch (Exception e)
            {
                PosterController.LogWriter.WriteLine("Error in swap Children: " + e.Message);
            }

        }

        #endregion

        /// <summary>
        /// Moves the window's top-left corner to the chosen screen; for example, 1 selects the
        /// second entry of Screen.AllScreens. With startMaximized, the Normal-then-Maximized step
        /// maximizes it on that screen. An index past the last screen throws, which is logged and
        /// closes this window.
        /// </summary>
        public void showOnMonitor(int showOnMonitor)
        {
            try
            {
                System.Windows.Forms.Screen[] sc;
                sc = System.Windows.Forms.Screen.AllScreens;
                this.Left = sc[showOnMonitor].Bounds.Left;
                this.Top = sc[showOnMonitor].Bounds.Top;

                if (startMaximized)
                {
                    WindowState = System.Windows.WindowState.Normal;
                    WindowState = System.Windows.WindowState.Maximized;
                }
            }
            catch (Exception e)
            {
                PosterController.LogWriter.WriteLine("Error starting displayID-" + displayid + " on screen " + showOnMonitor + ". Closing window.");
                Close();
            }
            

        }

        #region event handlers

        /// <summary>
        /// Handles a plugin connection event on the UI thread. It fetches or creates the plugin's
        /// icon, shows the icon image carried by the event, and sets the tooltip to the host
        /// properties (empty text when those are null) or to "No Connection". Event args of any
        /// other type fail the cast, and that is printed.
        /// </summary>
        private void controller_xbmcConnectionStatusChanged(object sender, EventArgs e)
        {
            try
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    Image icon = getNextIconPosition(((MediaPlayerInterface.connectionStatusEventArgs)e).pluginID);

                    icon.Source = ImageGetter.GetBitmapFromImage(((MediaPlayerInterface.connectionStatusEventArgs)e).icon);
                    if (((MediaPlayerInterface.connectionStatusEventArgs)e).isConnected)
                    {
                        icon.ToolTip = ((MediaPlayerInterface.connectionStatusEventArgs)e).connectedHostProperties != null ? ((MediaPlayerInterface.connectionStatusEventArgs)e).connectedHostProperties : "";
                    }
                    else
                    {
                        icon.ToolTip = "No Connection";
                    }
                }
                    ));

            }
            catch(Exception x)
            {
                Console.WriteLine("error setting plugin icon: " + x.Message);
            }
        }

        /// <summary>
        /// Returns the cached icon for id after docking it right again. A new id gets a 16 by 19
        /// placeholder icon and a spacer image 0.1 wide, both docked right in ConnectionStatusGrid,
        /// so each plugin adds two children; the caller then replaces the placeholder source.
        /// </summary>
        private Image getNextIconPosition(string id)
        {
            Image icon;
            if (pluginicons.ContainsKey(id))
            {
                icon = pluginicons[id];
                DockPanel.SetDock(icon, Dock.Right);
            }

            else
            {
                icon = new Image();

                icon.Height = 16;
                icon.Width = 19;
                icon.HorizontalAlignment = HorizontalAlignment.Right;
                icon.VerticalAlignment = VerticalAlignment.Bottom;
                Uri u1 = new Uri("/MoviePoster;component/Images/icon-generic-connected.png", UriKind.Relative);
                icon.Source = new BitmapImage(u1);
                ConnectionStatusGrid.Children.Add(icon);
                DockPanel.SetDock(icon, Dock.Right);

                //space inbetween icons

                Image spacerIcon = new Image();

                spacerIcon.Height = 10;
                spacerIcon.Width = .1;
                ConnectionStatusGrid.Children.Add(spacerIcon);
                DockPanel.SetDock(spacerIcon, Dock.Right);
                ConnectionStatusGrid.InvalidateVisual();
                pluginicons.Add(id, icon);
            }

            return icon;
        }

        /// <summary>
        /// Both controller handlers only toggle the download spinner, through the helper-thread
        /// path.
        /// </summary>
        private void controller_newPostersReady(object sender, EventArgs e)
        {
            updateDownloadStatus(false);
        }

        private void controller_gettingNewPosters(object sender, EventArgs e)
        {
            updateDownloadStatus(true);
        }
        #endregion

        #region mousehidecontrols
        /// <summary>
        /// Records the time of every move; a hidden cursor reappears at once.
        /// </summary>
        private void Form1_MouseMove(object sender, MouseEventArgs e)
        {

            LastMouseMove = System.DateTime.Now;

            if (IsHidden)
                showmouseThread(true);
        }

        /// <summary>
        /// Check the mouse position, if the mouse is idle hide the cursor
        /// </summary>
        private void mouseTimer_Elapsed(object sender, EventArgs e)
        {
            // Runs on a timer thread. The first check hides the cursor after the idle limit. The
            // second hides it on every tick while the motion poster grid is visible, regardless of
            // idle time, as long as hiding is allowed.
            if (System.DateTime.Now - LastMouseMove >= TimeoutToHide && !IsHidden && allowmousehide)
                showmouseThread(false);

            if (mplayerpostergrid.Visibility == Visibility.Visible && allowmousehide)
            {
                showmouseThread(false);
            }


        }

        /// <summary>
        /// Puts showmouse onto the UI thread through a helper thread. When hiding is not allowed,
        /// the request is turned into show, so this call can only ever reveal the cursor in that
        /// state.
        /// </summary>
        private void showmouseThread(bool show)
        {
            try
            {
                Thread thrd = new Thread(new ThreadStart(() =>
                {
                    object[] args = new object[1];
                    if (!allowmousehide)
                    {
                        show = true;
                    }

                    args[0] = show;
                    Dispatcher.Invoke(new Action<bool>(showmouse), args);
                }));
                thrd.Name = "ShowMouseThread";
                thrd.Start();

            }
            catch
            {

            }
        }

        /// <summary>
        /// Must run on the UI thread. It sets or clears the application-wide cursor override and
        /// records IsHidden. Then, when maximized and allowMousemoveHide is on, it jumps the real
        /// cursor to the configured position; this happens on both show and hide.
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

            if (this.WindowState == WindowState.Maximized && Properties.Settings.Default.allowMousemoveHide)
            {
                SetCursorPos(Properties.Settings.Default.mouseHideX, Properties.Settings.Default.mouseHideY);
            }
                        
            Mouse.UpdateCursor();
        }

        #endregion

        #region AllowUIToupdate
        /// <summary>
        /// Pushes a nested dispatcher frame that ends when a Render-priority callback runs, so
        /// queued work at Render priority or higher is processed before the call returns. It must
        /// be called on a thread with a running dispatcher.
        /// </summary>
        private void AllowUIToUpdate()
        {
            //invoke has performance penalty, should only be used against infrequent operations like system time clock update
            try
            {
                DispatcherFrame frame = new DispatcherFrame();
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Render, new DispatcherOperationCallback(delegate(object parameter)
                {
                    frame.Continue = false;
                    return null;
                }
                ), null);
                Dispatcher.PushFrame(frame);
            }
            catch (Exception e)
            {
                PosterController.LogWriter.WriteLine("Error in AllowUItoUpdate: " + e.Message);
            }
        }
        #endregion

        #region UpdateUI

        #region threadable UI updates

        /// <summary>
        /// Helpers of this shape start a named thread whose only job is a blocking
        /// Dispatcher.Invoke of the UI method. The caller returns at once and the change lands
        /// later on the UI thread, so callers must not expect the controls to have changed when the
        /// call returns. None of them awaits anything.
        /// </summary>
        private async void ShowTrailerWindowThread(bool show)
        {
            Thread thrd = new Thread(new ThreadStart(() =>
            {
                object[] args = new object[1];
                args[0] = show;
                Dispatcher.Invoke(new Action<bool>(ShowTrailerWindow), args);
            }));
            thrd.Name = "UpdateUI trailer window visibility";
            try
            {
                thrd.Start();
            }
            catch { }


        }

        /// <summary>
        /// Same pattern for the mplayer motion poster grid.
        /// </summary>
        private async void ShowMotionPosterMPThread(bool show)
        {
            Thread thrd = new Thread(new ThreadStart(() =>
            {
                object[] args = new object[1];
                args[0] = show;
                Dispatcher.Invoke(new Action<bool>(ShowMotionPosterMP), args);
            }));
            thrd.Name = "UpdateUI trailer window visibility";
            try
            {
                thrd.Start();
            }
            catch { }


        }

        /// <summary>
        /// Same pattern for the web-control motion poster.
        /// </summary>
        private async void ShowMotionPosterWBThread(bool show)
        {
            Thread thrd = new Thread(new ThreadStart(() =>
            {
                object[] args = new object[1];
                args[0] = show;
                Dispatcher.Invoke(new Action<bool>(ShowMotionPosterWB), args);
            }));
            thrd.Name = "UpdateUI trailer window visibility";
            try
            {
                thrd.Start();
            }
            catch { }


        }

        /// <summary>
        /// Code to Threads UpdateConnectionStatus to keep from slowing main gui
        /// </summary>
        public async void updateConnectionStatus(System.Net.IPAddress ip, bool tcpConnected, string HostProperties)
        {
            // Aborts any running updateUIThread before starting a new one, so a newer connection,
            // registration, status or poster update replaces an older one still waiting. With a
            // null field, the abort throws and is ignored.
            try
            {
                this.updateUIThread.Abort();
            }

            catch
            {
                
            }

            try
            {
                ThreadStart threadDelegate = new ThreadStart(() =>
            {
                // Two values matched by position to UpdateUI(bool, string); the Action type picks
                // that overload.
                object[] args = new object[2];
                args[0] = tcpConnected;
                args[1] = HostProperties;

                Dispatcher.Invoke(new Action<bool, string>(UpdateUI), args);
            });


                updateUIThread = new Thread(threadDelegate);
                updateUIThread.Name = "UpdateUI Connection Status";
                updateUIThread.Start();
            }
            
            catch {}
            
        }

        /// <summary>
        /// Code to Threads UpdateRegistrationStatus to keep from slowing main gui
        /// </summary>
        public async void updateRegistrationStatus(string registrationText)
        {
            // Same abort-then-replace scheme for the registration text. The constructor uses it to
            // blank the text.
            try
            {
                this.updateUIThread.Abort();
            }

            catch
            {
                
            }

            try
            {
                ThreadStart threadDelegate = new ThreadStart(() =>
            {
                object[] args = new object[1];
                args[0] = registrationText;

                Dispatcher.Invoke(new Action<string>(UpdateUIRegistrationtext), args);
            });

                
                updateUIThread = new Thread(threadDelegate);
                updateUIThread.Name = "UpdateUI Registration Status";
                updateUIThread.Start();

            }

            catch {}
}

        /// <summary>
        /// Code to Threads UpdateStatusMessage to keep from slowing main gui
        /// </summary>
        public async void updateStatusMessage(string statusText)
        {
            // Same scheme for statusMessageText, reached through showStatusMessage.
            try
            {
                this.updateUIThread.Abort();
            }

            catch
            {
                
            }

            try
            {
                ThreadStart threadDelegate = new ThreadStart(() =>
            {
                object[] args = new object[1];
                args[0] = statusText;

                Dispatcher.Invoke(new Action<string>(UpdateUIStatustext), args);
            });


                updateUIThread = new Thread(threadDelegate);
                updateUIThread.Name = "UpdateUI Status Message";
                updateUIThread.Start();
            }
            catch
            {
                
            }

        }

        /// <summary>
        /// Code to Threads UpdateLoadingStatus to keep from slowing main gui
        /// </summary>
        public async void updateLoadingStatus(bool isLoading)
        {
            // Loading spinner requests get their own thread each and are never aborted, unlike
            // those stored in updateUIThread.
            try
            {
                Thread thrd = new Thread(new ThreadStart(() =>
            {
                object[] args = new object[1];
                args[0] = isLoading;

                Dispatcher.Invoke(new Action<bool>(showLoadingSpinner), args);
            }));
                thrd.Name = "UpdateUI loading spinner";
                thrd.Start();
            }

            catch
            {


            }

        }

        /// <summary>
        /// Applies a height computed by a PlayBackStarted handler to the given viewport through
        /// setVideoHeight on the UI thread.
        /// </summary>
        public async void UpdateVideoHeight(mPlayerWPFViewPort view, int height)
        {
            try
            {
                Thread thrd = new Thread(new ThreadStart(() =>
            {
                object[] args = new object[2];
                args[0] = view;
                args[1] = height;

                Dispatcher.Invoke(new Action<mPlayerWPFViewPort, int>(setVideoHeight), args);
            }));
                thrd.Name = "UpdateUI postervideoheight";
                thrd.Start();
            }

            catch
            {


            }

        }

        /// <summary>
        /// Code to Threads UpdateDownloadStatus to keep from slowing main gui
        /// </summary>
        public async void updateDownloadStatus(bool isLoading)
        {
            // Download spinner requests, same unaborted pattern as the loading spinner.
            try
            {
                Thread thrd = new Thread(new ThreadStart(() =>
            {
                object[] args = new object[1];
                args[0] = isLoading;

                Dispatcher.Invoke(new Action<bool>(showDownloadSpinner), args);
            }));
                thrd.Name = "UpdateUI downloading spinner";
                thrd.Start();
            }

            catch
            {


            }

        }

        /// <summary>
        /// Progress and time updates for the playing item go to the four-argument UpdateUI. A
        /// failure to start the thread is logged rather than swallowed.
        /// </summary>
        public void updateTimeDelegate(double progress, string startTime, string endTime, bool visible)
        {
            Thread thrd = new Thread(new ThreadStart(() => 
            {
                object[] args = new object[4];
                args[0] = progress;
                args[1] = startTime;
                args[2] = endTime;
                args[3] = visible;
                Dispatcher.Invoke(new Action<double, string, string, bool>(UpdateUI), args);
            }));
            thrd.Name = "UpdateUI time progress";

            try
            {
                thrd.Start();
            }

            catch(Exception e)
            {
                PosterController.LogWriter.WriteLine("Error in updateTimeDelegate - " + e.Message);
            }
            
        }
        #endregion

        #region ShowTrailerWindow
        /// <summary>
        /// Runs on the UI thread after aborting whatever updateUIThread holds. Showing the trailer
        /// grid pauses the controller's rotation and hiding it resumes rotation, so posters do not
        /// advance under a running trailer.
        /// </summary>
        private void ShowTrailerWindow(bool show)
        {
            try
            {
                updateUIThread.Abort();
            }
            catch
            {
                 
            }


            if (show)
            {
                MPlayerWPFControlgrid.Visibility = Visibility.Visible;
                controller.tPause();

            }
            else
            {
                MPlayerWPFControlgrid.Visibility = Visibility.Hidden;
                controller.tUnpause();
            }
        }
        #endregion

        #region ShowMotionPosterWindow
        /// <summary>
        /// Showing the motion poster grid also requests that the cursor be hidden.
        /// </summary>
        private void ShowMotionPosterMP(bool show)
        {
            try
            {
                updateUIThread.Abort();
            }
            catch
            {
                 
            }


            if (show)
            {
                mplayerpostergrid.Visibility = Visibility.Visible;
                showmouseThread(false);

            }
            else
            {
                mplayerpostergrid.Visibility = Visibility.Hidden;
            }
        }
        #endregion

        /// <summary>
        /// The false branch loads "." and hides the web control. The true branch only makes it
        /// visible; its Source is set elsewhere.
        /// </summary>
        private void ShowMotionPosterWB(bool show)
        {
            try
            {
                switch (show)
                {
                    case true:
                        MotionPosterWSC.Visibility = Visibility.Visible;

                        break;
                    case false:
                        MotionPosterWSC.LoadHTML(@".");
                        MotionPosterWSC.Visibility = Visibility.Hidden;
                        break;
                }

            }

            catch{}
            
        }
        #region UpdateUI invoked UI updates

        // invokable from ui code, must be thread managed by updateUI threads.
        #region Connection Status
        private void UpdateUI(double progress, string startTime, string EndTime, bool visible)
        {
            // Values are written only for positive progress, so 0 keeps the previous numbers. For
            // example, progress 42.5 with "0:10" and "1:40" and visible set fills the bar and both
            // time texts, and showstartendtimes then decides whether the header labels and
            // progress bar show. When not visible, the bar is reset to 0, the times are cleared
            // and everything is hidden.
            try
            {
                if (progress > 0)
                {
                progressbar.Value = progress;
                TimeTextBlock.Text = startTime;
                totalTimeTextBlock.Text = EndTime;

                }

                if (visible == true)
                {
                    if (this.visualOptions.showstartendtimes)
                    {
                        startTimeHeaderText.Visibility = Visibility.Visible;
                        endTimeHeaderText.Visibility = Visibility.Visible;
                    }

                    else
                    {
                        startTimeHeaderText.Visibility = Visibility.Hidden;
                        endTimeHeaderText.Visibility = Visibility.Hidden;
                        TimeTextBlock.Text = "";
                        totalTimeTextBlock.Text = "";

                    }

                    if (this.visualOptions.showstartendtimes)
                    {
                        progressbar.Visibility = Visibility.Visible;


                    }

                    else
                    {
                        progressbar.Visibility = Visibility.Hidden;


                    }

                }

                else
                {
                    progressbar.Value = 0;
                    TimeTextBlock.Text = "";
                    totalTimeTextBlock.Text = "";
                    startTimeHeaderText.Visibility = Visibility.Hidden;
                    endTimeHeaderText.Visibility = Visibility.Hidden;
                    progressbar.Visibility = Visibility.Hidden;
                }
            }

            catch
            {
                
            }
        }
        #endregion

        /// <summary>
        /// Shows "Connected: " followed by connectedHost, or "No Connection". It must run on the UI
        /// thread.
        /// </summary>
        public void UpdateUI(bool connectionStatus, string connectedHost)
        {
            if (connectionStatus)
            {
                connectonStatusText.Text = "Connected: " + connectedHost;
            }
            else
            {
                connectonStatusText.Text = "No Connection";
            }

        }

        #region UpdateUIRegistrationtext
        public void UpdateUIRegistrationtext(string registrationText)
        {
            registrationStatusText.Text = registrationText;
        }
        #endregion

        #region UpdateUIStatusText
        public void UpdateUIStatustext(string registrationText)
        {
            statusMessageText.Text = registrationText;
        }
        #endregion

        /// <summary>
        /// Must run on the UI thread; reached through UpdateVideoHeight.
        /// </summary>
        public void setVideoHeight(mPlayerWPFViewPort view, int height)
        {
            view.Height = height;
        }

        private void showLoadingSpinner(bool show)
        {
            if (show)
            {
                loadingSpinner.Visibility = Visibility.Visible;
            }

            else
            {
                loadingSpinner.Visibility = Visibility.Hidden;
            }
        }

        private void showDownloadSpinner(bool show)
        {
            if (show)
            {
                downloadSpinner.Visibility = Visibility.Visible;
            }

            else
            {
                downloadSpinner.Visibility = Visibility.Hidden;
            }
        }

        #region changeBannerImage
        /// <summary>
        /// Assigns currentHeader as a side effect before displaying it. headerTimer_Elapsed relies
        /// on that and restores the previous value itself.
        /// </summary>
        private void changeHeaderImage(BitmapImage newHeaderImage)
        {
            try
            {
                currentHeader = newHeaderImage;
                Application.Current.Dispatcher.Invoke(new Action(() => { StatusImage.Source = currentHeader; }));
            }

            catch (Exception e)
            {
                PosterController.LogWriter.WriteLine("Error changing header Image : " + e.Message);
            }
        }
        #endregion

        #region UpdateUI

        #region poster UI update

        /// <summary>
        /// Runs on the UI thread through InvokeDisplayUpdate. It resets fanart rotation, clears
        /// showtimes and stops any trailer. Then it either starts cycling the fanart list or shows
        /// a single fanart with a transition, and fills tagline, ratings, header, logos, motion
        /// poster and trailer icon before fading the metadata back in and applying the now-playing
        /// dim. A failure in a step not wrapped in its own try is logged and skips the rest.
        /// </summary>
        private void UpdateUI(PosterDisplayObject display)
        {
            // The previous timer is stopped before a new one replaces it, so only one fanart
            // rotation runs at a time.
            posterTimer.Stop();
            posterTimer.Enabled = false;
            imageIndex = 0;

            // pl and fl are the poster and fanart list sizes, with 0 for a null list.
            int pl = display.posterList != null? display.posterList.Count : 0;
            int fl = display.fanartList != null? display.fanartList.Count : 0;
            posterTimer = new Timer();        
            
            // Worked example: upcomingPosterInterval 30 gives 30000 ms, and with three entries in
            // the poster list, subinterval becomes 30000 / 3 = 10000 ms per image. With an empty
            // poster list it stays at the full interval.
            int interval = Properties.Settings.Default.upcomingPosterInterval * 1000;
            subinterval = interval;
                        

            FadeOut(this.MetadataGrid, null);


            try
            {

                PosterController.LogWriter.WriteLine("Updating UI started for " + display.title);
                clearShowTimes();
                // When a trailer context has been initialised, stopTrailer blocks this UI call for
                // about a second.
                stopTrailer();

                currentlyPlayingFile = display.filename;
                try
                {
                    // The current thumbnail becomes the outgoing image before any new one is
                    // loaded.
                    oldThumbnail = currentThumbnail;
                }

                catch
                {
                    
                }

                imageList = display.fanartList;
                // With fanart, posterTimer fires once after 10 ms and then every subinterval, each
                // tick showing the next fanart image. The single-image path below is then skipped.
                if (imageList != null && imageList.Count > 0)
                {
                    try
                    {
                        if (pl > 0)
                        {
                            subinterval = interval / pl;
                        }

                        posterTimer.Elapsed += posterTimer_Elapsed;
                        // produce a tiny initial delay that will ensure that the populate display updates are complete
                        posterTimer.Interval = 10;
                        posterTimer.Enabled = true;
                        posterTimer.Start();
                    }

                    catch
                    {

                    }


                }

                //no image cycle found
                else
                {
                    try
                    {

                        // For a motion poster, poster and fanart are replaced by a 1 by 1
                        // transparent bitmap, so no still picture is drawn. The path must be
                        // longer than three characters; for example, "a.gif" qualifies.
                        if (this.ShowMotionPostersOnThisDisplay && display.ShowMotionPoster && (display.motionPosterPath != null && display.motionPosterPath.Length>3))
                        {
                            display.thumbnail = @"transparent.png";

                            Bitmap bitmap = new Bitmap(1, 1, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

                            using (Graphics g = Graphics.FromImage(bitmap)) { g.Clear(System.Drawing.Color.Transparent); }
                            display.poster = ImageGetter.GetBitmapFromImage(bitmap);

                            display.background = "transparent.png";
                            display.fanartImage = ImageGetter.GetBitmapFromImage(bitmap);
                        }

                    // Freezing makes the bitmap immutable. A null poster throws here, which the
                    // catch prints, leaving the thumbnail as it was, but the transition below
                    // still runs.
                    display.poster.Freeze();
                    // Without fanart, an empty BitmapImage is shown; otherwise a frozen copy of
                    // the fanart is used.
                    if (display.fanartImage == null)
                    {
                        currentThumbnail = new BitmapImage();
                    }

                    else
                    {
                        currentThumbnail =  (BitmapImage)display.fanartImage.GetAsFrozen();
                    }

                    ThumbnailImage.Source = currentThumbnail;
                    OldThumbnailImage.Source = oldThumbnail;
                    OldThumbnailImage.Effect = null;
                    
                }

                catch (Exception e)
                {
                    Console.WriteLine("error : " + e.Message);
                }

                    try
                    {
                        // Episodes and theater info always use a plain fade; other media types get
                        // a random active effect.
                        TransitionEffect t = null;
                        if (display.type == PosterDisplayMediaType.TvShowsEpisode ||
                            display.type == PosterDisplayMediaType.Theatre)
                        {
                            t = new FadeTransitionEffect { Name = "Fade" };
                        }
                        ChangePhoto(true, t);
                    }
                    catch { }
                }

                try
                {
                    // A detached TextBlock with the tagline's font settings is measured with
                    // unlimited space to get the tagline's natural single-line width, which is
                    // then set as taglineText's width.
                    TextBlock testTextBlock = new TextBlock();
                    testTextBlock.FontFamily = taglineText.FontFamily;
                    testTextBlock.FontSize = taglineText.FontSize;
                    testTextBlock.FontStyle = taglineText.FontStyle;
                    testTextBlock.FontWeight = taglineText.FontWeight;
                    testTextBlock.FontStretch = taglineText.FontStretch;


                    testTextBlock.Text = display.tagline;
                    testTextBlock.UpdateLayout();
                    testTextBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    taglineText.Width = testTextBlock.DesiredSize.Width;
                    taglineText.Text = display.tagline;
                    testTextBlock = null;
                }

                catch
                {
                    
                }
               


                StarGrid.Visibility = Visibility.Hidden;
                // An audience rating string longer than five characters selects the critic and
                // audience ratings grid. Otherwise a positive vote average shows stars at a tenth
                // of its value, for example 7.5 becomes 0.75; zero or less hides both grids.
                if (display.RTaudienceRating != null && display.RTaudienceRating.Length > 5)
                {
                    try
                    {
                        StarGrid.Visibility = Visibility.Hidden;
                        RottenTomatoesGrid.Visibility = Visibility.Visible;
                        RTcriticImage.Source = imgutil.getRottenTomatoesImage(display.RTcriticRating, themeName);
                        RTaudienceImage.Source = imgutil.getRottenTomatoesImage(display.RTaudienceRating, themeName);
                        CriticScoreText.Text = display.RTcriticScore;
                        AudienceScoreText.Text = display.RTaudienceScore;
                    }

                    catch{}
                    

                }

                else
                {
                    RottenTomatoesGrid.Visibility = Visibility.Hidden;
                    if (display.TmdbVoteAverage > 0)
                    {
                        StarGrid.Visibility = Visibility.Visible;
                        starRating.Value = display.TmdbVoteAverage / 10;
                    }

                    else
                    {
                        StarGrid.Visibility = Visibility.Hidden;
                    }

                }

                // A user header of None falls back to the display's own header. headerStatus
                // records whichever one is shown, for banner cycling.
                if (display.userHeader == PosterDisplayHeader.None)
                {
                    StatusImage.Source = imgutil.getHeaderImage(display.header, themeName, "");
                    headerStatus = display.header;
                }
                else
                {
                    StatusImage.Source = imgutil.getHeaderImage(display.userHeader, themeName, display.userHeaderImage);
                    headerStatus = display.userHeader;
                }

                // MPAA logos are looked up in the theme's Logos/MPAA folder under the default
                // themes path; the other logos are chosen by ImageGetter from the value and the
                // theme name.
                mpaaImage.Source = imgutil.getMpaaImage(display.mpaaRating, Path.Combine(locations.defaultThemesPath, themeName,
                                          "Logos", "MPAA"), themeName);
                studioImage.Source = imgutil.getStudioImage(display.studio, themeName);
                resolutionImage.Source = imgutil.getResolutionImage(display.resolution, themeName);
                audioFormatImage.Source = imgutil.getAudioFormatImage(display.audioCodec, display.audioChanels, themeName);
                aspectImage.Source = imgutil.getAspectImage(display.aspectRatio, themeName);
                previewUrl = display.trailerURL;

                    // motionPosterPath is kept for showCurrentMotionPoster, which checks the same
                    // conditions again before choosing a player.
                    motionPosterPath = display.motionPosterPath;

                    if (this.ShowMotionPostersOnThisDisplay && display.ShowMotionPoster && (motionPosterPath!=null && motionPosterPath.Length > 3))
                    {
                        showCurrentMotionPoster();
                    }

                // A trailer URL longer than seven characters shows the icon. Otherwise any trailer
                // is stopped again and the icon is hidden.
                if (Properties.Settings.Default.ShowTrailerIcon && display.trailerURL != null && display.trailerURL.Length > 7)
                {
                    TrailerImage.Visibility = Visibility.Visible;
                }

                else
                {
                    stopTrailer();
                    TrailerImage.Visibility = Visibility.Hidden;
                }
                PosterController.LogWriter.WriteLine("Updating UI Finished");
                FadeIn(this.MetadataGrid, null);

                // added display dim if playing feature here...should probably move it to a more "global" location like loading stage before this window gets invoked
                // but for now this will probably do just fine since its dimming only the corresponding window anyway
                if (display.header == PosterDisplayHeader.NowPlaying && Properties.Settings.Default.dimForNowPlaying)
                {
                    // dimmed makes the fade-out happen once per run of NowPlaying posters. The
                    // first poster after that run fades the window back in and clears the flag.
                    if (!dimmed)
                    {
                        dimmed = true;
                        WindowFadeOut(WindowGrid, null);
                    }

                }

                else
                {
                    if(dimmed)
                    WindowFadeIn(WindowGrid, null);

                    dimmed = false;
                }

                
            }
            catch (Exception e)
            {
                PosterController.LogWriter.WriteLine("Error Updating UI - " + e.Message);
            }
        }

        #region poster counter
        /// <summary>
        /// dimmed tracks the now-playing dim, friendlyname comes from setDisplayID for the title
        /// and identifyDisplay, and subinterval is the per-image period computed by UpdateUI.
        /// </summary>
        private bool dimmed;
        private string friendlyname = "";
        int subinterval;
        /// <summary>
        /// Runs on a timer thread. The first tick after 10 ms switches the interval to subinterval,
        /// and every tick moves showNextPoster onto the UI thread.
        /// </summary>
        private void posterTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            posterTimer.Interval = subinterval;
            Application.Current.Dispatcher.Invoke(new Action(() => { showNextPoster(); }));

        

        }
        #endregion

        /// <summary>
        /// Advances through imageList. Once imageIndex reaches the end nothing changes, although
        /// the timer keeps firing until the next poster arrives. For three images, ticks 1 to 3
        /// show images 1 to 3 and later ticks do nothing. Each shown image is a frozen copy, the
        /// previous one moves to OldThumbnailImage, and a fade blends them.
        /// </summary>
        private void showNextPoster()
        {

            if (imageIndex < imageList.Count)
            {
                try
                {
                    oldThumbnail = currentThumbnail;
                    // The log counts images from 1 while imageIndex starts at 0.
                    PosterController.LogWriter.WriteLine("Showing Poster " + (imageIndex +1) + " of " + imageList.Count);

                    currentThumbnail = (BitmapImage)imageList[imageIndex].GetAsFrozen();
                    imageIndex++;
                    PosterController.LogWriter.WriteLine("Next Image for this poster will show in " + subinterval/1000 + " seconds");


                    ThumbnailImage.Source = currentThumbnail;
                    OldThumbnailImage.Source = oldThumbnail;
                    OldThumbnailImage.Effect = null;

                    TransitionEffect t = null;
                    t = new FadeTransitionEffect { Name = "Fade" };
                    ChangePhoto(true, t);
                }

                catch (Exception e)
                {
                    Console.WriteLine("error showing landscape poster: " + e.Message);
                }
            }
        }

        #endregion



        #region InvokeDisplayUpdate
        /// <summary>
        /// Entry point for new content. It records the poster and its file, shows the loading
        /// spinner, stops motion posters, then starts a named thread that runs UpdateUI(display) on
        /// the UI thread. The spinner is hidden and isUpdated set true right after that thread
        /// starts, not when UpdateUI finishes.
        /// </summary>
        public void InvokeDisplayUpdate(PosterDisplayObject display, String threadName)
        {
            isUpdated = false;
            try
            {
                currentPoster = display;
                currentlyPlayingFile = display.filename;
                updateLoadingStatus(true);


                //stop motion posters
                try
                {
                    // stopMotionPosterMP blocks for about a second when the poster grid is
                    // visible.
                    stopMotionPosterMP();
                    if (MotionPosterWSC.Visibility == Visibility.Visible)
                    {
                        stopMotionPosterWB();
                    }
                    
                }
                catch
                {
                    

                }
                

                try
                {
                    ThreadStart threadDelegate = new ThreadStart(() =>
                    {
                        object[] args = new object[1];
                        args[0] = display;

                        Dispatcher.Invoke(new Action<PosterDisplayObject>(UpdateUI), args);


                    });

                    // The loop waits while the thread held in updateUIThread is in any state other
                    // than stopped, unstarted or aborted, aborting it every 100 ms. A fresh thread
                    // from the same delegate is then named and started.
                    updateUIThread = new Thread(threadDelegate);

                    while (updateUIThread.ThreadState != System.Threading.ThreadState.Stopped && updateUIThread.ThreadState != System.Threading.ThreadState.Unstarted && updateUIThread.ThreadState != System.Threading.ThreadState.Aborted)
                    {
                        Thread.Sleep(100);
                        updateUIThread.Abort();

                    }

                    updateUIThread = new Thread(threadDelegate);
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
            catch (Exception e)
            {
                PosterController.LogWriter.WriteLine("ERROR INVOKING DISPLAY UPDATE: " + e.Message);
            }

        }
        /// <summary>
        /// Picks a player by lower-cased extension: .swf and .gif go to the web control and the
        /// listed video containers go to mplayer. Any other extension, for example ".webm", is
        /// ignored. Nothing happens when motion posters are off for this display or the path is
        /// three characters or shorter.
        /// </summary>
        public void showCurrentMotionPoster()
        {
            if (this.ShowMotionPostersOnThisDisplay)
            {
                if (motionPosterPath != null && motionPosterPath.Length > 3)
                {


                    string ext = Path.GetExtension(motionPosterPath).ToLower();

                    switch (ext)
                    {
                        case ".swf":
                        case ".gif":
                            // show browser to play swf or gif
                            try
                            {
                                showMotionPosterWB(motionPosterPath);
                            }
                            catch (Exception z)
                            {
                                PosterController.LogWriter.WriteLine("Failed to show MotionPosterWB for " + motionPosterPath + " - " + z.Message);
                            }
                            break;
                        case ".mp4":
                        case ".avi":
                        case ".mkv":
                        case ".m4v":
                        case ".mov":
                        case ".flv":
                        case ".mpg":
                        case ".divx":
                        case ".xvid":
                            // play local video
                            try
                            {
                                showMotionPosterMP(motionPosterPath);
                            }
                            catch (Exception z)
                            {
                                PosterController.LogWriter.WriteLine("Failed to show MotionPosterMP for " + motionPosterPath + " - " + z.Message);
                            }
                            break;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Stops all playback, scales the theme's theater logo to fanartWidth by fanartHeight
        /// centred, freezes it and sends it as both poster and fanart, with a NotPlaying header,
        /// the Theatre type and the TheaterInfoTagline setting. The Theatre type makes UpdateUI use
        /// a plain fade.
        /// </summary>
        public void showTheaterInfo()
        {
            stopTrailer();
            stopMotionPosterMP();
            stopMotionPosterWB();
            imgutil.FixedSize(imgutil.getTheaterLogo(themeName), PosterController.fanartWidth, PosterController.fanartHeight, null, "center", 1f, 1f);
            BitmapImage poster = imgutil.GetBitmapFromImage(imgutil.FixedSize(imgutil.getTheaterLogo(themeName), PosterController.fanartWidth, PosterController.fanartHeight, null, "center", 1f, 1f));

            poster.Freeze();
            PosterDisplayObject display = new PosterDisplayObject();
            display.poster = poster;
            display.fanartImage = poster;
            display.header = PosterDisplayHeader.NotPlaying;
            display.type = PosterDisplayMediaType.Theatre;
            display.tagline = Properties.Settings.Default.TheaterInfoTagline;
            InvokeDisplayUpdate(display, "Invoke Show Theater Info");
        }

        #region ShowShowtimeInfo
        /// <summary>
        /// Clears the poster area for showtime boxes. On the UI thread it stops playback and sends
        /// a blank frozen poster with NotPlaying as both header and user header and an empty
        /// tagline, while a separate thread requests the metadata fade-out.
        /// </summary>
        public void showShowtimeInfo()
        {
            this.Dispatcher.Invoke(new Action(() => { stopTrailer();
             stopMotionPosterMP();
             stopMotionPosterWB();
            BitmapImage poster = new BitmapImage();

            poster.Freeze();
            PosterDisplayObject display = new PosterDisplayObject();
            display.poster = poster;
            display.header = PosterDisplayHeader.NotPlaying;
            display.userHeader = PosterDisplayHeader.NotPlaying;
            display.tagline = "";

            Thread thrd = new Thread(fadeoutthread);
            thrd.Start();
            InvokeDisplayUpdate(display, "Invoke Show showtime Info"); }));
        }

        /// <summary>
        /// Runs on the thread started by showShowtimeInfo.
        /// </summary>
        public void fadeoutthread()
        {
            FadeOut(this.MetadataGrid, null);
        }
        #endregion

        #endregion

        #endregion

        #endregion

        /// <summary>
        /// Rotates WindowGrid and swaps the stored width and height for odd quarter turns. For 90,
        /// 90/90 % 2 is 1, so a 1920 wide by 1080 tall layout becomes 1080 wide and 1920 tall. For
        /// 180 the test gives 0 and keeps the size. For 45, integer division gives 0, so the size
        /// is also kept.
        /// </summary>
        private void setRotation(int angle)
        {
            WindowGrid.LayoutTransform = new RotateTransform(angle);
            if ((angle/90)%2 != 0)
            {
                Window.Height = width;
                Window.Width = height;
            }
            else
            {
                Window.Height = height;
                Window.Width = width;
            }
        }

        

        #region Controls and buttons
        /// <summary>
        /// Aborts any pending update thread when the window has closed; a null field is ignored.
        /// </summary>
        private void Window_Closed_1(object sender, EventArgs e)
        {
            try
            {
                updateUIThread.Abort();
            }
            catch{}
            
        }

        #region closeButton
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion

        #region ExitButton
        /// <summary>
        /// Stops the controller, closes this view (which runs Window_Closing_1 and its closeView
        /// call), then quits the application.
        /// </summary>
        private void ExitButton_Click(object sender, RoutedEventArgs e)
        {
            controller.stop();
            Close();
            controller.quit();
        }

        #endregion
        /// <summary>
        /// While the modal settings dialog is open, mouse hiding and IR input are disabled and the
        /// cursor is shown. A true dialog result restarts the application and returns without
        /// restarting the mouse timer; any other result restarts the timer and goes back to theater
        /// info.
        /// </summary>
        private void showSettings()
        {
            
            mouseTimer.Stop();
            showmouseThread(true);
            controller.enableMouseHide(false);
            controller.enableIrProcessing(false);
            SettingsWindow settings = new SettingsWindow(controller);
            settings.ShowDialog();
            controller.enableIrProcessing(true);
            controller.enableMouseHide(true);
            if (settings.DialogResult != null)
            {
                if ((bool)settings.DialogResult)
                {
                    controller.restartApp();
                    return;
                }
            }
            
                mouseTimer.Start();

            
            
            showTheaterInfo();
        }


        /// <summary>
        /// Same modal pattern for the registration window. Errors are logged.
        /// </summary>
        private void showRegistration()
        {
            try
            {
                mouseTimer.Stop();
                showmouseThread(true);
                RegistrationWindow reg = new RegistrationWindow();
                reg.ShowDialog();
                mouseTimer.Start();
                showTheaterInfo();
            }

            catch(Exception e)
            {
                PosterController.LogWriter.WriteLine("Error showing registration Window: " + e.Message);
            }
            
        }


        #region settings menu button
        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            showSettings();
        }
        #endregion

        #region maximizeMenuButton
        /// <summary>
        /// Normal becomes Maximized, followed by a Hide and Show of the window. Maximized or
        /// Minimized becomes Normal.
        /// </summary>
        private void CloseButton_Copy_Click(object sender, RoutedEventArgs e)
        {
            if (WindowState == WindowState.Normal)
            {
                WindowState = WindowState.Maximized;
                Hide();
                Show();
            }
            else
                WindowState = WindowState.Normal;
        }
        #endregion

        #endregion

        #region playTrailer(string TrailerUrl)
        /// <summary>
        /// Does nothing when trailers are off for this display. nfo classifies the URL as a local
        /// file or a YouTube stream, and any other type is ignored.
        /// </summary>
        public void playTrailer(String TrailerUrl)
        {
            if(ShowTrilersOnThisDisplay)
            switch (nfo.getTrailerType(TrailerUrl))
            {
                case PosterDisplayTrailerType.LocalFile:
                    playLocalVideo(TrailerUrl);
                    break;
                case PosterDisplayTrailerType.YoutubeStream:
                    playYouTubeVideo(TrailerUrl);
                    break;
            }
        }

        #endregion

        #region playlocalvideoposter
        /// <summary>
        /// Starts a motion poster in a new mplayerposter context, optionally looping. A null or
        /// empty path is ignored. Each call subscribes fresh handlers on the new context.
        /// </summary>
        private void playLocalVideoPoster(String path, bool loop)
        {
            if (path != null && path.Length > 0)
            {
                mplayerposter = new MPlayerContext();
                mplayerposter.EndOfStream += mplayerposter_EndOfStream;
                mplayerposter.PlayBackStarted += mplayerposter_PlayBackStarted;
                mplayerposter.ExecutablePath = PosterController.mPlayerLocation;
                mplayerposter.ExecutableName = "mplayer.exe";
                mplayer.VideoMode = MPlayerVideoModeName.VDPAU;
                mplayerposter.YoutubeDLExecutablePath = PosterController.mPlayerLocation;
                mplayerposter.YoutubeDLExecutableName = "youtube-dl.exe";
                mplayerposter.YoutubeCookiePath = PosterController.mPlayerLocation + "ytcookie.txt";

                System.Collections.Generic.List<string> extraArgs = new List<string>();

                // The rotation becomes an mplayer argument: 90 gives rotate=1, 270 gives rotate=2
                // and 180 gives -flip. A rotation of 0 or any other angle adds nothing.
                switch (rotation.ToString())
                {
                    case "90":

                        extraArgs.Add("-vf rotate=1"); //1 to rotate 90 clckwise
                        break;
                    case "180":
                        extraArgs.Add("-flip");
                        break;
                    case "270":
                        extraArgs.Add("-vf rotate=2"); //2 to rotate 90 counter clockwise
                        break;
                    default:
                        break;
                }

                // Audio goes through DirectSound to the mPlayerAudioDevice setting. MuteOn forces
                // volume 0, otherwise the current volume field is used. With loop set, -loop 0
                // repeats the file without end.
                extraArgs.Add("-ao dsound:device=" + Properties.Settings.Default.mPlayerAudioDevice);
                extraArgs.Add("-fixed-vo");
                if (Properties.Settings.Default.MuteOn)
                {
                    extraArgs.Add("-volume 0");
                }

                else
                {
                    extraArgs.Add("-volume " +this.volume);
                }
                extraArgs.Add("-monitoraspect 16:9");
                if (loop)
                {
                    extraArgs.Add("-loop 0");
                }
                // The poster grid is shown before the player attaches to the control's window
                // handle. The file is opened with the controller's mplayertimeout.
                ShowMotionPosterMPThread(true);
                mplayerposter.Initialize(this.MPlayerWPFControlPoster.handle(), extraArgs);
                PosterController.LogWriter.WriteLine("Playing motion Poster File: " + path);
                mplayerposter.OpenFile(path, PosterController.mplayertimeout);


            }
        }
        #endregion

        #region movemotionposterplayback
        /// <summary>
        /// Sizes the poster viewport from the video's aspect: height over width times 103, floored.
        /// A 1920 by 1080 video gives 0.5625 × 103 = 57.94, so 57. A zero width makes the ratio
        /// infinite and Convert.ToInt32 throws; a zero height gives 0.
        /// </summary>
        private void mplayerposter_PlayBackStarted(object sender, EventArgs e)
        {
            int videoHeight = ((MPlayerContext)sender).VideoHeight;
            int videoWidth = ((MPlayerContext)sender).VideoWidth;
            double ratio = (1/((Double)videoWidth / (Double)videoHeight)) *103;
            UpdateVideoHeight(MPlayerWPFControlPoster,Convert.ToInt32(Math.Floor(ratio)));
        }
        #endregion

        #region eofmotionposter
        /// <summary>
        /// Only logs; looping posters are closed by stopMotionPosterMP.
        /// </summary>
        private void mplayerposter_EndOfStream(object sender, EventArgs e)
        {
            PosterController.LogWriter.WriteLine("mPlayer motionPoster playback has ended.");
        }
        #endregion

        #region playYoutubeVideo
        /// <summary>
        /// Streams a trailer through a new mplayer context that uses youtube-dl from the mplayer
        /// folder and the ytcookie.txt cookie file there. The youtubefmt setting picks the stream
        /// format, and the trailer grid is shown, pausing the controller, before the player
        /// attaches. A null or empty URL is ignored.
        /// </summary>
        private void playYouTubeVideo(String TrailerUrl)
        {
            if (TrailerUrl != null && TrailerUrl.Length > 0)
            {
                mplayer = new MPlayerContext();
                mplayer.EndOfStream += mplayer_EndOfStream;
                mplayer.PlayBackStarted += mplayer_PlayBackStarted;
                mplayer.ExecutablePath = PosterController.mPlayerLocation;
                mplayer.ExecutableName = "mplayer.exe";
                mplayer.VideoMode = MPlayerVideoModeName.VDPAU;
                mplayer.YoutubeDLExecutablePath = PosterController.mPlayerLocation;
                mplayer.YoutubeDLExecutableName = "youtube-dl.exe";
                mplayer.YoutubeCookiePath = PosterController.mPlayerLocation + "ytcookie.txt";

                System.Collections.Generic.List<string> extraArgs = new List<string>();

                switch (rotation.ToString())
                {
                    case "90":

                        extraArgs.Add("-vf rotate=1"); //1 to rotate 90 clckwise
                        break;
                    case "180":
                        extraArgs.Add("-flip");
                        break;
                    case "270":
                        extraArgs.Add("-vf rotate=2"); //2 to rotate 90 counter clockwise
                        break;
                    default:
                        break;
                }
                // Trailers use the audioDevice field set by setAudioDevice, not the motion poster
                // setting.
                extraArgs.Add("-ao dsound:device=" + audioDevice);
                extraArgs.Add("-fixed-vo");
                extraArgs.Add("-monitoraspect 16:9");
                extraArgs.Add("-ontop");
                extraArgs.Add("-nofontconfig");
                extraArgs.Add("-cookies-file \"" + mplayer.YoutubeCookiePath + "\" ");
                if (Properties.Settings.Default.MuteOn)
                {
                    extraArgs.Add("-volume 0");
                }

                else
                {
                    extraArgs.Add("-volume " + volume);
                }
                ShowTrailerWindowThread(true);
                mplayer.Initialize(MPlayerWPFControl1.handle(), extraArgs);
                mplayer.fmt = Properties.Settings.Default.youtubefmt.ToString();
                // A value without the YouTube address prefix is treated as a bare video id and
                // gets the prefix in front; for example, "abc123" becomes the prefix followed by
                // "abc123". A full page URL passes unchanged.
                if (!TrailerUrl.Contains("http://www.youtube.com/"))
                {
                    TrailerUrl = "http://www.youtube.com/v/" + TrailerUrl;
                }
                PosterController.LogWriter.WriteLine("Playing trailer Stream: " + TrailerUrl);
                mplayer.OpenYouTubeStream(TrailerUrl);
                


            }

        }
        #endregion

        #region mplayer playback
        /// <summary>
        /// Same aspect formula as the motion poster handler, applied to the trailer viewport.
        /// </summary>
        private void mplayer_PlayBackStarted(object sender, EventArgs e)
        {
            int videoHeight = ((MPlayerContext)sender).VideoHeight;
            int videoWidth = ((MPlayerContext)sender).VideoWidth;
            double ratio = (1 / ((Double)videoWidth / (Double)videoHeight)) * 103;
            UpdateVideoHeight(MPlayerWPFControl1,Convert.ToInt32(Math.Floor(ratio)));
        }
        #endregion

        #region playLocalVideo(String TrailerUrl)
        /// <summary>
        /// Plays a local trailer file with the same rotation, audio and volume arguments as the
        /// stream path, without the cookie argument, using the standard mplayertimeout. A null or
        /// empty path is ignored.
        /// </summary>
        private void playLocalVideo(String TrailerUrl)
        {
            if (TrailerUrl != null && TrailerUrl.Length > 0)
            {

                mplayer = new MPlayerContext();
                mplayer.EndOfStream += mplayer_EndOfStream;
                mplayer.PlayBackStarted += mplayer_PlayBackStarted;
                mplayer.ExecutablePath = PosterController.mPlayerLocation;
                mplayer.ExecutableName = "mplayer.exe";
                mplayer.YoutubeDLExecutablePath = PosterController.mPlayerLocation;
                mplayer.YoutubeDLExecutableName = "youtube-dl.exe";
                mplayer.YoutubeCookiePath = PosterController.mPlayerLocation + "ytcookie.txt";
                System.Collections.Generic.List<string> extraArgs = new List<string>();

                switch (rotation.ToString())
                {
                    case "90":
                        extraArgs.Add("-vf rotate=1"); //1 to rotate 90 clckwise
                        break;
                    case "180":
                        extraArgs.Add("-flip");
                        break;
                    case "270":
                        extraArgs.Add("-vf rotate=2"); //2 to rotate 90 counter clockwise
                        break;
                    default:
                        break;
                }
                extraArgs.Add("-ao dsound:device=" + audioDevice);
                extraArgs.Add("-monitoraspect 16:9");
                extraArgs.Add("-fixed-vo");
                if (Properties.Settings.Default.MuteOn)
                {
                    extraArgs.Add("-volume 0");
                }

                else
                {
                    extraArgs.Add("-volume " + volume);
                }
                extraArgs.Add("-ontop");
                extraArgs.Add("-nofontconfig");
                ShowTrailerWindowThread(true);
                mplayer.Initialize(MPlayerWPFControl1.handle(), extraArgs);
                mplayer.fmt = Properties.Settings.Default.youtubefmt.ToString();

                PosterController.LogWriter.WriteLine("Playing trailer File: " + TrailerUrl);

                mplayer.OpenFile(TrailerUrl, PosterController.mplayertimeout);



            }
        }
        #endregion

        #region initialize mPlayer w/ sample video
        /// <summary>
        /// If init.avi exists in the mplayer folder, this plays it once in the hidden trailer
        /// control with 20 times the normal timeout. The clip's end of stream runs
        /// mplayer_EndOfStream, which sets mplayerInitialized and so lets stopTrailer act later.
        /// Without the file, the flag stays false until a real trailer ends.
        /// </summary>
        private void initMplayer()
        {
            try 
            {
                string initFile = Path.Combine(PosterController.mPlayerLocation, @"init.avi");

                if (initFile!= null && initFile.Length > 0 && File.Exists(initFile))
                {

                    mplayer = new MPlayerContext();
                    mplayer.EndOfStream += mplayer_EndOfStream;
                    mplayer.PlayBackStarted += mplayer_PlayBackStarted;
                    mplayer.ExecutablePath = PosterController.mPlayerLocation;
                    mplayer.ExecutableName = "mplayer.exe";
                    mplayer.YoutubeDLExecutablePath = PosterController.mPlayerLocation;
                    mplayer.YoutubeDLExecutableName = "youtube-dl.exe";
                    mplayer.YoutubeCookiePath = PosterController.mPlayerLocation + "ytcookie.txt";
                    System.Collections.Generic.List<string> extraArgs = new List<string>();

                    switch (rotation.ToString())
                    {
                        case "90":
                            extraArgs.Add("-vf rotate=1"); //1 to rotate 90 clckwise
                            break;
                        case "180":
                            extraArgs.Add("-flip");
                            break;
                        case "270":
                            extraArgs.Add("-vf rotate=2"); //2 to rotate 90 counter clockwise
                            break;
                        default:
                            break;
                    }
                    extraArgs.Add("-ao dsound:device=" + audioDevice);
                    extraArgs.Add("-monitoraspect 16:9");
                    extraArgs.Add("-fixed-vo");
                    if (Properties.Settings.Default.MuteOn)
                    {
                        extraArgs.Add("-volume 0");
                    }

                    else
                    {
                        extraArgs.Add("-volume " + volume);
                    }
                    extraArgs.Add("-ontop");
                    extraArgs.Add("-nofontconfig");
                    // The trailer grid is hidden, not shown, so the init clip plays out of sight
                    // and the controller is resumed rather than paused.
                    ShowTrailerWindowThread(false);
                    mplayer.Initialize(MPlayerWPFControl1.handle(), extraArgs);
                    mplayer.fmt = Properties.Settings.Default.youtubefmt.ToString();

                    PosterController.LogWriter.WriteLine("Initializing mPlayer on DisplayID" + displayid + ":Playing File: " + initFile);

                    mplayer.OpenFile(initFile, PosterController.mplayertimeout*20);

                }
            }

            catch(Exception e)
            {
                Console.WriteLine("Error initializing mPlayer: " + e.Message);
            }
            
        }
        #endregion

        #region stopTrailer
        /// <summary>
        /// Hides the trailer grid, then calls CloseAll five times 200 ms apart, blocking the
        /// calling thread for about a second. It does nothing until mplayerInitialized is set.
        /// </summary>
        private void stopTrailer()
        {
            if (mplayerInitialized)
            {
                ShowTrailerWindowThread(false);
                for (int i = 0; i < 5; i++)
                {
                    mplayer.CloseAll();
                    Thread.Sleep(200);
                }
            }
            
        }
        #endregion

        #region stopmotionposterMP
        /// <summary>
        /// Same close loop for the motion poster player, run only while its grid is visible.
        /// </summary>
        private void stopMotionPosterMP()
        {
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
        #endregion

        #region stop motion poster wb
        /// <summary>
        /// Hides and unloads the web control through its helper thread, only while it is visible.
        /// </summary>
        private void stopMotionPosterWB()
        {
            if (MotionPosterWSC.Visibility == Visibility.Visible)
            {
                ShowMotionPosterWBThread(false); 
            }
        }
        #endregion

        #region End Of Stream Event
        /// <summary>
        /// The end of any trailer context, including the init clip, marks the player initialised
        /// and then stops it, which hides the grid and resumes the controller.
        /// </summary>
        private void mplayer_EndOfStream(object sender, EventArgs e)
        {
            PosterController.LogWriter.WriteLine("mPlayer trailer playback has ended.");
            mplayerInitialized = true;
            stopTrailer();

        }
        #endregion

        #region hideTrailer
        /// <summary>
        /// A double click opens the thumbnail's context menu.
        /// </summary>
        private void ThumbnailImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                ThumbnailImage.ContextMenu.IsOpen = true;

            }


        }

        /// <summary>
        /// The trailer icon toggles playback, judged by whether the trailer grid is hidden.
        /// </summary>
        private void TrailerImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            
            if (MPlayerWPFControlgrid.Visibility == Visibility.Hidden)
            {
                playTrailer(previewUrl);
            }
            else
            {
                stopTrailer();
            }
        }
        #endregion

        #region keyboardcommands
        /// <summary>
        /// Keyboard map: T toggles the trailer, the arrows step posters, Space toggles pause, P
        /// shows showtimes and A asks for alternate posters. The keypad plus and minus keys move
        /// volume in steps of 5, clamped to 0..100; for example 97 + 5 = 102 becomes 100, and 3 - 5
        /// = -2 becomes 0. The new level is then sent to the trailer context.
        /// </summary>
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
                case Key.Left:
                    controller.showPrevious();
                    break;
                case Key.Right:
                    controller.showNext();
                    break;
                case Key.Space:
                    controller.TogglePause();
                    break;
                case Key.P:
                    controller.displayShowtimes();
                    break;
                case Key.Add:
                    if (volume < 100)
                    {
                        volume += 5;
                        if (volume > 100)
                        {
                            volume = 100;
                        }
                    }

                    mplayer.SendCommand("volume " + volume + " 1");
                    break;
                case Key.Subtract:
                    if (volume > 0)
                    {
                        volume -= 5;
                        if (volume < 0)
                        {
                            volume = 0;
                        }
                    }
                    mplayer.SendCommand("volume " + volume + " 1");
                    break;
                case Key.D0:
                    mplayer.SendCommand("m");
                    break;
            }

            

        }
        #endregion

        #region showTrailer
        /// <summary>
        /// Toggles the trailer by the grid's visibility and logs which way it went.
        /// </summary>
        public void showTrailer(String TrailerUrl)
        {
            if (MPlayerWPFControlgrid.Visibility == Visibility.Hidden)
            {
                PosterController.LogWriter.WriteLine("Show Trailer");
                playTrailer(TrailerUrl);
            }
            else
            {
                PosterController.LogWriter.WriteLine("Hide Trailer");
                stopTrailer();

            }
        }
        #endregion

        #region showMotionPosterMP
        /// <summary>
        /// Starts a looping motion poster when its grid is hidden. Otherwise it stops the poster
        /// and also any trailer.
        /// </summary>
        public void showMotionPosterMP(String TrailerUrl)
        {
            if (mplayerpostergrid.Visibility == Visibility.Hidden)
            {
                PosterController.LogWriter.WriteLine("Show MotionPosterMP");
                playLocalVideoPoster(TrailerUrl,true);
            }
            else
            {
                PosterController.LogWriter.WriteLine("Hide MotionPosterMP");
                stopMotionPosterMP();
                stopTrailer();

            }
        }
        #endregion

        #region showMotionPosterWB
        public void toggleMotionPosterWB(String TrailerUrl)
        {
            if (MotionPosterWSC.Visibility == Visibility.Hidden)
            {
                ShowMotionPosterWBThread(true);
                PosterController.LogWriter.WriteLine("Show MotionPosterWB");
                               try
                {
                    MotionPosterWSC.Source = new Uri("file:///" + nfo.getMotionPosterHTML(TrailerUrl));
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
        /// On the UI thread, this pauses the controller, switches to the blank showtime layout,
        /// pauses again, then navigates the web control to Url. A malformed URL throws from the Uri
        /// constructor and is logged. The style text is passed to ExecuteJavascript exactly as
        /// written.
        /// </summary>
        public void showWebPage(String Url)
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
                    MotionPosterWSC.Source = new Uri(Url);
                    MotionPosterWSC.ExecuteJavascript("body { font:normal 10pt Tahoma;overflow:hidden; }");
                    ShowMotionPosterWBThread(true);
                }
                catch (Exception ex)
                {
                    PosterController.LogWriter.WriteLine("Failed to Navigate to " + Url + "    - " + ex.Message);
                }
            }));
        }

        /// <summary>
        /// Same as the show branch of toggleMotionPosterWB, without checking visibility first.
        /// </summary>
        public void showMotionPosterWB(String TrailerUrl)
        {
            ShowMotionPosterWBThread(true);
            PosterController.LogWriter.WriteLine("Show MotionPosterWB");

            try
            {
                MotionPosterWSC.Source = new Uri("file:///" + nfo.getMotionPosterHTML(TrailerUrl));
                ShowMotionPosterWBThread(true);

            }
            catch
            {
                PosterController.LogWriter.WriteLine("Failed to Navigate to " + TrailerUrl);
            }
        }
        #endregion

        #region windowClosed
        /// <summary>
        /// Tells the controller to drop this view, then reads the position and, with
        /// autoSavePosition, saves it together with the stored size. Errors are logged and do not
        /// cancel the close.
        /// </summary>
        private void Window_Closing_1(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                controller.closeView(this);
                xpos = Window.Left;
                ypos = Window.Top;

                if (Properties.Settings.Default.autoSavePosition)
                {
                    nfo.updateDisplaySizeAndPosition(displayid, xpos, ypos, width, height);
                }
            }

            catch (Exception x)
            {
                PosterController.LogWriter.WriteLine("Error closing view: " + x.Message);
            }
        }

        /// <summary>
        /// The on-screen control images forward straight to the controller.
        /// </summary>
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




        //Implement IMoviePosterVIew

        #region Interface methods

        public void updatePlayerStatus()
        {
        }

        public PosterDisplayObject getCurrentPoster()
        {
            return currentPoster;
        }

        /// <summary>
        /// The button image is swapped to match the paused or running state, loaded from a relative
        /// resource path.
        /// </summary>
        public void pausePosters()
        {
            PlayPauseControlImage.Source = new BitmapImage(new Uri(@"Images\buttons\OSDPauseNF.png", UriKind.Relative));
        }

        public void unPausePosters()
        {
            PlayPauseControlImage.Source = new BitmapImage(new Uri(@"Images\buttons\OSDPlayNF.png", UriKind.Relative));
        }

        #region minimize
        /// <summary>
        /// Toggles minimized: the current state is remembered before minimizing and restored
        /// afterwards.
        /// </summary>
        public void minimize()
        {
            if (WindowState != WindowState.Minimized)
            {
                previousWindowState = WindowState;
                WindowState = WindowState.Minimized;
            }

            else
            {
                WindowState = previousWindowState;
            }
            
        }
        #endregion
        #endregion

        /// <summary>
        /// Applies the saved position. With startMaximized, the window passes through Normal at
        /// that position before Maximized, so it maximizes on the screen that contains xpos/ypos.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Window.Left = xpos;
            Window.Top = ypos;
            Window.Visibility = Visibility.Hidden;
            Window.Visibility = Visibility.Visible;
            if (startMaximized == true)
            {
                WindowState = System.Windows.WindowState.Normal;
                Window.Left = xpos;
                Window.Top = ypos;
                WindowState = System.Windows.WindowState.Normal;
                WindowState = System.Windows.WindowState.Maximized;
            }
        }

        /// <summary>
        /// True once InvokeDisplayUpdate has started its UI thread, which can be before UpdateUI
        /// has finished.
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
        /// A drag started by DragMove ends on button release, so the position is read here and,
        /// with autoSavePosition, saved with the stored size.
        /// </summary>
        private void Window_MouseUp(object sender, MouseButtonEventArgs e)
        {
            xpos = Window.Left;
            ypos = Window.Top;
            if (Properties.Settings.Default.autoSavePosition)
            {
                nfo.updateDisplaySizeAndPosition(displayid, xpos, ypos, width, height);
            }
        }
        #endregion

        #region volume
        /// <summary>
        /// Stores the level for future players and sends it as an absolute volume command to the
        /// current trailer context.
        /// </summary>
        public void setVolume(int vol)
        {
            volume = vol;
            mplayer.SendCommand("volume " + vol + " 1");
        }

        /// <summary>
        /// Sends mute 1 or 0 to the trailer context only; the motion poster player is not affected.
        /// </summary>
        public void setMute(bool muted)
        {
            int mute = 0;
            if (muted)
            {
                mute = 1;
            }
            mplayer.SendCommand("mute " + mute + " 1");
        }
        #endregion

        #region current

        /// <summary>
        /// File name of the last display sent through InvokeDisplayUpdate.
        /// </summary>
        public string current()
        {
            return currentlyPlayingFile;
        }

        #endregion


        /// <summary>
        /// Waits while updateUIThread is in a running state, polling every 100 ms, then starts a
        /// thread named AutoUpdateMessage that runs showUpdateMessageUI on the UI thread. A null
        /// updateUIThread throws here, and the catch logs it.
        /// </summary>
        public void showUpdateMessage(UpdateInfo info)
        {
            try
            {
                ThreadStart threadDelegate = new ThreadStart(() =>
                {
                    object[] args = new object[1];
                    args[0] = info;

                    Dispatcher.Invoke(new Action<UpdateInfo>(showUpdateMessageUI), args);
                });

                Thread thrd = new Thread(threadDelegate);
                while (updateUIThread.ThreadState != System.Threading.ThreadState.Stopped && updateUIThread.ThreadState != System.Threading.ThreadState.Unstarted && updateUIThread.ThreadState != System.Threading.ThreadState.Aborted)
                {
                    Thread.Sleep(100);
                    thrd.Abort();
                }

                thrd = new Thread(threadDelegate);
                thrd.Name = "AutoUpdateMessage";
                thrd.Start();
            }

            catch (Exception e)
            {
                PosterController.LogWriter.WriteLine("Error in InvokeDisplayUpdate: " + e.Message);

            }

        }

        #region Show Update Message
        /// <summary>
        /// Nothing happens without a version string. A download URL shorter than five characters
        /// shows an information box only. Otherwise the user is asked, and on yes a file dialog,
        /// when the platform supports it, picks where to save before controller.downloadFile is
        /// called.
        /// </summary>
        private void showUpdateMessageUI(UpdateInfo info)
        {
            if (info.Version != null && info.Version.Length > 0)
            {
                if (info.DownloadURL == null || info.DownloadURL.Length < 5)
                {
                    MessageBox.Show("Version " + info.Version + " is now available for download. " + Environment.NewLine + info.releaseNotes + Environment.NewLine +
                        "Please visit http://www.updates.example for more details on the newest release.", "Update Available");
                }

                else
                {
                    if (MessageBox.Show("Version " + info.Version + " is now available for download. " + Environment.NewLine + info.releaseNotes + Environment.NewLine + "Would you like to download the update now?", "Update Available", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        string fullDownloadPath = "" ;
                        if (CommonFileDialog.IsPlatformSupported)
                        {

                            CommonOpenFileDialog dialog = new CommonOpenFileDialog();
                            dialog.EnsureReadOnly = true;
                            dialog.AllowNonFileSystemItems = false;
                            dialog.Multiselect = false;
                            dialog.EnsurePathExists = true;

                            // Worked example: for "a/b/setup.zip" the last '/' is at 3, so the
                            // name starts at 4 and becomes "setup.zip". A URL with no '/' gives 0
                            // and the whole string.
                            int fileNamePosition = info.DownloadURL.LastIndexOf('/') + 1;
                            string fileName = info.DownloadURL.Substring(fileNamePosition);

                            dialog.DefaultFileName = fileName;

                            try
                            {
                                // If the Documents folder cannot be read, the dialog keeps its
                                // default start folder.
                                dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                            }
                            catch { }

                            dialog.Title = "Download Location";
                            try
                            {
                                CommonFileDialogResult result = dialog.ShowDialog();
                                if (result == CommonFileDialogResult.Ok)
                                {
                                    Microsoft.WindowsAPICodePack.Shell.ShellObject container = null;
                                    try
                                    {
                                        container = dialog.FileAsShellObject;
                                    }
                                    catch
                                    {
                                        MessageBox.Show("Error: Could not create a ShellObject from the selected item");
                                    }
                                    // The selected file is where the download is saved. A
                                    // cancelled dialog passes an empty path to downloadFile.
                                    fullDownloadPath = container != null ? container.ParsingName : string.Empty;
                                }

                            }

                            catch (Exception e)
                            {
                                System.Windows.MessageBox.Show("Couldnt Open File dialog. " + e.Message);
                            }
                        }






                        controller.downloadFile(info.DownloadURL, fullDownloadPath);

                    }
                }
            }
        }
        #endregion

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

        private void updateShowtimeUI()
        {
        }

        /// <summary>
        /// On the UI thread, this builds a ShowtimeBoxControl from the showtime's text and images
        /// and wraps it in a Viewbox 332 wide with a 10 top and 30 bottom margin. The Viewbox is
        /// registered in the window's name scope under a GUID-based name, the stack is made visible
        /// again if it was cleared, and the box fades in.
        /// </summary>
        public void addShowtime(ShowtimeBox.ShowTimeObject showtime)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                ShowtimeBox.ShowtimeBoxControl control = new ShowtimeBox.ShowtimeBoxControl();
                control.setShowtimetext(showtime.ShowtimeText);
                control.setBackgroundImage(showtime.backgroundImage);
                control.setClearArtImage(showtime.logo);
                control.setMpaaImage(showtime.mpaaImage);
                Viewbox vb = new Viewbox();
                vb.Child = control;
                vb.Width = 332;
                vb.Margin = new Thickness(0, 10, 0, 30);
                vb.Name = "UniqueName" + Guid.NewGuid().ToString("N");
                this.RegisterName(vb.Name, vb);
                if (showtimeStack.Opacity == 0)
                {
                    showtimeStack.Opacity = 100;
                }
                showtimeStack.Children.Add(vb);


                applyShowtimesTransition(vb);


            }));

        }



        /// <summary>
        /// Fades a showtime box in over five seconds. The brush has no visual, so the outgoing
        /// picture is empty, and the completion handler is the shared TransitionCompleted.
        /// </summary>
        private void applyShowtimesTransition(Viewbox view)
        {
            TransitionEffect effect = new FadeTransitionEffect();
            Console.WriteLine("Using Transition Effect: " + effect.Name);

            RandomizedTransitionEffect random = effect as RandomizedTransitionEffect;
            if (random != null)
                random.RandomSeed = rand.NextDouble();

            // ***** SETUP AND INVOKE ANIMATION *************************************************
            DoubleAnimation animation = new DoubleAnimation(  // Create the desired animation
                0, 1,
                new Duration(TimeSpan.FromSeconds(5)),
                FillBehavior.HoldEnd);

            animation.AccelerationRatio = 0.5;
            animation.DecelerationRatio = 0.5;

            animation.Completed += TransitionCompleted;
            effect.BeginAnimation(TransitionEffect.ProgressProperty, animation);
            // *** IMPORTANT: ONLY REFERENCE EFFECTS WITHIN THE LAMBDAS  ***
            // *** IF YOU USE VARIABLES YOU WILL ENCOUNTER WEIRDNESS!!!  ***
            // **** SET THE TRANSITION EFFECT FROM OLD TO NEW ***********************************
            var oldImageBrush = new VisualBrush();
            oldImageBrush.Viewbox = new Rect(0, 0, view.ActualWidth, view.ActualHeight);
            oldImageBrush.ViewboxUnits = BrushMappingMode.Absolute;

            effect.OldImage = oldImageBrush;
            view.Effect = effect;
        }

        #region clearshowtimes
        /// <summary>
        /// On the UI thread, this detaches each Viewbox's child, clears the stack and hides it by
        /// setting its opacity to 0. A child that is not a Viewbox makes the foreach cast throw,
        /// which is swallowed, and the Clear still runs.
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
                        {
                            v.Child = null;
                        }

                        //stops OutOfMemoryException - seems to be caused by not properly disposing of adorners in the viewboxes.
                    }

                    catch { }

                    showtimeStack.Children.Clear();
                }

                catch (Exception c)
                {
                    Console.WriteLine("Error clearing showtimestack: " + c.Message);
                }

                showtimeStack.Opacity = 0;


            }));
        }

        /// <summary>
        /// The UI thread starts a worker that immediately dispatches clearShowTimesProcess back, so
        /// the clear lands later. ShowtimeCount is reset on the caller's thread at once.
        /// </summary>
        public void clearShowTimes()
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                Thread thrd = new Thread(new ThreadStart(clearShowTimesProcess));
                thrd.Start();
            }));
            ShowtimeCount = 0;
            
        }

        
        #endregion

        #region ShowtimeLogo
        /// <summary>
        /// Switches to the blank layout, then adds one box per showtime. With more than three
        /// showtimes, the whole list is added a second time so the scroll can run past the end, so
        /// five showtimes give ten boxes while ShowtimeCount stays 5. Any failure is logged.
        /// </summary>
        public void displayShowTimes(List<ShowtimeBox.ShowTimeObject> showtimelist)
        {
            try
            {
                ShowtimeCount = 0;
                showShowtimeInfo();
                foreach (ShowtimeBox.ShowTimeObject showtime in showtimelist)
                {
                    addShowtime(showtime);
                    ShowtimeCount++;
                }

                if (ShowtimeCount > 3)
                {
                    foreach (ShowTimeObject show in showtimelist)
                    {
                        addShowtime(show);
                    }
                }

                // scroll never returns, so it gets its own background thread, started only once.
                if (showtimeScrollThread == null || !showtimeScrollThread.IsAlive)
                {
                    showtimeScrollThread = new Thread(new ThreadStart(scroll));
                    showtimeScrollThread.IsBackground = true;
                    showtimeScrollThread.Start();
                }
            }

            catch
            {
                PosterController.LogWriter.WriteLine("Error displaying showtimes");
            }
        }

        #endregion

        /// <summary>
        /// Setter for the trailer gate; it returns the value it was given.
        /// </summary>
        public bool showTrailersOnThisDisplay(bool show)
        {
            ShowTrilersOnThisDisplay = show;

            return show;
        }

        /// <summary>
        /// Setter for the motion poster gate; it returns the value it was given.
        /// </summary>
        public bool showMotionPostersOnThisDisplay(bool show)
        {
            ShowMotionPostersOnThisDisplay = show;

            return show;
        }

        /// <summary>
        /// Moves the window horizontally at once; the Hidden-then-Visible pair re-shows it at the
        /// new place.
        /// </summary>
        public void setxpos(double xpos)
        {
            this.xpos = xpos;
            Window.Left = this.xpos;
            Window.Visibility = Visibility.Hidden;
            Window.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Same for the vertical position.
        /// </summary>
        public void setypos(double ypos)
        {
            this.ypos = ypos;
            Window.Top = this.ypos;
            Window.Visibility = Visibility.Hidden;
            Window.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Stores the layout width and applies it to the window directly, with no rotation swap.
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
        /// Title format example: ID 2 named "Lobby" gives "MoviePoster | ID-2 | Lobby".
        /// </summary>
        public void setDisplayID(int displayid, string friendlyname)
        {
            this.friendlyname = friendlyname;
            this.displayid = displayid;
            this.Title = "MoviePoster | ID-" + displayid + " | " + friendlyname;
        }

        /// <summary>
        /// Stores the flag. When it is true, the window goes through Normal at the stored position
        /// and then to Maximized, and is re-shown.
        /// </summary>
        public void setStartmaximized(bool startmaximized)
        {
            this.startMaximized = startmaximized;
            if (startMaximized == true)
            {
                WindowState = System.Windows.WindowState.Normal;
                Window.Left = xpos;
                Window.Top = ypos;
                WindowState = System.Windows.WindowState.Normal;
                WindowState = System.Windows.WindowState.Maximized;
                Window.Visibility = Visibility.Hidden;
                Window.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Interface entry: stores the angle for the player arguments and applies the layout
        /// rotation.
        /// </summary>
        void IMoviePosterView.setRotation(int rotation)
        {
            this.rotation = rotation;
            setRotation(this.rotation);
        }

        /// <summary>
        /// Moves to monitorid, shows the window, then plays the init clip. Every error is
        /// swallowed.
        /// </summary>
        public void show()
        {
            try
            {
                showOnMonitor(monitorid);
                this.Show();
                initMplayer();
            }

            catch
            {
                
            }
        }

        public void setAudioDevice(int audioDevice)
        {
            this.audioDevice = audioDevice;
        }

        /// <summary>
        /// The stored size follows the actual window size, so after a rotation the swapped values
        /// are what get saved.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            height = this.Height;
            width = this.Width;
            if (Properties.Settings.Default.autoSavePosition)
            {
                nfo.updateDisplaySizeAndPosition(displayid, xpos, ypos, width, height);
            }

        }

        /// <summary>
        /// Draws the display id in 500-point white text on a 600 by 850 bitmap and sends it as both
        /// poster and fanart. The tagline reads like "ID:2 | Lobby", so each screen can be matched
        /// to its id.
        /// </summary>
        public void identifyDisplay()
        {
            Bitmap poster = new Bitmap(600, 850);
            RectangleF positionRec = new RectangleF(0, 0, 600, 850);


            Graphics g = Graphics.FromImage(poster);
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
            g.DrawString(displayid.ToString(), new Font("Thaoma", 500), System.Drawing.Brushes.White, positionRec);

            g.Flush();
            g.Dispose();




                PosterDisplayObject info = new PosterDisplayObject();
                info.header = PosterDisplayHeader.NotPlaying;
                info.imdbid = "0";
                info.tagline = "ID:" + displayid + " | " + friendlyname;
                info.poster = ImageGetter.GetBitmapFromImage(poster);



                info.fanartImage = info.poster;

                this.InvokeDisplayUpdate(info, "identify display thread");
            


        }

        /// <summary>
        /// Turning this off makes showmouseThread always show the cursor.
        /// </summary>
        public void enableHideMouse(bool allowhide)
        {
            allowmousehide = allowhide;
        }

        /// <summary>
        /// Stores the index and moves the window to that screen immediately.
        /// </summary>
        public void setMonitorID(int monitorid)
        {
            this.monitorid = monitorid;
            showOnMonitor(this.monitorid);
        }

        public void setOnlyShowOnMonitor(bool onlyShowOnMonitor)
        {
            onlyshowonmonitor = onlyShowOnMonitor;
        }

        /// <summary>
        /// Reads all values on the UI thread, blocking the caller until done. The layout is always
        /// reported as landscape, and isMaximized reflects the live window state.
        /// </summary>
        public displayConfig getCurrentDisplayConfig()
        {
            displayConfig ret = new displayConfig();


            Dispatcher.Invoke(new Action(() => 
            {
                ret.layout = displayLayout.landscape;
                    ret.audiodevice = audioDevice;
                ret.height = this.Height;
                ret.width = this.Width;
                ret.xpos = xpos;
                ret.ypos = ypos;
                ret.rotation = rotation;
                ret.startmaximized = startMaximized;
                ret.showtrailers = ShowTrilersOnThisDisplay;
                ret.showmotionposters = ShowMotionPostersOnThisDisplay;
                ret.monitorid = monitorid;
                ret.displayid = displayid;
                ret.onlyShowOnMonitor = onlyshowonmonitor;
                ret.showtrivia = ShowTriviaOnThisDisplay;
                ret.showshowtimes = ShowShowtimesOnThisDisplay;
                ret.function = function;
                ret.visualoptions = visualOptions;
                ret.isMaximized = WindowState == System.Windows.WindowState.Maximized;
            }));

            return ret;
        }

        /// <summary>
        /// Setter for the trivia flag; it returns the stored value.
        /// </summary>
        public bool showTriviaOnThisDisplay(bool show)
        {
            ShowTriviaOnThisDisplay = show;
            return ShowTriviaOnThisDisplay;
        }

        /// <summary>
        /// Setter for the showtimes flag; it returns the stored value.
        /// </summary>
        public bool showShowtimesOnThisDisplay(bool show)
        {
            ShowShowtimesOnThisDisplay = show;
            return ShowShowtimesOnThisDisplay;
        }

        public void setDisplayFunction(displayFunction function)
        {
            this.function = function;
        }

        /// <summary>
        /// Also reloads the alternate banner for the new theme.
        /// </summary>
        public void setThemeName(String themeName)
        {
            this.themeName = themeName;
            theaterHeader = imgutil.getHeaderImage(PosterDisplayHeader.NotPlaying, themeName, "");
        }

        /// <summary>
        /// Stores the options and applies them at once.
        /// </summary>
        public void setVisualOptions(visualOptions visual)
        {
            this.visualOptions = visual;
            applyVisualOptions();
        }

        /// <summary>
        /// Each flag sets its element Visible or Hidden through a separate Invoke on the
        /// application dispatcher, so it can be called from any thread. showclock controls
        /// statusMessageText, and showpluginstatus overrides the ShowConnectionStatus setting.
        /// </summary>
        public void applyVisualOptions()
        {
            #region applysettings

            if (visualOptions.showaspect)
            {
                Application.Current.Dispatcher.Invoke(new Action(() => { aspectImage.Visibility = Visibility.Visible; }));
            }

            else
            {
                Application.Current.Dispatcher.Invoke(new Action(() => { aspectImage.Visibility = Visibility.Hidden; }));
            }

            if (visualOptions.showaudio)
            {
                Application.Current.Dispatcher.Invoke(new Action(() => { audioFormatImage.Visibility = Visibility.Visible; }));
            }

            else
            {
                Application.Current.Dispatcher.Invoke(new Action(() => { audioFormatImage.Visibility = Visibility.Hidden; }));
            }

            if (visualOptions.showclock)
            {
                Application.Current.Dispatcher.Invoke(new Action(() => { statusMessageText.Visibility = Visibility.Visible; }));
            }

            else
            {
                Application.Current.Dispatcher.Invoke(new Action(() => { statusMessageText.Visibility = Visibility.Hidden; }));
            }

            if (visualOptions.showheader)
            {
                Application.Current.Dispatcher.Invoke(new Action(() => { HeaderImagesGrid.Visibility = Visibility.Visible; }));
            }

            else
            {
                Application.Current.Dispatcher.Invoke(new Action(() => { HeaderImagesGrid.Visibility = Visibility.Hidden; }));
            }

            if (visualOptions.showmpaa)
            {
                Application.Current.Dispatcher.Invoke(new Action(() => { mpaaImage.Visibility = Visibility.Visible; }));
            }

            else
            {
                Application.Current.Dispatcher.Invoke(new Action(() => { mpaaImage.Visibility = Visibility.Hidden; }));
            }

            if (visualOptions.showpluginstatus)
            {
                Application.Current.Dispatcher.Invoke(new Action(() => { ConnectionStatusGrid.Visibility = Visibility.Visible; }));
            }

            else
            {
                Application.Current.Dispatcher.Invoke(new Action(() => {ConnectionStatusGrid.Visibility = Visibility.Hidden; }));
            }

            if (visualOptions.showrating)
            {
                Application.Current.Dispatcher.Invoke(new Action(() => { RatingsGrid.Visibility = Visibility.Visible; }));
            }

            else
            {
                Application.Current.Dispatcher.Invoke(new Action(() => { RatingsGrid.Visibility = Visibility.Hidden; }));
            }

            if (visualOptions.showresolution)
            {
                Application.Current.Dispatcher.Invoke(new Action(() => { resolutionImage.Visibility = Visibility.Visible; }));
            }

            else
            {
                Application.Current.Dispatcher.Invoke(new Action(() => { resolutionImage.Visibility = Visibility.Hidden; }));
            }

            if (visualOptions.showstudio)
            {
                Application.Current.Dispatcher.Invoke(new Action(() => { studioImage.Visibility = Visibility.Visible; }));
            }

            else
            {
                Application.Current.Dispatcher.Invoke(new Action(() => { studioImage.Visibility = Visibility.Hidden; }));
            }

            if(visualOptions.showtagline)
            {
                Application.Current.Dispatcher.Invoke(new Action(() => { taglineText.Visibility = Visibility.Visible; }));
            }

            else
            {
                Application.Current.Dispatcher.Invoke(new Action(() => { taglineText.Visibility = Visibility.Hidden; }));
            }

            // With start and end times on, the header labels and both time texts become visible.
            // With it off, this branch only hides the trailer icon and the time texts keep their
            // current state.
            if (visualOptions.showstartendtimes)
            {
                Application.Current.Dispatcher.Invoke(new Action(() => { startTimeHeaderText.Visibility = Visibility.Visible;
                endTimeHeaderText.Visibility = Visibility.Visible;
                TimeTextBlock.Visibility = Visibility.Visible;
                totalTimeTextBlock.Visibility = Visibility.Visible; }));
            }

            else
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    TrailerImage.Visibility = Visibility.Hidden;
                }));
            }
            #endregion
        }

        /// <summary>
        /// Animates the mediator's scrollable height multiplier over two seconds with a quartic
        /// ease-out. "down" runs from 0 to 100. "up" runs from 0 to the vertical offset divided by
        /// the scrollable width plus the percentage over 100, so 30 percent adds 0.3. Any other
        /// direction leaves From and To unset.
        /// </summary>
        public void animateScrollViewerHeight(string direction, double percentageOfHeight)
        {
            DoubleAnimation da = new DoubleAnimation();
            if (_scrollerReady)
            {
                if (direction == "up")
                {
                    da.From = 0;
                  da.To = ((ShowtimeScroll.VerticalOffset / ShowtimeScroll.ScrollableWidth)
                        + (percentageOfHeight/100));
                }

                if (direction == "down")
                {
                    da.From = 0;
                    da.To = 100;
                }
            }

            


            da.Duration = new Duration(TimeSpan.FromSeconds(2));
            QuarticEase qe = new QuarticEase();
            qe.EasingMode = EasingMode.EaseOut;
            da.EasingFunction = qe;
            _scrollerReady = false;
            Mediator.BeginAnimation(ScrollViewerOffsetMediator.ScrollableHeightMultiplierProperty, da);
        }

        /// <summary>
        /// animationX moves the vertical offset from its current value to y, and animationY moves
        /// the horizontal offset to x. Both run for duration milliseconds with 70% deceleration on
        /// the AnimatedScrollViewer's animatable offset properties.
        /// </summary>
        private void ScrollToPosition(double x, double y, double duration)
        {
            DoubleAnimation animationX = new DoubleAnimation();
            animationX.From = ShowtimeScroll.VerticalOffset;
            animationX.To = y;
            animationX.DecelerationRatio = 0.7;
            animationX.Duration = new Duration(TimeSpan.FromMilliseconds(duration));

            DoubleAnimation animationY = new DoubleAnimation();
            animationY.From = ShowtimeScroll.HorizontalOffset;
            animationY.To = x;
            animationY.DecelerationRatio = 0.7;
            animationY.Duration = new Duration(TimeSpan.FromMilliseconds(duration));


            Storyboard sb = new Storyboard();
            sb.Children.Add(animationX);
            sb.Children.Add(animationY);

            Storyboard.SetTarget(animationX, ShowtimeScroll);
            Storyboard.SetTargetProperty(animationX, new PropertyPath(AnimatedScrollViewer.CurrentVerticalOffsetProperty));

            Storyboard.SetTarget(animationY, ShowtimeScroll);
            Storyboard.SetTargetProperty(animationY, new PropertyPath(AnimatedScrollViewer.CurrentHorizontalOffsetProperty));

            sb.Begin();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            // Each click starts another scroll loop of its own, separate from
            // showtimeScrollThread.
            Thread thrd = new Thread(new ThreadStart(scroll));
            thrd.Start();
        }
       
        /// <summary>
        /// Scrolls vertically to l and keeps the horizontal offset at 0.
        /// </summary>
        private void scrollThread(int l, double duration)
        {
            ScrollToPosition(0, l, duration);
        }

        /// <summary>
        /// Never returns. It pauses the controller, then every ten seconds scrolls to box i at i ×
        /// 201: box 0 instantly, others over two seconds. With ShowtimeCount 3, the offsets are 0,
        /// 201 and 402. Then i = 3 resets to 0, snapping back to the top, and unless the paused
        /// setting is on, the controller is resumed and moved to the next poster. With
        /// ShowtimeCount 0, every pass wraps immediately.
        /// </summary>
        private void scroll()
        {
            controller.tPause();
            for (int i = 0; i <= ShowtimeCount; i++)
            {
                if (i == ShowtimeCount)
                {
                    i = 0;

                    if (!Properties.Settings.Default.paused)
                    {
                        controller.tUnpause();
                        controller.showNext();

                    }
                }


                ThreadStart threadDelegate = new ThreadStart(() =>
                {
                    object[] args = new object[2];
                        // The lambda reads the loop variable when the helper thread runs, which is
                        // right after it starts while this loop sleeps.
                        args[0] = i * 201;
                    if (i == 0)
                    {
                        args[1] = 0;
                    }
                    else
                    {

                        args[1] = 2000;
                    }


                    this.Dispatcher.Invoke(new Action<int, double>(scrollThread), args);
                });

                Thread thrd = new Thread(threadDelegate);
                while (thrd.ThreadState != System.Threading.ThreadState.Stopped && thrd.ThreadState != System.Threading.ThreadState.Unstarted && thrd.ThreadState != System.Threading.ThreadState.Aborted)
                {
                    Thread.Sleep(100);
                    thrd.Abort();
                }

                thrd = new Thread(threadDelegate);
                thrd.Name = "scrollthread";
                thrd.Start();
                Thread.Sleep(10000);

            }
            
        }

        /// <summary>
        /// Goes through the abort-and-replace status thread.
        /// </summary>
        public void showStatusMessage(string message)
        {
            updateStatusMessage(message);
        }

        /// <summary>
        /// Animates WindowGrid opacity from its current value to dimPercentage over dimDuration
        /// seconds, or over the fadeTimeSecs setting when dimDuration is null. For example, 0.2
        /// with a null duration and fadeTimeSecs 3 dims to 20% over three seconds. A failure to
        /// start the storyboard is swallowed.
        /// </summary>
        public void setDisplayDim(decimal dimPercentage, int? dimDuration)
        {
            this.Dispatcher.Invoke(new Action(() => {
                int fadeTime = Properties.Settings.Default.fadeTimeSecs;
                if (dimDuration != null)
                {
                    fadeTime = (int)dimDuration;
                }
                Storyboard sb = new Storyboard();

                DoubleAnimation daFadeOut = new DoubleAnimation();
                daFadeOut.Duration = new Duration(TimeSpan.FromSeconds(fadeTime));

                daFadeOut.From = WindowGrid.Opacity;
                daFadeOut.To = Convert.ToDouble(dimPercentage);
                Storyboard.SetTargetName(daFadeOut, WindowGrid.Name);
                Storyboard.SetTargetProperty(daFadeOut, new PropertyPath(Grid.OpacityProperty));
                sb.Children.Add(daFadeOut);

                try
                {
                    sb.Begin(this);
                }

                catch { }
            }));
        }
    }
}
