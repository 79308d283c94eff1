/*
 * Keeps a queue of trailers to download in an XML file and runs yt-dlp or youtube-dl to fetch
 * them. Each static queue method loads the file, creating it if absent and starting again from an
 * empty Trailers root if it cannot be parsed, then reads or changes Movie elements keyed by their
 * id attribute. SaveYouTubeStream starts the tool without waiting, logs its output lines through
 * dl_OutputDataReceived, and lets Dl_Exited set isDownloadComplete when the process ends.
 * getOutputFilename runs the same command with --get-filename and waits for the name printed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.Win32;
using MoviePosterCommon;
using PosterUtilities;

namespace MoviePoster
{
    public class TrailerDownloader
    {
        List<Process> ytdlProcesses = new List<Process>();

        /// <summary>
        /// Starts false and is set only by Dl_Exited, whatever the tool's exit code; callers of
        /// SaveYouTubeStream read it to learn the tool has ended.
        /// </summary>
        public bool isDownloadComplete = false;

        public TrailerDownloader() { }

        #region Save Queues

        public static void addToSavedDownloadQueue(string fileLocation, PosterDisplayObject pdo)
        {
            if (!File.Exists(fileLocation))
                File.Create(fileLocation).Dispose();

            var doc = new XmlDocument();
            try
            {
                doc.Load(fileLocation);
            }
            catch (XmlException)
            {
                // An empty file, as File.Create leaves, or malformed XML makes Load throw; that
                // content is dropped and Save writes a declaration, a Trailers root and the new
                // entry.
                doc = new XmlDocument();
                XmlNode declaration = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
                doc.AppendChild(declaration);
                XmlElement root = doc.CreateElement("Trailers");
                doc.AppendChild(root);
            }
            catch
            {
            }

            // No check is made for an existing entry with the same id, so adding twice stores two
            // Movie elements.
            foreach (XmlNode node in doc.ChildNodes)
            {
                if (node.Name == "Trailers")
                {
                    // The shape written here, an id attribute with Title and TrailerURL children,
                    // is what getSavedDownloadQueue reads back.
                    var movie = doc.CreateElement("Movie");
                    movie.SetAttribute("id", pdo.imdbid);
                    node.AppendChild(movie);
                    movie.AppendChild(doc.CreateElement("Title")).InnerText = pdo.title;
                    movie.AppendChild(doc.CreateElement("TrailerURL")).InnerText = pdo.trailerURL;
                }
            }

            doc.Save(fileLocation);
        }

        public static void removeFromSavedDownloadQueue(string fileLocation, PosterDisplayObject pdo)
        {
            if (!File.Exists(fileLocation))
                File.Create(fileLocation).Dispose();

            var doc = new XmlDocument();
            try
            {
                doc.Load(fileLocation);
            }
            catch (XmlException)
            {
                doc = new XmlDocument();
                XmlNode declaration = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
                doc.AppendChild(declaration);
                XmlElement root = doc.CreateElement("Trailers");
                doc.AppendChild(root);
            }
            catch
            {
            }

            try
            {
                bool done = false;
                // Removes one match per pass and searches again after continue, so every Movie
                // with this id goes, not only the first.
                while (!done)
                {
                    // If the document has no root, DocumentElement is null and the throw skips
                    // Save, leaving the file unchanged.
                    var movie = doc.DocumentElement.ChildNodes.OfType<XmlElement>()
                        .FirstOrDefault(m => m.Name == "Movie" && m.HasAttribute("id") && m.GetAttribute("id") == pdo.imdbid);
                    if (movie != null)
                    {
                        foreach (XmlNode node in doc)
                        {
                            if (node.Name == "Trailers")
                                node.RemoveChild(movie);
                        }
                        continue;
                    }
                    done = true;
                }
                doc.Save(fileLocation);
            }
            catch
            {
            }
        }

        public static List<PosterDisplayObject> getSavedDownloadQueue(string fileLocation)
        {
            var queue = new List<PosterDisplayObject>();

            if (!File.Exists(fileLocation))
                File.Create(fileLocation).Dispose();

            var doc = new XmlDocument();
            try
            {
                doc.Load(fileLocation);
            }
            catch (XmlException)
            {
                doc = new XmlDocument();
                XmlNode declaration = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
                doc.AppendChild(declaration);
                XmlElement root = doc.CreateElement("Trailers");
                doc.AppendChild(root);
            }
            catch
            {
            }

            foreach (XmlNode node in doc)
            {
                if (node.Name == "Trailers")
                {
                    foreach (XmlNode movieNode in node)
                    {
                        var pdo = new PosterDisplayObject();
                        if (movieNode.Name == "Movie")
                        {
                            pdo.imdbid = movieNode.Attributes.GetNamedItem("id").Value;

                            foreach (XmlElement child in movieNode.ChildNodes)
                            {
                                if (child.Name == "Title")
                                    pdo.title = child.InnerText;
                                if (child.Name == "TrailerURL")
                                    pdo.trailerURL = child.InnerText;
                            }

                            // Entries are de-duplicated by title, not id: of two Movie elements
                            // both titled "Heat", only the first read is kept.
                            bool alreadyQueued = false;
                            for (int i = 0; queue.Count > 0 && i < queue.Count && !alreadyQueued; i++)
                            {
                                alreadyQueued = queue[i].title == pdo.title;
                            }

                            // An entry is returned only when nfo_tools.isCached accepts its id;
                            // others stay in the file but are left out of the list.
                            if (!alreadyQueued && nfo_tools.isCached(pdo.imdbid))
                                queue.Add(pdo);
                        }
                    }
                }
            }

            return queue;
        }

        /// <summary>
        /// Deletes every *.part file under path and its subfolders; a failure on one file is logged
        /// and the loop goes on, while an error listing the folder is ignored.
        /// </summary>
        public static void cleanPartFiles(string path)
        {
            try
            {
                foreach (var partFile in Directory.GetFiles(path, "*.part", SearchOption.AllDirectories).ToList())
                {
                    try
                    {
                        PosterController.LogWriter.WriteLine("Attempting to Remove Incomplete Trailer Download: " + partFile);
                        File.Delete(partFile);
                    }
                    catch
                    {
                        PosterController.LogWriter.WriteLine("Failed to Remove Incomplete Trailer Download: " + partFile);
                    }
                }
            }
            catch
            {
            }
        }

        #endregion


        #region  Downloading Methods  
        
        public bool SaveYouTubeStream(string streamPath, string saveAs, YouTubeFmt format, string extparam)
        {
            var saveProc = new Process();

            var startInfo = new ProcessStartInfo();
            var MPlayerPath = PosterController.mPlayerLocation;
            var YouTubeDLPath = locations.ytdlLocation;

            // Check for yt-dlp first, then fallback to youtube-dl
            string ytDlpExe = "yt-dlp.exe";
            string ytDlExe = "youtube-dl.exe";

            // Lookup order is yt-dlp then youtube-dl in the ytdl folder, then yt-dlp in the
            // MPlayer folder; the last branch is not checked, so if nothing exists Start throws
            // and the method returns false.
            if (File.Exists(Path.Combine(YouTubeDLPath, ytDlpExe)))
                startInfo.FileName = Path.Combine(YouTubeDLPath, ytDlpExe);
            else if (File.Exists(Path.Combine(YouTubeDLPath, ytDlExe)))
                startInfo.FileName = Path.Combine(YouTubeDLPath, ytDlExe);
            else if (File.Exists(Path.Combine(MPlayerPath, ytDlpExe)))
                startInfo.FileName = Path.Combine(MPlayerPath, ytDlpExe);
            else
                startInfo.FileName = Path.Combine(MPlayerPath, ytDlExe);

            // The command is -o template, format, cookies file, progress template, extparam, then
            // --, after which the URL cannot be read as an option even if it begins with a dash.
            var ytdlFormat = format.FormatString;

            // Use valid JSON snippet for progress template (quoted keys and values)
            var progressTemplate = @"--progress-template {""status"":"" %(progress.status)s"",""progressPercentage"":"" %(progress._percent_str)s"",""progressTotal"":"" %(progress._total_bytes_str)s""}";

            // added space after values since I kept getting a weird long string of numbers when downloading
            startInfo.Arguments = $"-o \"{EscapeArgument(saveAs)}\" {ytdlFormat}  --cookies \"{Properties.Settings.Default.cookieFilePath}\" {progressTemplate} {extparam} -- \"{EscapeArgument(streamPath)}\"";
            // UseShellExecute must be false for the stream redirections below to be allowed.
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardInput = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            startInfo.CreateNoWindow = true;

            saveProc.StartInfo = startInfo;
            // Without EnableRaisingEvents the Exited event would not be raised, so
            // isDownloadComplete would stay false.
            saveProc.EnableRaisingEvents = true;
            saveProc.OutputDataReceived += new DataReceivedEventHandler(dl_OutputDataReceived);
            saveProc.Exited += new System.EventHandler(Dl_Exited);

            try
            {
                    saveProc.Start();
                    // Must follow Start. It begins the async reads that raise OutputDataReceived,
                    // and drains stderr so the tool never blocks on a full pipe.
                    saveProc.BeginOutputReadLine();
                    saveProc.BeginErrorReadLine();

                }
                catch (Exception e)
                {
                    Console.WriteLine("Error opening stream - " + e.Message);
                    // If Start itself failed there is no process, so Kill throws and is ignored;
                    // otherwise it stops a process started before a later call threw.
                    try { saveProc.Kill(); } catch { }
                    return false;
                }
            
            // True only means the tool was launched; the download continues in the background
            // until Exited fires.
            return true;
        }


        public string getOutputFilename(string streamPath, string saveAs, YouTubeFmt format, string extparam)
        {
            var filename = "";
            var startInfo = new ProcessStartInfo();
            var MPlayerPath = PosterController.mPlayerLocation;
            var YouTubeDLPath = locations.ytdlLocation;

            string ytDlpExe = "yt-dlp.exe";
            string ytDlExe = "youtube-dl.exe";


            if (File.Exists(Path.Combine(YouTubeDLPath, ytDlpExe)))
                startInfo.FileName = Path.Combine(YouTubeDLPath, ytDlpExe);
            else if (File.Exists(Path.Combine(YouTubeDLPath, ytDlExe)))
                startInfo.FileName = Path.Combine(YouTubeDLPath, ytDlExe);
            else if (File.Exists(Path.Combine(MPlayerPath, ytDlpExe)))
                startInfo.FileName = Path.Combine(MPlayerPath, ytDlpExe);
            else
                startInfo.FileName = Path.Combine(MPlayerPath, ytDlExe);

            var ytdlFormat = format.FormatString;
            var progressTemplate = @"--progress-template {""status"":"" %(progress.status)s"",""progressPercentage"":"" %(progress._percent_str)s"",""progressTotal"":"" %(progress._total_bytes_str)s""}";

            // --get-filename makes the tool print the name built from the -o template instead of
            // downloading; the other options match SaveYouTubeStream so the name agrees with the
            // real download.
            startInfo.Arguments = $"-o \"{EscapeArgument(saveAs)}\" {ytdlFormat}  --cookies \"{Properties.Settings.Default.cookieFilePath}\" {progressTemplate} {extparam}" + " --get-filename" + $" -- \"{EscapeArgument(streamPath)}\"";
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardInput = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            startInfo.CreateNoWindow = true;

            using (Process proc = Process.Start(startInfo))
            {

                try
                {
                    var stdErrX = proc.StandardError.ReadToEndAsync().Result;
                    var stdoutX = proc.StandardOutput.ReadToEndAsync().Result;
                    // Strips tabs, CR and LF, so "Trailer.mp4\r\n" becomes "Trailer.mp4"; after an
                    // exception the empty string is returned.
                    filename = System.Text.RegularExpressions.Regex.Replace(stdoutX, @"\t|\n|\r", "");

                }
                catch (Exception e)
                {
                    Console.WriteLine("Error getting filename - " + e.Message);
                }

            }
            
            return filename;
        }


        /// <summary>
        /// Escapes a value placed inside double quotes under Windows argument rules: n backslashes
        /// before a quote become 2n+1 plus the quote, other runs are copied, and a trailing run is
        /// doubled so it cannot escape the closing quote. Example: C:\dir\ becomes C:\dir\\ and
        /// a\"b becomes a\\\"b; null gives "".
        /// </summary>
        private static string EscapeArgument(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value ?? "";

            var sb = new StringBuilder();
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (c == '"')
                {
                    sb.Append('\\', backslashes * 2 + 1);
                    sb.Append('"');
                }
                else
                {
                    sb.Append('\\', backslashes);
                    sb.Append(c);
                }
                backslashes = 0;
            }
            sb.Append('\\', backslashes * 2);
            return sb.ToString();
        }


        private void Dl_Exited(object sender, EventArgs e)
        {
            PosterController.LogWriter.WriteLine("YT-DL process Exited: "); // Process exited, no exitcode available
            isDownloadComplete = true;
        }


        // https://stackoverflow.com/questions/2624548/redirecting-exe-output-to-a-wpf-richtextbox-in-c-sharp/20477580#20477580
        private void dl_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {

            try
            {
                PosterController.LogWriter.WriteLine("YT-DL output: " + e.Data);

                // When stdout closes e.Data is null, so Contains throws and the empty catch
                // absorbs it; a completion match only logs and does not set isDownloadComplete.
                if ((e.Data.Contains("100.0%")) || (e.Data.Contains("has already been downloaded")))
                {
                    PosterController.LogWriter.WriteLine("file download completed.");
                }
            }
            catch(Exception Ex)
            {


            }


        }

        #endregion



    }
}
