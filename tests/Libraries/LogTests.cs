/*
 * Checks that LogWriter appends each WriteLine to that day's file in the folder given to
 * setfileLocation.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace Tests.Libraries
{
    public class LogTests
    {
        [Fact]
        public void WriteLine_appends_to_the_days_file_in_the_set_folder()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            // The file name is the short date with '/' replaced by '-'.
            string file = Path.Combine(dir, "logfile." + DateTime.Now.ToShortDateString().Replace("/", "-") + ".log");
            // The file already has a line, so a writer that overwrote it would fail the count
            // below.
            File.WriteAllText(file, "earlier\n");
            var log = new Log.LogWriter(false, true);
            log.setfileLocation(dir);

            log.WriteLine("first");
            log.WriteLine("second");

            // WriteLine is async void: wait for both lines to land.
            string[] lines = null;
            // Polls up to 100 times, 20 ms apart (about 2 s), until three lines are there.
            for (int i = 0; i < 100 && (lines == null || lines.Length < 3); i++, Thread.Sleep(20))
                lines = File.ReadAllLines(file);
            Assert.Equal(3, lines.Length);
            Assert.Equal("earlier", lines[0]);
            // Each message follows a prefix and " - ".
            Assert.EndsWith(" - first", lines[1]);
            Assert.EndsWith(" - second", lines[2]);
        }
    }
}
