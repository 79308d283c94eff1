/*
 * Keeps a local yt-dlp executable and an FFmpeg Windows build up to date from GitHub releases. The
 * updater asks Octokit for the first release of a repository, finds the asset with a fixed file
 * name, and copies its metadata into a releasedownload. That record is compared by asset id with
 * one read back from a local version.xml to decide whether an update is needed. downloadRelease
 * fetches the asset into a temporary file beside the target, moves it into place, and unpacks zip
 * archives so that their executables sit directly in the target folder.
 */
using Octokit;
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Xml;

namespace ytdlUpdater
{
    /// <summary>
    /// Plain record of one release asset; it is filled either from a GitHub asset or from
    /// version.xml, and unset fields keep their defaults (null strings, zero numbers).
    /// </summary>
    public class releasedownload
    {
        public string DownloadUrl;
        public string Datatype;
        public string Name;
        public string ReleaseName;
        public int size;
        public int id;
        public string nodeid;

        public releasedownload()
        {
                
        }
    }


    /// <summary>
    /// Holds one GitHub client for all lookups, and the install root passed to the constructor.
    /// </summary>
    public class YtdlUpdater
    {
        string MostRecentTag;
        string Rootpath = "";

        private string username = "username";
        private string password = "password";
        private string oAuthToken = "password";
        private bool usebasicAuth = false;
        private bool useOAuthToken = false;

        private GitHubClient client;
        
        
        /// <summary>
        /// Credentials are attached only when the matching flag field is true; both flags start
        /// false, so requests go out unauthenticated unless those fields are changed.
        /// </summary>
        public YtdlUpdater(string rootpath)
        {

            Rootpath = rootpath;

            var ProductHeaderValue = new ProductHeaderValue("MoviePoster");
            client = new GitHubClient(ProductHeaderValue);

            if (usebasicAuth)
            {
                var basicAuth = new Credentials(username, password); // NOTE: not real credentials
                client.Credentials = basicAuth;
            }

            if (useOAuthToken)
            {
                var tokenAuth = new Credentials(oAuthToken);
                client.Credentials = tokenAuth;
            }

        }

       

        /// <summary>
        /// Any difference in asset id counts as an update, whichever id is larger; with no
        /// version.xml the local id stays 0, so a remote id of 123 gives true. The result is never
        /// null despite the nullable type.
        /// </summary>
        public bool? isYTDLUpdateAvailable(releasedownload rd, releasedownload ra)
        {
            bool? isUpdateAvailable = false;

            if (ra.id == rd.id)
            {
                isUpdateAvailable = false;
            }
            else
            {
                isUpdateAvailable = true;
            }

            return isUpdateAvailable;
        }

        /// <summary>
        /// Same id comparison as the yt-dlp check; it is kept separate even though the logic is
        /// identical.
        /// </summary>
        public bool? isFFMPEGUpdateAvailable(releasedownload rd, releasedownload ra)
        {
            bool? isUpdateAvailable = false;

            if (ra.id == rd.id)
            {
                isUpdateAvailable = false;
            }
            else
            {
                isUpdateAvailable = true;
            }

            return isUpdateAvailable;
        }

        public Release getLatestRelease(string owner, String projectName)
        {

            // Blocks on the async call through Result and takes the first entry of the returned
            // list; an empty list or a failed request throws here.
            var releases = client.Repository.Release.GetAll(owner, projectName).Result[0];
            
            Console.WriteLine("The latest release is tagged at {0} and is named {1}", releases.TagName, releases.Name);

            return releases;
        }

        public string getYTDLDownloadLink()
        {
            var releases = getLatestRelease("yt-dlp", "yt-dlp");
            var assets = releases.Assets;
            String url = "";
            String downloadFileName = "yt-dlp.exe";
            // Every asset is logged; if more than one asset has the wanted name the last one wins,
            // and if none match the empty string is returned.
            foreach (var releaseAsset in assets)
            {
                Console.WriteLine($"{releaseAsset.ContentType}  {releaseAsset.Name} {releaseAsset.Id} {releaseAsset.Size} {releaseAsset.UpdatedAt} {releaseAsset.Url} {releaseAsset.BrowserDownloadUrl}");
                // check release matches the yt-dlp windows build

                if(releaseAsset.Name== downloadFileName )
                {
                    url = releaseAsset.BrowserDownloadUrl;
                }
            }

            return url;
        }

        /// <summary>
        /// Same search as the yt-dlp link, against the FFmpeg builds repository and its win64 GPL
        /// zip name.
        /// </summary>
        public string getFFMPEGDownloadLink()
        {
            var releases = getLatestRelease("yt-dlp", "FFmpeg-Builds");
            var assets = releases.Assets;
            String url = "";
            String downloadFileName = "ffmpeg-master-latest-win64-gpl.zip";
            foreach (var releaseAsset in assets)
            {
                Console.WriteLine($"{releaseAsset.ContentType}  {releaseAsset.Name} {releaseAsset.Id} {releaseAsset.Size} {releaseAsset.UpdatedAt} {releaseAsset.Url} {releaseAsset.BrowserDownloadUrl}");
                // check release matches or for an ffmpeg static windows x64 build

                if (releaseAsset.Name == downloadFileName)
                {
                    url = releaseAsset.BrowserDownloadUrl;
                }
            }

            return url;
        }

        public void updateFileVersionInfo(string ytdlLocation, releasedownload rd)
        {

            string filename_VersionXml = @"version.xml";
            string resultpath = Path.Combine(ytdlLocation, filename_VersionXml);

            // XmlWriter.Create replaces any existing version.xml, so only the last recorded asset
            // is kept.
            using (XmlWriter writer = XmlWriter.Create(resultpath))
            {
                writer.WriteStartElement("version");
                writer.WriteElementString("datatype", rd.Datatype);
                // The release label goes into a child element also named version, nested inside
                // the version root; the reader looks it up by the path /version/version.
                writer.WriteElementString("version", rd.ReleaseName);
                writer.WriteElementString("name", rd.Name);
                writer.WriteElementString("size", rd.size.ToString());
                writer.WriteElementString("url", rd.DownloadUrl);
                writer.WriteElementString("id", rd.id.ToString());
                // nodeid must be non-null here, which holds only when the record came from a
                // matched asset; the reader never restores nodeid, so a record loaded from this
                // file cannot be written back unchanged.
                writer.WriteElementString("nodeid", rd.nodeid.ToString());
                writer.WriteEndElement();

                writer.Flush();
            }
        }


        public releasedownload getFFMPEGReleaseAsset()
        {
            var releases = getLatestRelease("yt-dlp", "FFmpeg-Builds");
            var assets = releases.Assets;
            // If no asset matches, this default record is returned with id 0, so the update check
            // treats it as differing from any stored non-zero id.
            releasedownload rd = new releasedownload();
            String downloadFileName = "ffmpeg-master-latest-win64-gpl.zip";
            ReleaseAsset updatefile = new ReleaseAsset();
            foreach (var releaseAsset in assets)
            {
                Console.WriteLine($"{releaseAsset.ContentType}  {releaseAsset.Name} {releaseAsset.Id} {releaseAsset.Size} {releaseAsset.UpdatedAt} {releaseAsset.Url} {releaseAsset.BrowserDownloadUrl}");
                // check release matches or for an ffmpeg static windows x64 build

                if (releaseAsset.Name == downloadFileName)
                {
                    rd.Datatype = releaseAsset.ContentType;
                    rd.DownloadUrl = releaseAsset.BrowserDownloadUrl;
                    rd.Name = releaseAsset.Name;
                    // Label is the asset's optional display label, not the release tag, so
                    // ReleaseName may be empty.
                    rd.ReleaseName = releaseAsset.Label;
                    rd.size = releaseAsset.Size;
                    rd.id = releaseAsset.Id;
                    rd.nodeid = releaseAsset.NodeId;

                
                }

            }
            return rd;
        }

        /// <summary>
        /// Reads version.xml from the given folder whatever tool it belongs to; a missing file
        /// yields an all-default record, and a file that is not valid XML makes Load throw before
        /// any try block.
        /// </summary>
        public releasedownload getYTDLFileVersionInfo(string ytdlLocation)
        {
            string filename_VersionXml = @"version.xml";
            string resultpath = @"";
            resultpath = Path.Combine(ytdlLocation, filename_VersionXml);
            
            releasedownload rd = new releasedownload();

            if (File.Exists(resultpath))
            {
                XmlDocument doc= new XmlDocument();
                doc.Load(resultpath);

                try
                {
                    // Each field has its own try so that a missing element (SelectSingleNode
                    // returns null) or an unparsable number leaves only that field at its default
                    // while the rest still load.
                    try
                    {
                        rd.Datatype = doc.DocumentElement.SelectSingleNode("/version/datatype").InnerText;
                    }
                    catch
                    {

                    }

                    try
                    {
                        rd.Name = doc.DocumentElement.SelectSingleNode("/version/name").InnerText;
                    }
                    catch
                    {

                    }
                    try
                    {
                        rd.size = Convert.ToInt32(doc.DocumentElement.SelectSingleNode("/version/size").InnerText);
                    }
                    catch
                    {

                    }

                    try
                    {
                        rd.id = Convert.ToInt32(doc.DocumentElement.SelectSingleNode("/version/id").InnerText);
                    }
                    catch
                    {

                    }
                    try
                    {
                        rd.DownloadUrl = doc.DocumentElement.SelectSingleNode("/version/url").InnerText;
                    }
                    catch
                    {

                    }
                    try
                    {
                        rd.ReleaseName = doc.DocumentElement.SelectSingleNode("/version/version").InnerText;
                    }
                    catch
                    {

                    }
                   

                }
                catch
                {

                }
            }

            return rd;

        }

        /// <summary>
        /// Mirrors the FFmpeg asset lookup for yt-dlp.exe; an unmatched search again leaves id at
        /// 0.
        /// </summary>
        public releasedownload getYTDLReleaseAsset()
        {
            var releases = getLatestRelease("yt-dlp", "yt-dlp");
            var assets = releases.Assets;
            releasedownload rd = new releasedownload();
            String downloadFileName = "yt-dlp.exe";
            ReleaseAsset updatefile = new ReleaseAsset();
            foreach (var releaseAsset in assets)
            {
                Console.WriteLine($"{releaseAsset.ContentType}  {releaseAsset.Name} {releaseAsset.Id} {releaseAsset.Size} {releaseAsset.UpdatedAt} {releaseAsset.Url} {releaseAsset.BrowserDownloadUrl}");
                // check release matches the yt-dlp windows build

                if (releaseAsset.Name == downloadFileName)
                {
                    rd.Datatype = releaseAsset.ContentType;
                    rd.DownloadUrl = releaseAsset.BrowserDownloadUrl;
                    rd.Name = releaseAsset.Name;
                    rd.ReleaseName = releaseAsset.Label;
                    rd.size = releaseAsset.Size;
                    rd.id = releaseAsset.Id;
                    rd.nodeid = releaseAsset.NodeId;

                  
                }

            }

            return rd;
        }

        /// <summary>
        /// Returns true only when a download and its move or replace both finished; extraction
        /// failures do not change the result.
        /// </summary>
        public bool downloadRelease(releasedownload asset, string destinationPath, string destinationFileName, bool overwrite)
        {
            bool isSuccessful = false;

            // generate a random temp file name for the download
            string TempFileName = "";
            // Downloading to a GUID-named .tmp file in the target folder means a partial download
            // never appears under the final name.
            TempFileName = Guid.NewGuid().ToString() + ".tmp";
            string resultpath = "";
            resultpath = Path.Combine(destinationPath, TempFileName);

            string endResult = "";
            endResult = Path.Combine(destinationPath, destinationFileName);


            // A failure to create the folder is only logged; the download that follows then fails
            // and is logged as a save error.
            if (Directory.Exists(destinationPath) == false)
            {
                try
                {
                    Directory.CreateDirectory(destinationPath);

                }
                catch
                {
                    Console.WriteLine("Error creating directory");
                }
            }

            // With no existing file the temp file is renamed into place; with an existing file and
            // overwrite false nothing is downloaded and false is returned.
            if (File.Exists(endResult) == false)
            {
                try
                {
                    WebClient web = new WebClient() { Headers = { { HttpRequestHeader.UserAgent, "MoviePoster" } } };

                        web.DownloadFile(asset.DownloadUrl, resultpath);
                    
                    //write to file

                    File.Move(resultpath, endResult);

                        isSuccessful = true;
                    web.Dispose();


                    
                    
                }
                catch
                {
                    Console.WriteLine("Error saving file");
                }
            }
            else if (File.Exists(endResult) == true && overwrite == true)
            {
                try
                {

                    WebClient web = new WebClient() { Headers = { { HttpRequestHeader.UserAgent, "MoviePoster" } } };

                        // File.Replace swaps the new file in and keeps the previous one as
                        // name.bak, so the old copy stays recoverable.
                        web.DownloadFile(asset.DownloadUrl, resultpath);
                        //write to file
                        File.Replace(resultpath, endResult, endResult + ".bak");

                        isSuccessful = true;
                    web.Dispose();

                }
                catch
                {
                    Console.WriteLine("Error saving file");
                }
            }

            // Extraction runs whenever the target name ends in .zip, even when nothing was
            // downloaded, so an existing archive is unpacked again; a missing archive makes
            // extractZip throw, which is caught and logged here.
            FileInfo fi = new FileInfo(endResult);
            if (fi.Extension == ".zip")
            {
                try
                {
                    extractZip(endResult);
                }
                catch
                {
                    Console.WriteLine("Error extracting zip file");
                }
            }
            

            return isSuccessful;

        }

        /// <summary>
        /// For a target folder tools and archive tools\ffmpeg.zip, the contents go to tools\Temp,
        /// an inner bin\ffmpeg.exe ends up as tools\ffmpeg.exe, and Temp is then deleted.
        /// </summary>
        private void extractZip(string zipPath)
        {
            // we should extract the zip file to the location it was downloaded to
            // then in that location, any EXE file should be copied to the parent directory for use with the application
            // lastly the Temp directory is removed.

            // wipe out the old temp file if it exists
            string destinationPath = Path.GetDirectoryName(zipPath);
            // The Temp folder is wiped first because ExtractToDirectory throws when a file it
            // would write already exists.
            string newtemppath = Path.Combine(destinationPath, "Temp");
            if (Directory.Exists(newtemppath) == true)
            {
                Directory.Delete(newtemppath, true);
                Console.WriteLine("Deleted");
            }


            // extract zip file to temp directory
            if (File.Exists(zipPath) == true)
            {
                ZipFile.ExtractToDirectory(zipPath, newtemppath);
            }

            // look for any EXE files that were in the zip file
            string[] exeFiles = Directory.GetFiles(newtemppath, "*.exe", SearchOption.AllDirectories);

            // if any exe files were found in the zip file, we will move each found exe file to the destination path for use with the app
            if (exeFiles.Length != 0)
            {

                // Executables are flattened into the target folder, so two with the same file name
                // in different subfolders overwrite each other and the later one in the search
                // order remains.
                for (int i = 0; i < exeFiles.Length; ++i)
                {
                    string moveto = Path.Combine(destinationPath, Path.GetFileName(exeFiles[i]));
                    // File.Move does not overwrite, so an existing copy is deleted first.
                    if (File.Exists(moveto) == true)
                    {
                        File.Delete(moveto);
                    }
                    File.Move(exeFiles[i], moveto);

                }
            }
            
            //remove the temp directory
            if (Directory.Exists(newtemppath) == true)
            {
                Directory.Delete(newtemppath, true);
            }


            //we can search for any temp download files left in the destination path and delete them if they still exist.  This is a fall safe
            string[] zipFiles = Directory.GetFiles(destinationPath, "*.tmp", SearchOption.AllDirectories);

            // The leftover .tmp cleanup runs only when at least one executable was found; it
            // searches all subfolders of the target folder, and files that cannot be deleted are
            // skipped silently.
            if (exeFiles.Length != 0)
            {

                for (int i = 0; i < zipFiles.Length; ++i)
                {
                    if (File.Exists(zipFiles[i]) == true)
                    {
                        try
                        {
                            File.Delete(zipFiles[i]);
                        }
                        catch
                        {
                              
                        }
                    }


                }
            }

        }
    }
   
}
