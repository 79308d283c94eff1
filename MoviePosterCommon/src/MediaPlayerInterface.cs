using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace MediaPlayerInterface
{
    // PLAYING/Playing/playing and STOPPED/Stopped/stopped are what different plug-ins return and
    // what the host compares with, so each group shares one value. NotPlaying is the host's
    // name for "2 = not playing" (PosterController.PosterSources.cs).
    public enum playbackStatus
    {
        /// <summary>
        /// Because aliases share a value, ToString on a status may print any name in its group.
        /// Compare values, never names.
        /// </summary>
        Playing = 0,
        PLAYING = Playing,
        playing = Playing,
        playbackStarted = Playing,
        Paused = 1,
        Stopped = 2,
        STOPPED = Stopped,
        stopped = Stopped,
        NotPlaying = Stopped,
        playbackStopped = Stopped
    }

    public class MediaPlayerSetting
    {
        public string settingName { get; set; }
        public string settingData { get; set; }
        public string settingDescription { get; set; }
        public string datatype { get; set; }
        /// <summary>
        /// Starts as an empty list so getSettingsFromFile can Add without a null check. A null
        /// assigned later is still tolerated by saveSettingsToFile.
        /// </summary>
        public List<string> settingOptions { get; set; } = new List<string>();
    }

    /// <summary>
    /// A plug-in's settings, kept in config.xml inside the plug-in's own config folder.
    /// </summary>
    public class MediaPlayerSettings
    {
        public List<MediaPlayerSetting> settingsList { get; set; } = new List<MediaPlayerSetting>();
        public string pluginName { get; set; }
        public string fileLocation { get; set; }
        public MediaPlayerInterface.IMediaPlayerInterface plugin { get; set; }

        /// <summary>
        /// Reads folder\config.xml, ordered by settingorder (the files list them out of order).
        /// </summary>
        public static List<MediaPlayerSetting> getSettingsFromFile(string folder)
        {
            XmlDocument doc = new XmlDocument();
            // A missing or malformed config.xml throws here. Nothing in this method catches it.
            doc.Load(Path.Combine(folder, "config.xml"));

            List<KeyValuePair<int, MediaPlayerSetting>> read = new List<KeyValuePair<int, MediaPlayerSetting>>();
            foreach (XmlNode node in doc.SelectNodes("/settings/setting"))
            {
                MediaPlayerSetting s = new MediaPlayerSetting();
                // A missing child element leaves the property null rather than "".
                s.settingName = node.SelectSingleNode("settingname")?.InnerText;
                s.settingData = node.SelectSingleNode("settingdata")?.InnerText;
                s.settingDescription = node.SelectSingleNode("settingdescription")?.InnerText;
                s.datatype = node.SelectSingleNode("datatype")?.InnerText;
                foreach (XmlNode option in node.SelectNodes("settingoptions/option"))
                {
                    s.settingOptions.Add(option.InnerText);
                }
                int order;
                // A missing or non-numeric settingorder sorts the setting last.
                if (!int.TryParse(node.SelectSingleNode("settingorder")?.InnerText, out order))
                {
                    order = int.MaxValue;
                }
                read.Add(new KeyValuePair<int, MediaPlayerSetting>(order, s));
            }

            // OrderBy is stable, so equal keys keep file order. For example, orders 2, none, 0
            // come back as 0, 2, none.
            return read.OrderBy(p => p.Key).Select(p => p.Value).ToList();
        }

        /// <summary>
        /// Writes the list to folder\config.xml in list order.
        /// </summary>
        public static void saveSettingsToFile(List<MediaPlayerSetting> settings, string folder)
        {
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", null, null));
            XmlElement root = doc.CreateElement("settings");
            doc.AppendChild(root);

            // Orders are renumbered from 0 in list order, so a file with orders 5 and 9 is saved
            // as 0 and 1.
            int order = 0;
            foreach (MediaPlayerSetting s in settings)
            {
                XmlElement node = doc.CreateElement("setting");
                root.AppendChild(node);
                node.AppendChild(doc.CreateElement("settingorder")).InnerText = (order++).ToString();
                // Nulls are written as "", so a saved setting reads back as "" and not null.
                node.AppendChild(doc.CreateElement("datatype")).InnerText = s.datatype ?? "";
                node.AppendChild(doc.CreateElement("settingname")).InnerText = s.settingName ?? "";
                node.AppendChild(doc.CreateElement("settingdescription")).InnerText = s.settingDescription ?? "";
                node.AppendChild(doc.CreateElement("settingdata")).InnerText = s.settingData ?? "";
                // An empty option list writes no settingoptions element. Reading that back still
                // gives an empty list.
                if (s.settingOptions != null && s.settingOptions.Count > 0)
                {
                    XmlNode options = node.AppendChild(doc.CreateElement("settingoptions"));
                    foreach (string option in s.settingOptions)
                    {
                        options.AppendChild(doc.CreateElement("option")).InnerText = option;
                    }
                }
            }

            // This overwrites any existing config.xml in the folder.
            doc.Save(Path.Combine(folder, "config.xml"));
        }
    }

    public class connectionStatusEventArgs : EventArgs
    {
        public bool isConnected { get; set; }
        public string connectedHostProperties { get; set; }
        public string pluginID { get; set; }
        public System.Drawing.Image icon { get; set; }
        public string iconWebPath { get; set; }
        public string ipAddress { get; set; }
    }

    public class MediaArtwork
    {
        public System.Drawing.Image posterImage { get; set; }
        public System.Drawing.Image fanartImage { get; set; }
        public System.Drawing.Image logoImage { get; set; }
        public System.Drawing.Image discImage { get; set; }
    }

    public class PluginTestResult
    {
        public bool success { get; set; }
        public string message { get; set; }

        public PluginTestResult(bool success, string message)
        {
            this.success = success;
            this.message = message;
        }
    }

    public class pluginLibraryEventArgs : EventArgs
    {
        public List<MoviePosterCommon.posterListObject> library { get; set; }
    }
}
