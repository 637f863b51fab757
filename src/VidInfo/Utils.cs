using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace VidInfo
{
    /// <summary>
    /// Text, number and picture helpers shared by the report, FFMPEG and the ffprobe parser.
    /// Numbers are read in the invariant culture, as ffprobe and ffmpeg print them.
    /// </summary>
    public static class Utils
    {
        public enum StringReplacePosition
        {
            Anywhere,
            Beginning
        }

        public static bool WindowsEnvironment
        {
            get
            {
                return Environment.OSVersion.Platform != PlatformID.Unix && Environment.OSVersion.Platform != PlatformID.MacOSX;
            }
        }

        public static bool ValidText(string text)
        {
            return !string.IsNullOrWhiteSpace(text);
        }

        /// <summary>
        /// The text after the first start marker up to the next end marker after it. An empty
        /// marker, or one that isn't there, doesn't cut on its side.
        /// </summary>
        public static string Chopper(string text, string start, string end)
        {
            return Cut(text, start, end, 0, false, false);
        }

        /// <summary>
        /// Like Chopper, but "" when a marker is missing.
        /// </summary>
        public static string ChopperBlank(string text, string start, string end)
        {
            return Cut(text, start, end, 0, false, true);
        }

        public static string ChopperBlank(string text, string start, string end, int startIndex, bool ignoreCase)
        {
            return Cut(text, start, end, startIndex, ignoreCase, true);
        }

        private static string Cut(string text, string start, string end, int startIndex, bool ignoreCase, bool blank)
        {
            if (text == null) return string.Empty;
            StringComparison cmp = (ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
            string result = (startIndex > 0 && startIndex < text.Length ? text.Substring(startIndex) : text);

            if (!string.IsNullOrEmpty(start))
            {
                int at = result.IndexOf(start, cmp);
                if (at >= 0) result = result.Substring(at + start.Length);
                else if (blank) return string.Empty;
            }
            if (!string.IsNullOrEmpty(end))
            {
                int at = result.IndexOf(end, cmp);
                if (at >= 0) result = result.Substring(0, at);
                else if (blank) return string.Empty;
            }
            return result;
        }

        /// <summary>
        /// The pieces between separators, empty ones dropped, each piece once.
        /// </summary>
        public static List<string> SubStrings(string text, string separator)
        {
            List<string> pieces = new List<string>();
            foreach (string piece in SubStringsDups(text, separator))
            {
                if (!pieces.Contains(piece)) pieces.Add(piece);
            }
            return pieces;
        }

        public static List<string> SubStringsDups(string text, string separator)
        {
            return new List<string>((text ?? string.Empty).Split(new string[] { separator }, StringSplitOptions.RemoveEmptyEntries));
        }

        public static double CDbl(object value, double fallback = 0)
        {
            if (value == null) return fallback;
            double result;
            if (value is string)
            {
                return (double.TryParse(((string)value).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : fallback);
            }
            try { return Convert.ToDouble(value, CultureInfo.InvariantCulture); }
            catch { return fallback; }
        }

        public static double CDbl_FFPROBE(object value, double fallback)
        {
            // ffprobe writes "N/A" for what it doesn't know, which gives the fallback
            return CDbl(value, fallback);
        }

        public static int CInt(object value, int fallback = 0)
        {
            try { return Convert.ToInt32(CDbl(value, double.NaN)); }
            catch { return fallback; }
        }

        public static long CLng(object value, long fallback)
        {
            try { return Convert.ToInt64(CDbl(value, double.NaN)); }
            catch { return fallback; }
        }

        public static bool CBool(string text, bool fallback)
        {
            bool result;
            return (bool.TryParse((text ?? string.Empty).Trim(), out result) ? result : fallback);
        }

        public static string ReplaceCharacters(string text, char[] chars, string replacement)
        {
            foreach (char c in chars) text = text.Replace(c.ToString(), replacement);
            return text;
        }

        public static string StringReplace(string text, string find, string replacement, bool ignoreCase, StringReplacePosition position)
        {
            StringComparison cmp = (ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
            if (position == StringReplacePosition.Beginning)
            {
                return (text.StartsWith(find, cmp) ? replacement + text.Substring(find.Length) : text);
            }
            int at = text.IndexOf(find, cmp);
            while (at >= 0)
            {
                text = text.Substring(0, at) + replacement + text.Substring(at + find.Length);
                at = text.IndexOf(find, at + replacement.Length, cmp);
            }
            return text;
        }

        /// <summary>
        /// Warnings go to standard error, so they never mix into the XML report on standard output.
        /// </summary>
        public static void Logger(string message)
        {
            Console.Error.WriteLine(message);
        }

        public static long BiggerInt(object a, object b, object c)
        {
            return Math.Max(CLng(a, 0), Math.Max(CLng(b, 0), CLng(c, 0)));
        }

        public static double BiggerDbl(double a, double b)
        {
            return Math.Max(a, b);
        }

        /// <summary>
        /// Channel text in the "main.extra" form of the ffprobe sections: "2" gives "2.0".
        /// </summary>
        public static string PrettyAudioChannels(string text)
        {
            if (text == "mono") return "1.0";
            int channels;
            if (int.TryParse(text, out channels)) return channels.ToString() + ".0";
            return text;
        }

        /// <summary>
        /// The audio codec named as ffprobe's StreamDetails.FriendlyCodec names it.
        /// </summary>
        public static string PrettyAudioCodec(string codec, string formatProfile)
        {
            string sCodec = (codec ?? string.Empty).Trim().ToUpper();
            string sProfile = (formatProfile ?? string.Empty).ToUpper();

            if (sCodec == "AC-3" || sCodec == "E-AC-3" || sCodec == "EAC3") return "AC3";
            if (sCodec.StartsWith("DTS") || sCodec == "DCA")
            {
                if (sProfile.Contains("MA")) return "DTS-HD MA";
                if (sProfile.Contains("HD")) return "DTS-HD";
                return "DTS";
            }
            if (sCodec == "MPEG AUDIO" && sProfile.Contains("3")) return "MP3";
            if (sCodec.Contains("VORBIS")) return "Vorbis";
            return sCodec;
        }

        /// <summary>
        /// Reads the whole file first, so the file is not kept open while the picture lives.
        /// </summary>
        public static Image LoadPictureFromDisk(string path)
        {
            using (MemoryStream ms = new MemoryStream(File.ReadAllBytes(path)))
            using (Image img = Image.FromStream(ms))
            {
                return new Bitmap(img);
            }
        }

        /// <summary>
        /// Each pixel is the absolute difference of a's and b's, colour channel by colour channel,
        /// so matching pictures give black.
        /// </summary>
        public static Bitmap PixelDiff(Bitmap a, Bitmap b)
        {
            Rectangle rect = new Rectangle(0, 0, a.Width, a.Height);
            int[] pa = ReadPixels(a, rect);
            int[] pb = ReadPixels(b, rect);
            for (int i = 0; i < pa.Length; i++)
            {
                int diff = unchecked((int)0xFF000000);
                for (int shift = 0; shift < 24; shift += 8)
                {
                    diff |= Math.Abs(((pa[i] >> shift) & 0xFF) - ((pb[i] >> shift) & 0xFF)) << shift;
                }
                pa[i] = diff;
            }

            Bitmap result = new Bitmap(a.Width, a.Height, PixelFormat.Format32bppArgb);
            BitmapData data = result.LockBits(rect, ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            Marshal.Copy(pa, 0, data.Scan0, pa.Length);
            result.UnlockBits(data);
            return result;
        }

        private static int[] ReadPixels(Bitmap bitmap, Rectangle rect)
        {
            BitmapData data = bitmap.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            int[] pixels = new int[rect.Width * rect.Height];
            Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
            bitmap.UnlockBits(data);
            return pixels;
        }

        /// <summary>
        /// Saves as PNG through a stream, so Mono's path mapping applies to the path.
        /// </summary>
        public static void SaveImage_HQ(string path, Bitmap bitmap)
        {
            using (FileStream fs = File.Create(path))
            {
                bitmap.Save(fs, ImageFormat.Png);
            }
        }
    }
}
