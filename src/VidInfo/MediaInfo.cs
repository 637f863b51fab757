/*
 * Wraps the native MediaInfo library for one file. The path constructor opens a handle and decides
 * Valid. After that, each property or method asks the library again through Get or Count, and only
 * the chosen audio stream is cached. Raw strings become numbers through Utils.CDbl and Utils.CInt,
 * and names follow FFMPEG's and Utils' mappings. Audio rating and stream choice are handed to
 * ffprobe.VideoInfo as rebuilt ffprobe stream records, and the finalizer frees the handle.
 */
using System;
using System.Runtime.InteropServices;

namespace VidInfo
{
    /// <summary>
    /// Reads one file with the MediaInfo library: MediaInfo.dll on Windows, and under Mono the
    /// program's config maps that name to Debian's libmediainfo.so.0. Values are asked of the
    /// library on each access; a missing stream gives "", false or 0.
    /// </summary>
    public class MediaInfo
    {
        public bool Valid = false;
        /// <summary>
        /// Stays zero for the parameterless constructor, which makes Get return "" and Count return
        /// 0.
        /// </summary>
        private IntPtr Handle = IntPtr.Zero;
        /// <summary>
        /// -1 means no audio stream has been chosen yet.
        /// </summary>
        private int _WhichStreamToUseForAudio = -1;

        // The library's stream kinds and info kinds
        private const int General = 0;
        private const int Video = 1;
        private const int Audio = 2;
        private const int Text = 3;
        /// <summary>
        /// Get passes InfoText as the kind of info and InfoName as the kind of search, so it looks
        /// a parameter up by name and returns its text.
        /// </summary>
        private const int InfoName = 0;
        private const int InfoText = 1;

        /// <summary>
        /// The A entry points pass and return ANSI strings, matching DllImport's default string
        /// marshalling and the PtrToStringAnsi read in Get.
        /// </summary>
        [DllImport("MediaInfo.dll")]
        private static extern IntPtr MediaInfoA_New();
        [DllImport("MediaInfo.dll")]
        private static extern IntPtr MediaInfoA_Open(IntPtr handle, string fileName);
        [DllImport("MediaInfo.dll")]
        private static extern IntPtr MediaInfoA_Get(IntPtr handle, int streamKind, IntPtr streamNumber, string parameter, int kindOfInfo, int kindOfSearch);
        [DllImport("MediaInfo.dll")]
        private static extern IntPtr MediaInfoA_Count_Get(IntPtr handle, int streamKind, IntPtr streamNumber);
        [DllImport("MediaInfo.dll")]
        private static extern void MediaInfoA_Close(IntPtr handle);
        [DllImport("MediaInfo.dll")]
        private static extern void MediaInfoA_Delete(IntPtr handle);

        public MediaInfo()
        {

        }

        public MediaInfo(string path)
        {
            // The handle must be set before Get is called below, or Get would return "" and Valid
            // would always be false.
            this.Handle = MediaInfoA_New();
            // Valid only when the library opened the file and knew its format
            this.Valid = (MediaInfoA_Open(this.Handle, path) != IntPtr.Zero) && Utils.ValidText(Get(General, 0, "Format"));
        }

        ~MediaInfo()
        {
            if (this.Handle == IntPtr.Zero) return;
            MediaInfoA_Close(this.Handle);
            MediaInfoA_Delete(this.Handle);
        }

        private string Get(int streamKind, int streamNumber, string parameter)
        {
            if (this.Handle == IntPtr.Zero) return string.Empty;
            // A null result pointer becomes "" through PtrToStringAnsi and the ?? fallback, so
            // callers never see null.
            return Marshal.PtrToStringAnsi(MediaInfoA_Get(this.Handle, streamKind, (IntPtr)streamNumber, parameter, InfoText, InfoName)) ?? string.Empty;
        }

        private int Count(int streamKind)
        {
            if (this.Handle == IntPtr.Zero) return 0;
            // The result is read as the number of streams of this kind, for example 2 for a file
            // with two audio streams.
            return (int)MediaInfoA_Count_Get(this.Handle, streamKind, (IntPtr)(-1));
        }

        public int Width
        {
            // A missing value gives "", which CDbl turns into NaN and Convert.ToInt32 rejects, so
            // CInt returns 0; "1280" gives 1280.
            get { return Utils.CInt(Get(Video, 0, "Width"), 0); }
        }

        public int Height
        {
            get { return Utils.CInt(Get(Video, 0, "Height"), 0); }
        }

        // Aspect and quality follow FFMPEG's rules for the same size
        public string Aspect
        {
            get { return new FFMPEG(Width, Height).Aspect; }
        }

        public string AspectForMB
        {
            get { return new FFMPEG(Width, Height).AspectForMB; }
        }

        public string Quality
        {
            get { return new FFMPEG(Width, Height).Quality; }
        }

        public string QualityShort
        {
            get { return new FFMPEG(Width, Height).QualityShort; }
        }

        /// <summary>
        /// kb/s, as FFMPEG gives it.
        /// </summary>
        public string VideoBitrate
        {
            // Bits per second in, kb/s out: "1500000" gives "1500", and a blank value gives "0".
            get { return (Utils.CDbl(Get(Video, 0, "BitRate")) / 1000).ToString("0"); }
        }

        public string VideoFrameRate
        {
            get
            {
                string sRate = Get(Video, 0, "FrameRate");
                // "25.000" gives "25" and "29.97002997" gives "29.97"; a blank value stays ""
                // instead of becoming "0".
                return (Utils.ValidText(sRate) ? Utils.CDbl(sRate).ToString("0.###") : string.Empty);
            }
        }

        public string VideoScanType
        {
            get
            {
                string sScan = Get(Video, 0, "ScanType");
                // Any non-blank value other than "Progressive" gives "Interlaced"; a blank value
                // counts as progressive.
                return (Utils.ValidText(sScan) && sScan != "Progressive" ? "Interlaced" : "Progressive");
            }
        }

        /// <summary>
        /// The codec named as FFMPEG.VideoCodec names it.
        /// </summary>
        public string VideoCodec
        {
            get
            {
                string sFormat = VideoCodecRaw;
                // The codec ID check comes first, so an XviD stream is named XviD whatever its
                // format is.
                if (Get(Video, 0, "CodecID").ToLower().Contains("xvid")) return "XviD";
                if (sFormat == "AVC") return "H.264";
                if (sFormat == "MPEG-4 Visual") return "MPEG-4";
                // Any "1" in the format version means MPEG-1; a blank or other version means
                // MPEG-2.
                if (sFormat == "MPEG Video") return (Get(Video, 0, "Format_Version").Contains("1") ? "MPEG-1" : "MPEG-2");
                // Other formats are only uppercased, so "HEVC" stays "HEVC"; a file with no video
                // stream gives "".
                return sFormat.ToUpper();
            }
        }

        public string VideoCodecFriendly
        {
            get
            {
                string sInfo = Get(Video, 0, "Format/Info");
                return (Utils.ValidText(sInfo) ? sInfo : "unknown");
            }
        }

        public string VideoCodecRaw
        {
            get { return Get(Video, 0, "Format"); }
        }

        public TimeSpan Length
        {
            // Duration is read as milliseconds: "2000" gives 2 s, and a blank value gives
            // TimeSpan.Zero.
            get { return TimeSpan.FromMilliseconds(Utils.CDbl(Get(General, 0, "Duration"))); }
        }

        public int NumberOfAudioStreams
        {
            get { return Count(Audio); }
        }

        public int NumberOfSubtitleStreams
        {
            get { return Count(Text); }
        }

        /// <summary>
        /// 0 to 5, by the rules of ffprobe's VideoInfo.RateAudioQuality for this stream's codec,
        /// bit rate and channels.
        /// </summary>
        public double RateAudioQuality(int i)
        {
            // The stream is put alone into a fresh VideoInfo, so it is rated there at index 0
            // whatever i was here.
            ffprobe.VideoInfo rating = new ffprobe.VideoInfo();
            rating.FileStreams.Add(AudioStreamForRating(i));
            return rating.RateAudioQuality(0);
        }

        /// <summary>
        /// The audio stream that ffprobe's VideoInfo.WhichStreamToUseForAudio chooses among these.
        /// </summary>
        public int WhichStreamToUseForAudio
        {
            get
            {
                // Chosen once: the report asks for it many times
                if (this._WhichStreamToUseForAudio != -1) return this._WhichStreamToUseForAudio;
                // One record per audio stream is added in MediaInfo's order 0, 1, 2… before
                // VideoInfo is asked to choose.
                ffprobe.VideoInfo rating = new ffprobe.VideoInfo();
                for (int i = 0; i < NumberOfAudioStreams; i++) rating.FileStreams.Add(AudioStreamForRating(i));
                this._WhichStreamToUseForAudio = rating.WhichStreamToUseForAudio;
                return this._WhichStreamToUseForAudio;
            }
        }

        // The stream's codec, bit rate and channels as an ffprobe stream record
        private ffprobe.VideoInfo.StreamDetails AudioStreamForRating(int i)
        {
            // Codec gets the pretty name, such as "AAC" or "DTS-HD MA", that ffprobe's own records
            // would carry.
            ffprobe.VideoInfo.StreamDetails stream = new ffprobe.VideoInfo.StreamDetails { Kind = ffprobe.VideoInfo.StreamKind.Audio, Codec = AudioCodec(i) };
            // The parts use ffprobe's key=value text form. The bit rate stays in bits per second,
            // as in "bit_rate=384000", and a missing one gives "bit_rate=".
            stream.ffprobe_parts.Add("bit_rate=" + AudioBitrateRaw(i));
            stream.ffprobe_parts.Add("channels=" + AudioChannelsCombined(i));
            stream.ffprobe_parts.Add("profile=" + AudioCodec(i));
            return stream;
        }

        public string AudioLanguage(int i)
        {
            return Get(Audio, i, "Language");
        }

        public bool AudioDefault(int i)
        {
            // Only the exact text "Yes" counts; a blank or other value gives false.
            return Get(Audio, i, "Default") == "Yes";
        }

        /// <summary>
        /// The channel count mapped as FFMPEG.AudioChannels maps it: 6 gives "5.1".
        /// </summary>
        public string AudioChannels(int i)
        {
            string sChannels = AudioChannelsCombined(i);
            if (sChannels == "3") return "2.1";
            if (sChannels == "6") return "5.1";
            if (sChannels == "8") return "7.1";
            return sChannels;
        }

        public string AudioChannelsCombined(int i)
        {
            return Get(Audio, i, "Channel(s)");
        }

        /// <summary>
        /// kb/s; AudioBitrateRaw is bits/s.
        /// </summary>
        public string AudioBitrate(int i)
        {
            return (Utils.CDbl(AudioBitrateRaw(i)) / 1000).ToString("0");
        }

        public string AudioBitrateRaw(int i)
        {
            return Get(Audio, i, "BitRate");
        }

        public string AudioFreq(int i)
        {
            return Get(Audio, i, "SamplingRate");
        }

        public string AudioCodec(int i)
        {
            // Format and profile go through the shared mapping: "AC-3" gives "AC3", and "MPEG
            // Audio" with a profile containing "3" gives "MP3".
            return Utils.PrettyAudioCodec(AudioCodecRaw(i), AudioFormatProfile(i));
        }

        public string AudioCodecRaw(int i)
        {
            return Get(Audio, i, "Format");
        }

        public string AudioFormatProfile(int i)
        {
            return Get(Audio, i, "Format_Profile");
        }

        public bool TextDefault(int i)
        {
            return Get(Text, i, "Default") == "Yes";
        }

        public string TextLanguage(int i)
        {
            return Get(Text, i, "Language");
        }
    }
}
