/*
 * Builds an editor for one plugin's MediaPlayerSettings: each setting gets a row with a name label
 * and an editor control picked by its datatype, and the control's Tag holds that setting object.
 * Edit handlers write the control's value back into the tagged setting and into every same-named
 * entry of settingsList, then raise configurationChanged so the owner can save or refresh. Button
 * settings pass their settingData to the plugin's executeCommand on a worker thread, and the
 * results are sent back to the UI through the dispatcher. The test button subscribes to the
 * plugin's connection-status event, starts testConnection, and the status handler prints the
 * result and unsubscribes.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using MoviePosterCommon;
using MediaPlayerInterface;
using System.Threading;

namespace MoviePoster
{
    /// <summary>
    /// Interaction logic for PluginConfigTab.xaml
    /// </summary>
    public partial class PluginConfigTab : UserControl
    {
        /// <summary>
        /// The live settings object, edited in place by the handlers below and returned as-is by
        /// getConfig.
        /// </summary>
        public MediaPlayerSettings settings;
        /// <summary>
        /// Stays false while the constructor builds controls and sets their first values, so the
        /// handlers do nothing until construction is over.
        /// </summary>
        bool isInitialized;

        /// <summary>
        /// Builds only the XAML part; settings stays null and isInitialized stays false, so the
        /// edit handlers ignore all events.
        /// </summary>
        public PluginConfigTab()
        {
            InitializeComponent();
        }
        public PluginConfigTab(MediaPlayerSettings pluginSettings)
        {
            InitializeComponent();

            isInitialized = false;

            settings = pluginSettings;
            foreach (MediaPlayerSetting setting in settings.settingsList)
            {

                Label settingName = new Label();
                settingName.Content = setting.settingName;

                // Placeholder that every known datatype replaces; for any other datatype the
                // default case keeps this empty 200-wide Control in the row.
                Control settingData = new Control();
                settingData.Width = 200;

                switch (setting.datatype)
                {
                    // Masked values use a PasswordBox; the password is set before PasswordChanged
                    // is attached.
                    case "maskedstring":
                        settingData = new PasswordBox();
                        ((PasswordBox)settingData).Password = setting.settingData;
                        ((PasswordBox)settingData).Width = 250;
                        ((PasswordBox)settingData).Height = 25;
                        ((PasswordBox)settingData).ToolTip = setting.settingDescription;
                        settingData.Tag = setting;
                        ((PasswordBox)settingData).PasswordChanged += new RoutedEventHandler(PluginConfigTab_PasswordChanged);
                        break;
                    case "string":
                        settingData = new TextBox();
                        ((TextBox)settingData).Text = setting.settingData;
                        ((TextBox)settingData).Width = 250;
                        ((TextBox)settingData).Height = 25;
                        ((TextBox)settingData).ToolTip = setting.settingDescription;
                        settingData.Tag = setting;
                        ((TextBox)settingData).TextChanged += new TextChangedEventHandler(PluginConfigTab_TextChanged);
                        break;
                    // "int" is built the same way as "string": the text is stored as typed, with
                    // no numeric check.
                    case "int":
                        settingData = new TextBox();
                        ((TextBox)settingData).Text = setting.settingData;
                        ((TextBox)settingData).Width = 250;
                        ((TextBox)settingData).Height = 25;
                        ((TextBox)settingData).ToolTip = setting.settingDescription;
                        settingData.Tag = setting;
                        ((TextBox)settingData).TextChanged += new TextChangedEventHandler(PluginConfigTab_TextChanged);
                        break;
                    case "bool":
                        settingData = new CheckBox();
                        CheckBox checkbox = (CheckBox)settingData;
                        // Any casing of "true" checks the box; every other value leaves it
                        // unchecked.
                        checkbox.IsChecked = (setting.settingData.ToLower() == "true" ? true : false);

                        ((CheckBox)settingData).ToolTip = setting.settingDescription;
                        settingData.Tag = setting;
                        ((CheckBox)settingData).Unchecked += new RoutedEventHandler(PluginConfigTab_CheckedChanged);
                        ((CheckBox)settingData).Checked += new RoutedEventHandler(PluginConfigTab_CheckedChanged);
                        break;
                    case "combo":
                        settingData = new ComboBox();
                        // The options list fills the combo, and SelectedValue then selects the
                        // item equal to the stored settingData; no item is selected if none
                        // matches.
                        foreach (String option in setting.settingOptions)
                        {
                            ((ComboBox)settingData).Items.Add(option);
                        }
                        ((ComboBox)settingData).Width = 250;
                        ((ComboBox)settingData).Height = 25;
                        ((ComboBox)settingData).SelectedValue = setting.settingData;
                        ((ComboBox)settingData).ToolTip = setting.settingDescription;
                        settingData.Tag = setting;
                        ((ComboBox)settingData).SelectionChanged += new SelectionChangedEventHandler(PluginConfigTab_SelectionChanged);
                        break;
                    case "button":
                        settingData = new Button();
                        ((Button)settingData).Content = setting.settingData;
                        ((Button)settingData).Width = 250;
                        ((Button)settingData).Height = 25;
                        ((Button)settingData).ToolTip = setting.settingDescription;
                        settingData.Tag = setting;
                        ((Button)settingData).Click += new RoutedEventHandler(PluginConfigTab_ButtonClicked);
                        break;
                    default: //do nothing
                        break;
                }

                // Each setting is one horizontal row: a 120-wide label and then the editor, 30
                // high, stacked in settingsPanel.
                StackPanel configItemPanel = new StackPanel();
                configItemPanel.Orientation = Orientation.Horizontal;
                settingName.Width = 120;
                settingName.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                configItemPanel.Children.Add(settingName);
                configItemPanel.Children.Add(settingData);
                configItemPanel.Width = settingsPanel.Width;
                configItemPanel.Height = 30;

                settingsPanel.Children.Add(configItemPanel);
                settingsPanel.CanVerticallyScroll = true;
            }

            // Only the file name of fileLocation is shown, so "plugins/Foo.dll" appears as
            // "Foo.dll".
            versionLabel.Content = "Plugin Version: " + System.IO.Path.GetFileName(settings.fileLocation);

            // Set after all controls exist, so user edits from now on update settings.
            isInitialized = true;
        }



        /// <summary>
        /// The button's caption is its setting's settingData, and that same text is the command
        /// passed to the plugin. It runs on a new thread so a slow plugin call does not freeze the
        /// UI.
        /// </summary>
        private void PluginConfigTab_ButtonClicked(object sender, RoutedEventArgs e)
        {
            var command = ((MediaPlayerSetting)((Button)sender).Tag).settingData;
            Thread thread = new Thread(() => executeCommand(sender, command));
            thread.Start();
        }

        private void executeCommand(object sender, string command)
        {
            // Skips the command if the button was clicked before construction finished.
            if (isInitialized)
            {
                try
                {
                    // This runs on the worker thread, so control changes have to be queued on the
                    // dispatcher.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        ((Button)sender).IsEnabled = false;
                        ((Button)sender).Content = "Please Wait......";
                    }));
                    String[] args = { };
                    // Blocks the worker thread until the plugin returns its reply text.
                    String ret = settings.plugin.executeCommand(command, args);
                    // BeginInvoke calls at the same priority run in the order queued, so this
                    // restore runs after the disable above. A non-empty reply is shown in a
                    // message box owned by this control's window.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            // If the reply is null, the Length check throws; the empty catch
                            // swallows it, and the button is still restored below.
                            if (ret.Length > 0)
                            {
                                MessageBox.Show(Window.GetWindow(this), ret);
                            }
                        }
                        catch
                        {
                        }
                        ((Button)sender).Content = ((MediaPlayerSetting)((Button)sender).Tag).settingData;
                        ((Button)sender).IsEnabled = true;
                    }));

                    // Queued after the block above, so it sets the caption back from the setting
                    // once more.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        ((Button)sender).Content = ((MediaPlayerSetting)((Button)sender).Tag).settingData;
                    }));
                    
                }
                catch (Exception err)
                {
                    // Any exception from the plugin call re-enables the button, restores its
                    // caption and shows the message.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        ((Button)sender).IsEnabled = true;
                        ((Button)sender).Content = ((MediaPlayerSetting)((Button)sender).Tag).settingData;
                        MessageBox.Show("Error: " + err.Message);
                    }));
                }
            }
        }

        /// <summary>
        /// The tagged setting comes from settingsList, so the loop also copies the new value into
        /// any other entries that share its name.
        /// </summary>
        private void PluginConfigTab_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (isInitialized)
            {
                try
                {
                    ((MediaPlayerSetting)((PasswordBox)sender).Tag).settingData = ((PasswordBox)sender).Password;
                    foreach (MediaPlayerSetting mediaPlayerSetting in settings.settingsList)
                    {
                        if (mediaPlayerSetting.settingName == ((MediaPlayerSetting)((PasswordBox)sender).Tag).settingName)
                        {
                            mediaPlayerSetting.settingData = ((MediaPlayerSetting)((PasswordBox)sender).Tag).settingData;
                        }
                    }
                    configurationChanged(this, new EventArgs());
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// SelectedValue is one of the option strings added in the constructor, and it becomes the
        /// stored settingData.
        /// </summary>
        private void PluginConfigTab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (isInitialized)
                {
                    ((MediaPlayerSetting)((ComboBox)sender).Tag).settingData = (string)((ComboBox)sender).SelectedValue;
                    foreach (MediaPlayerSetting mediaPlayerSetting in settings.settingsList)
                    {
                        if (mediaPlayerSetting.settingName == ((MediaPlayerSetting)((ComboBox)sender).Tag).settingName)
                        {
                            mediaPlayerSetting.settingData = ((MediaPlayerSetting)((ComboBox)sender).Tag).settingData;
                        }
                    }
                    configurationChanged(this, new EventArgs());
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Stores "True" or "False" and copies it to same-named entries, as the other handlers do.
        /// </summary>
        private void PluginConfigTab_CheckedChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isInitialized)
                {
                    ((MediaPlayerSetting)((CheckBox)sender).Tag).settingData = ((CheckBox)sender).IsChecked.ToString();
                    foreach (MediaPlayerSetting mediaPlayerSetting in settings.settingsList)
                    {
                        if (mediaPlayerSetting.settingName == ((MediaPlayerSetting)((CheckBox)sender).Tag).settingName)
                        {
                            mediaPlayerSetting.settingData = ((MediaPlayerSetting)((CheckBox)sender).Tag).settingData;
                        }
                    }
                    configurationChanged(this, new EventArgs());
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// TextChanged fires on each keystroke, so configurationChanged is raised once per
        /// character typed.
        /// </summary>
        private void PluginConfigTab_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (isInitialized)
            {
                try
                {
                    ((MediaPlayerSetting)((TextBox)sender).Tag).settingData = ((TextBox)sender).Text;
                    foreach (MediaPlayerSetting mediaPlayerSetting in settings.settingsList)
                    {
                        if (mediaPlayerSetting.settingName == ((MediaPlayerSetting)((TextBox)sender).Tag).settingName)
                        {
                            mediaPlayerSetting.settingData = ((MediaPlayerSetting)((TextBox)sender).Tag).settingData;
                        }
                    }
                    configurationChanged(this, new EventArgs());
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Raises configurationChanged without writing any value into settings.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (isInitialized)
                {
                    configurationChanged(this, new EventArgs());
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Returns the same object the handlers mutate, not a snapshot.
        /// </summary>
        public MediaPlayerSettings getConfig()
        {
            return settings;
        }



        public event EventHandler configurationChanged;
        /// <summary>
        /// Checks for subscribers before raising; the handlers above call the event directly
        /// instead.
        /// </summary>
        protected virtual void OnConfigurationChanged(EventArgs e)
        {
            if (configurationChanged != null)
                configurationChanged(this, e);
        }

        /// <summary>
        /// Runs on the UI thread; the button stays disabled until the plugin reports a status or
        /// the call throws.
        /// </summary>
        private void testButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                testButton.IsEnabled = false;

                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    TestResultTextBlock.Text += "Connection Test in Progress......" + Environment.NewLine;
                    TestResultTextBlock.InvalidateVisual();
                }));

                // Subscribes again on each click; the status handler removes this subscription
                // after reporting.
                settings.plugin.testMediaPlayerConnectionStatusChanged += new EventHandler(plugin_testMediaPlayerConnectionStatusChanged);
                settings.plugin.testConnection(settings);
            }
            catch (Exception err)
            {
                // Called on the UI thread, so the button can be re-enabled directly here.
                testButton.IsEnabled = true;
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    TestResultTextBlock.Text += "Connection Test Error: " + err.Message + Environment.NewLine;
                    TestResultTextBlock.InvalidateVisual();
                }));
            }
        }
        /// <summary>
        /// May be raised from a plugin thread. If e is not a connectionStatusEventArgs, the cast
        /// fails, isConnected stays false and a failure is reported with empty properties.
        /// </summary>
        void plugin_testMediaPlayerConnectionStatusChanged(object sender, EventArgs e)
        {
            bool isConnected = false;
            string connectionProperties = "";

            try
            {
                isConnected = ((connectionStatusEventArgs)e).isConnected;
                connectionProperties = ((connectionStatusEventArgs)e).connectedHostProperties;
            }
            catch
            { }
            // This handler can be raised from a plugin thread, so the IsEnabled change and the
            // text updates are all marshalled to the dispatcher.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                testButton.IsEnabled = true;
            }));
            if (isConnected)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    TestResultTextBlock.Text += "Sucess! " + connectionProperties + Environment.NewLine;
                    TestResultTextBlock.InvalidateVisual();
                }));
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    TestResultTextBlock.Text += "Connection Failed! " + connectionProperties + Environment.NewLine + "Please verify your settings." + Environment.NewLine;
                    TestResultTextBlock.InvalidateVisual();
                }));
            }
            // Delegate equality is based on target and method, so this new delegate removes the
            // one added in testButton_Click.
            settings.plugin.testMediaPlayerConnectionStatusChanged -= new EventHandler(plugin_testMediaPlayerConnectionStatusChanged);
        }
    }
}
