using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Threading;
using MediaPlayerInterface;
using MediaPlayerInterface.MediaPlayerInterface;
using MoviePoster;
using Tests.Support;
using Xunit;

namespace Tests.MoviePoster
{
    // The constructor's importMediaPlayerPlugins (PosterController.cs:387-476) on a controller whose
    // WPF parts are left out: every *nterface.dll under <exe folder>\Plugins\ (the build puts 004, 006 and
    // 007 there) is loaded with its own dependencies, each plug-in class instantiated with a settings
    // folder of its own, the active ones started. xunit runs MoviePoster.exe from a shadow-copy folder
    // of its own, so Plugins\ is made there and nothing lies beside it.
    public class PluginImportTests : EnvTest
    {
        [Fact]
        public void PluginsInThePluginsFolderAreLoadedAndTheActiveOnesStarted()
        {
            var bin = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'));
            string built = Path.Combine(bin.Parent.Parent.Parent.Parent.FullName, "MoviePoster", "bin", bin.Parent.Name, bin.Name, "Plugins");
            Assert.Equal(new[] { "ManualNowPlayingMediaInterface", "PlexMediaInterface", "XbmcMediaInterface" }, Directory.GetDirectories(built).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Contains(Path.Combine(built, "PlexMediaInterface", "JimBobBennett.RestAndRelaxForPlex.dll"), Directory.GetFiles(built, "*", SearchOption.AllDirectories));
            Assert.Empty(Directory.GetFiles(built, "MoviePosterCommon.*", SearchOption.AllDirectories));

            string exe = Path.GetDirectoryName(typeof(PosterController).Assembly.Location), plugins = Path.Combine(exe, "Plugins");
            Assert.Empty(Directory.GetFiles(exe, "*nterface.dll"));
            foreach (string f in Directory.GetFiles(built, "*", SearchOption.AllDirectories))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(f.Replace(built, plugins)));
                File.Copy(f, f.Replace(built, plugins), true);
            }
            Directory.CreateDirectory(Path.Combine(plugins, "Again"));   // a second copy of one plug-in
            File.Copy(Path.Combine(built, "ManualNowPlayingMediaInterface", "ManualNowPlayingMediaInterface.dll"), Path.Combine(plugins, "Again", "ManualNowPlayingMediaInterface.dll"));
            var pc = (PosterController)FormatterServices.GetUninitializedObject(typeof(PosterController));
            pc.loadedPlugins = new List<IMediaPlayerInterface>();
            pc.activePlugins = new List<IMediaPlayerInterface>();
            pc.pluginstatus = new Dictionary<string, connectionStatusEventArgs>();
            Set(pc, "loadedAssy", new List<string>());
            // A started plug-in thread may load an assembly while the import adds the next folder to
            // the search path, which can crash Mono: the framework assemblies the plug-ins use are
            // loaded first.
            foreach (string f in Directory.GetFiles(plugins, "*nterface.dll", SearchOption.AllDirectories))
                foreach (AssemblyName an in Assembly.ReflectionOnlyLoadFrom(f).GetReferencedAssemblies())
                    if (an.GetPublicKeyToken().Length > 0)
                        try { Assembly.Load(an); } catch (FileNotFoundException) { }
            try
            {
                Call(pc, "importMediaPlayerPlugins");

                // Ordered by priority; the second instance of a class gets its own settings folder "_1".
                Assert.Equal(new[] { "ManualNowPlaying", "ManualNowPlaying", "PLEX", "KODI" }, pc.loadedPlugins.Select(p => p.getSettings().pluginName));
                Assert.Equal(new[] { "KODI", "ManualNowPlaying", "ManualNowPlaying_1", "PLEX" },
                    Directory.GetDirectories(locations.pluginSettingRootLocation).Select(d => Regex.Replace(Path.GetFileName(d), @"_[\d.]+\.\d+", "")).OrderBy(n => n));

                // Only the manual plug-in is active by default; once started it reports its connection.
                Assert.Equal(2, pc.activePlugins.Count);
                Assert.All(pc.activePlugins, p => Assert.Equal("ManualNowPlaying", p.getSettings().pluginName));
                for (int i = 0; i < 50 && pc.pluginstatus.Count == 0; i++) Thread.Sleep(100);
                Assert.True(pc.pluginstatus.Values.First().isConnected);
            }
            finally
            {
                pc.activePlugins.ForEach(p => p.stopListening());
                pc.activePlugins.ForEach(Threads.Join);
                Directory.Delete(plugins, true);
            }
        }
    }
}
