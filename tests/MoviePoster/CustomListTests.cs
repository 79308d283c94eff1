/*
 * Drives the custom-list and blacklist code by name through EnvTest's reflection helpers. It
 * checks both the returned values and the one-id-a-line files left on disk. The refresh test
 * builds a PosterController without running its constructor and sets by hand the fields it needs
 * before calling the refresh.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using MoviePoster;
using MoviePosterCommon;
using PosterUtilities;
using Xunit;

namespace Tests.MoviePoster
{
    // Custom lists (System\lists\<name>.txt) and the blacklist (System\blacklist.txt), one id a line,
    // as the web commands createList/addToList/removeFromList/deleteList and disable/enablePoster use them.
    public class CustomListTests : EnvTest
    {
        /// <summary>
        /// Blank lines are dropped so the checks do not depend on trailing newlines.
        /// </summary>
        string[] lines(string file) => File.ReadAllLines(file).Where(l => l != "").ToArray();

        [Fact]
        public void ListsAreCreatedFilledThinnedAndDeleted()
        {
            string favorites = Path.Combine(locations.listLocation, "Favorites.txt");
            Call("CustomLists", "createList", "Favorites");
            // tt0078748 is passed twice but must be stored once; the check below expects two ids.
            Call("CustomLists", "addToCustomList", "Favorites", new List<string> { "tt0078748", "tt0090605", "tt0078748" });
            // Adding to a list that does not exist yet creates it, so Kids appears among the
            // custom lists.
            Call("CustomLists", "addToCustomList", "Kids", new List<string> { "tt0114709" });
            // Showtimes also appears because its file already lies in the same lists folder.
            Assert.Equal(new[] { "Favorites", "Kids", "Showtimes" }, ((List<string>)Call("CustomLists", "getCustomLists")).OrderBy(n => n));
            Assert.Equal(new[] { "tt0078748", "tt0090605" }, lines(favorites));

            Call("CustomLists", "removeFromCustomList", "Favorites", "tt0078748");
            Assert.Equal(new[] { "tt0090605" }, lines(favorites));

            // A list edited outside is read again (newer write time); blank and repeated lines are skipped.
            object list = New("customList", favorites);
            Assert.True((bool)Call(list, "contains", "tt0090605"));
            File.WriteAllText(favorites, "tt0133093\n\ntt0133093\ntt0090605\n");
            // The write time is pushed a minute ahead, so the list object sees the file as newer
            // than its last read even within one clock tick.
            File.SetLastWriteTime(favorites, DateTime.Now.AddMinutes(1));
            var items = (List<posterListObject>)Call(list, "getCustomList");
            Assert.Equal(new[] { "tt0133093", "tt0090605" }, items.Select(i => i.posterid));
            // Each item's source is "list_" followed by the list name.
            Assert.Equal("list_Favorites", items[0].source);

            Call("CustomLists", "deleteList", "Favorites");
            Assert.False(File.Exists(favorites));
        }

        // refreshDisplayObjectList (start() and each refresh): the active custom lists and the cache
        // are merged into the posters still to show; a title that both list is shown once, like any other.
        [Fact]
        public void RefreshListsATitleOfTwoSourcesOnce()
        {
            nfo_tools.updateNFO(new PosterDisplayObject { imdbid = "tt0078748", title = "Alien" });
            nfo_tools.updateNFO(new PosterDisplayObject { imdbid = "tt0090605", title = "Aliens" });
            Call("CustomLists", "addToCustomList", "Favorites", new List<string> { "tt0078748" });
            Settings["useCustomList"] = true;
            Settings["activeCustomLists"] = new StringCollection { "Favorites" };
            // No constructor runs, so the fields the refresh uses are filled in by hand below.
            var pc = (PosterController)FormatterServices.GetUninitializedObject(typeof(PosterController));
            pc.statusMessages = new FixedSizedQueue<statusMessage>(15);
            pc.DisplayGroups = new List<displayGroup>();
            // An empty List<customList> made by reflection, since the element type is reached only
            // by its name.
            Set(pc, "customs", Activator.CreateInstance(typeof(List<>).MakeGenericType(T("customList"))));
            Set(pc, "blackListedMovies", New("customList", locations.blacklistLocation));

            Call(pc, "refreshDisplayObjectList");

            // Alien is both in Favorites and in the cache, Aliens only in the cache; each must
            // appear exactly once.
            Assert.Equal(new[] { "tt0078748", "tt0090605" }, pc.NotViewedPosters.Select(p => p.posterid).OrderBy(id => id));
        }

        [Fact]
        public void DisabledTitlesGoOnTheBlacklistAndComeOffAgain()
        {
            Call("CustomLists", "disableFromCache", "tt0078748");
            Call("CustomLists", "disableFromCache", "tt0090605");
            // Disabling tt0078748 a second time adds no second line.
            Call("CustomLists", "disableFromCache", "tt0078748");
            Assert.Equal(new[] { "tt0078748", "tt0090605" }, lines(locations.blacklistLocation));

            Call("CustomLists", "enableFromCache", "tt0078748");
            Assert.Equal(new[] { "tt0090605" }, lines(locations.blacklistLocation));
            // A fresh customList on the blacklist file reads its current contents, so this checks
            // the file itself, not a cached copy.
            Assert.False((bool)Call(New("customList", locations.blacklistLocation), "contains", "tt0078748"));
        }
    }
}
