/*
 * Exercises the poster cache kept on disk in the test environment's Movies folder: titles are
 * written with nfo_tools.updateNFO, then read back, listed, picked at random, deleted and purged.
 * The save helper is the shared setup and can backdate a title's .nfo so the purge sees its age.
 * The Settings values a test sets steer the purge limits.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using MoviePoster;
using MoviePosterCommon;
using PosterUtilities;
using Xunit;

namespace Tests.MoviePoster
{
    // The poster cache: Movies\<id>-<title>\<id>.nfo written by updateNFO (as /updatedetails.json does),
    // read by isCached / getPosterDisplayObjectFromCache, purged by nfo_tools.purgeCache (autoPurge).
    public class PosterCacheTests : EnvTest
    {
        /// <summary>
        /// Every title gets the same year, rating, genre and one cast entry; daysOld moves the
        /// .nfo's last write time back that many days, and Single requires exactly one .nfo for the
        /// id.
        /// </summary>
        PosterDisplayObject save(string id, string title, double rating = 0, bool locked = false, int daysOld = 0)
        {
            var pdo = new PosterDisplayObject { imdbid = id, title = title, year = 1979, mpaaRating = "R", genre = "Horror", userRating = rating, locked = locked };
            pdo.cast["Sigourney Weaver"] = "Ripley";
            nfo_tools.updateNFO(pdo);
            if (daysOld > 0)
                File.SetLastWriteTime(Directory.GetFiles(Movies, id + ".nfo", SearchOption.AllDirectories).Single(), DateTime.Now.AddDays(-daysOld));
            return pdo;
        }

        [Fact]
        public void TitlesSavedWithTheirNfoAreReadBack()
        {
            save("tt0078748", "Alien", rating: 4, locked: true);
            var second = save("tt0119094", "Face/Off");
            save("1399", "Game of Thrones");

            // The slash in "Face/Off" becomes a dash in the folder name.
            Assert.True(Directory.Exists(Path.Combine(Movies, "tt0119094-Face-Off")));
            Assert.True(nfo_tools.isCached("tt0078748"));
            Assert.False(nfo_tools.isCached("tt0000001"));
            // The list's order is not asserted, hence the sort.
            Assert.Equal(new[] { "1399", "tt0078748", "tt0119094" }, nfo_tools.getPosterDisplayListFromCache().Select(p => p.posterid).OrderBy(s => s));

            PosterDisplayObject alien = nfo_tools.getPosterDisplayObjectFromCache("tt0078748", false);
            Assert.Equal(new object[] { "Alien", 1979, "R", "Horror", 4.0, true, PosterDisplayMediaType.MOVIE },
                new object[] { alien.title, alien.year, alien.mpaaRating, alien.genre, alien.userRating, alien.locked, alien.type });
            Assert.Equal("Ripley", alien.cast["Sigourney Weaver"]);
            Assert.Equal(PosterDisplayMediaType.TV, nfo_tools.getPosterDisplayObjectFromCache("1399", false).type);   // all-digit id

            // A second save updates the same folder's .nfo in place.
            second.tagline = "Who is who?";
            nfo_tools.updateNFO(second);
            Assert.Single(Directory.GetDirectories(Movies, "tt0119094-*"));
            Assert.Equal("Who is who?", nfo_tools.getPosterDisplayObjectFromCache("tt0119094", false).tagline);
            // An unknown id gives an object with a null imdbid rather than null.
            Assert.Null(nfo_tools.getPosterDisplayObjectFromCache("tt0000001", false).imdbid);

            // A rating set from the web remote is the one read back after a later save.
            nfo_tools.setRating("tt0119094", 3);
            second.userRating = 5;
            // The value in the object saved last, 5, is the one read back, not the 3 set through
            // setRating before it.
            nfo_tools.updateNFO(second);
            Assert.Equal(5.0, nfo_tools.getPosterDisplayObjectFromCache("tt0119094", false).userRating);
        }

        [Fact]
        public void ARandomPosterSkipsListedTitlesAndGivesUpWhenAllAreListed()
        {
            save("tt0078748", "Alien");
            save("tt0090605", "Aliens");
            // Listed ids are skipped; with both listed, the result is again an object whose imdbid
            // is null.
            Assert.Equal("tt0090605", nfo_tools.getPosterDisplayObjectFromCache(new List<string> { "tt0078748" }).imdbid);
            Assert.Null(nfo_tools.getPosterDisplayObjectFromCache(new List<string> { "tt0078748", "tt0090605" }).imdbid);
        }

        [Fact]
        public void TheTheatreLogoLoadedAgainReleasesTheOneBefore()
        {
            string file = Path.Combine(Root, "home.png");
            using (var image = new Bitmap(20, 20))
                image.Save(file, ImageFormat.Png);
            Settings["userPosterFile"] = file;   // the user poster file is read again on each call
            Image first = ImageGetter.getTheaterLogo("Default");
            Assert.Equal(20, first.Height);
            Assert.Equal(20, ImageGetter.getTheaterLogo("Default").Height);
            // Reading Height of a disposed System.Drawing image throws ArgumentException, so this
            // shows the second call released the first image.
            Assert.Throws<ArgumentException>(() => first.Height);
        }

        [Fact]
        public void DeletingSkipsProtectedTitlesAndIdsWithoutOneFolder()
        {
            var alien = save("tt0078748", "Alien");
            alien.isprotected = true;
            nfo_tools.updateNFO(alien);
            save("tt0090605", "Aliens");
            var messages = new FixedSizedQueue<statusMessage>(15);

            // The protected title stays, tt0000001 has no folder and yields no message, and Aliens
            // is deleted, giving two messages in that order.
            nfo_tools.deleteFromCache(messages, new[] { "tt0078748", "tt0000001", "tt0090605" });

            Assert.Equal(new[] { "tt0078748" }, nfo_tools.getPosterDisplayListFromCache().Select(p => p.posterid));
            // Splitting on double quotes, piece 3 is the second quoted string in each message.
            Assert.Equal(new[] { "deleteprotected", "deleted" }, messages.queue.Select(m => m.message.Split('"')[3]));
        }

        [Fact]
        public void PurgeRemovesOldUnprotectedTitlesDownToTheMinimum()
        {
            Settings["minimumPosters"] = 5;
            Settings["daysToKeepPosters"] = 30.0;
            Settings["autoPurgeProtectRating"] = 4.0;
            save("tt0000001", "Oldest", daysOld: 90);
            save("tt0000002", "Older", daysOld: 80);
            save("tt0000003", "Old", daysOld: 70);            // kept: the count is down to minimumPosters
            save("tt0000004", "Rated", rating: 4.5, daysOld: 95);
            save("tt0000005", "Locked", locked: true, daysOld: 95);
            save("tt0000006", "Listed", daysOld: 95);
            save("tt0000007", "New");
            Call("CustomLists", "addToCustomList", "Keep", new List<string> { "tt0000006" });

            // Trace: titles 1, 2, 3, 4, 5 and 6 are older than 30 days, but 4 is protected by its
            // 4.5 rating, 5 by its lock and 6 by the Keep list; removing the two oldest, 1 and 2,
            // brings seven titles down to five.
            nfo_tools.purgeCache(new FixedSizedQueue<statusMessage>(15));

            var left = nfo_tools.getPosterDisplayListFromCache().Select(p => p.posterid).OrderBy(s => s);
            Assert.Equal(new[] { "tt0000003", "tt0000004", "tt0000005", "tt0000006", "tt0000007" }, left);
        }
    }
}
