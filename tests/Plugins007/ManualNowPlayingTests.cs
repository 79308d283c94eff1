/*
 * Drives the manual now-playing plug-in the way the host does: titles are started and stopped
 * through executeCommand while status, now playing and progress are polled, and the plug-in's
 * settings make a round trip through config.xml. Its start and stop events are counted with
 * Interlocked and awaited with waitFor, because they may arrive on another thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ManualNowPlayingMediaInterface;
using MediaPlayerInterface;
using MoviePosterCommon;
using Tests.Support;
using Xunit;

namespace Tests.Plugins007
{
    public class ManualNowPlayingTests
    {
        /// <summary>
        /// Polls up to 50 × 100 ms = 5 s, then asserts once more, so a timeout fails with an
        /// assertion instead of passing silently.
        /// </summary>
        static void waitFor(Func<bool> condition)
        {
            for (int i = 0; i < 50 && !condition(); i++) Thread.Sleep(100);
            Assert.True(condition());
        }

        // The host's startNowPlaying/stopNowPlaying and its polls (PosterController.CommandsAndStartup, .DisplayUpdates and .PosterSources.cs).
        [Fact]
        public void StartAndStopTwoTitlesAsTheHostDoes()
        {
            var plugin = new manualNowPlayingMediaInterface();
            int started = 0, stopped = 0;
            plugin.PlaybackStarted += (s, e) => Interlocked.Increment(ref started);
            plugin.PlaybackStopped += (s, e) => Interlocked.Increment(ref stopped);
            // InitInterface has to succeed before startListening is called.
            Assert.True(plugin.InitInterface());
            plugin.startListening();
            try
            {
                // The arguments are an IMDb id and a length in seconds; 6000 comes back below as
                // finishTime − startTime.
                plugin.executeCommand("start", new[] { "tt0078748", "6000" });
                waitFor(() => started == 1);
                Assert.Equal(playbackStatus.PLAYING, plugin.getPlaybackStatus());
                PosterDisplayObject now = plugin.getNowPlaying();
                Assert.Equal("tt0078748", now.imdbid);
                Assert.Equal("tt0078748", now.filename);
                playerProgress first = plugin.getPlayerProgress().Result;
                Assert.Equal("tt0078748", first.file);
                // The title has only just started, so progress is still between 0 and 1.
                Assert.InRange(first.progress, 0, 1);
                Assert.Equal(TimeSpan.FromSeconds(6000), first.finishTime - first.startTime);

                int startsBefore = started;
                plugin.executeCommand("start", new[] { "tt0090605", "8220" });
                Assert.Equal("tt0090605", plugin.getNowPlaying().imdbid);
                playerProgress second = plugin.getPlayerProgress().Result;
                Assert.Equal("tt0090605", second.file);
                Assert.Equal(TimeSpan.FromSeconds(8220), second.finishTime - second.startTime);
                Assert.False(second.equals(first));
                // Not waited for: the second start has already been counted by the time the
                // progress poll above returns.
                Assert.Equal(startsBefore + 1, started);   // the new length is reported as a new start

                int stopsBefore = stopped;
                plugin.executeCommand("stop", new string[0]);
                waitFor(() => stopped > stopsBefore);
                Assert.Equal(playbackStatus.Stopped, plugin.getPlaybackStatus());
                Assert.Equal("", plugin.getNowPlaying().imdbid);
                int startsAtStop = started;
                // Wait lets the poll finish before the start count is compared.
                plugin.getPlayerProgress().Wait();
                Assert.Equal(startsAtStop, started);   // the poll after stop starts nothing
            }
            finally
            {
                plugin.stopListening();
                // Runs after stopListening and waits up to 30 s for each Thread held in the
                // plug-in's fields to end.
                Threads.Join(plugin);
            }
        }

        // PosterController.importMediaPlayerPlugins, then the settings page saving an edit.
        [Fact]
        public void SettingsAreCreatedThenEditedThroughMediaPlayerSettings()
        {
            string root = Path.Combine(Path.GetTempPath(), "mp007_" + Guid.NewGuid());
            var plugin = new manualNowPlayingMediaInterface();
            // Index 2 gives a settings folder whose name ends in "_2".
            plugin.setPluginConfigLocation(root, 2);
            plugin.loadSettings();

            MediaPlayerSettings settings = plugin.getSettings();
            Assert.EndsWith("_2", settings.fileLocation);
            Assert.True(File.Exists(Path.Combine(settings.fileLocation, "config.xml")));
            Assert.Equal(new[] { "active", "priority" }, settings.settingsList.Select(s => s.settingName));

            settings.settingsList[0].settingData = "False";
            settings.settingsList[1].settingData = "7";
            MediaPlayerSettings.saveSettingsToFile(settings.settingsList, settings.fileLocation);

            // A new instance proves the edits were read back from disk rather than kept in memory.
            var reloaded = new manualNowPlayingMediaInterface();
            reloaded.setPluginConfigLocation(root, 2);
            reloaded.loadSettings();
            Assert.Equal(new[] { "False", "7" }, reloaded.getSettings().settingsList.Select(s => s.settingData));
            // Only reached when every assertion passes.
            Directory.Delete(root, true);
        }
    }
}
