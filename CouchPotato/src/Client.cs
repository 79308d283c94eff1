/*
 * Talks to an HTTP JSON API at a fixed host and port over plain http. The static getApiKey
 * exchanges hashed credentials for a key. A Client built with that key, host and port then fetches
 * the media list and maps each entry into a MovieData. getFanartbase copies the common fields of
 * one image JSON object into a fanartBase. Each request opens a new WebClient, reads the whole
 * response into a JObject and closes the stream.
 */
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;

namespace CouchPotato
{
    public class Client
    {
        //instance variables
        string apiKey;
        int port;
        string host;

        public Client(string ip, int port, string apiKey )
        {
            this.port = port;
            this.host = ip;
            this.apiKey = apiKey;
        }

        /// <summary>
        /// Static, so it can run before any Client exists. The credentials are placed in the query
        /// string exactly as given. The key is read from the api_key field, which gives null if
        /// that field is absent. Network and parse errors are not caught here and reach the caller.
        /// </summary>
        public static string getApiKey(string ip, int port, string md5username, string md5password)
        {
            string uri = "http://" + ip + ":" + port + "/getkey/?p=" + md5password + "&u=" + md5username;
            WebClient wc = new WebClient();
            Stream data = wc.OpenRead(uri);
            var r = JObject.Parse(new StreamReader(data).ReadToEnd());
            string api_key = (string)r["api_key"];
            data.Close();

            return api_key;
        }



        #region WantedList
        public List<MovieData> getWantedMovieList()
        {
            List<MovieData> m = new List<MovieData>();

            // Any exception is caught and logged. The caller then gets whatever movies were added
            // before the failure, possibly an empty list, and never sees the exception.
            try
            {
                string uri = "http://" + host + ":" + port + "/api/" + apiKey + "/media.list/";
                WebClient wc = new WebClient();
                Stream data = wc.OpenRead(uri);
                var r = JObject.Parse(new StreamReader(data).ReadToEnd());

                data.Close();

                JArray Movies = (JArray)r["movies"];
                // A missing or empty movies array leaves the returned list empty.
                if (Movies != null && Movies.Count > 0)
                {
                    for (int i = 0; i < Movies.Count; i++)
                    {
                        MovieData movie = new MovieData();
                        var info = Movies[i]["info"];
                        movie.imdb_id = (string)info["imdb"];
                        // ToString rather than a string cast, so a numeric tmdb_id such as 603
                        // becomes "603". A missing tmdb_id throws here, which ends the loop
                        // through the catch below.
                        movie.tmdb_id = info["tmdb_id"].ToString();
                        movie.title = (string)Movies[i]["title"];
                        movie.type = (string)Movies[i]["type"];
                        m.Add(movie);
                    }

                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("Error getting movie data. " + ex.Message);
            }


            return m;
        }
        #endregion

        #region fanartBase
        private void getFanartbase(JToken jFanBase, fanartBase f)
        {

            try
            {
                f.id = (string)jFanBase["id"];
                f.lang = (string)jFanBase["lang"];
                f.likes = (string)jFanBase["likes"];
                f.url = (string)jFanBase["url"];
                // Trailing slashes are trimmed first so exactly one slash comes before preview:
                // "img/7/" becomes "img/7/preview/". A missing url throws here. The empty catch
                // swallows that, leaving the four fields above set and previewUrl unchanged.
                f.previewUrl = ((string)jFanBase["url"]).TrimEnd('/') + "/preview/";
            }
            catch
            {
            }
        }
        #endregion
    }

}
