/*
 * Manages named .txt lists under locations.networkSourceListLocation through customList, with one
 * fresh instance per call. Every method catches and discards all exceptions. A missing folder, an
 * unset location or an I/O error therefore leaves the list unchanged with no report to the caller.
 */
using MoviePosterCommon;
using System.Collections.Generic;
using MoviePoster;
using System.IO;

namespace MoviePoster
{
    public class NetworkSourceLists
    {
        /// <summary>
        /// This overload takes plain id strings, and the other takes posterListObject items. Both
        /// pass the same two true flags to customList.addRange.
        /// </summary>
        public static void addRangeToList(string listName, List<string> imdbid)
        {
            try
            {
                customList list = new customList(Path.Combine(locations.networkSourceListLocation, listName + ".txt"));
                list.addRange(imdbid, true, true);
            }
            catch { }
        }

        public static void addRangeToList(string listName, List<posterListObject> imdbid)
        {
            try
            {
                customList list = new customList(Path.Combine(locations.networkSourceListLocation, listName + ".txt"));
                list.addRange(imdbid, true, true);
            }
            catch { }
        }

        public static void addToList(string listName, string imdbid)
        {
            try
            {
                customList list = new customList(Path.Combine(locations.networkSourceListLocation, listName + ".txt"));
                // Single-item changes pass true and never call save, matching the pattern used in
                // CustomLists.
                list.add(imdbid, true);
            }
            catch { }
        }

        public static void removeFromList(string listName, string imdbid)
        {
            try
            {
                customList list = new customList(Path.Combine(locations.networkSourceListLocation, listName + ".txt"));
                list.remove(imdbid, true);
            }
            catch { }
        }

        public static void createList(string listName)
        {
            try
            {
                string newList = Path.Combine(locations.networkSourceListLocation, listName + ".txt");
                // The list is created only when absent, so an existing list keeps its contents.
                if (!File.Exists(newList))
                {
                    customList list = new customList(newList);
                    list.save();
                }
            }
            catch { }
        }

        public static void deleteList(string listName)
        {
            try
            {
                string deletedList = Path.Combine(locations.networkSourceListLocation, listName + ".txt");
                // Deleting a list that does not exist does nothing.
                if(File.Exists(deletedList))
                {
                    customList.delete(deletedList);
                }
            }
            catch { }
        }
    }
}
