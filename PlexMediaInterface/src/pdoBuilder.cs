/*
 * Converts a Plex video or music track into a PosterDisplayObject for a now-playing display. Each
 * BuildPdo overload fills the object field by field from the media's metadata. It scans every
 * stream of every part for codec and channel details. It builds image URLs from the connection
 * URI, adding the user's Plex token as a query parameter when one is present. Any exception inside
 * an overload is written to the console, and the partly filled object is still returned, so fields
 * after the failing step keep their defaults.
 */
using System;
using JimBobBennett.RestAndRelaxForPlex.PlexObjects;
using MoviePosterCommon;


namespace PlexMediaInterface
{
    public static class pdoBuilder
    {
        /// <summary>
        /// Builds the display object for a video; only "episode" and "movie" types get a media type
        /// and tagline.
        /// </summary>
        public static PosterDisplayObject BuildPdo(Video vid)
        {
            PosterDisplayObject pdo = new PosterDisplayObject();
            try
            {
                // Unknown stays for any other type string. The thumbnail set in the cases below is
                // rebuilt for every type once the auth token is checked.
                pdo.type = PosterDisplayMediaType.Unknown;
                switch (vid.Type)
                {
                    case "episode":
                        pdo.type     = PosterDisplayMediaType.Episode;
                        pdo.thumbnail = vid.ConnectionUri + vid.VideoImageSource;
                        pdo.tagline = vid.Title != null ? vid.Title : "";
                        break;

                    case "movie":
                        pdo.type = PosterDisplayMediaType.Movie;
                        pdo.thumbnail = vid.ConnectionUri + vid.VideoImageSource;
                        pdo.tagline = vid.Tagline;
                        break;


                    default:
                        break;
                }



                // The title is the fallback; with at least one part, the first part's file name is
                // used, so "/media/Film.mkv" gives "Film.mkv".
                pdo.filename = vid.Title;
                if (vid.Media.Parts.Count > 0)
                {
                    pdo.filename = System.IO.Path.GetFileName(vid.Media.Parts[0].file);
                }
                
                pdo.header = PosterDisplayHeader.backgroundMedia;
                pdo.title = vid.Title;

                pdo.mpaaRating = vid.contentRating;
                pdo.studio = vid.Studio;
                pdo.audioChanels = 0;
                pdo.aspectRatio = "";
                string videoCodec = "";
                string audioCodec = "";
                string audioChannels = "";
                double aspectRatio = 0;







                string resolution = "";
                // Strips trailing 'p' characters, so "1080p" becomes "1080"; "4k" in any case
                // becomes "2160", and other values such as "sd" pass through unchanged.
                resolution = vid.Media.videoResolution.TrimEnd(new char[] { 'p' });
                if (vid.Media.videoResolution.ToLower() == "4k")
                {
                    resolution = "2160";
                }
                // Later streams overwrite earlier ones, so the last selected audio stream and the
                // last video stream across all parts decide the codecs, channels and aspect ratio.
                foreach (Part part in vid.Media.Parts)
                {
                    
                    foreach (Stream str in part.Streams)
                    {
                        if (str.StreamType == StreamType.Audio)
                        {
                            if (str.selected != null)
                            {
                                audioChannels = str.channels;
                                audioCodec = str.codec;
                                try
                                {
                                    // A channel string that is not a number throws here and is
                                    // ignored, leaving the previous channel count, starting from
                                    // 0.
                                    pdo.audioChanels = Convert.ToInt32(audioChannels);
                                }
                                catch { }
                            }


                        }
                        if (str.StreamType == StreamType.Video)
                        {
                            videoCodec = str.codec;
                            aspectRatio = str.aspectRatio;
                            pdo.aspectRatio = aspectRatio.ToString();
                        }

                    }
                }
                // The Plex rating fills the TMDB vote fields; a positive rating counts as one
                // vote, and zero or negative leaves both fields at 0.
                pdo.TmdbVoteAverage = vid.rating > 0 ? vid.rating : 0;
                pdo.TmdbVoteCount = vid.rating > 0 ? 1 : 0;
                pdo.audioCodec = audioCodec;
                pdo.videoCodec = videoCodec;
                pdo.totalTime = vid.Duration;
                pdo.year = vid.Year;
                pdo.trailerURL = "";
                pdo.resolution = resolution;
                pdo.imdbid = vid.ExternalIds.ImdbId;
                try
                {
                    // A TMDB id that does not convert is ignored, leaving tmdbid at its default.
                    pdo.tmdbid = Convert.ToInt32(vid.ExternalIds.TmdbId);
                }
                catch { }
                
                pdo.plot = vid.Summary;
                pdo.motionPosterPath = "";
                pdo.ShowMotionPoster = false;
                // Milliseconds become ticks for a DateTime on day one, so the short time string
                // reads as hours and minutes. For example, 5,400,000 ms shows as 1:30 in the
                // current culture's format. Durations of 24 hours or more wrap around.
                pdo.runtime = new DateTime(vid.Duration * TimeSpan.TicksPerMillisecond).ToShortTimeString();

                foreach (Role rl in vid.Roles)
                {
                    // Each role adds one cast entry, keyed by the role's Key with its Tag as the
                    // value.
                    pdo.cast.Add(rl.Key, rl.Tag);

                }
                // The token is appended so the server accepts the image requests; without a token,
                // the bare URLs are used.
                string authToken = vid.PlexServerConnection.User.AuthenticationToken;
                if (!string.IsNullOrWhiteSpace(authToken))
                {
                    pdo.thumbnail = vid.ConnectionUri + vid.VideoImageSource + "?X-Plex-Token=" + authToken;
                    pdo.background  = vid.ConnectionUri + vid.Art + "?X-Plex-Token=" + authToken;
                }
                else
                {
                    pdo.thumbnail = vid.ConnectionUri + vid.VideoImageSource;
                    pdo.background = vid.ConnectionUri + vid.Art;
                }


                
                
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error getting now playing video: " + ex.Message);
            }



            return pdo;
        }

        /// <summary>
        /// Builds the display object for a music track. The type is always Audio, the tagline is
        /// "Artist - Title", the aspect ratio is "audio_only" and the resolution is "none", and no
        /// video codec or IMDb id is set.
        /// </summary>
        public static PosterDisplayObject BuildPdo(Track vid)
        {
            PosterDisplayObject pdo = new PosterDisplayObject();
            try
            {
                pdo.type = PosterDisplayMediaType.Audio;
                pdo.thumbnail = vid.ConnectionUri + vid.VideoImageSource;
                pdo.tagline = vid.Artist + " - " + vid.Title;
                pdo.filename = vid.Title;
                pdo.header = PosterDisplayHeader.backgroundMedia;
                pdo.title = vid.Title;
                pdo.mpaaRating = "";
                pdo.studio = "";
                pdo.audioChanels = 0;
                pdo.aspectRatio = "audio_only";
                string audioCodec = "";
                string audioChannels = "";
               
                string resolution = "none";
              
                foreach (Part part in vid.Media.Parts)
                {

                    
                    
                    foreach (Stream str in part.Streams)
                    {
                        // A per-stream try lets one bad stream be skipped without stopping the
                        // scan of the remaining streams.
                        try
                        {
                            if (str.StreamType == StreamType.Audio)
                            {
                                if (str.selected != null)
                                {
                                    audioChannels = str.channels;
                                    audioCodec = str.codec;
                                    try
                                    {
                                        // As with video, a channel string that does not convert
                                        // leaves the earlier count, starting from 0.
                                        pdo.audioChanels = Convert.ToInt32(audioChannels);
                                    }catch { }
                                }


                            }
                        }
                        catch { }
                       
                    }
                }
                pdo.audioCodec = audioCodec;
                pdo.videoCodec = "";
                pdo.totalTime = vid.Duration;
                pdo.year = vid.Year;
                pdo.trailerURL = "";
                pdo.resolution = resolution;
                pdo.imdbid = "";

                // A missing summary becomes an empty plot rather than null.
                pdo.plot = vid.Summary == null ? "" : vid.Summary;
            
                pdo.motionPosterPath = "";
                pdo.ShowMotionPoster = false;
                pdo.runtime = new DateTime(vid.Duration * TimeSpan.TicksPerMillisecond).ToShortTimeString();
                // Tracks get no background image. The thumbnail from the start of the method is
                // replaced only by this rebuilt URL, which carries the token when one exists.
                string authToken = vid.PlexServerConnection.User.AuthenticationToken;
                try
                {
                    if (!string.IsNullOrWhiteSpace(authToken))
                    {
                        pdo.thumbnail = vid.ConnectionUri + vid.VideoImageSource + "?X-Plex-Token=" + authToken;
                    }
                    else
                    {
                        pdo.thumbnail = vid.ConnectionUri + vid.VideoImageSource;
                    }
                }catch { }


                


            }
            catch (Exception ex)
            {
                Console.WriteLine("Error getting now playing track: " + ex.Message);
            }



            return pdo;
        }

    }
}
