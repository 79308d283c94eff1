/*
 * Two end-to-end checks that run on real files and a loopback socket. The first unpacks the
 * portrait info-display template into a fresh temp folder and binds a card with a red logo to its
 * layout. It then draws the layout, checks the first three bound elements and the ink in the logo
 * and tagline boxes, and has TicketGenerator.clearTempFiles empty the folder. The second plays an
 * EventGhost receiver on a free loopback port and points the EventGhost settings at it before
 * calling MPevents.TurnDisplayOn, because the call reads those settings when it runs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using MoviePosterCommon;
using TicketPrinter;
using Xunit;

namespace Tests.Info
{
    // Derives EnvTest for its Settings and the "MoviePoster" collection: the settings are static.
    public class InfoCardAndEventTests : Tests.MoviePoster.EnvTest
    {
        // The info display's card (PosterController.CachedDisplay.cs): the template's placeholders take the
        // fields the card is given, its logo image standing for the title, and are drawn.
        [Fact]
        public void InfoCardDrawsTheLogoAndTheTextItIsGiven()
        {
            // Each run gets its own GUID-named folder, so the closing emptiness check sees only
            // what this test put there.
            string folder = Path.Combine(Path.GetTempPath(), "ticx_" + Guid.NewGuid());
            string template = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Templates", "infodisplay_portrait.ticx");
            // The .ticx template is a zip archive, and the layout.xml read below comes out of it.
            ZipFile.ExtractToDirectory(template, Path.Combine(folder, "card"));
            string logo = Path.Combine(folder, "logo.png");
            // An 8×8 all-red image makes the logo easy to find, since hasInk looks for a red
            // channel above 100.
            using (Bitmap red = new Bitmap(8, 8))
            {
                using (Graphics g = Graphics.FromImage(red)) g.Clear(Color.Red);
                red.Save(logo);
            }

            // The expected "R  117" below shows the template's second element joining mpaaRating
            // and runtime with two spaces between them.
            PosterDisplayObject card = new PosterDisplayObject { logo = logo, tagline = "In space no one can hear you scream.", mpaaRating = "R", runtime = "117" };
            TicketLayout layout = TicketGenerator.importExsistingLayout(Path.Combine(folder, "card", "layout.xml"));
            TicketLayout bound = TicketGenerator.bindFields(layout, card, default(DateTime), new TicketPrinter.Settings(), new List<string>());
            // createTicket's result is cast to Bitmap so that hasInk can read its pixels.
            Bitmap image = (Bitmap)TicketGenerator.createTicket(bound, 1, new List<int>());

            // Bound contents follow the template's element order: the logo path, then rating with
            // runtime, then the tagline.
            Assert.Equal(new[] { logo, "R  117", card.tagline }, bound.elements.Take(3).Select(e => e.content));
            Assert.Equal(layout.width, image.Width);
            Assert.True(hasInk(image, bound.elements[0].bounds), "the logo box stays blank");
            Assert.True(hasInk(image, bound.elements[2].bounds), "the tagline box stays blank");

            // The folder itself must survive the cleanup, because GetFileSystemEntries throws
            // DirectoryNotFoundException on a missing folder.
            TicketGenerator.clearTempFiles(folder);
            Assert.Empty(Directory.GetFileSystemEntries(folder));
        }

        /// <summary>
        /// Scans the box column by column and returns true at the first pixel whose red channel
        /// exceeds 100. An empty box gives false, and a box reaching past the image makes GetPixel
        /// throw.
        /// </summary>
        private static bool hasInk(Bitmap image, Rectangle box)
        {
            for (int x = box.Left; x < box.Right; x++)
                for (int y = box.Top; y < box.Bottom; y++)
                    if (image.GetPixel(x, y).R > 100) return true;
            return false;
        }

        [Fact]
        public void EventGhostEventReachesTheReceiver()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Port 0 asked the system for a free port, and it is read back here once Start has
            // bound it.
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // Plays the receiver's side on a pool thread: it takes a 14-character greeting, sends
            // the challenge "12345", checks the reply hash, answers "accept", then records lines
            // until "close" or the end of the stream.
            Task<List<string>> receiver = Task.Run(() =>
            {
                List<string> lines = new List<string>();
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    StreamReader reader = new StreamReader(client.GetStream());
                    StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\n" };
                    // "quintessence\n\r" is exactly 14 characters; the loop repeats because Read
                    // may return fewer than asked.
                    char[] hello = new char[14];
                    for (int n = 0; n < hello.Length;) n += reader.Read(hello, n, hello.Length - n);
                    lines.Add(new string(hello));
                    writer.WriteLine("12345");
                    // BitConverter.ToString gives uppercase hex pairs split by dashes, so the
                    // sender must answer with 32 uppercase hex digits of
                    // MD5("challenge:password").
                    string expected = BitConverter.ToString(MD5.Create().ComputeHash(Encoding.ASCII.GetBytes("12345:secret"))).Replace("-", "");
                    // The verdict is recorded rather than asserted inside the task, so a mismatch
                    // shows up in the final comparison.
                    lines.Add(reader.ReadLine() == expected ? "hash ok" : "hash wrong");
                    writer.WriteLine("accept");
                    string line;
                    // The "close" line ends the loop and is not recorded.
                    while ((line = reader.ReadLine()) != null && line != "close")
                        lines.Add(line);
                }
                // Only one connection is accepted before the listener stops.
                listener.Stop();
                return lines;
            });

            // MPevents.TurnDisplayOn: the display control (serial off, no USB device), then the event.
            Settings["UseEventGhostControl"] = true;
            Settings["UseSerialControl"] = false;
            Settings["EventGhostIP"] = "127.0.0.1";
            Settings["EventGhostPort"] = port;
            Settings["EventGhostPassword"] = "secret";
            Call("MPevents", "TurnDisplayOn");

            // Waits up to 5000 ms; a receiver that never finishes fails the test instead of
            // hanging it.
            Assert.True(receiver.Wait(5000));
            // Exactly one event line must arrive between the handshake and the close.
            Assert.Equal(new[] { "quintessence\n\r", "hash ok", "MoviePoster:TriggerDisplayOn" }, receiver.Result);
        }
    }
}
