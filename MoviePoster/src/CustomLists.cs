/*
 * Static helpers that map a list name to a ".txt" file under locations.listLocation and manage
 * those files through customList, plus one shared blacklist file at locations.blacklistLocation.
 * Each call builds a fresh customList for its path, so no state is kept between calls. The
 * location paths must already be set by locations.setSystemLocations before any method here runs.
 */
using MoviePosterCommon;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using MoviePoster;
using MoviePosterCommon;
using SonarrSharp;

namespace MoviePoster
{
    class CustomLists
    {
        public static List<string> getCustomLists()
        {
            List<string> lists = new List<string>();
            // Directory.GetFiles throws if the list folder does not exist. Names are returned
            // without the ".txt" extension, so "Favorites.txt" becomes "Favorites".
            string[] files = Directory.GetFiles(locations.listLocation, "*.txt");
            PosterController.LogWriter.WriteLine("Looking for CustomLists in: "+locations.listLocation);
            foreach (string file in files)
            {
                string listName = Path.GetFileNameWithoutExtension(file);
                lists.Add(listName);
                PosterController.LogWriter.WriteLine("Found Custom List: " + listName);
            }
            return lists;
        }

        public static string getListFile(string listName)
        {
            return Path.Combine(locations.listLocation, listName + ".txt");
        }

        public static void disableFromCache(string imdbid)
        {
            // The blacklist is a single file rather than one of the named lists, so getCustomLists
            // never reports it.
            customList list = new customList(locations.blacklistLocation);
            list.add(imdbid, true);
        }

        public static void enableFromCache(string imdbid)
        {
            customList list = new customList(locations.blacklistLocation);
            list.remove(imdbid, true);
        }

        /// <summary>
        /// Each id is added with false, and the file is then written by one save call at the end.
        /// The single-item methods instead pass true and never call save.
        /// </summary>
        public static void addToCustomList(string listName, List<string> imdbids)
        {
            customList list = new customList(Path.Combine(locations.listLocation, listName + ".txt"));
            foreach (string imdbid in imdbids)
            {
                list.add(imdbid, false);
            }
            list.save();
        }

        public static void removeFromCustomList(string listName, string imdbid)
        {
            customList list = new customList(Path.Combine(locations.listLocation, listName + ".txt"));
            list.remove(imdbid, true);
        }

        /// <summary>
        /// Unlike NetworkSourceLists.createList, there is no existence check here, so save runs
        /// even when the file already exists.
        /// </summary>
        public static void createList(string listName)
        {
            customList list = new customList(Path.Combine(locations.listLocation, listName + ".txt"));
            list.save();
        }

        public static void deleteList(string listName)
        {
            customList.delete(Path.Combine(locations.listLocation, listName + ".txt"));
        }
    }
}
