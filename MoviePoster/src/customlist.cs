/*
 * Keeps a list of poster ids in a text file, one id per line. Every public operation except count
 * first calls getCustomList, which reloads the file only when its last write time is newer than
 * the last load. add, addRange and remove change the in-memory list, and they write it back
 * through save only when savechanges is true. getPosterDisplayObjectsList fills in titles from a
 * local cache and fetches missing movies from TMDB first.
 */
using System;
using System.Collections.Generic;
using static MoviePoster.PosterController;
using PosterUtilities;
using MoviePoster.Properties;
using System.IO;
using System.Timers;
using MoviePosterCommon;
using MediaPlayerInterface;

namespace MoviePoster
{
    class customList
    {
        /// <summary>
        /// Holds the file time as of the last load. It starts as DateTime.MinValue, so the first
        /// getCustomList always reads the file.
        /// </summary>
        DateTime lastUpdated;
        string customListFile;
        List<posterListObject> list;

        public customList(string path)
        {
            // Creates an empty file when none exists, so later reads and write-time checks find
            // one.
            if (!File.Exists(path))
            {
                File.Create(path).Close();
            }

            customListFile = path;
            list = new List<posterListObject>();
        }


        public static void delete(string customListFile)
        {
            if (System.IO.File.Exists(customListFile))
            {
                try
                {
                    // Forces a collection and waits for finalizers before deleting, so any
                    // undisposed stream still holding the file is finalized first.
                    System.GC.Collect();
                    System.GC.WaitForPendingFinalizers();
                    System.IO.File.Delete(customListFile);
                }
                catch (Exception ex)
                {
                    // A failed delete is only logged and is not reported to the caller.
                    LogWriter.WriteLine("Failed to delete " + "List" + customListFile + " " + ex.Message);
                }
            }
        }

        public List<posterListObject> getCustomList()
        {

            if (File.Exists(customListFile))
            {
                DateTime lastUpdate = File.GetLastWriteTime(customListFile);

                // For example, if the list was loaded at 10:00 and the file was written at 10:05,
                // it is read again; otherwise the cached list is returned as it is.
                if (lastUpdated < lastUpdate)
                {
                    list.Clear();
                    //load data in the custom list.
                    string line;

                    StreamReader file = new StreamReader(customListFile);
                    // Each entry is tagged with the file name without its extension, so
                    // favorites.txt gives "list_favorites".
                    string listname = Path.GetFileNameWithoutExtension(customListFile);
                    while ((line = file.ReadLine()) != null)
                    {
                        // Duplicate ids and blank lines are dropped, so each non-blank id appears
                        // once.
                        bool incache = false;
                        foreach (posterListObject v in list)
                        {
                            if (v.posterid == line)
                                incache = true;
                        }
                        if (!incache)
                        {
                            if (!string.IsNullOrWhiteSpace(line))
                            {
                                list.Add(new posterListObject(line, line, "list_" + listname));
                            }
                        }
                    }
                    file.Close();
                    // Records the file time after reading, so later calls skip the reload until
                    // the file changes again.
                    lastUpdated = File.GetLastWriteTime(customListFile);
                }
            }
            return list;
        }

        public int count()
        {
            return list.Count;
        }

        public List<posterListObject> getPosterDisplayObjectsList(FixedSizedQueue<statusMessage> messageQueue)
        {
            list = getCustomList();
            List<posterListObject> templist = new List<posterListObject>();
            foreach (posterListObject v in list)
            {
                // An entry whose fetch or cache lookup throws is left out of the result but stays
                // in the stored list.
                try
                {
                    //Bite this bullet... it will make memory usage much higher
                    if (!nfo_tools.isCached(v.posterid))
                    {
                        // The download uses the preferUHDposters and language settings.
                        nfo_tools.cacheMovieFromTMDB(messageQueue, v.posterid, Settings.Default.preferUHDposters, Settings.Default.language);
                    }
                    // The title is set on the object held in the stored list, and that same object
                    // is added to the result.
                    v.title = nfo_tools.getPosterDisplayObjectFromCache(v.posterid, false, messageQueue).title;
                    templist.Add(v);
                }
                catch
                {
                }
            }
            return templist;
        }

        public bool remove(string imdbid, bool savechanges)
        {
            bool retValue = true;
            list = getCustomList();
            try
            {
                // Removes every entry with this id. It returns true even when nothing matched, and
                // false only if removing or saving throws.
                list.RemoveAll(v => v.posterid == imdbid);
                if (savechanges) { save(); }
            }
            catch { retValue = false; }
            return retValue;
        }

        public bool add(string imdbid, bool savechanges)
        {
            bool retValue = true;
            list = getCustomList();
            try
            {
                bool incache = false;
                foreach (posterListObject v in list)
                {
                    if (v.posterid == imdbid)
                        incache = true;
                }
                // Nothing is added or saved when the id is already present.
                if (!incache)
                {
                    list.Add(new posterListObject(imdbid));
                    if (savechanges) { save(); }
                }
            }
            catch { retValue = false; }
            return retValue;
        }

        public bool addRange(List<string> imdbidlist, bool replaceall, bool savechanges)
        {
            bool retValue = true;
            list = getCustomList();

            // With replaceall, the list is emptied before the loop, so afterwards it holds only
            // the given ids.
            if (replaceall)
                list.Clear();

            try
            {
                foreach (string v1 in imdbidlist)
                {
                    bool incache = false;
                    // Matching runs against the list as it grows, so an id repeated in the input
                    // is added only once.
                    foreach (posterListObject v in list)
                    {
                        if (v.posterid == v1)
                            incache = true;
                    }
                    if (!incache)
                    {
                        list.Add(new posterListObject(v1));
                    }
                }
                if (savechanges) { save(); }
            }
            catch { retValue = false; }
            return retValue;
        }

        public bool addRange(List<posterListObject> imdbidlist, bool replaceall, bool savechanges)
        {
            bool retValue = true;
            list = getCustomList();

            if (replaceall)
                list.Clear();

            try
            {
                foreach (posterListObject v1 in imdbidlist)
                {
                    bool incache = false;
                    foreach (posterListObject v in list)
                    {
                        // An incoming entry with a blank posterid never matches, so every such
                        // entry is added.
                        if (!string.IsNullOrWhiteSpace(v.posterid) && v.posterid == v1.posterid)
                            incache = true;
                    }
                    if (!incache)
                    {
                        // The caller's objects are stored as given, keeping their other fields.
                        list.Add(v1);
                    }
                }
                if (savechanges) { save(); }
            }
            catch { retValue = false; }
            return retValue;
        }

        public bool contains(string imdbid)
        {
            list = getCustomList();
            bool retValue = false;
            
            foreach (posterListObject v in list)
            {
                // Ids are compared exactly, with case counted.
                if (v.posterid == imdbid)
                    retValue = true;
            }
            return retValue;
        }

        public bool contains(posterListObject imdbid)
        {
            list = getCustomList();
            bool retValue = false;

            foreach (posterListObject v in list)
            {
                if (v.posterid == imdbid.posterid)
                    retValue = true;
            }
            return retValue;
        }

        public bool save()
        {
            bool retValue = true;
            // If the file changed on disk since the last load, this reload replaces the in-memory
            // list before writing.
            list = getCustomList();
            try
            {
                StreamWriter writer = new StreamWriter(customListFile);
                foreach (posterListObject v in list)
                {
                    // Only ids are written, so titles and list tags are rebuilt on the next load.
                    writer.WriteLine(v.posterid);
                }
                writer.Close();
                // Setting the time to now makes the file newer than lastUpdated, so the next
                // getCustomList reloads what was just written.
                File.SetLastWriteTime(customListFile, DateTime.Now);
            }
            catch (Exception e)
            {
                LogWriter.WriteLine("Error saving Custom List: " + e.Message);
                retValue = false;
            }
            return retValue;
        }
    }
}
