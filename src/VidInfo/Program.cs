/*
 * Reads one video file's technical details through up to three probing tools (the ffprobe,
 * MediaInfo and FFMPEG wrappers) and prints them to standard output as a single XML document. A
 * separate mode instead compares the two halves of 36 stereo thumbnail images. Main first settles
 * the file path and the set of tools from its arguments, which in the backend branch arrive as an
 * encrypted path plus a letter code. In combined mode the three tool objects are built once and
 * read twice: first merged field by field into CombinedDetails by a per-field priority, then
 * printed tool by tool. Output is collected in one string and written only at the end, and XmlText
 * escapes free-text values.
 */
using System;
using System.Linq;
using System.IO;

namespace VidInfo
{
    /// <summary>
    /// Program holds only the entry point and one escaping helper; all state lives in Main's local
    /// variables.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Main returns silently, printing nothing, in these cases: bad backend arguments, a failed
        /// decryption, a missing marker, an .iso or .bin path, and after either thumbnail mode.
        /// Otherwise it prints one VidInfo document, and errors are reported inside that document
        /// as elements.
        /// </summary>
        static void Main(string[] args)
        {
            // Get the right path as an argument
            string Path = string.Empty;
            // The four Do flags pick which tools run and whether their results are merged. SBS3D
            // and TAB3D switch to the thumbnail comparison instead of XML. Whichever branch below
            // fills these flags also decides how Path is obtained.
            bool FilledInArray = false;
            bool DoMediaInfo    = false;
            bool DoFFMPEG       = false;
            bool DoFFProbe      = false;
            bool DoCombined = false;
            bool SBS3D = false;
            bool TAB3D = false;
            bool DebugMode = false;
            // In DebugMode all tools and the merge are turned on, and at the end the program waits
            // for a key so the console output can be read.
            if (DebugMode)
            {
                SBS3D = false;
                TAB3D = false;
                DoCombined = true;
                DoFFProbe = true;
                DoFFMPEG = true;
                DoMediaInfo = true;
            }
            else if (FilledInArray == true)
            {
                // This mode takes the path as the single argument and enables all tools with
                // merging. Any other argument count prints the usage text and exits.
                if (args.Length != 1)
                {
                    Console.WriteLine("Usage:");
                    Console.WriteLine("    VidInfo.exe [filename]");
                    return;
                }
                Path = args[0];

                // This mode and the debug mode both enable merging, so both end up in the combined
                // path further down.
                DoCombined = true;
                DoFFProbe = true;
                DoFFMPEG = true;
                DoMediaInfo = true;
            }
            else
            {
                // BACKEND CODE
                try
                {
                    // Backend mode needs exactly two arguments: an encrypted path and a mode code.
                    // Anything else exits without output. Any exception in this block also ends
                    // the run silently through the catch below.
                    if (args.Length != 2) { return; }
                    // The caller must have encrypted the path with matching settings. A mismatch
                    // either throws or yields text without the marker, and both end the run
                    // without output.
                    Path = SecureNew.Decrypt(args[0], "SHA1", 7, "CHANGE_ME_PASSPHRASE", 256);
                    // The decrypted text must start with a seven-character marker. Substring(7)
                    // then strips exactly that marker, so the two lengths must stay in step if the
                    // marker ever changes.
                    if (!Path.StartsWith("||MCM||")) { return; }
                    Path = Path.Substring(7);
                    // The 3D codes are matched exactly, ignoring case, and neither contains C, F,
                    // M or P, so they enable no tools. The letter tests below are substring tests:
                    // "cmp" turns on merging, MediaInfo and ffprobe, but not FFMPEG.
                    if (args[1].ToUpper() == "3D_SBS") { SBS3D = true; }
                    if (args[1].ToUpper() == "3D_TAB") { TAB3D = true; }
                    if (args[1].ToUpper().Contains("C")) { DoCombined = true; }
                    if (args[1].ToUpper().Contains("F")) { DoFFMPEG = true; }
                    if (args[1].ToUpper().Contains("M")) { DoMediaInfo = true; }
                    if (args[1].ToUpper().Contains("P")) { DoFFProbe = true; }
                }
                catch { return; }
            }

            // Side-by-side mode treats Path as a folder holding thumbnail_000001.png through
            // thumbnail_000036.png. For each one, the left and right halves go to Utils.PixelDiff,
            // and the result is saved in the same folder. No XML is printed.
            if (SBS3D)
            {
                // Do thumbnail stuff
                for (int i = 1; i <= 36; i++)
                {
                    // Each frame has its own try, so a missing or unreadable thumbnail skips only
                    // that number and the loop moves on to the next.
                    try
                    {
                        System.Drawing.Image fullsize = Utils.LoadPictureFromDisk(Path + "\\thumbnail_" + i.ToString("000000") + ".png");
                        System.Drawing.Bitmap bm = new System.Drawing.Bitmap(fullsize);
                        // The half width uses integer division. For a 1921-pixel-wide image both
                        // halves are 960 wide and the right one starts at x=960, so the last
                        // column (x=1920) falls in neither half.
                        System.Drawing.Bitmap cl = (System.Drawing.Bitmap)bm.Clone(
                            new System.Drawing.Rectangle(0, 0, fullsize.Width / 2, fullsize.Height), bm.PixelFormat);
                        System.Drawing.Bitmap bm2 = new System.Drawing.Bitmap(fullsize);
                        System.Drawing.Bitmap cl2 = (System.Drawing.Bitmap)bm2.Clone(
                            new System.Drawing.Rectangle(fullsize.Width / 2, 0, fullsize.Width / 2, fullsize.Height), bm2.PixelFormat);
                        // fullsize is disposed only after both bitmaps and both crops have been
                        // built, since the rectangle arithmetic reads its Width and Height.
                        try { fullsize.Dispose(); }
                        catch { }

                        System.Drawing.Bitmap res = Utils.PixelDiff(cl, cl2);
                        System.Drawing.Bitmap clr = (System.Drawing.Bitmap)res.Clone();

                        // The six-digit zero-padded index (7 becomes "000007") matches the source
                        // thumbnail's name, so each result pairs with its input by number.
                        Utils.SaveImage_HQ(Path + "\\result_" + i.ToString("000000") + ".png", res);

                        // Each Dispose sits in its own try, so one failing call does not stop the
                        // remaining bitmaps from being released.
                        try { bm.Dispose(); } catch { }
                        try { bm2.Dispose(); } catch { }
                        try { cl.Dispose(); } catch { }
                        try { cl2.Dispose(); } catch { }
                        try { res.Dispose(); } catch { }
                        try { clr.Dispose(); } catch { }
                    }
                    catch { }
                }
                return;
            }

            else if (TAB3D)
            {
                // Top-and-bottom mode runs the same 36-frame loop as the side-by-side mode, but
                // splits each image into upper and lower halves.
                for (int i = 1; i <= 36; i++)
                {
                    try
                    { 
                        System.Drawing.Image fullsize = Utils.LoadPictureFromDisk(Path + "\\thumbnail_" + i.ToString("000000") + ".png");
                        System.Drawing.Bitmap bm = new System.Drawing.Bitmap(fullsize);
                        // With an odd height such as 1081, both halves are 540 rows tall and the
                        // lower one starts at y=540, so the bottom row is left out.
                        System.Drawing.Bitmap cl = (System.Drawing.Bitmap)bm.Clone(
                            new System.Drawing.Rectangle(0, 0, fullsize.Width, fullsize.Height / 2), bm.PixelFormat);
                        System.Drawing.Bitmap bm2 = new System.Drawing.Bitmap(fullsize);
                        System.Drawing.Bitmap cl2 = (System.Drawing.Bitmap)bm2.Clone(
                            new System.Drawing.Rectangle(0, fullsize.Height / 2, fullsize.Width, fullsize.Height / 2), bm2.PixelFormat);
                        try { fullsize.Dispose(); }
                        catch { }

                        System.Drawing.Bitmap res = Utils.PixelDiff(cl, cl2);
                        System.Drawing.Bitmap clr = (System.Drawing.Bitmap)res.Clone();

                        Utils.SaveImage_HQ(Path + "\\result_" + i.ToString("000000") + ".png", res);

                        try { bm.Dispose(); } catch { }
                        try { bm2.Dispose(); } catch { }
                        try { cl.Dispose(); } catch { }
                        try { cl2.Dispose(); } catch { }
                        try { res.Dispose(); } catch { }
                        try { clr.Dispose(); } catch { }
                    }
                    catch { }
                }
                // Like the side-by-side mode, this returns without printing anything.
                return;
            }

            // The document is built in Out with CRLF line endings and tab indentation. It is
            // printed only at the very end, so an early return after this point prints nothing.
            string Out = "<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\"?>\r\n";
            Out += "<VidInfo>\r\n";

            try
            {
                // Disc image paths (.iso or .bin, in any case) end the run before anything is
                // printed, so the caller gets empty output rather than an XML error.
                if (Path.ToLower().EndsWith(".iso")) { return; }
                if (Path.ToLower().EndsWith(".bin")) { return; }
            }
            catch { return; }

            try
            {
                // The File element is written before the existence check, so even a missing file's
                // report names the path that was asked about.
                Out += "\t<File>" + XmlText(Path) + "</File>\r\n";
                // A missing file yields only the File and Error elements inside VidInfo, and no
                // tool is run.
                if (!DiskTools.FileExists(Path))
                {
                    Out += "\t<Error>File does not exist</Error>\r\n";
                }
                else
                {
                    // Combined mode builds each tool at most once. The same objects feed both the
                    // merged block and the per-tool blocks that follow it.
                    if (DoCombined)
                    {
                        Out += "\t<CombinedDetails>\r\n";
                        // CombinedOpen records whether the CombinedDetails opening tag still needs
                        // its closing tag, so that the catch below closes it exactly once.
                        bool CombinedOpen = true;
                        try
                        {
                            // A disabled tool is built with its parameterless constructor, so the
                            // merge can read its Valid flag and fields the same way as an enabled
                            // tool's. The Do flags are tested again only in a few places, such as
                            // the colour fields and the per-tool blocks.
                            MediaInfo mi = (DoMediaInfo ? new MediaInfo(Path) : new MediaInfo());
                            FFMPEG ff = (DoFFMPEG ? new FFMPEG(Path) : new FFMPEG());
                            ffprobe.VideoInfo fp = (DoFFProbe ? new ffprobe.VideoInfo(Path) : new ffprobe.VideoInfo());

                            // Every merged field below uses a fixed source priority, but the
                            // priority differs from field to field, so each block must be read on
                            // its own.
                            if (fp.Valid || mi.Valid || ff.Valid)
                            {
                                // Quality comes from ffprobe first, then MediaInfo, then FFMPEG. A
                                // source is skipped if it is invalid or reports "unknown". If all
                                // three fail, the element is empty.
                                if (fp.Valid && fp.Quality != "unknown")
                                {
                                    Out += "\t\t<VideoQuality>" + fp.Quality + "</VideoQuality>\r\n";
                                }
                                else if (mi.Valid && mi.Quality != "unknown")
                                {
                                    Out += "\t\t<VideoQuality>" + mi.Quality + "</VideoQuality>\r\n";
                                }
                                else if (ff.Valid && ff.Quality != "unknown")
                                {
                                    Out += "\t\t<VideoQuality>" + ff.Quality + "</VideoQuality>\r\n";
                                }
                                else
                                {
                                    Out += "\t\t<VideoQuality></VideoQuality>\r\n";
                                }

                                // The short form repeats the same tests on Quality rather than on
                                // QualityShort, so the short and long forms always come from the
                                // same tool.
                                if (fp.Valid && fp.Quality != "unknown")
                                {
                                    Out += "\t\t<VideoQualityShort>" + fp.QualityShort + "</VideoQualityShort>\r\n";
                                }
                                else if (mi.Valid && mi.Quality != "unknown")
                                {
                                    Out += "\t\t<VideoQualityShort>" + mi.QualityShort + "</VideoQualityShort>\r\n";
                                }
                                else if (ff.Valid && ff.Quality != "unknown")
                                {
                                    Out += "\t\t<VideoQualityShort>" + ff.QualityShort + "</VideoQualityShort>\r\n";
                                }
                                else
                                {
                                    Out += "\t\t<VideoQualityShort></VideoQualityShort>\r\n";
                                }
                                // Width and height pass all three tools' values to
                                // Utils.BiggerInt. MediaInfo's value is replaced by 0 when it gave
                                // no data; ffprobe's and FFMPEG's values are passed as they are.
                                Out += "\t\t<VideoWidth>" + Utils.BiggerInt(fp.VideoWidth, ff.Width, (mi.Valid ? mi.Width : 0)).ToString() + "</VideoWidth>\r\n";
                                Out += "\t\t<VideoHeight>" + Utils.BiggerInt(fp.VideoHeight, ff.Height, (mi.Valid ? mi.Height : 0)).ToString() + "</VideoHeight>\r\n";

                                // Both the aspect text and the numeric form below check only
                                // Valid, in the order ffprobe, MediaInfo, FFMPEG.
                                if (fp.Valid)
                                {
                                    Out += "\t\t<VideoAspect>" + fp.VideoAspectRatio + "</VideoAspect>\r\n";
                                }
                                else if (mi.Valid)
                                {
                                    Out += "\t\t<VideoAspect>" + mi.Aspect + "</VideoAspect>\r\n";
                                }
                                else if (ff.Valid)
                                {
                                    Out += "\t\t<VideoAspect>" + ff.Aspect + "</VideoAspect>\r\n";
                                }
                                else
                                {
                                    Out += "\t\t<VideoAspect></VideoAspect>\r\n";
                                }

                                if (fp.Valid)
                                {
                                    // The ffprobe number is printed with two decimals followed by
                                    // ":1", so 1.7777 becomes "1.78:1".
                                    Out += "\t\t<VideoAspectForMB>" + fp.VideoAspect.ToString("0.00") + ":1</VideoAspectForMB>\r\n";
                                }
                                else if (mi.Valid)
                                {
                                    Out += "\t\t<VideoAspectForMB>" + mi.AspectForMB + "</VideoAspectForMB>\r\n";
                                }
                                else if (ff.Valid)
                                {
                                    Out += "\t\t<VideoAspectForMB>" + ff.AspectForMB + "</VideoAspectForMB>\r\n";
                                }
                                else
                                {
                                    Out += "\t\t<VideoAspectForMB></VideoAspectForMB>\r\n";
                                }

                                // MediaInfo's video bitrate is used as it is when Utils.CInt reads
                                // it as positive. Otherwise the three sources go to
                                // Utils.BiggerInt, with ffprobe's value divided by 1000 to match
                                // the others' scale, so 4500000 becomes 4500.
                                if (mi.Valid && Utils.CInt(mi.VideoBitrate) > 0)
                                {
                                    Out += "\t\t<VideoBitrate>" + mi.VideoBitrate + "</VideoBitrate>\r\n";
                                }
                                else
                                {
                                    Out += "\t\t<VideoBitrate>" + Utils.BiggerInt(fp.VideoBitrate / 1000, ff.VideoBitrate, (mi.Valid ? mi.VideoBitrate : "0")).ToString() + "</VideoBitrate>\r\n";
                                }

                                // ffprobe's frame rate wins when it is positive, printed with up
                                // to three decimals (23.976023 becomes "23.976"). Otherwise
                                // MediaInfo's text is used if non-empty, else FFMPEG's, which is
                                // read even when FFMPEG is not valid.
                                if (fp.Valid && fp.VideoFrameRate > 0)
                                {
                                    Out += "\t\t<VideoFrameRate>" + fp.VideoFrameRate.ToString("0.###") + "</VideoFrameRate>\r\n";
                                }
                                else
                                {
                                    Out += "\t\t<VideoFrameRate>" + (mi.Valid && mi.VideoFrameRate.Length > 0 ? mi.VideoFrameRate : ff.VideoFrameRate) + "</VideoFrameRate>\r\n";
                                }

                                // Video codec uses a different order from most fields: FFMPEG
                                // first, then ffprobe, then MediaInfo.
                                if (ff.Valid)
                                {
                                    Out += "\t\t<VideoCodec>" + ff.VideoCodec + "</VideoCodec>\r\n";
                                }
                                else if (fp.Valid)
                                {
                                    Out += "\t\t<VideoCodec>" + fp.VideoCodec + "</VideoCodec>\r\n";
                                }
                                else if (mi.Valid)
                                {
                                    Out += "\t\t<VideoCodec>" + mi.VideoCodec + "</VideoCodec>\r\n";
                                }
                                else
                                {
                                    Out += "\t\t<VideoCodec></VideoCodec>\r\n";
                                }

                                // The friendly codec also starts with FFMPEG and ffprobe, but
                                // skips either one when it reports "unknown". MediaInfo's separate
                                // friendly name is the last resort and is taken whatever its
                                // value.
                                if (ff.Valid && ff.VideoCodec != "unknown")
                                {
                                    Out += "\t\t<VideoCodecFriendly>" + ff.VideoCodec + "</VideoCodecFriendly>\r\n";
                                }
                                else if (fp.Valid && fp.VideoCodec != "unknown")
                                {
                                    Out += "\t\t<VideoCodecFriendly>" + fp.VideoCodec + "</VideoCodecFriendly>\r\n";
                                }
                                else if (mi.Valid)
                                {
                                    Out += "\t\t<VideoCodecFriendly>" + mi.VideoCodecFriendly + "</VideoCodecFriendly>\r\n";
                                }
                                else
                                {
                                    Out += "\t\t<VideoCodecFriendly></VideoCodecFriendly>\r\n";
                                }

                                // The raw codec puts ffprobe first again. Each source is accepted
                                // only when its VideoCodec is known; VideoCodecRaw itself is not
                                // tested.
                                if (fp.Valid && fp.VideoCodec != "unknown")
                                {
                                    Out += "\t\t<VideoCodecRaw>" + fp.VideoCodecRaw + "</VideoCodecRaw>\r\n";
                                }
                                else if (ff.Valid && ff.VideoCodec != "unknown")
                                {
                                    Out += "\t\t<VideoCodecRaw>" + ff.VideoCodecRaw + "</VideoCodecRaw>\r\n";
                                }
                                else if (mi.Valid && mi.VideoCodec != "unknown")
                                {
                                    Out += "\t\t<VideoCodecRaw>" + mi.VideoCodecRaw + "</VideoCodecRaw>\r\n";
                                }
                                else
                                {
                                    Out += "\t\t<VideoCodecRaw></VideoCodecRaw>\r\n";
                                }

                                // ffprobe's file duration is used when positive, rounded to whole
                                // seconds. Otherwise Utils.BiggerDbl compares FFMPEG's and
                                // MediaInfo's lengths, each counted as 0 when that tool is
                                // invalid. For 5400.4567 s the two elements read "5400" and
                                // "5400.457".
                                if (fp.Valid && fp.FileDuration > 0)
                                {
                                    Out += "\t\t<VideoDuration>" + Math.Round(fp.FileDuration).ToString("0") + "</VideoDuration>\r\n";
                                }
                                else
                                {
                                    Out += "\t\t<VideoDuration>" + Utils.BiggerDbl((ff.Valid ? ff.Length.TotalSeconds : 0), (mi.Valid ? mi.Length.TotalSeconds : 0)).ToString("0") + "</VideoDuration>\r\n";
                                }

                                if (fp.Valid && fp.FileDuration > 0)
                                {
                                    Out += "\t\t<VideoDurationPrecise>" + fp.FileDuration.ToString("0.000") + "</VideoDurationPrecise>\r\n";
                                }
                                else
                                {
                                    Out += "\t\t<VideoDurationPrecise>" + Utils.BiggerDbl((ff.Valid ? ff.Length.TotalSeconds : 0), (mi.Valid ? mi.Length.TotalSeconds : 0)).ToString("0.000") + "</VideoDurationPrecise>\r\n";
                                }

                                // Colour details come only from ffprobe. When ffprobe did not run
                                // or gave no data, these six elements are left out of the block
                                // entirely rather than written empty.
                                if (DoFFProbe && fp.Valid)
                                {
                                    // The colour range text is lower-cased; the other colour
                                    // values are printed exactly as their ToString text.
                                    Out += "\t\t<VideoColorSpace>" + fp.VideoStream._RawColorSpace.ToString() + "</VideoColorSpace>\r\n";
                                    Out += "\t\t<VideoColorRange>" + fp.VideoStream.ColorRange.ToString().ToLower() + "</VideoColorRange>\r\n";
                                    Out += "\t\t<VideoColorFormat>" + fp.VideoStream.PixelFormat.ToString() + "</VideoColorFormat>\r\n";
                                    Out += "\t\t<VideoBitsPerPixel>" + fp.VideoStream.BitDepth.ToString("0") + "</VideoBitsPerPixel>\r\n";
                                    // A bit depth of 10 or more counts as HDR and exactly 8 counts
                                    // as SDR. Any other depth, such as 0 or 9, reports No for
                                    // both.
                                    if (fp.VideoStream.BitDepth >= 10) { Out += "\t\t<VideoIsHDR>Yes</VideoIsHDR>\r\n"; } else { Out += "\t\t<VideoIsHDR>No</VideoIsHDR>\r\n"; }
                                    if (fp.VideoStream.BitDepth == 8) { Out += "\t\t<VideoIsSDR>Yes</VideoIsSDR>\r\n"; } else { Out += "\t\t<VideoIsSDR>No</VideoIsSDR>\r\n"; }
                                }

                                // Scan type uses ffprobe's interlace flag when ffprobe is valid,
                                // else MediaInfo's text, else empty.
                                if (fp.Valid)
                                {
                                    Out += "\t\t<VideoScanType>" + (fp.VideoIsInterlaced ? "Interlaced" : "Progressive") + "</VideoScanType>\r\n";
                                }
                                else
                                {
                                    Out += "\t\t<VideoScanType>" + (mi.Valid ? mi.VideoScanType : string.Empty) + "</VideoScanType>\r\n";
                                }

                                if (fp.Valid)
                                {
                                    // Stream indexes are zero-based internally and printed
                                    // one-based, so index 0 appears as "1".
                                    Out += "\t\t<AudioPreferedStream>" + (fp.WhichStreamToUseForAudio + 1).ToString() + "</AudioPreferedStream>\r\n";
                                }
                                else
                                {
                                    Out += "\t\t<AudioPreferedStream>" + (mi.Valid ? (mi.WhichStreamToUseForAudio + 1).ToString() : string.Empty) + "</AudioPreferedStream>\r\n";
                                }

                                // Language, channel layout and channel count take ffprobe's values
                                // only when its chosen audio stream has a non-empty language code.
                                // A valid ffprobe result whose audio track has no language tag
                                // therefore falls back for all three.
                                if (fp.Valid && fp.AudioStream.LanguageCode != null && fp.AudioStream.LanguageCode.Length > 0)
                                {
                                    Out += "\t\t<AudioLanguage>" + XmlText(fp.AudioStream.LanguageCode) + "</AudioLanguage>\r\n";
                                }
                                else
                                {
                                    Out += "\t\t<AudioLanguage>" + (mi.Valid ? XmlText(mi.AudioLanguage(mi.WhichStreamToUseForAudio)) : string.Empty) + "</AudioLanguage>\r\n";
                                }

                                if (fp.Valid && fp.AudioStream.LanguageCode != null && fp.AudioStream.LanguageCode.Length > 0)
                                {
                                    // The layout text is the main channel count, a dot, and the
                                    // rest of the combined count, so 5 main channels out of 6
                                    // combined gives "5.1".
                                    Out += "\t\t<AudioChannels>" + fp.AudioChannelsMain.ToString() + "." +
                                        (fp.AudioChannelsCombined - fp.AudioChannelsMain).ToString() + "</AudioChannels>\r\n";
                                }
                                else
                                {
                                    // MediaInfo's layout is taken when its preferred stream's
                                    // combined count reads as positive. Otherwise FFMPEG's value
                                    // is printed, even if FFMPEG is not valid.
                                    Out += "\t\t<AudioChannels>" + (mi.Valid && Utils.CInt(mi.AudioChannelsCombined(mi.WhichStreamToUseForAudio)) > 0 ? mi.AudioChannels(mi.WhichStreamToUseForAudio) : ff.AudioChannels) + "</AudioChannels>\r\n";
                                }

                                if (fp.Valid && fp.AudioStream.LanguageCode != null && fp.AudioStream.LanguageCode.Length > 0)
                                {
                                    Out += "\t\t<AudioChannelsCombined>" + fp.AudioStream.AudioChannelsCombined.ToString() + "</AudioChannelsCombined>\r\n";
                                }
                                else
                                {
                                    Out += "\t\t<AudioChannelsCombined>" + (mi.Valid && Utils.CInt(mi.AudioChannelsCombined(mi.WhichStreamToUseForAudio)) > 0 ? mi.AudioChannelsCombined(mi.WhichStreamToUseForAudio) : ff.AudioChannelsCombined) + "</AudioChannelsCombined>\r\n";
                                }

                                // ffprobe's audio bitrate is divided by 1000 before the
                                // comparison; the raw variant below multiplies FFMPEG's by 1000
                                // instead. So 192000 from ffprobe and "192" from FFMPEG give 192
                                // here and 192000 below.
                                Out += "\t\t<AudioBitrate>" + Utils.BiggerInt(fp.AudioBitrate / 1000, ff.AudioBitrate, (mi.Valid ? mi.AudioBitrate(mi.WhichStreamToUseForAudio) : "0")).ToString() + "</AudioBitrate>\r\n";

                                Out += "\t\t<AudioBitrateRaw>" + Utils.BiggerInt(fp.AudioBitrate, (Utils.CInt(ff.AudioBitrate) * 1000), (mi.Valid ? mi.AudioBitrateRaw(mi.WhichStreamToUseForAudio) : "0")).ToString() + "</AudioBitrateRaw>\r\n";

                                // Sample rates need no scaling, so the three values go straight to
                                // Utils.BiggerInt.
                                Out += "\t\t<AudioFreq>" + Utils.BiggerInt(fp.AudioFreq, ff.AudioFreq, (mi.Valid ? mi.AudioFreq(mi.WhichStreamToUseForAudio) : "0")).ToString() + "</AudioFreq>\r\n";

                                // ffprobe's friendly codec is used only when its audio stream's
                                // Index is not -1 and the name is non-empty. Otherwise MediaInfo's
                                // codec is used if its raw codec is non-empty, else FFMPEG's.
                                if (fp.Valid && fp.AudioStream.Index != -1 && !string.IsNullOrEmpty(fp.AudioStream.FriendlyCodec))
                                {
                                    Out += "\t\t<AudioCodec>" + fp.AudioStream.FriendlyCodec + "</AudioCodec>\r\n";
                                }
                                else
                                {
                                    Out += "\t\t<AudioCodec>" + (mi.Valid && mi.AudioCodecRaw(mi.WhichStreamToUseForAudio).Length > 0 ? mi.AudioCodec(mi.WhichStreamToUseForAudio) : ff.AudioCodec) + "</AudioCodec>\r\n";
                                }

                                // The raw audio codec uses ffprobe's simple codec name when
                                // non-empty, with the same MediaInfo-then-FFMPEG fallback.
                                if (fp.Valid && fp.AudioCodecSimple != null && fp.AudioCodecSimple.Length > 0)
                                {
                                    Out += "\t\t<AudioCodecRaw>" + fp.AudioCodecSimple + "</AudioCodecRaw>\r\n";
                                }
                                else
                                {
                                    Out += "\t\t<AudioCodecRaw>" + (mi.Valid && mi.AudioCodecRaw(mi.WhichStreamToUseForAudio).Length > 0 ? mi.AudioCodecRaw(mi.WhichStreamToUseForAudio) : ff.AudioCodecRaw) + "</AudioCodecRaw>\r\n";
                                }

                                // The subtitle count and the True/False flag come from ffprobe if
                                // it is valid, else MediaInfo, else empty text.
                                if (fp.Valid)
                                {
                                    Out += "\t\t<SubtitleStreams>" + fp.SubtitleStreams.Count.ToString() + "</SubtitleStreams>\r\n";
                                }
                                else
                                {
                                    Out += "\t\t<SubtitleStreams>" + (mi.Valid ? mi.NumberOfSubtitleStreams.ToString() : string.Empty) + "</SubtitleStreams>\r\n";
                                }

                                if (fp.Valid)
                                {
                                    Out += "\t\t<Subtitles>" + (fp.SubtitleStreams.Count > 0 ? "True" : "False") + "</Subtitles>\r\n";
                                }
                                else
                                {
                                    Out += "\t\t<Subtitles>" + (mi.Valid ? (mi.NumberOfSubtitleStreams > 0 ? "True" : "False") : string.Empty) + "</Subtitles>\r\n";
                                }

                                Out += "\t</CombinedDetails>\r\n";
                                // The flag is cleared here, before the per-tool blocks, so that a
                                // later throw does not close CombinedDetails a second time.
                                CombinedOpen = false;

                                Out += "\t<ffprobe>\r\n";
                                // This per-tool ffprobe block repeats ffprobe's values with no
                                // fallback. It adds fields the merge lacks, such as the separate
                                // stream and container durations and per-stream details.
                                if (DoFFProbe && fp.Valid)
                                {
                                    Out += "\t\t<VideoQuality>" + fp.Quality + "</VideoQuality>\r\n";
                                    Out += "\t\t<VideoQualityShort>" + fp.QualityShort + "</VideoQualityShort>\r\n";
                                    Out += "\t\t<VideoWidth>" + fp.VideoWidth.ToString() + "</VideoWidth>\r\n";
                                    Out += "\t\t<VideoHeight>" + fp.VideoHeight.ToString() + "</VideoHeight>\r\n";
                                    Out += "\t\t<VideoAspect>" + fp.VideoAspectRatio + "</VideoAspect>\r\n";
                                    Out += "\t\t<VideoAspectForMB>" + fp.VideoAspect.ToString("0.00") + ":1</VideoAspectForMB>\r\n";
                                    // Dividing by 1000d and formatting with "0" rounds to whole
                                    // thousands, so 4499600 prints as "4500"; the raw element
                                    // keeps the full value.
                                    Out += "\t\t<VideoBitrate>" + (fp.VideoBitrate / 1000d).ToString("0") + "</VideoBitrate>\r\n";
                                    Out += "\t\t<VideoBitrateRaw>" + fp.VideoBitrate.ToString("0") + "</VideoBitrateRaw>\r\n";
                                    Out += "\t\t<VideoFrameRate>" + fp.VideoFrameRate.ToString("0.###") + "</VideoFrameRate>\r\n";
                                    Out += "\t\t<VideoCodec>" + fp.VideoCodec + "</VideoCodec>\r\n";
                                    Out += "\t\t<VideoCodecFriendly>" + fp.VideoStream.FriendlyCodec + "</VideoCodecFriendly>\r\n";
                                    Out += "\t\t<VideoCodecRaw>" + fp.VideoCodecRaw + "</VideoCodecRaw>\r\n";
                                    Out += "\t\t<VideoDuration>" + fp.FileDuration.ToString("0") + "</VideoDuration>\r\n";
                                    Out += "\t\t<VideoDurationPrecise>" + fp.FileDuration.ToString("0.000") + "</VideoDurationPrecise>\r\n";
                                    Out += "\t\t<VideoDurationVideoStream>" + fp.VideoDuration.ToString() + "</VideoDurationVideoStream>\r\n";
                                    Out += "\t\t<VideoDurationContainer>" + fp.ContainerDuration.ToString() + "</VideoDurationContainer>\r\n";
                                    Out += "\t\t<VideoColorSpace>" + fp.VideoStream._RawColorSpace.ToString() + "</VideoColorSpace>\r\n";
                                    Out += "\t\t<VideoColorRange>" + fp.VideoStream.ColorRange.ToString().ToLower() + "</VideoColorRange>\r\n";
                                    Out += "\t\t<VideoColorFormat>" + fp.VideoStream.PixelFormat.ToString() + "</VideoColorFormat>\r\n";
                                    Out += "\t\t<VideoBitsPerPixel>" + fp.VideoStream.BitDepth.ToString("0") + "</VideoBitsPerPixel>\r\n";
                                    if (fp.VideoStream.BitDepth >= 10) { Out += "\t\t<VideoIsHDR>Yes</VideoIsHDR>\r\n"; } else { Out += "\t\t<VideoIsHDR>No</VideoIsHDR>\r\n"; }
                                    if (fp.VideoStream.BitDepth == 8) { Out += "\t\t<VideoIsSDR>Yes</VideoIsSDR>\r\n"; } else { Out += "\t\t<VideoIsSDR>No</VideoIsSDR>\r\n"; }
                                    Out += "\t\t<VideoScanType>" + (fp.VideoIsInterlaced ? "Interlaced" : "Progressive") + "</VideoScanType>\r\n";
                                    Out += "\t\t<AudioStreams>" + fp.AudioStreams.Count.ToString() + "</AudioStreams>\r\n";
                                    Out += "\t\t<AudioPreferedStream>" + (fp.WhichStreamToUseForAudio + 1).ToString() + "</AudioPreferedStream>\r\n";
                                    Out += "\t\t<AudioLanguage>" + XmlText(fp.AudioStream.LanguageCode) + "</AudioLanguage>\r\n";
                                    Out += "\t\t<AudioChannels>" + fp.AudioChannelsMain.ToString() + "." +
                                        (fp.AudioChannelsCombined - fp.AudioChannelsMain).ToString() + "</AudioChannels>\r\n";
                                    Out += "\t\t<AudioChannelsCombined>" + fp.AudioChannelsCombined.ToString() + "</AudioChannelsCombined>\r\n";
                                    Out += "\t\t<AudioBitrate>" + (fp.AudioStream.Bitrate / 1000d).ToString("0") + "</AudioBitrate>\r\n";
                                    Out += "\t\t<AudioBitrateRaw>" + fp.AudioStream.Bitrate.ToString("0") + "</AudioBitrateRaw>\r\n";
                                    Out += "\t\t<AudioFreq>" + fp.AudioFreq.ToString() + "</AudioFreq>\r\n";
                                    Out += "\t\t<AudioCodec>" + fp.AudioStream.FriendlyCodec + "</AudioCodec>\r\n";
                                    Out += "\t\t<AudioCodecRaw>" + fp.AudioCodecSimple + "</AudioCodecRaw>\r\n";
                                    // Only audio streams with a non-zero bit_rate tag or a
                                    // non-zero channel count are listed, and they are numbered by
                                    // GoodStreams, not by i. If stream 0 is skipped, stream 1
                                    // becomes AudioStreamDetails0, while Preferred is still judged
                                    // by its real index i.
                                    int GoodStreams = 0;
                                    for (int i = 0; i < fp.AudioStreams.Count; i++)
                                    {
                                        if (Utils.CDbl(fp.AudioStreams[i].Tag("bit_rate")) != 0 ||
                                            Utils.CInt(fp.AudioStreams[i].AudioChannelsCombined) != 0)
                                        {
                                            GoodStreams++;
                                            Out += "\t\t<AudioStreamDetails" + (GoodStreams - 1).ToString() + ">\r\n";
                                            Out += "\t\t\t<Preferred>" + (i == fp.WhichStreamToUseForAudio ? "Yes" : "No") + "</Preferred>\r\n";
                                            Out += "\t\t\t<Title>" + XmlText(fp.AudioStreams[i].Title) + "</Title>\r\n";
                                            // Default is "Yes" only when the stream's
                                            // disposition:default tag is exactly "1".
                                            Out += "\t\t\t<Default>" + (fp.AudioStreams[i].Tag("disposition:default") == "1" ? "Yes" : "No") + "</Default>\r\n";
                                            Out += "\t\t\t<Language>" + XmlText(fp.AudioStreams[i].LanguageCode) + "</Language>\r\n";
                                            Out += "\t\t\t<Channels>" + fp.AudioStreams[i].AudioChannelsMain.ToString() + "." +
                                                (fp.AudioStreams[i].AudioChannelsCombined - fp.AudioStreams[i].AudioChannelsMain).ToString() + "</Channels>\r\n";
                                            Out += "\t\t\t<ChannelsCombined>" + fp.AudioStreams[i].AudioChannelsCombined.ToString() + "</ChannelsCombined>\r\n";
                                            Out += "\t\t\t<Bitrate>" + (Utils.CDbl(fp.AudioStreams[i].Bitrate) / 1000).ToString("0") + "</Bitrate>\r\n";
                                            Out += "\t\t\t<BitrateRaw>" + Utils.CDbl(fp.AudioStreams[i].Bitrate).ToString("0") + "</BitrateRaw>\r\n";
                                            Out += "\t\t\t<Freq>" + Utils.CDbl(fp.AudioStreams[i].Tag("sample_rate")).ToString("0") + "</Freq>\r\n";
                                            Out += "\t\t\t<Codec>" + fp.AudioStreams[i].FriendlyCodec + "</Codec>\r\n";
                                            Out += "\t\t\t<CodecRaw>" + fp.AudioStreams[i].SimpleCodec + "</CodecRaw>\r\n";
                                            // The quality rating is multiplied by 20, so a rating
                                            // of 4 prints as "80".
                                            Out += "\t\t\t<RatedQuality>" + (fp.RateAudioQuality(i) * 20).ToString("0") + "</RatedQuality>\r\n";
                                            Out += "\t\t</AudioStreamDetails" + (GoodStreams - 1).ToString() + ">\r\n";
                                        }
                                    }
                                    Out += "\t\t<SubtitleStreams>" + fp.SubtitleStreams.Count.ToString() + "</SubtitleStreams>\r\n";
                                    // All subtitle streams are listed, with no filter, each
                                    // numbered by its own index.
                                    for (int i = 0; i < fp.SubtitleStreams.Count; i++)
                                    {
                                        Out += "\t\t<SubtitleStreamDetails" + i.ToString() + ">\r\n";
                                        Out += "\t\t\t<Title>" + XmlText(fp.SubtitleStreams[i].Title) + "</Title>\r\n";
                                        Out += "\t\t\t<Default>" + (fp.SubtitleStreams[i].Tag("disposition:default") == "1" ? "Yes" : "No") + "</Default>\r\n";
                                        Out += "\t\t\t<Language>" + XmlText(fp.SubtitleStreams[i].LanguageCode) + "</Language>\r\n";
                                        Out += "\t\t</SubtitleStreamDetails" + i.ToString() + ">\r\n";
                                    }
                                    Out += "\t\t<Subtitles>" + (fp.SubtitleStreams.Count > 0 ? "True" : "False") + "</Subtitles>\r\n";
                                }
                                else
                                {
                                    // When ffprobe did not run or gave no data, this block holds
                                    // diagnostics instead. Those come from static members of
                                    // ffprobe.ProgramLauncher rather than from fp.
                                    Out += "\t\t<Valid>False</Valid>\r\n";
                                    Out += "\t\t<AllOutput>" + XmlText(ffprobe.ProgramLauncher.AllOutput) + "</AllOutput>\r\n";
                                    if (ffprobe.ProgramLauncher.Error != null)
                                    {
                                        Out += "\t\t<Error>" + XmlText(Errors.GetAllErrorDetails(ffprobe.ProgramLauncher.Error)) + "</Error>\r\n";
                                    }
                                    else
                                    {
                                        Out += "\t\t<Error>no exception</Error>\r\n";
                                    }
                                }
                                Out += "\t</ffprobe>\r\n";

                                Out += "\t<MediaInfo>\r\n";
                                if (DoMediaInfo && mi.Valid)
                                {
                                    // This first pass only counts usable audio streams, by the
                                    // same bitrate-or-channels rule as the listing below, so that
                                    // AudioStreamsValid can be written before the details.
                                    int GoodStreams = 0;
                                    for (int i = 0; i < mi.NumberOfAudioStreams; i++)
                                    {
                                        if (Utils.CDbl(mi.AudioBitrateRaw(i)) != 0 ||
                                            Utils.CInt(mi.AudioChannelsCombined(i)) != 0)
                                        {
                                            GoodStreams++;
                                        }
                                    }
                                    Out += "\t\t<VideoQuality>" + mi.Quality + "</VideoQuality>\r\n";
                                    Out += "\t\t<VideoQualityShort>" + mi.QualityShort + "</VideoQualityShort>\r\n";
                                    Out += "\t\t<VideoWidth>" + mi.Width.ToString() + "</VideoWidth>\r\n";
                                    Out += "\t\t<VideoHeight>" + mi.Height.ToString() + "</VideoHeight>\r\n";
                                    Out += "\t\t<VideoAspect>" + mi.Aspect + "</VideoAspect>\r\n";
                                    Out += "\t\t<VideoAspectForMB>" + mi.AspectForMB + "</VideoAspectForMB>\r\n";
                                    Out += "\t\t<VideoBitrate>" + mi.VideoBitrate + "</VideoBitrate>\r\n";
                                    Out += "\t\t<VideoFrameRate>" + mi.VideoFrameRate + "</VideoFrameRate>\r\n";
                                    Out += "\t\t<VideoCodec>" + mi.VideoCodec + "</VideoCodec>\r\n";
                                    Out += "\t\t<VideoCodecFriendly>" + (mi.Valid && mi.VideoCodecFriendly != "unknown" ? mi.VideoCodecFriendly : string.Empty) + "</VideoCodecFriendly>\r\n";
                                    Out += "\t\t<VideoCodecRaw>" + mi.VideoCodecRaw + "</VideoCodecRaw>\r\n";
                                    Out += "\t\t<VideoDuration>" + mi.Length.TotalSeconds.ToString("0") + "</VideoDuration>\r\n";
                                    Out += "\t\t<VideoScanType>" + mi.VideoScanType + "</VideoScanType>\r\n";
                                    // AudioStreams and AudioStreamsInformed both print MediaInfo's
                                    // total stream count; only AudioStreamsValid applies the
                                    // filter.
                                    Out += "\t\t<AudioStreams>" + mi.NumberOfAudioStreams.ToString() + "</AudioStreams>\r\n";
                                    Out += "\t\t<AudioStreamsInformed>" + mi.NumberOfAudioStreams.ToString() + "</AudioStreamsInformed>\r\n";
                                    Out += "\t\t<AudioStreamsValid>" + GoodStreams.ToString() + "</AudioStreamsValid>\r\n";
                                    // WhichStreamToUseForAudio is used as a zero-based index into
                                    // MediaInfo's per-stream getters for every preferred-stream
                                    // field below.
                                    Out += "\t\t<AudioPreferedStream>" + (mi.WhichStreamToUseForAudio + 1).ToString() + "</AudioPreferedStream>\r\n";
                                    Out += "\t\t<AudioLanguage>" + XmlText(mi.AudioLanguage(mi.WhichStreamToUseForAudio)) + "</AudioLanguage>\r\n";
                                    Out += "\t\t<AudioChannels>" + mi.AudioChannels(mi.WhichStreamToUseForAudio) + "</AudioChannels>\r\n";
                                    Out += "\t\t<AudioChannelsCombined>" + mi.AudioChannelsCombined(mi.WhichStreamToUseForAudio) + "</AudioChannelsCombined>\r\n";
                                    Out += "\t\t<AudioBitrate>" + mi.AudioBitrate(mi.WhichStreamToUseForAudio) + "</AudioBitrate>\r\n";
                                    Out += "\t\t<AudioBitrateRaw>" + mi.AudioBitrateRaw(mi.WhichStreamToUseForAudio) + "</AudioBitrateRaw>\r\n";
                                    Out += "\t\t<AudioFreq>" + mi.AudioFreq(mi.WhichStreamToUseForAudio) + "</AudioFreq>\r\n";
                                    Out += "\t\t<AudioCodec>" + mi.AudioCodec(mi.WhichStreamToUseForAudio) + "</AudioCodec>\r\n";
                                    Out += "\t\t<AudioCodecRaw>" + mi.AudioCodecRaw(mi.WhichStreamToUseForAudio) + "</AudioCodecRaw>\r\n";
                                    // The counter is reset so that the detail elements are
                                    // numbered from 0 again. Without the reset, two usable streams
                                    // would be tagged AudioStreamDetails2 and AudioStreamDetails3.
                                    GoodStreams = 0;
                                    for (int i = 0; i < mi.NumberOfAudioStreams; i++)
                                    {
                                        if (Utils.CDbl(mi.AudioBitrateRaw(i)) != 0 ||
                                            Utils.CInt(mi.AudioChannelsCombined(i)) != 0)
                                        {
                                            GoodStreams++;
                                            Out += "\t\t<AudioStreamDetails" + (GoodStreams - 1).ToString() + ">\r\n";
                                            Out += "\t\t\t<Preferred>" + (i == mi.WhichStreamToUseForAudio ? "Yes" : "No") + "</Preferred>\r\n";
                                            Out += "\t\t\t<Default>" + (mi.AudioDefault(i) ? "Yes" : "No") + "</Default>\r\n";
                                            Out += "\t\t\t<Language>" + XmlText(mi.AudioLanguage(i)) + "</Language>\r\n";
                                            // Unlike the preferred-stream fields above, each
                                            // listed stream's channels and codec pass through
                                            // Utils.PrettyAudioChannels and
                                            // Utils.PrettyAudioCodec, and the latter also receives
                                            // the format profile.
                                            Out += "\t\t\t<Channels>" + Utils.PrettyAudioChannels(mi.AudioChannels(i)) + "</Channels>\r\n";
                                            Out += "\t\t\t<ChannelsCombined>" + mi.AudioChannelsCombined(i) + "</ChannelsCombined>\r\n";
                                            Out += "\t\t\t<Bitrate>" + mi.AudioBitrate(i) + "</Bitrate>\r\n";
                                            Out += "\t\t\t<BitrateRaw>" + mi.AudioBitrateRaw(i) + "</BitrateRaw>\r\n";
                                            Out += "\t\t\t<Freq>" + mi.AudioFreq(i) + "</Freq>\r\n";
                                            Out += "\t\t\t<Codec>" + Utils.PrettyAudioCodec(mi.AudioCodecRaw(i), mi.AudioFormatProfile(i)) + "</Codec>\r\n";
                                            Out += "\t\t\t<CodecRaw>" + mi.AudioCodecRaw(i) + "</CodecRaw>\r\n";
                                            Out += "\t\t\t<RatedQuality>" + (mi.RateAudioQuality(i) * 20).ToString("0") + "</RatedQuality>\r\n";
                                            Out += "\t\t</AudioStreamDetails" + (GoodStreams - 1).ToString() + ">\r\n";
                                        }
                                    }
                                    Out += "\t\t<SubtitleStreams>" + mi.NumberOfSubtitleStreams.ToString() + "</SubtitleStreams>\r\n";
                                    for (int i = 0; i < mi.NumberOfSubtitleStreams; i++)
                                    {
                                        Out += "\t\t<SubtitleStreamDetails" + i.ToString() + ">\r\n";
                                        Out += "\t\t\t<Default>" + (mi.TextDefault(i) ? "Yes" : "No") + "</Default>\r\n";
                                        Out += "\t\t\t<Language>" + XmlText(mi.TextLanguage(i)) + "</Language>\r\n";
                                        Out += "\t\t</SubtitleStreamDetails" + i.ToString() + ">\r\n";
                                    }
                                    // bool.ToString yields "True" or "False", the same spelling
                                    // the ffprobe block writes by hand.
                                    Out += "\t\t<Subtitles>" + (mi.NumberOfSubtitleStreams > 0).ToString() + "</Subtitles>\r\n";
                                }
                                else
                                {
                                    Out += "\t\t<Valid>False</Valid>\r\n";
                                }
                                Out += "\t</MediaInfo>\r\n";

                                Out += "\t<FFMPEG>\r\n";
                                // The per-tool FFMPEG block prints FFMPEG's own values. Channels
                                // and codec go through the same pretty-printing helpers as
                                // MediaInfo's streams, with an empty profile for the codec.
                                if (DoFFMPEG && ff.Valid)
                                {
                                    Out += "\t\t<VideoQuality>" + ff.Quality + "</VideoQuality>\r\n";
                                    Out += "\t\t<VideoQualityShort>" + ff.QualityShort + "</VideoQualityShort>\r\n";
                                    Out += "\t\t<VideoWidth>" + ff.Width.ToString() + "</VideoWidth>\r\n";
                                    Out += "\t\t<VideoHeight>" + ff.Height.ToString() + "</VideoHeight>\r\n";
                                    Out += "\t\t<VideoAspect>" + ff.Aspect + "</VideoAspect>\r\n";
                                    Out += "\t\t<VideoAspectForMB>" + ff.AspectForMB + "</VideoAspectForMB>\r\n";
                                    Out += "\t\t<VideoBitrate>" + ff.VideoBitrate + "</VideoBitrate>\r\n";
                                    Out += "\t\t<VideoFrameRate>" + ff.VideoFrameRate + "</VideoFrameRate>\r\n";
                                    Out += "\t\t<VideoCodec>" + ff.VideoCodec + "</VideoCodec>\r\n";
                                    Out += "\t\t<VideoCodecRaw>" + ff.VideoCodecRaw + "</VideoCodecRaw>\r\n";
                                    Out += "\t\t<VideoDuration>" + ff.Length.TotalSeconds.ToString("0") + "</VideoDuration>\r\n";
                                    Out += "\t\t<AudioChannels>" + Utils.PrettyAudioChannels(ff.AudioChannels) + "</AudioChannels>\r\n";
                                    Out += "\t\t<AudioChannelsCombined>" + ff.AudioChannelsCombined + "</AudioChannelsCombined>\r\n";
                                    Out += "\t\t<AudioBitrate>" + ff.AudioBitrate + "</AudioBitrate>\r\n";
                                    Out += "\t\t<AudioFreq>" + ff.AudioFreq + "</AudioFreq>\r\n";
                                    Out += "\t\t<AudioCodec>" + Utils.PrettyAudioCodec(ff.AudioCodecRaw, "") + "</AudioCodec>\r\n";
                                    Out += "\t\t<AudioCodecRaw>" + ff.AudioCodecRaw + "</AudioCodecRaw>\r\n";
                                }
                                else
                                {
                                    Out += "\t\t<Valid>False</Valid>\r\n";
                                }
                                Out += "\t</FFMPEG>\r\n";
                            }
                            else
                            {
                                // No tool gave data: the combined block is still closed.
                                Out += "\t</CombinedDetails>\r\n";
                                CombinedOpen = false;
                            }
                            if (mi.Valid || ff.Valid)
                            {
                                // This compares the channel text of MediaInfo's preferred stream
                                // with FFMPEG's as strings, only when both gave data.
                                if (DoMediaInfo && mi.Valid && DoFFMPEG && ff.Valid && mi.AudioChannelsCombined(mi.WhichStreamToUseForAudio) != ff.AudioChannelsCombined)
                                {
                                    // The warning is written after CombinedDetails and the
                                    // per-tool blocks, directly under VidInfo.
                                    Out += "\t<CombinedWarning>\r\n";
                                    Out += "\t\t<Message>MediaInfo and FFMPEG don't agree on the number of channels.  This is usually caused by quality inspection differences in the audio streams.</Message>\r\n";
                                    Out += "\t</CombinedWarning>\r\n";
                                }
                            }
                        }
                        catch
                        {
                            // If the merge throws, the closing tag for the combined block is still
                            // written, unless it was closed before the throw.
                            if (CombinedOpen) Out += "\t</CombinedDetails>\r\n";
                        }
                    }
                    else
                    {
                        // Without merging, each enabled tool is built only inside its own section,
                        // so the code "F" runs only FFMPEG. A code with none of C, F, M or P gives
                        // a document holding just the File element.
                        if (DoFFProbe)
                        {
                            // This section has no try of its own and does not check Valid. A throw
                            // here goes to the outer handler, which appends Exception elements
                            // after whatever was already written.
                            ffprobe.VideoInfo fp = new ffprobe.VideoInfo(Path);
                            Out += "\t<ffprobe>\r\n";
                            Out += "\t\t<VideoQuality>" + fp.Quality + "</VideoQuality>\r\n";
                            Out += "\t\t<VideoQualityShort>" + fp.QualityShort + "</VideoQualityShort>\r\n";
                            Out += "\t\t<VideoWidth>" + fp.VideoWidth.ToString() + "</VideoWidth>\r\n";
                            Out += "\t\t<VideoHeight>" + fp.VideoHeight.ToString() + "</VideoHeight>\r\n";
                            Out += "\t\t<VideoAspect>" + fp.VideoAspectRatio.ToString() + "</VideoAspect>\r\n";
                            Out += "\t\t<VideoAspectForMB>" + fp.VideoAspect.ToString("0.00") + ":1</VideoAspectForMB>\r\n";
                            Out += "\t\t<VideoBitrate>" + (fp.VideoBitrate / 1000d).ToString("0") + "</VideoBitrate>\r\n";
                            Out += "\t\t<VideoFrameRate>" + fp.VideoFrameRate.ToString("0.###") + "</VideoFrameRate>\r\n";
                            Out += "\t\t<VideoCodec>" + fp.VideoCodec + "</VideoCodec>\r\n";
                            Out += "\t\t<VideoCodecFriendly>" + fp.VideoCodec + "</VideoCodecFriendly>\r\n";
                            Out += "\t\t<VideoCodecRaw>" + fp.VideoCodecRaw + "</VideoCodecRaw>\r\n";
                            // Here the whole-seconds duration keeps up to three decimals, unlike
                            // the merged block's rounded value.
                            Out += "\t\t<VideoDuration>" + fp.FileDuration.ToString("0.###") + "</VideoDuration>\r\n";
                            Out += "\t\t<VideoDurationPrecise>" + fp.FileDuration.ToString("0.000") + "</VideoDurationPrecise>\r\n";
                            Out += "\t\t<VideoDurationVideoStream>" + fp.VideoDuration.ToString() + "</VideoDurationVideoStream>\r\n";
                            Out += "\t\t<VideoDurationContainer>" + fp.ContainerDuration.ToString() + "</VideoDurationContainer>\r\n";
                            Out += "\t\t<VideoColorSpace>" + fp.VideoStream._RawColorSpace.ToString() + "</VideoColorSpace>\r\n";
                            Out += "\t\t<VideoColorRange>" + fp.VideoStream.ColorRange.ToString().ToLower() + "</VideoColorRange>\r\n";
                            Out += "\t\t<VideoColorFormat>" + fp.VideoStream.PixelFormat.ToString() + "</VideoColorFormat>\r\n";
                            Out += "\t\t<VideoBitsPerPixel>" + fp.VideoStream.BitDepth.ToString("0") + "</VideoBitsPerPixel>\r\n";
                            if (fp.VideoStream.BitDepth >= 10) { Out += "\t\t<VideoIsHDR>Yes</VideoIsHDR>\r\n"; } else { Out += "\t\t<VideoIsHDR>No</VideoIsHDR>\r\n"; }
                            if (fp.VideoStream.BitDepth == 8) { Out += "\t\t<VideoIsSDR>Yes</VideoIsSDR>\r\n"; } else { Out += "\t\t<VideoIsSDR>No</VideoIsSDR>\r\n"; }
                            Out += "\t\t<VideoScanType>" + (fp.VideoIsInterlaced ? "Interlaced" : "Progressive") + "</VideoScanType>\r\n";
                            Out += "\t\t<AudioStreams>" + fp.AudioStreams.Count.ToString() + "</AudioStreams>\r\n";
                            Out += "\t\t<AudioPreferedStream>" + (fp.WhichStreamToUseForAudio + 1).ToString() + "</AudioPreferedStream>\r\n";
                            Out += "\t\t<AudioLanguage>" + XmlText(fp.AudioStream.LanguageCode) + "</AudioLanguage>\r\n";
                            Out += "\t\t<AudioChannels>" + fp.AudioChannelsMain.ToString() + "." +
                                (fp.AudioChannelsCombined - fp.AudioChannelsMain).ToString() + "</AudioChannels>\r\n";
                            Out += "\t\t<AudioChannelsCombined>" + fp.AudioChannelsCombined.ToString() + "</AudioChannelsCombined>\r\n";
                            Out += "\t\t<AudioBitrate>" + (fp.AudioBitrate / 1000d).ToString("0") + "</AudioBitrate>\r\n";
                            Out += "\t\t<AudioBitrateRaw>" + fp.AudioBitrate.ToString("0") + "</AudioBitrateRaw>\r\n";
                            Out += "\t\t<AudioFreq>" + fp.AudioFreq.ToString() + "</AudioFreq>\r\n";
                            // This block prints AudioCodec and the per-stream bitrates straight
                            // from fp's properties and tags, rather than the FriendlyCodec and
                            // Bitrate values used in the combined ffprobe block.
                            Out += "\t\t<AudioCodec>" + fp.AudioCodec + "</AudioCodec>\r\n";
                            Out += "\t\t<AudioCodecRaw>" + fp.AudioCodecSimple + "</AudioCodecRaw>\r\n";
                            int GoodStreams = 0;
                            for (int i = 0; i < fp.AudioStreams.Count; i++)
                            {
                                if (Utils.CDbl(fp.AudioStreams[i].Tag("bit_rate")) != 0 ||
                                    Utils.CInt(fp.AudioStreams[i].AudioChannelsCombined) != 0)
                                {
                                    GoodStreams++;
                                    Out += "\t\t<AudioStreamDetails" + (GoodStreams - 1).ToString() + ">\r\n";
                                    Out += "\t\t\t<Preferred>" + (i == fp.WhichStreamToUseForAudio ? "Yes" : "No") + "</Preferred>\r\n";
                                    Out += "\t\t\t<Title>" + XmlText(fp.AudioStreams[i].Title) + "</Title>\r\n";
                                    Out += "\t\t\t<Default>" + (fp.AudioStreams[i].Tag("disposition:default") == "1" ? "Yes" : "No") + "</Default>\r\n";
                                    Out += "\t\t\t<Language>" + XmlText(fp.AudioStreams[i].LanguageCode) + "</Language>\r\n";
                                    Out += "\t\t\t<Channels>" + fp.AudioStreams[i].AudioChannelsMain.ToString() + "." +
                                        (fp.AudioStreams[i].AudioChannelsCombined - fp.AudioStreams[i].AudioChannelsMain).ToString() + "</Channels>\r\n";
                                    Out += "\t\t\t<ChannelsCombined>" + fp.AudioStreams[i].AudioChannelsCombined.ToString() + "</ChannelsCombined>\r\n";
                                    Out += "\t\t\t<Bitrate>" + (Utils.CDbl(fp.AudioStreams[i].Tag("bit_rate")) / 1000).ToString("0") + "</Bitrate>\r\n";
                                    Out += "\t\t\t<BitrateRaw>" + Utils.CDbl(fp.AudioStreams[i].Tag("bit_rate")).ToString("0") + "</BitrateRaw>\r\n";
                                    Out += "\t\t\t<Freq>" + Utils.CDbl(fp.AudioStreams[i].Tag("sample_rate")).ToString("0") + "</Freq>\r\n";
                                    Out += "\t\t\t<Codec>" + fp.AudioStreams[i].FriendlyCodec + "</Codec>\r\n";
                                    // The per-stream raw codec is the codec_name tag in upper
                                    // case.
                                    Out += "\t\t\t<CodecRaw>" + fp.AudioStreams[i].Tag("codec_name").ToUpper() + "</CodecRaw>\r\n";
                                    Out += "\t\t\t<RatedQuality>" + (fp.RateAudioQuality(i) * 20).ToString("0") + "</RatedQuality>\r\n";
                                    Out += "\t\t</AudioStreamDetails" + (GoodStreams - 1).ToString() + ">\r\n";
                                }
                            }
                            Out += "\t\t<SubtitleStreams>" + fp.SubtitleStreams.Count.ToString() + "</SubtitleStreams>\r\n";
                            for (int i = 0; i < fp.SubtitleStreams.Count; i++)
                            {
                                Out += "\t\t<SubtitleStreamDetails" + i.ToString() + ">\r\n";
                                Out += "\t\t\t<Title>" + XmlText(fp.SubtitleStreams[i].Title) + "</Title>\r\n";
                                Out += "\t\t\t<Default>" + (fp.SubtitleStreams[i].Tag("disposition:default") == "1" ? "Yes" : "No") + "</Default>\r\n";
                                Out += "\t\t\t<Language>" + XmlText(fp.SubtitleStreams[i].LanguageCode) + "</Language>\r\n";
                                Out += "\t\t</SubtitleStreamDetails" + i.ToString() + ">\r\n";
                            }
                            Out += "\t\t<Subtitles>" + (fp.SubtitleStreams.Count > 0 ? "True" : "False") + "</Subtitles>\r\n";
                            Out += "\t</ffprobe>\r\n";
                        }
                        // The MediaInfo and FFMPEG sections catch their own exceptions and report
                        // them inside their own element. So one failing tool still leaves the
                        // other sections and all closing tags in place.
                        if (DoMediaInfo)
                        {
                            Out += "\t<MediaInfo>\r\n";
                            try
                            {
                                MediaInfo mi = new MediaInfo(Path);
                                if (mi.Valid)
                                {
                                    Out += "\t\t<VideoQuality>" + mi.Quality + "</VideoQuality>\r\n";
                                    Out += "\t\t<VideoQualityShort>" + mi.QualityShort + "</VideoQualityShort>\r\n";
                                    Out += "\t\t<VideoWidth>" + mi.Width.ToString() + "</VideoWidth>\r\n";
                                    Out += "\t\t<VideoHeight>" + mi.Height.ToString() + "</VideoHeight>\r\n";
                                    Out += "\t\t<VideoAspect>" + mi.Aspect + "</VideoAspect>\r\n";
                                    Out += "\t\t<VideoAspectForMB>" + mi.AspectForMB + "</VideoAspectForMB>\r\n";
                                    Out += "\t\t<VideoBitrate>" + mi.VideoBitrate + "</VideoBitrate>\r\n";
                                    Out += "\t\t<VideoFrameRate>" + mi.VideoFrameRate + "</VideoFrameRate>\r\n";
                                    Out += "\t\t<VideoCodec>" + mi.VideoCodec + "</VideoCodec>\r\n";
                                    // A friendly codec of "unknown" is printed as an empty
                                    // element.
                                    Out += "\t\t<VideoCodecFriendly>" + (mi.Valid && mi.VideoCodecFriendly != "unknown" ? mi.VideoCodecFriendly : string.Empty) + "</VideoCodecFriendly>\r\n";
                                    Out += "\t\t<VideoCodecRaw>" + mi.VideoCodecRaw + "</VideoCodecRaw>\r\n";
                                    Out += "\t\t<VideoDuration>" + mi.Length.TotalSeconds.ToString("0") + "</VideoDuration>\r\n";
                                    Out += "\t\t<VideoScanType>" + mi.VideoScanType + "</VideoScanType>\r\n";
                                    Out += "\t\t<AudioPreferedStream>" + (mi.WhichStreamToUseForAudio + 1).ToString() + "</AudioPreferedStream>\r\n";
                                    Out += "\t\t<AudioLanguage>" + XmlText(mi.AudioLanguage(mi.WhichStreamToUseForAudio)) + "</AudioLanguage>\r\n";
                                    Out += "\t\t<AudioChannels>" + mi.AudioChannels(mi.WhichStreamToUseForAudio) + "</AudioChannels>\r\n";
                                    Out += "\t\t<AudioChannelsCombined>" + mi.AudioChannelsCombined(mi.WhichStreamToUseForAudio) + "</AudioChannelsCombined>\r\n";
                                    Out += "\t\t<AudioBitrate>" + mi.AudioBitrate(mi.WhichStreamToUseForAudio) + "</AudioBitrate>\r\n";
                                    Out += "\t\t<AudioBitrateRaw>" + mi.AudioBitrateRaw(mi.WhichStreamToUseForAudio) + "</AudioBitrateRaw>\r\n";
                                    Out += "\t\t<AudioFreq>" + mi.AudioFreq(mi.WhichStreamToUseForAudio) + "</AudioFreq>\r\n";
                                    Out += "\t\t<AudioCodec>" + mi.AudioCodec(mi.WhichStreamToUseForAudio) + "</AudioCodec>\r\n";
                                    Out += "\t\t<AudioCodecRaw>" + mi.AudioCodecRaw(mi.WhichStreamToUseForAudio) + "</AudioCodecRaw>\r\n";
                                    Out += "\t\t<AudioStreams>" + mi.NumberOfAudioStreams.ToString() + "</AudioStreams>\r\n";
                                    Out += "\t\t<SubtitleStreams>" + mi.NumberOfSubtitleStreams.ToString() + "</SubtitleStreams>\r\n";
                                    Out += "\t\t<Subtitles>" + (mi.NumberOfSubtitleStreams > 0).ToString() + "</Subtitles>\r\n";
                                }
                                else
                                {
                                    Out += "\t\t<Valid>False</Valid>\r\n";
                                }
                            }
                            catch (Exception miex)
                            {
                                // The exception's full type name, such as
                                // System.IO.FileNotFoundException, is written as it is, while its
                                // message goes through XmlText.
                                Out += "\t\t<Exception>" + miex.GetType().ToString() + "</Exception>\r\n";
                                Out += "\t\t<ExceptionMessage>" + XmlText(miex.Message) + "</ExceptionMessage>\r\n";
                            }
                            Out += "\t</MediaInfo>\r\n";
                        }
                        if (DoFFMPEG)
                        {
                            Out += "\t<FFMPEG>\r\n";
                            try
                            {
                                FFMPEG ff = new FFMPEG(Path);
                                if (ff.Valid)
                                {
                                    Out += "\t\t<VideoQuality>" + ff.Quality + "</VideoQuality>\r\n";
                                    Out += "\t\t<VideoQualityShort>" + ff.QualityShort + "</VideoQualityShort>\r\n";
                                    Out += "\t\t<VideoWidth>" + ff.Width.ToString() + "</VideoWidth>\r\n";
                                    Out += "\t\t<VideoHeight>" + ff.Height.ToString() + "</VideoHeight>\r\n";
                                    Out += "\t\t<VideoAspect>" + ff.Aspect + "</VideoAspect>\r\n";
                                    Out += "\t\t<VideoAspectForMB>" + ff.AspectForMB + "</VideoAspectForMB>\r\n";
                                    Out += "\t\t<VideoBitrate>" + ff.VideoBitrate + "</VideoBitrate>\r\n";
                                    Out += "\t\t<VideoFrameRate>" + ff.VideoFrameRate + "</VideoFrameRate>\r\n";
                                    Out += "\t\t<VideoCodec>" + ff.VideoCodec + "</VideoCodec>\r\n";
                                    Out += "\t\t<VideoCodecRaw>" + ff.VideoCodecRaw + "</VideoCodecRaw>\r\n";
                                    Out += "\t\t<VideoDuration>" + ff.Length.TotalSeconds.ToString("0") + "</VideoDuration>\r\n";
                                    Out += "\t\t<AudioChannels>" + ff.AudioChannels + "</AudioChannels>\r\n";
                                    Out += "\t\t<AudioChannelsCombined>" + ff.AudioChannelsCombined + "</AudioChannelsCombined>\r\n";
                                    Out += "\t\t<AudioBitrate>" + ff.AudioBitrate + "</AudioBitrate>\r\n";
                                    Out += "\t\t<AudioFreq>" + ff.AudioFreq + "</AudioFreq>\r\n";
                                    Out += "\t\t<AudioCodec>" + ff.AudioCodec + "</AudioCodec>\r\n";
                                    Out += "\t\t<AudioCodecRaw>" + ff.AudioCodecRaw + "</AudioCodecRaw>\r\n";
                                }
                                else
                                {
                                    Out += "\t\t<Valid>False</Valid>\r\n";
                                }
                            }
                            catch (Exception ffex)
                            {
                                Out += "\t\t<Exception>" + ffex.GetType().ToString() + "</Exception>\r\n";
                                Out += "\t\t<ExceptionMessage>" + XmlText(ffex.Message) + "</ExceptionMessage>\r\n";
                            }
                            Out += "\t</FFMPEG>\r\n";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any throw not caught closer in lands here, for example from the non-merged
                // ffprobe section or the existence check. The VidInfo closing tag is still
                // appended afterwards.
                Out += "\t<Exception>" + ex.GetType().ToString() + "</Exception>\r\n";
                Out += "\t<ExceptionMessage>" + XmlText(ex.Message) + "</ExceptionMessage>\r\n";
            }
            Out += "</VidInfo>\r\n";

            // The whole document is written in one call, so a caller sees nothing until every
            // enabled tool has finished.
            Console.Write(Out);
            // In debug mode the console stays open until a key is pressed.
            if (DebugMode == true) { Console.ReadKey(); }
        }

        /// <summary>
        /// SecurityElement.Escape replaces the five XML-special characters (&lt;, &gt;, &amp;, "
        /// and '), so free text such as paths, titles and messages cannot break the document's
        /// element structure.
        /// </summary>
        private static string XmlText(string value)
        {
            return System.Security.SecurityElement.Escape(value);
        }
    }
}
