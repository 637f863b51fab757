/*
 * Checks that Backend.Run, in a 3D side-by-side or top-and-bottom mode, turns each two-half
 * thumbnail in a folder into a 16x16 result image holding the per-channel absolute difference of
 * the halves. The test uses ffmpeg to stack two 16x16 solid colours into each thumbnail, runs the
 * backend once, then compares pixels.
 */
using System;
using System.Drawing;
using System.IO;
using Xunit;

namespace VidInfo.Tests
{
    public class ThreeDTests
    {
        [Theory]
        [InlineData("3D_SBS", "hstack")]
        [InlineData("3D_TAB", "vstack")]
        public void ModeSavesTheDifferenceOfTheHalves(string mode, string stack)
        {
            string folder = Path.Combine(Media.Folder, mode);
            Directory.CreateDirectory(folder);
            // 1: alike halves, 2 and 4: halves that differ, 3: missing
            string[] colours = { "", "0x336699:0x336699", "0x102030:0xC0A050", "", "0xFFFFFF:0x000000" };
            // Index 0 is never read, so each index matches its thumbnail number.
            for (int i = 1; i <= 4; i++)
            {
                if (colours[i] == "") continue;
                string[] c = colours[i].Split(':');
                Media.Ffmpeg("-f lavfi -i color=c=" + c[0] + ":size=16x16 -f lavfi -i color=c=" + c[1] + ":size=16x16 -filter_complex " + stack +
                    " -frames:v 1 \"" + Path.Combine(folder, "thumbnail_00000" + i + ".png") + "\"");
            }

            // An empty return string is what a successful run is expected to give.
            Assert.Equal("", Backend.Backend.Run(folder, mode));

            // The missing thumbnail 3 must leave no result.
            Assert.False(File.Exists(Path.Combine(folder, "result_000003.png")));
            foreach (int i in new[] { 1, 2, 4 })
            {
                using (Bitmap thumbnail = new Bitmap(Path.Combine(folder, "thumbnail_00000" + i + ".png")))
                using (Bitmap result = new Bitmap(Path.Combine(folder, "result_00000" + i + ".png")))
                {
                    Color a = thumbnail.GetPixel(0, 0);
                    // The second half starts at x=16 when side by side, y=16 when stacked.
                    Color b = (mode == "3D_SBS" ? thumbnail.GetPixel(16, 0) : thumbnail.GetPixel(0, 16));
                    Color diff = result.GetPixel(5, 5);
                    Assert.Equal(new Size(16, 16), result.Size);
                    // For 0x102030 against 0xC0A050 the expected differences are R 176, G 128, B
                    // 32.
                    Assert.Equal(Math.Abs(a.R - b.R), diff.R);
                    Assert.Equal(Math.Abs(a.G - b.G), diff.G);
                    Assert.Equal(Math.Abs(a.B - b.B), diff.B);
                    if (i == 1) Assert.Equal(Color.Black.ToArgb(), diff.ToArgb());
                    else Assert.NotEqual(Color.Black.ToArgb(), diff.ToArgb());
                }
            }
        }
    }
}
