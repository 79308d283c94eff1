using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace xbox360MediaInterface
{
    /// <summary>
    /// One game as the GiantBomb database describes it. thegamedbid is the poster id the host
    /// keys games on: "gdb" followed by the GiantBomb game id.
    /// </summary>
    public class gameData
    {
        public string thegamedbid { get; set; }
        public string title { get; set; }
        public string developer { get; set; }
        public string esrb { get; set; }
        public DateTime releaseDate { get; set; }
        public string resolution { get; set; }
        public string coverURL { get; set; }
        public string thumbnailURL { get; set; }
        public string trailer { get; set; }
    }

    /// <summary>
    /// Game lookups against the GiantBomb API (game by id, search by name and platform, the
    /// images of a game).
    /// </summary>
    public class giantBomb
    {
        public static string ApiBaseUrl = "https://www.giantbomb.com/api/";
        public static string ApiKey = "YOUR_GIANTBOMB_API_KEY";

        // GiantBomb's type prefix for game resources in "game/3030-<id>/".
        private const string gameResource = "3030-";

        public static gameData getGamesDBByID(int id)
        {
            JToken game = query("game/" + gameResource + id + "/", "&field_list=id,name,image,original_release_date,developers,original_game_rating");
            return toGameData(game);
        }

        /// <summary>
        /// Games whose name matches; with a platform, only those released on a platform of that
        /// name or abbreviation (e.g. "Xbox 360" or "X360").
        /// </summary>
        public static List<gameData> getGamesDBByCriteria(string name, string platform)
        {
            List<gameData> games = new List<gameData>();
            JToken results = query("search/", "&resources=game&query=" + Uri.EscapeDataString(name) + "&field_list=id,name,image,original_release_date,platforms");
            foreach (JToken game in results)
            {
                bool onPlatform = string.IsNullOrEmpty(platform);
                foreach (JToken p in game["platforms"] ?? new JArray())
                {
                    onPlatform |= string.Equals((string)p["name"], platform, StringComparison.OrdinalIgnoreCase)
                        || string.Equals((string)p["abbreviation"], platform, StringComparison.OrdinalIgnoreCase);
                }
                if (onPlatform)
                {
                    games.Add(toGameData(game));
                }
            }
            return games;
        }

        /// <summary>The full-size URLs of every image GiantBomb holds for the game.</summary>
        public static List<string> getAlternatePosters(int id)
        {
            List<string> posters = new List<string>();
            JToken game = query("game/" + gameResource + id + "/", "&field_list=images");
            foreach (JToken image in game["images"] ?? new JArray())
            {
                posters.Add((string)image["super_url"]);
            }
            return posters;
        }

        // GiantBomb answers {"status_code": 1, "results": ...} on success, another code and "error" otherwise.
        private static JToken query(string path, string fields)
        {
            using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
            {
                // GiantBomb refuses requests that name no client.
                client.Headers[HttpRequestHeader.UserAgent] = "MoviePoster";
                JObject reply = JObject.Parse(client.DownloadString(ApiBaseUrl + path + "?api_key=" + Uri.EscapeDataString(ApiKey) + "&format=json" + fields));
                if ((int)reply["status_code"] != 1)
                {
                    throw new Exception("GiantBomb: " + (string)reply["error"]);
                }
                return reply["results"];
            }
        }

        private static gameData toGameData(JToken game)
        {
            gameData data = new gameData();
            data.thegamedbid = "gdb" + (int)game["id"];
            data.title = (string)game["name"];
            JToken image = game["image"];
            if (image != null && image.HasValues)
            {
                data.coverURL = (string)image["super_url"];
                data.thumbnailURL = (string)image["thumb_url"];
            }
            DateTime released;
            if (DateTime.TryParse((string)game["original_release_date"], out released))
            {
                data.releaseDate = released;
            }
            JToken developers = game["developers"];
            if (developers != null && developers.HasValues)
            {
                data.developer = (string)developers[0]["name"];
            }
            foreach (JToken rating in game["original_game_rating"] ?? new JArray())
            {
                string name = (string)rating["name"];
                if (name != null && name.StartsWith("ESRB: "))
                {
                    data.esrb = name.Substring("ESRB: ".Length);
                }
            }
            return data;
        }
    }
}
