/*
 * Exercises the nfo_tools readers and writers for display, group, schedule, IR-code and showtime
 * data against the fresh System folder EnvTest sets up for each test. Each test writes through a
 * save or add method and reads back through a get method, so the assertions cover the round trip
 * through the files. Several tests also overwrite a file directly with empty or malformed content
 * and check that the reader falls back to its defaults.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MoviePoster;
using PosterUtilities;
using ShowtimeBox;
using Xunit;

namespace Tests.MoviePoster
{
    // The XML files in System\ that the start, the Settings window and the web remote read and write
    // through nfo_tools, starting from the first-run files createMyDocsSystem writes.
    public class ConfigFileTests : EnvTest
    {
        [Fact]
        public void DisplaysAreSavedUpdatedMovedAndRemoved()
        {
            // The first-run file holds one display, so Single() also checks the count.
            displayConfig first = nfo_tools.getDisplayConfig().Single();
            Assert.Equal(new object[] { 0, "Display 1", displayLayout.portrait, "0" }, new object[] { first.displayid, first.friendlyname, first.layout, first.displaygroupid });

            // Fields that are not part of the default are changed on the loaded display before
            // saving, to check that they survive the round trip.
            first.rotation = 90;
            first.showtrailers = true;
            var second = new displayConfig { displayid = 1, friendlyname = "Lobby", layout = displayLayout.weblandscape, width = 1920, height = 1080, displaygroupid = "1", function = displayFunction.info, visualoptions = new visualOptions { showclock = false } };
            // The saved list replaces the file's contents; afterwards it holds displays 0 and 1.
            nfo_tools.saveDisplayConfig(new List<displayConfig> { first, second });
            // Arguments are display id 1, x 10, y 20, width 1280, height 720 and start maximized.
            // The 1920 by 1080 given to second is overwritten, as the 1280.0 and 720.0 expected
            // below show.
            nfo_tools.updateDisplaySizeAndPosition(1, 10, 20, 1280, 720, true);

            Assert.Equal(new[] { 0, 1 }, nfo_tools.getDisplayConfig().Select(d => d.displayid));
            Assert.Equal(new object[] { 90, true }, new object[] { nfo_tools.getDisplayConfig(0)[0].rotation, nfo_tools.getDisplayConfig(0)[0].showtrailers });
            displayConfig lobby = nfo_tools.getDisplayConfig(1).Single();
            // showclock, set to false inside visualoptions, must come back false as well.
            Assert.Equal(new object[] { "Lobby", displayLayout.weblandscape, displayFunction.info, "1", 10.0, 20.0, 1280.0, 720.0, true, false },
                new object[] { lobby.friendlyname, lobby.layout, lobby.function, lobby.displaygroupid, lobby.xpos, lobby.ypos, lobby.width, lobby.height, lobby.startmaximized, lobby.visualoptions.showclock });

            // removeDisplay takes an array of ids; removing 0 leaves only Lobby.
            nfo_tools.removeDisplay(new[] { 0 });
            Assert.Equal("Lobby", nfo_tools.getDisplayConfig().Single().friendlyname);

            // An emptied file is seeded again with the default display.
            File.WriteAllText(Path.Combine(Sys, "displayconfig.xml"), "");
            Assert.Equal("Display 1", nfo_tools.getDisplayConfig().Single().friendlyname);
        }

        [Fact]
        public void GroupsAreRenamedAddedAndOnlyEmptyOnesRemoved()
        {
            // Three groups with ids 0 to 2; the names must read back in the order given.
            nfo_tools.saveDisplayGroupConfig(new List<displayGroupConfig> {
                new displayGroupConfig { displaygroupid = 0, friendlyname = "Lobby" },
                new displayGroupConfig { displaygroupid = 1, friendlyname = "Hall" },
                new displayGroupConfig { displaygroupid = 2, friendlyname = "Bar" } });
            Assert.Equal(new[] { "Lobby", "Hall", "Bar" }, nfo_tools.getDisplayGroupConfig().Select(g => g.friendlyname));

            // Group 0 still holds the default display.
            string json = nfo_tools.removeDisplayGroup(new[] { 0, 2 });
            // The JSON reply carries a result per id, and spaces are stripped so the match does
            // not depend on formatting. Group 2 holds no display and is removed, which leaves 0
            // and 1.
            Assert.Contains("\"success\":false,\"id\":0", json.Replace(" ", ""));
            Assert.Equal(new[] { 0, 1 }, nfo_tools.getDisplayGroupConfig().Select(g => g.displaygroupid));
            Assert.Equal("Hall", nfo_tools.getDisplayGroupConfig(1).Single().friendlyname);

            File.WriteAllText(Path.Combine(Sys, "displaygroupconfig.xml"), "");
            // An emptied group file is seeded again with one default group named Group 1.
            Assert.Equal("Group 1", nfo_tools.getDisplayGroupConfig().Single().friendlyname);
        }

        [Fact]
        public void ACorruptDisplayOrGroupFileGivesWayToTheDefault()
        {
            string displays = Path.Combine(Sys, "displayconfig.xml"), groups = Path.Combine(Sys, "displaygroupconfig.xml");
            // Replacing the numeric id with text makes the entry unreadable as a number.
            File.WriteAllText(displays, File.ReadAllText(displays).Replace("<displayid>0</displayid>", "<displayid>one</displayid>"));
            File.WriteAllText(groups, File.ReadAllText(groups).Replace("<displaygroupid>0</displaygroupid>", "<displaygroupid>first</displaygroupid>"));

            Assert.Equal(0, nfo_tools.getDisplayConfig().Single().displayid);
            Assert.Equal(0, nfo_tools.getDisplayGroupConfig().Single().displaygroupid);
            // The default is also written back to disk, so the bad text is gone from both files.
            Assert.Contains("<displayid>0</displayid>", File.ReadAllText(displays));
            Assert.Contains("<displaygroupid>0</displaygroupid>", File.ReadAllText(groups));
        }

        [Fact]
        public void SchedulesAreReadWithTheirSources()
        {
            // Two schedules: the first has every field and two sources; the second has only an id,
            // a name and an unknown repeat value.
            File.WriteAllText(Path.Combine(Sys, "schedule.xml"),
                "<Schedules><schedule><scheduleid>1</scheduleid><schedulename>Halloween</schedulename><theme>Spooky</theme><overridetheme>true</overridetheme>"
                + "<overrridesources>true</overrridesources><timespanstart>2024-10-25 00:00</timespanstart><timespanend>2024-11-01 00:00</timespanend><repeat>Annually</repeat>"
                + "<sources><source><type>customlist</type><name>Horror</name></source><source><type>tmdb</type><name>popular</name></source></sources></schedule>"
                + "<schedule><scheduleid>2</scheduleid><schedulename>Odd</schedulename><repeat>fortnightly</repeat></schedule></Schedules>");

            List<scheduleConfig> schedules = nfo_tools.getScheduleConfig();
            Assert.Equal(2, schedules.Count);
            scheduleConfig h = schedules[0];
            // theme is read into themepath, and timespanstart "2024-10-25 00:00" becomes midnight
            // of that day.
            Assert.Equal(new object[] { "Halloween", "Spooky", true, true, repeatType.annually, new DateTime(2024, 10, 25) },
                new object[] { h.schedulename, h.themepath, h.overridetheme, h.overridesources, h.repeat, h.timespanstart });
            Assert.Equal("customlist tmdb", string.Join(" ", h.sources.Select(s => s.sourcetype)));
            Assert.Equal("Horror", h.sources[0].sourceName);
            Assert.Equal(repeatType.none, schedules[1].repeat);   // an unknown repeat falls back to none
        }

        [Fact]
        public void IrCodesAreLearnedOnlyForKnownCommands()
        {
            // The first-run IR file lists 11 commands, with NEXT_POSTER third.
            List<irCommand> commands = nfo_tools.getIrConfig();
            Assert.Equal(11, commands.Count);
            Assert.Equal("NEXT_POSTER", commands[2].name);

            // EJECT is not one of the listed commands, so saving its code must not add it.
            nfo_tools.saveIrConfig(new List<irCommand> {
                new irCommand { name = "NEXT_POSTER", irCode = "20DF10EF" },
                new irCommand { name = "PREV_POSTER", irCode = "20DF906F" },
                new irCommand { name = "EJECT", irCode = "20DF0000" } });

            commands = nfo_tools.getIrConfig();
            // Only the two known commands take the new codes.
            Assert.Equal(new[] { "20DF10EF", "20DF906F" }, commands.Where(c => c.name.EndsWith("_POSTER")).Select(c => c.irCode));
            Assert.DoesNotContain(commands, c => c.name == "EJECT");
        }

        [Fact]
        public void ShowtimesAreAddedRemovedAndClearedWithTheirList()
        {
            // Showtime title ids are also kept in Showtimes.txt in the lists folder, one per line,
            // in the order they were added.
            string list = Path.Combine(locations.listLocation, "Showtimes.txt");
            nfo_tools.addShowtime("tt0078748", "7:00 PM");
            nfo_tools.addShowtime("tt0090605", "9:30 PM");
            List<showtimeinstance> times = nfo_tools.getShowtimeData();
            Assert.Equal(new[] { "7:00 PM", "9:30 PM" }, times.Select(t => t.showtimeData.ShowtimeText));
            Assert.Equal(new[] { "tt0078748", "tt0090605" }, File.ReadAllLines(list));

            // Removal goes by the guid each showtime instance carries, not by title id.
            nfo_tools.removeShowtime(times[0].showtimeguid);
            Assert.Equal(1, nfo_tools.getShowtimeCount());
            Assert.Equal(new[] { "tt0090605" }, File.ReadAllLines(list));

            nfo_tools.clearShowtimes();
            Assert.Equal(0, nfo_tools.getShowtimeCount());
            // Clearing deletes the list file rather than leaving it empty.
            Assert.False(File.Exists(list));
        }
    }
}
