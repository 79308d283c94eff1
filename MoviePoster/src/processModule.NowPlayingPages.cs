/*
 * Serves the HTML pages of the application's embedded web server. Two handlers render one
 * display's current poster into a portrait or landscape template. The others render an editor for
 * a custom list, an editor for the blacklist, a showtimes list and a browser for user poster
 * folders. Every handler reads a template from the Webserver folder under the current directory,
 * fills its {token} placeholders with plain string Replace calls, writes the page as UTF-8 with
 * status OK and returns ProcessingResult.Stop. Request arguments come from URLs shaped like
 * ?name(args), which every handler parses with the same regular expression, and two static helpers
 * at the end check size values and folder paths taken from those arguments.
 */
using HttpServer;
using HttpServer.Modules;
using MoviePosterCommon;
using Registration;
using ShowtimeBox;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Security.Policy;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Application = System.Windows.Application;
using Binding = System.Windows.Data.Binding;
using Clipboard = System.Windows.Clipboard;
using DataFormats = System.Windows.DataFormats;
using DataObject = System.Windows.DataObject;
using DragDropEffects = System.Windows.DragDropEffects;
using DragEventArgs = System.Windows.DragEventArgs;
using MessageBox = System.Windows.MessageBox;
using MoviePoster.Properties;
namespace MoviePoster
{
    partial class processModule : IModule
    {
        /// <summary>
        /// Builds the page for one display from up to three comma-separated URL arguments: display
        /// id, width and height. For example, a URL ending in ?view(3,'100%',600) yields displayid
        /// "3", width "'100%'" and height "600". The handler finds the view whose current config
        /// has that id and picks the portrait or landscape template from its layout. It then turns
        /// the poster's rating, header, license state and visibility options into image paths and
        /// JavaScript calls, which are substituted into the template.
        /// </summary>
        ProcessingResult handleNowPlaying(HttpServer.RequestContext context)
        {
            // If no view matches the requested id, this fresh config and the empty poster object
            // created below are the ones used to build the page.
            displayConfig viewConfig = new displayConfig();
            // Defaults used when the URL has no arguments: display 0, a width that is the
            // JavaScript string literal 'auto', and a height of "0", which means no setHeight call
            // is emitted.
            string displayid = "0";
            string width = "'auto'";
            string height = "0";
      // A URL without "?" skips parsing entirely, so the page is built for display 0 with the
      // default width and height.
      if (context.Request.Uri.OriginalString.Contains("?"))
                {
                    // Both groups are greedy. For "?view(3,auto)" group 1 is "view" and group 2 is
                    // "3,auto", which is split on commas below. Group 1 is read but not used
                    // afterwards.
                    Regex r = new Regex(@"\?(.+)\((.+)\)");
                    Match m = r.Match(context.Request.Uri.OriginalString);
                    if (m.Groups.Count == 3)
                    {
                        string tp = m.Groups[1].Value;
                        // One, two or three parts fill id, width and height in that order. With
                        // four or more parts none of the branches runs, so all three keep their
                        // defaults, and displayid stays "0".
                        string[] parameters = m.Groups[2].Value.Split(',');
                        if(parameters.Length==1)
                            displayid = parameters[0];
                        else if(parameters.Length==2)
                        {
                            displayid = parameters[0];
                            width = parameters[1];
                        }
                        else if (parameters.Length==3)
                        {
                            displayid = parameters[0];
                            width = parameters[1];
                            height = parameters[2];
                        }
                        // Width and height are pasted verbatim into JavaScript calls further down,
                        // so any value the pattern rejects falls back to its default. For example
                        // "'50%'" and "600" are kept, while "600);x(" becomes 'auto' or "0".
                        if (!isSafeSizeValue(width)) width = "'auto'";
                        if (!isSafeSizeValue(height)) height = "0";
                    }
                }

            PosterDisplayObject pdo = new PosterDisplayObject();

           
            viewConfig = new displayConfig();
            // Converted once here so that the match inside the dispatcher callback is a plain
            // integer comparison against each view's displayid.
            int id = Convert.ToInt32(displayid); 

            // Dispatcher.Invoke runs the lookup synchronously on the application's UI thread and
            // returns only when it has finished, so viewConfig and pdo are set before the code
            // below reads them. If several views in any group share the id, the last one visited
            // wins.
            Application.Current.Dispatcher.Invoke((Action)(() => {

                foreach (displayGroup group in controller.DisplayGroups)
                {
                    foreach (IMoviePosterView view in group.views)
                    {
                        if (view.getCurrentDisplayConfig().displayid == id)
                        {
                            viewConfig = view.getCurrentDisplayConfig();
                            pdo = view.getCurrentPoster();

                        }
                    }
                }
            }));

            string viewHTML = "";
            // Only the weblandscape layout selects webviewl.html; every other layout, including
            // the default of an unmatched config, uses webview.html.
            if (viewConfig.layout == displayLayout.weblandscape)
            {
                viewHTML = File.ReadAllText(System.Environment.CurrentDirectory + "\\Webserver\\webviewl.html");
            }
            else
            {
                viewHTML = File.ReadAllText(System.Environment.CurrentDirectory + "\\Webserver\\webview.html");
            }
            // Hands the configured default resolution, audio and aspect flags to the poster before
            // its resolution, audio codec and aspect ratio are turned into logo paths below.
            pdo.applyDefaultFlags(Settings.Default.defaultResolutionFlag, Settings.Default.defaultAudioFlag, Settings.Default.defaultAspectFlag
            );
            // Relative URL prefixes under the theme folder. The logo file name is appended to each
            // one later.
            string audiopath = "theme/Logos/Audio/";
            string studiopath = "theme/Logos/Studio/";
            string aspectpath = "theme/Logos/AspectRatio/";
            string mpaapath = "theme/Logos/MPAA/";

            string moviepath = @"\movies\";
            // Lists directories in the movie cache whose names begin with the display id. The name
            // of the first match is appended to moviepath.
            List<string> directories = Directory.GetDirectories(locations.movieCacheLocation, displayid + "*").ToList();
            if (directories!=null && directories.Count>0)
            {
                moviepath+=Path.GetFileName(directories[0]); 
                }
            // Exact, case-sensitive match of the rating text to a logo file. MPAA, ESRB-style game
            // and US TV ratings each map to an image, and several spellings can share one image:
            // "USA:R" and "RATED R" both give theme/Logos/MPAA/mpaa_r.png. Any unlisted value,
            // including a lowercase one, leaves {mpaa} pointing at the bare folder.
            switch (pdo.mpaaRating)
            {
                case "US:R":
                case "USA:R":
                case "RATED R":
                case "R":
                    mpaapath+="mpaa_r.png";
                    break;
                case "PG-13":
                    mpaapath += "mpaa_pg13.png";
                    break;
                case "US:G":
                case "USA:G":
                case "RATED G":
                case "G":
                    mpaapath += "mpaa_g.png";
                    break;
                case "PG":
                case "RATED PG":
                    mpaapath += "mpaa_pg.png";
                    break;
                case "NC-17":
                case "US:NC-17":
                case "USA:NC-17":
                case "RATED NC-17":
                    mpaapath += "mpaa_nc17.png";
                    break;
                case "NR":
                case "NOT YET RATED":
                case "NOT RATED":
                    mpaapath += "mpaa_nr.png";
                    break;
                case "E - EVERYONE":
                case "E":
                    mpaapath += "esrb-everyone.png";
                    break;
                case "E10+ - EVERYONE 10+":
                case "E10+":
                    mpaapath += "esrb-e10.png";
                    break;
                case "EC - EARLY CHILDHOOD":
                case "EC":
                    mpaapath += "esrb-ec.png";
                    break;
                case "T - TEEN":
                case "T":
                    mpaapath += "esrb-teen.png";
                    break;
                case "M - MATURE":
                case "M":
                    mpaapath += "esrb-mature.png";
                    break;
                case "TV-G":
                    mpaapath += "TV-G_Certificate_US.png";
                    break;
                case "TV-MA":
                    mpaapath += "TV-MA_Certificate_US.png";
                    break;
                case "TV-PG":
                    mpaapath += "TV-PG_Certificate_US.png";
                    break;
                case "TV-Y":
                    mpaapath += "tv-y.png";
                    break;
                    case "TV-Y7":
                    mpaapath += "tv-y7.png";
                    break;
                case "TV-14":
                    mpaapath += "TV-14_Certificate_US.png";
                    break;
            }
            // The {imdb} token receives the display id, the same value used for {displayid}.
            string outputhtml = viewHTML.Replace("{imdb}", displayid);
            // The title is HTML-encoded before insertion, while the tagline is inserted exactly as
            // stored.
            outputhtml = outputhtml.Replace("{title}", WebUtility.HtmlEncode(pdo.title));
            outputhtml = outputhtml.Replace("{displayid}", displayid);
            outputhtml = outputhtml.Replace("{tagline}", pdo.tagline);
            string channels = "";
            // The channel count becomes part of the audio logo name only when it is positive.
            // Codec "dts" with 6 channels gives dts6.png; with 0 channels it gives dts.png.
            if (pdo.audioChanels > 0) channels = pdo.audioChanels.ToString();
            string headerimg = "";
            PosterDisplayHeader header = new PosterDisplayHeader();
            // A user-chosen header overrides the automatic one unless it is PDNone.
            if (pdo.userHeader == PosterDisplayHeader.PDNone)
            {
                header = pdo.header;
            }
            else
            {
                header = pdo.userHeader;
            }


            // Built-in banners use fixed file names with the space written as %20. A custom image
            // header uses userHeaderImage as the whole path, while a custom text header looks for
            // that name inside theme/Banners/. Any other header value yields an empty image path.
            switch (header)
            {
                case PosterDisplayHeader.PDComingSoon:
                    headerimg = "theme/Banners/"+"Coming%20Soon.png";
                    break;
                case PosterDisplayHeader.PDNowRunning:
                    headerimg = "theme/Banners/" + "Now%20Playing.png";
                    break;
                case PosterDisplayHeader.PDWelcome:
                    headerimg = "theme/Banners/" + "Welcome.png";
                    break;
                case PosterDisplayHeader.PDFeaturing:
                    headerimg = "theme/Banners/" + "Featuring.png";
                    break;
                case PosterDisplayHeader.PDCustomImage:
                    headerimg = pdo.userHeaderImage;
                    break;
                case PosterDisplayHeader.PDCustomText:
                    headerimg = "theme/Banners/" + pdo.userHeaderImage;
                    break;


                default:
                    headerimg = "";
                    break;
            }

            //create extra layout options
            string rotation = "setRotation(" + viewConfig.rotation + ");";
            // Rotation and size are emitted as JavaScript calls for {additionaljs}. Width is
            // always set, while height is set only when it is not "0": width 'auto' with height
            // 600 gives "setWidth('auto');setHeight(600);".
            string sizing = "setWidth(" + width + ");";
            if (height != "0")
            {
                sizing = sizing + "setHeight(" + height + ");";
            }
            string additionaljs = "";


            string hideelements = "";
            string regstatus = "";
            // Maps the license state to the red notice text shown in the page. A full license
            // gives an empty notice, and any state not listed here also leaves it empty.
            switch (controller.license.Status)
            {
                case LicenseStatus.NotRegistered:

                    regstatus = " Trial Version";
                    break;
                case LicenseStatus.Full:

                    regstatus = "";
                    break;
                case LicenseStatus.Expired:
                    regstatus = "Registration Has Expired";
                    break;
                case LicenseStatus.Error:
                    regstatus = "Not Registered";
                    break;
                case LicenseStatus.Initializing:
                    regstatus = "Not Registered";
                    break;
                case LicenseStatus.Trial:
                    regstatus = "Not Registered";
                    break;
            }
            // Collects a double-quoted CSS selector for each visual option that is turned off.
            // showrating hides both the star and RT panels, and showstartendtimes hides both the
            // start and end time elements.
            List<string> hideElements = new List<string>();
            if (!viewConfig.visualoptions.showaspect) hideElements.Add("\"#aspectIMG\"");
            if (!viewConfig.visualoptions.showaudio) hideElements.Add("\"#audioIMG\"");
            if (!viewConfig.visualoptions.showclock) hideElements.Add("\"#statustext\"");
            if (!viewConfig.visualoptions.showheader) hideElements.Add("\"#headerIMG\"");
            if (!viewConfig.visualoptions.showmpaa) hideElements.Add("\"#mpaaIMG\"");
            if (!viewConfig.visualoptions.showplaybackprogress) hideElements.Add("\"#progresscontainer\"");
            if (!viewConfig.visualoptions.showpluginstatus) hideElements.Add("\"#connectiontext\"");
            if (!viewConfig.visualoptions.showrating) hideElements.Add("\"#starpanel\"");
            if (!viewConfig.visualoptions.showrating) hideElements.Add("\"#rtpanel\"");
            if (!viewConfig.visualoptions.showresolution) hideElements.Add("\"#resoutionIMG\"");
            if (!viewConfig.visualoptions.showstartendtimes) hideElements.Add("\"#starttime\"");
            if (!viewConfig.visualoptions.showstartendtimes) hideElements.Add("\"#endtime\"");
            if (!viewConfig.visualoptions.showstudio) hideElements.Add("\"#studioIMG\"");
            if (!viewConfig.visualoptions.showtagline) hideElements.Add("\"#taglinef\"");
            if (!viewConfig.visualoptions.showtrailericon) hideElements.Add("\"#trailerIMG\"");
            // Joins the selectors into a JavaScript array argument with commas only between items.
            // Two hidden items give hidelements(["#aspectIMG","#audioIMG"]); none gives
            // hidelements([]);.
            hideelements = "hidelements([";
            int elementscount = hideElements.Count;
            for (int i = 0; i < elementscount; i++)
            {
                hideelements += hideElements[i];
                if (i < elementscount - 1)
                    hideelements += ",";
            }
            hideelements += "]);";
            // Writes the license notice into the element with id rtext through innerHTML, wrapped
            // in a red font tag.
            additionaljs = additionaljs + "document.getElementById(\"rtext\").innerHTML=   \"<font color='red' style='font-family:Garamond;font-size:16px;margin:0;padding:0;align:center'>" + regstatus + "</font>\";";
            //apply effects
            string fonttext = "setTaglineFont('" + Settings.Default.textFont + "','" + Settings.Default.TextColorHex + "');";
            // Together with the tagline call above, passes the configured font names and colours
            // to the page as single-quoted JavaScript strings.
            string fontclock = "setClockFont('" + Settings.Default.timeClockFont + "','" + Settings.Default.timeClockColor + "');";
            string fontstatus = "setTimeTextFont('" + Settings.Default.timeTextFont + "','" + Settings.Default.timeTextColor + "');";

            // The concatenation order is rotation, sizing, fonts, license notice and hide list.
            // The whole string replaces {additionaljs}.
            string addunitJS = rotation + sizing + fonttext + fontclock + fontstatus + additionaljs + hideelements;

            // {header} receives the automatic header's enum name, not the user override chosen
            // above.
            outputhtml = outputhtml.Replace("{header}", pdo.header.ToString());
            outputhtml = outputhtml.Replace("{headerimage}", headerimg);
            outputhtml = outputhtml.Replace("{refreshsecs}", Settings.Default.upcomingPosterInterval.ToString());
            outputhtml = outputhtml.Replace("{audio}", audiopath + pdo.audioCodec + channels + ".png");
            outputhtml = outputhtml.Replace("{aspect}", aspectpath + pdo.aspectRatio + ".png");
            outputhtml = outputhtml.Replace("{studio}", studiopath + PosterUtilities.nfo_tools.MakeValidFileName(pdo.studio) + ".png");;
            // The vote average is halved for the star display, so a vote average of 8 gives 4.
            outputhtml = outputhtml.Replace("{star}", (pdo.TmdbVoteAverage / 2.0).ToString());
            outputhtml = outputhtml.Replace("{additionaljs}", addunitJS);
            // These replacements read the poster's thumbnail, background, banner and trailer
            // values. If any statement throws, the rest of the block is skipped and those tokens
            // stay in the page, while the replacements already done are kept.
            try
            {
                outputhtml = outputhtml.Replace("{resolution}", "theme/Logos/Resolution/" + pdo.resolution + ".png");
                // Artwork URLs point into a movies/ folder named from "imdbid-title" passed
                // through MakeValidFileName, with leading slashes trimmed from the stored path. Id
                // "tt1" with title "Up" and thumbnail "/poster.jpg" gives
                // movies/tt1-Up/poster.jpg, if MakeValidFileName leaves that name unchanged.
                outputhtml = outputhtml.Replace("{thumbnail}", "movies/" + PosterUtilities.nfo_tools.MakeValidFileName(pdo.imdbid + "-"+ pdo.title) + "/" + pdo.thumbnail.TrimStart(new char[] {'/'}));
                outputhtml = outputhtml.Replace("{background}", "movies/" + PosterUtilities.nfo_tools.MakeValidFileName(pdo.imdbid + "-" + pdo.title) + "/" + pdo.background.TrimStart(new char[] {'/'}));
                outputhtml = outputhtml.Replace("{mpaa}", mpaapath);
                outputhtml = outputhtml.Replace("{rtcritic}", pdo.RTcriticRating);
                outputhtml = outputhtml.Replace("{banner}", "movies/" + PosterUtilities.nfo_tools.MakeValidFileName(pdo.imdbid + "-" + pdo.title) + "/" + pdo.banner.TrimStart(new char[] {'/'}));

                // Only the file name part of trailerURL is kept, and spaces are then written as
                // %20 for use in a URL.
                String t = "movies/" + PosterUtilities.nfo_tools.MakeValidFileName(pdo.imdbid + "-" + pdo.title) + "/" + new FileInfo(pdo.trailerURL).Name;
                outputhtml = outputhtml.Replace("{trailer}", t.Replace(" ","%20"));
            }
            catch 
            {
              
            }

            context.Response.Status = HttpStatusCode.OK;
            // The page is encoded as UTF-8 and written in a single call after the status is set.
            byte[] bytes = Encoding.UTF8.GetBytes(outputhtml);

            context.Response.Body.Write(bytes, 0, bytes.Length);
            
            return ProcessingResult.Stop;


        }
        /// <summary>
        /// Renders the same poster data as handleNowPlaying but always into webviewl.html. It
        /// differs in four ways: it maps only the MPAA rating spellings, it puts a custom image
        /// header under theme/Banners/, it also fills {logoimage}, and it emits no hidelements
        /// call.
        /// </summary>
        ProcessingResult handleNowPlayingLandscape(HttpServer.RequestContext context)
        {
        
            displayConfig viewConfig = new displayConfig();
            // The landscape template is read before the arguments are parsed, so the display's
            // layout does not affect which template is used.
            string viewHTML = File.ReadAllText(System.Environment.CurrentDirectory + "\\Webserver\\webviewl.html");
            string displayid = "0";
            string width = "'auto'";
            string height = "0";
            // Same ?name(id,width,height) parsing and defaults as handleNowPlaying, including the
            // fallback when more than three arguments are given.
            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                Regex r = new Regex(@"\?(.+)\((.+)\)");
                Match m = r.Match(context.Request.Uri.OriginalString);
                if (m.Groups.Count == 3)
                {
                    string tp = m.Groups[1].Value;
                    string[] parameters = m.Groups[2].Value.Split(',');
                    if (parameters.Length == 1)
                        displayid = parameters[0];
                    else if (parameters.Length == 2)
                    {
                        displayid = parameters[0];
                        width = parameters[1];
                    }
                    else if (parameters.Length == 3)
                    {
                        displayid = parameters[0];
                        width = parameters[1];
                        height = parameters[2];
                    }
                    // Width and height reach JavaScript verbatim, so a value the pattern rejects
                    // reverts to its default.
                    if (!isSafeSizeValue(width)) width = "'auto'";
                    if (!isSafeSizeValue(height)) height = "0";
                }
            }



            PosterDisplayObject pdo = new PosterDisplayObject();

            viewConfig = new displayConfig();
            int id = Convert.ToInt32(displayid);


            // Runs synchronously on the UI thread. When several views share the id, the last one
            // found wins.
            Application.Current.Dispatcher.Invoke((Action)(() => {

                foreach (displayGroup group in controller.DisplayGroups)
                {
                    foreach (IMoviePosterView view in group.views)
                    {
                        if (view.getCurrentDisplayConfig().displayid == id)
                        {
                            viewConfig = view.getCurrentDisplayConfig();
                            pdo = view.getCurrentPoster();

                        }
                    }
                }
            }));

            pdo.applyDefaultFlags(Settings.Default.defaultResolutionFlag, Settings.Default.defaultAudioFlag, Settings.Default.defaultAspectFlag
            );
            string audiopath = "theme/Logos/Audio/";
            string studiopath = "theme/Logos/Studio/";
            string aspectpath = "theme/Logos/AspectRatio/";
            string mpaapath = "theme/Logos/MPAA/";
            
            string moviepath = @"\movies\";
            List<string> directories = Directory.GetDirectories(locations.movieCacheLocation, displayid + "*").ToList();
            if (directories!=null && directories.Count > 0)
            {
                moviepath += Path.GetFileName(directories[0]);
            }
            // Only MPAA-style ratings are mapped here. Game and TV ratings leave {mpaa} as the
            // bare folder path.
            switch (pdo.mpaaRating)
            {
                case "US:R":
                case "USA:R":
                case "RATED R":
                case "R":
                     mpaapath += "mpaa_r.png";
                    break;
                case "PG-13":
                    mpaapath += "mpaa_pg13.png";
                    break;
                case "US:G":
                case "USA:G":
                case "RATED G":
                case "G":
                    mpaapath += "mpaa_g.png";
                    break;
                case "PG":
                case "RATED PG":
                    mpaapath += "mpaa_pg.png";
                    break;
                case "NC-17":
                case "US:NC-17":
                case "USA:NC-17":
                case "RATED NC-17":
                    mpaapath += "mpaa_nc17.png";
                    break;
                case "NR":
                case "NOT YET RATED":
                case "NOT RATED":
                     mpaapath += "mpaa_nr.png";
                    break;
            }
            string outputhtml = viewHTML.Replace("{imdb}", displayid);
            outputhtml = outputhtml.Replace("{title}", WebUtility.HtmlEncode(pdo.title));
            outputhtml = outputhtml.Replace("{displayid}", displayid);
            outputhtml = outputhtml.Replace("{tagline}", pdo.tagline);
            string channels = "";
            if (pdo.audioChanels > 0) channels = pdo.audioChanels.ToString();
            string headerimg = "";
            PosterDisplayHeader header=new PosterDisplayHeader();
            if (pdo.userHeader == PosterDisplayHeader.PDNone)
            {
                header=pdo.header;
            }
            else
            {
                header= pdo.userHeader;
            }


            switch (header)
            {
                case PosterDisplayHeader.PDComingSoon:
                    headerimg = "theme/Banners/"+"Coming%20Soon.png";
                    break;
                case PosterDisplayHeader.PDNowRunning:
                    headerimg = "theme/Banners/" + "Now%20Playing.png";
                    break;
                case PosterDisplayHeader.PDWelcome:
                    headerimg = "theme/Banners/" + "Welcome.png";
                    break;
                case PosterDisplayHeader.PDFeaturing:
                    headerimg = "theme/Banners/" + "Featuring.png";
                    break;
                case PosterDisplayHeader.PDCustomImage:
                    // Unlike the portrait handler, a custom image header is also looked up inside
                    // theme/Banners/.
                    headerimg = "theme/Banners/" + pdo.userHeaderImage;
                    break;
                case PosterDisplayHeader.PDCustomText:
                    headerimg = "theme/Banners/" + pdo.userHeaderImage;
                    break;
               
                
                default:
                    headerimg = "";
                    break;
            }

            //create extra layout options
            string rotation = "setRotation(" + viewConfig.rotation + ");";
            string sizing = "setWidth(" + width + ");";
            if (height != "0")
            {
                sizing = sizing + "setHeight(" + height + ");";
            }
            string additionaljs = "";

           
            string regstatus = "";
            switch (controller.license.Status)
                {
                    case LicenseStatus.NotRegistered:

                        regstatus = " Trial Version";
                        break;
                    case LicenseStatus.Full:

                        regstatus = "";
                        break;
                    case LicenseStatus.Expired:
                        regstatus = "Registration Has Expired";
                        break;
                    case LicenseStatus.Error:
                        regstatus = "Not Registered";
                        break;
                    case LicenseStatus.Initializing:
                        regstatus = "Not Registered";
                        break;
                    case LicenseStatus.Trial:
                        regstatus = "Not Registered";
                        break;
                }
            
            
            additionaljs = additionaljs + "document.getElementById(\"rtext\").innerHTML=   \"<font color='red' style='font-family:Garamond;font-size:16px;margin:0;padding:0;align:center'>" + regstatus + "</font>\";";
            //apply effects
            string fonttext = "setTaglineFont('" + Settings.Default.textFont + "','" + Settings.Default.TextColorHex + "');";
            string fontclock = "setClockFont('" + Settings.Default.timeClockFont + "','" + Settings.Default.timeClockColor + "');";
            string fontstatus = "setTimeTextFont('" + Settings.Default.timeTextFont + "','" + Settings.Default.timeTextColor + "');";

            // The same script pieces as the portrait page, except that no hide list is appended.
            string addunitJS = rotation + sizing + fonttext + fontclock + fontstatus + additionaljs;

            outputhtml = outputhtml.Replace("{header}", pdo.header.ToString());
            outputhtml = outputhtml.Replace("{headerimage}", headerimg);
            outputhtml = outputhtml.Replace("{refreshsecs}", Settings.Default.upcomingPosterInterval.ToString());
            outputhtml = outputhtml.Replace("{audio}", audiopath + pdo.audioCodec + channels + ".png");
            outputhtml = outputhtml.Replace("{studio}", studiopath + PosterUtilities.nfo_tools.MakeValidFileName(pdo.studio) + ".png");;
            outputhtml = outputhtml.Replace("{aspect}", aspectpath + pdo.aspectRatio + ".png");
            outputhtml = outputhtml.Replace("{star}", (pdo.TmdbVoteAverage / 2.0).ToString());
            outputhtml = outputhtml.Replace("{additionaljs}", addunitJS);
            // A throw from any artwork value ends the block early and leaves the remaining tokens,
            // including {logoimage}, unreplaced.
            try
            {
                outputhtml = outputhtml.Replace("{resolution}", "theme/Logos/Resolution/" + pdo.resolution + ".png");
                outputhtml = outputhtml.Replace("{thumbnail}", "movies/" + PosterUtilities.nfo_tools.MakeValidFileName(pdo.imdbid + "-" + pdo.title) + "/" + pdo.thumbnail.TrimStart(new char[] {'/'}));
                outputhtml = outputhtml.Replace("{background}", "movies/" + PosterUtilities.nfo_tools.MakeValidFileName(pdo.imdbid + "-" + pdo.title) + "/" + pdo.background.TrimStart(new char[] {'/'}));
                // The logo image follows the same movies/"imdbid-title"/file path scheme as the
                // other artwork.
                outputhtml = outputhtml.Replace("{logoimage}", "movies/" + PosterUtilities.nfo_tools.MakeValidFileName(pdo.imdbid + "-" + pdo.title) + "/" + pdo.logo.TrimStart(new char[] {'/'}));
                outputhtml = outputhtml.Replace("{mpaa}", mpaapath);
                outputhtml = outputhtml.Replace("{rtcritic}", pdo.RTcriticRating);
                outputhtml = outputhtml.Replace("{banner}", "movies/" + PosterUtilities.nfo_tools.MakeValidFileName(pdo.imdbid + "-" + pdo.title) + "/" + pdo.banner.TrimStart(new char[] {'/'}));
                String t = "movies/" + PosterUtilities.nfo_tools.MakeValidFileName(pdo.imdbid + "-" + pdo.title) + "/" + new FileInfo(pdo.trailerURL).Name;
                outputhtml = outputhtml.Replace("{trailer}", t.Replace(" ", "%20"));
            }
            catch 
            {
              
            }

            context.Response.Status = HttpStatusCode.OK;
            byte[] bytes = Encoding.UTF8.GetBytes(outputhtml);

            context.Response.Body.Write(bytes, 0, bytes.Length);
            
            return ProcessingResult.Stop;


        }
        /// <summary>
        /// Renders a checkbox for every cached poster that is not blacklisted, checked when the
        /// poster's id is in the custom list named by the URL argument. Without an argument, the
        /// list named "test" is used. The list is read from &lt;listLocation&gt;/&lt;name&gt;.txt.
        /// </summary>
        private ProcessingResult handleCustomListEdit(HttpServer.RequestContext context)
        {
            string webpage = File.ReadAllText(System.Environment.CurrentDirectory + "\\Webserver\\customListEdit.html");

            List<PosterDisplayObject> data = PosterUtilities.nfo_tools.getPosterDisplayObjectsFromCache(false);

            string movielist = "";
            string listId = "test";
            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                Regex r = new Regex(@"\?(.+)\((.+)\)");
                Match m = r.Match(context.Request.Uri.OriginalString);
                if (m.Groups.Count == 3)
                {
                    string tp = m.Groups[1].Value;
                    // The argument is URL-decoded, so "My%20List" selects the file "My List.txt".
                    listId = WebUtility.UrlDecode(m.Groups[2].Value);
                  
                }
            }
            customList cList = new customList(Path.Combine(locations.listLocation, listId + ".txt"));
            List<String> list = new List<string>();
            // Collects the ids from the list so that each poster can be tested for membership with
            // a plain Contains.
            foreach (posterListObject i in cList.getCustomList())
            {
                list.Add(i.posterid);
            }

            // The blacklist is reloaded from disk on every request and stored in the shared
            // blackListedMovies field.
            blackListedMovies = new customList(locations.blacklistLocation);

            foreach (PosterDisplayObject pdo in data)
            {
                // Any exception while handling one poster drops just that poster from the page
                // without logging.
                try
                {
                    if (!blackListedMovies.contains(pdo.imdbid))
                    {
                        string posterthumb = pdo.thumbnail.TrimStart(new char[] { '/' });

                        string thumbpath = Path.Combine(locations.weblocation, posterthumb);
                        // When the web folder lacks a thumbnail, one is made from the cached
                        // poster image at exactly 120 by 120 pixels. A failure is logged and the
                        // entry is still rendered.
                        if (!File.Exists(thumbpath))
                        {
                            try
                            {
                                Image.FromFile(Environment.CurrentDirectory + @"\Cache\Movies\" + posterthumb).GetThumbnailImage(120, 120, () => false, IntPtr.Zero).Save(thumbpath);
                            }
                            catch (Exception e)
                            {
                                PosterController.LogWriter.WriteLine("Unable to save web thumb " + e.Message);
                            }
                        }
                        string ischecked = "";
                        if (list.Contains(pdo.imdbid)) ischecked = "checked";
                        // Each poster becomes a fieldset holding a checkbox whose id is the
                        // poster's id. The image uses black.jpg as its src and keeps the real
                        // thumbnail URL under /temp/ in data-original, together with the lazy
                        // class.
                        movielist = movielist + "<fieldset  title='" + WebUtility.HtmlEncode(pdo.title) + "' data-role='controlgroup'>\r\n";
                        movielist = movielist + "<li><input type='checkbox' id='" + pdo.imdbid + "' class='custom' " + ischecked + "/>\r\n";
                        movielist = movielist + "<label for='" + pdo.imdbid + "'> " + WebUtility.HtmlEncode(pdo.title) + " <img align= 'left' data-original=\"/temp/" + pdo.thumbnail + "\" src=\"black.jpg\" height=\"100\" class = \"lazy\"/></label>\r\n";
                        movielist += "</li></fieldset>\r\n";
                    }
                }
                catch { }
            }

            // {0} receives the generated list markup, and {listName} receives the encoded list
            // name.
            string output =webpage.Replace("{0}", movielist);
            output = output.Replace("{listName}", WebUtility.HtmlEncode(listId));


            context.Response.Status = HttpStatusCode.OK;
            byte[] bytes = Encoding.UTF8.GetBytes(output);

            context.Response.Body.Write(bytes, 0, bytes.Length);

            return ProcessingResult.Stop;

            
        }
        /// <summary>
        /// Renders every cached poster as a checkbox, checked when its id is on the blacklist. The
        /// blacklist is reloaded from disk first, and thumbnails are created on demand as in the
        /// custom list editor.
        /// </summary>
        private ProcessingResult handleBlacklistEdit(HttpServer.RequestContext context)
        {
            blackListedMovies = new customList(locations.blacklistLocation);
            string webpage = File.ReadAllText(System.Environment.CurrentDirectory + "\\Webserver\\blacklistEdit.html");

            List<PosterDisplayObject> data = PosterUtilities.nfo_tools.getPosterDisplayObjectsFromCache(false);

            string movielist = "";
            string listId = "test";
            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                Regex r = new Regex(@"\?(.+)\((.+)\)");
                Match m = r.Match(context.Request.Uri.OriginalString);
                if (m.Groups.Count == 3)
                {
                    string tp = m.Groups[1].Value;
                    // The list name is taken exactly as captured, without URL decoding.
                    listId = m.Groups[2].Value;

                }
            }

            // No poster is filtered out here, so that blacklisted entries can be shown and
            // unchecked.
            foreach (PosterDisplayObject pdo in data)
            {
                try
                {
                    string posterthumb = pdo.thumbnail.TrimStart(new char[] { '/' });

                    string thumbpath = Path.Combine(locations.weblocation, posterthumb);
                    if (!File.Exists(thumbpath))
                    {
                        try
                        {
                            Image.FromFile(Environment.CurrentDirectory + @"\Cache\Movies\" + posterthumb).GetThumbnailImage(120, 120, () => false, IntPtr.Zero).Save(thumbpath);
                        }
                        catch (Exception e)
                        {
                            PosterController.LogWriter.WriteLine("Unable to save web thumb " + e.Message);
                        }
                    }
                    string ischecked = "";
                    if (blackListedMovies.contains(pdo.imdbid)) ischecked = "checked";
                    movielist = movielist + "<fieldset  title='" + WebUtility.HtmlEncode(pdo.title) + "' data-role='controlgroup'>\r\n";
                    movielist = movielist + "<li><input type='checkbox' id='" + pdo.imdbid + "' class='custom' " + ischecked + "/>\r\n";
                    movielist = movielist + "<label for='" + pdo.imdbid + "'> " + WebUtility.HtmlEncode(pdo.title) + " <img align= 'left' data-original=\"/temp/" + pdo.thumbnail + "\" src=\"black.jpg\" height=\"100\" class = \"lazy\"/></label>\r\n";
                    movielist += "</li></fieldset>\r\n";
                }
                catch { }
            }

            string output = webpage.Replace("{0}", movielist);
            output = output.Replace("{listName}", listId);


            context.Response.Status = HttpStatusCode.OK;
            byte[] bytes = Encoding.UTF8.GetBytes(output);

            context.Response.Body.Write(bytes, 0, bytes.Length);

            return ProcessingResult.Stop;

            
        }
        /// <summary>
        /// Lists the stored showtimes, one item per showtime, each combining the cached poster's
        /// banner and title with the showtime text. The item id is the showtime's guid.
        /// </summary>
        private ProcessingResult handleShowtimes(HttpServer.RequestContext context)
        {
            string webpage = File.ReadAllText(System.Environment.CurrentDirectory + "\\Webserver\\showtimes.html");

            List<showtimeinstance> showtimelist= PosterUtilities.nfo_tools.getShowtimeData();

            string listItem = "";

            foreach (showtimeinstance data in showtimelist)
            {
                try
                {
                    // Looks up the poster for the showtime's id and saves its extra-art thumbnail
                    // before the item refers to its banner under /temp/. Any failure skips that
                    // showtime.
                    PosterDisplayObject pdo = PosterUtilities.nfo_tools.getPosterDisplayObjectFromCache(data.imdbid, false);
                    PosterUtilities.nfo_tools.saveExtraArtThumb(pdo);
                    listItem = listItem + "<li class=\"movie\"  id=\"" + data.showtimeguid + "\"  title='" + WebUtility.HtmlEncode(pdo.title) + "' text-align:\"right\" \"><a class=\"title\" href=\"#\"><img class=\"lazy\" data-original=\"/temp/" + pdo.banner + "\" src=\"black.jpg\" height=\"100\" /><div style=\"text-align:right\"> <h3>" + pdo.title + " </h3><p>" + data.showtimeData.ShowtimeText + "</p></div></a><a href='#' class='confirm_delete'>Options</a></li>";
                }
                catch { }
            }

            string output = webpage.Replace("{0}", listItem);


            context.Response.Status = HttpStatusCode.OK;
            byte[] bytes = Encoding.UTF8.GetBytes(output);

            context.Response.Body.Write(bytes, 0, bytes.Length);

            return ProcessingResult.Stop;

            
        }
        /// <summary>
        /// Browses folders below the user poster location. Folder entries are listed first, then
        /// image files with thumbnails keyed by CalculateMD5Hash. The page's pause selector
        /// reflects the paused setting.
        /// </summary>
        private ProcessingResult handleUserPosters(HttpServer.RequestContext context)
        {
            string webpage = File.ReadAllText(System.Environment.CurrentDirectory + "\\Webserver\\userPosters.html");

            string searchFolder = "";
            string loc = PosterUtilities.nfo_tools.getUserPosterLocation();
            string itemlist = "";
            if (context.Request.Uri.OriginalString.Contains("?"))
            {
                Regex r = new Regex(@"\?(.+)\((.+)\)");
                Match m = r.Match(context.Request.Uri.OriginalString);
                if (m.Groups.Count == 3)
                {
                    string tp = m.Groups[1].Value;
                    searchFolder = m.Groups[2].Value;
                    // Only %5C and %20 are decoded, so "C:%5CPosters%5CA%20B" becomes
                    // "C:\Posters\A B". Other escapes stay as they are.
                    searchFolder = searchFolder.Replace("%5C", "\\");
                    searchFolder = searchFolder.Replace("%20", " ");
                    // A requested folder outside the base location is ignored, and the listing
                    // stays at the base.
                    if (isInsideFolder(searchFolder, loc))
                    {
                        string parent = Directory.GetParent(searchFolder).ToString().TrimEnd(new char[] { '\\' });
                        string subDir = loc.TrimEnd(new char[] { '\\' });
                        // A ".." entry pointing to the parent is added only when the requested
                        // folder contains the trimmed base path and is not equal to it. At the
                        // base itself no parent link appears.
                        if (searchFolder.Contains(subDir)&& searchFolder !=subDir)
                        {
                            try
                            {
                               
                                itemlist = itemlist + "<li class=\"folder\"  id=\"" + parent + "\"  title=\"" + parent + "\"><a class=\"titlef\" href=\"#\"><img class=\"lazy\" data-original=\"folder_icon.png\" src=\"black.jpg\" height=\"100\" /> <h3> ..  </h3></a></li>";
                            }
                            catch { }
                        }
                        // From here on the listings below use the requested folder instead of the
                        // base.
                        loc = searchFolder;
                    }

                }
            }

            List<string> rootLst = PosterUtilities.nfo_tools.getUserPosters(loc);
            List<string> subres = PosterUtilities.nfo_tools.getSubFolders(loc);

            // Each folder item carries its full path as id and title, which the page can send back
            // as the next ?name(folder) argument.
            foreach (string x in subres)
            {
                try
                {
                    DirectoryInfo directoryInfo = new DirectoryInfo(x);
                    string directoryName = directoryInfo.Name;

                    

                                itemlist = itemlist + "<li class=\"folder\"  id=\"" + x + "\"  title=\"" + x + "\"><a class=\"titlef\" href=\"#\"><img class=\"lazy\" data-original=\"folder_icon.png\" src=\"black.jpg\" height=\"100\" /> <h3>" + directoryName + " </h3></a></li>";
                                
                }
                catch { }
            }

            //then files
            foreach (string x in rootLst)
            {
                try
                {
                    FileInfo fileInfo = new FileInfo(x);
                    string filename = fileInfo.Name;
                    //get hash key for thumbnail
                    string md5key = PosterUtilities.nfo_tools.CalculateMD5Hash(x);

                    // Makes sure the thumbnail for this key exists before the item refers to it.
                    // Any exception here skips the file.
                    PosterUtilities.nfo_tools.saveUserThumb(x, md5key, false);
                    
                    itemlist = itemlist + "<li class=\"userPoster\"  id=\"" + x + "\"  title=\"" + md5key + "\"><a class=\"title\" href=\"#\"><img class=\"lazy\" data-original=\"/temp/" + md5key + ".jpg\" src=\"black.jpg\" height=\"100\" /> <h3>" + filename + " </h3></a></li>";
                }
                catch { }
            }

           

           
            
            string output =webpage.Replace("{0}", itemlist);

            string on = "";
            string off = "";
            // Exactly one of the two options is marked selected, according to the paused setting.
            if(Settings.Default.paused)
                on="selected='selected'";
            else
                off = "selected='selected'";
            output = output.Replace("{pauseOff}", off);
            output = output.Replace("{pauseOn}",on);
            

            context.Response.Status = HttpStatusCode.OK;
            byte[] bytes = Encoding.UTF8.GetBytes(output);

            context.Response.Body.Write(bytes, 0, bytes.Length);

            return ProcessingResult.Stop;

            
        }
        /// <summary>
        /// Accepts either a single-quoted run of letters, digits, dots and percent signs (which may
        /// be empty) or an unquoted, non-empty run of the same characters. "'auto'", "'50%'", "600"
        /// and "auto" pass. "60px;" and "'a b'" fail because of the semicolon and the space.
        /// </summary>
        private static bool isSafeSizeValue(string value)
        {
            return Regex.IsMatch(value, @"^('[A-Za-z0-9.%]*'|[A-Za-z0-9.%]+)$");
        }
        /// <summary>
        /// Checks whether a path lies inside a base folder, or is the base folder itself. An empty
        /// or null base means the current directory.
        /// </summary>
        private static bool isInsideFolder(string path, string baseFolder)
        {
            try
            {
                // Relative paths are resolved against the current directory, and "." and ".."
                // segments are collapsed, so "C:\Posters\..\Other" is compared as "C:\Other".
                string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
                string fullPath = Path.GetFullPath(path);
                // The trailing separators keep siblings with a common prefix apart. "C:\Posters2\"
                // does not start with "C:\Posters\", while the base itself matches as
                // "C:\Posters\".
                if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString())) basePath += Path.DirectorySeparatorChar;
                if (!fullPath.EndsWith(Path.DirectorySeparatorChar.ToString())) fullPath += Path.DirectorySeparatorChar;
                // The comparison ignores case.
                return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                // Any exception from path resolution, such as invalid characters or a null path,
                // is treated as outside the base.
                return false;
            }
        }
    }
}
