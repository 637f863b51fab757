using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;

namespace VidInfo.Tests
{
    /// <summary>
    /// Makes the media the tests need with ffmpeg, and starts VidInfo as the backend does.
    /// </summary>
    static class Media
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "vidinfo-tests-" + Process.GetCurrentProcess().Id);

        static Media()
        {
            Directory.CreateDirectory(Folder);
            // VidInfo's 3D modes join their paths with backslashes
            Environment.SetEnvironmentVariable("MONO_IOMAP", "all");
        }

        /// <summary>
        /// 1280x720, 25 fps, 2 s of H.264, with the given audio and subtitle inputs and options.
        /// </summary>
        public static string Video(string name, string inputs, string options)
        {
            string path = Path.Combine(Folder, name);
            lock (Folder)
            {
                if (!File.Exists(path)) Ffmpeg("-f lavfi -i testsrc=size=1280x720:rate=25 " + inputs + " -t 2 -map 0 " + options + " -c:v libx264 -preset ultrafast \"" + path + "\"");
            }
            return path;
        }

        public static void Ffmpeg(string arguments)
        {
            using (Process p = Process.Start(new ProcessStartInfo("ffmpeg", "-v error -y " + arguments) { UseShellExecute = false }))
            {
                p.WaitForExit();
                if (p.ExitCode != 0) throw new Exception("ffmpeg failed: " + arguments);
            }
        }

        public static XElement Report(string path, string mode)
        {
            return XDocument.Parse(Backend.Backend.Run(path, mode)).Root;
        }
    }
}
