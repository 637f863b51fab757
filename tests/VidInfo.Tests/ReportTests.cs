/*
 * End-to-end checks of VidInfo's XML report. Each test makes media with ffmpeg through Media,
 * starts VidInfo through the backend's encrypt-and-launch path, parses standard output and reads
 * one section per tool. The mode letters pick sections: C for combined details, F for FFMPEG, M
 * for MediaInfo and P for ffprobe. Media.Video reuses a file that already exists under its name,
 * so tests sharing a helper see the same file. ffmpeg and mono must be on the path.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xunit;

namespace VidInfo.Tests
{
    public class ReportTests
    {
        // 5.1 AAC as the only audio stream
        static string Surround()
        {
            // Input 1 is a mono sine. "-map 1" adds it after the video, and "-ac 6" turns it into
            // six channels, reported as 5.1.
            return Media.Video("surround.mp4", "-f lavfi -i sine=frequency=440:sample_rate=48000", "-map 1 -c:a aac -ac 6");
        }

        // stereo (eng) and 5.1 (ger) at a higher bit rate, and one subtitle stream
        static string TwoAudioAndSubtitle()
        {
            string srt = Path.Combine(Media.Folder, "sub.srt");
            // The subtitle file is rewritten on each call, though the video built from it is
            // reused once it exists.
            File.WriteAllText(srt, "1\n00:00:00,000 --> 00:00:01,000\nHello\n");
            // Inputs 1 and 2 become audio streams 0 and 1, and input 3 becomes the subtitle.
            // Stream 0 is stereo at 96k and stream 1 has six channels at 384k.
            return Media.Video("two-audio.mkv", "-f lavfi -i sine=frequency=440:sample_rate=48000 -f lavfi -i sine=frequency=220:sample_rate=48000 -i \"" + srt + "\"",
                "-map 1 -map 2 -map 3 -c:a aac -ac:a:0 2 -b:a:0 96k -ac:a:1 6 -b:a:1 384k -metadata:s:a:0 language=eng -metadata:s:a:1 language=ger -c:s srt");
        }

        static string NotAVideo()
        {
            string path = Path.Combine(Media.Folder, "notes.txt");
            // Plain text, so ffprobe rejects it while the file still exists.
            File.WriteAllText(path, "this is no video");
            return path;
        }

        [Fact]
        public void CombinedReportMergesTheToolsAndListsEachSection()
        {
            XElement report = Media.Report(Surround(), "CFMP");
            XElement combined = report.Element("CombinedDetails");
            Assert.Equal("1280", (string)combined.Element("VideoWidth"));
            Assert.Equal("720", (string)combined.Element("VideoHeight"));
            Assert.Equal("16:9", (string)combined.Element("VideoAspect"));
            Assert.Equal("25", (string)combined.Element("VideoFrameRate"));
            Assert.Equal("2", (string)combined.Element("VideoDuration"));
            // The combined section gives both the mapped layout "5.1" and the raw channel count
            // "6".
            Assert.Equal("5.1", (string)combined.Element("AudioChannels"));
            Assert.Equal("6", (string)combined.Element("AudioChannelsCombined"));
            // With "CFMP" the sections come as File, combined, ffprobe, MediaInfo, FFMPEG, which
            // is not the order of the letters.
            Assert.Equal(new[] { "File", "CombinedDetails", "ffprobe", "MediaInfo", "FFMPEG" }, report.Elements().Select(e => e.Name.LocalName).ToArray());
            Assert.Equal("1280", (string)report.Element("MediaInfo").Element("VideoWidth"));
            Assert.Equal("1280", (string)report.Element("FFMPEG").Element("VideoWidth"));

            // with FFMPEG off there is nothing to disagree with
            Assert.Null(Media.Report(Surround(), "CM").Element("CombinedWarning"));
        }

        [Fact]
        public void MissingSizeOrDurationLeavesAspectAndRateUnknown()
        {
            // stereo AAC and no video stream
            string song = Path.Combine(Media.Folder, "song.m4a");
            // Audio only: ffmpeg gets no video input, so the file has no width, height or video
            // duration.
            Media.Ffmpeg("-f lavfi -i sine=frequency=440:sample_rate=48000 -t 2 -ac 2 -c:a aac \"" + song + "\"");
            XElement report = Media.Report(song, "CFMP");
            foreach (string section in new[] { "CombinedDetails", "ffprobe", "MediaInfo", "FFMPEG" })
            {
                Assert.Equal("unknown", (string)report.Element(section).Element("VideoAspect"));
            }
            // The ffprobe section's AspectForMB is not "unknown" but a zero ratio printed with two
            // decimals.
            Assert.Equal("0.00:1", (string)report.Element("ffprobe").Element("VideoAspectForMB"));

            // one frame, whose stream duration is 0 in a time base of 1 s
            string frame = Path.Combine(Media.Folder, "one-frame.mp4");
            // One frame at 25 fps lasts 0.04 s, which is 0 ticks in a time base of 1 s, so the
            // rate comes from a zero duration.
            Media.Ffmpeg("-f lavfi -i testsrc=size=320x240:rate=25 -frames:v 1 -c:v libx264 -video_track_timescale 1 \"" + frame + "\"");
            Assert.Equal("0", (string)Media.Report(frame, "P").Element("ffprobe").Element("VideoFrameRate"));
        }

        [Fact]
        public void BackendMistakesPrintNothing()
        {
            string video = Surround();
            // no marker, not cipher text, a wrong number of arguments, an ISO path
            Assert.Equal("", Backend.Backend.Start(Backend.Backend.Encrypt(video), "CFMP"));
            // Start reads only standard output, so empty means VidInfo printed no report; anything
            // it writes to standard error is not checked.
            Assert.Equal("", Backend.Backend.Start("not cipher text", "CFMP"));
            Assert.Equal("", Backend.Backend.Start(Backend.Backend.Encrypt("||MCM||" + video)));
            Assert.Equal("", Backend.Backend.Start(Backend.Backend.Encrypt("||MCM||" + video), "C", "F"));
            // Run adds the marker and encrypts, so only the path is at fault. A missing .mkv gives
            // an Error report instead, so the ISO case is refused first.
            Assert.Equal("", Backend.Backend.Run(Path.Combine(Media.Folder, "disc.ISO"), "CFMP"));
        }

        [Fact]
        public void FfprobeReportPrefersTheSurroundStream()
        {
            XElement ffprobe = Media.Report(TwoAudioAndSubtitle(), "P").Element("ffprobe");
            Assert.Equal("1280", (string)ffprobe.Element("VideoWidth"));
            Assert.Equal("720", (string)ffprobe.Element("VideoHeight"));
            // Read as a double and checked as a range, unlike MediaInfo's whole "2".
            Assert.InRange((double)ffprobe.Element("VideoDuration"), 2.0, 2.1);
            Assert.Equal("2", (string)ffprobe.Element("AudioStreams"));
            // The second audio stream wins over the stereo one, as the channel count and language
            // below confirm.
            Assert.Equal("2", (string)ffprobe.Element("AudioPreferedStream"));
            Assert.Equal("5.1", (string)ffprobe.Element("AudioChannels"));
            Assert.Equal("ger", (string)ffprobe.Element("AudioLanguage"));
        }

        [Fact]
        public void CombinedReportOnAFileThatIsNoVideo()
        {
            // FFMPEG still counts as valid, so the ffprobe section tells why it has nothing
            XElement ffprobe = Media.Report(NotAVideo(), "CFP").Element("ffprobe");
            Assert.Equal("False", (string)ffprobe.Element("Valid"));
            // ProgramLauncher keeps standard error in AllOutput, which is where ffprobe's
            // complaint about the text file appears.
            Assert.Contains("Invalid data", (string)ffprobe.Element("AllOutput"));
            Assert.Equal("no exception", (string)ffprobe.Element("Error"));

            // with no valid tool the combined block is still closed
            XElement report = Media.Report(NotAVideo(), "CP");
            Assert.Equal("", (string)report.Element("CombinedDetails"));
            Assert.Null(report.Element("ffprobe"));
        }

        [Fact]
        public void MediaInfoReportCountsStreams()
        {
            XElement mediaInfo = Media.Report(TwoAudioAndSubtitle(), "M").Element("MediaInfo");
            Assert.Equal("1280", (string)mediaInfo.Element("VideoWidth"));
            Assert.Equal("720", (string)mediaInfo.Element("VideoHeight"));
            Assert.Equal("2", (string)mediaInfo.Element("VideoDuration"));
            Assert.Equal("2", (string)mediaInfo.Element("AudioStreams"));
            Assert.Equal("2", (string)mediaInfo.Element("AudioPreferedStream"));
            Assert.Equal("5.1", (string)mediaInfo.Element("AudioChannels"));
            Assert.Equal("1", (string)mediaInfo.Element("SubtitleStreams"));
            Assert.Equal("True", (string)mediaInfo.Element("Subtitles"));
        }

        [Fact]
        public void FfmpegReportAndShortcuts()
        {
            string video = Surround();
            XElement ffmpeg = Media.Report(video, "F").Element("FFMPEG");
            Assert.Equal("1280", (string)ffmpeg.Element("VideoWidth"));
            Assert.Equal("720", (string)ffmpeg.Element("VideoHeight"));
            Assert.Equal("H.264", (string)ffmpeg.Element("VideoCodec"));
            Assert.Equal("25", (string)ffmpeg.Element("VideoFrameRate"));
            Assert.Equal("2", (string)ffmpeg.Element("VideoDuration"));
            Assert.Equal("5.1", (string)ffmpeg.Element("AudioChannels"));
            Assert.Equal("6", (string)ffmpeg.Element("AudioChannelsCombined"));

            // several launches at once, as the readers then lag behind the exit
            Parallel.For(0, 8, new ParallelOptions { MaxDegreeOfParallelism = 4 }, i =>
            {
                // Each static helper starts its own ffmpeg run, so eight iterations on up to four
                // threads overlap their launches.
                Assert.Equal(1280, FFMPEG.GetWidth(video));
                Assert.Equal(720, FFMPEG.GetHeight(video));
                Assert.Equal("16:9", FFMPEG.GetAspect(video));
            });
        }

        [Fact]
        public void MissingFileGivesOnlyTheError()
        {
            // All four letters are given, yet a missing file stops the report after File and
            // Error.
            XElement report = Media.Report(Path.Combine(Media.Folder, "missing.mkv"), "CFMP");
            Assert.Equal(new[] { "File", "Error" }, report.Elements().Select(e => e.Name.LocalName).ToArray());
            Assert.Equal("File does not exist", (string)report.Element("Error"));
        }

        [Fact]
        public void FastFileInfoReadsTheFileAndSplitsBackslashPaths()
        {
            string path = Path.Combine(Media.Folder, "info.bin");
            File.WriteAllBytes(path, new byte[1234]);
            FastFileInfo info = new FastFileInfo(path);
            Assert.Equal(1234, info.Length);
            // FastFileInfo's time must equal File.GetLastWriteTime, which is in local time.
            Assert.Equal(File.GetLastWriteTime(path), info.LastWriteTime);

            // Backslash paths are split at backslashes on any platform, and the extension comes
            // from the last dot only.
            FastFileInfo windows = new FastFileInfo("C:\\films\\a.b.mkv");
            Assert.Equal("a.b.mkv", windows.Name);
            Assert.Equal(".mkv", windows.Extension);
            Assert.Equal("C:\\films", windows.DirectoryName);
            // A file at a drive root keeps the trailing backslash in its directory name, unlike
            // C:\films above.
            Assert.Equal("C:\\", new FastFileInfo("C:\\x.avi").DirectoryName);
        }
    }
}
