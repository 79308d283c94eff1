/*
 * Binds one display's settings object to a WPF editor panel. The constructor copies each field of
 * the displayConfig into text boxes, check boxes and combo boxes and fills the audio-device,
 * monitor and display-group lists, and only then sets isInitialized. After that, most control
 * handlers write their value straight back into the same displayConfig instance the caller passed
 * in and raise configurationChanged so the owner can react; during construction they are skipped
 * or only rewrite the loaded value. A few handlers reach through the PosterController to running
 * views whose display id matches, to move them to a chosen monitor or to start and stop casting,
 * and removal is passed to the owner through removeDisplay.
 */
using MoviePoster.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Windows.Controls;

namespace MoviePoster
{
    /// <summary>
    /// Interaction logic for DisplayConfigTab.xaml
    /// </summary>
    public partial class DisplayConfigTab : UserControl
    {
        /// <summary>
        /// Descriptions returned by soundCardTest, in DirectSound enumeration order; the Tag of
        /// each AudioDeviceCombo item is its index in this list, and that index is what gets stored
        /// as configuration.audiodevice.
        /// </summary>
        List<string> audioDevices;
        /// <summary>
        /// Set only after the constructor has filled AudioDeviceCombo and picked its selection, so
        /// the selections made while filling do not overwrite configuration.audiodevicename with
        /// the first device.
        /// </summary>
        bool audiodevicesinitialized;

        /// <summary>
        /// The constructor replaces this default with the caller's object, so every handler edits
        /// the caller's displayConfig in place and getConfig hands back that same instance.
        /// </summary>
        public displayConfig configuration = new displayConfig();
        /// <summary>
        /// False for the whole constructor; the change handlers test it so that loading values into
        /// controls is not echoed back as user edits and does not raise configurationChanged.
        /// </summary>
        private bool isInitialized = false;
        /// <summary>
        /// Holds the list passed to the constructor rather than a copy, so
        /// DisplayGroupCombo_DropDownOpened picks up groups the owner adds, renames or removes
        /// later.
        /// </summary>
        private List<displayGroupConfig> displayGroups = new List<displayGroupConfig>();
        /// <summary>
        /// Used by the monitor and cast handlers to walk the live display groups and find views
        /// whose current display id equals this tab's.
        /// </summary>
        private PosterController controller;



        /// <summary>
        /// Collection enumerated by soundCardTest; reassigned on each call.
        /// </summary>
        private Microsoft.DirectX.DirectSound.DevicesCollection myDevices;

        /// <summary>
        /// Builds only the XAML controls; no configuration is loaded and isInitialized stays false,
        /// so every guarded handler ignores changes.
        /// </summary>
        public DisplayConfigTab()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Loads config into the controls in a fixed order: link, geometry, flags, cast settings,
        /// name, function, group, layout, audio devices, monitors. Control assignments here raise
        /// no configurationChanged, but some fields are still written back into config when missing
        /// or unmatched: friendlyname, displaygroupid, and the audio device name and index.
        /// </summary>
        public DisplayConfigTab(displayConfig config, List<displayGroupConfig> DisplayGroups, PosterController Controller)
        {
            this.InitializeComponent();

            isInitialized = false;
            this.configuration = config;
            this.controller = Controller;

            // get current IP address string since there are localhost overrides
            var addresses = System.Net.Dns.GetHostAddresses(System.Net.Dns.GetHostName());
            string ipaddy = System.Net.Dns.GetHostName();
            if (addresses.Count() > 0)
            {
                foreach (var ip in addresses)
                {
                    if (ip.AddressFamily == AddressFamily.InterNetwork)
                    {
                        ipaddy = ip.ToString();
                    }
                }
            }

            this.displayURL.NavigateUri = new Uri("http://" + ipaddy + ":" + Properties.Settings.Default.remotePort + "/webview.html?displayid(" + config.displayid + ")");
            this.hyperlinkText.Text = "http://" + ipaddy + ":" + Properties.Settings.Default.remotePort + "/webview.html?displayid(" + config.displayid + ")";

            // These assignments raise TextChanged, but the handlers skip them because
            // isInitialized is still false.
            widthTextBox.Text = this.configuration.width.ToString();
            heightTextBox.Text = this.configuration.height.ToString();
            xCoordinate.Text = this.configuration.xpos.ToString();
            yCoordinate.Text = this.configuration.ypos.ToString();

            // The rotation combo is matched on the rotation's integer value written as text, so a
            // rotation of 90 is looked up as "90".
            this.RotationComboBox.SelectedValue = ((int)configuration.rotation).ToString();



            // IsChecked receives plain bools here, so each box starts checked or unchecked, not
            // indeterminate.
            this.startMaximizedCheckBox.IsChecked = this.configuration.startmaximized;
            this.showTrailersCheckBox.IsChecked = this.configuration.showtrailers;
            this.showTriviaCheckBox.IsChecked = this.configuration.showtrivia;
            this.showShowtimesCheckBox.IsChecked = this.configuration.showshowtimes;
            this.showMotionPostersCheckBox.IsChecked = this.configuration.showmotionposters;


            // The overlay toggles live in the nested visualoptions object; each has a matching
            // Show..._Checked handler further down that writes it back.
            this.showaspect.IsChecked = this.configuration.visualoptions.showaspect;
            this.showaudio.IsChecked = this.configuration.visualoptions.showaudio;
            this.showclock.IsChecked = this.configuration.visualoptions.showclock;
            this.showheader.IsChecked = this.configuration.visualoptions.showheader;
            this.showmpaa.IsChecked = this.configuration.visualoptions.showmpaa;
            this.showplaybackprogress.IsChecked = this.configuration.visualoptions.showplaybackprogress;
            this.showpluginstatus.IsChecked = this.configuration.visualoptions.showpluginstatus;
            this.showrating.IsChecked = this.configuration.visualoptions.showrating;
            this.showresolution.IsChecked = this.configuration.visualoptions.showresolution;
            this.showstudio.IsChecked = this.configuration.visualoptions.showstudio;
            this.showtagline.IsChecked = this.configuration.visualoptions.showtagline;
            this.showtrailericon.IsChecked = this.configuration.visualoptions.showtrailericon;
            this.showstartendtimes.IsChecked = this.configuration.visualoptions.showstartendtimes;



            // Any exception while reading the cast settings is swallowed, leaving both controls as
            // they were; the rest of the loading still runs.
            try
            {
                autoStartCastCheckBox.IsChecked = this.configuration.autostartcast;
                this.targetChromeCastTextrBox.Text = this.configuration.castdevicename;
            }
            catch { }

            // An empty or missing name is replaced in the configuration itself, not just in the
            // text box; displayid 4 becomes "DisplayID-4".
            if (configuration.friendlyname == null || configuration.friendlyname.Length == 0)
            {
                configuration.friendlyname = "DisplayID-" + configuration.displayid;
            }
            this.friendlynametextbox.Text = configuration.friendlyname;

            // Selected by display text; a function outside these three cases leaves the combo as
            // it was. FunctionComboBox_SelectionChanged stores the function even before
            // isInitialized, but selecting the text of the loaded value maps back to the same enum
            // member.
            switch (configuration.function)
            {
                case displayFunction.primary:
                    FunctionComboBox.SelectedValue = "Primary";
                    break;
                case displayFunction.auxilary:
                    FunctionComboBox.SelectedValue = "Auxiliary";
                    break;
                case displayFunction.info:
                    FunctionComboBox.SelectedValue = "Info";
                    break;
            }

            // Each item carries its displayGroupConfig in Tag; DisplayGroupCombo_SelectionChanged
            // reads the id back from there.
            DisplayGroupCombo.Items.Clear();

            this.displayGroups = DisplayGroups;

            foreach (displayGroupConfig group in this.displayGroups)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = group.friendlyname;
                item.Tag = group;
                DisplayGroupCombo.Items.Add(item);
            }

            // Stored ids are strings and are compared against displaygroupid.ToString(). There is
            // no break, so if two groups share an id the later one is selected. If nothing
            // matches, or no id is stored, the first item is selected and the stored id becomes
            // "0" whatever that first group's id is.
            if (!String.IsNullOrEmpty(configuration.displaygroupid))
            {
                foreach (ComboBoxItem group in DisplayGroupCombo.Items)
                {
                    if (((displayGroupConfig)group.Tag).displaygroupid.ToString() == configuration.displaygroupid)
                    {
                        DisplayGroupCombo.SelectedItem = group;
                    }
                }

                if (DisplayGroupCombo.SelectedIndex < 0)
                {
                    DisplayGroupCombo.SelectedIndex = 0;
                    configuration.displaygroupid = "0";
                }
            }
            else
            {
                DisplayGroupCombo.SelectedIndex = 0;
                configuration.displaygroupid = "0";
            }

                   

            // Both web layouts disable the audio, monitor and start-maximized controls and show
            // the link and web-view settings; the three local layouts do the reverse. Unknown
            // layout values show as "Portrait", and since LayoutComboBox_SelectionChanged writes
            // configuration.layout without checking isInitialized, that selection change can also
            // rewrite the stored layout to portrait.
            switch (configuration.layout)
            {
                case displayLayout.landscape:
                    LayoutComboBox.SelectedValue = "Landscape";
                    AudioDeviceCombo.IsEnabled = true;
                    MonitorIDcomboBox.IsEnabled = true;
                    startMaximizedCheckBox.IsEnabled = true;
                    hyperlinkText.Visibility = System.Windows.Visibility.Hidden;

                    webviewSettingsGrid.Visibility = System.Windows.Visibility.Hidden;

                    break;
                case displayLayout.portrait:
                    LayoutComboBox.SelectedValue = "Portrait";
                    AudioDeviceCombo.IsEnabled = true;
                    MonitorIDcomboBox.IsEnabled = true;
                    startMaximizedCheckBox.IsEnabled = true;
                    hyperlinkText.Visibility = System.Windows.Visibility.Hidden;

                    webviewSettingsGrid.Visibility = System.Windows.Visibility.Hidden;
                    break;
                    case displayLayout.portraitvlc:
                    LayoutComboBox.SelectedValue = "Portrait (VLC)";
                    AudioDeviceCombo.IsEnabled = true;
                    MonitorIDcomboBox.IsEnabled = true;
                    startMaximizedCheckBox.IsEnabled = true;

                    hyperlinkText.Visibility = System.Windows.Visibility.Hidden;

                    webviewSettingsGrid.Visibility = System.Windows.Visibility.Hidden;
                    break;
                case displayLayout.weblandscape:
                    LayoutComboBox.SelectedValue = "Landscape (WebView)";
                    AudioDeviceCombo.IsEnabled = false;
                    MonitorIDcomboBox.IsEnabled = false;
                    startMaximizedCheckBox.IsEnabled = false;
                    hyperlinkText.Visibility = System.Windows.Visibility.Visible;

                    webviewSettingsGrid.Visibility = System.Windows.Visibility.Visible;

                    break;
                case displayLayout.webportrait:
                    LayoutComboBox.SelectedValue = "Portrait (WebView)";
                    AudioDeviceCombo.IsEnabled = false;
                    MonitorIDcomboBox.IsEnabled = false;
                    startMaximizedCheckBox.IsEnabled = false;
                    hyperlinkText.Visibility = System.Windows.Visibility.Visible;

                    webviewSettingsGrid.Visibility = System.Windows.Visibility.Visible;
                    break;
                default:
                    LayoutComboBox.SelectedValue = "Portrait";
                    AudioDeviceCombo.IsEnabled = true;
                    MonitorIDcomboBox.IsEnabled = true;
                    startMaximizedCheckBox.IsEnabled = true;
                    hyperlinkText.Visibility = System.Windows.Visibility.Hidden;

                    webviewSettingsGrid.Visibility = System.Windows.Visibility.Hidden;
                    break;
            }

            // soundCardTest returns fewer or no names if DirectSound enumeration fails; with an
            // empty list the combo stays empty and none of the selections below take place.
            audioDevices = soundCardTest();
            AudioDeviceCombo.Items.Clear();
            for (int i = 0; i < audioDevices.Count; i++)
            {
                ListBoxItem item = new ListBoxItem();
                item.Tag = i;
                item.Content = audioDevices[i];
                AudioDeviceCombo.Items.Add(item);
            }
            // Selections made here fire AudioDeviceCombo_SelectionChanged, which ignores them
            // because audiodevicesinitialized is still false.
            if (AudioDeviceCombo.Items.Count > 0)
            {
                AudioDeviceCombo.SelectedIndex = 0;
            }

            bool foundAudioDevice = false;

            // Matches by description text, not by the stored index, so a device keeps its
            // selection if enumeration order shifts; with duplicate names the last one wins. A
            // saved name no longer present falls back to the first device without changing
            // configuration.audiodevicename.
            for (int i = 0; i < AudioDeviceCombo.Items.Count; i++)
            {
                if ((string)((ListBoxItem)AudioDeviceCombo.Items[i]).Content == configuration.audiodevicename)
                {
                    AudioDeviceCombo.SelectedItem = AudioDeviceCombo.Items[i];
                    foundAudioDevice = true;
                }
            }

            if (foundAudioDevice == false)
            {
                if (AudioDeviceCombo.Items.Count > 0)
                {
                    AudioDeviceCombo.SelectedIndex = 0;
                }
            }

            // From here on any audio selection change rewrites configuration.audiodevicename; the
            // index is written only once isInitialized is also true.
            audiodevicesinitialized = true;

            // Each item's Tag is its index in Screen.AllScreens, which is what
            // configuration.monitorid stores. The text joins the device name, the name from
            // ScreenInterrogatory and the bounds rectangle, which prints as
            // {X=1920,Y=0,Width=1920,Height=1080}.
            var screens = System.Windows.Forms.Screen.AllScreens;

            for (int i = 0; i < screens.Length; i++)
            {
                var deviceName = screens[i].DeviceName;
                var friendlyName = ScreenInterrogatory.DeviceFriendlyName(screens[i]);
                var workingArea = screens[i].Bounds.ToString();
                ListBoxItem item = new ListBoxItem();
                item.Tag = i;
                item.Content = deviceName + " : " + friendlyName + " : " + workingArea;
                MonitorIDcomboBox.Items.Add(item);
                // Selecting the saved monitor fires MonitorIDcomboBox_SelectionChanged, which does
                // nothing yet because isInitialized is false, so the stored coordinates are not
                // replaced by the monitor's bounds. A monitorid at or beyond the screen count
                // selects no item.
                if (config.monitorid == i)
                {
                    MonitorIDcomboBox.SelectedItem = item;
                }
            }

            // Handlers act on control changes from here on. The fallback below writes the
            // configuration directly, so it raises no configurationChanged.
            isInitialized = true;

            try
            {
                // A name that is null or under three characters is treated as unset and replaced
                // by the first listed device, with index 0.
                if (configuration.audiodevicename == null || configuration.audiodevicename.Length < 3)
                {
                    if (AudioDeviceCombo.Items.Count > 0)
                    {
                        configuration.audiodevice = 0;
                        configuration.audiodevicename = (string)((ListBoxItem)AudioDeviceCombo.Items[0]).Content;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Wraps a DirectSound DeviceInformation so that its Description serves as display text;
        /// soundCardTest reads info.Description directly.
        /// </summary>
        struct myDeviceDescription
        {
            public Microsoft.DirectX.DirectSound.DeviceInformation info;
            public override string ToString()
            {
                return info.Description;
            }
            public myDeviceDescription(Microsoft.DirectX.DirectSound.DeviceInformation di)
            {
                this.info = di;
            }
        }
        /// <summary>
        /// Enumerates DirectSound devices and returns their descriptions in enumeration order,
        /// logging each. Any exception is logged and the names gathered before it are returned, so
        /// the caller gets an empty or partial list instead of an exception.
        /// </summary>
        private List<string> soundCardTest()
        {
            List<string> device_list = new List<string>();
            try
            {
                myDevices = new Microsoft.DirectX.DirectSound.DevicesCollection();
                foreach (Microsoft.DirectX.DirectSound.DeviceInformation di in myDevices)
                {
                    myDeviceDescription p = new myDeviceDescription(di);
                    device_list.Add(p.info.Description);
                    PosterController.LogWriter.WriteLine("Found DirectSound Device: " + p.info.Description);
                }

            }
            catch (Exception e)
            {
                PosterController.LogWriter.WriteLine("error getting directsound devices" + e.Message);
            }
            return device_list;
        }




        /// <summary>
        /// Hands removal to subscribers of removeDisplay; the tab changes no state of its own here.
        /// </summary>
        private void Button_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            this.OnRemoveDisplay(e);
        }

        /// <summary>
        /// Converts the selected value text to an int, e.g. "180" gives 180; text that does not
        /// convert throws, the catch discards it, and the previous rotation stays with no event
        /// raised.
        /// </summary>
        private void ComboBox_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (isInitialized)
                {
                    this.configuration.rotation = Convert.ToInt32(this.RotationComboBox.SelectedValue);
                    this.configurationChanged(this, new EventArgs());
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Two-stage guard: the device name is stored once the list has been filled, while the
        /// index and the change event wait for the end of construction. The index is the item's
        /// Tag, its position in soundCardTest's list.
        /// </summary>
        private void AudioDeviceCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (audiodevicesinitialized == true)
                {
                    configuration.audiodevicename = (string)((ListBoxItem)((ComboBox)sender).SelectedItem).Content;

                    if (isInitialized)
                    {
                        configuration.audiodevice = (int)((ListBoxItem)((ComboBox)sender).SelectedItem).Tag;
                        this.configurationChanged(this, new EventArgs());
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Maps the combo text to a layout and toggles the controls that only apply to local
        /// windows; rotation stays enabled in every case. Unlike most handlers it writes
        /// configuration.layout even during construction, and only the event waits for
        /// isInitialized. Text outside these five cases changes nothing but still raises the event
        /// after initialization.
        /// </summary>
        private void LayoutComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                switch ((string)LayoutComboBox.SelectedValue)
                {
                    case "Portrait":
                        RotationComboBox.IsEnabled = true;
                        AudioDeviceCombo.IsEnabled = true;
                        MonitorIDcomboBox.IsEnabled = true;
                        startMaximizedCheckBox.IsEnabled = true;
                        configuration.layout = displayLayout.portrait;

                        webviewSettingsGrid.Visibility = System.Windows.Visibility.Hidden;
                        break;
                    case "Portrait (VLC)":
                        RotationComboBox.IsEnabled = true;
                        AudioDeviceCombo.IsEnabled = true;
                        MonitorIDcomboBox.IsEnabled = true;
                        startMaximizedCheckBox.IsEnabled = true;
                        configuration.layout = displayLayout.portraitvlc;
                        webviewSettingsGrid.Visibility = System.Windows.Visibility.Hidden;
                        break;
                    case "Landscape":
                        RotationComboBox.IsEnabled = true;
                        AudioDeviceCombo.IsEnabled = true;
                        MonitorIDcomboBox.IsEnabled = true;
                        startMaximizedCheckBox.IsEnabled = true;
                        configuration.layout = displayLayout.landscape;
                        webviewSettingsGrid.Visibility = System.Windows.Visibility.Hidden;
                        break;
                    case "Portrait (WebView)":
                        RotationComboBox.IsEnabled = true;
                        AudioDeviceCombo.IsEnabled = false;
                        MonitorIDcomboBox.IsEnabled = false;
                        startMaximizedCheckBox.IsEnabled = false;
                        configuration.layout = displayLayout.webportrait;
                        webviewSettingsGrid.Visibility = System.Windows.Visibility.Visible;
                        break;
                    case "Landscape (WebView)":
                        RotationComboBox.IsEnabled = true;
                        AudioDeviceCombo.IsEnabled = false;
                        MonitorIDcomboBox.IsEnabled = false;
                        startMaximizedCheckBox.IsEnabled = false;

                        webviewSettingsGrid.Visibility = System.Windows.Visibility.Visible;
                        configuration.layout = displayLayout.weblandscape;
                        break;
                }
                if (isInitialized)
                {
                    this.configurationChanged(this, new EventArgs());
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Returns the same displayConfig the constructor received, already carrying every edit
        /// made in this tab.
        /// </summary>
        public displayConfig getConfig()
        {
            return this.configuration;
        }

        /// <summary>
        /// Raised with this tab as sender each time a handler has written a value into
        /// configuration.
        /// </summary>
        public event EventHandler configurationChanged;
        /// <summary>
        /// Copies the delegate to a local before the null test so an unsubscribe between the test
        /// and the call cannot leave it null.
        /// </summary>
        protected virtual void OnConfigurationChanged(EventArgs e)
        {
            EventHandler handler = configurationChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Raised by Button_Click_1 with this tab as sender.
        /// </summary>
        public event EventHandler removeDisplay;
        protected virtual void OnRemoveDisplay(EventArgs e)
        {
            EventHandler handler = removeDisplay;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void HeightTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (isInitialized)
            {
                try
                {
                    this.configuration.height = Convert.ToDouble(this.heightTextBox.Text);
                    this.configurationChanged(this, new EventArgs());
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Same pattern for width: each keystroke that leaves a number stores it and raises the
        /// event, and unparsable text keeps the previous width.
        /// </summary>
        private void widthTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (isInitialized)
            {
                try
                {
                    this.configuration.width = Convert.ToDouble(this.widthTextBox.Text);
                    this.configurationChanged(this, new EventArgs());
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Reads the box's current state, so the same code serves a check or an uncheck. Casting
        /// IsChecked to bool throws for an indeterminate state, and that is swallowed like any
        /// other error.
        /// </summary>
        private void startMaximizedCheckBox_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (isInitialized)
                {
                    this.configuration.startmaximized = (bool)this.startMaximizedCheckBox.IsChecked;
                    this.configurationChanged(this, new EventArgs());
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Stores the current state of the box and raises the event once construction is done.
        /// </summary>
        private void showTrailersCheckBox_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (isInitialized)
                {
                    this.configuration.showtrailers = (bool)this.showTrailersCheckBox.IsChecked;
                    this.configurationChanged(this, new EventArgs());
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Finds the screen whose index equals the selected item's Tag, writes its top-left corner
        /// into the coordinate boxes and moves every running view that shows this display. Because
        /// isInitialized is true, those text writes also run XCoordinate_TextChanged and
        /// YCoordinate_TextChanged, so a screen at {X=1920,Y=0,...} stores xpos 1920 and ypos 0.
        /// </summary>
        private void MonitorIDcomboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (isInitialized)
                {
                    var screens = System.Windows.Forms.Screen.AllScreens;

                    for (int i = 0; i < screens.Length; i++)
                    {
                        var deviceName = screens[i].DeviceName;
                        var friendlyName = ScreenInterrogatory.DeviceFriendlyName(screens[i]);
                        var workingArea = screens[i].Bounds.ToString();
                        if ((int)((ListBoxItem)((ComboBox)sender).SelectedItem).Tag == i)
                        {
                            this.xCoordinate.Text = screens[i].Bounds.X.ToString();
                            this.yCoordinate.Text = screens[i].Bounds.Y.ToString();
                            foreach (displayGroup group in controller.DisplayGroups)
                            {
                                foreach (IMoviePosterView view in group.views)
                                {
                                    if (view.getCurrentDisplayConfig().displayid == this.configuration.displayid)
                                    {
                                        view.setxpos(screens[i].Bounds.X);
                                        view.setypos(screens[i].Bounds.Y);
                                    }
                                }
                            }
                        }
                    }

                    // Stored as an index into Screen.AllScreens, so it points at a different
                    // monitor if that list's order changes.
                    configuration.monitorid = (int)((ListBoxItem)((ComboBox)sender).SelectedItem).Tag; ;
                    this.configurationChanged(this, new EventArgs());
                }
            }
            catch
            {
            }
        }

        private void displaygrouptextbox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// With UseShellExecute set, the shell opens the URL with its registered handler; marking
        /// the event handled stops the Hyperlink from navigating on its own.
        /// </summary>
        private void displayURL_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = e.Uri.AbsoluteUri,
                UseShellExecute = true
            });
            e.Handled = true;
        }

        /// <summary>
        /// The strings must match the combo values used by the constructor; an unmatched value
        /// leaves configuration.function unchanged. The value is stored even during construction,
        /// while the event waits for isInitialized.
        /// </summary>
        private void FunctionComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                switch ((string)FunctionComboBox.SelectedValue)
                {
                    case "Primary":
                        configuration.function = displayFunction.primary;
                        break;
                    case "Auxiliary":
                        configuration.function = displayFunction.auxilary;
                        break;
                    case "Info":
                        configuration.function = displayFunction.info;
                        break;
                }
                if (isInitialized)
                {
                    this.configurationChanged(this, new EventArgs());
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Stores the trivia flag from the box's current state once construction is done.
        /// </summary>
        private void showTriviaCheckBox_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (isInitialized)
                {
                    this.configuration.showtrivia = (bool)this.showTriviaCheckBox.IsChecked;
                    this.configurationChanged(this, new EventArgs());
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Stores the showtimes flag from the box's current state once construction is done.
        /// </summary>
        private void showShowtimesCheckBox_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (isInitialized)
                {
                    this.configuration.showshowtimes = (bool)this.showShowtimesCheckBox.IsChecked;
                    this.configurationChanged(this, new EventArgs());
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads the group from the Tag set when the item was built and stores its id as text, the
        /// same form the constructor compares against.
        /// </summary>
        private void DisplayGroupCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isInitialized)
            {
                configuration.displaygroupid = ((displayGroupConfig)((ComboBoxItem)DisplayGroupCombo.SelectedItem).Tag).displaygroupid.ToString();
                this.configurationChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Rebuilds the items from displayGroups each time the list opens, so groups the owner
        /// changed after construction appear. Clearing the items drops the current selection, and
        /// this method adds items back without selecting one. Errors are written to the console
        /// rather than shown.
        /// </summary>
        private void DisplayGroupCombo_DropDownOpened(object sender, System.EventArgs e)
        {
            try
            {
                {
                    try
                    {
                        if (this.DisplayGroupCombo.Items != null)
                        {
                            if (this.DisplayGroupCombo.Items.Count > 0)
                            {
                                this.DisplayGroupCombo.Items.Clear();
                            }
                        }
                    }
                    catch { }

                    foreach (displayGroupConfig group in displayGroups)
                    {
                        try
                        {
                            ComboBoxItem item = new ComboBoxItem();
                            item.Content = group.friendlyname;
                            item.Tag = group;
                            DisplayGroupCombo.Items.Add(item);
                        }
                        catch (Exception f)
                        {
                            Console.WriteLine("Error refreshing displaygroup: " + f.Message);
                        }
                    }
                    this.DisplayGroupCombo.Items.Refresh();
                }
            }
            catch (Exception f)
            {
                Console.WriteLine("Error refreshing displaygroups: " + f.Message);
            }
        }

        /// <summary>
        /// Stored on every keystroke, including an empty string; the "DisplayID-" default is
        /// applied only in the constructor.
        /// </summary>
        private void friendlynametextbox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (isInitialized)
            {
                try
                {
                    this.configuration.friendlyname = this.friendlynametextbox.Text;
                    this.configurationChanged(this, new EventArgs());
                }
                catch
                {
                }
            }
        }

        private void DisplayGroupCombo_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }
        /// <summary>
        /// Stores the motion-poster flag from the box's current state once construction is done.
        /// </summary>
        private void showMotionPostersCheckBox_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (isInitialized)
                {
                    this.configuration.showmotionposters = (bool)showMotionPostersCheckBox.IsChecked;
                    this.configurationChanged(this, new EventArgs());
                }
            }
            catch
            {
            }

        }

        /// <summary>
        /// This and autoStartCastCheckBox_Checked both read the box's current state, so whichever
        /// event fires, autostartcast ends up matching the box.
        /// </summary>
        private void autoStartCastCheckBox_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (isInitialized)
                {
                    this.configuration.autostartcast = (bool)this.autoStartCastCheckBox.IsChecked;
                    this.configurationChanged(this, new EventArgs());
                }
            }
            catch
            {
            }
        }

        private void autoStartCastCheckBox_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (isInitialized)
                {
                    this.configuration.autostartcast = (bool)this.autoStartCastCheckBox.IsChecked;
                    this.configurationChanged(this, new EventArgs());
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Opens a modal picker owned by this tab's window. Only an explicit true result copies the
        /// chosen name, and setting the text runs targetChromeCastTextrBox_TextChanged, which
        /// stores castdevicename and raises configurationChanged.
        /// </summary>
        private void findChromeCastButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ChromeCastSelectionWindow chromecastwindow = new ChromeCastSelectionWindow();
            chromecastwindow.Owner = System.Windows.Window.GetWindow(this);
            chromecastwindow.Topmost = true;
            chromecastwindow.ShowDialog();
            if (chromecastwindow.DialogResult.HasValue)
            {
                if (chromecastwindow.DialogResult.Value == true)
                {
                    this.targetChromeCastTextrBox.Text = chromecastwindow.selectedValue;

                }
            }
        }

        /// <summary>
        /// Stores the cast target on every edit, whether typed or filled in by the picker.
        /// </summary>
        private void targetChromeCastTextrBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (isInitialized)
            {
                try
                {
                    this.configuration.castdevicename = this.targetChromeCastTextrBox.Text;
                    this.configurationChanged(this, new EventArgs());
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Searches every group for views whose current config has this display id, casting each
        /// with the currently stored castdevicename. A view that is not an IMoviePosterWebView
        /// fails the cast, and that or any startCast error is shown in a message box; no match
        /// means nothing happens.
        /// </summary>
        private void startCastButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            foreach (displayGroup group in controller.DisplayGroups)
            {
                foreach (IMoviePosterView view in group.views)
                {
                    if (view.getCurrentDisplayConfig().displayid == this.configuration.displayid)
                    {
                        try
                        {
                            IMoviePosterWebView webView = (IMoviePosterWebView)view;
                            webView.startCast(this.configuration.castdevicename);
                        }
                        catch(Exception f)
                        {
                            System.Windows.MessageBox.Show("Error Starting Casting: " + f.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same search as startCastButton_Click, calling stopCast on each matching web view and
        /// showing any error in a message box.
        /// </summary>
        private void stopCastButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            foreach (displayGroup group in controller.DisplayGroups)
            {
                foreach (IMoviePosterView view in group.views)
                {
                    if (view.getCurrentDisplayConfig().displayid == this.configuration.displayid)
                    {
                        try
                        {
                            IMoviePosterWebView webView = (IMoviePosterWebView)view;
                            webView.stopCast();
                        }
                        catch (Exception f)
                        {
                            System.Windows.MessageBox.Show("Error Stopping Casting: " + f.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses IsChecked.Value, which throws for an indeterminate state; any error is swallowed
        /// and the option keeps its old value. The other Show..._Checked handlers below follow this
        /// pattern for their own visualoptions field.
        /// </summary>
        private void Showaspect_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (this.isInitialized)
                {
                    this.configuration.visualoptions.showaspect = this.showaspect.IsChecked.Value;
                    this.configurationChanged(this, new EventArgs());
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Unlike its siblings, this handler writes failures to the console instead of discarding
        /// them silently.
        /// </summary>
        private void Showaudio_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (this.isInitialized)
                {
                    this.configuration.visualoptions.showaudio = this.showaudio.IsChecked.Value;
                    this.configurationChanged(this, new EventArgs());
                }
            }
            catch (Exception f)
            {
                Console.WriteLine("Error setting show audio toggle: " + f.Message);
            }
        }

        private void Showclock_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (this.isInitialized)
                {
                    this.configuration.visualoptions.showclock = this.showclock.IsChecked.Value;
                    this.configurationChanged(this, new EventArgs());
                }
            }
            catch
            {

            }
        }

        private void Showheader_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (this.isInitialized)
                {
                    this.configuration.visualoptions.showheader = this.showheader.IsChecked.Value;
                    this.configurationChanged(this, new EventArgs());
                }
            }
            catch
            {

            }
        }

        private void Showmpaa_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (this.isInitialized)
                {
                    this.configuration.visualoptions.showmpaa = this.showmpaa.IsChecked.Value;
                    this.configurationChanged(this, new EventArgs());
                }
            }
            catch
            {

            }
        }

        private void Showplaybackprogress_Checked(object sender, System.Windows.RoutedEventArgs e)
        {

            try
            {
                if (this.isInitialized)
                {
                    this.configuration.visualoptions.showplaybackprogress = this.showplaybackprogress.IsChecked.Value;
                    this.configurationChanged(this, new EventArgs());
                }
            }
            catch
            {

            }
        }

        private void Showpluginstatus_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (this.isInitialized)
                {
                    this.configuration.visualoptions.showpluginstatus = this.showpluginstatus.IsChecked.Value;
                    this.configurationChanged(this, new EventArgs());
                }
            }
            catch
            {

            }
        }

        private void Showrating_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (this.isInitialized)
                {
                    this.configuration.visualoptions.showrating = this.showrating.IsChecked.Value;
                    this.configurationChanged(this, new EventArgs());
                }
            }
            catch
            {

            }
        }

        private void Showresolution_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (this.isInitialized)
                {
                    this.configuration.visualoptions.showresolution = this.showresolution.IsChecked.Value;
                    this.configurationChanged(this, new EventArgs());
                }
            }
            catch
            {

            }
        }

        private void Showstudio_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (this.isInitialized)
                {
                    this.configuration.visualoptions.showstudio = this.showstudio.IsChecked.Value;
                    this.configurationChanged(this, new EventArgs());
                }
            }
            catch
            {

            }
        }

        private void Showtagline_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (this.isInitialized)
                {
                    this.configuration.visualoptions.showtagline = this.showtagline.IsChecked.Value;
                    this.configurationChanged(this, new EventArgs());
                }
            }
            catch
            {

            }
        }

        private void Showtrailericon_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (this.isInitialized)
                {
                    this.configuration.visualoptions.showtrailericon = this.showtrailericon.IsChecked.Value;
                    this.configurationChanged(this, new EventArgs());
                }
            }
            catch
            {

            }
        }

        private void Showstartendtimes_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (this.isInitialized)
                {
                    this.configuration.visualoptions.showstartendtimes = this.showstartendtimes.IsChecked.Value;
                    this.configurationChanged(this, new EventArgs());
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Also runs when MonitorIDcomboBox_SelectionChanged fills in a monitor's X, so picking a
        /// monitor stores xpos through here. Text that does not parse keeps the previous xpos and
        /// raises no event.
        /// </summary>
        private void XCoordinate_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (isInitialized)
            {
                try
                {
                    this.configuration.xpos = Convert.ToDouble(this.xCoordinate.Text);
                    this.configurationChanged(this, new EventArgs());
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Counterpart of XCoordinate_TextChanged for ypos, fed the same way by typing or by
        /// picking a monitor.
        /// </summary>
        private void YCoordinate_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (isInitialized)
            {
                try
                {
                    this.configuration.ypos = Convert.ToDouble(this.yCoordinate.Text);
                    this.configurationChanged(this, new EventArgs());
                }
                catch
                {
                }
            }
        }
    }
}
