/*
 * Converts song, movie and episode records from the XBMCRPC types into
 * MoviePosterCommon.PosterDisplayObject instances through six static BuildPdo overloads, one per
 * source type. Each overload creates a new object, copies what the source provides and fills the
 * fields the source lacks with fixed values such as "" or 0. Stream details (aspect, codecs,
 * channels, duration, height) come from the first video or audio stream. Each is read in its own
 * try, so a missing stream blanks only that one field. The two episode overloads also open a
 * client and request the parent show's details, which supply fanart, thumbnail, rating and studio.
 */
using System;

namespace XbmcMediaInterface
{
    //builds PosterDisplayObjects from the xbmc datatypes
    public static class pdoBuilder
    {
        /// <summary>
        /// A null song is allowed here and yields an object holding only the fixed values set
        /// below. The copy block has an empty catch: if one assignment throws, the earlier ones
        /// keep their values and the later ones are skipped.
        /// </summary>
        public static MoviePosterCommon.PosterDisplayObject BuildPdo(XBMCRPC.Audio.Details.Song audio, bool useInfoLabels)
        {
            var pdo = new MoviePosterCommon.PosterDisplayObject();

            if (audio != null)
            {
                try
                {
                    pdo.filename = audio.file;
                    pdo.title = audio.title;
                    // String concatenation treats null as "", so artist "A" and title "B" give "A
                    // - B", and a null artist gives " - B".
                    pdo.tagline = audio.artist + " - " + audio.title;
                    pdo.studio = audio.label;
                    pdo.totalTime = (double)audio.duration;
                    pdo.year = audio.year;
                }
                catch { }
            }


            //add data we dont get with audio
            pdo.type = MoviePosterCommon.PosterDisplayMediaType.Audio;
            // These fixed values are set outside the try. The returned object therefore has type
            // Audio and a DETAILED header even when the song was null or the copy failed partway.
            pdo.header = MoviePosterCommon.PosterDisplayHeader.DETAILED;
            pdo.mpaaRating = "";
            pdo.aspectRatio = "audio_only";
            pdo.audioCodec = "audio";
            pdo.audioChanels = 0;
            pdo.videoCodec = "";
            pdo.trailerURL = "";
            // This overload sets resolution to "0", while the Audio12 overload below uses "none".
            // Code reading resolution for audio sees either value depending on the source type.
            pdo.resolution = "0";
            pdo.imdbid = "";
            pdo.motionPosterPath = "";
            pdo.ShowMotionPoster = false;

            return pdo;
        }

        /// <summary>
        /// Unlike the first overload, nothing here is wrapped in a try, so any failing read throws
        /// to the caller instead of returning a partial object. Studio is always "" here, where the
        /// other audio overload copies the song's label.
        /// </summary>
        public static MoviePosterCommon.PosterDisplayObject BuildPdo(XBMCRPC.Audio12.Details.Song audio, bool useInfoLabels)
        {
            var pdo = new MoviePosterCommon.PosterDisplayObject();

            pdo.filename = audio.file;
            pdo.type = MoviePosterCommon.PosterDisplayMediaType.Audio;
            pdo.header = MoviePosterCommon.PosterDisplayHeader.DETAILED;
            pdo.title = audio.title;
            // Only the first artist is shown, "" when the array is null or empty. No null check on
            // the song: a null song throws straight out to the caller.
            pdo.tagline = ((audio.artist != null && audio.artist.Length > 0) ? audio.artist[0] : "") + " - " + audio.title;
            pdo.mpaaRating = "";
            pdo.aspectRatio = "audio_only";
            pdo.studio = "";
            pdo.audioCodec = "audio";
            pdo.audioChanels = 0;
            pdo.videoCodec = "";
            // Duration is cast to double for totalTime, the same conversion every overload uses
            // for its duration value.
            pdo.totalTime = (double)audio.duration;
            pdo.year = audio.year;
            pdo.trailerURL = "";
            pdo.resolution = "none";
            pdo.imdbid = "";
            pdo.motionPosterPath = "";
            pdo.ShowMotionPoster = false;

            return pdo;
        }

        /// <summary>
        /// The outer try catches any step not guarded by its own try, logs it, and returns the
        /// object as far as it got. For example, a null movie fails at the genre line after only
        /// type and header are set. Genre and studio are arrays in this source type, and only their
        /// first element is kept.
        /// </summary>
        public static MoviePosterCommon.PosterDisplayObject BuildPdo(XBMCRPC.Video12.Details.Movie12 movie, bool getPosterFromTMDB)
        {
            var pdo = new MoviePosterCommon.PosterDisplayObject();

            try
            {            //movies
                pdo.type = MoviePosterCommon.PosterDisplayMediaType.Movie;
                pdo.header = MoviePosterCommon.PosterDisplayHeader.DETAILED;
                // Only the first genre is kept: ["Drama", "Crime"] gives "Drama", and a null or
                // empty array gives "".
                pdo.genre = (movie.genre != null && movie.genre.Length > 0) ? movie.genre[0] : "";
                pdo.title = (movie.title == null) ? "" : movie.title;
                pdo.tagline = (movie.tagline == null) ? "" : movie.tagline;
                pdo.mpaaRating = (movie.mpaa == null) ? "" : movie.mpaa;
                pdo.plot = (movie.plot == null) ? "" : movie.plot;
                pdo.plotOutline = (movie.plotoutline == null) ? "" : movie.plotoutline;
                pdo.motionPosterPath = "";
                pdo.ShowMotionPoster = false;
                //try to get from streamdetails
                try
                {
                    // A null streamdetails, a null video list or an empty list all throw on this
                    // line and land in the catch. Each stream-derived field falls back on its own
                    // without stopping the rest of the method.
                    pdo.aspectRatio = movie.streamdetails.video[0].aspect.ToString();
                }
                catch
                {
                    pdo.aspectRatio = "";
                }
                pdo.studio = (movie.studio != null && movie.studio.Length > 0) ? movie.studio[0] : "";
                //try to get from streamdetails
                try
                {
                    pdo.audioCodec = movie.streamdetails.audio[0].codec;
                }
                catch
                {
                    pdo.audioCodec = "";
                }
                try
                {
                    // With no audio stream the channel count falls back to 0, matching the fixed 0
                    // the audio overloads use.
                    pdo.audioChanels = movie.streamdetails.audio[0].channels;
                }
                catch
                {
                    pdo.audioChanels = 0;
                }
                //try to get from streamdetails
                try
                {
                    pdo.videoCodec = movie.streamdetails.video[0].codec;
                }
                catch
                {
                    pdo.videoCodec = "";
                }
                //try to get from streamdetails
                try
                {
                    // totalTime comes from the first video stream's duration and falls back to 0.
                    // It is separate from the runtime string set below, which comes from the movie
                    // record itself.
                    pdo.totalTime = (double)movie.streamdetails.video[0].duration;
                }
                catch
                {
                    pdo.totalTime = 0;
                }
                pdo.runtime = (movie.runtime == null) ? "" : movie.runtime;
                pdo.year = movie.year;
                // Poster and fanart come from movie.art; "" when art or the value is null.
                pdo.thumbnail = (movie.art == null || movie.art.poster == null) ? "" : movie.art.poster;
                pdo.background = (movie.art == null || movie.art.fanart == null) ? "" : movie.art.fanart;
                pdo.trailerType = MoviePosterCommon.PosterDisplayTrailerType.Movie;
                pdo.trailerURL = (movie.trailer == null) ? "" : movie.trailer;
                //try to get from streamdetails
                try
                {
                    // Resolution is the first video stream's height as text, for example a height
                    // of 1080 gives "1080", or "" when there is no stream.
                    pdo.resolution = movie.streamdetails.video[0].height.ToString();
                }
                catch
                {
                    pdo.resolution = "";
                }
                // imdbid is set from imdbnumber first. The uniqueid step below then overwrites it
                // whenever uniqueid is non-null, even with "" when uniqueid.imdb is null.
                pdo.imdbid = (movie.imdbnumber == null) ? "" : movie.imdbnumber;

                //try to get from uniqueid
                try
                {
                    // When uniqueid is null this line throws before assigning, so the imdbnumber
                    // value set above is kept.
                    pdo.imdbid = (movie.uniqueid.imdb == null) ? "" : movie.uniqueid.imdb;
                    Console.WriteLine("Built PDo IMDBID: " + pdo.imdbid);
                }
                catch (Exception e)
                {
                    // This inner catch only logs. The method continues normally, and the failure
                    // never reaches the outer catch.
                    Console.WriteLine("Error in pdobuilder/xbmcmovie12 - getting imdbid: " + e.Message);
                }
            }

            catch (Exception e)
            {
                Console.WriteLine("Error in pdobuilder/xbmcmovie12: " + e.Message);
            }

            return pdo;
        }

        /// <summary>
        /// Handles the older movie type, where genre and studio are single strings copied whole.
        /// Poster and fanart come from the flat thumbnail and fanart fields rather than an art
        /// object. An unguarded failure is logged by the outer catch, and the partly filled object
        /// is returned.
        /// </summary>
        public static MoviePosterCommon.PosterDisplayObject BuildPdo(XBMCRPC.Video.Details.Movie movie, bool getPosterFromTMDB)
        {
            var pdo = new MoviePosterCommon.PosterDisplayObject();

            try
            {            //movies
                pdo.genre = (movie.genre == null) ? "" : movie.genre;
                // This only writes the art value to the console and sets no field.
                Console.WriteLine(movie.art);
                pdo.title = (movie.title == null) ? "" : movie.title;
                pdo.tagline = (movie.tagline == null) ? "" : movie.tagline;
                pdo.mpaaRating = (movie.mpaa == null) ? "" : movie.mpaa;
                pdo.plot = (movie.plot == null) ? "" : movie.plot;
                pdo.plotOutline = (movie.plotoutline == null) ? "" : movie.plotoutline;
                pdo.motionPosterPath = "";
                pdo.ShowMotionPoster = false;
                //try to get from streamdetails
                try
                {
                    pdo.aspectRatio = movie.streamdetails.video[0].aspect.ToString();
                }
                catch
                {
                    pdo.aspectRatio = "";
                }
                pdo.studio = (movie.studio == null) ? "" : movie.studio;
                //try to get from streamdetails
                try
                {
                    pdo.audioCodec = movie.streamdetails.audio[0].codec;
                }
                catch
                {
                    pdo.audioCodec = "";
                }
                try
                {
                    pdo.audioChanels = movie.streamdetails.audio[0].channels;
                }
                catch
                {
                    pdo.audioChanels = 0;
                }
                //try to get from streamdetails
                try
                {
                    pdo.videoCodec = movie.streamdetails.video[0].codec;
                }
                catch
                {
                    pdo.videoCodec = "";
                }
                //try to get from streamdetails
                try
                {
                    pdo.totalTime = (double)movie.streamdetails.video[0].duration;
                }
                catch
                {
                    pdo.totalTime = 0;
                }
                pdo.runtime = (movie.runtime == null) ? "" : movie.runtime;
                pdo.year = movie.year;
                // Thumbnail and background come straight from the movie's own thumbnail and fanart
                // fields, each "" when null.
                pdo.thumbnail = (movie.thumbnail == null) ? "" : movie.thumbnail;
                pdo.background = (movie.fanart == null) ? "" : movie.fanart;
                pdo.trailerType = MoviePosterCommon.PosterDisplayTrailerType.Movie;
                pdo.trailerURL = (movie.trailer == null) ? "" : movie.trailer;
                //try to get from streamdetails
                try
                {
                    pdo.resolution = movie.streamdetails.video[0].height.ToString();
                }
                catch
                {
                    pdo.resolution = "";
                }
                // In this overload imdbid comes only from imdbnumber, with no uniqueid step.
                pdo.imdbid = (movie.imdbnumber == null) ? "" : movie.imdbnumber;
            }
            catch (Exception e)
            {
                Console.WriteLine("Error in PosterDisplayObject/xbmcmovie Constructor: " + e.Message);
            }

            return pdo;
        }

        /// <summary>
        /// Each call builds a new client from the shared connection settings, with console and file
        /// logging on, and fetches the parent show. The show lookup comes before any field is set.
        /// If it throws or returns no details, the outer catch logs the error and returns an object
        /// with every field at its default.
        /// </summary>
        public static MoviePosterCommon.PosterDisplayObject BuildPdo(XBMCRPC.Video.Details.Episode episode, bool useInfoLabels)
        {
            var pdo = new MoviePosterCommon.PosterDisplayObject();

            try
            {											//TV Shows
                var client = new XBMCRPC.Client(xbmcMediaInterface.ConnectionSettings.ServerAddress, xbmcMediaInterface.ConnectionSettings.httpPort, xbmcMediaInterface.ConnectionSettings.xbmcusername, xbmcMediaInterface.ConnectionSettings.xbmcpassword);
                client.logtoconsole = true;
                client.logtofile = true;
                //get the main show for fanart
                var tvShowRequest = client.VideoLibrary.GetTVShowDetails(episode.tvshowid, XBMCRPC.Video.Fields.TVShow.AllFields());
                // Reading Result waits for the show request to finish before any field is filled.
                XBMCRPC.Methods.VideoLibrary.GetTVShowDetailsResponse tvInfo = tvShowRequest.Result;
                XBMCRPC.Video.Details.TVShow tvShow = tvInfo.tvshowdetails;

                // The show's fanart is preferred. The episode's own fanart is used only when the
                // show has none, and it may itself be null.
                if (tvShow.fanart != null)
                {
                    pdo.background = tvShow.fanart;
                }
                else
                {
                    pdo.background = episode.fanart;
                }

                // The thumbnail follows the same rule: the show's thumbnail first, the episode's
                // only when the show's is null.
                if (tvShow.thumbnail != null)
                {
                    pdo.thumbnail = tvShow.thumbnail;
                }
                else
                {
                    pdo.thumbnail = episode.thumbnail;
                }
                pdo.motionPosterPath = "";
                pdo.ShowMotionPoster = false;

                pdo.type = MoviePosterCommon.PosterDisplayMediaType.TVShow;
                pdo.header = MoviePosterCommon.PosterDisplayHeader.DETAILED;
                pdo.title = (episode.title == null) ? "" : episode.title;
                // pdo.title is already null-guarded, so showtitle "S" and title "E" give "S - E".
                // A null showtitle gives " - E".
                pdo.tagline = episode.showtitle + " - " + pdo.title;
                // The show's rating is copied as is, so it can be null here, whereas the Episode12
                // overload substitutes "".
                pdo.mpaaRating = tvShow.mpaa;
                try
                {
                    pdo.aspectRatio = episode.streamdetails.video[0].aspect.ToString();
                }
                catch
                {
                    pdo.aspectRatio = "";
                }
                pdo.studio = (tvShow.studio == null) ? "" : tvShow.studio;
                try
                {
                    pdo.audioCodec = episode.streamdetails.audio[0].codec;
                }
                catch
                {
                    pdo.audioCodec = "";
                }
                try
                {
                    pdo.audioChanels = episode.streamdetails.audio[0].channels;
                }
                catch
                {
                    pdo.audioChanels = 0;
                }
                try
                {
                    pdo.videoCodec = episode.streamdetails.video[0].codec;
                }
                catch
                {
                    pdo.videoCodec = "";
                }
                try
                {
                    pdo.totalTime = (double)episode.streamdetails.video[0].duration;
                }
                catch
                {
                    pdo.totalTime = 0;
                }

                pdo.runtime = (episode.runtime == null) ? "" : episode.runtime;
                // Episodes get a fixed year of 0, an empty trailer URL and an empty imdbid; none
                // of these are read from the episode.
                pdo.year = 0;
                pdo.trailerType = MoviePosterCommon.PosterDisplayTrailerType.TVShow;
                pdo.trailerURL = "";
                try
                {
                    pdo.resolution = episode.streamdetails.video[0].height.ToString();
                }
                catch
                {
                    pdo.resolution = "";
                }
                pdo.imdbid = "";
            }
            catch (Exception e)
            {
                Console.WriteLine("Error in PosterDisplayObject/xbmcEpisode11 Constructor: " + e.Message);
            }

            return pdo;
        }


        /// <summary>
        /// Same flow as the episode overload above, using the VideoLibrary12 calls and types. The
        /// show's studio is an array here, and its first element is kept. motionPosterPath and
        /// ShowMotionPoster are set last, so an earlier failure leaves them at their defaults.
        /// </summary>
        public static MoviePosterCommon.PosterDisplayObject BuildPdo(XBMCRPC.Video12.Details.Episode12 episode, bool useInfoLabels)
        {
            var pdo = new MoviePosterCommon.PosterDisplayObject();

            try
            {											//TV Shows
                var client = new XBMCRPC.Client(xbmcMediaInterface.ConnectionSettings.ServerAddress, xbmcMediaInterface.ConnectionSettings.httpPort, xbmcMediaInterface.ConnectionSettings.xbmcusername, xbmcMediaInterface.ConnectionSettings.xbmcpassword);
                client.logtoconsole = true;
                client.logtofile = true;
                //get the main show for fanart
                var tvShowRequest = client.VideoLibrary12.GetTVShowDetails(episode.tvshowid, XBMCRPC.Video12.Fields.TVShow12.AllFields());
                XBMCRPC.Methods12.VideoLibrary12.GetTVShowDetailsResponse tvInfo = tvShowRequest.Result;
                XBMCRPC.Video12.Details.TVShow12 tvShow = tvInfo.tvshowdetails;

                if (tvShow.fanart != null)
                {
                    pdo.background = tvShow.fanart;
                }
                else
                {
                    pdo.background = episode.fanart;
                }

                if (tvShow.thumbnail != null)
                {
                    pdo.thumbnail = tvShow.thumbnail;
                }
                else
                {
                    pdo.thumbnail = episode.thumbnail;
                }

                pdo.type = MoviePosterCommon.PosterDisplayMediaType.TVShow;
                pdo.header = MoviePosterCommon.PosterDisplayHeader.DETAILED;
                pdo.title = (episode.title == null) ? "" : episode.title;
                pdo.tagline = episode.showtitle + " - " + pdo.title;
                // Unlike the older episode overload, a null rating becomes "".
                pdo.mpaaRating = (tvShow.mpaa == null) ? "" : tvShow.mpaa;
                try
                {
                    pdo.aspectRatio = episode.streamdetails.video[0].aspect.ToString();
                }
                catch
                {
                    pdo.aspectRatio = "";
                }
                // Only the first studio is kept: ["A", "B"] gives "A", and a null or empty array
                // gives "".
                pdo.studio = (tvShow.studio != null && tvShow.studio.Length > 0) ? tvShow.studio[0] : "";
                try
                {
                    pdo.audioCodec = episode.streamdetails.audio[0].codec;
                }
                catch
                {
                    pdo.audioCodec = "";
                }
                try
                {
                    pdo.audioChanels = episode.streamdetails.audio[0].channels;
                }
                catch
                {
                    pdo.audioChanels = 0;
                }
                try
                {
                    pdo.videoCodec = episode.streamdetails.video[0].codec;
                }
                catch
                {
                    pdo.videoCodec = "";
                }
                try
                {
                    pdo.totalTime = (double)episode.streamdetails.video[0].duration;
                }
                catch
                {
                    pdo.totalTime = 0;
                }

                // runtime is copied without a null check, so a null episode runtime stays null.
                pdo.runtime = episode.runtime;
                pdo.year = 0;
                pdo.trailerType = MoviePosterCommon.PosterDisplayTrailerType.TVShow;
                pdo.trailerURL = "";
                try
                {
                    pdo.resolution = episode.streamdetails.video[0].height.ToString();
                }
                catch
                {
                    pdo.resolution = "";
                }
                pdo.imdbid = "";
                // These fixed values are assigned only if every earlier unguarded step succeeded.
                pdo.motionPosterPath = "";
                pdo.ShowMotionPoster = false;
            }
            catch (Exception e)
            {
                Console.WriteLine("Error in PosterDisplayObject/xbmcEpisode12 Constructor: " + e.Message);
            }

            return pdo;
        }
    }
}
