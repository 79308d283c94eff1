/*
 * Drives a modal settings window that loads every control from Properties.Settings.Default, from
 * display, display-group and IR configuration read through PosterUtilities.nfo_tools, and from the
 * plugins the controller has loaded. Combo boxes, folder pickers and color pickers write their
 * choice into the in-memory settings as soon as it changes. Checkbox lists, display tabs, group
 * edits and IR controls are read back only when Save runs. Save writes the configuration files,
 * updates the Startup-folder shortcut and persists the settings. Cancel calls Reload, which
 * discards in-memory changes that were never saved. The displays and displaygroups lists are
 * shared by the tab events, the group buttons and Save, which rewrite them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;

namespace MoviePoster
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : Window
    {
        /// <summary>
        /// TMDb client, created in the constructor with the API key and the stored language and
        /// used there to fetch the genre list.
        /// </summary>
        private WatTmdb.V3.Tmdb tmdb = null;
        /// <summary>
        /// In-memory display entries. The tab configurationChanged handler, the add and remove
        /// buttons and the group membership views keep this in step, and Save replaces it with what
        /// the tabs hold.
        /// </summary>
        private List<displayConfig> displays = new List<displayConfig>();
        /// <summary>
        /// Display groups shown in DisplayGroupsListBox. Each list item's Tag holds the same object
        /// as this list, so renaming through the item also renames the entry Save writes out.
        /// </summary>
        private List<displayGroupConfig> displaygroups = new List<displayGroupConfig>();
        /// <summary>
        /// IR commands loaded at startup and rebuilt from the IrCommandConfig controls when Save
        /// runs.
        /// </summary>
        private List<irCommand> irCommands = new List<irCommand>();
        private List<MediaPlayerInterface.MediaPlayerSettings> pluginsettings = new List<MediaPlayerInterface.MediaPlayerSettings>();
        private bool audiodevicesinitialized = false;
        /// <summary>
        /// Owner of the loaded plugins. It is also handed to each DisplayConfigTab.
        /// </summary>
        private PosterController controller;

        #region Constructors/Destructors
        /// <summary>
        /// Fills each section in a fixed order. Display groups are loaded before the display tabs
        /// because every DisplayConfigTab receives the group list. Sections that can fail
        /// (downloader check, plugins, genres, preview images, fonts) are wrapped so one failure
        /// does not stop the window from opening.
        /// </summary>
        public SettingsWindow(PosterController contr)
        {
            InitializeComponent();
            controller = contr;
            // The version label is the assembly's ProductVersion with
            // PosterController.versionsuffix appended after a space.
            string tmp = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).ProductVersion;
            tmp = tmp + " " + PosterController.versionsuffix;
            versionlabel.Content = tmp;

            //downloadqualitycombo
            foreach (YouTubeFmt yf in YouTubeFormats.getFormats())
            {
                // Both quality combos list the same YouTube formats. Each item's Tag keeps the
                // format code, which the SelectionChanged handlers cast to int and store. The item
                // whose code equals the saved setting becomes selected.
                ListBoxItem box = new ListBoxItem();
                box.Tag = yf.Code;
                box.Content = yf.Name;
                downloadQualityCombo.Items.Add(box);
                if (Properties.Settings.Default.TrailerDownloadFmt == yf.Code)
                {
                    downloadQualityCombo.SelectedItem = box;
                }
            }

            //streamqualitycombo
            foreach (YouTubeFmt yf in YouTubeFormats.getFormats())
            {
                ListBoxItem box = new ListBoxItem();
                box.Tag = yf.Code;
                box.Content = yf.Name;
                streamQualityCombo.Items.Add(box);
                if (Properties.Settings.Default.youtubefmt == yf.Code)
                {
                    streamQualityCombo.SelectedItem = box;
                }
            }

            //runonstartup
            string startupPath = Environment.GetFolderPath(Environment.SpecialFolder.Startup);
            // The checkbox shows whether MoviePoster.lnk exists in the user's Startup folder. Save
            // later creates or deletes shortcuts to match the box.
            string shortcutpath = Path.Combine(startupPath, "MoviePoster.lnk");
            if (!string.IsNullOrEmpty(shortcutpath) && File.Exists(shortcutpath))
            {
                RunOnStartupCheckBox.IsChecked = true;
            }
            else
            {
                RunOnStartupCheckBox.IsChecked = false;
            }
            // Removes a MoviePoster value from the current user's Run registry key, which leaves
            // the Startup-folder shortcut as the only startup entry this window manages. A missing
            // key or value throws, and the error is ignored.
            try
            {
                string appName = "MoviePoster";
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", true);
                key.DeleteValue(appName);
            }
            catch { }


            //initialize com port dropdowns
            foreach (string str in System.IO.Ports.SerialPort.GetPortNames())
            {
                // One item per serial port the system reports. The stored port name is matched as
                // an exact string, and with no match the combo keeps no selection.
                ListBoxItem box = new ListBoxItem();
                box.Content = str;
                ComPortCombo.Items.Add(box);
                if (Properties.Settings.Default.SerialPort == str)
                {
                    ComPortCombo.SelectedItem = box;
                }
                if (ComPortCombo.SelectedItem == null) { try { ComPortCombo.SelectedIndex = -1; } catch { } }
            }
            // Parity, handshake and stop-bit items carry plain text content. The matching handlers
            // store that same text in the settings, so a saved value is re-selected only when it
            // equals an item's text exactly, for example "RequestToSend".
            ComboBoxItem parityNone = new ComboBoxItem();
            parityNone.Content = "None";
            ComboBoxItem parityEven = new ComboBoxItem();
            parityEven.Content = "Even";
            ComboBoxItem parityOdd = new ComboBoxItem();
            parityOdd.Content = "Odd";
            ComboBoxItem parityMark = new ComboBoxItem();
            parityMark.Content = "Mark";
            ComboBoxItem paritySpace = new ComboBoxItem();
            paritySpace.Content = "Space";
            ParityCombo.Items.Add(parityNone);
            ParityCombo.Items.Add(parityEven);
            ParityCombo.Items.Add(parityOdd);
            ParityCombo.Items.Add(parityMark);
            ParityCombo.Items.Add(paritySpace);
            foreach (ComboBoxItem box in ParityCombo.Items)
            {
                if (box.Content.ToString() == Properties.Settings.Default.SerialParity)
                {
                    ParityCombo.SelectedItem = box;
                }
            }
            if (ParityCombo.SelectedItem == null)
            {
                ParityCombo.SelectedIndex = -1;
            }

            ComboBoxItem handshakeNone = new ComboBoxItem();
            handshakeNone.Content = "None";
            ComboBoxItem handshakeRts = new ComboBoxItem();
            handshakeRts.Content = "RequestToSend";
            ComboBoxItem handshakeRxsx = new ComboBoxItem();
            handshakeRxsx.Content = "RequestToSendXonXoff";
            ComboBoxItem handshakeXonXOff = new ComboBoxItem();
            handshakeXonXOff.Content = "XonXoff";

            HandshakeCombo.Items.Add(handshakeNone);
            HandshakeCombo.Items.Add(handshakeRts);
            HandshakeCombo.Items.Add(handshakeRxsx);
            HandshakeCombo.Items.Add(handshakeXonXOff);
            foreach (ComboBoxItem box in HandshakeCombo.Items)
            {
                if (box.Content.ToString() == Properties.Settings.Default.SerialHandshake)
                {
                    HandshakeCombo.SelectedItem = box;
                }
            }
            if (HandshakeCombo.SelectedItem == null)
            {
                HandshakeCombo.SelectedIndex = -1;
            }
            ComboBoxItem stopNone = new ComboBoxItem();
            stopNone.Content = "None";
            ComboBoxItem stopOne = new ComboBoxItem();
            stopOne.Content = "One";
            ComboBoxItem stopOnePointFive = new ComboBoxItem();
            stopOnePointFive.Content = "1.5";
            ComboBoxItem stopTwo = new ComboBoxItem();
            stopTwo.Content = "Two";
            StopBitCombo.Items.Add(stopNone);
            StopBitCombo.Items.Add(stopOne);
            StopBitCombo.Items.Add(stopOnePointFive);
            StopBitCombo.Items.Add(stopTwo);
            foreach (ComboBoxItem box in StopBitCombo.Items)
            {
                if (box.Content.ToString() == Properties.Settings.Default.SerialStop)
                {
                    StopBitCombo.SelectedItem = box;
                }
            }
            if (StopBitCombo.SelectedItem == null)
            {
                StopBitCombo.SelectedIndex = -1;
            }
            //================================ DISPLAYGROUPS ====================================//
            displaygroups = PosterUtilities.nfo_tools.getDisplayGroupConfig(-1);
            // Each list item's Tag is the displayGroupConfig object itself. The selection, rename
            // and delete handlers work through that reference.
            DisplayGroupsListBox.Items.Clear();
            foreach(displayGroupConfig displaygroup in displaygroups)
            {
                ListBoxItem itm = new ListBoxItem();
                itm.Tag = displaygroup;
                itm.Content = displaygroup.friendlyname;
                DisplayGroupsListBox.Items.Add(itm);
            }

            //================================ DISPLAYS ==============================//
            displays = PosterUtilities.nfo_tools.getDisplayConfig(-1);
            // One tab per stored display, built by addDisplayTab, which also attaches the remove
            // and configuration-changed handlers.
            DisplaysTabControl.Items.Clear();

            foreach (displayConfig displayconfig in displays)
            {
                addDisplayTab(displayconfig);
            }



            try
            {
                // Compares the latest downloader release with the version info recorded in
                // ytdlLocation and colors the status labels to match. Any failure here is ignored,
                // and the labels keep their markup values.
                ytdlUpdater.YtdlUpdater updater = new ytdlUpdater.YtdlUpdater("yt-dlp");

                ytdlUpdater.releasedownload ytdlasset = updater.getYTDLReleaseAsset();
                bool? updateAvailable = updater.isYTDLUpdateAvailable(ytdlasset, updater.getYTDLFileVersionInfo(locations.ytdlLocation));
                updateYtdlStatus(updateAvailable);
            }
            catch
            {

            }
            //================================ IRCODES ==============================//
            irCommands = PosterUtilities.nfo_tools.getIrConfig();
            // One IrCommandConfig control per stored command. Save reads them back in the same
            // order from IrCodesStackpanel's children.
            foreach (irCommand cmd in irCommands)
            {
                IrCommandConfig irc = new IrCommandConfig(cmd);
                IrCodesStackpanel.Children.Add(irc);
            }

            //======================== Plugins ==================================================//
            try
            {
                pluginsettings = new List<MediaPlayerInterface.MediaPlayerSettings>();
            }
            catch (Exception e)
            {
                Console.WriteLine("Error initializing pluginsettings: " + e.Message);
            }
            try
            {
                // The loop sits inside one try, so an exception from one plugin's settings stops
                // tabs for the plugins after it. The error is only written to the console.
                PluginSettingsTabControl.Items.Clear();
                foreach (MediaPlayerInterface.MediaPlayerInterface.IMediaPlayerInterface interfaceplugin in controller.loadedPlugins)
                {
                    addPluginSettingsTab(interfaceplugin);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error adding pluginsettings to GUI" + e.Message);
            }

            //============================= LANGUAGE ============================================//
            System.ComponentModel.CultureInfoConverter cnf = new System.ComponentModel.CultureInfoConverter();
            // CultureInfoConverter supplies the framework's standard cultures. Only neutral
            // cultures with a two-letter code are offered, and langcodes drops repeats, so "en"
            // appears once as, for example, "English (en)". The Tag keeps the bare code that Save
            // stores as the language.
            System.Collections.ICollection languages = cnf.GetStandardValues();
            //put language codes in a list to empty options
            List<string> langcodes = new List<string>();

            foreach (System.Globalization.CultureInfo culture in languages)
            {
                if (culture.IsNeutralCulture && !langcodes.Contains(culture.TwoLetterISOLanguageName) && culture.TwoLetterISOLanguageName.Length == 2)
                {
                   
                        ComboBoxItem box = new ComboBoxItem();
                        box.Tag = culture.TwoLetterISOLanguageName;
                        box.Content = culture.DisplayName + " (" + culture.TwoLetterISOLanguageName + ")";
                        languageComboBox.Items.Add(box);
                        if (Properties.Settings.Default.language == culture.TwoLetterISOLanguageName)
                        {
                            languageComboBox.SelectedItem = box;
                        }
                        langcodes.Add(culture.TwoLetterISOLanguageName);
                }
            }

            //============================= GENRES ============================================//
            tmdb = new WatTmdb.V3.Tmdb(MoviePosterCommon.APIKeys.tmdbkey, Properties.Settings.Default.language);

            try
            {
                // Merges the TMDb genre names for the current language into GenreList without
                // duplicates, then adds an empty entry and "Unknown" if they are absent. Save()
                // here persists all current settings at once, so Cancel's Reload does not undo
                // this merge. If the request fails, GenreList stays as it was.
                WatTmdb.V3.TmdbGenre genres = tmdb.GetGenreList(Properties.Settings.Default.language);
                if (Properties.Settings.Default.GenreList == null)
                {
                    Properties.Settings.Default.GenreList = new System.Collections.Specialized.StringCollection();
                }
                foreach (WatTmdb.V3.MovieGenre g in genres.genres)
                {
                    if (g != null && !Properties.Settings.Default.GenreList.Contains(g.name))
                    {
                        Properties.Settings.Default.GenreList.Add(g.name);
                    }

                }
                if (!Properties.Settings.Default.GenreList.Contains(""))
                { Properties.Settings.Default.GenreList.Add(""); }
                if (!Properties.Settings.Default.GenreList.Contains("Unknown"))
                { Properties.Settings.Default.GenreList.Add("Unknown"); }
                Properties.Settings.Default.Save();
            }
            catch
            {
            }
            // One checkbox per known genre, checked when it is in the Genres setting. saveGenres
            // turns the checked boxes back into that setting.
            foreach (string genre in Properties.Settings.Default.GenreList)
            {
                CheckBox cb = new CheckBox();
                cb.Content = genre;
                cb.IsChecked = Properties.Settings.Default.Genres.Contains(genre);
                GenresList.Items.Add(cb);
            }

            //============================= CUSTOM LISTS ============================================//
             foreach (string listfp in locations.getTriviaSubFolders())
            {

                // Each checkbox's Content is the folder string from getTriviaSubFolders.
                // saveTriviaSubFolders stores that text, so a folder stays checked only while the
                // same string comes back.
                CheckBox cb = new CheckBox();
                cb.Content = listfp;
                cb.IsChecked = Properties.Settings.Default.triviaSubFolders.Contains(listfp);
                triviaSubFolderList.Items.Add(cb);
            }
            //============================= THEMES ============================================//
            List<string> themepaths = Directory.GetDirectories(locations.themeLocation).ToList();
            // Theme folders from the user theme location come first, then the default themes. The
            // name is the folder name alone. If both places hold the same name, it is listed twice
            // and the later match, from the default folder, ends up selected.
            themepaths.AddRange(Directory.GetDirectories(locations.defaultThemesPath).ToList());

            foreach (string themepath in themepaths)
            {
                ListBoxItem box = new ListBoxItem();

                System.IO.DirectoryInfo foldername = new System.IO.DirectoryInfo(themepath);
                String themename = foldername.Name;
                box.Content = themename;
                themeComboBox.Items.Add(box);
                if (Properties.Settings.Default.Theme == themename)
                {
                    themeComboBox.SelectedItem = box;
                }
            }
            //Active list
            List<string> liststemp = Directory.GetFiles(locations.listLocation).ToList();
            

            // Lists are identified by file name without extension, for example "Favorites.txt"
            // becomes "Favorites". That name is what activeCustomLists stores.
            foreach (string listpath in liststemp)
            {
                CheckBox cb = new CheckBox();
              
                System.IO.FileInfo file = new System.IO.FileInfo(listpath);
                string name=(System.IO.Path.GetFileNameWithoutExtension(file.Name));
                cb.Content = name;
                cb.IsChecked = Properties.Settings.Default.activeCustomLists.Contains(name);
                customLists.Items.Add(cb);
            }
            //============================= COUNTRY CODE ============================================//
            System.Globalization.CultureInfo[] cultures;

            // Collects one RegionInfo per region from all specific cultures. Contains removes
            // duplicates, since several cultures share a region, and only codes shorter than three
            // characters are kept. The list is then sorted by region code.
            cultures = System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.SpecificCultures);

            List<System.Globalization.RegionInfo> countrylist = new List<System.Globalization.RegionInfo>();
            countrylist.Sort();
            foreach (System.Globalization.CultureInfo cul in cultures.OrderBy(f => f.TwoLetterISOLanguageName).ToList())
            {
                System.Globalization.RegionInfo ri = new System.Globalization.RegionInfo(cul.LCID);
                if (!countrylist.Contains(ri) && ri.TwoLetterISORegionName.Length<3)
                {
                    countrylist.Add(ri);
                }
            }

            countrylist.Sort(delegate (System.Globalization.RegionInfo e1, System.Globalization.RegionInfo e2)
            {
                return e1.TwoLetterISORegionName.CompareTo(e2.TwoLetterISORegionName);
            });


            foreach (System.Globalization.RegionInfo reg in countrylist)
            {

                // The label shows code and English name, such as "US | United States". The Tag
                // keeps only the code, which saveCountryCodes reads, so the label text never
                // reaches the settings.
                CheckBox cb = new CheckBox();
                string code = reg.TwoLetterISORegionName;
                string itemName = code + " | "+  reg.EnglishName;
                cb.Content = itemName;
                cb.Tag = code;
                cb.IsChecked = Properties.Settings.Default.tmdbProductionCountries.Contains(code);
                countryCodeList.Items.Add(cb);
            }


            //============================= TRANSITIONS ============================================//
            foreach (TransitionEffects.TransitionEffect te in Transitions.list)
            {
                // Effects without a name take the last segment of their ToString text through
                // ExtractName. That name is what the Transistions setting stores and compares.
                if (te.Name == null)
                {
                    te.Name = ExtractName(te);
                }
                CheckBox cb = new CheckBox();
                cb.IsChecked = Properties.Settings.Default.Transistions.Contains(te.Name);
                cb.Content = te.Name;
                effectsListBox.Items.Add(cb);
            }

            //============================= AUTO REBOOT ============================================//
            string[] weekdays = { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" };
            // Reboot day settings hold the weekday names and the day numbers "1" to "31" as
            // strings. The same strings are both checkbox contents and stored values.
            dayOfWeekListBox.Items.Clear();
            foreach (string day in weekdays)
            {
                CheckBox cb = new CheckBox();
                cb.IsChecked = Properties.Settings.Default.autoRebootDays.Contains(day);
                cb.Content = day;
                dayOfWeekListBox.Items.Add(cb);
            }

            dayOfMonthListBox.Items.Clear();
            for (int i = 1; i <= 31; i++)
            {
                string day = i.ToString();
                CheckBox cb = new CheckBox();
                cb.IsChecked = Properties.Settings.Default.autoRebootDate.Contains(day);
                cb.Content = day;
                dayOfMonthListBox.Items.Add(cb);
            }
            // The frequency items come from the markup. The one whose text equals autoRebootType
            // is selected.
            foreach (ComboBoxItem cb in rebootFrequencyCombo.Items)
            {
                if (cb.Content.ToString() == Properties.Settings.Default.autoRebootType)
                {
                    rebootFrequencyCombo.SelectedItem = cb;
                }
            }
            // autoRebootTime is a TimeSpan. Its ticks become a DateTime on the minimum date, so
            // the picker shows just that time of day, and saveAutoReboot keeps only TimeOfDay when
            // writing it back.
            autoRebootTime.Value = new DateTime(Properties.Settings.Default.autoRebootTime.Ticks);
            //============================= THEME OPTIONS ============================================//
                Application.Current.Dispatcher.Invoke(() => BannerPreviewImage.Source = ImageGetter.getHeaderImage(MoviePosterCommon.PosterDisplayHeader.Title, Properties.Settings.Default.Theme, ""));

                // Dispatcher.Invoke called on the UI thread runs the delegate immediately, so the
                // banner and theater logo previews are set before the constructor continues.
                Application.Current.Dispatcher.Invoke(() => PosterPreviewImage.Source = ImageGetter.GetBitmapFromImage(ImageGetter.getTheaterLogo(MoviePoster.Properties.Settings.Default.Theme)));
            
            try
            {
                // Each badge preview sits in its own try, so a flag image missing from the theme
                // leaves only that preview empty.
                Application.Current.Dispatcher.Invoke(() => AudioPreviewImage.Source = ImageGetter.getAudioFormatImage( Properties.Settings.Default.defaultAudioFlag, 0, MoviePoster.Properties.Settings.Default.Theme));
            }
            catch
            {
            }
             try
            {
                Application.Current.Dispatcher.Invoke(() => ResolutionPreviewImage.Source =ImageGetter.getResolutionImage(Properties.Settings.Default.defaultResolutionFlag, Properties.Settings.Default.Theme));
            }
            catch
            {
            }
             try
            {
                Application.Current.Dispatcher.Invoke(() => AspectPreviewImage.Source =ImageGetter.getAspectImage(Properties.Settings.Default.defaultAspectFlag, Properties.Settings.Default.Theme));
            }
            catch
            {
            }
            //============================= THEME STYLE ============================================//
            
            setTextColorPicker(fontColor, Properties.Settings.Default.TextColorHex);
            // Each picker is set from its stored hex string. Parsing errors are ignored inside
            // setTextColorPicker.
            setTextColorPicker(timeTextFontColor, Properties.Settings.Default.timeTextColor);
            setTextColorPicker(timeClockFontColor, Properties.Settings.Default.timeClockColor);
            setTextColorPicker(starColor1, Properties.Settings.Default.StarColor1);
            setTextColorPicker(starColor2, Properties.Settings.Default.StarColor2);
            setTextColorPicker(starColor3, Properties.Settings.Default.StarColor3);

            try
            {
                string localtextfont = Properties.Settings.Default.defaultTextFont;
                if (Properties.Settings.Default.textFont.Length > 3)
                {
                    localtextfont = Properties.Settings.Default.textFont;
                }
                System.Windows.Media.FontFamily fontFamily = new System.Windows.Media.FontFamily(localtextfont);
                
                
            }
            catch
            {
            }
        }

      

        /// <summary>
        /// Returns the text after the last dot of o.ToString(), for example "A.B.Fade" gives
        /// "Fade". Text without a dot comes back unchanged.
        /// </summary>
        private string ExtractName(object o)
        {
            string fullyQualified = o.ToString();
            int lastDot = fullyQualified.LastIndexOf('.');

            if (lastDot != -1) // if there is a "." in the name
                fullyQualified = fullyQualified.Substring(lastDot + 1);

            return fullyQualified;
        }
        #endregion

        #region save settings
        /// <summary>
        /// Each plugin tab holds a Grid whose children are PluginConfigTab controls, as built by
        /// addPluginSettingsTab. The last child's configuration is written to that plugin's own
        /// settings file.
        /// </summary>
        private void savePluginSettings()
        {
            foreach (TabItem tabi in PluginSettingsTabControl.Items)
            {


                MediaPlayerInterface.MediaPlayerSettings ms = null;
                foreach (PluginConfigTab pct in ((Grid)tabi.Content).Children)
                {
                    ms = pct.getConfig();
                }
                MediaPlayerInterface.MediaPlayerSettings.saveSettingsToFile(ms.settingsList, ms.fileLocation);
            }

        }

        /// <summary>
        /// Like the other save helpers, this clears the stored collection and refills it from the
        /// checked boxes, trimming surrounding double quotes so that "\"A\"" becomes A. If an
        /// exception is thrown, it is logged and the collection keeps whatever was added before the
        /// failure.
        /// </summary>
        private void saveTriviaSubFolders()
        {
            try
            {
                Properties.Settings.Default.triviaSubFolders.Clear();
                for (int i = 0; i < triviaSubFolderList.Items.Count; i++)
                {
                    if (((CheckBox)triviaSubFolderList.Items[i]).IsChecked == true)
                    {
                        string folder = ((CheckBox)triviaSubFolderList.Items[i]).Content.ToString().TrimStart('"').TrimEnd('"');
                        Properties.Settings.Default.triviaSubFolders.Add(folder);
                    }
                }
            }
            catch (Exception e)
            {
                PosterController.LogWriter.WriteLine("Error saving trivia Sub Folders: " + e.Message);
            }
        }


        /// <summary>
        /// Stores the checked list names, which are file names without extension, into
        /// activeCustomLists.
        /// </summary>
        private void saveCustomLists()
        {
            try
            {
                Properties.Settings.Default.activeCustomLists.Clear();
                for (int i = 0; i < customLists.Items.Count; i++)
                {
                    if (((CheckBox)customLists.Items[i]).IsChecked == true)
                    {
                        string filepath = ((CheckBox)customLists.Items[i]).Content.ToString().TrimStart('"').TrimEnd('"');

                        Properties.Settings.Default.activeCustomLists.Add(filepath);
                    }
                }
            }
            catch (Exception e)
            {
                PosterController.LogWriter.WriteLine("Error saving active custom lists: " + e.Message);
            }
        }


        /// <summary>
        /// Reads the Tag instead of the label, so "US | United States" is stored as "US".
        /// </summary>
        private void saveCountryCodes()
        {
            try
            {
                Properties.Settings.Default.tmdbProductionCountries.Clear();
                for (int i = 0; i < countryCodeList.Items.Count; i++)
                {
                    if (((CheckBox)countryCodeList.Items[i]).IsChecked == true)
                    {
                        string code = ((CheckBox)countryCodeList.Items[i]).Tag.ToString().TrimStart('"').TrimEnd('"');
                        Properties.Settings.Default.tmdbProductionCountries.Add(code);
                    }
                }
            }
            catch (Exception e)
            {
                PosterController.LogWriter.WriteLine("Error saving country codes: " + e.Message);
            }
        }
        /// <summary>
        /// Rebuilds the Genres setting from the checked genre boxes. Unchecked genres stay in
        /// GenreList but drop out of Genres.
        /// </summary>
        private void saveGenres()
        {
            try
            {
                Properties.Settings.Default.Genres.Clear();
                for (int i = 0; i < GenresList.Items.Count; i++)
                {
                    if (((CheckBox)GenresList.Items[i]).IsChecked == true)
                    {
                        string genre = ((CheckBox)GenresList.Items[i]).Content.ToString().TrimStart('"').TrimEnd('"');
                        Properties.Settings.Default.Genres.Add(genre);
                    }
                }
            }
            catch (Exception e)
            {
                PosterController.LogWriter.WriteLine("Error saving Genres: " + e.Message);
            }
        }

        /// <summary>
        /// Rebuilds the Transistions setting from the checked effect names, including boxes changed
        /// by the select-all and clear-all buttons.
        /// </summary>
        private void saveEffects()
        {
            try
            {
                Properties.Settings.Default.Transistions.Clear();
                for (int i = 0; i < effectsListBox.Items.Count; i++)
                {
                    if (((CheckBox)effectsListBox.Items[i]).IsChecked == true)
                    {
                        string effect = ((CheckBox)effectsListBox.Items[i]).Content.ToString().TrimStart('"').TrimEnd('"');
                        Properties.Settings.Default.Transistions.Add(effect);
                    }
                }
            }
            catch (Exception e)
            {
                PosterController.LogWriter.WriteLine("Error saving effects: " + e.Message);
            }
        }

        /// <summary>
        /// Writes the enabled flag, the frequency text and the time first, then clears and refills
        /// the weekday and day-of-month collections. An exception part way through leaves the
        /// earlier values already changed in memory.
        /// </summary>
        private void saveAutoReboot()
        {
            try
            {
                Properties.Settings.Default.autoReboot = (bool)autoRebootCheckBox.IsChecked;
                Properties.Settings.Default.autoRebootType = ((ComboBoxItem)rebootFrequencyCombo.SelectedItem).Content.ToString();
                // Only the time of day is kept. The date part of the picker value is dropped.
                Properties.Settings.Default.autoRebootTime = ((DateTime)autoRebootTime.Value).TimeOfDay;
                Properties.Settings.Default.autoRebootDays.Clear();
                Properties.Settings.Default.autoRebootDate.Clear();
                for (int i = 0; i < dayOfWeekListBox.Items.Count; i++)
                {
                    if (((CheckBox)dayOfWeekListBox.Items[i]).IsChecked == true)
                    {
                        string days = ((CheckBox)dayOfWeekListBox.Items[i]).Content.ToString().TrimStart('"').TrimEnd('"');
                        Properties.Settings.Default.autoRebootDays.Add(days);
                    }
                }
                for (int i = 0; i < dayOfMonthListBox.Items.Count; i++)
                {
                    if (((CheckBox)dayOfMonthListBox.Items[i]).IsChecked == true)
                    {
                        string date = ((CheckBox)dayOfMonthListBox.Items[i]).Content.ToString().TrimStart('"').TrimEnd('"');
                        Properties.Settings.Default.autoRebootDate.Add(date);

                    }
                }
            }
            catch (Exception e)
            {
                PosterController.LogWriter.WriteLine("Error saving autoReboot settings: " + e.Message);
            }
        }
        #endregion

        #region event handlers
        private void Window_Closing_1(object sender, System.ComponentModel.CancelEventArgs e)
        {

          
        }

        /// <summary>
        /// Reads configurations from the tabs in tab order through the TabItem, Grid,
        /// DisplayConfigTab nesting built by addDisplayTab. Save uses this list, not the cached
        /// displays field, as what gets written.
        /// </summary>
        private List<displayConfig> getConfigFromtabs()
        {
            List<displayConfig> output = new List<displayConfig>();
            foreach (TabItem tabItem in DisplaysTabControl.Items)
            {
                foreach (DisplayConfigTab tab in ((Grid)tabItem.Content).Children)
                {
                    output.Add(tab.configuration);
                }
            }
            return output;
        }
        /// <summary>
        /// Every child of IrCodesStackpanel has to be an IrCommandConfig, because the foreach casts
        /// each one.
        /// </summary>
        private List<irCommand> getIrConfigFromControls()
        {
            List<irCommand> output = new List<irCommand>();
            foreach (IrCommandConfig tab in IrCodesStackpanel.Children)
            {
                output.Add(tab.Command);
            }
            return output;
        }       
        /// <summary>
        /// Runs the collection helpers first, then writes the display, group and IR files, adjusts
        /// the startup shortcut and finally calls Save() on the settings. An exception at any step
        /// is logged and leaves the window open. Steps already done keep their changes, but Save()
        /// is not reached.
        /// </summary>
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                saveGenres();
                
                saveEffects();
                saveAutoReboot();

                // Throws when no language is selected. The catch below then logs it, and the
                // settings are not saved.
                Properties.Settings.Default.language = ((ComboBoxItem)languageComboBox.SelectedItem).Tag.ToString();


                saveTriviaSubFolders();
                saveCustomLists();
                saveCountryCodes();
                savePluginSettings();
                // The displays field is replaced by what the tabs hold before being written, so
                // tab edits that never raised configurationChanged are still saved.
                displays = getConfigFromtabs();
                PosterUtilities.nfo_tools.saveDisplayConfig(displays);
                PosterUtilities.nfo_tools.saveDisplayGroupConfig(displaygroups);
                irCommands = getIrConfigFromControls();
                PosterUtilities.nfo_tools.saveIrConfig(irCommands);
                // Checked creates or overwrites MoviePoster.lnk. Unchecked deletes every Startup
                // shortcut whose target ends with MoviePoster.exe.
                runOnStartup((bool)RunOnStartupCheckBox.IsChecked);
                Properties.Settings.Default.Save();



                // Setting DialogResult reports success to whoever opened the window with
                // ShowDialog.
                this.DialogResult = true;
                this.Close();

            }
            catch (Exception exc)
            {
                PosterController.LogWriter.WriteLine("Error saving settings: " + exc.Message);
            }
        }
        #endregion

        /// <summary>
        /// Reload drops every in-memory change made since the last save, including those written
        /// directly by the selection and picker handlers.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.Reload();
            this.Close();
        }
        #region OLD ui events
        /// <summary>
        /// The selected item's Tag holds the format code set in the constructor. The cast to int
        /// needs that boxed code to be an int.
        /// </summary>
        private void downloadQualityCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Properties.Settings.Default.TrailerDownloadFmt = (int)((ListBoxItem)((ComboBox)sender).SelectedItem).Tag;
        }

        private void streamQualityCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Properties.Settings.Default.youtubefmt = (int)((ListBoxItem)((ComboBox)sender).SelectedItem).Tag;
        }

        /// <summary>
        /// Builds a PayPal donation address from fixed fields and opens it with the default handler
        /// through Process.Start.
        /// </summary>
        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            string url = "";

            string business = "donations@mail.example";  // your paypal email
            string description = "MoviePoster";
            string country = "US";                  // AU, US, etc.
            string currency = "USD";                 // AUD, USD, etc.

            url += "https://www.paypal.com/cgi-bin/webscr?cmd=_donations&business=" + business + "&lc=" + country + "&item_name=" + description + "&currency_code=" + currency + "&bn=PP%2dDonationsBF";


            // Process.Start with an address relies on the shell to pick the browser.
            Process.Start(url);
        }

        private void Button_Click_cv(object sender, RoutedEventArgs e)
        {
            Process.Start("http://cinemavision.tv");
        }

        /// <summary>
        /// The readme and change log open by relative name, so they are found relative to the
        /// process working directory.
        /// </summary>
        private void Button_Click_4(object sender, RoutedEventArgs e)
        {

            Process.Start("ReadMe.txt");
        }

        private void Button_Click_5(object sender, RoutedEventArgs e)
        {

            Process.Start("changeLog.txt");
        }

        /// <summary>
        /// Opens the remote control page served on the local machine at the configured remotePort.
        /// </summary>
        private void Button_Click_6(object sender, RoutedEventArgs e)
        {
            Process.Start("Http://127.0.0.1:" + Properties.Settings.Default.remotePort + "/remote.html");
        }

        /// <summary>
        /// Stores the selected item's text as the custom list name.
        /// </summary>
        private void customListCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Properties.Settings.Default.customListName = (string)((ListBoxItem)((ComboBox)sender).SelectedItem).Content;
        }


        /// <summary>
        /// The chosen folder goes straight into the settings. It is persisted by Save or reverted
        /// by Cancel.
        /// </summary>
        private void Button_Click_7(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();

            System.Windows.Forms.DialogResult result = dialog.ShowDialog();

            if (System.Windows.Forms.DialogResult.OK == result)
            {
                Properties.Settings.Default.TriviaSourceFolder = dialog.SelectedPath;
            }
        }

        private void Test_On_Click(object sender, RoutedEventArgs e)
        {
            MPevents.TurnDisplayOn();
        }

        private void Test_Off_Click(object sender, RoutedEventArgs e)
        {
            MPevents.TurnDisplayOff();
        }

        /// <summary>
        /// The four serial handlers skip a null selection, because the constructor can leave a
        /// combo unselected. They store the item text, which the constructor later matches against.
        /// </summary>
        private void HandshakeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (HandshakeCombo.SelectedItem != null)
            {
                Properties.Settings.Default.SerialHandshake = ((ComboBoxItem)HandshakeCombo.SelectedItem).Content.ToString();
            }
        }

        private void ComPortCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ComPortCombo.SelectedItem != null)
            {
                Properties.Settings.Default.SerialPort = ((ListBoxItem)ComPortCombo.SelectedItem).Content.ToString();
            }
        }

        private void ParityCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ParityCombo.SelectedItem != null)
            {
                Properties.Settings.Default.SerialParity = ((ComboBoxItem)ParityCombo.SelectedItem).Content.ToString();
            }
        }

        private void StopBitCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (StopBitCombo.SelectedItem != null)
            {
                Properties.Settings.Default.SerialStop = ((ComboBoxItem)StopBitCombo.SelectedItem).Content.ToString();
            }
        }
        /// <summary>
        /// Stores the theme folder name and refreshes the audio, resolution and aspect previews,
        /// since those images come from the theme. Each refresh can fail on its own without
        /// stopping the others.
        /// </summary>
        private void themeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            if (this.themeComboBox.SelectedItem != null)
            {
                string name = ((ListBoxItem)this.themeComboBox.SelectedItem).Content.ToString();
                Properties.Settings.Default.Theme = name;


                try
                {
                    Application.Current.Dispatcher.Invoke(() => AudioPreviewImage.Source = ImageGetter.getAudioFormatImage(Properties.Settings.Default.defaultAudioFlag, 0, MoviePoster.Properties.Settings.Default.Theme));
                }
                catch
                {
                }
                try
                {
                    Application.Current.Dispatcher.Invoke(() => ResolutionPreviewImage.Source = ImageGetter.getResolutionImage(Properties.Settings.Default.defaultResolutionFlag, Properties.Settings.Default.Theme));
                }
                catch
                {
                }
                try
                {
                    Application.Current.Dispatcher.Invoke(() => AspectPreviewImage.Source = ImageGetter.getAspectImage(Properties.Settings.Default.defaultAspectFlag, Properties.Settings.Default.Theme));
                }
                catch
                {
                }
            }
        }
        private void Button_Click_8(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();

            System.Windows.Forms.DialogResult result = dialog.ShowDialog();

            if (System.Windows.Forms.DialogResult.OK == result)
            {
                Properties.Settings.Default.CustomFolderLocation = dialog.SelectedPath;
            }
        }

        /// <summary>
        /// Opens the registration window modally. This window waits until it closes.
        /// </summary>
        private void Button_Click_9(object sender, RoutedEventArgs e)
        {
            RegistrationWindow rw = new RegistrationWindow();
            rw.ShowDialog();
        }

        private void Button_Click_10(object sender, RoutedEventArgs e)
        {
            Process.Start("http://127.0.0.1:" + Properties.Settings.Default.remotePort + "/remote.html");
        }
        #endregion
        /// <summary>
        /// Gives an unnamed display the name "DisplayID-" plus its id, so id 3 shows as "ID: 3 :
        /// DisplayID-3". The tab's Tag keeps the int id, which dc_removeDisplay and
        /// getNextDisplayID read.
        /// </summary>
        private void addDisplayTab(displayConfig con)
        {
            TabItem newDisplay = new TabItem();

            if (con.friendlyname == null || con.friendlyname.Length == 0)
            {
                con.friendlyname = "DisplayID-" + con.displayid;
            }
            newDisplay.Header = "ID: " + con.displayid + " : " + con.friendlyname;
            Grid customgrid = new Grid();
            newDisplay.Content = customgrid;
            customgrid.Margin = new Thickness(0, 0, 0, 0);
            // The tab receives the shared group list and the controller. Its removeDisplay and
            // configurationChanged events feed the handlers below.
            DisplayConfigTab tab = new DisplayConfigTab(con, displaygroups,controller);
            tab.Margin = new Thickness(0);
            tab.removeDisplay += new EventHandler(dc_removeDisplay);

            tab.configurationChanged += dc_configurationChanged;
            customgrid.Children.Add(tab);

            newDisplay.Tag = con.displayid;

            DisplaysTabControl.Items.Add(newDisplay);
            DisplaysTabControl.InvalidateVisual();
        }
        /// <summary>
        /// Builds a settings tab for a plugin from its getSettings result, with the plugin name as
        /// header. It uses the same TabItem, Grid, control nesting that savePluginSettings expects.
        /// </summary>
        private void addPluginSettingsTab(MediaPlayerInterface.MediaPlayerInterface.IMediaPlayerInterface Imterfaceplugin)
        {
            MediaPlayerInterface.MediaPlayerSettings settings = Imterfaceplugin.getSettings();
            TabItem newTab = new TabItem();


            newTab.Header = settings.pluginName;

            Grid customgrid = new Grid();
            newTab.Content = customgrid;
            customgrid.Margin = new Thickness(0, 0, 0, 0);
            PluginConfigTab tab = new PluginConfigTab(settings);
            tab.Margin = new Thickness(0);

            tab.configurationChanged += plugin_configurationChanged;
            customgrid.Children.Add(tab);

            // The tab's Tag keeps the plugin instance itself.
            newTab.Tag = Imterfaceplugin;

            PluginSettingsTabControl.Items.Add(newTab);
            PluginSettingsTabControl.InvalidateVisual();
        }
        private void plugin_configurationChanged(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Replaces every displays entry that has the sender's display id with the tab's current
        /// configuration. After each removal, i is stepped back so the entry that shifts into that
        /// slot is still checked. The updated entry ends up last in the list.
        /// </summary>
        private void dc_configurationChanged(object sender, EventArgs e)
        {
            //reload the configuration from the tabs and save.
            displayConfig reloadconfig = ((DisplayConfigTab)sender).configuration;
            //apply changes to display dictionary

            for (int i = 0; i < displays.Count; i++)
            {
                if (displays[i].displayid == reloadconfig.displayid)
                {
                    displays.Remove(displays[i]);
                    i--;
                }
            }
            displays.Add(reloadconfig);
        }
        /// <summary>
        /// Finds the tab whose Tag equals the sender's display id and asks for confirmation. Only
        /// Yes removes it. No and Cancel both leave it in place.
        /// </summary>
        private void dc_removeDisplay(object sender, EventArgs e)
        {
            int removedisplayid = ((DisplayConfigTab)sender).configuration.displayid;

            for (int i = 0; i < DisplaysTabControl.Items.Count; i++)
            {
                try
                {
                    TabItem tab = (TabItem)DisplaysTabControl.Items[i];
                    if (tab.Tag != null && (int)tab.Tag == removedisplayid)
                    {
                        if (System.Windows.Forms.MessageBox.Show("Are you sure you want to remove this display? This operation cannot be undone.", "Warning", System.Windows.Forms.MessageBoxButtons.YesNoCancel, System.Windows.Forms.MessageBoxIcon.Warning) == System.Windows.Forms.DialogResult.Yes)
                        {

                            DisplaysTabControl.Items.Remove(tab);
                            // The display is removed from storage through nfo_tools at once, not
                            // at Save, and is also dropped from the displays list. Cancel does not
                            // restore it.
                            PosterUtilities.nfo_tools.removeDisplay(new int[] { removedisplayid });
                            for (int j = 0; j < displays.Count; j++)
                            {
                                if (displays[j].displayid == removedisplayid)
                                {
                                    displays.Remove(displays[j]);
                                    j--;
                                }
                            }

                            // Steps back after removing the tab so the next tab, which moves into
                            // index i, is not skipped.
                            i--;


                        }
                    }
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Returns one more than the largest display id among the tabs. Ids 1 and 3 give 4, and no
        /// tabs gives 1. Ids of removed displays can therefore come back when they were the
        /// highest.
        /// </summary>
        private int getNextDisplayID()
        {
            int nextID = 0;
            foreach (TabItem tab in DisplaysTabControl.Items)
            {
                if (tab.Tag != null && (int)tab.Tag > nextID)
                {
                    nextID = (int)tab.Tag;
                }
            }
            return nextID + 1;
        }

        /// <summary>
        /// Adds a new portrait display with fixed defaults in group "0", shows its tab, and appends
        /// it to displays. It is written to storage only when Save runs.
        /// </summary>
        private void Button_Click_11(object sender, RoutedEventArgs e)
        {
            // The fields are set directly on default(displayConfig), so displayConfig is a value
            // type here. The copy passed to the tab and the one added to displays are separate
            // values.
            displayConfig dc = default(displayConfig);
            dc.displayid = getNextDisplayID();
            dc.audiodevice = 0;
            dc.height = 720;
            dc.width = 400;
            dc.xpos = 0d;
            dc.ypos = 0d;
            dc.rotation = 0;
            dc.showtrailers = true;
            dc.startmaximized = true;
            dc.layout = displayLayout.portrait;
            dc.displaygroupid = "0";
            dc.friendlyname = "DisplayID-" + dc.displayid ;
            dc.visualoptions = new visualOptions();
            addDisplayTab(dc);
            displays.Add(dc);
        }
        /// <summary>
        /// Resets the cursor to the arrow while the mouse moves over the window.
        /// </summary>
        private void Window_MouseMove_1(object sender, MouseEventArgs e)
        {
            Mouse.SetCursor(Cursors.Arrow);
        }

        /// <summary>
        /// Checks every transition box. Nothing is stored until saveEffects runs during Save.
        /// </summary>
        private void Button_Click_12(object sender, RoutedEventArgs e)
        {
            try
            {
                for (int i = 0; i < effectsListBox.Items.Count; i++)
                {
                    ((CheckBox)effectsListBox.Items[i]).IsChecked = true;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Unchecks every transition box. Save then stores an empty Transistions collection.
        /// </summary>
        private void Button_Click_13(object sender, RoutedEventArgs e)
        {
            try
            {
                for (int i = 0; i < effectsListBox.Items.Count; i++)
                {
                    ((CheckBox)effectsListBox.Items[i]).IsChecked = false;
                }
            }
            catch
            {

            }
        }

        private void PluginSettingsTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void RunOnStartupCheckBox_Checked(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Called only from Save. Creating the shortcut is allowed to throw into Save's catch.
        /// Errors while deleting shortcuts are ignored.
        /// </summary>
        private void runOnStartup(bool add)
        {
            if (add)
            {
                CreateStartupFolderShortcut();

            }
            else
            {
                try
                {
                    DeleteStartupFolderShortcuts("MoviePoster.exe");
                }
                catch
                { }
            }
        }
        /// <summary>
        /// Stores the chosen cache folder immediately, like the other folder pickers.
        /// </summary>
        private void CacheBrowseButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();

            System.Windows.Forms.DialogResult result = dialog.ShowDialog();

            if (System.Windows.Forms.DialogResult.OK == result)
            {
                Properties.Settings.Default.cacheLocation = dialog.SelectedPath;
            }
        }

        /// <summary>
        /// The three reset buttons point their folder settings at fixed paths under the user's
        /// Documents folder, for example Documents\MoviePoster\Cache\Trivia for trivia.
        /// </summary>
        private void triviaLocationClearButton_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.TriviaSourceFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "MoviePoster", "Cache", "Trivia");
        }

        private void customLcationClearButton_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.CustomFolderLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "MoviePoster", "Cache", "Custom");
        }

        private void cacheLocationClearButton_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.cacheLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "MoviePoster", "Cache");
        }

        /// <summary>
        /// Clears the user poster path and shows the theme's theater logo again as the preview.
        /// </summary>
        private void DefaultTheaterPosterButton_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.userPosterFile = "";
            Application.Current.Dispatcher.Invoke(() => PosterPreviewImage.Source = ImageGetter.GetBitmapFromImage(ImageGetter.getTheaterLogo(MoviePoster.Properties.Settings.Default.Theme)));
          
        }

        /// <summary>
        /// Copies the chosen image into userPosterBannerLocation under its own file name, replacing
        /// any file with that name. The stored path and the preview both use the copy, not the
        /// original.
        /// </summary>
        private void SetTheaterPosterButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();


                dialog.FileName = "Welcome.png";

                dialog.Filter = "Image Files (*.png, *.jpg)|*.png;*.jpg";
                dialog.CheckFileExists = true;

                System.Windows.Forms.DialogResult result = dialog.ShowDialog();
                dialog.InitialDirectory = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                if (System.Windows.Forms.DialogResult.OK == result)
                {
                    string newfile = dialog.FileName;
                    string newlocation = Path.Combine(locations.userPosterBannerLocation, Path.GetFileName(newfile));
                   

                    File.Copy(newfile, newlocation, true);

                    Properties.Settings.Default.userPosterFile = newlocation;

                   BitmapSource poster= ImageGetter.GetBitmapFromImage( Bitmap.FromFile(newlocation));
                    Application.Current.Dispatcher.Invoke(() => PosterPreviewImage.Source = poster);


                }
            }
            catch (Exception exp)
            {
                PosterController.LogWriter.WriteLine("Error setting user banner file: " + exp.Message);
            }
        }

        /// <summary>
        /// Clears the user banner path and rebuilds the banner preview from the current theme's
        /// title header.
        /// </summary>
        private void DefaultTheaterBannerButton_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.userBannerFile = "";
            Application.Current.Dispatcher.Invoke(() => BannerPreviewImage.Source = ImageGetter.getHeaderImage(MoviePosterCommon.PosterDisplayHeader.Title, Properties.Settings.Default.Theme, ""));

        }

        /// <summary>
        /// Same flow as the poster picker, except the copied file becomes userBannerFile and the
        /// banner preview.
        /// </summary>
        private void SetTheaterBannerButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();


                dialog.FileName = "Home.png";

                dialog.Filter = "Image Files (*.png, *.jpg)|*.png;*.jpg";
                dialog.CheckFileExists = true;

                System.Windows.Forms.DialogResult result = dialog.ShowDialog();
                dialog.InitialDirectory = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                if (System.Windows.Forms.DialogResult.OK == result)
                {
                    string newfile = dialog.FileName;
                    string newlocation = Path.Combine(locations.userPosterBannerLocation, Path.GetFileName(newfile));


                    File.Copy(newfile, newlocation, true);

                    Properties.Settings.Default.userBannerFile = newlocation;

                    BitmapSource banner = ImageGetter.GetBitmapFromImage(Bitmap.FromFile(newlocation));
                    Application.Current.Dispatcher.Invoke(() => BannerPreviewImage.Source = banner);


                }
            }
            catch (Exception exp)
            {
                PosterController.LogWriter.WriteLine("Error setting user poster file: " + exp.Message);
            }
        }

        private void AddThemeButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();


                dialog.FileName = "Theme.7z";

                dialog.Filter = "MoviePoster Theme Files (*.7z)|*.7z";
                dialog.CheckFileExists = true;

                System.Windows.Forms.DialogResult result = dialog.ShowDialog();
                dialog.InitialDirectory = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                if (System.Windows.Forms.DialogResult.OK == result)
                {
                    string newfile = dialog.FileName;
                }
            }
            catch (Exception exp)
            {
                PosterController.LogWriter.WriteLine("Error setting user poster file: " + exp.Message);
            }
        }

        /// <summary>
        /// Mouse.OverrideCursor applies to the whole application until it is set back to null.
        /// </summary>
        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Arrow;
        }

        private void SetAudioButton_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();


                dialog.FileName = "";

                dialog.Filter = "Image Files (*.png, *.jpg)|*.png;*.jpg";
                dialog.CheckFileExists = true;
                // Uses the Logos\Audio folder of the user's copy of the theme when it exists, and
                // otherwise the one from the default themes. The picked image must come from the
                // chosen folder.
                string folder = Path.Combine(locations.themeLocation, Properties.Settings.Default.Theme, "Logos", "Audio");
                if (!System.IO.Directory.Exists(folder))
                {
                    folder = Path.Combine(locations.defaultThemesPath, Properties.Settings.Default.Theme, "Logos", "Audio");
                }
                dialog.InitialDirectory = folder;

                System.Windows.Forms.DialogResult result = dialog.ShowDialog();

                if (System.Windows.Forms.DialogResult.OK == result)
                {
                    // The directory is compared as an exact string, so the picked image must sit
                    // directly in the folder above. Until it does, the user is asked again, and
                    // cancelling the repeated dialog leaves the flag unchanged.
                    while (Path.GetDirectoryName(dialog.FileName) != folder)
                    {
                        System.Windows.MessageBox.Show("Please select image from the theme", "Wrong folder");
                        if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                            return;
                    }
                    System.IO.FileInfo info = new System.IO.FileInfo(dialog.FileName);
                    // The flag is the file name without its extension. "dtshd_ma.png" gives
                    // "dtshd_ma", the same form DefaultAudioButton_Click stores.
                    string shortname = info.Name.Substring(0, info.Name.Length - info.Extension.Length);


                    Properties.Settings.Default.defaultAudioFlag = shortname;
                    try
                    {
                        Application.Current.Dispatcher.Invoke(() => AudioPreviewImage.Source = ImageGetter.getAudioFormatImage(Properties.Settings.Default.defaultAudioFlag, 0, MoviePoster.Properties.Settings.Default.Theme));

                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception exp)
            {
                PosterController.LogWriter.WriteLine("Error setting default audio flag: " + exp.Message);
            }
        }

        private void SetAspectButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();


                dialog.FileName = "";

                dialog.Filter = "Image Files (*.png, *.jpg)|*.png;*.jpg";
                dialog.CheckFileExists = true;
                // The folder is chosen the same way as for audio, using the theme's
                // Logos\AspectRatio folder. A file from any other directory sends the user back to
                // the dialog.
                string folder = Path.Combine(locations.themeLocation, Properties.Settings.Default.Theme, "Logos", "AspectRatio");
                if (!System.IO.Directory.Exists(folder))
                {
                    folder = Path.Combine(locations.defaultThemesPath, Properties.Settings.Default.Theme, "Logos", "AspectRatio");
                }
                dialog.InitialDirectory = folder;

                System.Windows.Forms.DialogResult result = dialog.ShowDialog();

                if (System.Windows.Forms.DialogResult.OK == result)
                {
                    while (Path.GetDirectoryName(dialog.FileName) != folder)
                    {
                        System.Windows.MessageBox.Show("Please select image from the theme", "Wrong folder");
                        if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                            return;
                    }
                    System.IO.FileInfo info = new System.IO.FileInfo(dialog.FileName);
                    // Only the last extension is removed, so "2.35.png" gives "2.35", which
                    // matches the value the default-aspect button stores.
                    string shortname = info.Name.Substring(0, info.Name.Length - info.Extension.Length);


                    Properties.Settings.Default.defaultAspectFlag = shortname;
                    try
                    {
                        Application.Current.Dispatcher.Invoke(() => AspectPreviewImage.Source = ImageGetter.getAspectImage(Properties.Settings.Default.defaultAspectFlag, Properties.Settings.Default.Theme));

                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception exp)
            {
                PosterController.LogWriter.WriteLine("Error setting default aspect flag: " + exp.Message);
            }
        }

        private void SetResolutionButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();


                dialog.FileName = "";

                dialog.Filter = "Image Files (*.png, *.jpg)|*.png;*.jpg";
                dialog.CheckFileExists = true;
                // The folder is chosen the same way for resolution badges, using the theme's
                // Logos\Resolution folder.
                string folder = Path.Combine(locations.themeLocation, Properties.Settings.Default.Theme, "Logos", "Resolution");
                if (!System.IO.Directory.Exists(folder))
                {
                    folder = Path.Combine(locations.defaultThemesPath, Properties.Settings.Default.Theme, "Logos", "Resolution");
                }
                dialog.InitialDirectory = folder;

                System.Windows.Forms.DialogResult result = dialog.ShowDialog();

                if (System.Windows.Forms.DialogResult.OK == result)
                {
                    while (Path.GetDirectoryName(dialog.FileName) != folder)
                    {
                        System.Windows.MessageBox.Show("Please select image from the theme", "Wrong folder");
                        if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                            return;
                    }
                    System.IO.FileInfo info = new System.IO.FileInfo(dialog.FileName);
                    // "1080.png" becomes "1080", the value DefaultResolutionButton_Click restores.
                    string shortname = info.Name.Substring(0, info.Name.Length - info.Extension.Length);

                    Properties.Settings.Default.defaultResolutionFlag = shortname;
                    try
                    {
                        Application.Current.Dispatcher.Invoke(() => ResolutionPreviewImage.Source = ImageGetter.getResolutionImage(Properties.Settings.Default.defaultResolutionFlag, Properties.Settings.Default.Theme));

                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception exp)
            {
                PosterController.LogWriter.WriteLine("Error setting default resolution flag: " + exp.Message);
            }
        }

        /// <summary>
        /// The three default buttons set a fixed flag name and refresh only their own preview. A
        /// failed image lookup is ignored.
        /// </summary>
        private void DefaultAudioButton_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.defaultAudioFlag = "dtshd_ma";
            try
            {
                Application.Current.Dispatcher.Invoke(() => AudioPreviewImage.Source = ImageGetter.getAudioFormatImage(Properties.Settings.Default.defaultAudioFlag, 0, MoviePoster.Properties.Settings.Default.Theme));
            }
            catch
            {
            }
        }

        private void DefaultAspectButton_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.defaultAspectFlag = "2.35";
            try
            {
                Application.Current.Dispatcher.Invoke(() => AspectPreviewImage.Source = ImageGetter.getAspectImage(Properties.Settings.Default.defaultAspectFlag, Properties.Settings.Default.Theme));
            }
            catch
            {
            }
        }

        private void DefaultResolutionButton_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.defaultResolutionFlag = "1080";
            try
            {
                Application.Current.Dispatcher.Invoke(() => ResolutionPreviewImage.Source = ImageGetter.getResolutionImage(Properties.Settings.Default.defaultResolutionFlag, Properties.Settings.Default.Theme));
            }
            catch
            {
            }
        }

        private void FontChooser_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Console.WriteLine(FontChooser.SelectedValue);
        }

        /// <summary>
        /// Each color handler turns the picker's ARGB value into an eight-digit hex string through
        /// HexConverter and stores it in its own setting. setTextColorPicker reads that string
        /// back.
        /// </summary>
        private void fontColor_SelectedColorChanged(
            object sender, RoutedPropertyChangedEventArgs<System.Windows.Media.Color?> e)
        {
             string hexcode = SettingsWindow.HexConverter(System.Drawing.Color.FromArgb(
                fontColor.SelectedColor.Value.A, 
                fontColor.SelectedColor.Value.R,
                fontColor.SelectedColor.Value.G,
                fontColor.SelectedColor.Value.B));
            Properties.Settings.Default.TextColorHex = hexcode;
        }
        private void starColor1_SelectedColorChanged(
          object sender, RoutedPropertyChangedEventArgs<System.Windows.Media.Color?> e)
        {
            string hexcode = SettingsWindow.HexConverter(System.Drawing.Color.FromArgb(
               starColor1.SelectedColor.Value.A,
               starColor1.SelectedColor.Value.R,
               starColor1.SelectedColor.Value.G,
               starColor1.SelectedColor.Value.B));
            Properties.Settings.Default.StarColor1 = hexcode;
        }
        private void starColor2_SelectedColorChanged(
            object sender, RoutedPropertyChangedEventArgs<System.Windows.Media.Color?> e)
        {
            string hexcode = SettingsWindow.HexConverter(System.Drawing.Color.FromArgb(
               starColor2.SelectedColor.Value.A,
               starColor2.SelectedColor.Value.R,
               starColor2.SelectedColor.Value.G,
               starColor2.SelectedColor.Value.B));
            Properties.Settings.Default.StarColor2 = hexcode;
        }
        private void starColor3_SelectedColorChanged(
            object sender, RoutedPropertyChangedEventArgs<System.Windows.Media.Color?> e)
        {
            string hexcode = SettingsWindow.HexConverter(System.Drawing.Color.FromArgb(
               starColor3.SelectedColor.Value.A,
               starColor3.SelectedColor.Value.R,
               starColor3.SelectedColor.Value.G,
               starColor3.SelectedColor.Value.B));
            Properties.Settings.Default.StarColor3 = hexcode;
        }


        /// <summary>
        /// Each channel becomes two uppercase hex digits in A, R, G, B order. A=255, R=16, G=0,
        /// B=171 gives "#FF1000AB".
        /// </summary>
        private static String HexConverter(System.Drawing.Color c)
        {
            return "#" + c.A.ToString("X2") + c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
        }

        /// <summary>
        /// Gives decimal channels without alpha. R=16, G=0, B=171 gives "RGB(16,0,171)".
        /// </summary>
        private static String RGBConverter(System.Drawing.Color c)
        {
            return "RGB(" + c.R.ToString() + "," + c.G.ToString() + "," + c.B.ToString() + ")";
        }

        /// <summary>
        /// Copies the default font and color into the text style settings, then updates the picker
        /// so it shows the restored color.
        /// </summary>
        private void DefaultTextStyleButton_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.textFont = Properties.Settings.Default.defaultTextFont;
            Properties.Settings.Default.TextColorHex = Properties.Settings.Default.defaultTextColorHex;
            setTextColorPicker(this.fontColor, Properties.Settings.Default.TextColorHex);
        }
        /// <summary>
        /// Six-digit values such as "#F5F5F5" have no alpha part, and ColorConverter reads them as
        /// fully opaque.
        /// </summary>
        private void DefaultStarStyleButton_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.StarColor1 = "#FF9B9B9B";
            Properties.Settings.Default.StarColor2 = "#F5F5F5";
            Properties.Settings.Default.StarColor3 = "#FFEAE8E8";
            setTextColorPicker(starColor1, Properties.Settings.Default.StarColor1);
            setTextColorPicker(starColor2, Properties.Settings.Default.StarColor2);
            setTextColorPicker(starColor3, Properties.Settings.Default.StarColor3);
        }

        /// <summary>
        /// Parses a hex string with WPF's ColorConverter and shows it in the given picker. A string
        /// that cannot be parsed throws, and the error is ignored, leaving the picker's color
        /// unchanged.
        /// </summary>
        private void setTextColorPicker(Xceed.Wpf.Toolkit.ColorPicker picker, string colorHex)
        {
            try
            {
                string localtextcolour = Properties.Settings.Default.defaultTextColorHex;
                if (Properties.Settings.Default.TextColorHex.Length > 3)
                {
                    localtextcolour = colorHex;
                }
                System.Windows.Media.Color foreColor = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(localtextcolour);
                picker.SelectedColor = foreColor;
            }
            catch
            {
            }
        }

        /// <summary>
        /// The time-text and clock reset buttons both copy the general default font and color into
        /// their own settings.
        /// </summary>
        private void DefaultTimeTextStyleButton_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.timeTextFont= Properties.Settings.Default.defaultTextFont;
            Properties.Settings.Default.timeTextColor = Properties.Settings.Default.defaultTextColorHex;
            setTextColorPicker(timeTextFontColor, Properties.Settings.Default.timeTextColor);
        }

        private void DefaultClockStyleButton_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.timeClockFont = Properties.Settings.Default.defaultTextFont;
            Properties.Settings.Default.timeClockColor = Properties.Settings.Default.defaultTextColorHex;
            setTextColorPicker(timeClockFontColor, Properties.Settings.Default.timeClockColor);
        }

        private void timeClockFontColor_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<System.Windows.Media.Color?> e)
        {
            string hexcode = SettingsWindow.HexConverter(System.Drawing.Color.FromArgb(
                timeClockFontColor.SelectedColor.Value.A,
                timeClockFontColor.SelectedColor.Value.R,
                timeClockFontColor.SelectedColor.Value.G,
                timeClockFontColor.SelectedColor.Value.B));
            Properties.Settings.Default.timeClockColor = hexcode;
        }

        private void timeTextFontColor_SelectedColorChanged(object sender, RoutedPropertyChangedEventArgs<System.Windows.Media.Color?> e)
        {
            string hexcode = SettingsWindow.HexConverter(System.Drawing.Color.FromArgb(
              timeTextFontColor.SelectedColor.Value.A,
              timeTextFontColor.SelectedColor.Value.R,
              timeTextFontColor.SelectedColor.Value.G,
              timeTextFontColor.SelectedColor.Value.B));
            Properties.Settings.Default.timeTextColor = hexcode;
        }

        /// <summary>
        /// Writes MoviePoster.lnk to the Startup folder through the Windows Script Host shell
        /// object. Its target is MoviePoster.exe in the running assembly's folder, and Save
        /// replaces any existing file with that name.
        /// </summary>
        public  void CreateStartupFolderShortcut()
        {
            // get startup folder path
            string startupFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Startup);
            // create the shell shortcut object
            IWshRuntimeLibrary.IWshShell wsh = new IWshRuntimeLibrary.WshShellClass();
            // create the shell shortcut as a .lnk file
            IWshRuntimeLibrary.IWshShortcut isc = (IWshRuntimeLibrary.IWshShortcut)wsh.CreateShortcut(startupFolderPath + "\\" +
            "MoviePoster.lnk");
            // set the shortcut properties
            isc.TargetPath = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "MoviePoster.exe");
            isc.WorkingDirectory = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            isc.Description = "Launch MoviePoster";
            isc.Save();
        }
        /// <summary>
        /// Checks only files directly in the Startup folder. Any .lnk whose target path ends with
        /// targetExeName, ignoring case, is deleted, whatever the shortcut file is called.
        /// </summary>
        public void DeleteStartupFolderShortcuts(string targetExeName)
        {

            string startupFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Startup);
            // define a directory info object for the directory
            // that contains the shortcuts

            System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(startupFolderPath);
            // process all the shortcuts in Startup folder
            // without including the ones in the subdirectories
            foreach (System.IO.FileInfo fi in di.GetFiles("*.lnk"))
            {
                // check if the target name is matching
                if (GetShortcutTargetFile(fi.FullName).EndsWith(targetExeName,
                StringComparison.InvariantCultureIgnoreCase))
                {
                    // if yes, delete the shortcut file
                    System.IO.File.Delete(fi.FullName);
                }
            }

        }

        private string GetShortcutTargetFile(string shortcutFilename)
        {
            // Opening an existing .lnk through the shell loads it, so TargetPath is the path it
            // points at.
            IWshRuntimeLibrary.IWshShell wsh = new IWshRuntimeLibrary.WshShellClass();
            return ((IWshRuntimeLibrary.IWshShortcut)wsh.CreateShortcut(shortcutFilename)).TargetPath;
        }


        /// <summary>
        /// Returns one more than the largest group id. Groups 0 and 2 give 3, and an empty list
        /// gives 1.
        /// </summary>
        private int getNextDisplayGroupID()
        {
            int nextGroupID = 0;
            foreach (displayGroupConfig config in displaygroups)
            {
                if (config.displaygroupid >= nextGroupID)
                {
                    nextGroupID = config.displaygroupid;
                }
            }
            return nextGroupID + 1;
        }
        /// <summary>
        /// The new group exists only in memory until Save writes displaygroups.
        /// </summary>
        private void addDisplayGroupButton_Click(object sender, RoutedEventArgs e)
        {
            displayGroupConfig config = new displayGroupConfig();
            config.displaygroupid = getNextDisplayGroupID();
            config.friendlyname = "DisplayGroup-" + config.displaygroupid ;
            displaygroups.Add(config);

            // The list box is rebuilt from displaygroups, so each item's Tag points at the current
            // group objects.
            DisplayGroupsListBox.Items.Clear();
            foreach (displayGroupConfig displaygroup in displaygroups)
            {
                ListBoxItem itm = new ListBoxItem();
                itm.Tag = displaygroup;
                itm.Content = displaygroup.friendlyname;
                DisplayGroupsListBox.Items.Add(itm);
            }
        }

        /// <summary>
        /// Refuses to delete a group that still has displays in it or that is the only group left.
        /// Otherwise it removes the same object from displaygroups and from the list, then selects
        /// the first remaining group.
        /// </summary>
        private void deleteDisplayGroupButton_Click(object sender, RoutedEventArgs e)
        {
            if (DisplayGroupsListBox.SelectedItem == null)
                return;
            bool displaysFound = false;
            foreach (displayConfig display in displays)
            {
                // Display entries keep the group id as a string, so the int id is compared through
                // ToString: group 2 matches "2".
                if (display.displaygroupid == ((displayGroupConfig)((ListBoxItem)DisplayGroupsListBox.SelectedItem).Tag).displaygroupid.ToString())
                {
                    displaysFound = true;
                }
            }
            if (displaysFound)
            {
                MessageBox.Show("Unable to remove DisplayGroup: " + ((displayGroupConfig)((ListBoxItem)DisplayGroupsListBox.SelectedItem).Tag).friendlyname + ". This DisplayGroup contains assigned displays. Please remove all displays from this DisplayGroup.");
                return;
            }
            if (DisplayGroupsListBox.Items.Count <= 1)
            {
                MessageBox.Show("Unable to remove DisplayGroup: " + ((displayGroupConfig)((ListBoxItem)DisplayGroupsListBox.SelectedItem).Tag).friendlyname + ". There must be at least one DisplayGroup.");
                return;
            }
            displaygroups.Remove((displayGroupConfig)((ListBoxItem)DisplayGroupsListBox.SelectedItem).Tag);
            DisplayGroupsListBox.Items.Remove(DisplayGroupsListBox.SelectedItem);
            if (DisplayGroupsListBox.Items.Count > 0)
            {
                DisplayGroupsListBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Shows the selected group's id and name, and lists the entries in displays whose group id
        /// string matches. Unnamed displays are shown as "DisplayID-" plus their id.
        /// </summary>
        private void DisplayGroupsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DisplayGroupsListBox.SelectedItem != null)
            {
                try
                {
                    displayGroupConfig dgc = (displayGroupConfig)((ListBoxItem)DisplayGroupsListBox.SelectedItem).Tag;
                    DisplayGroupIDLabel.Content = dgc.displaygroupid;
                    textboxDisplayGroupName.Text = dgc.friendlyname;
                    DisplayGroupMembersListBox.Items.Clear();
                    foreach (displayConfig dc in displays)
                    {
                        if (dc.displaygroupid == dgc.displaygroupid.ToString())
                        {
                            ListBoxItem itm = new ListBoxItem();
                          
                            string friendlyName = (dc.friendlyname == null || dc.friendlyname.Length == 0) ? "DisplayID-" + dc.displayid : dc.friendlyname;
                            itm.Content = "ID:" + dc.displayid + " | " + friendlyName +" | Function: " + dc.function;
                            DisplayGroupMembersListBox.Items.Add(itm);
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Darn it.... " + ex.Message);
                }

            }
        }

        /// <summary>
        /// Because the Tag is the shared group object, the new name reaches displaygroups and is
        /// written at Save. The list item text is updated to match.
        /// </summary>
        private void textboxName_LostFocus(object sender, RoutedEventArgs e)
        {
            if (DisplayGroupsListBox.SelectedItem == null)
                return;
            ((displayGroupConfig)((ListBoxItem)DisplayGroupsListBox.SelectedItem).Tag).friendlyname = textboxDisplayGroupName.Text;
            ((ListBoxItem)DisplayGroupsListBox.SelectedItem).Content = textboxDisplayGroupName.Text;
        }
        

        private void rebootFrequencyCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Downloads yt-dlp.exe into ytdlLocation only when the release is newer than the recorded
        /// version, and records the release info after a successful download. It then checks again
        /// and recolors the labels. This handler has no try, so a failure in any updater call
        /// propagates out of the click.
        /// </summary>
        private void UpdateYTDLButton_Click(object sender, RoutedEventArgs e)
        {
            ytdlUpdater.YtdlUpdater updater = new ytdlUpdater.YtdlUpdater("yt-dlp");
            
            ytdlUpdater.releasedownload ytdlasset = updater.getYTDLReleaseAsset();
            bool? updateAvailable = updater.isYTDLUpdateAvailable(ytdlasset, updater.getYTDLFileVersionInfo(locations.ytdlLocation));

            if (updateAvailable == true)
            {
                if (updater.downloadRelease(ytdlasset, locations.ytdlLocation, "yt-dlp.exe", true))
                {
                    updater.updateFileVersionInfo(locations.ytdlLocation, ytdlasset);

                }

            }
            updateAvailable = updater.isYTDLUpdateAvailable(ytdlasset, updater.getYTDLFileVersionInfo(locations.ytdlLocation));

            updateYtdlStatus(updateAvailable);
        }

        /// <summary>
        /// Downloads the ffmpeg archive asset into the same folder and records its release info on
        /// success. The labels are then refreshed from a fresh downloader check.
        /// </summary>
        private void UpdateFFMPEGButton_Click(object sender, RoutedEventArgs e)
        {
            ytdlUpdater.YtdlUpdater updater = new ytdlUpdater.YtdlUpdater("yt-dlp");

            ytdlUpdater.releasedownload ytdlasset = updater.getFFMPEGReleaseAsset();
            bool? updateAvailable = true;

            if (updateAvailable == true)
            {
                if (updater.downloadRelease(ytdlasset, locations.ytdlLocation, "ffmpeg-master-latest-win64-gpl.zip", true))
                {
                    updater.updateFileVersionInfo(locations.ytdlLocation, ytdlasset);

                }

            }
           updateAvailable = updater.isYTDLUpdateAvailable(ytdlasset, updater.getYTDLFileVersionInfo(locations.ytdlLocation));

            updateYtdlStatus(updateAvailable);
        }

        /// <summary>
        /// Shows the path and file version of the downloader and ffmpeg executables, or "missing".
        /// Red means an update is available and green means up to date. A null result leaves the
        /// color as it was.
        /// </summary>
        private void updateYtdlStatus(bool? updateAvailable)
        {
            string ytdlexe = Path.Combine(locations.ytdlLocation, "yt-dlp.exe");
            string ffmpegexe= Path.Combine(locations.ytdlLocation,"ffmpeg.exe");

            // When yt-dlp.exe is not in ytdlLocation, the bundled folder is used, with
            // youtube-dl.exe as a second choice. ffmpeg is then also looked up in the bundled
            // folder, even if a copy exists in ytdlLocation.
            if (!File.Exists(ytdlexe))
            {
                ytdlexe = Path.Combine(locations.defaultYtdlPath,"yt-dlp.exe");
                if (!File.Exists(ytdlexe))
                {
                    ytdlexe = Path.Combine(locations.defaultYtdlPath, "youtube-dl.exe");
                }
                ffmpegexe= Path.Combine(locations.defaultYtdlPath,"ffmpeg.exe");
            }
            if (File.Exists(ytdlexe))
            {
                FileVersionInfo localinfo = FileVersionInfo.GetVersionInfo(ytdlexe);
                string version = localinfo.FileVersion;
                ytdlversionlabel.Content = version;
                ytdlpathlabel.Content = ytdlexe;
                if (updateAvailable == true)
                {
                    ytdlversionlabel.Foreground = System.Windows.Media.Brushes.Red;
                }
                else if (updateAvailable == false)
                {
                    ytdlversionlabel.Foreground = System.Windows.Media.Brushes.Green;
                }
            }
            else
            {
                ytdlversionlabel.Content = "missing";
                ytdlpathlabel.Content = "missing";
            }
            if (File.Exists(ffmpegexe))
            {
                FileVersionInfo ffmpeginfo = FileVersionInfo.GetVersionInfo(ffmpegexe);
                ffmpegpathlabel.Content = ffmpegexe;
                ffmpegversionlabel.Content = ffmpeginfo.FileVersion;
            }
            else
            {
                ffmpegpathlabel.Content = "missing";
                ffmpegversionlabel.Content = "missing";
            }
        }

        private void CheckYTDLButton_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// The three folder buttons open Explorer at the cache root, the settings folder and the
        /// log folder.
        /// </summary>
        private void Button_Cache_Folder_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("explorer.exe", locations.cacheRootLocation);
        }

        private void Button_Settings_Folder_Click(object sender, RoutedEventArgs e)
        {
               // The MoviePoster folder under LocalApplicationData.
               string settingsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"MoviePoster");
            Process.Start("explorer.exe", settingsFolder);
        }

        private void Button_Logs_Folder_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("explorer.exe", locations.logLocation);
        }
    }
}
