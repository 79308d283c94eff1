/*
 * Serves a movie poster web interface: one handler takes a posted JSON update for a movie and
 * writes it into that movie's cache folder, and others return poster details, a poster count or a
 * page of posters as JSON. The rest fill HTML templates from the Webserver folder with current
 * settings, plugin and display lists, or game lists. An update finds or creates the folder named
 * "<imdbid>-<title>" under locations.movieCacheLocation and merges the JSON into a
 * PosterDisplayObject. It then writes relatedmovies.xml and copies or downloads each media item
 * through saveUpdatedMedia, which first clears older files with deleteMedia, before passing the
 * object to nfo_tools. The read handlers take their arguments from URLs shaped like
 * "?name(arg1,arg2,...)", and every handler writes its body to context.Response and returns
 * SendResponse.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Media.Imaging;
using HttpServer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using HttpServer.Modules;
using HttpServer.Headers;
using MoviePosterCommon;
using PosterUtilities;
namespace MoviePoster
{
    partial class processModule : IModule
    {
        /// <summary>
        /// Returns the JSON string "Success" with 200 or "Error" with 400. Only an exception inside
        /// the outer try sets the error, so when the request stream cannot be read nothing is saved
        /// and the reply is still Success. Work done before a failure (a new folder, copied media,
        /// the related list) stays on disk.
        /// </summary>
        private ProcessingResult handleUpdatePosterDetailsJSON(RequestContext context)
        {
            bool failed = false;
            string updatedataString = "";
            if (context.HttpContext.Stream.CanRead)
            {
                // The body is cast to MemoryStream outside the try, so an InvalidCastException
                // here leaves the method instead of producing the Error reply.
                MemoryStream mstream = (MemoryStream)context.HttpContext.Request.Body;
                var reader = new StreamReader(mstream);
                try
                {
                    updatedataString = reader.ReadToEnd();
                    reader.Close();
                    Console.WriteLine("recieved json: " + updatedataString);
                    //parse the data into a pdo and save it to the movie cache
                    JObject updateData = JObject.Parse(updatedataString);
                    // The id becomes part of a folder search pattern and of the .nfo file name, so
                    // any character that Path.GetInvalidFileNameChars reports, such as a path
                    // separator, stops the update through the outer catch. A missing id (null)
                    // passes this check.
                    string imdbid = (string)updateData.SelectToken("imdbid");
                    if (imdbid != null && imdbid.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                        throw new ArgumentException("Invalid imdbid: " + imdbid);
                    string movieTitle = (string)updateData.SelectToken("title");
                    PosterDisplayObject existingPDO;
                    //determine if the movie exists in cache
                    string movieCacheFolder ="";
                    // Matches an existing folder by prefix. For example "tt0111161" finds
                    // "tt0111161-The Shawshank Redemption". When several folders match, the first
                    // entry GetDirectories returns is used.
                    var movieFolders = Directory.GetDirectories(locations.movieCacheLocation, imdbid + "-*").ToList();
                    if (movieFolders.Count > 0)
                        movieCacheFolder = movieFolders[0];
                    else if (movieFolders.Count == 0)
                    {
                        //create a movie folder for this new movie
                        movieCacheFolder = Path.Combine(locations.movieCacheLocation, imdbid + "-" + nfo_tools.MakeValidFileName(movieTitle));
                        Directory.CreateDirectory(movieCacheFolder);
                    }
                        
                    // An existing "<imdbid>.nfo" makes this a merge into the cached object.
                    // Otherwise a blank object is filled, so cached properties that the JSON does
                    // not set survive only in the merge case.
                    if (File.Exists(Path.Combine(movieCacheFolder, imdbid + ".nfo")))
                    {
                        existingPDO = nfo_tools.getPosterDisplayObjectFromCache(imdbid, true, controller.statusMessages);
                    }
                    else
                    {
                        //not a cache update
                        existingPDO = new PosterDisplayObject();
                    }
                    

                    // Casting a missing token to string gives null, so each plain assignment below
                    // clears its field when the key is absent. Only userRating, year, aspectRatio
                    // and TmdbVoteAverage are guarded by IsNullOrEmpty and keep their earlier
                    // values.
                    existingPDO.imdbid = (string)updateData.SelectToken("imdbid");
                    existingPDO.title = (string)updateData.SelectToken("title");
                    existingPDO.mpaaRating = (string)updateData.SelectToken("mpaaRating");
                    // Falls back to the "mpaaimage" key when "mpaaRating" is absent.
                    if (existingPDO.mpaaRating == null)
                        existingPDO.mpaaRating = (string)updateData.SelectToken("mpaaimage");
                    // The in-memory poster image and the poster path list are reset on every
                    // update, whatever the cache held.
                    existingPDO.poster = new BitmapImage();
                    existingPDO.posterPathList = new List<string>();
                    // The media fields hold the raw sources from the JSON for now (a URL, a
                    // "mediastore/" path or an existing file name). saveUpdatedMedia replaces them
                    // with local file names further down.
                    existingPDO.thumbnail = (string)updateData.SelectToken("poster");
                    existingPDO.background = (string)updateData.SelectToken("background");
                    existingPDO.banner = (string)updateData.SelectToken("banner");
                    existingPDO.discImage = (string)updateData.SelectToken("disc");
                    existingPDO.logo = (string)updateData.SelectToken("logo");
                    existingPDO.trailerURL = (string)updateData.SelectToken("trailer");
                    string userRat = (string)updateData.SelectToken("userRating");
                    if (!string.IsNullOrEmpty(userRat))
                        existingPDO.userRating= Convert.ToDouble(userRat);
                    string year = (string)updateData.SelectToken("year");
                    if (!string.IsNullOrEmpty(year))
                        existingPDO.year = Convert.ToInt32((string)updateData.SelectToken("year"));
                    string aspectratio = (string)updateData.SelectToken("aspectRatio");
                    if (!string.IsNullOrEmpty(aspectratio))
                        existingPDO.aspectRatio =  aspectratio;
                    existingPDO.tagline = (string)updateData.SelectToken("tagline");
                    existingPDO.TmdbHomepage = (string)updateData.SelectToken("webpage");
                    existingPDO.plotOutline = (string)updateData.SelectToken("summary");
                    existingPDO.plot = (string)updateData.SelectToken("plot");
                    string acodec = (string)updateData.SelectToken("audioCodec");
                    existingPDO.audioCodec = acodec;
                    existingPDO.resolution = (string)updateData.SelectToken("resolution");
                    existingPDO.studio = (string)updateData.SelectToken("studio");
                    existingPDO.motionPosterPath = (string)updateData.SelectToken("motionposter");
                    existingPDO.themeAudioPath = (string)updateData.SelectToken("themeaudio");
                    // "userheader" is effectively required: when it is missing, headerstring is
                    // null and ToLower throws, which fails the update through the outer catch.
                    string headerstring = ((string)updateData.SelectToken("userheader"));
                    // Lower-casing makes the match case-insensitive, and both the spaced and
                    // joined spellings are accepted. For example "Now Playing" becomes "now
                    // playing" and maps to NOW_PLAYING, and any unlisted value maps to AUTODETECT.
                    switch (headerstring.ToLower())
                    {
                        case "welcome":
                            existingPDO.userHeader = PosterDisplayHeader.WELOCOME;
                            break;
                        case "coming soon":
                            existingPDO.userHeader = PosterDisplayHeader.COMING_SOON;
                            break;
                        case "comingsoon":
                            existingPDO.userHeader = PosterDisplayHeader.COMING_SOON;
                            break;
                        case "now playing":
                            existingPDO.userHeader = PosterDisplayHeader.NOW_PLAYING;
                            break;
                        case "nowplaying":
                            existingPDO.userHeader = PosterDisplayHeader.NOW_PLAYING;
                            break;
                        case "featuring":
                            existingPDO.userHeader = PosterDisplayHeader.FEATURING;
                            break;
                        case "box office":
                            existingPDO.userHeader = PosterDisplayHeader.BOX_OFFICE;
                            break;
                        case "concessions":
                            existingPDO.userHeader = PosterDisplayHeader.CONCESSIONS;
                            break;
                        case "movie night":
                            existingPDO.userHeader = PosterDisplayHeader.MOVIE_NIGHT;
                            break;
                        // "user", "custom" and "cache" also clear userHeaderImage, so a header
                        // image stored earlier is dropped.
                        case "user":
                            existingPDO.userHeader = PosterDisplayHeader.USER_HEADER;
                            existingPDO.userHeaderImage = "";
                            break;
                        case "custom":
                            existingPDO.userHeader = PosterDisplayHeader.USER_HEADER;
                            existingPDO.userHeaderImage = "";
                            break;
                        case "cache":
                            existingPDO.userHeader = PosterDisplayHeader.CACHE_HEADER;
                            existingPDO.userHeaderImage = "";
                            break;
                        case "none":
                            existingPDO.userHeader = PosterDisplayHeader.NONE;
                            break;
                        default:
                            existingPDO.userHeader = PosterDisplayHeader.AUTODETECT;
                            break;
                    }
                    existingPDO.runtime = (string)updateData.SelectToken("runtime");
                    existingPDO.genre = (string)updateData.SelectToken("genre");
                    existingPDO.RTcriticRating = (string)updateData.SelectToken("RTcriticRating");
                    existingPDO.RTaudienceRating = (string)updateData.SelectToken("RTaudienceRating");
                    existingPDO.RTaudienceScore = (string)updateData.SelectToken("RTaudienceScore");
                    existingPDO.RTcriticScore = (string)updateData.SelectToken("RTcriticScore");
                    string tmdbrat = (string)updateData.SelectToken("TmdbVoteAverage");
                    if (!string.IsNullOrEmpty(tmdbrat))
                        existingPDO.TmdbVoteAverage = Convert.ToDouble(tmdbrat);

                    try
                    {
                        // Convert.ToBoolean reads "true" or "false" in any case and treats a
                        // missing (null) value as false. Any other text throws, and the catch also
                        // stores false.
                        existingPDO.locked = Convert.ToBoolean((string)updateData.SelectToken("locked"));
                    }
                    catch
                    {
                        existingPDO.locked = false;
                    }
                    try
                    {
                        // Follows the same rule as "locked": anything but a readable boolean ends
                        // up false.
                        existingPDO.isprotected = Convert.ToBoolean((string)updateData.SelectToken("isprotected"));
                    }
                    catch
                    {
                        existingPDO.isprotected = false;
                    }
                   
                    // The cast sits outside the inner try, so a "cast" value that is not an object
                    // fails the whole update. A missing "cast" makes the foreach below throw
                    // inside the inner try; that is only logged, and the earlier cast is kept.
                    var castObject = (JObject)updateData.SelectToken("cast");
                    try
                    {
                        var dict = new Dictionary<string, string>();
                        // Each key is a job name, and its value is stored as JSON text. For
                        // example "Director": ["A","B"] is saved as the array's text, not as a
                        // list.
                        foreach (var kv in castObject)
                        {
                            var jobname = kv.Key;
                            var jobpeople = kv.Value;
                            Console.WriteLine(jobname + " " + jobpeople.ToString());
                            dict.Add(jobname,jobpeople.ToString());
                        }
                        // The cast dictionary is replaced only after every entry has been read, so
                        // a failure partway through keeps the old cast.
                        existingPDO.cast = dict;

                    }
                    catch (Exception exp)
                    {
                        Console.WriteLine("Error parsing cast update data: " + exp.Message);
                    }

                    #region relatedmovies
                    // A missing "related" key makes the foreach throw inside the try below, so
                    // relatedmovies.xml is then neither rewritten nor deleted. A value that is not
                    // an array throws here and fails the whole update.
                    JArray relatedarray = (JArray)updateData.SelectToken("related");
                    try
                    {
                        List<posterListObject> relatedList = new List<posterListObject>();
                        string relatedMoviesFile = Path.Combine(movieCacheFolder, "relatedmovies.xml");
                        foreach (JToken el in relatedarray)
                        {
                            // Each entry is read in its own try, so an entry that is not an
                            // object, or whose fields cannot be read, is skipped silently and the
                            // others are still kept.
                            try
                            {
                                string relatedmovietitle = (string)((JObject)el)["title"];
                                string relatedmovieid = (string)((JObject)el)["id"];
                                string relatedmoviethumbnail = (string)((JObject)el)["webthumbnail"];
                                string relatedmoviedisplaymovieid = (string)((JObject)el)["preferreddisplayid"];
                                string relatedmoviesource = (string)((JObject)el)["source"];
                                posterListObject plo = new posterListObject(relatedmovieid, relatedmovietitle, relatedmoviesource, relatedmoviethumbnail, relatedmoviedisplaymovieid, null);
                                relatedList.Add(plo);
                            }
                            catch
                            {

                            }
                        }
                        // Related entries are written to relatedmovies.xml in the movie folder. An
                        // empty array removes an existing file, so an emptied list does not leave
                        // old related movies behind.
                        if (relatedList.Count > 0)
                        {
                            customListXML clx = new customListXML(relatedMoviesFile, false);
                            clx.addRange(relatedList,true,false);
                            clx.save();
                            
                        }
                        else if (File.Exists(relatedMoviesFile))
                        {
                            File.Delete(relatedMoviesFile);
                        }
                    }
                    catch (Exception exp)
                    {
                        Console.WriteLine("Error parsing related poster update data: " + exp.Message);
                    }
                    #endregion relatedmovies
                    Console.WriteLine("pdo created from Json Update data.");
                    //copy or download the selected media into the movie cache folder, skipping any errors
                    try
                    {
                        // For example "mediastore/abc.jpg" for movie tt0111161 is copied as
                        // "poster_tt0111161_abc.jpg", and that name is stored in thumbnail.
                        existingPDO.thumbnail = Path.GetFileName(saveUpdatedMedia(existingPDO.thumbnail, movieCacheFolder, "poster_" + existingPDO.imdbid + "_", ""));
                    }
                    catch { }
                    try
                    {
                        existingPDO.background = Path.GetFileName(saveUpdatedMedia(existingPDO.background, movieCacheFolder, "background_" + existingPDO.imdbid + "_", ""));
                    }
                    catch { }
                    try
                    {
                        existingPDO.banner = Path.GetFileName(saveUpdatedMedia(existingPDO.banner, movieCacheFolder, "banner_" + existingPDO.imdbid + "_", ""));
                    }
                    catch { }
                    try
                    {
                        existingPDO.discImage = Path.GetFileName(saveUpdatedMedia(existingPDO.discImage, movieCacheFolder, "disc_" + existingPDO.imdbid + "_", ""));
                    }
                    catch { }
                    try
                    {
                        existingPDO.logo = Path.GetFileName(saveUpdatedMedia(existingPDO.logo, movieCacheFolder, "logo_" + existingPDO.imdbid + "_", ""));
                    }
                    catch { }
                    
                    try
                    {
                        // The trailer uses no media-type prefix and the suffix "-trailer". For
                        // example "mediastore/clip.mp4" becomes "tt0111161_clip-trailer.mp4", and
                        // older files whose base names end in "-trailer" are deleted first.
                        existingPDO.trailerURL = Path.GetFileName(saveUpdatedMedia(existingPDO.trailerURL, movieCacheFolder, existingPDO.imdbid + "_", "-trailer"));
                    }
                    catch {
                        
                    }
                    // These calls come after all media fields hold their local file names, so the
                    // saved data refers to the files now in the cache folder.
                    nfo_tools.saveLocalThumb(existingPDO);
                    nfo_tools.saveExtraArtThumb(existingPDO);
                    nfo_tools.updateNFO(existingPDO);
                }
                catch (Exception exp)
                {
                    // Any failure above lands here. Only the message is logged, and the reply
                    // becomes 400 with "Error".
                    Console.WriteLine("Error parsing update poster json: " + exp.Message);
                    failed = true;
                }
            }
            
            // Serializing a bare string yields a quoted JSON string literal, not an object.
            string json = JsonConvert.SerializeObject(failed ? "Error" : "Success");
            context.Response.Status = failed ? HttpStatusCode.BadRequest : HttpStatusCode.OK;
            context.Response.Reason = "";
            context.Response.Connection.Type = ConnectionType.KeepAlive;
            byte[] bresponse = Encoding.UTF8.GetBytes(json);
            context.Response.ContentType = new ContentTypeHeader("application/json");
            // The Cache-Control and Expires headers keep browsers from reusing an old reply for
            // this dynamic data.
            var cache = new StringHeader("Cache-Control", "no-cache,public");
            context.Response.Add(cache);
            context.Response.Add(new StringHeader("Expires", "Wed, 16 Jul 2008 13:00:00 GMT"));
            context.Response.Body.Write(bresponse, 0, bresponse.Length);
            return ProcessingResult.SendResponse;
        }

        /// <summary>
        /// Deletes the files directly in destinationFolder whose base name, without extension, ends
        /// with suffix or starts with prefix. A null or whitespace argument turns off that test,
        /// and with both blank nothing is deleted. For example suffix "-trailer" removes
        /// "tt1_clip-trailer.mp4" but leaves "poster_tt1_a.jpg". Subfolders are not searched, and a
        /// file that fails to delete is logged while the loop goes on.
        /// </summary>
        private void deleteMedia(string destinationFolder, string prefix, string suffix)
        {
            var destFiles = System.IO.Directory.GetFiles(destinationFolder);

            foreach (string file in destFiles)
            {
                try
                {
                    var baseFileName = Path.GetFileNameWithoutExtension(file);
                    if ((!string.IsNullOrWhiteSpace(suffix) && baseFileName.EndsWith(suffix)) || (!string.IsNullOrWhiteSpace(prefix) && baseFileName.StartsWith(prefix)))
                    {
                        File.Delete(file);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error deleting file: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Picks one of three cases by the source's case-insensitive start. For an http(s) URL it
        /// downloads the file and returns the new bare file name. For "mediastore/" it copies from
        /// the media store and returns the full destination path. For any other value it returns
        /// the value unchanged. A null source throws on ToLower, which goes back to the caller.
        /// </summary>
        private string saveUpdatedMedia(string source, string destinationFolder, string prefix, string suffix)
        {
            //for new media from a url or the media store:
            //first remove old media from the destinationFolder
            //then download or copy it there
            //else just return the original value
            string returnPath = "";
            string destPath ="";
            if (source.ToLower().StartsWith("http://") || source.ToLower().StartsWith("https://"))
            {
                // deleteMedia gets a null prefix here, so only files matching the suffix go. With
                // the empty suffix passed for images nothing is removed, while "-trailer" clears
                // earlier trailers. The deletion runs before the download, so it happens even if
                // the download fails.
                deleteMedia(destinationFolder, null, suffix);
                //download it to the folder
                WebClient wClient = new WebClient();
                try
                {
                    Uri sourceUri = new Uri(source);
                    // LocalPath leaves out the query string. For example a URL path
                    // "/images/abc.jpg" with prefix "logo_tt1_" and no suffix gives
                    // "logo_tt1_abc.jpg".
                    string newFileName = prefix + Path.GetFileNameWithoutExtension(sourceUri.LocalPath) + suffix + Path.GetExtension(sourceUri.LocalPath);
                    destPath = Path.Combine(destinationFolder, newFileName);
                    try
                    {
                        // A failed download is ignored on purpose: the computed name is still
                        // returned, even though no file may exist under it.
                        wClient.DownloadFile(sourceUri, destPath);
                    }
                    catch
                    {
                        //unable to retreive from url, silently return the file name for the caller
                    }
                    // Only the bare name is returned here, unlike the media store branch below.
                    returnPath = newFileName;
                }
                catch
                {
                    //poorly formatted url, start over with blank return value
                }

               
            }
            else if (source.ToLower().StartsWith("mediastore/"))
            {
                //delete old media
                deleteMedia(destinationFolder, null, suffix);
                //copy the file from the media store
                var sourceInfo = new FileInfo(source);
                // Only the last path segment is kept, so any subfolders after "mediastore/" are
                // ignored and the file is looked up directly in locations.mediaStoreLocation.
                string srcfilename = sourceInfo.Name;
                string fullsourcepath = Path.Combine(locations.mediaStoreLocation, srcfilename);
                string newFileName = prefix + Path.GetFileNameWithoutExtension(fullsourcepath) + suffix + Path.GetExtension(fullsourcepath);
                destPath = Path.Combine(destinationFolder, newFileName);
                try
                {
                    // An existing destination file is overwritten. A missing source file is
                    // ignored, and the destination path is returned anyway.
                    File.Copy(fullsourcepath, destPath,true);
                }
                catch
                {
                    //if the file wasn't there, silently return the path for the caller
                }
                // The full destination path is returned. The update handler reduces it to a file
                // name with Path.GetFileName.
                returnPath = destPath;
            }
            else
            {
                // Existing file names, empty strings and other values pass through unchanged, so a
                // field that already names a cached file keeps that name.
                returnPath = source;

            }
            return returnPath;
        }

        /// <summary>
        /// Takes the id from a URL like "?details(tt0111161)" and loads the cached object. It fills
        /// in the motion poster and theme audio from files found in the movie's folder and returns
        /// the PosterJSON as JSON. With forDisplay set, it also applies the default flags from
        /// settings and uses the poster in place of a short logo.
        /// </summary>
        private ProcessingResult handlePosterDetailsJSON(RequestContext context,bool forDisplay)
        {
            string imdbid = "";
            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                // The first group is greedy, so group 2 is the text inside the last parenthesized
                // part. For example "?details(tt0111161)" gives "tt0111161".
                Regex regexObj1 = new Regex(@"\?(.+)\((.+)\)");
                Match matchResults1 = regexObj1.Match(context.Request.Uri.OriginalString);
                if (matchResults1.Groups.Count == 3)
                {
                    imdbid = matchResults1.Groups[2].Value;
                }
            }
            // When the URL holds no id, imdbid stays empty and is passed to the cache lookup as
            // is. Status messages are not collected here (null).
            PosterDisplayObject pdo = nfo_tools.getPosterDisplayObjectFromCache(imdbid, true, null);
            string movieCacheFolder = "";
            // The folder is found by the id on the loaded object. If no folder matches,
            // movieCacheFolder stays empty, and Directory.GetFiles below throws on the empty path
            // whenever one of the lookups runs.
            var movieFolders = Directory.GetDirectories(locations.movieCacheLocation, pdo.imdbid + "-*");
            if (movieFolders.Length > 0)
                movieCacheFolder = movieFolders[0];

            //check for local media if they dont exist..
            if (pdo.motionPosterPath == null || pdo.motionPosterPath.Length <= 3)
            {
                var prefixMatch = Directory.GetFiles(movieCacheFolder, "*-motionposter*").ToList();
                if (prefixMatch.Count > 0)
                {
                    pdo.motionPosterPath = prefixMatch[0];
                    pdo.ShowMotionPoster = MoviePoster.Properties.Settings.Default.UseMotionPosters;
                }
            }
            if (pdo.themeAudioPath == null || pdo.themeAudioPath.Length <= 3)
            {
                // Like the motion poster, an unset theme path is filled from the first file in the
                // folder whose name contains "theme.mp3".
                var prefixMatch = Directory.GetFiles(movieCacheFolder, "*theme.mp3*").ToList();
                if (prefixMatch.Count > 0)
                {
                    pdo.themeAudioPath = prefixMatch[0];
                }
            }

            //apply the default flags from the settings dialog
           if(forDisplay)
            pdo.applyDefaultFlags(MoviePoster.Properties.Settings.Default.defaultResolutionFlag,MoviePoster.Properties.Settings.Default.defaultAudioFlag,MoviePoster.Properties.Settings.Default.defaultAspectFlag);

           
            // The PosterJSON is built after the defaults and the local media have been applied, so
            // it carries them.
            PosterJSON json = new PosterJSON(pdo, true);
            if (forDisplay)
            {
                // A logo shorter than four characters, such as "", is shown as the poster image. A
                // null logo is left unchanged.
                if (pdo.logo != null && pdo.logo.Length < 4)
                    json.logo = json.poster;

            }
            //return json posterObject
            string jsonString = JsonConvert.SerializeObject(json);
            context.Response.Status = HttpStatusCode.OK;
            context.Response.Reason = "";
            context.Response.Connection.Type = ConnectionType.KeepAlive;
            byte[] bresponse = Encoding.UTF8.GetBytes(jsonString);
            context.Response.ContentType = new ContentTypeHeader("application/json");
            var cache = new StringHeader("Cache-Control", "no-cache,public");
            context.Response.Add(cache);
            context.Response.Add(new StringHeader("Expires", "Wed, 16 Jul 2008 13:00:00 GMT"));
            context.Response.Body.Write(bresponse, 0, bresponse.Length);
            return ProcessingResult.SendResponse;
        }

        /// <summary>
        /// Reads a URL like "?count(Name,...)" and returns the number of cached posters for the
        /// named list as JSON. Only the first argument becomes the list name, with "%20" and "%26"
        /// decoded to a space and "&amp;".
        /// </summary>
        private ProcessingResult handlePosterCountJSON(RequestContext context)
        {
            string posterlistquery = "";
            string currentPosterName = "";
            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                Regex regexObj1 = new Regex(@"\?(.+)\((.+)\)");
                Match matchResults1 = regexObj1.Match(context.Request.Uri.OriginalString);
                if (matchResults1.Groups.Count == 3)
                {
                    posterlistquery = matchResults1.Groups[2].Value;
                    var posterlistqueryargs = posterlistquery.Split(',');
                    // Only these two escapes are decoded. For example "Top%20Rated" becomes "Top
                    // Rated", and any other percent escape stays as written.
                    if (posterlistqueryargs.Length == 1)
                        currentPosterName = posterlistqueryargs[0].Replace("%20", " ").Replace("%26", "&");

                    // With two or three arguments the extra ones must still parse as Int32.
                    // Otherwise Convert throws FormatException and the request ends with that
                    // exception. With four or more arguments the name stays empty.
                    if (posterlistqueryargs.Length == 2)
                    {
                        currentPosterName = posterlistqueryargs[0].Replace("%20", " ").Replace("%26", "&");
                        Convert.ToInt32(posterlistqueryargs[1]);
                    }
                    else if (posterlistqueryargs.Length == 3)
                    {
                        currentPosterName = posterlistqueryargs[0].Replace("%20", " ").Replace("%26", "&");
                        Convert.ToInt32(posterlistqueryargs[1]);
                        Convert.ToInt32(posterlistqueryargs[2]);
                    }
                }
            }
            
            // An empty name is passed unchanged when the URL holds no arguments.
            string json = JsonConvert.SerializeObject(getPosterDisplayObjectCountFromCache(currentPosterName));
            context.Response.Status = HttpStatusCode.OK;
            context.Response.Reason = "";
            context.Response.Connection.Type = ConnectionType.KeepAlive;
            byte[] bresponse = Encoding.UTF8.GetBytes(json);
            context.Response.ContentType = new ContentTypeHeader("application/json");
            var cache = new StringHeader("Cache-Control", "no-cache,public");
            context.Response.Add(cache);
            context.Response.Add(new StringHeader("Expires", "Wed, 16 Jul 2008 13:00:00 GMT"));
            context.Response.Body.Write(bresponse, 0, bresponse.Length);
            return ProcessingResult.SendResponse;
        }

        /// <summary>
        /// Reads "?list(Name,skip,take,sort)", where any number of arguments up to four is
        /// accepted. It returns that page of cached posters as a JSON array of PosterJSON. For
        /// example "?list(My%20Movies,20,10,Year_Desc)" gives name "My Movies", skip 20, take 10
        /// and sort "year_desc". Missing values keep the defaults: skip 0, take 0 and "title_asc".
        /// </summary>
        private ProcessingResult handlePosterListJSON(RequestContext context)
        {
            string posterlistquery = "";
            string currentPosterName = "";
            int skipPosters = 0;
            int takePosters = 0;
            string sortFilter = "title_asc";
            List<PosterJSON> posterJsonList = new List<PosterJSON>();
            // return json PosterJSON
            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                Regex regexObj1 = new Regex(@"\?(.+)\((.+)\)");
                Match matchResults1 = regexObj1.Match(context.Request.Uri.OriginalString);
                if (matchResults1.Groups.Count == 3)
                {
                    posterlistquery = matchResults1.Groups[2].Value;
                    var posterlistqueryargs = posterlistquery.Split(',');
                    // With five or more arguments none of the branches run, so all the defaults
                    // stand, including an empty name.
                    if (posterlistqueryargs.Length == 1)
                        currentPosterName = posterlistqueryargs[0].Replace("%20", " ").Replace("%26", "&");

                    if (posterlistqueryargs.Length == 2)
                    {
                        currentPosterName = posterlistqueryargs[0].Replace("%20", " ").Replace("%26", "&");
                        // A skip or take value that is not numeric throws FormatException, which
                        // leaves this method.
                        skipPosters = Convert.ToInt32(posterlistqueryargs[1]);
                    }
                    else if (posterlistqueryargs.Length == 3)
                    {
                        currentPosterName = posterlistqueryargs[0].Replace("%20", " ").Replace("%26", "&");
                        skipPosters = Convert.ToInt32(posterlistqueryargs[1]);
                        takePosters = Convert.ToInt32(posterlistqueryargs[2]);
                    }
                    else if (posterlistqueryargs.Length == 4)
                    {
                        currentPosterName = posterlistqueryargs[0].Replace("%20", " ").Replace("%26", "&");
                        skipPosters = Convert.ToInt32(posterlistqueryargs[1]);
                        takePosters = Convert.ToInt32(posterlistqueryargs[2]);
                        sortFilter = posterlistqueryargs[3].ToLower();
                    }


                }
            }
            //skip and take as needed
            var currentPosterList = nfo_tools.getPosterDisplayObjectsFromCache(false, currentPosterName, skipPosters, takePosters, sortFilter);
            // Each movie is handled on its own: when the thumbnail save or the JSON conversion
            // fails, the error is logged and that movie is left out. The array can therefore be
            // shorter than the requested take.
            foreach (var pdo in currentPosterList)
            {
                try
                {
                    nfo_tools.saveLocalThumb(pdo);
                    
                    posterJsonList.Add(new PosterJSON(pdo, true));
                }
                catch(Exception ex)
                {
                    PosterController.LogWriter.WriteLine("Error adding movie '" + pdo.title + "' to poster list: " + ex.Message);
                }
            }
            // An empty result is sent as "[]".
            string json = JsonConvert.SerializeObject(posterJsonList.ToArray());
            context.Response.Status = HttpStatusCode.OK;
            context.Response.Reason = "";
            context.Response.Connection.Type = ConnectionType.KeepAlive;
            byte[] bresponse = Encoding.UTF8.GetBytes(json);
            context.Response.ContentType = new ContentTypeHeader("application/json");
            var cache = new StringHeader("Cache-Control", "no-cache,public");
            context.Response.Add(cache);
            context.Response.Add(new StringHeader("Expires", "Wed, 16 Jul 2008 13:00:00 GMT"));
            context.Response.Body.Write(bresponse, 0, bresponse.Length);
            return ProcessingResult.SendResponse;
        }

        /// <summary>
        /// Builds the TMDB options page from settings_tmdboptions.html. Each boolean setting fills
        /// an On and an Off placeholder, and only the one that matches the setting gets the
        /// selected attribute. For example tmdbPopular true sets {popularOn} to
        /// "selected='selected'" and {popularOff} to "". The page limits are written in as numbers,
        /// and the custom list names become drop-down options. The template is read from the
        /// current directory, so the process must start there.
        /// </summary>
        private ProcessingResult handleSettingsTmdbOptions(RequestContext context)
        {
            //read the html file
            string file = File.ReadAllText(System.Environment.CurrentDirectory + @"\Webserver\settings_tmdboptions.html");
            string popularOnVal = "";
            string popularOffVal = "";
            string topratedOnVal = "";
            string topratedOffVal = "";
            string upcomingOnVal = "";
            string upcomingOffVal = "";
            string nowplayingOnVal = "";
            string nowplayingOffVal = "";
            string customlistOnVal = "";
            string customlistOffVal = "";
            string uhdOffVal = "";
            string uhdOnVal = "";
            if (Properties.Settings.Default.useCustomList)
                customlistOnVal = "selected='selected'";
            else
                customlistOffVal = "selected='selected'";
            if (Properties.Settings.Default.tmdbPopular)
                popularOnVal = "selected='selected'";
            else
                popularOffVal = "selected='selected'";

            if (Properties.Settings.Default.tmdbTopRated)
                topratedOnVal = "selected='selected'";
            else
                topratedOffVal = "selected='selected'";

            if (Properties.Settings.Default.tmdbUpcoming)
                upcomingOnVal = "selected='selected'";
            else
                upcomingOffVal = "selected='selected'";
            

            if (Properties.Settings.Default.tmdbNowPlaying)
                nowplayingOnVal = "selected='selected'";
            else
                nowplayingOffVal = "selected='selected'";
            if (Properties.Settings.Default.preferUHDposters)
                uhdOnVal = "selected='selected'";
            else
                uhdOffVal = "selected='selected'";

            // Replace matches the placeholder text exactly and case-sensitively, and a placeholder
            // missing from the template is simply skipped.
            string final = file.Replace("{customListOff}", customlistOffVal);
            final = final.Replace("{customListOn}", customlistOnVal);
            final = final.Replace("{popularOff}", popularOffVal);
            final = final.Replace("{popularOn}", popularOnVal);
            final = final.Replace("{topRatedOff}", topratedOffVal);
            final = final.Replace("{topRatedOn}", topratedOnVal);
            final = final.Replace("{upcomingOff}", upcomingOffVal);
            final = final.Replace("{upcomingOn}", upcomingOnVal);
            final = final.Replace("{nowPlayingOff}", nowplayingOffVal);
            final = final.Replace("{nowPlayingOn}", nowplayingOnVal);
           
            final = final.Replace("{uhdOff}", uhdOffVal);
            final = final.Replace("{uhdOn}", uhdOnVal);

            //fill the numbers
            final = final.Replace("{popular_val}", Properties.Settings.Default.popularPageLimit.ToString());
            final = final.Replace("{topRated_val}", Properties.Settings.Default.topRatedPageLimit.ToString());
            final = final.Replace("{upcoming_val}", Properties.Settings.Default.upcomingPageLimit.ToString());
            final = final.Replace("{nowPlaying_val}", Properties.Settings.Default.nowPlayingPageLimit.ToString());

            //fill in the custom list drop down
            string selected = "selected='selected'";
            string listString = "";
            // Each custom list becomes an option, and the one whose name exactly equals the
            // customListName setting is marked selected. If none match, no option is selected.
            var customLists = CustomLists.getCustomLists();
            foreach (var clist in customLists)
            {
                string isSelected = "";
                if (Properties.Settings.Default.customListName == clist)
                    isSelected = selected;
                string html = @"<option value='" + clist + @"' reRender='selectCustomList' " + isSelected + @">" + clist + @"</option>";
                listString += html;
            }

            final = final.Replace("{customList}", listString);

            context.Response.Status = HttpStatusCode.OK;
            byte[] bresponse = Encoding.UTF8.GetBytes(final);
            context.Response.Body.Write(bresponse, 0, bresponse.Length);
            return ProcessingResult.SendResponse;
        }

        /// <summary>
        /// Asks the GameCast client for the league's games and builds one list item per game. The
        /// button's id is the game id and its onclick passes the league and that id to
        /// selectESPNgame2. A league with no games gives an empty string.
        /// </summary>
        private string buildespngamelist(string league)
        {
            var client = new GameCast.Client();
            List<GameCast.EspnData> games = client.getGameList(league);
            string espnlist = "";
            foreach (var game in games)
            {

                espnlist += "\t    <li><a data-role='button' name='mobilebutton6' dsid='mobilebutton6' class='nfl'";
                espnlist += "onclick=\"selectESPNgame2('"+league+"',this.id)\" value='"+league+"' id='" + game.game_id + "' data-corners='true' data-icon='info' data-iconpos='left' data-inline='false'";
                espnlist += @"data-theme='a'>";
                espnlist += game.summary;
                espnlist += @"</a>";
                espnlist += @"</li>";
            }
            return espnlist;
        }

        /// <summary>
        /// Fills gamecast.html with one game list for each of seven league codes, each fetched by a
        /// separate buildespngamelist call. An exception from any fetch ends the request before a
        /// response is written.
        /// </summary>
        private ProcessingResult handleGameCast(RequestContext context)
        {
            string file = File.ReadAllText(System.Environment.CurrentDirectory + @"\Webserver\gamecast.html");
            string NflList = buildespngamelist("nfl");
            string final = file;
            string nba = buildespngamelist("nba");
            string cfb = buildespngamelist("ncf");
            string ncb = buildespngamelist("ncb");
            string ncw = buildespngamelist("ncw");
            string mlb = buildespngamelist("mlb");
            final = final.Replace("{nflgamelist}", NflList);
            string nhl = buildespngamelist("nhl");
            final = final.Replace("{nhlgamelist}", nhl);
            final = final.Replace("{nbagamelist}", nba);
            final = final.Replace("{mlbgamelist}", mlb);
            final = final.Replace("{ncbgamelist}", ncb);
            final = final.Replace("{ncwgamelist}", ncw);
            final = final.Replace("{ncfgamelist}", cfb);

            context.Response.Status = HttpStatusCode.OK;
            byte[] bresponse = Encoding.UTF8.GetBytes(final);
            context.Response.Body.Write(bresponse, 0, bresponse.Length);
            return ProcessingResult.SendResponse;
        }

        /// <summary>
        /// Builds the trailer options page: two On/Off select pairs, three numeric settings and two
        /// format drop-downs built from the same YouTube format list. The first marks the
        /// TrailerDownloadFmt setting as selected and the second marks youtubefmt.
        /// </summary>
        private ProcessingResult handleSettingsTrailerOptions(RequestContext context)
        {
            //read the html file
            string file = File.ReadAllText(System.Environment.CurrentDirectory + @"\Webserver\settings_traileroptions.html");
            string downloadOnVal = "";
            string downloadOffVal = "";

            string autoPlayOnVal = "";
            string autoPlayOffVal = "";

            string autoPlayDelayVal = Properties.Settings.Default.AutoPlayDelay.ToString();
            string downloadFrequenceVal = Properties.Settings.Default.TrailerFrequency.ToString();
            string maxfmt = Properties.Settings.Default.MaxConcurrentTrailerDownloads.ToString();

            if (Properties.Settings.Default.DownloadTrailersToCache)
                downloadOnVal = "selected='selected'";
            else
                downloadOffVal = "selected='selected'";

            if (Properties.Settings.Default.AutoPlayTrailers)
                autoPlayOnVal = "selected='selected'";
            else
                autoPlayOffVal = "selected='selected'";

            string final = file.Replace("{downloadOff}", downloadOffVal);
            final = final.Replace("{downloadOn}", downloadOnVal);
            
            final = final.Replace("{autoPlayOff}", autoPlayOffVal);
            final = final.Replace("{autoPlayOn}", autoPlayOnVal);

            final = final.Replace("{autoplaydelay}", autoPlayDelayVal);
            final = final.Replace("{maxdownloads}", maxfmt);
            final = final.Replace("{trailerfrequency}", downloadFrequenceVal);

            //fill formats
            var formats = YouTubeFormats.getFormats();
            string listString = "";
            string selected = "selected='selected'";
            foreach(var fmt in formats)
            {
                string isSelected = "";
                if (Properties.Settings.Default.TrailerDownloadFmt == fmt.Code)
                    isSelected = selected;
                string html = @"<option value='" + fmt.Code + @"' reRender='selectDownloadFmt' " + isSelected + @">" + fmt.Name + @"</option>";
                listString += html;
            }
            // The placeholder is matched literally, so the template must use this exact spelling
            // for the download formats to appear.
            final = final.Replace("{doanloadFmtList}", listString);

             // listString is cleared so the stream format list does not repeat the download
             // options.
             listString = "";
             selected = "selected='selected'";
            foreach (var fmt in formats)
            {
                string isSelected = "";
                if (Properties.Settings.Default.youtubefmt == fmt.Code)
                    isSelected = selected;
                string html = @"<option value='" + fmt.Code + @"' reRender='selectStreamFmt' " + isSelected + @">" + fmt.Name + @"</option>";
                listString += html;
            }
            final = final.Replace("{streamFmtList}", listString);


            context.Response.Status = HttpStatusCode.OK;
            byte[] bresponse = Encoding.UTF8.GetBytes(final);
            context.Response.Body.Write(bresponse, 0, bresponse.Length);
            return ProcessingResult.SendResponse;
        }

        /// <summary>
        /// Lists each loaded media player plugin as an item whose id, title and heading are the
        /// plugin name, with "Active" shown when isActive is true. getSettings and isActive are
        /// called outside the try, so an exception from them ends the request, while errors
        /// building the text skip only that plugin.
        /// </summary>
        private ProcessingResult handleSettingsPlugins(RequestContext context)
        {
            string file = File.ReadAllText(System.Environment.CurrentDirectory + @"\Webserver\settings_plugins.html");
            string listString = "";
            foreach (MediaPlayerInterface.MediaPlayerInterface.IMediaPlayerInterface plugin in controller.loadedPlugins)
            {
                MediaPlayerInterface.MediaPlayerSettings pluginsettings = plugin.getSettings();
                string extra = plugin.isActive() ? "Active" : "";
                try
                {
                    listString += @"<li class=""list""  id=""" + pluginsettings.pluginName + @"""  title=""" + pluginsettings.pluginName + @" text-align:""left"" """ + @"><a class=""plugin"" href=""#""><div style=""text-align:left""> " +
                    @"<h3>" + pluginsettings.pluginName + @" </h3><p>" + extra + @"</p></div></a></li>";
                }
                catch
                {
                    
                }
            }

            string final = file.Replace("{pluginlist}", listString);

            context.Response.Status = HttpStatusCode.OK;
            byte[] bresponse = Encoding.UTF8.GetBytes(final);
            context.Response.Body.Write(bresponse, 0, bresponse.Length);
            return ProcessingResult.SendResponse;
        }

        /// <summary>
        /// Lists every configured display with the friendly name of its display group. Both lookups
        /// pass -1 to nfo_tools.
        /// </summary>
        private ProcessingResult handleSettingsDisplays(RequestContext context)
        {
            string file = File.ReadAllText(System.Environment.CurrentDirectory + @"\Webserver\settings_displays.html");
            string listString = "";
            var displayconfiglist = nfo_tools.getDisplayConfig(-1);
            var displaygroupconfiglist = nfo_tools.getDisplayGroupConfig(-1);
            foreach (var display in displayconfiglist)
            {
                string displaygroupname = "";
                // Finds the group whose id equals the display's group id read as Int32. A group id
                // that does not parse skips the comparison. If several groups match, the last one
                // wins, and if none match the name stays empty.
                foreach (var item in displaygroupconfiglist)
                {
                    try
                    {
                        if (item.displaygroupid == Convert.ToInt32(display.displaygroupid))
                            displaygroupname = item.friendlyname;
                    }
                    catch { };
                }
                
                try
                {
                    listString += @"<li class=""list""  id=""" + display.displayid + @"""  title=""" +display.friendlyname +@""" text-align:""left"" """ + @"><a class=""display"" href=""#""><div style=""text-align:left""> " +
                           @"<h3>" + display.friendlyname + @" </h3><p>DisplayGroup: " + displaygroupname + @"</p></div></a></li>";
                }
                catch
                {
                    
                }
            }

            string final = file.Replace("{displaylist}", listString);

            context.Response.Status = HttpStatusCode.OK;
            byte[] bresponse = Encoding.UTF8.GetBytes(final);
            context.Response.Body.Write(bresponse, 0, bresponse.Length);
            return ProcessingResult.SendResponse;
        }
    }
}
