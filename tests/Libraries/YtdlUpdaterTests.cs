using System;
using System.IO;
using System.IO.Compression;
using ytdlUpdater;
using Xunit;

namespace Tests.Libraries
{
    public class YtdlUpdaterTests : IDisposable
    {
        readonly StandIn web = new StandIn();

        public void Dispose() => web.Dispose();

        /// <summary>
        /// Builds one release-asset JSON object whose asset API URL is derived from id. size is
        /// always 3, and the first test expects the stored record to read back "3".
        /// </summary>
        static string Asset(int id, string name, string url) =>
            "{\"id\":" + id + ",\"node_id\":\"RA_" + id + "\",\"name\":\"" + name + "\",\"label\":\"\",\"content_type\":\"application/octet-stream\","
            + "\"size\":3,\"url\":\"https://api.github.com/assets/" + id + "\",\"browser_download_url\":\"" + url + "\",\"updated_at\":\"2025-01-01T00:00:00Z\"}";

        // The newest release comes first; Octokit reads every page, the updater takes the first.
        void Releases(string repo, string newest, string older) =>
            web.Answer("https://api.github.com/repos/yt-dlp/" + repo + "/releases", "[{\"tag_name\":\"2025.01.01\",\"name\":\"new\",\"assets\":["
                + newest + "]},{\"tag_name\":\"2024.01.01\",\"name\":\"old\",\"assets\":[" + older + "]}]");

        /// <summary>
        /// A fresh GUID-named path under the temp folder; nothing is created here.
        /// </summary>
        static string NewDir() => Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        [Fact]
        public void YTDL_update_downloads_the_newest_exe_once_and_records_it()
        {
            // Only the asset the updater should fetch is answered, so fetching id 11 or id 5 would
            // get a 404.
            int port = web.Answer("/dl/12/yt-dlp.exe", "new");
            Releases("yt-dlp", Asset(11, "yt-dlp", "http://127.0.0.1:" + port + "/dl/11/yt-dlp") + "," + Asset(12, "yt-dlp.exe", "http://127.0.0.1:" + port + "/dl/12/yt-dlp.exe"),
                Asset(5, "yt-dlp.exe", "http://127.0.0.1:" + port + "/dl/5/yt-dlp.exe"));
            string dir = NewDir();
            var u = new YtdlUpdater("yt-dlp");

            var rd = u.getYTDLReleaseAsset();
            // Of the newest release's two assets, id 12 (name ending in .exe) is expected over id
            // 11; the older release's id 5 must not be picked.
            Assert.Equal(12, rd.id);
            Assert.True(u.isYTDLUpdateAvailable(rd, u.getYTDLFileVersionInfo(dir)));
            Assert.True(u.downloadRelease(rd, dir, "yt-dlp.exe", true));
            // Writes the version record into dir, which getYTDLFileVersionInfo reads back below.
            u.updateFileVersionInfo(dir, rd);

            Assert.Equal("new", File.ReadAllText(Path.Combine(dir, "yt-dlp.exe")));
            var stored = u.getYTDLFileVersionInfo(dir);
            Assert.Equal(new[] { "yt-dlp.exe", rd.DownloadUrl, "3" }, new[] { stored.Name, stored.DownloadUrl, stored.size.ToString() });
            // Once the stored record matches the release asset, no update is reported.
            Assert.False(u.isYTDLUpdateAvailable(rd, stored));
        }

        [Fact]
        public void FFMPEG_update_unpacks_the_exes_of_the_newest_zip()
        {
            string src = NewDir(), zip = NewDir() + ".zip";
            Directory.CreateDirectory(Path.Combine(src, "bin"));
            File.WriteAllText(Path.Combine(src, "bin", "ffmpeg.exe"), "ffmpeg");
            File.WriteAllText(Path.Combine(src, "bin", "ffprobe.exe"), "ffprobe");
            File.WriteAllText(Path.Combine(src, "LICENSE.txt"), "licence");
            // The zip holds bin/ffmpeg.exe, bin/ffprobe.exe and LICENSE.txt, so the checks below
            // show the executables come out of a subfolder straight into dir.
            ZipFile.CreateFromDirectory(src, zip);
            string name = "ffmpeg-master-latest-win64-gpl.zip";
            // The zip is served as a byte[] answer, so StandIn sends its bytes without text
            // encoding.
            int port = web.Answer("/dl/22/" + name, File.ReadAllBytes(zip));
            Releases("FFmpeg-Builds", Asset(21, "ffmpeg-master-latest-linux64-gpl.tar.xz", "http://127.0.0.1:" + port + "/dl/21/x")
                + "," + Asset(22, name, "http://127.0.0.1:" + port + "/dl/22/" + name), Asset(6, name, "http://127.0.0.1:" + port + "/dl/6/" + name));
            string dir = NewDir();
            var u = new YtdlUpdater("yt-dlp");

            var rd = u.getFFMPEGReleaseAsset();
            // The linux tar.xz asset (id 21) and the older release's zip (id 6) must be passed
            // over for the newest win64 zip.
            Assert.Equal(22, rd.id);
            Assert.True(u.downloadRelease(rd, dir, name, true));

            Assert.Equal("ffmpeg", File.ReadAllText(Path.Combine(dir, "ffmpeg.exe")));
            Assert.Equal("ffprobe", File.ReadAllText(Path.Combine(dir, "ffprobe.exe")));
            // No Temp folder may be left in dir after unpacking.
            Assert.False(Directory.Exists(Path.Combine(dir, "Temp")));
        }
    }
}
