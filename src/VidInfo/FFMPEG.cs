/*
 * Runs ffmpeg against one video file, keeps the text it prints about that file, and reads picture
 * size, aspect, codecs, audio channels, frequency, bitrates, frame rate, duration and a quality
 * label out of that text on demand. The constructor that takes a file name hands the path to a
 * LaunchFFMPEGForInfo helper. The helper starts the process, collects its standard output and
 * error into one string, and returns that string once the process ends or after about 30 seconds.
 * Each property parses the stored string again on every read, and nothing is cached. Aspect,
 * Quality and QualityShort build on Width and Height, while AudioChannelsCombined and VideoBitrate
 * build on other properties.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.IO;
using System.Diagnostics;
using System.Security.Cryptography;


namespace VidInfo
{
    public class FFMPEG
    {
        /// <summary>
        /// Set true only when the file exists and the ffmpeg run returned without throwing; it does
        /// not mean the output held a video line, so the getters can still fall back to 0, empty or
        /// "unknown".
        /// </summary>
        public bool Valid = false;
        /// <summary>
        /// All text captured from ffmpeg, each line ending in "\r\n"; every getter reads from it,
        /// and it stays empty when the file is missing or the run threw.
        /// </summary>
        string sResultChunk = string.Empty;
        /// <summary>
        /// Path given to the constructor, used only for the extension test in VideoBitrate; it
        /// stays empty for the size-only and default constructors.
        /// </summary>
        string FileAnalyzed = string.Empty;

        /// <summary>
        /// Leaves the captured text empty, so each getter returns its fallback value.
        /// </summary>
        public FFMPEG()
        {

        }

        /// <summary>
        /// Holds only a picture size, written as ffmpeg prints it, so that another probe's size
        /// goes through the same Aspect and Quality rules.
        /// </summary>
        internal FFMPEG(int width, int height)
        {
            // The ", " before the size is needed because Width and Height only match a size that
            // follows a comma and a space. With no "Duration:" or ": Audio: " line present, the
            // duration, audio and bitrate getters find nothing to parse.
            this.sResultChunk = ": Video: , " + width.ToString() + "x" + height.ToString() + "\r\n";
        }

        public FFMPEG(string sFileName)
        {
            if (DiskTools.FileExists(sFileName) == false)
            {
                this.Valid = false;
                return;
            }

            // Any exception from starting or reading ffmpeg, such as the executable not being
            // found, is swallowed here and leaves Valid false with no captured text.
            try
            {
                this.sResultChunk = LaunchFFMPEG(sFileName);
                this.FileAnalyzed = sFileName;
                this.Valid = true;
            }
            catch
            {
                this.Valid = false;
            }
        }

        public string Aspect
        {
            get
            {
                // The video line is kept for the fallback below, which reads ffmpeg's own ratio
                // text when the size cannot be used.
                string sAspectChunk = Utils.ChopperBlank(this.sResultChunk, ": Video: ", "\r\n");
                string sResult = "unknown";

                try
                {
                    // Retry using Exact Height & Width
                    double aspectRatio = Utils.CDbl(this.Width, 0) / Utils.CDbl(this.Height, 0);
                    // No height gives NaN or infinity, not an exception: the old way is used then
                    if (double.IsNaN(aspectRatio) || double.IsInfinity(aspectRatio)) throw new DivideByZeroException();

                    // Ratios fall into bands by upper bound, and the first match wins. For
                    // example, 720x480 gives 1.5 and "4:3", 1920x1080 gives 1.78 and "16:9",
                    // 1920x1040 gives 1.85 and "1.85:1", and 1920x800 gives 2.4 and "2.35:1".
                    if (aspectRatio <= 1.50)
                    {
                        sResult = "4:3";
                    }
                    else if (aspectRatio <= 1.70)
                    {
                        sResult = "5:3";
                    }
                    else if (aspectRatio <= 1.80)
                    {
                        sResult = "16:9";
                    }
                    else if (aspectRatio <= 2.00)
                    {
                        sResult = "1.85:1";
                    }
                    else
                    {
                        sResult = "2.35:1";
                    }
                }
                catch
                {
                    // This is the old way..
                    if (sAspectChunk.Contains(" 4:3"))
                    {
                        // Ratios are tried in order against the video line, such as " 4:3" inside
                        // "[PAR 1:1 DAR 4:3]". The leading space keeps " 4:3" from matching inside
                        // "14:3".
                        sResult = "4:3";
                    }
                    else if (sAspectChunk.Contains(" 5:3"))
                    {
                        sResult = "16:9";
                    }
                    else if (sAspectChunk.Contains(" 15:9"))
                    {
                        sResult = "16:9";
                    }
                    else if (sAspectChunk.Contains(" 16:9"))
                    {
                        sResult = "16:9";
                    }
                    else if (sAspectChunk.Contains(" 11:6"))
                    {
                        sResult = "16:9";
                    }
                    else if (sAspectChunk.Contains(" 39:22"))
                    {
                        sResult = "2.35:1";
                    }
                    else if (sAspectChunk.Contains(" 49:20"))
                    {
                        sResult = "2.35:1";
                    }
                    else
                    {
                        // Reached when the size could not be parsed and no listed ratio appears,
                        // which includes an empty capture; the result stays "unknown".
                        Utils.Logger("WARNING:  unknown aspect " + sResultChunk);
                    }
                }

                return sResult;
            }
        }


        public string AspectForMB
        {
            get
            {
                // Turns the Aspect label into width over height with two decimals. For example,
                // "16:9" gives 1.78 and "1.78:1", "4:3" gives "1.33:1", and "2.35:1" splits into
                // 2.35 and 1, giving "2.35:1".
                string sResult = "0.00:1";

                try
                {
                    var widthAndHeight = Utils.SubStringsDups(Aspect, @":");

                    var val = Utils.CDbl(widthAndHeight[0], 0) / Utils.CDbl(widthAndHeight[1], 0);

                    return val.ToString("0.00") + ":1";
                }
                catch { }

                // Reached only when a step in the try throws, for example when the split or the
                // indexing fails.
                return sResult;
            }
        }


        // bad aspect example:
        //    Duration: 00:48:28.81, start: 0.000000, bitrate: 1574 kb/s
        //  Stream #0.0: Video: mpeg1video, yuv420p, 480x356 [PAR 1:1 DAR 7:4], 1452 kb/s, 29.92 fps, 29.92 tbr, 1k tbn, 29.92 tbc
        //  Stream #0.0   45 min, 1036 MB
        //
        // cleanup:
        //  Stream #0.0: Video: mpeg1video, yuv420p, 480x356 [PAR 1:1 DAR 7:4], 1452 kb/s, 29.92 fps
        //
        public int Width
        {
            get
            {
                string sWidthChunk = Utils.ChopperBlank(this.sResultChunk, ": Video: ", "\r\n");

                // example string:
                // Stream #0.0: Video: wmv2, yuv420p, 720x480 [PAR 1:1 DAR 3:2], q=2-31, 727 kb/s, 29.97 fps, 1k tbn, 29.97 tbc
                // result should be 720x480. . .

                try
                {
                    // Regex.Split puts captured groups into its result array. So ", 720x480"
                    // splits "wmv2, yuv420p, 720x480 [PAR 1:1 DAR 3:2]" into "wmv2, yuv420p",
                    // "720", "x", "480" and the rest, and index 1 is the width. With no match the
                    // array has one element, the index throws, and 0 is returned.
                    return Utils.CInt(Regex.Split(sWidthChunk, @", ([0-9]+)([x]{1})([0-9]+)")[1], 0);
                }
                catch { }

                return 0;
            }
        }

        public int Height
        {
            get
            {
                string sHeightChunk = Utils.ChopperBlank(this.sResultChunk, ": Video: ", "\r\n");

                // example string:
                // Stream #0.0: Video: wmv2, yuv420p, 720x480 [PAR 1:1 DAR 3:2], q=2-31, 727 kb/s, 29.97 fps, 1k tbn, 29.97 tbc
                // result should be 720x480. . .

                try
                {
                    // Same split as Width; index 3 is the height, "480" in the example, and no
                    // match again gives 0.
                    return Utils.CInt(Regex.Split(sHeightChunk, @", ([0-9]+)([x]{1})([0-9]+)")[3], 0);
                }
                catch { }

                return 0;
            }
        }

        public string AudioChannels
        {
            get
            {
                string sRight_AudioChannelsChunk = Utils.ChopperBlank(sResultChunk, ": Audio: ", "\r\n");

                string sResult = string.Empty;


                // When ffmpeg prints a count such as "48000 Hz, 6 channels", the number before "
                // channel" is taken. Otherwise the word between the rate and the next comma is
                // taken, such as "stereo". The "00 Hz, " marker relies on the rate ending in 00,
                // as 44100 and 48000 do.
                if (sRight_AudioChannelsChunk.Contains(" channel"))
                {
                    // example string:
                    // Stream#0.1:Audio: 0x0055, 44100 Hz, stereo, s16, 256 kb / s
                    sResult = Utils.ChopperBlank(sRight_AudioChannelsChunk, "00 Hz, ", " channel");
                }
                else
                {
                    sResult = Utils.ChopperBlank(sRight_AudioChannelsChunk, "00 Hz, ", ",");
                }

                sResult = Utils.Chopper(sResult, null, " (");   // for 5.1 (side)
                sResult = Utils.Chopper(sResult, null, "(");    // for 5.1(side) - w/o a space - happens on DTS mkv where the other<space>( doesn't work

                // in the example string, result should equal stereo.. so we return the 2 channel count...
                // otherwise we pass return whatever was there (5.1 etc..)
                if (sResult == "stereo") return "2";
                // Bare counts become layout names: "3" gives "2.1", "6" and "62" give "5.1", and
                // "8" and "82" give "7.1". Anything else, such as "mono" or "5.1", passes through
                // unchanged.
                if (sResult == "3") return "2.1";
                if (sResult == "6") return "5.1";
                if (sResult == "62") return "5.1";
                if (sResult == "8") return "7.1";
                if (sResult == "82") return "7.1";

                return sResult;
            }
        }

        /// <summary>
        /// Same extraction as AudioChannels, but only "stereo" is mapped, so a count such as "6"
        /// stays "6".
        /// </summary>
        public string AudioChannelsRaw
        {
            get
            {
                string sRight_AudioChannelsChunk = Utils.ChopperBlank(sResultChunk, ": Audio: ", "\r\n");

                string sResult = string.Empty;


                if (sRight_AudioChannelsChunk.Contains(" channel"))
                {
                    // example string:
                    // Stream#0.1:Audio: 0x0055, 44100 Hz, stereo, s16, 256 kb / s
                    sResult = Utils.ChopperBlank(sRight_AudioChannelsChunk, "00 Hz, ", " channel");
                }
                else
                {
                    sResult = Utils.ChopperBlank(sRight_AudioChannelsChunk, "00 Hz, ", ",");
                }

                sResult = Utils.Chopper(sResult, null, " (");   // for 5.1 (side)
                sResult = Utils.Chopper(sResult, null, "(");    // for 5.1(side) - w/o a space - happens on DTS mkv where the other<space>( doesn't work

                // in the example string, result should equal stereo.. so we return the 2 channel count...
                // otherwise we pass return whatever was there (5.1 etc..)
                if (sResult == "stereo") return "2";

                return sResult;
            }
        }


        public string AudioChannelsCombined
        {
            get
            {
                // Adds the two parts of a dotted layout from AudioChannels: "5.1" gives 5 + 1 =
                // "6" and "7.1" gives "8". Values without a dot, such as "2" or "mono", are
                // returned as they are.
                string sRight_AudioChannelsChunk = AudioChannels;

                if (sRight_AudioChannelsChunk.Contains(".") == false)
                {
                    return sRight_AudioChannelsChunk;
                }

                return (Utils.CInt(Utils.SubStrings(sRight_AudioChannelsChunk, ".")[0], 0) + Utils.CInt(Utils.SubStrings(sRight_AudioChannelsChunk, ".")[1], 0)).ToString();

            }
        }


        public string VideoFrameRate
        {
            get
            {
                // example string:
                // Stream #0.0: Video: wmv2, yuv420p, 720x480 [PAR 1:1 DAR 3:2], q=2-31, 727 kb/s, 29.97 fps, 1k tbn, 29.97 tbc
                // result should be 29.97
                string sRight_VideoFrameRateChunk = Utils.ChopperBlank(sResultChunk, ": Video: ", "\r\n");

                // Narrows to the text between the first ", " and " tbr", then to the part after
                // "fps, ". For example, "h264, yuv420p, 1920x1080, 23.98 fps, 23.98 tbr" becomes
                // "yuv420p, 1920x1080, 23.98 fps, 23.98" and then "23.98".
                sRight_VideoFrameRateChunk = Utils.ChopperBlank(sRight_VideoFrameRateChunk, ", ", " tbr");
                if (sRight_VideoFrameRateChunk.Contains("fps")) sRight_VideoFrameRateChunk = Utils.ChopperBlank(sRight_VideoFrameRateChunk, "fps, ", string.Empty);
                // 23.98 (tbr)
                if (sRight_VideoFrameRateChunk.Contains("kb/s")) sRight_VideoFrameRateChunk = Utils.ChopperBlank(sRight_VideoFrameRateChunk, "kb/s, ", string.Empty);

                while (sRight_VideoFrameRateChunk.Contains(","))
                {
                    // 23.98 (tbr), 1k (tbn), 
                    sRight_VideoFrameRateChunk = Utils.Chopper(sRight_VideoFrameRateChunk, @",", string.Empty).Trim();
                }

                // do not trim
                return sRight_VideoFrameRateChunk;
            }
        }

        public string AudioCodec
        {
            get
            {
                // The codec is the first comma-separated field of the audio line with its
                // parentheses, such as "dts (DTS-HD MA)".
                string sRight_AudioCodecChunk = Utils.ChopperBlank(Utils.ChopperBlank(sResultChunk, ": Audio: ", "\r\n"), string.Empty, ",");

                // DTS variants differ only in the parenthesised profile, so they are matched
                // case-insensitively before the parentheses are cut.
                if (sRight_AudioCodecChunk.ToLower() == "dts (dts-ma)") return "DTS-HD MA";
                if (sRight_AudioCodecChunk.ToLower() == "dts (dts-hd ma)") return "DTS-HD MA";
                if (sRight_AudioCodecChunk.ToLower() == "dts (dts-hd/core)" /*old ffmpeg*/) return "DTS-HD MA";

                if (sRight_AudioCodecChunk.ToLower() == "dts (dts-hd)" /*2011-08-01..*/) return "DTS-HD";
                if (sRight_AudioCodecChunk.ToLower() == "dts (dts-es)" /*2010-09-15*/) return "DTS-ES";

                // After these two cuts "aac (LC)" becomes "aac", and "dts (DTS)" becomes "dts".
                sRight_AudioCodecChunk = Utils.Chopper(sRight_AudioCodecChunk, null, " (");
                sRight_AudioCodecChunk = Utils.Chopper(sRight_AudioCodecChunk, null, "(");

                if (sRight_AudioCodecChunk.ToLower() == "a_dts") return "DTS";
                if (sRight_AudioCodecChunk.ToLower() == "dca") return "DTS";
                if (sRight_AudioCodecChunk.ToLower() == "vorbis") return "Vorbis";
                // These checks compare case-sensitively, unlike the lowercased ones above.
                if (sRight_AudioCodecChunk == "DTSVorbis") return "DTS";
                if (sRight_AudioCodecChunk == "MPEG Audio") return "MP3";
                if (sRight_AudioCodecChunk == "MPEG") return "MP3";
                if (sRight_AudioCodecChunk == "AC-3") return "AC3";
                
                // Unmapped names are uppercased, so "aac" gives "AAC" and "ac3" gives "AC3".
                return sRight_AudioCodecChunk.ToUpper();
            }
        }


        public string AudioCodecRaw
        {
            get
            {
                // Same field and parenthesis cut as AudioCodec but with no renaming, so "dts
                // (DTS-HD MA)" gives "DTS".
                string sRight_AudioCodecChunk = Utils.ChopperBlank(Utils.ChopperBlank(sResultChunk, ": Audio: ", "\r\n"), string.Empty, ",");

                sRight_AudioCodecChunk = Utils.Chopper(sRight_AudioCodecChunk, null, " (");
                sRight_AudioCodecChunk = Utils.Chopper(sRight_AudioCodecChunk, null, "(");
                
                return sRight_AudioCodecChunk.ToUpper();
            }
        }


        public string AudioFreq
        {
            get
            {
                // Takes the text between the first ", " and " Hz" of the audio line, so "aac,
                // 48000 Hz, stereo" gives "48000" without a unit.
                return Utils.ChopperBlank(Utils.ChopperBlank(sResultChunk, ": Audio: ", "\r\n"), ", ", " Hz");
            }
        }


        public string AudioBitrate
        {
            get
            {
                string sRight_AudioBitrateChunk = Utils.ChopperBlank(sResultChunk, ": Audio: ", "\r\n");

                if (sRight_AudioBitrateChunk.Contains(", "))
                {
                    // Only the last comma-separated field is read, so "..., s16, 256 kb/s" gives
                    // "256". When that field is not a bitrate, the conversion uses its fallback of
                    // 0, and a line with no ", " returns an empty string.
                    string sBitratePart = sRight_AudioBitrateChunk.Substring(sRight_AudioBitrateChunk.LastIndexOf(", ") + 2);
                    return Utils.CInt(Utils.ChopperBlank(sBitratePart, string.Empty, " kb/s"), 0).ToString();
                }
                else return string.Empty;
            }
        }

        public string VideoCodec
        {
            get
            {
                string sRaw = Utils.ChopperBlank(Utils.ChopperBlank(sResultChunk, ": Video: ", "\r\n"), string.Empty, ",");

                // XviD is checked on the whole first field before the parentheses are cut, so a
                // tag inside them, as in "mpeg4 (XVID)", still counts.
                if (sRaw.ToLower().Contains("xvid")) return "XviD";


                sRaw = Utils.Chopper(sRaw, null, " (");
                sRaw = Utils.Chopper(sRaw, null, "(");

                // Exact, case-sensitive matches map ffmpeg codec names to display names, and the
                // first match wins.
                if (sRaw == "mpegvideo") return "MPEG-1";
                if (sRaw == "mpeg1video") return "MPEG-1";

                if (sRaw == "mpeg2video") return "MPEG-2";

                if (sRaw == "MPEG-4 Visual") return "MPEG-4";
                if (sRaw == "msmpeg4v1") return "MPEG-4";
                if (sRaw == "msmpeg4v2") return "MPEG-4";
                if (sRaw == "msmpeg4") return "MPEG-4";
                if (sRaw == "mpeg4") return "MPEG-4";
                if (sRaw == "mpeg4v1") return "MPEG-4";
                if (sRaw == "mpeg4v2") return "MPEG-4";
                if (sRaw == "m4v") return "MPEG-4";
                if (sRaw == "mov") return "MPEG-4";
                if (sRaw == "mp4") return "MPEG-4";
                if (sRaw == "m4a") return "MPEG-4";
                if (sRaw == "3gp") return "MPEG-4";
                if (sRaw == "3g2") return "MPEG-4";
                if (sRaw == "mj2") return "MPEG-4";

                if (sRaw == "h264") return "H.264";

                if (sRaw == "libx264") return "x264";

                if (sRaw == "libxvid") return "XviD";

                if (sRaw == "wmv1") return "WMV7";
                if (sRaw == "wmv2") return "WMV8";
                if (sRaw == "wmv3") return "WMV9";

                if (sRaw == "rv10") return "RV 1.0";
                if (sRaw == "rv20") return "RV 2.0";
                if (sRaw == "rv30") return "RV 3.0";
                if (sRaw == "rv40") return "RV 4.0";

                if (sRaw == "flv") return "Flash";


                // VideoCodecRaw keeps the parenthesised part. So "hevc (dvhe)" is cut to "hevc"
                // here but still contains DVHE there, and gives "DV HEVC".
                if (sRaw.ToLower().Contains("dvhe") || VideoCodecRaw.ToLower().Contains("dvhe")) return "DV HEVC";


                // Names not listed are uppercased, so "hevc" gives "HEVC".
                return sRaw.ToUpper();
            }
        }

        /// <summary>
        /// Uppercases the whole first field of the video line with its parentheses, and only then
        /// replaces "AVC". This way the replacement applies whatever case ffmpeg printed.
        /// </summary>
        public string VideoCodecRaw
        {
            get
            {
                // Stream#0.0:Video: mpeg2video, yuv420p
                return Utils.ChopperBlank(Utils.ChopperBlank(sResultChunk, ": Video: ", "\r\n"), string.Empty, ",").ToUpper().Replace("AVC", "H.264");
            }
        }


        public string VideoBitrate
        {
            get
            {
                int bitrate = 0;
                // DVR-MS and WTV recordings skip the stream figure and use the overall bitrate
                // below. The extension test ignores case and never matches when FileAnalyzed is
                // empty.
                if (!(this.FileAnalyzed.ToLower().EndsWith(".dvr-ms") || this.FileAnalyzed.ToLower().EndsWith(".wtv")))
                {
                    // The stream bitrate sits between the "], " that closes the PAR/DAR brackets
                    // and " kb/s", so "480x356 [PAR 1:1 DAR 7:4], 1452 kb/s" gives 1452.
                    bitrate = Utils.CInt(Utils.ChopperBlank(Utils.ChopperBlank(sResultChunk, ": Video: ", "\r\n"), "], ", " kb/s"), 0);
                }

                // A zero stream figure falls back to the container bitrate on the Duration line
                // minus the audio bitrate. For example, "bitrate: 1574 kb/s" with 128 kb/s audio
                // gives 1446.
                if (bitrate == 0)
                {
                    // now we want bitrate from the topiest level and remove the audio..
                    bitrate = Utils.CInt(Utils.ChopperBlank(Utils.ChopperBlank(sResultChunk, "Duration: ", "\r\n"), "bitrate: ", " kb/s"), 0);
                    bitrate = bitrate - Utils.CInt(this.AudioBitrate, 0);
                }

                return bitrate.ToString();
            }
        }

        public TimeSpan Length
        {
            get
            {
                try
                {
                    // The text between "Duration: " and ", " is split on colons, so "00:48:28.81"
                    // gives 0 hours, 48 minutes and 28.81 seconds. The seconds are truncated to
                    // 28, so fractions are lost.
                    var sVal = Utils.SubStringsDups(Utils.ChopperBlank(this.sResultChunk, "Duration: ", ", "), @":");

                    return new TimeSpan(Utils.CInt(sVal[0], 0), Utils.CInt(sVal[1], 0), (int)Utils.CDbl(sVal[2], 0));
                }
                catch { }

                // Reached when any step above throws, and gives a zero length.
                return new TimeSpan(0, 0, 0);
            }
        }

        public string Quality
        {
            get
            {
                // Rules are checked top to bottom and the first match wins, so order matters. The
                // exact legacy sizes come before the general bands; otherwise 1024x768 would land
                // in "Standard (480p)" and 640x480 in "Sub-Standard".
                int qWidth = this.Width;
                int qHeight = this.Height;

                // 8k
                // 7680 x 3110
                if (qWidth >= 7600 && qHeight >= 3110) { return "Phenomenal (8K UHD)"; }

                // Legacy HD
                // 1024 768 XGA
                if (qWidth == 1024 && qHeight == 768) { return "Great (XGA)"; }

                // 800 600 SVGA
                if (qWidth == 800 && qHeight == 600) { return "Good (SVGA)"; }

                // 640 480 VGA
                if (qWidth == 640 && qHeight == 480) { return "Standard (VGA)"; }

                // 320 240 QVGA
                if (qWidth == 320 && qHeight == 240) { return "Sub-Standard (QVGA)"; }


                // New HD  [just inside 27" HDTV presets]

                // 8k (-like)
                if (qWidth >= 6400 && qHeight >= 2600) { return "Phenomenal (8K-like UHD)"; }

                // 4k
                if (qWidth >= 3824 && qHeight >= 2144) { return "Superior (4K UHD)"; }

                // 1458
                if (qWidth >= 2552 && qHeight >= 1432) { return "Excellent (1458p HD)"; }

                // 1080
                if (qWidth >= 1916 && qHeight >= 1076) { return "Excellent (1080p HD)"; }

                // 3300 CBC 1080-like
                if (qWidth >= 1916 && qHeight >= 796) { return "Great (1080-like HD)"; }

                // 972 (or lower 1080)
                if (qWidth >= 1724 && qHeight >= 968) { return "Great (972p HD)"; }

                // 720
                if (qWidth >= 1276 && qHeight >= 716) { return "Great (720p HD)"; }

                // 3300 unknown 720-like
                if (qWidth >= 1276 && qHeight >= 528) { return "Good (720-like HD)"; }

                //960x540
                if (qWidth >= 1062 && qHeight >= 596) { return "Good (600p)"; }

                // 480
                if (qWidth >= 850 && qHeight >= 476) { return "Standard (480p)"; }

                // 3300 SD TV
                if (qWidth >= 720 && qHeight >= 300) { return "Standard (DVD)"; }

                // under SD
                if (qWidth >= 600 && qHeight >= 250) { return "Sub-Standard"; }

                // under SD
                if (qWidth >= 480 && qHeight >= 200) { return "Sub-Standard"; }

                // Each band's bounds sit a few pixels under the nominal size, such as 1916x1076
                // for 1080p, and both sides must pass. For example, 1920x800 misses 1080p on
                // height and becomes "Great (1080-like HD)". A width or height of 0, as a failed
                // parse gives, reaches "unknown" below.
                if (qWidth >= 320 && qHeight >= 120) { return "Poor"; }

                // if any resoltuion exists, it has to be;
                if (qWidth >= 1 && qHeight >= 1) return "Terrible";

                // all else
                return "unknown";
            }
        }


        public string QualityShort
        {
            get
            {
                // Uses the same bands as Quality but without the exact legacy sizes or "Terrible".
                // So 1024x768 gives "480p", and any size failing 320x120 gives "unknown". The
                // 1080-like band reports "972p" and the 720-like band reports "600p".
                int qWidth = this.Width;
                int qHeight = this.Height;

                // New HD  [just inside 27" HDTV presets]
                // 8k (-like)
                if (qWidth >= 6400 && qHeight >= 2600) { return "4320p"; }

                // 4k
                if (qWidth >= 3824 && qHeight >= 2144) { return "2160p"; }

                // 1458
                if (qWidth >= 2552 && qHeight >= 1432) { return "1458p"; }

                // 1080
                if (qWidth >= 1916 && qHeight >= 1076) { return "1080p"; }

                // 3300 CBC 1080-like
                if (qWidth >= 1916 && qHeight >= 796) { return "972p"; }

                // 972 (or lower 1080)
                if (qWidth >= 1724 && qHeight >= 968) { return "972p"; }

                // 720
                if (qWidth >= 1276 && qHeight >= 716) { return "720p"; }

                // 3300 unknown 720-like
                if (qWidth >= 1276 && qHeight >= 528) { return "600p"; }

                //960x540
                if (qWidth >= 1062 && qHeight >= 596) { return "600p"; }

                // 480
                if (qWidth >= 850 && qHeight >= 476) { return "480p"; }

                // 3300 SD TV
                if (qWidth >= 720 && qHeight >= 300) { return "DVD"; }

                // under SD
                if (qWidth >= 600 && qHeight >= 250) { return "SD"; }

                // under SD
                if (qWidth >= 480 && qHeight >= 200) { return "LOW"; }

                if (qWidth >= 320 && qHeight >= 120) { return "LOW"; }

                // all else
                return "unknown";
            }
        }



        #region "Shortcuts"

        /// <summary>
        /// Each shortcut starts its own ffmpeg run. For a missing file, aspect comes back "unknown"
        /// with a logged warning, and width and height come back 0.
        /// </summary>
        public static string GetAspect(string sFileName)
        {
            FFMPEG ffmpeg = new FFMPEG(sFileName);
            return ffmpeg.Aspect;
        }


        public static int GetWidth(string sFileName)
        {
            FFMPEG ffmpeg = new FFMPEG(sFileName);
            return ffmpeg.Width;
        }

        public static int GetHeight(string sFileName)
        {
            FFMPEG ffmpeg = new FFMPEG(sFileName);
            return ffmpeg.Height;
        }

        #endregion



        /// <summary>
        /// A fresh helper per call gives each run its own buffer and lock.
        /// </summary>
        private static string LaunchFFMPEG(string sVideoFile)
        {
            FFMPEG.LaunchFFMPEGForInfo ffmpeg = new FFMPEG.LaunchFFMPEGForInfo();
            
            return ffmpeg.Go(sVideoFile);
        }



        /// <summary>
        /// Runs one ffmpeg process and gathers everything it prints. Its two handlers run on reader
        /// threads while Go waits, so they share the buffer through locker.
        /// </summary>
        class LaunchFFMPEGForInfo
        {
            private object locker = new object();

            private string FFMPEG_Data = string.Empty;


            /// <summary>
            /// ffmpeg prints its description of the input on standard error, so this handler
            /// gathers most of the text the getters parse. Null Data marks the end of the stream
            /// and is skipped, as are empty lines.
            /// </summary>
            private void pFFMPEG_ErrorDataReceived(object sender, DataReceivedEventArgs e)
            {
                lock (this.locker)
                {
                    if (!string.IsNullOrEmpty(e.Data))
                    {
                        this.FFMPEG_Data += (e.Data + "\r\n");
                    }
                }
            }


            /// <summary>
            /// Appends to the same buffer as the error handler, so lines from both streams
            /// interleave in the order they arrive.
            /// </summary>
            private void pFFMPEG_OutputDataReceived(object sender, DataReceivedEventArgs e)
            {
                lock (this.locker)
                {
                    if (!string.IsNullOrEmpty(e.Data))
                    {
                        this.FFMPEG_Data += (e.Data + "\r\n");
                    }
                }
            }

            public string Go(string sVideoFile)
            {
                // Cleared so that a reused helper returns only this run's text.
                this.FFMPEG_Data = string.Empty;

                using (var pFFMPEG = new Process())
                {
                    DateTime DateTimeStart = DateTime.Now;
                    ProcessStartInfo sInfo = new ProcessStartInfo();

                    sInfo.UseShellExecute = false;
                    sInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    // Double quotes are removed from the path so it stays one quoted argument, and
                    // a null path becomes an empty one. -vn and -an disable video and audio and no
                    // output file is named, so ffmpeg only describes the input and exits.
                    sInfo.Arguments = "-i \"" + (sVideoFile ?? string.Empty).Replace("\"", string.Empty) + "\" -vn -an";

                    sInfo.RedirectStandardInput = true;
                    sInfo.RedirectStandardOutput = true;
                    sInfo.RedirectStandardError = true;

                    sInfo.StandardOutputEncoding = Encoding.UTF8;

                    // Found through PATH, not an absolute location; "ffmpeg.exe" on Windows and
                    // "ffmpeg" elsewhere, as VideoInfo starts ffprobe.
                    sInfo.FileName = (Utils.WindowsEnvironment ? "ffmpeg.exe" : "ffmpeg");
                    sInfo.CreateNoWindow = true;

                    sInfo.WorkingDirectory = Directory.GetCurrentDirectory();

                    pFFMPEG.StartInfo = sInfo;
                    pFFMPEG.EnableRaisingEvents = true;
                    // Both handlers are attached before Start, and BeginOutputReadLine and
                    // BeginErrorReadLine then raise them line by line on other threads.
                    pFFMPEG.OutputDataReceived += new DataReceivedEventHandler(pFFMPEG_OutputDataReceived);
                    pFFMPEG.ErrorDataReceived += new DataReceivedEventHandler(pFFMPEG_ErrorDataReceived);
                    
                    pFFMPEG.Start();

                    pFFMPEG.BeginOutputReadLine();
                    pFFMPEG.BeginErrorReadLine();

                    // Make this a bit nicer..
                    try { pFFMPEG.PriorityClass = ProcessPriorityClass.BelowNormal; }
                    catch { }

                    // Polls every 10 ms for up to 30 seconds, counted from before the start. The
                    // Kill that follows ends a run still going, and throws harmlessly into its
                    // empty catch when the process has already exited.
                    do
                    {
                        Thread.Sleep(10);

                        if (pFFMPEG.HasExited) break;

                    } while ((DateTime.Now - DateTimeStart).TotalSeconds < 30);


                    // Kill if needed..
                    try { pFFMPEG.Kill(); }
                    catch { }

                    // Waits for the exit and for both readers to reach the end of their streams
                    pFFMPEG.WaitForExit();
                }
                // Reads under the lock so that the handlers' last appends are seen.
                lock (this.locker) { return this.FFMPEG_Data; }

            }

        }

    }
}
