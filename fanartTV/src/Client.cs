/*
 * Fetches artwork metadata for a movie or TV show from the fanart.tv web service and turns the
 * JSON reply into MovieData or TVData objects. Each public method builds a request URL from the id
 * and the key given to the constructor, downloads and parses the reply with Newtonsoft's JObject,
 * then walks one JSON array per image category. Each kept element goes into a typed fanartBase
 * subclass, mostly through getFanartbase, and is added to the matching list. Every category loop
 * picks images by language and, unless getMovieData's getall is set, stops after the first match.
 * Each public method catches errors itself, so callers get a partly or fully empty result object
 * instead of an exception.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;

namespace fanartTV
{
    /// <summary>
    /// Holds only the key; each call creates its own WebClient, so an instance keeps no per-request
    /// state between calls.
    /// </summary>
    public class Client
    {
        /// <summary>
        /// Sent with every request: as the api_key query value for the v3 endpoints and as a path
        /// segment in getMovieData_old.
        /// </summary>
        string apiKey;

        public Client(string apiKey)
        {
            // The key is stored as given and nothing checks it here; a rejected key only shows up
            // as a failed request, which the calling method catches.
            this.apiKey = apiKey;
        }

        /// <summary>
        /// Returns a TVData whose name and thetvdb_id come from the reply's top level; of the image
        /// categories only showbackground, hdtvlogo, clearlogo and tvbanner are read, each giving
        /// at most one image.
        /// </summary>
        public TVData getTVData(string imdbid, string type, string sort)
        {
            // Created before the try so the method can return it, empty or partly filled, from any
            // point of failure.
            TVData myResponse = new TVData();
            try
            {
                // The id is appended as a raw path segment and the key as a query value, with no
                // URL encoding of either.
                string url = "https://webservice.fanart.tv/v3/tv/" + imdbid + "?api_key=" + this.apiKey;

                WebClient myWebClient = new WebClient();
                // OpenRead blocks until the response arrives; an HTTP error status throws
                // WebException here, which the outer empty catch turns into an empty TVData.
                Stream stream = myWebClient.OpenRead(url);
                // The whole body is read before parsing, so a reply spread over several lines
                // still parses, unlike getMovieData_old, which reads one line.
                JObject parsedData = JObject.Parse(new StreamReader(stream).ReadToEnd());

                stream.Close();

                // The v3 reply keeps its fields at the top level, so the root object itself is
                // searched for them.
                JToken jData = parsedData;
                // A missing property casts to null, which replaces the empty-string default set by
                // the TVData constructor.
                myResponse.name = (string)jData["name"];
                myResponse.thetvdb_id = (string)jData["thetvdb_id"];
                //move responses into TVData
                JArray jFanBaseArray;
                //Show Background
                try
                {
                    // The cast throws if the property exists but is not an array; inside this try
                    // that only drops the background category.
                    jFanBaseArray = (JArray)jData["showbackground"];
                    if (jFanBaseArray != null)
                        if (jFanBaseArray.Count > 0)
                        {
                            int index = 0;
                            bool found = false;
                            // The non-short-circuit & has plain bool operands, so it behaves like
                            // &&: the loop stops at the first kept image or at the end of the
                            // array.
                            while (!found & (index < jFanBaseArray.Count))
                            {
                                ShowBackground myFanBase = new ShowBackground();
                                // getFanartbase swallows its own errors, so any field it failed to
                                // read stays null and reaches the language check below.
                                getFanartbase(jFanBaseArray[index], myFanBase);
                                // Backgrounds accept "00" as well as "en", the only category in
                                // this method that does; a null lang makes ToLower throw, and the
                                // catch below logs it and drops the rest of this category.
                                if (myFanBase.lang.ToLower() == "en" || myFanBase.lang.ToLower() == "00")
                                {
                                    myResponse.ShowBackground.Add(myFanBase);
                                    found = true;
                                }
                                index++;
                            }//while (!found && (index < jFanBaseArray.Count))
                        }//if (jFanBaseArray.Count > 0)
                }
                catch (Exception ex)
                {
                    // Only the message is written to the console; processing goes on with
                    // hdtvlogo.
                    Console.WriteLine("Error in showbackground: " + ex.Message);
                }
                //hdtvlogo
                jFanBaseArray = (JArray)jData["hdtvlogo"];
                // Unlike showbackground, this and the next two categories have no try of their
                // own: a non-array value or an element without lang ends the method through the
                // outer catch, leaving the later categories empty.
                if (jFanBaseArray != null)
                    if (jFanBaseArray.Count > 0)
                    {
                        int index = 0;
                        bool found = false;
                        while (!found && (index < jFanBaseArray.Count))
                        {
                            HDTVLogo myFanBase = new HDTVLogo();
                            getFanartbase(jFanBaseArray[index], myFanBase);
                            // Only "en" is accepted; with no English logo the list stays empty
                            // even when logos in other languages exist.
                            if (myFanBase.lang.ToLower() == "en")
                            {
                                myResponse.hdtvlogo.Add(myFanBase);
                                found = true;
                            }
                            index++;
                        }//while (!found && (index < jFanBaseArray.Count))
                    }//if (jFanBaseArray.Count > 0)
                //clearlogo
                jFanBaseArray = (JArray)jData["clearlogo"];
                if (jFanBaseArray != null)
                    if (jFanBaseArray.Count > 0)
                    {
                        int index = 0;
                        bool found = false;
                        while (!found && (index < jFanBaseArray.Count))
                        {
                            ClearLogo myFanBase = new ClearLogo();
                            // Same first-English-only rule as hdtvlogo, filling clearLogo.
                            getFanartbase(jFanBaseArray[index], myFanBase);
                            if (myFanBase.lang.ToLower() == "en")
                            {
                                myResponse.clearLogo.Add(myFanBase);
                                found = true;
                            }
                            index++;
                        }//while (!found && (index < jFanBaseArray.Count))
                    }//if (jFanBaseArray.Count > 0)
                //tvbanner
                jFanBaseArray = (JArray)jData["tvbanner"];
                // tvbanner is the last category read; the other TVData lists are never filled by
                // this method.
                if (jFanBaseArray != null)
                    if (jFanBaseArray.Count > 0)
                    {
                        int index = 0;
                        bool found = false;
                        while (!found && (index < jFanBaseArray.Count))
                        {
                            TVBanner myFanBase = new TVBanner();
                            getFanartbase(jFanBaseArray[index], myFanBase);
                            if (myFanBase.lang.ToLower() == "en")
                            {
                                myResponse.TVBanner.Add(myFanBase);
                                found = true;
                            }
                            index++;
                        }//while (!found && (index < jFanBaseArray.Count))
                    }//if (jFanBaseArray.Count > 0)
            }
            catch { }
            // Reached after success and after any exception, since the outer catch is empty.
            return myResponse;
        }

        /// <summary>
        /// Uses the older webservice path, in which key, id, type, sort and a fixed "/2/" are all
        /// path segments; the reply's first property is treated as a wrapper whose name becomes the
        /// title.
        /// </summary>
        public MovieData getMovieData_old(string imdbid, string type, string sort)
        {
            MovieData myResponse = new MovieData();
            try
            {
                // Example: key K, id 123, type "all" and sort "1" give a path ending in
                // /K/123/json/all/1/2/; the Type and Sort structs hold values of this kind.
                string url = "https://api.fanart.tv/webservice/movie/" + apiKey + "/" + imdbid + "/json/" + type + "/" + sort + "/2/";

                WebClient myWebClient = new WebClient();
                Stream stream = myWebClient.OpenRead(url);

                // Only the first line is read, so the JSON must arrive on one line; a body
                // starting with a line break parses an empty string, throws, and ends in the outer
                // catch.
                JObject parsedData = JObject.Parse(new StreamReader(stream).ReadLine());

                // Close and clean up the StreamReader
                stream.Close();


                // The property names in document order; the first one is taken as the title.
                List<string> lQuery = parsedData.Properties().Select(p => p.Name).ToList();

                // After ToList the list is never null; the count check covers an empty root
                // object, where title keeps its empty default.
                if (lQuery != null && lQuery.Count > 0)
                {
                    myResponse.title = lQuery[0];
                }

                // First is the first property and First.First its value, so the image arrays are
                // read from inside that wrapper; an empty root object makes this throw, and the
                // result keeps only its defaults.
                JToken jData = parsedData.First.First;
                myResponse.imdb_id = (string)jData["imdb_id"];
                myResponse.tmdb_id = (string)jData["tmdb_id"];
                //move responses into MovieData
                //movie disc
                JArray jFanBaseArray = (JArray)jData["moviedisc"];
                if (jFanBaseArray != null)
                    if (jFanBaseArray.Count > 0)
                    {
                        int index = 0;
                        bool found = false;
                        while (!found && (index < jFanBaseArray.Count))
                        {
                            // lang is read straight from the JSON: a missing lang makes ToLower
                            // throw, and since moviedisc has no inner try the whole method stops
                            // there.
                            if (((string)jFanBaseArray[index]["lang"]).ToLower() == "en")
                            {
                                MovieDisc myMovieDisc = new MovieDisc();
                                myMovieDisc.disc = (string)jFanBaseArray[index]["disc"];
                                myMovieDisc.id = (string)jFanBaseArray[index]["id"];
                                myMovieDisc.lang = (string)jFanBaseArray[index]["lang"];
                                myMovieDisc.likes = (string)jFanBaseArray[index]["likes"];
                                myMovieDisc.url = (string)jFanBaseArray[index]["url"];
                                // Example: a url ending in /a.png/ gives /a.png/preview/; the
                                // other categories go through getFanartbase, which instead swaps
                                // /fanart/ for /preview/.
                                myMovieDisc.previewUrl = ((string)jFanBaseArray[index]["url"]).TrimEnd('/') + "/preview/";
                                myMovieDisc.disc_type = (string)jFanBaseArray[index]["disc_type"];
                                myResponse.movieDiscs.Add(myMovieDisc);
                                found = true;
                            }
                            index++;

                        }
                    }
                //movieart
                try
                {
                    // movieart is the only category here with its own try, so a failure in it is
                    // logged and the later categories still run.
                    jFanBaseArray = (JArray)jData["movieart"];
                    if (jFanBaseArray != null)
                        if (jFanBaseArray.Count > 0)
                        {
                            int index = 0;
                            bool found = false;
                            while (!found && (index < jFanBaseArray.Count))
                            {
                                MovieArt myFanBase = new MovieArt();
                                getFanartbase(jFanBaseArray[index], myFanBase);
                                if (myFanBase.lang.ToLower() == "en")
                                {
                                    myResponse.MovieArt.Add(myFanBase);
                                    found = true;
                                }
                                index++;
                            }//while (!found && (index < jFanBaseArray.Count))
                        }//if (jFanBaseArray.Count > 0)
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error in movieart: " + ex.Message);
                }
                //movielogo
                jFanBaseArray = (JArray)jData["movielogo"];
                // From movielogo on there is no inner try: one element without lang ends the
                // method through the outer empty catch.
                if (jFanBaseArray != null)
                    if (jFanBaseArray.Count > 0)
                    {
                        int index = 0;
                        bool found = false;
                        while (!found && (index < jFanBaseArray.Count))
                        {
                            MovieLogo myFanBase = new MovieLogo();
                            getFanartbase(jFanBaseArray[index], myFanBase);
                            if (myFanBase.lang.ToLower() == "en")
                            {
                                myResponse.movieLogos.Add(myFanBase);
                                found = true;
                            }
                            index++;
                        }//while (!found && (index < jFanBaseArray.Count))
                    }//if (jFanBaseArray.Count > 0)
                //hdmovielogo
                jFanBaseArray = (JArray)jData["hdmovielogo"];
                if (jFanBaseArray != null)
                    if (jFanBaseArray.Count > 0)
                    {
                        int index = 0;
                        bool found = false;
                        while (!found && (index < jFanBaseArray.Count))
                        {
                            HDMovieLogo myFanBase = new HDMovieLogo();
                            getFanartbase(jFanBaseArray[index], myFanBase);
                            if (myFanBase.lang.ToLower() == "en")
                            {
                                myResponse.HDMovieLogos.Add(myFanBase);
                                found = true;
                            }
                            index++;
                        }//while (!found && (index < jFanBaseArray.Count))
                    }//if (jFanBaseArray.Count > 0)
                //hdmovieclearart
                jFanBaseArray = (JArray)jData["hdmovieclearart"];
                if (jFanBaseArray != null)
                    if (jFanBaseArray.Count > 0)
                    {
                        int index = 0;
                        bool found = false;
                        while (!found && (index < jFanBaseArray.Count))
                        {
                            HDMovieClearArt myFanBase = new HDMovieClearArt();
                            getFanartbase(jFanBaseArray[index], myFanBase);
                            if (myFanBase.lang.ToLower() == "en")
                            {
                                myResponse.HDMovieClearArt.Add(myFanBase);
                                found = true;
                            }
                            index++;
                        }//while (!found && (index < jFanBaseArray.Count))
                    }//if (jFanBaseArray.Count > 0)
                //moviebackground
                jFanBaseArray = (JArray)jData["moviebackground"];
                if (jFanBaseArray != null)
                    if (jFanBaseArray.Count > 0)
                    {
                        int index = 0;
                        bool found = false;
                        while (!found && (index < jFanBaseArray.Count))
                        {
                            MovieBackground myFanBase = new MovieBackground();
                            getFanartbase(jFanBaseArray[index], myFanBase);
                            if (myFanBase.lang.ToLower() == "en")
                            {
                                myResponse.MovieBackground.Add(myFanBase);
                                found = true;
                            }
                            index++;
                        }//while (!found && (index < jFanBaseArray.Count))
                    }//if (jFanBaseArray.Count > 0)
                //moviethumb
                jFanBaseArray = (JArray)jData["moviethumb"];
                if (jFanBaseArray != null)
                    if (jFanBaseArray.Count > 0)
                    {
                        int index = 0;
                        bool found = false;
                        while (!found && (index < jFanBaseArray.Count))
                        {
                            MovieThumb myFanBase = new MovieThumb();
                            getFanartbase(jFanBaseArray[index], myFanBase);
                            if (myFanBase.lang.ToLower() == "en")
                            {
                                myResponse.MovieThumb.Add(myFanBase);
                                found = true;
                            }
                            index++;
                        }//while (!found && (index < jFanBaseArray.Count))
                    }//if (jFanBaseArray.Count > 0)
                //moviebanner
                jFanBaseArray = (JArray)jData["moviebanner"];
                // moviebanner is the last category read; no movieposter array is read here, so
                // MoviePoster stays empty.
                if (jFanBaseArray != null)
                    if (jFanBaseArray.Count > 0)
                    {
                        int index = 0;
                        bool found = false;
                        while (!found && (index < jFanBaseArray.Count))
                        {
                            MovieBanner myFanBase = new MovieBanner();
                            getFanartbase(jFanBaseArray[index], myFanBase);
                            if (myFanBase.lang.ToLower() == "en")
                            {
                                myResponse.MovieBanner.Add(myFanBase);
                                found = true;
                            }
                            index++;
                        }//while (!found && (index < jFanBaseArray.Count))
                    }//if (jFanBaseArray.Count > 0)
            }
            catch { }
            return myResponse;
        }

        /// <summary>
        /// language is compared in lower case, and an empty language matches every image. With
        /// getall false each category keeps its first match only. With getall true it keeps every
        /// match.
        /// </summary>
        public MovieData getMovieData(string imdbid, string type, string sort, string language="en", bool getall=false)
        {
            // Whatever was added before an exception is still returned; the error itself is only
            // logged at the end.
            MovieData myResponse = new MovieData();
            try
            {
                string url = "https://webservice.fanart.tv/v3/movies/" + imdbid + "?api_key=" + this.apiKey;

                //Transport Layer Security(TLS) 1.2.
                System.Net.ServicePointManager.Expect100Continue = true;
                // These ServicePointManager settings are process-wide: they apply to later
                // requests made anywhere in the application, and the assignment replaces any
                // protocols set before.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

                WebClient myWebClient = new WebClient();
                Stream stream = myWebClient.OpenRead(url);
                StreamReader reader = new StreamReader(stream);
                // A null language throws here, inside the try, so the call logs the error and
                // returns an empty MovieData; an empty language turns off language filtering.
                string lang = language.ToLower();

                JObject parsedData = JObject.Parse(reader.ReadToEnd());

                stream.Close();


                // The v3 reply has no wrapper, so this first property name is only a fallback
                // title.
                List<string> lQuery = parsedData.Properties().Select(p => p.Name).ToList();

                if (lQuery != null && lQuery.Count > 0)
                {
                    myResponse.title = lQuery[0];
                }

                JToken jData = parsedData;
                try
                {
                    // title is overwritten whenever this runs, so a reply without name leaves it
                    // null rather than the fallback.
                    myResponse.title = (string)jData["name"];
                    myResponse.imdb_id = (string)jData["imdb_id"];
                    myResponse.tmdb_id = (string)jData["tmdb_id"];
                }
                catch { }
                //move responses into MovieData
                //movie disc
                JArray jFanBaseArray = (JArray)jData["moviedisc"];
                if (jFanBaseArray != null)
                    if (jFanBaseArray.Count > 0)
                    {
                        int index = 0;
                        bool found = false;
                        // Binds as (!found | getall) && index < Count, because | ranks above &&.
                        // With getall false the loop ends at the first match; with getall true
                        // only the end of the array stops it. Example: language "EN", images in
                        // de, en, en: lang is "en", index 0 is skipped, and index 1 is added and
                        // ends the loop; with getall, indices 1 and 2 are both added.
                        while (!found | getall && (index < jFanBaseArray.Count))
                        {
                            // A null lang throws here outside any inner try, ending the method, so
                            // no later category is read.
                            string myLang = ((string)jFanBaseArray[index]["lang"]).ToLower();
                            // An image with an empty lang is kept for any requested language.
                            if (string.IsNullOrEmpty(myLang) || string.IsNullOrEmpty(lang) || myLang == lang)
                            {
                                MovieDisc myMovieDisc = new MovieDisc();
                                myMovieDisc.disc = (string)jFanBaseArray[index]["disc"];
                                myMovieDisc.id = (string)jFanBaseArray[index]["id"];
                                myMovieDisc.lang = (string)jFanBaseArray[index]["lang"];
                                myMovieDisc.likes = (string)jFanBaseArray[index]["likes"];
                                myMovieDisc.url = (string)jFanBaseArray[index]["url"];
                                myMovieDisc.previewUrl = ((string)jFanBaseArray[index]["url"]).TrimEnd('/').Replace("/fanart/", "/preview/");
                                myMovieDisc.disc_type = (string)jFanBaseArray[index]["disc_type"];
                                myResponse.movieDiscs.Add(myMovieDisc);
                                found = true;
                            }
                            index++;

                        }
                    }
                //movieart
                try
                {
                    // A non-array value or another failure in movieart is logged, and the
                    // remaining categories are still read.
                    jFanBaseArray = (JArray)jData["movieart"];
                    if (jFanBaseArray != null)
                        if (jFanBaseArray.Count > 0)
                        {
                            int index = 0;
                            bool found = false;
                            while (!found | getall && (index < jFanBaseArray.Count))
                            {
                                try
                                {
                                    MovieArt myFanBase = new MovieArt();
                                    getFanartbase(jFanBaseArray[index], myFanBase);
                                    string myLang = myFanBase.lang;
                                    if (string.IsNullOrEmpty(myLang) || string.IsNullOrEmpty(lang) || myLang == lang)
                                    {
                                        myResponse.MovieArt.Add(myFanBase);
                                        found = true;
                                    }
                                    index++;
                                }
                                catch { }
                            }//while (!found && (index < jFanBaseArray.Count))
                        }//if (jFanBaseArray.Count > 0)
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error in movieart: " + ex.Message);
                }
                //movielogo
                jFanBaseArray = (JArray)jData["movielogo"];
                if (jFanBaseArray != null)
                    if (jFanBaseArray.Count > 0)
                    {
                        int index = 0;
                        bool found = false;
                        while (!found | getall && (index < jFanBaseArray.Count))
                        {
                            try
                            {
                                MovieLogo myFanBase = new MovieLogo();
                                getFanartbase(jFanBaseArray[index], myFanBase);
                                // A null lang throws in ToLower; the catch drops just this
                                // element.
                                string myLang = myFanBase.lang.ToLower();
                                if (string.IsNullOrEmpty(myLang) || string.IsNullOrEmpty(lang) || myLang == lang)
                                {
                                    myResponse.movieLogos.Add(myFanBase);
                                    found = true;
                                }
                            }
                            catch { }
                            // Kept outside the try so that an element that throws is skipped and
                            // the loop still advances.
                            index++;
                        }//while (!found && (index < jFanBaseArray.Count))
                    }//if (jFanBaseArray.Count > 0)
                //hdmovielogo
                jFanBaseArray = (JArray)jData["hdmovielogo"];
                if (jFanBaseArray != null)
                    if (jFanBaseArray.Count > 0)
                    {
                        int index = 0;
                        bool found = false;
                        while (!found | getall && (index < jFanBaseArray.Count))
                        {
                            try
                            {
                                HDMovieLogo myFanBase = new HDMovieLogo();
                                getFanartbase(jFanBaseArray[index], myFanBase);
                                string myLang = myFanBase.lang.ToLower();
                                if (string.IsNullOrEmpty(myLang) || string.IsNullOrEmpty(lang) || myLang == lang)
                                {
                                    myResponse.HDMovieLogos.Add(myFanBase);
                                    found = true;
                                }
                            }
                            catch { }
                            index++;
                        }//while (!found && (index < jFanBaseArray.Count))
                    }//if (jFanBaseArray.Count > 0)
                //hdmovieclearart
                jFanBaseArray = (JArray)jData["hdmovieclearart"];
                if (jFanBaseArray != null)
                    if (jFanBaseArray.Count > 0)
                    {
                        int index = 0;
                        bool found = false;
                        while (!found | getall && (index < jFanBaseArray.Count))
                        {
                            try
                            {
                                HDMovieClearArt myFanBase = new HDMovieClearArt();
                                getFanartbase(jFanBaseArray[index], myFanBase);
                                string myLang = myFanBase.lang.ToLower();
                                if (string.IsNullOrEmpty(myLang) || string.IsNullOrEmpty(lang) || myLang == lang)
                                {
                                    myResponse.HDMovieClearArt.Add(myFanBase);
                                    found = true;
                                }
                            }
                            catch { }
                            index++;
                        }//while (!found && (index < jFanBaseArray.Count))
                    }//if (jFanBaseArray.Count > 0)
                //moviebackground
                jFanBaseArray = (JArray)jData["moviebackground"];
                if (jFanBaseArray != null)
                    if (jFanBaseArray.Count > 0)
                    {
                        int index = 0;
                        bool found = false;
                        while (!found | getall && (index < jFanBaseArray.Count))
                        {
                            try
                            {
                                MovieBackground myFanBase = new MovieBackground();
                                getFanartbase(jFanBaseArray[index], myFanBase);
                                string myLang = myFanBase.lang.ToLower();
                                if (string.IsNullOrEmpty(myLang) || string.IsNullOrEmpty(lang) || myLang == lang)
                                {
                                    myResponse.MovieBackground.Add(myFanBase);
                                    found = true;
                                }
                            }
                            catch { }
                            index++;
                        }//while (!found && (index < jFanBaseArray.Count))
                    }//if (jFanBaseArray.Count > 0)
                //moviethumb
                jFanBaseArray = (JArray)jData["moviethumb"];
                if (jFanBaseArray != null)
                    if (jFanBaseArray.Count > 0)
                    {
                        int index = 0;
                        bool found = false;
                        while (!found | getall && (index < jFanBaseArray.Count))
                        {
                            try
                            {
                                MovieThumb myFanBase = new MovieThumb();
                                getFanartbase(jFanBaseArray[index], myFanBase);
                                string myLang = myFanBase.lang.ToLower();
                                if (string.IsNullOrEmpty(myLang) || string.IsNullOrEmpty(lang) || myLang == lang)
                                {
                                    myResponse.MovieThumb.Add(myFanBase);
                                    found = true;
                                }
                            }
                            catch { }
                            index++;
                        }//while (!found && (index < jFanBaseArray.Count))
                    }//if (jFanBaseArray.Count > 0)
                //moviebanner
                jFanBaseArray = (JArray)jData["moviebanner"];
                if (jFanBaseArray != null)
                    if (jFanBaseArray.Count > 0)
                    {
                        int index = 0;
                        bool found = false;
                        while (!found | getall && (index < jFanBaseArray.Count))
                        {
                            try
                            {
                                MovieBanner myFanBase = new MovieBanner();
                                getFanartbase(jFanBaseArray[index], myFanBase);
                                string myLang = myFanBase.lang.ToLower();
                                if (string.IsNullOrEmpty(myLang) || string.IsNullOrEmpty(lang) || myLang == lang)
                                {
                                    myResponse.MovieBanner.Add(myFanBase);
                                    found = true;
                                }
                            }
                            catch { }
                            index++;
                        }//while (!found && (index < jFanBaseArray.Count))
                    }//if (jFanBaseArray.Count > 0)
                //movieposter
                jFanBaseArray = (JArray)jData["movieposter"];
                // movieposter is read only by this method; neither getMovieData_old nor the Type
                // struct names it.
                if (jFanBaseArray != null)
                    if (jFanBaseArray.Count > 0)
                    {
                        int index = 0;
                        bool found = false;
                        while (!found | getall && (index < jFanBaseArray.Count))
                        {
                            try
                            {
                                MoviePoster myFanBase = new MoviePoster();
                                getFanartbase(jFanBaseArray[index], myFanBase);
                                string myLang = myFanBase.lang.ToLower();
                                if (string.IsNullOrEmpty(myLang) || string.IsNullOrEmpty(lang) || myLang == lang)
                                {
                                    myResponse.MoviePoster.Add(myFanBase);
                                    found = true;
                                }
                            }
                            catch { }
                            index++;
                        }//while (!found && (index < jFanBaseArray.Count))
                    }//if (jFanBaseArray.Count > 0)
            }
            catch(Exception ex)
            {
                // Request, parse and unguarded category errors end up here; the result keeps
                // whatever was added before the failure.
                Console.WriteLine("Error getting movie data. " + ex.Message);
            }
            return myResponse;
        }

        /// <summary>
        /// Copies the five shared fields from one JSON image into an object the caller has already
        /// created as the right subclass. Assignments run in order, and the empty catch swallows
        /// the first failure, so fields before it keep their values and the rest stay null; no
        /// exception leaves this method.
        /// </summary>
        private void getFanartbase(JToken jFanBase, fanartBase f)
        {
            try
            {
                f.id = (string)jFanBase["id"];
                // Null when the element has no lang; callers that call ToLower on it then throw.
                f.lang = (string)jFanBase["lang"];
                f.likes = (string)jFanBase["likes"];
                f.url = (string)jFanBase["url"];
                // A missing url makes TrimEnd throw, so previewUrl stays null while the earlier
                // fields are already set.
                f.previewUrl = ((string)jFanBase["url"]).TrimEnd('/').Replace("/fanart/", "/preview/");
            }
            catch { }
        }

    }
}
