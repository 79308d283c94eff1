// Stand-in for the MPlayer.DotNet library (MPlayerContext, MPlayerVideoModeName), written from its use in
// MoviePoster/src/MainWindow.xaml.cs and secondaryWindow.xaml.cs: it runs the external mplayer
// program in slave mode inside the given window, and youtube-dl / yt-dlp to turn a video page into a
// stream address.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace MPlayer.DotNet
{
    /// <summary>
    /// Kept for the callers; mplayer chooses its own video output, so no mode adds arguments.
    /// </summary>
    public enum MPlayerVideoModeName
    {
        Windowed,
        VDPAU
    }

    public class MPlayerContext
    {
        private Process process;
        private int windowHandle;
        private List<string> options = new List<string>();
        private bool started;
        private bool quitSent;

        /// <summary>Raised once mplayer reports "Starting playback", after it has printed the video size.</summary>
        public event EventHandler PlayBackStarted;

        /// <summary>Raised when the mplayer process ends, or when a stream address cannot be had.</summary>
        public event EventHandler EndOfStream;

        public string ExecutablePath { get; set; }
        public string ExecutableName { get; set; }
        public string YoutubeDLExecutablePath { get; set; }
        public string YoutubeDLExecutableName { get; set; }
        public string YoutubeCookiePath { get; set; }
        public MPlayerVideoModeName VideoMode { get; set; }

        /// <summary>
        /// The program's own preset code (youtubedl.cs), turned into youtube-dl / yt-dlp's format
        /// choice (-S) by FormatSort; empty or 0 (custom) lets it choose.
        /// </summary>
        public string fmt { get; set; }

        public int VideoWidth { get; private set; }
        public int VideoHeight { get; private set; }

        /// <summary>Keeps the window mplayer draws into (-wid) and the options put before the file.</summary>
        public void Initialize(int handle, List<string> commandOptions)
        {
            windowHandle = handle;
            options = commandOptions ?? new List<string>();
        }

        /// <summary>
        /// Starts mplayer on the file or stream address. If playback has not started within
        /// timeout milliseconds the process is ended; 0 waits without limit.
        /// </summary>
        public void OpenFile(string file, int timeout)
        {
            started = false;
            quitSent = false;
            VideoWidth = 0;
            VideoHeight = 0;

            ProcessStartInfo info = new ProcessStartInfo(
                Path.Combine(ExecutablePath ?? string.Empty, ExecutableName),
                "-slave -quiet -identify -wid " + windowHandle + " " + string.Join(" ", options) + " \"" + file + "\"");
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;

            Process p = new Process();
            p.StartInfo = info;
            p.EnableRaisingEvents = true;
            p.OutputDataReceived += (s, e) => ReadOutput(e.Data);
            p.Exited += (s, e) => EndOfStream?.Invoke(this, EventArgs.Empty);
            p.Start();
            process = p;
            p.BeginOutputReadLine();

            if (timeout > 0)
            {
                Task.Delay(timeout).ContinueWith(t =>
                {
                    if (!started && process == p)
                    {
                        Kill(p);
                    }
                });
            }
        }

        /// <summary>
        /// Asks youtube-dl / yt-dlp for the stream address of the page (-g) in the background, then
        /// plays it.
        /// </summary>
        public void OpenYouTubeStream(string url)
        {
            Task.Run(() =>
            {
                try
                {
                    string args = "-g" + FormatSort(fmt);
                    if (!string.IsNullOrEmpty(YoutubeCookiePath))
                    {
                        args += " --cookies \"" + YoutubeCookiePath + "\"";
                    }
                    ProcessStartInfo info = new ProcessStartInfo(
                        Path.Combine(YoutubeDLExecutablePath ?? string.Empty, YoutubeDLExecutableName),
                        args + " \"" + url + "\"");
                    info.UseShellExecute = false;
                    info.CreateNoWindow = true;
                    info.RedirectStandardOutput = true;

                    string stream;
                    using (Process p = Process.Start(info))
                    {
                        stream = p.StandardOutput.ReadLine();
                        p.StandardOutput.ReadToEnd();
                        p.WaitForExit();
                    }
                    if (!string.IsNullOrEmpty(stream))
                    {
                        OpenFile(stream.Trim(), 0);
                        return;
                    }
                }
                catch (Exception)
                {
                }
                EndOfStream?.Invoke(this, EventArgs.Empty);
            });
        }

        /// <summary>
        /// The preset code's scheme: 1xxxx native MP4, 4xxxx recode to MP4 (a stream is not recoded,
        /// so any format), 9xxxx any format; the other digits the height, 0000 the best; 0 custom, no
        /// choice. E.g. 41080 gives -S "res:1080", 11080 gives -S "res:1080,ext:mp4".
        /// </summary>
        private static string FormatSort(string code)
        {
            int number;
            if (string.IsNullOrEmpty(code) || code.Length < 2 || !int.TryParse(code, out number) || number == 0)
            {
                return "";
            }
            List<string> fields = new List<string>();
            string height = code.Substring(1).TrimStart('0');
            if (height.Length > 0)
            {
                fields.Add("res:" + height);
            }
            if (code[0] == '1')
            {
                fields.Add("ext:mp4");
            }
            return fields.Count == 0 ? "" : " -S \"" + string.Join(",", fields) + "\"";
        }

        /// <summary>Sends one slave-mode command line (e.g. "volume 50 1") to the running mplayer.</summary>
        public void SendCommand(string command)
        {
            Process p = process;
            if (p == null || p.HasExited)
            {
                return;
            }
            try
            {
                p.StandardInput.WriteLine(command);
            }
            catch (IOException)
            {
                // mplayer ended while the command was written.
            }
        }

        /// <summary>The first call asks mplayer to quit; a later call while it still runs ends the process.</summary>
        public void CloseAll()
        {
            Process p = process;
            if (p == null || p.HasExited)
            {
                return;
            }
            if (!quitSent)
            {
                quitSent = true;
                SendCommand("quit");
            }
            else
            {
                Kill(p);
            }
        }

        private void ReadOutput(string line)
        {
            if (line == null)
            {
                return;
            }
            int value;
            if (line.StartsWith("ID_VIDEO_WIDTH=") && int.TryParse(line.Substring(15), out value))
            {
                VideoWidth = value;
            }
            else if (line.StartsWith("ID_VIDEO_HEIGHT=") && int.TryParse(line.Substring(16), out value))
            {
                VideoHeight = value;
            }
            else if (line.StartsWith("Starting playback") && !started)
            {
                started = true;
                PlayBackStarted?.Invoke(this, EventArgs.Empty);
            }
        }

        private static void Kill(Process p)
        {
            try
            {
                if (!p.HasExited)
                {
                    p.Kill();
                }
            }
            catch (InvalidOperationException)
            {
                // already ended
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // already ending
            }
        }
    }
}
