/*
 * Holds the application's folder and file paths as static properties that the rest of the program
 * reads. The set methods fill these in with paths under the local application data folder or the
 * user's Documents folder, and create most of those folders. They must run before any code that
 * reads the matching property, because unset properties stay null. setSystemLocations fills
 * listLocation, blacklistLocation and downloadQueueLocation, and setCacheLocations fills the
 * per-media cache folders from one cache root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MoviePoster;
using System.IO;
using MoviePoster.Properties;
using System.Reflection;
using System.Net.NetworkInformation;

namespace MoviePoster
{
    public static class locations
    {
        /// <summary>
        /// These properties are null until the matching set method assigns them.
        /// </summary>
        public static string movieCacheLocation { get; set; }
        public static string tvCacheLocation { get; set; }
        public static string triviaCacheLocation { get; set; }
        public static string gameCacheLocation { get; set; }
        public static string customCacheLocation { get; set; }
        public static string specialCacheLocation { get; set; }
        public static string themeLocation { get; set; }
        public static string pluginSettingRootLocation { get; set; }
        public static string weblocation { get; set; }
        public static string uploads { get; set; }
        public static string webTempRoot { get; set; }
        public static string systemLocation { get; set; }
        public static string ytdlLocation { get; set; }
        public static string listLocation { get; set; }
        public static string blacklistLocation { get; set; }
        public static string downloadQueueLocation { get; set; }
        public static string userPosterBannerLocation { get; set; }
        public static string networkSourceListLocation { get; set; }

        public static string logLocation { get; set; }
        public static string mediaStoreLocation { get; set; }

        /// <summary>
        /// Evaluated once, when the class is first used. It takes the configured cacheLocation if
        /// that folder exists, otherwise a Cache folder beside the executable. setCacheLocations
        /// later replaces it using a different fallback.
        /// </summary>
        public static string cacheRootLocation = Directory.Exists(MoviePoster.Properties.Settings.Default.cacheLocation) ? MoviePoster.Properties.Settings.Default.cacheLocation : System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\Cache\\";
        /// <summary>
        /// The single-argument inner Path.Combine returns its argument unchanged, so this is the
        /// executable's folder plus "mplayer".
        /// </summary>
        public static string defaultYtdlPath = Path.Combine(Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location)), "mplayer");
        public static string defaultThemesPath = Path.Combine(Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location),"Images"),"Themes");
        /// <summary>
        /// These point to .ticx files in a Templates folder beside the executable. Whether the
        /// files exist is not checked here.
        /// </summary>
        public static string defaultInfoPortraitLayoutPath = Path.Combine(Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location)),"Templates","infodisplay_portrait.ticx");
        public static string defaultInfoLandscapeLayoutPath = Path.Combine(Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location)), "Templates", "infodisplay_landscape.ticx");
        public static string defaultTicketLayoutPath = Path.Combine(Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location)), "Templates", "ticket.ticx");

        //Plugin Location Changes
        public static void setWebTempLocations()
        {
            // Directory.CreateDirectory also creates missing parent folders and does nothing if
            // the folder already exists, so calling this again is harmless.
            webTempRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MoviePoster", "System", "Webserver");
            Directory.CreateDirectory(webTempRoot);
            setWebTempLocation(webTempRoot);
        }

        public static void setPluginSettingLocations()
        {
            pluginSettingRootLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MoviePoster", "System", "Plugin Settings");
            Directory.CreateDirectory(pluginSettingRootLocation);
        }

        public static void setUserPosterBannerLocations()
        {
            userPosterBannerLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MoviePoster", "System", "User Images");
            Directory.CreateDirectory(userPosterBannerLocation);
        }

        public static void setNetworkSourceListLocations()
        {
            networkSourceListLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MoviePoster", "System", "Network Source Lists");
            Directory.CreateDirectory(networkSourceListLocation);
        }

        /// <summary>
        /// Temp becomes weblocation and Uploads becomes uploads, each under the webserver root and
        /// each created if absent.
        /// </summary>
        private static void setWebTempLocation(string webRoot)
        {
            weblocation = Path.Combine(webRoot, "Temp");
            if (!Directory.Exists(weblocation))
            {
                Directory.CreateDirectory(weblocation);
            }

            uploads = Path.Combine(webRoot, "Uploads");
            if (!Directory.Exists(uploads))
            {
                Directory.CreateDirectory(uploads);
            }
        }

        public static List<string> getTriviaSubFolders()
        {
            string rootDir = "";
            // An unset or missing TriviaSourceFolder falls back to the trivia cache, so
            // setCacheLocations must have run first. GetDirectories throws if the chosen folder
            // does not exist.
            if (Directory.Exists(MoviePoster.Properties.Settings.Default.TriviaSourceFolder))
            {
                rootDir = MoviePoster.Properties.Settings.Default.TriviaSourceFolder;
            }
            else
            {
                rootDir = locations.triviaCacheLocation;
            }
            List<string> subFolders = new List<string>();
            foreach (string directory in Directory.GetDirectories(rootDir, "*", SearchOption.TopDirectoryOnly).ToList<string>())
            {
                // Only direct children are listed, and only the last path segment of each is kept.
                // For example, "...\Trivia\Oscars" yields "Oscars".
                subFolders.Add(new DirectoryInfo(directory).Name);
            }
            return subFolders;
        }

        public static void setSystemLocations()
        {
            systemLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MoviePoster", "System");
            Directory.CreateDirectory(systemLocation);
            // setSystem re-assigns systemLocation and derives the list folder and the two file
            // paths from it. None of those three are created here.
            setSystem(systemLocation);
        }

        public static void setYtdlLocations()
        {
            ytdlLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MoviePoster", "System", "ytdl");
            Directory.CreateDirectory(ytdlLocation);
            setYtdl(ytdlLocation);
        }

        public static void setThemeLocation()
        {
            // Themes live under Documents, not under local application data like the system
            // folders.
            themeLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "MoviePoster", "Themes");
            Directory.CreateDirectory(themeLocation);
            setTheme(themeLocation);
        }

        private static void setTheme(string themeRoot)
        {
            themeLocation = themeRoot;
        }

        private static void setThemeName(string themeName)
        {
        }

        private static void setSystem(string systemRoot)
        {
            systemLocation = systemRoot;

            // lists is the folder that CustomLists scans for .txt files. blacklist.txt and
            // downloadQueue.xml are file paths, not folders.
            listLocation = Path.Combine(systemRoot, "lists");
            blacklistLocation = Path.Combine(systemRoot, "blacklist.txt");
            downloadQueueLocation = Path.Combine(systemRoot, "downloadQueue.xml");
        }

        private static void setYtdl(string systemRoot)
        {
            ytdlLocation = systemRoot;
        }

        public static void setCacheLocations()
        {
            Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "MoviePoster"));
            Directory.CreateDirectory(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "MoviePoster"), "Logs"));
            Directory.CreateDirectory(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "MoviePoster"), "MediaStore"));

            mediaStoreLocation = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "MoviePoster"), "MediaStore");
            logLocation = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "MoviePoster"), "Logs");

            // A setting still equal to the literal "Cache", or one naming a missing folder, falls
            // back to Documents\MoviePoster\Cache, which is not created here. For example, a
            // cacheLocation of "D:\Posters" that exists is used as it stands.
            cacheRootLocation = Properties.Settings.Default.cacheLocation != "Cache" && Directory.Exists(Properties.Settings.Default.cacheLocation) ? Properties.Settings.Default.cacheLocation : Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "MoviePoster"), "Cache");



            setCache(cacheRootLocation);
        }

        /// <summary>
        /// Only builds the six subfolder paths; the folders themselves are not created.
        /// </summary>
        private static void setCache(string cacheRoot)
        {
            movieCacheLocation = Path.Combine(cacheRoot, "Movies");
            tvCacheLocation = Path.Combine(cacheRoot, "TV");
            triviaCacheLocation = Path.Combine(cacheRoot, "Trivia");
            gameCacheLocation = Path.Combine(cacheRoot, "Games");
            customCacheLocation = Path.Combine(cacheRoot, "Custom");
            specialCacheLocation = Path.Combine(cacheRoot, "Special");
        }
    }
}
