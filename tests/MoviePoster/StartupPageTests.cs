using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Resources;
using System.Xml.Linq;
using PosterUtilities;
using Xunit;

namespace Tests.MoviePoster
{
    // The start (WPF cannot run here): App.xaml's StartupUri is resolved against the application's
    // root, so the page it names must be compiled there in MoviePoster.exe's MoviePoster.g.resources.
    public class StartupPageTests
    {
        [Fact]
        public void StartupPageIsCompiledWhereAppXamlLooksForIt()
        {
            var bin = new DirectoryInfo(System.AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'));
            XDocument app = XDocument.Load(Path.Combine(bin.Parent.Parent.Parent.Parent.FullName, "MoviePoster", "src", "App.xaml"));
            string startup = (string)app.Root.Attribute("StartupUri");

            var pages = new List<string>();
            using (var reader = new ResourceReader(typeof(nfo_tools).Assembly.GetManifestResourceStream("MoviePoster.g.resources")))
                for (IDictionaryEnumerator e = reader.GetEnumerator(); e.MoveNext();)
                    pages.Add((string)e.Key);

            Assert.Contains(Path.ChangeExtension(startup, ".baml").ToLowerInvariant(), pages);
        }
    }
}
