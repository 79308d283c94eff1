/*
 * Downloads a league's bottomline scores text over HTTP and builds an EspnData for each entry that
 * carries a game id. The text is split into per-game chunks, decoded, then sliced at fixed
 * markers. On any failure the method returns the games gathered so far.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;

namespace GameCast
{
    public class Placeholder
    {
    }
    public class Client
    {
        public Client() { }

        public List<EspnData> getGameList(string league)
        {
            List<EspnData> data = new List<EspnData>();
            try
            {
                string xmlUrl = "http://sports.espn.go.com/" + league + "/bottomline/scores";

                WebClient wc = new WebClient();
                Stream data1 = wc.OpenRead(xmlUrl);
                StreamReader reader = new StreamReader(data1);
                string s = reader.ReadToEnd();
                data1.Close();
                try
                {
                    // For league "nfl" the split marker is "&nfl_s_left", so each chunk after the
                    // first begins with that entry's index and its "=".
                    var games = s.Split(new string[] { "&" + league + "_s_left" },StringSplitOptions.None).ToList();
                    foreach (string game in games)
                    {
                        EspnData ed = new EspnData();
                        string score = game.Replace("%20", " ");
                        score = score.Replace("^", "");
                        // Drops everything through the first "="; with no "=" IndexOf gives -1, so
                        // nothing is removed.
                        score = score.Remove(0, score.IndexOf("=") + 1);
                        if (score.Contains("gameId="))
                        {
                            ed.summary = score.Substring(0, score.IndexOf("&" + league + "_s_right"));
                            // Takes exactly nine characters after "gameId="; a shorter tail throws
                            // into the empty catch and stops parsing, keeping earlier games.
                            ed.game_id = score.Substring(score.IndexOf("gameId=") + 7, 9);
                            data.Add(ed);
                        }
                    }
                }
                catch
                {
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error getting espn data. " + ex.Message);
            }
            return data;
        }

    }
}
