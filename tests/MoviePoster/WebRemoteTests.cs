using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using MoviePoster;
using MoviePosterCommon;
using Newtonsoft.Json;
using PosterUtilities;
using Xunit;

namespace Tests.MoviePoster
{
    // The web remote as startWebServer runs it: HttpParser (processModule, then the static files) on a
    // free port, asked on 127.0.0.1. Only routes that need no running PosterController are asked; the
    // page templates come from Webserver\ beside the program (the current folder, as on Windows).
    public class WebRemoteTests : EnvTest
    {
        [Fact]
        public void PagesListsAndListCommands()
        {
            nfo_tools.updateNFO(new PosterDisplayObject { imdbid = "tt0078748", title = "Alien" });
            nfo_tools.updateNFO(new PosterDisplayObject { imdbid = "tt0090605", title = "Aliens" });
            Call("CustomLists", "addToCustomList", "Favorites", new List<string> { "tt0078748", "tt0000009" });
            Call("CustomLists", "disableFromCache", "tt0090605");
            string favorites = Path.Combine(locations.listLocation, "Favorites.txt"), cwd = Environment.CurrentDirectory;

            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            object http = New("HttpParser", null, port);
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // Each connection closed after its reply, so no server thread waits on after the test.
            var web = new HttpClient(new HttpClientHandler { UseProxy = false }) { DefaultRequestHeaders = { ConnectionClose = true } };
            Func<string, string> get = path => web.GetStringAsync("http://127.0.0.1:" + port + path).Result;
            try
            {
                Assert.True((bool)Call(http, "startWebserver"));

                // A template page with its placeholders filled: cached titles by name, others by id.
                string page = get("/customlist.html?list(Favorites)");
                Assert.Contains("id=\"tt0078748\"  title=\"Alien\"", page);
                Assert.Contains("id=\"tt0000009\"  title=\"tt0000009\"", page);
                Assert.DoesNotContain("{0}", page);
                Assert.DoesNotContain("{listName}", page);
                Assert.Contains("title=\"Aliens\"", get("/blacklist.html"));
                // Only files inside the lists folder are shown.
                Assert.DoesNotContain("class=\"movie\"", get("/customlist.html?list(../blacklist)"));

                // ?command(args) on any URL changes the lists.
                get("/ping.html?addToList(Favorites,tt0090605,tt0133093)");
                get("/ping.html?removeFromList(Favorites,tt0078748)");
                get("/ping.html?createList(Date%20Night)");
                Assert.Equal(new[] { "tt0000009", "tt0090605", "tt0133093" }, File.ReadAllLines(favorites));

                // A JSON list, and a static file from Webserver\.
                Assert.Equal(new[] { "Date Night", "Favorites", "Showtimes" }, JsonConvert.DeserializeObject<string[]>(get("/customlists.json")).OrderBy(n => n));
                Assert.Equal("Status:Connected", get("/ping.html"));

                // A display added from the remote is saved beside the default one.
                Assert.Contains("\"displayid\":1", get("/addnewdisplay.json"));
                Assert.Equal(new[] { 0, 1 }, nfo_tools.getDisplayConfig().Select(d => d.displayid));
                Assert.Contains("function", get("/remote.js"));

                // A poster update that can't be read is reported, not taken for a saved one.
                HttpResponseMessage update = web.PostAsync("http://127.0.0.1:" + port + "/updatedetails.json", new StringContent("{\"imdbid\":")).Result;
                Assert.Equal(HttpStatusCode.BadRequest, update.StatusCode);
                Assert.Equal("\"Error\"", update.Content.ReadAsStringAsync().Result);
            }
            finally
            {
                Call(http, "stopWebserver");
                Environment.CurrentDirectory = cwd;
            }
        }
    }
}
