/*
 * Turns incoming requests into .NET events: each private handle method wraps its string argument
 * in an InputEventArgs and raises the matching event through its protected On method, so
 * subscribers do the actual work. Handlers must cast the EventArgs they receive to InputEventArgs
 * to read the input string. The one method with its own logic, handleShowMovieByName, turns a
 * free-text title into an imdb id before raising showPoster. It searches the local poster cache
 * first and falls back to a TMDB search.
 */
using System;
using System.Net;
using HttpServer;
using HttpServer.Modules;
using HttpServer.HttpModules;
using HttpListener = HttpServer.HttpListener;
using PosterUtilities;
using MoviePosterCommon;

using System.Collections.Generic;
using Newtonsoft.Json;
using MoviePoster.Properties;
using WatTmdb.V3;

namespace MoviePoster
{
    partial class processModule : IModule
    {
        /// <summary>
        /// Set once by the constructor from the caller's PosterController.
        /// </summary>
        PosterController controller;

        /// <summary>
        /// Built by the field initializer, so the list is created from locations.blacklistLocation
        /// before the constructor body runs, once per processModule instance.
        /// </summary>
        customList blackListedMovies = new customList(locations.blacklistLocation);

        public processModule(PosterController c)
        {
            controller = c;
        }

        //input received
        public event EventHandler input;
        /// <summary>
        /// Every On method follows the same pattern: it copies the delegate to a local so a
        /// subscriber removed between the null check and the call cannot cause a
        /// NullReferenceException. With no subscribers the event is silently dropped.
        /// </summary>
        protected virtual void OnInput(EventArgs e)
        {
            EventHandler handler = input;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        //show web page
        public event EventHandler showWebpage;
        protected virtual void OnShowWebPage(EventArgs e)
        {
            EventHandler handler = showWebpage;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        //show movie poster
        public event EventHandler showPoster;
        protected virtual void OnShowPoster(EventArgs e)
        {
            EventHandler handler = showPoster;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        public event EventHandler showUserPoster;
        protected virtual void OnShowUserPoster(EventArgs e)
        {
            EventHandler handler = showUserPoster;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        public event EventHandler showGame;
        protected virtual void OnShowGame(EventArgs e)
        {
            EventHandler handler = showGame;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        public event EventHandler showTv;
        protected virtual void OnShowTV(EventArgs e)
        {
            EventHandler handler = showTv;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        //cache movie posters
        public event EventHandler cachePoster;
        protected virtual void OnCachePoster(EventArgs e)
        {
            EventHandler handler = cachePoster;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        //copy movie posters
        public event EventHandler copyPoster;
        protected virtual void OnCopyPoster(EventArgs e)
        {
            EventHandler handler = copyPoster;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        //select custom list
        public event EventHandler selectCustomList;
        protected virtual void OnSelectCustomList(EventArgs e)
        {
            EventHandler handler = selectCustomList;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        //disable poster
        public event EventHandler disablePoster;
        protected virtual void OnDisablePoster(EventArgs e)
        {
            EventHandler handler = disablePoster;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        //delete poster
        public event EventHandler deletePoster;
        protected virtual void OnDeletePoster(EventArgs e)
        {
            EventHandler handler = deletePoster;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        //handle control actions
        private void handleControl(string input)
        {
            // The caller's string travels in the input field; subscribers receive it synchronously
            // on the calling thread before this method returns.
            InputEventArgs e = new InputEventArgs();
            e.input = input;
            OnInput(e);
        }

        //handle custom list selection control
        private void handleSetCustomList(string input)
        {
            InputEventArgs e = new InputEventArgs();
            e.input = input;
            OnSelectCustomList(e);
        }

        private void handleShowWebPage(string address)
        {
            InputEventArgs e = new InputEventArgs();
            e.input = address;
            OnShowWebPage(e);
        }

        private void handleShowMovie(string imdbid)
        {
            InputEventArgs e = new InputEventArgs();
            e.input = imdbid;
            OnShowPoster(e);
        }

        /// <summary>
        /// Resolves a title to an imdb id in two passes and always ends by raising showPoster, even
        /// when no id is found.
        /// </summary>
        private void handleShowMovieByName(string searchString)
        {
            InputEventArgs e = new InputEventArgs();
            string imdbid = "";
            Boolean found = false;

            //convert number words to digits for title finder. not a perfect match because number words can appear inside other words.
            Dictionary<string, string> replaceStrings = new Dictionary<string, string>();
            // Entries are applied in a loop with plain substring Replace, so each entry rewrites
            // whatever earlier replacements left behind.
            replaceStrings.Add("one", "1");
            replaceStrings.Add("two", "2");
            replaceStrings.Add("three", "3");
            replaceStrings.Add("four", "4");
            replaceStrings.Add("five", "5");
            replaceStrings.Add("six", "6");
            replaceStrings.Add("seven", "7");
            replaceStrings.Add("eight", "8");
            replaceStrings.Add("nine", "9");
            replaceStrings.Add("ten", "10");
            replaceStrings.Add("eleven", "11");
            replaceStrings.Add("twelve", "12");
            replaceStrings.Add("thirteen", "13");
            replaceStrings.Add("fourteen", "14");
            replaceStrings.Add("fifteen", "15");
            replaceStrings.Add("sixteen", "16");
            replaceStrings.Add("seventeen", "17");
            replaceStrings.Add("eighteen", "18");
            replaceStrings.Add("nineteen", "19");
            replaceStrings.Add("twenty", "20");
            replaceStrings.Add("twenty one", "21");

            //first try with encoded spaces decoded
            string searchStringModified = searchString.Replace("%20", " ").ToLower();
            foreach (var entry in replaceStrings)
                searchStringModified = searchStringModified.Replace(entry.Key, entry.Value);

            //Search in my list
            List<PosterDisplayObject> movies = nfo_tools.getPosterDisplayObjectsFromCache(false, searchStringModified, 0, 10, "title_asc");
            // The found flag makes the first entry with an imdbid longer than one character win.
            // Later entries are still visited but never overwrite it.
            foreach (PosterDisplayObject movieObject in movies)
            {
                if (movieObject.imdbid != null && movieObject.imdbid.Length > 1 && found == false)
                {
                    found = true;
                    imdbid = movieObject.imdbid;
                }
            }

            // TMDB is queried only when the cache gave no usable id, so a cache hit avoids the
            // network call.
            if (found == false)
            {
                //then try the search string as given
                searchStringModified = searchString.ToLower();
                foreach (var entry in replaceStrings)
                    searchStringModified = searchStringModified.Replace(entry.Key, entry.Value);


                //Search in TMDB
                List<TmdbMovie> tmovies = nfo_tools.tmdbSearch(searchStringModified, Settings.Default.language);

                foreach (TmdbMovie t in tmovies)
                {
                    // Same first-match rule as the cache pass: results without an imdb_id, or with
                    // one of a single character, are skipped.
                    if (t.imdb_id != null && t.imdb_id.Length > 1 && found == false)
                    {
                        found = true;
                        imdbid = t.imdb_id;
                    }
                }
            }

            // If neither pass matched, imdbid is still the empty string and subscribers receive ""
            // as the input.
            e.input = imdbid;
            OnShowPoster(e);
        }

        private void handleShowUserPoster(string file)
        {
            InputEventArgs e = new InputEventArgs();
            e.input = file;
            OnShowUserPoster(e);
        }

        private void handleShowGame(string title)
        {
            InputEventArgs e = new InputEventArgs();
            e.input = title;
            OnShowGame(e);
        }

        private void handleShowTVPoster(string title)
        {
            InputEventArgs e = new InputEventArgs();
            e.input = title;
            OnShowTV(e);
        }

        /// <summary>
        /// Raises one cachePoster event per id, in list order. An empty list raises nothing, and a
        /// null list throws NullReferenceException at the foreach.
        /// </summary>
        private void handleCachePoster(List<string> imdbids)
        {
            foreach (string s in imdbids)
            {
                // A fresh args object is made for each id, so a subscriber that keeps a reference
                // to an earlier one is not affected by later iterations.
                InputEventArgs e = new InputEventArgs();
                e.input = s;
                OnCachePoster(e);
            }
        }

        private void handleCopyPoster(string imdbid)
        {
            InputEventArgs e = new InputEventArgs();
            e.input = imdbid;
            OnCopyPoster(e);
        }

    }
}
