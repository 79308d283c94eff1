/*
 * Tests the trailer download path through the files the program reads and writes. The saved queue
 * XML is reloaded with only cached titles and one entry per title. nfo_tools.downloadtrailer is
 * driven by a shell script saved as ytdl/yt-dlp.exe, which fails any call for res:1080, so one
 * download shows the step down to the next format. The last test checks that no download starts
 * when the tool is absent.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MoviePoster;
using MoviePosterCommon;
using PosterUtilities;
using Xunit;

namespace Tests.MoviePoster
{
    // Trailer download to the cache: the queue kept in System\downloadQueue.xml (start() reloads it) and
    // nfo_tools.downloadtrailer, which runs ytdl\yt-dlp.exe (here a stand-in script that logs its
    // arguments) and steps down to the next lower format when no file appears.
    public class TrailerDownloadTests : EnvTest
    {
        /// <summary>
        /// Saves the title through updateNFO so it counts as cached: only cached titles survive a
        /// queue reload, and hasLocalTrailer looks them up.
        /// </summary>
        PosterDisplayObject title(string id, string name, string trailer = null)
        {
            var pdo = new PosterDisplayObject { imdbid = id, title = name, trailerURL = trailer };
            nfo_tools.updateNFO(pdo);
            return pdo;
        }

        [Fact]
        public void QueueIsSavedAndReloadedWithCachedTitlesOnly()
        {
            string queue = locations.downloadQueueLocation;
            PosterDisplayObject alien = title("tt0078748", "Alien", "https://youtu.be/LjLamj-b0I8"), aliens = title("tt0090605", "Aliens");
            TrailerDownloader.addToSavedDownloadQueue(queue, alien);
            TrailerDownloader.addToSavedDownloadQueue(queue, aliens);
            // This title is never cached, so the reload below leaves it out.
            TrailerDownloader.addToSavedDownloadQueue(queue, new PosterDisplayObject { imdbid = "tt0000001", title = "Not cached" });
            // Adding the same title a second time still reloads as a single entry.
            TrailerDownloader.addToSavedDownloadQueue(queue, alien);

            var reloaded = TrailerDownloader.getSavedDownloadQueue(queue);
            // Aliens has no trailer URL, so the null concatenates as empty and its string ends in
            // a space.
            Assert.Equal(new[] { "tt0078748 Alien https://youtu.be/LjLamj-b0I8", "tt0090605 Aliens " },
                reloaded.Select(p => p.imdbid + " " + p.title + " " + p.trailerURL));

            TrailerDownloader.removeFromSavedDownloadQueue(queue, alien);
            Assert.Equal("tt0090605", TrailerDownloader.getSavedDownloadQueue(queue).Single().imdbid);
            // Two <Movie entries remain in the file, so the uncached title is still saved even
            // though reloads skip it.
            Assert.Equal(2, File.ReadAllText(queue).Split(new[] { "<Movie " }, 0).Length - 1);
        }

        [Fact]
        public void TrailerIsFetchedWithYtDlpFallingBackToALowerFormat()
        {
            Directory.CreateDirectory(locations.ytdlLocation);
            string tool = Path.Combine(locations.ytdlLocation, "yt-dlp.exe"), log = Path.Combine(locations.ytdlLocation, "calls.txt");
            // On --get-filename the script prints the -o template with id, resolution and
            // extension filled in, and logs nothing. Any other call logs its arguments and an END
            // line, writes 20000 lines to stderr, then exits 1 for res:1080 or creates the named
            // file.
            File.WriteAllText(tool, "#!/bin/sh\n"
                + "f=$(printf '%s' \"$2\" | sed 's/%(id)s/LjLamj/; s/%(resolution)s/1280x720/; s/%(ext)s/mp4/')\n"
                + "case \"$*\" in *--get-filename*) echo \"$f\"; exit 0;; esac\n"
                + "printf '%s\\n' \"$@\" END >> \"" + log + "\"\n"
                + "yes 'WARNING: retrying' | head -n 20000 >&2\n"
                + "case \"$*\" in *res:1080*) exit 1;; esac\n"
                + "touch \"$f\"\n");
            Process.Start("chmod", "+x \"" + tool + "\"").WaitForExit();
            Settings["DownloadTrailersToCache"] = true;
            Settings["cookieFilePath"] = "/tmp/cookies.txt";
            var messages = new FixedSizedQueue<statusMessage>(15);

            var fmt = (YouTubeFmt)Call("YouTubeFormats", "getFormatFromCode", 41080);
            PosterDisplayObject alien = title("tt0078748", "Alien", "LjLamj-b0I8");
            Assert.True(Task.Run(() => nfo_tools.downloadtrailer(messages, alien, fmt, "--no-mtime")).Wait(60000));   // it waits for the tool to exit

            // The lines of calls.txt are rejoined and cut at each END, giving one argument array
            // per logged call.
            string[][] calls = string.Join("\n", File.ReadAllLines(log)).Split(new[] { "END" }, 0).Where(c => c.Trim() != "").Select(c => c.Trim('\n').Split('\n')).ToArray();
            // Two calls: res:1080 exits 1 and leaves no file, then res:720 succeeds.
            Assert.Equal(2, calls.Length);
            string saveAs = Path.Combine(Movies, "tt0078748-Alien", "tt0078748-Alien-%(id)s-[%(resolution)s]-trailer.%(ext)s");
            Assert.Equal(new[] { "-o", saveAs, "-S", "res:1080", "--recode", "mp4", "--cookies", "/tmp/cookies.txt" }, calls[0].Take(8));
            // After the first eight arguments, index 1 is the progress template's own value, so it
            // is left out of the comparison.
            Assert.Equal(new[] { "--progress-template", "--no-mtime", "--", "http://www.youtube.com/v/LjLamj-b0I8" }, calls[0].Skip(8).Where((a, i) => i != 1));
            Assert.Equal("res:720", calls[1][3]);
            Assert.True(File.Exists(Path.Combine(Movies, "tt0078748-Alien", "tt0078748-Alien-LjLamj-[1280x720]-trailer.mp4")));
            Assert.True(nfo_tools.hasLocalTrailer("tt0078748"));
            Assert.Contains("\"trailersaved\"", messages.queue.Single().message);
        }

        [Fact]
        public void WithoutTheToolNoDownloadStarts()
        {
            // No ytdl folder is made in this test, so the call returns false instead of starting a
            // download.
            PosterController.mPlayerLocation = Root;
            var fmt = (YouTubeFmt)Call("YouTubeFormats", "getFormatFromCode", 41080);
            Assert.False(new TrailerDownloader().SaveYouTubeStream("http://www.youtube.com/v/LjLamj-b0I8", Path.Combine(Root, "trailer.mp4"), fmt, ""));
        }
    }
}
