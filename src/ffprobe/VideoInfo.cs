using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using VidInfo;

namespace ffprobe
{
	/// <summary>
	/// Probes one media file with ffprobe and exposes its container and stream details. A VideoInfo
	/// made with the empty constructor has no streams, so every stream-based property falls back to
	/// its empty default.
	/// </summary>
	public class VideoInfo
	{
		public static string UtilityPath = "";
		//
		//
		public bool Valid = false;
		public string VideoFile = string.Empty;
		//
		private string ffprobeAllTXT = string.Empty;
		private string ffprobeFormatTXT = string.Empty;
		public string ContainerFormatDuration = ""; //We dont have an official name for the container's duration seconds value right now. For now we use this custom value for not-so-preferred container duration seconds.
		//
		public List<StreamDetails> FileStreams = new List<StreamDetails>();
		//
		private int _WhichStreamToUseForAudio = -1;
		//
		//
		public VideoInfo()
		{
			//nothing yet for New/None
		}

		public VideoInfo(string file_in)
		{
			// The constructor starts from a known state: Valid stays false unless at least one
			// stream line turns up in the probe output.
			this.Valid = false;
			this.FileStreams.Clear();
			//
			this.VideoFile = file_in.Trim();
			//
			//ffprobe.exe -hide_banner -v warning -analyzeduration 900000000 -probesize 900000 -print_format compact -show_format -show_streams -show_entries format=duration -find_stream_info -i "movie.mkv"
			string FFPROBE_ARGS = "-hide_banner -v warning -analyzeduration 900000000 -probesize 900000 -print_format compact -show_format -show_streams -show_entries format=duration -find_stream_info -i \"" + VideoFile.Replace("\"", "\\\"") + "\"";
			//
			//get all the data ffprobe has about the video
			if (Utils.WindowsEnvironment) ffprobeAllTXT = ProgramLauncher.LaunchProgram("ffprobe.exe", FFPROBE_ARGS).Trim() + System.Environment.NewLine + System.Environment.NewLine;
			else ffprobeAllTXT = ProgramLauncher.LaunchProgram("ffprobe", FFPROBE_ARGS) + System.Environment.NewLine + System.Environment.NewLine;
			//
			//ffprobeFormatTXT = container info
			ffprobeFormatTXT = Utils.ChopperBlank(ffprobeAllTXT, "format|", Environment.NewLine, 0, true) + System.Environment.NewLine;
			if (!Utils.ValidText(this.ffprobeFormatTXT)) this.ffprobeFormatTXT = ProgramLauncher.AllOutput; //when the file has no streams we want to be able to give feedback about the remaining parts.
			//
			//
			//avoid parsing the entire thing, such as attachments
			if (ffprobeAllTXT.Contains("stream|"))
			{
				// Everything before the first "stream|" is dropped and the marker is put back in
				// front, so Parse_ffprobe still sees the first line as starting with
				// "stream|index=".
				ffprobeAllTXT = "stream|" + Utils.Chopper(ffprobeAllTXT, "stream|", null).Trim();
				//then parse
				Parse_ffprobe();
				// Valid means only that ffprobe printed at least one stream record. It does not
				// mean a video or audio stream was found.
				Valid = true;
			}
		}

		/// <summary>
		/// Looks up a key=value field on the container's format line. Keys match case-insensitively
		/// and the first match wins. A key that is present with an empty value returns "", the same
		/// as an absent key.
		/// </summary>
		private string GetTagValueFromFormat(string tag)
		{
			foreach (string s in Utils.SubStrings(this.ffprobeFormatTXT, "|")) //Container
			{
				string _key = Utils.ChopperBlank(s, null, "=", 0, true);
				string _val = Utils.ChopperBlank(s, "=", null, 0, true);
				if (_key.ToLower().Trim() == tag.ToLower().Trim()) return _val.Trim(); //even if value is empty/empty string
			}
			return string.Empty;
		}

		public bool IsMissingStreams
		{
			get {
				// VideoStream and AudioStream return a placeholder with Index -1 when no such
				// stream exists, so -1 here means "none found".
				if (VideoStream.Index == -1) return true;
				if (AudioStream.Index == -1) return true;
				// A count mismatch means ffprobe reported more streams than were parsed, for
				// example when a stream line had no usable index.
				if (ContainerStreams != this.FileStreams.Count) return true;
				//
				return false;
			}
		}

		private int ContainerStreams
		{
			get {
				int _streams = Utils.CInt(GetTagValueFromFormat("nb_streams"), 0);
				// If the container reports no nb_streams, this uses the parsed count, so the
				// mismatch check in IsMissingStreams cannot fire in that case.
				if (_streams == 0) _streams = this.FileStreams.Count;
				return _streams;
			}
		}

		public double ContainerDuration
		{
			get {
				//the duration - in seconds - of the container
				return Utils.CDbl_FFPROBE(GetTagValueFromFormat("duration"), 0);
			}
		}

		/// <summary>
		/// Tries the sources in order (container, then video stream, then the duration read from
		/// the format line) and rejects any value of 20000 s or more. For example, a container that
		/// claims 21000 s is discarded and the video stream's duration is tried next. The result is
		/// 0 when every source fails.
		/// </summary>
		public double FileDuration
		{
			get {
				//the duration - in seconds - of the video file
				double _tmp_duration = 0;
				//first try is the container duration which is not always correct but commonly available
				if (_tmp_duration == 0) _tmp_duration = ContainerDuration;
				if (_tmp_duration >= 20000) _tmp_duration = 0; //never expect a movie to be more than 20,000 seconds long or more than 333 minutes long
				//next try is main video stream, but not always available if there is no main video stream (like music video, or file has only SRT subtitle)
				if (_tmp_duration == 0) _tmp_duration = VideoDuration;
				if (_tmp_duration >= 20000) _tmp_duration = 0; //never expect a movie to be more than 20,000 seconds long or more than 333 minutes long
				//next try is the non-standard/custom ffmpeg-like data display attribute, but it was created for this very reason
				if (_tmp_duration == 0) _tmp_duration = Utils.CDbl_FFPROBE(this.ContainerFormatDuration, 0);
				if (_tmp_duration >= 20000) _tmp_duration = 0; //never expect a movie to be more than 20,000 seconds long or more than 333 minutes long
				//
				return _tmp_duration;
			}
		}

		public long FileSize
		{
			get {
				//the size - in bytes - of the video file
				return Utils.CLng(GetTagValueFromFormat("size"), 0);
			}
		}

		public string ContainerFormat
		{
			get {
				//the file-extension
				return GetTagValueFromFormat("format_name");
			}
		}

		public string ContainerWritingLibrary
		{
			get {
				string _lib = string.Empty;
				// The container's encoder tag is tried first. Only if it is empty is the video
				// stream's statistics tag used.
				if (!Utils.ValidText(_lib)) _lib = GetTagValueFromFormat("tag:encoder"); //Matroska
				if (!Utils.ValidText(_lib)) _lib = VideoStream.Tag("tag:_STATISTICS_WRITING_APP"); //MP4
				return _lib;
			}
		}

		public DateTime FileOriginalCreation
		{
			get {
				try
				{
					string _create_time = string.Empty;
					//
					if (!Utils.ValidText(_create_time)) _create_time = GetTagValueFromFormat("tag:creation_time");
					//
					//
					return DateTime.Parse(_create_time);
				}
				catch { }
				// A missing or unparsable creation time yields the current time, not a sentinel
				// value, so callers cannot tell "now" from "unknown".
				return DateTime.Now;
			}
		}

		public string VideoPixFmt
		{
			get {
				return VideoStream.PixelFormat;
			}
		}

		public enum FieldOrders
		{
			bb = 0, //bottom-first
			bt = 1,
			tb = 2,
			tt = 3, //top
			progressive = 4
		}

		public FieldOrders VideoFieldOrder
		{
			get {
				string _field_order = VideoStream.Tag("field_order").Trim().ToLower();
				if (_field_order == "bb") return FieldOrders.bb;
				if (_field_order == "bt") return FieldOrders.bt;
				if (_field_order == "tb") return FieldOrders.tb;
				if (_field_order == "tt") return FieldOrders.tt;
				// Any other value, including an empty or absent field_order, counts as
				// progressive.
				return FieldOrders.progressive;
			}
		}

		public bool VideoIsInterlaced
		{
			get {
				return !(VideoFieldOrder == FieldOrders.progressive);
			}
		}

		public int VideoColorBits
		{
			get {
				return VideoStream.BitDepth;
			}
		}

		[System.Reflection.Obfuscation(Feature = "renaming")]
		public enum StreamKind
		{
			Video,
			Audio,
			Subtitle,
			Data,
			Attachment,
			Image,
			Unknown
		}

		/// <summary>
		/// One stream record from ffprobe. ffprobe_parts keeps every raw key=value field of the
		/// line, so Tag can read fields that were not copied into members. Index stays -1 unless
		/// the record carried a parsable index.
		/// </summary>
		public class StreamDetails
		{
			public enum ColorFormats
			{
				YUV_410,
				YUV_411,
				YUV_420,
				YUV_422,
				YUV_444,
				YUV_J420,
				YUV_J422,
				YUV_J444,
				RGB24,
				RGB444,
				RGB_generic,
				Unknown
			}
			public enum ColorRanges
			{
				TV,
				MPEG,
				PC,
				JPEG,
				Unknown
			}
			public enum ColorSpaces
			{
				BT_601, //display-size SD content: closer to NTSC color space
				BT_709, //high-definition HD content
				BT_2020, //higher definition color-spaces for television HDR
				BT_2100, //higher definition color-spaces for television UHD HDR
				Unknown
			}
			//
			//
			public int Index = -1;
			public StreamKind Kind = StreamKind.Unknown;
			public string LanguageCode = string.Empty;
			public string Title = string.Empty;
			public string FileName = string.Empty;
			public bool IsForced = false;
			public string PixelFormat = string.Empty;
			public string Codec = string.Empty;
			public string _RawColorRange = string.Empty;
			public string _RawDAR = "";
			public string _RawColorSpace = "";
			public string _RawColorPrimaries = "";
			public List<string> ffprobe_parts = new List<string>();
			public VideoInfo VidInfo;
			//
			//
			public string FriendlyCodec
			{
				get {
					string _best_codec = Codec;
					_best_codec = Utils.Chopper(Utils.Chopper(_best_codec, null, "("), null, "/").Trim();
					_best_codec = Utils.ReplaceCharacters(_best_codec, new char[] { '-', ' ' }, string.Empty);
					// EAC3 is reported as AC3, and this check comes before the DTS and Vorbis
					// checks.
					if (_best_codec.ToLower().Contains("eac3")) return "AC3";
					if (_best_codec.ToLower().StartsWith("dts") || _best_codec.ToLower().Contains("dtsvorbis"))
					{
						// ReplaceCharacters above has already removed spaces and hyphens from the
						// codec name. So " hd" and " ma" can match in the codec only through
						// underscores turned into spaces, for example "dts_hd". Otherwise they
						// match through the profile tag.
						bool _DTSHD = (_best_codec.ToLower().Replace("-", " ").Replace("_", " ").Contains(" hd") || Tag("profile").ToLower().Replace("-", " ").Replace("_", " ").Contains(" hd"));
						bool _DTSMA = (_best_codec.ToLower().Replace("-", " ").Replace("_", " ").Contains(" ma") || Tag("profile").ToLower().Replace("-", " ").Replace("_", " ").Contains(" ma"));
						if (_DTSHD && _DTSMA) return "DTS-HD MA";
						else if (_DTSMA) return "DTS MA";
						else if (_DTSHD) return "DTS-HD";
						else return "DTS";
					}
					if (_best_codec.ToLower().Contains("vorbis")) return "Vorbis";
					//
					_best_codec = Utils.StringReplace(_best_codec, "MPEG/L3", "MP3", false, Utils.StringReplacePosition.Anywhere);
					_best_codec = Utils.StringReplace(_best_codec, "TTA1", "TTA", false, Utils.StringReplacePosition.Anywhere);
					// Names longer than six characters keep their case; shorter ones are
					// uppercased, so "aac" becomes "AAC".
					if (_best_codec.Length > 6) return _best_codec; //don't UcCase TTAudio or various other codecs etc
					return _best_codec.ToUpper();
				}
			}
			public static string DescribeColorSpace(ColorSpaces color)
			{
				if (color == ColorSpaces.BT_601) return "Standard-Definition";
				if (color == ColorSpaces.BT_709) return "High-Definition";
				if (color == ColorSpaces.BT_2020) return "Ultra-High-Definition";
				if (color == ColorSpaces.BT_2100) return "Ultra-High-Definition v.2";
				return "Unknown";
			}
			public ColorSpaces ColorSpace
			{
				get {
					// The colour-space field is checked before the colour primaries, so when both
					// are present the colour space wins.
					if (_RawColorSpace.ToLower().Contains("bt601")) return ColorSpaces.BT_601;
					if (_RawColorSpace.ToLower().Contains("bt709")) return ColorSpaces.BT_709;
					if (_RawColorSpace.ToLower().Contains("bt2020")) return ColorSpaces.BT_2020;
					if (_RawColorSpace.ToLower().Contains("bt2100")) return ColorSpaces.BT_2100;
					//
					if (_RawColorPrimaries.ToLower().Contains("bt601")) return ColorSpaces.BT_601;
					if (_RawColorPrimaries.ToLower().Contains("bt709")) return ColorSpaces.BT_709;
					if (_RawColorPrimaries.ToLower().Contains("bt2020")) return ColorSpaces.BT_2020;
					if (_RawColorPrimaries.ToLower().Contains("bt2100")) return ColorSpaces.BT_2100;
					//
					return ColorSpaces.Unknown;
				}
			}
			public ColorFormats ColorFormat
			{
				get {
					// The j-variants must be tested before the plain ones, because "yuvj420p" also
					// contains "420p".
					if (PixelFormat.ToLower().Contains("j420p")) return ColorFormats.YUV_J420;
					if (PixelFormat.ToLower().Contains("j422p")) return ColorFormats.YUV_J422;
					if (PixelFormat.ToLower().Contains("j444p")) return ColorFormats.YUV_J444;
					if (PixelFormat.ToLower().Contains("410p")) return ColorFormats.YUV_410;
					if (PixelFormat.ToLower().Contains("411p")) return ColorFormats.YUV_411;
					if (PixelFormat.ToLower().Contains("420p")) return ColorFormats.YUV_420;
					if (PixelFormat.ToLower().Contains("422p")) return ColorFormats.YUV_422;
					if (PixelFormat.ToLower().Contains("444p")) return ColorFormats.YUV_444;
					if (PixelFormat.ToLower().Contains("rgb24")) return ColorFormats.RGB24;
					if (PixelFormat.ToLower().Contains("rgb444")) return ColorFormats.RGB444;
					// The specific RGB layouts come before the generic "rgb" match, which catches
					// any other pixel format containing "rgb".
					if (PixelFormat.ToLower().Contains("rgb")) return ColorFormats.RGB_generic;
					//
					return ColorFormats.Unknown;
				}
			}
			public ColorRanges ColorRange
			{
				get {
					if (_RawColorRange.ToLower() == "tv") return ColorRanges.TV;
					if (_RawColorRange.ToLower() == "mpeg") return ColorRanges.MPEG;
					if (_RawColorRange.ToLower() == "pc") return ColorRanges.PC;
					if (_RawColorRange.ToLower() == "jpeg") return ColorRanges.JPEG;
					//
					return ColorRanges.Unknown;
				}
			}
			public bool NeedsColorMatrixConversion
			{
				get {
					// A BT.2020 or BT.2100 colour space always needs conversion, and BT.709 or
					// BT.601 never does. Only an unknown colour space falls through to the range
					// and pixel-format checks.
					if (ColorSpace == ColorSpaces.BT_2020) return true; //we upoad the data and call it a day
					if (ColorSpace == ColorSpaces.BT_2100) return true; //we upoad the data and call it a day
					//
					if (ColorSpace == ColorSpaces.BT_709) return false;
					if (ColorSpace == ColorSpaces.BT_601) return false;
					//
					if (ColorSpace == ColorSpaces.Unknown) // most likely to happen first
					{
						//
						if (ColorRange == ColorRanges.PC || ColorRange == ColorRanges.JPEG || ColorRange == ColorRanges.MPEG) return true;
						//
						if (ColorFormat == ColorFormats.RGB24 || ColorFormat == ColorFormats.RGB444 || ColorFormat == ColorFormats.RGB_generic) return true;
					}
					return false;
				}
			}
			public string SimpleCodec
			{
				get {
					string _code = Tag("codec_long_name");
					if (_code.Contains("(")) return Utils.ChopperBlank(_code, "(", ")", 0, true).Trim();
					else return Tag("codec_name").ToUpper();
				}
			}
			public double Duration
			{
				get {
					// Video and audio streams use the video duration; every other kind uses the
					// whole-file duration.
					if (this.Kind == StreamKind.Video) return VidInfo.VideoDuration; //format duration seems to be ~= vid duration
					if (this.Kind == StreamKind.Audio) return VidInfo.VideoDuration; //CBR-audio one would expect the format duration which is ~= vid duration
					//all others (audio, subs, everything) get the whole theater duration
					//one would want to detect vbr audio, but its unlikely as we have no real need to calculate vbr audio codec bitrate for its own internal streamdetail.
					return VidInfo.FileDuration;
				}
			}
			public long Bitrate
			{
				get {
					long _bitrate_bits_per_second = 0;
					if (_bitrate_bits_per_second == 0) _bitrate_bits_per_second = Utils.CLng(Tag("bit_rate"), 0); //some or all streams of most/some/few video containers provide this
					// Tag_StartsWith matches keys that begin with the prefix, such as a
					// language-suffixed "tag:BPS-...". The value is read as a double first and
					// then converted to a long.
					if (_bitrate_bits_per_second == 0) _bitrate_bits_per_second = Utils.CLng(Utils.CDbl(Tag_StartsWith("tag:BPS"), 0), 0); //webm provides this
					if (_bitrate_bits_per_second == 0) //matroska, such as mkv AND webm provide this (contributed to by int+frac values)
					{
						long _calculated_bits = Utils.CLng(Tag_StartsWith("tag:NUMBER_OF_BYTES"), 0);
						long _seconds = Utils.CLng(Duration, 0);
						if (_calculated_bits > 0 && _seconds > 0)
						{
							// Bitrate from the stored byte count, for example 150,000,000 bytes
							// over 3000 s gives 150,000,000 × 8 / 3000 = 400,000 bits per second.
							// The seconds are a whole number of seconds, and the calculation is
							// skipped when either value is 0.
							long _calc = (_calculated_bits * 8) / _seconds;
							if (_calc > 0) _bitrate_bits_per_second = _calc;
						}
					}
					return _bitrate_bits_per_second;
				}
			}
			public int BitDepth
			{
				get {
					int _bits_per_raw_sample = Utils.CInt(Tag("bits_per_raw_sample"), 0);
					// An explicit bits_per_raw_sample wins. Otherwise the depth is read from the
					// pixel-format name, for example "yuv420p10le" gives 10, and it defaults to 8.
					if (_bits_per_raw_sample > 0) return _bits_per_raw_sample;
					//
					if (PixelFormat.Contains("p9")) return 9; //9-bit
					if (PixelFormat.Contains("p10")) return 10; //10-bit
					if (PixelFormat.Contains("p12")) return 12; //12-bit
					if (PixelFormat.Contains("p14")) return 14; //14-bit
					if (PixelFormat.Contains("p16")) return 16; //16-bit
					return 8; //8-bit
				}
			}
			public int AudioChannelsMain
			{
				get {
					string _layout_str = Tag("channel_layout");
					if (Utils.ValidText(_layout_str))
					{
						if (_layout_str.ToLower().Contains("mono")) return 1;
						if (_layout_str.ToLower().Contains("stereo")) return 2;
						// A layout such as "5.1" gives the number before the dot, here 5.
						if (_layout_str.Contains("."))
						{
							int _layout = Utils.CInt(Utils.ChopperBlank(_layout_str, null, ".", 0, true), 0);
							if (_layout > 0) return _layout;
						}
					}
					//here lay the dragons
					string _channels_str = Tag("channels");
					if (_channels_str.Contains("."))
					{
						int _x_ch_plus_x_lfe = Utils.CInt(Utils.ChopperBlank(_channels_str, null, ".", 0, true), 0);
						if (_x_ch_plus_x_lfe > 0) return _x_ch_plus_x_lfe;
					}
					// Channel counts without a layout are mapped to their main channels: 6 becomes
					// 5 (as in 5.1), 8 becomes 7. Counts of 2 or fewer pass through unchanged, and
					// unlisted counts return the raw channel count.
					int _combined_channels = this.AudioChannelsCombined;
					if (_combined_channels <= 2) return _combined_channels;
					if (_combined_channels == 3) return 2;
					if (_combined_channels == 4) return 3;
					if (_combined_channels == 6) return 5;
					if (_combined_channels == 7) return 5;
					if (_combined_channels == 8) return 7;
					if (_combined_channels == 9) return 7;
					//
					return Utils.CInt(_channels_str, 0);
				}
			}
			public int AudioChannelsCombined
			{
				get {
					int _channels = Utils.CInt(Tag("channels"), 0);
					if (_channels > 0) return _channels;
					return 0;
				}
			}

			/// <summary>
			/// Returns the value of the first field whose key matches exactly, ignoring case,
			/// trimmed. An absent key returns "".
			/// </summary>
			public string Tag(string tag)
			{
				foreach (string line in ffprobe_parts)
				{
					string _key = Utils.ChopperBlank(line, null, "=", 0, true);
					string _val = Utils.ChopperBlank(line, "=", null, 0, true);
					if (_key.ToLower().Trim() == tag.ToLower().Trim()) return _val.Trim(); //even if value is empty/empty string
				}
				return string.Empty;
			}
			/// <summary>
			/// Same as Tag, but the key only has to start with the given text, so the first field
			/// with that prefix wins.
			/// </summary>
			public string Tag_StartsWith(string tag) //occassional value-added fanciness for weird cases.
			{
				foreach (string line in ffprobe_parts)
				{
					string _key = Utils.ChopperBlank(line, null, "=", 0, true);
					string _val = Utils.ChopperBlank(line, "=", null, 0, true);
					if (_key.ToLower().Trim().StartsWith(tag.ToLower().Trim())) return _val.Trim(); //even if value is empty/empty string
				}
				return string.Empty;
			}
		}
		//
		public string VideoCodec
		{
			get {
				//
				string _best_codec = string.Empty;
				//
				StreamDetails _video = this.VideoStream;
				// The renaming below applies only when a real video stream exists. Without one,
				// the fallback at the end is applied to VideoCodecRaw.
				if (_video.Index != -1)
				{
					_best_codec = this.VideoStream.Codec;
					string _longer_name_codec = this.VideoStream.Tag("codec_long_name");
					if (Utils.ValidText(_longer_name_codec)) _best_codec = _longer_name_codec;
					// Dolby Vision HEVC is checked before plain HEVC so it is not reported as
					// "HEVC".
					if (_best_codec.ToLower().Contains("dvhe") || this.VideoCodecRaw.ToLower().Contains("dvhe")) return "DV HEVC";
					if (_best_codec.ToLower().Contains("hevc")) return "HEVC";
					if (VideoStream.Tag("codec_tag_string").ToLower().Contains("xvid")) return "XviD";
					if (VideoStream.Tag("codec_tag_string").ToLower().Contains("divx")) return "DivX";
					//this is chronologically questionable
					if (ContainerWritingLibrary.ToLower().Contains("xvid")) return "XviD";
					if (ContainerWritingLibrary.ToLower().Contains("divx")) return "DivX";
					if (ContainerWritingLibrary.ToLower().Contains("x264")) return "x264";
					//
					if (_best_codec.ToLower().Replace("-", "").Contains("vc1")) return "VC-1";
					if (_best_codec.ToLower().Contains("xvid")) return "XviD";
					if (_best_codec.ToLower().Contains("divx")) return "DivX";
					if (_best_codec.ToLower().StartsWith("div")) return "DivX";
					if (Utils.CBool(_video.Tag("is_avc"), false)) return "H.264"; //new tagged flag
					if (_best_codec.ToLower().Contains("avc")) return "H.264";  //old hope it still works
					if (_best_codec.ToLower().Contains("avc")) _best_codec = "H.264"; //redundant now
																					  //
					_best_codec = Utils.Chopper(Utils.Chopper(_best_codec, null, "("), null, "/").Trim();
					_best_codec = _best_codec.Replace("MPEG4", "MP4").Replace("MPEG4", "MP4").Replace("MPEG Video", "MPG");
				}
				//
				if (!Utils.ValidText(_best_codec)) _best_codec = Utils.Chopper(Utils.Chopper(VideoCodecRaw, null, "("), null, "/").Trim();
				return _best_codec;
			}
		}

		public string VideoCodecRaw
		{
			get {
				//
				string _codec = VideoStream.Tag("codec_long_name");
				if (_codec.ToLower().Contains("hevc")) return "HEVC";
				if (Utils.CBool(VideoStream.Tag("is_avc"), false)) return "AVC"; //new tagged flag
				if (_codec.ToUpper().Contains("AVC")) return "AVC";
				//
				_codec = Utils.Chopper(Utils.Chopper(_codec, null, "("), null, "/").Trim();
				//
				return _codec;
			}
		}

		public int AudioChannelsMain
		{
			get {
				return AudioStream.AudioChannelsMain;
			}
		}

		public int AudioChannelsCombined
		{
			get {
				return AudioStream.AudioChannelsCombined;
			}
		}

		public string AudioCodec
		{
			get {
				//This works ok but is being deprecated for AudioCodecSimple
				string best_codec = AudioStream.Codec;
				best_codec = Utils.Chopper(Utils.Chopper(best_codec, null, "("), null, "/").Trim();
				best_codec = Utils.ReplaceCharacters(best_codec, new char[] { '-', ' ' }, string.Empty);
				//
				if (best_codec.ToLower().Contains("eac3"))
				{
					//EAC3 is actually EAC-3, but NZEnc doesnt know what we're talking about in terms of plaintext.
					//We're hiding EAC3 from the user, because we want to support EAC3 via another tool/program.
					return "AC3";
				}
				//next, check for DTS being QUICKLY FACADED AS DTS-V
				if (best_codec.ToLower().Contains("dtsvorbis")) return "DTS";
				if (best_codec.ToLower().Contains("vorbis")) return "Vorbis";
				//
				best_codec = Utils.StringReplace(best_codec, "MPEG/L3", "MP3", false, Utils.StringReplacePosition.Anywhere);
				best_codec = Utils.StringReplace(best_codec, "TTA1", "TTA", false, Utils.StringReplacePosition.Anywhere);
				//
				if (best_codec.Length > 6) return best_codec; //don't UcCase TTAudio or various other codecs etc
				return best_codec.ToUpper();
			}
		}

		public string AudioCodecSimple
		{
			get {
				string tmp_all_codec = AudioStream.Tag("codec_long_name");
				if (tmp_all_codec.Contains("(")) return Utils.ChopperBlank(tmp_all_codec, "(", ")", 0, true).Trim();
				else return AudioStream.Tag("codec_name").ToUpper();
			}
		}

		public string AudioCodecSimple_old
		{
			get {
				string tmp_codec = Utils.StringReplace(this.AudioCodecRaw, "A_", string.Empty, true, Utils.StringReplacePosition.Beginning);
				tmp_codec = Utils.Chopper(Utils.Chopper(tmp_codec, null, "("), null, "/").Trim();
				tmp_codec = Utils.ReplaceCharacters(tmp_codec, new char[] { '-', ' ' }, string.Empty);
				//
				if (tmp_codec.ToLower().Contains("eac3"))
				{
					//EAC3 is actually EAC-3, but NZEnc doesnt know what we're talking about in terms of plaintext.
					//We're hiding EAC3 from the user, because we want to support EAC3 via another tool/program.
					return "AC3";
				}
				//next, check for DTS being QUICKLY FACADED AS DTS-V
				if (tmp_codec.ToLower().Contains("dtsvorbis")) return "DTS";
				if (tmp_codec.ToLower().Contains("vorbis")) return "Vorbis";
				//
				tmp_codec = Utils.StringReplace(tmp_codec, "MPEG/L3", "MP3", false, Utils.StringReplacePosition.Anywhere);
				tmp_codec = Utils.StringReplace(tmp_codec, "TTA1", "TTA", false, Utils.StringReplacePosition.Anywhere);
				//
				//codec_full_name
				tmp_codec = Utils.Chopper(Utils.Chopper(AudioStream.Codec, null, "("), null, "/").Trim();
				if (tmp_codec.Length > 6) return tmp_codec; //don't UcCase TTAudio or various other codecs etc
				return tmp_codec.ToUpper();
			}
		}

		public string AudioCodecRaw
		{
			get {
				return Utils.Chopper(Utils.Chopper(AudioStream.Tag("codec_long_name"), null, "("), null, "/").Trim();
			}
		}

		public double VideoAspect //0.00
		{
			get {
				//ratio value
				if (VideoHeight == 0) return 0; //no video stream
				return Utils.CDbl_FFPROBE(VideoWidth, 0) / Utils.CDbl_FFPROBE(VideoHeight, 0);
			}
		}

		public string VideoAspectRatio //16:9
		{
			get {
				string _as_ratio_string = "unknown";
				try
				{
					double _ratio_width = Utils.CDbl_FFPROBE(VideoWidth, 0);
					double _ratio_height = Utils.CDbl_FFPROBE(VideoHeight, 0);
					double _ratio = _ratio_width / _ratio_height;
					// No height gives NaN or infinity, which stays "unknown".
					if (double.IsNaN(_ratio) || double.IsInfinity(_ratio)) return _as_ratio_string;
					// Ratio bands by width divided by height. 1920x1080 gives 1.78, which is
					// "16:9"; 1920x800 gives 2.4, which is "2.35:1".
					if (_ratio <= 1.50) _as_ratio_string = "4:3";
					else if (_ratio <= 1.70) _as_ratio_string = "5:3";
					else if (_ratio <= 1.80) _as_ratio_string = "16:9";
					else if (_ratio <= 2.00) _as_ratio_string = "1.85:1";
					else _as_ratio_string = "2.35:1";
				}
				catch { }
				return _as_ratio_string;
			}
		}

		public int VideoWidth
		{
			get {
				//
				return Utils.CInt(VideoStream.Tag("width"), 0);
			}
		}

		public int VideoHeight
		{
			get {
				//
				return Utils.CInt(VideoStream.Tag("height"), 0);
			}
		}

		public double VideoFrameRate
		{
			get {
				//
				try
				{
					double _framecount = Utils.CDbl_FFPROBE(VideoStream.Tag("nb_frames"), 0);
					double _framecount_duration = Utils.CDbl_FFPROBE(VideoStream.Tag("duration"), 0);
					// Frame count over stream duration, for example 2400 frames over 100 s gives
					// 24 fps. No duration, or any exception, falls through to the next source.
					if (_framecount > 0 && _framecount_duration > 0) return _framecount / _framecount_duration; //with nb_frames everything is more perfect
				}
				catch { }
				//
				try
				{
					string _n_framerate = VideoStream.Tag("n_frame_rate");
					if (_n_framerate.Contains("/"))
					{
						// A rate such as "24000/1001" gives about 23.976. Both parts must be
						// positive, or the next source is tried.
						double _n_numer = Utils.CDbl_FFPROBE(Utils.ChopperBlank(_n_framerate, null, "/", 0, true), 0);
						double _n_denom = Utils.CDbl_FFPROBE(Utils.ChopperBlank(_n_framerate, "/", null, 0, true), 0);
						if (_n_numer > 0 && _n_denom > 0)
							return _n_numer / _n_denom;
					}
				}
				catch { }
				//
				try
				{
					string _a_framerate = VideoStream.Tag("avg_frame_rate");
					if (_a_framerate.Contains("/"))
					{
						double _a_numer = Utils.CDbl_FFPROBE(Utils.ChopperBlank(_a_framerate, null, "/", 0, true), 0);
						double _a_denom = Utils.CDbl_FFPROBE(Utils.ChopperBlank(_a_framerate, "/", null, 0, true), 0);
						if (_a_numer > 0 && _a_denom > 0)
							return _a_numer / _a_denom;
					}
				}
				catch { }
				//leave r_frame_rate to the end, as sometimes it gives us doubled anomolies
				try
				{
					string _r_framerate = VideoStream.Tag("r_frame_rate");
					if (_r_framerate.Contains("/"))
					{
						double _r_numer = Utils.CDbl_FFPROBE(Utils.ChopperBlank(_r_framerate, null, "/", 0, true), 0);
						double _r_denom = Utils.CDbl_FFPROBE(Utils.ChopperBlank(_r_framerate, "/", null, 0, true), 0);
						if (_r_numer > 0 && _r_denom > 0)
							return _r_numer / _r_denom;
					}
				}
				catch { }
				//
				return 0;
			}
		}

		public double VideoDuration
		{
			get {
				//the duration - in seconds - of the video
				double _duration = Utils.CDbl_FFPROBE(VideoStream.Tag("duration"), 0);
				//
				if (_duration == 0) _duration = ContainerDuration; //last ditch effort for poor containers born of formats such as dpg or lqf (lazy-quitter-format)
																   //
				return _duration;
			}
		}
		//



		public long VideoBitrate
		{
			get {
				//the bitrate - in bits-per-second - of the video stream minus the container
				long _bitrate_bits_per_second = 0;
				if (_bitrate_bits_per_second == 0) _bitrate_bits_per_second = Utils.CLng(VideoStream.Tag("bit_rate"), 0); //some or all streams of some of container-variants of most well known videos provide this
				if (_bitrate_bits_per_second == 0)
				{
					// The container bitrate minus the bit_rate of every non-video stream
					// approximates the video bitrate. Streams without a bit_rate contribute 0 to
					// the subtraction.
					_bitrate_bits_per_second = Utils.CLng(GetTagValueFromFormat("bit_rate"), 0); //the container bitrate provides this but is then capped by subtracting audio stored in other streams
					if (_bitrate_bits_per_second > 0)
					{
						long _audio_bits = 0;
						foreach (StreamDetails stream in this.FileStreams)
						{
							if (stream.Index != this.VideoStream.Index) _audio_bits += Utils.CLng(stream.Tag("bit_rate"), 0);
						}
						//
						_bitrate_bits_per_second -= _audio_bits;
					}
				}
				if (_bitrate_bits_per_second == 0)
				{
					// When neither the stream nor the container gives a bitrate, it is derived
					// from the byte count over the video duration in whole seconds.
					long _calculated_bits = Utils.CLng(VideoStream.Tag_StartsWith("tag:NUMBER_OF_BYTES"), 0);
					long _seconds = Utils.CLng(this.VideoDuration, 0);
					if (_calculated_bits > 0 && _seconds > 0)
					{
						long _calc = (_calculated_bits * 8) / _seconds;
						if (_calc > 0) _bitrate_bits_per_second = _calc;
					}
				}
				//
				return _bitrate_bits_per_second;
			}
		}

		public long AudioBitrate
		{
			get {
				//the bitrate - in bits-per-second - of the audio stream
				long _bitrate_bits_per_second = 0;
				if (_bitrate_bits_per_second == 0) _bitrate_bits_per_second = Utils.CLng(AudioStream.Tag("bit_rate"), 0);
				//
				if (_bitrate_bits_per_second == 0) //calculated from file size
				{
					long _calculated_bits = Utils.CLng(AudioStream.Tag_StartsWith("tag:NUMBER_OF_BYTES"), 0);
					long _seconds = Utils.CLng(this.VideoDuration, 0);
					if (_calculated_bits > 0 && _seconds > 0)
					{
						long _calc = (_calculated_bits * 8) / _seconds;
						if (_calc > 0) _bitrate_bits_per_second = _calc;
					}
				}
				//
				return _bitrate_bits_per_second;
			}
		}

		public long AudioFreq
		{
			get {
				return AudioSampleRate;
			}
		}

		public long AudioSampleRate
		{
			get {
				//
				return Utils.CLng(AudioStream.Tag("sample_rate"), 0);
			}
		}



		/// <summary>
		/// Exact well-known sizes are checked before the ranges, so 1024x768 reads "Great (XGA)"
		/// rather than a range label. Each range needs both dimensions; for example, 1920x800 fails
		/// the 1076 height test and lands on "Great (1080-like HD)". A zero width or height gives
		/// "unknown".
		/// </summary>
		public string Quality
		{
			get {
				int _x = this.VideoWidth;
				int _y = this.VideoHeight;
				//exact well-known sizes first
				if (_x >= 7600 && _y >= 3110) return "Phenomenal (8K UHD)";
				if (_x == 1024 && _y == 768) return "Great (XGA)";
				if (_x == 800 && _y == 600) return "Good (SVGA)";
				if (_x == 640 && _y == 480) return "Standard (VGA)";
				if (_x == 320 && _y == 240) return "Sub-Standard (QVGA)";
				//then ranges
				if (_x >= 6400 && _y >= 2600) return "Phenomenal (8K-like UHD)";
				if (_x >= 3824 && _y >= 2144) return "Superior (4K UHD)";
				if (_x >= 2552 && _y >= 1432) return "Excellent (1458p HD)";
				if (_x >= 1916 && _y >= 1076) return "Excellent (1080p HD)";
				if (_x >= 1916 && _y >= 796) return "Great (1080-like HD)";
				if (_x >= 1724 && _y >= 968) return "Great (972p HD)";
				if (_x >= 1276 && _y >= 716) return "Great (720p HD)";
				if (_x >= 1276 && _y >= 528) return "Good (720-like HD)";
				if (_x >= 1062 && _y >= 596) return "Good (600p)";
				if (_x >= 850 && _y >= 476) return "Standard (480p)";
				if (_x >= 720 && _y >= 300) return "Standard (DVD)";
				if (_x >= 600 && _y >= 250) return "Sub-Standard";
				if (_x >= 480 && _y >= 200) return "Sub-Standard";
				if (_x >= 320 && _y >= 120) return "Poor";
				if (_x >= 1 && _y >= 1) return "Terrible";
				return "unknown";
			}
		}

		public string QualityShort
		{
			get {
				int _x = this.VideoWidth;
				int _y = this.VideoHeight;
				// The thresholds sit a few pixels below the nominal sizes, so cropped encodes such
				// as 1916x1076 still count as 1080p.
				if (_x >= 6400 && _y >= 2600) return "4320p"; //8k UHD '7680x4320' '7680x3110'
				if (_x >= 3824 && _y >= 2144) return "2160p"; //4k UHD '3840x2160' '3824x2144'
				if (_x >= 2552 && _y >= 1432) return "1458p"; //2.5k wHD
				if (_x >= 1916 && _y >= 1076) return "1080p"; //0.9k fullHD
				if (_x >= 1916 && _y >= 796) return "972p"; //0.9k FHD
				if (_x >= 1724 && _y >= 968) return "972p";
				if (_x >= 1276 && _y >= 716) return "720p"; //1.3k HD
				if (_x >= 1276 && _y >= 528) return "600p"; //1.3k HD
				if (_x >= 1062 && _y >= 596) return "600p"; //600p
				if (_x >= 850 && _y >= 476) return "480p";
				if (_x >= 720 && _y >= 300) return "DVD"; //~480p
				if (_x >= 600 && _y >= 250) return "SD"; //~480p
				if (_x >= 480 && _y >= 200) return "LOW"; //n/a
				if (_x >= 320 && _y >= 120) return "LOW"; //~360p
				if (_x >= 1 && _y >= 1) return "LOW"; //n/a
				return "unknown";
			}
		}

		//
		//returns a number rating value  0 to 5
		public double RateAudioQuality(int iWhichStream)
		{
			try
			{
				//
				double _codec_bonus = 0;
				string _codec = this.AudioStreams[iWhichStream].FriendlyCodec;
				// Builds a layout string of main channels, a dot, then the remaining channels. For
				// example, 6 combined and 5 main give "5.1"; 2 and 2 give "2.0".
				string _layout = this.AudioStreams[iWhichStream].AudioChannelsMain.ToString() + "." + (this.AudioStreams[iWhichStream].AudioChannelsCombined - this.AudioStreams[iWhichStream].AudioChannelsMain).ToString();
				double _kbit = Utils.CDbl_FFPROBE(this.AudioStreams[iWhichStream].Tag("bit_rate"), 0) / 1000;
				//
				_codec = _codec.ToUpper().Replace("-", "").Replace(" ", "").Replace("_", "").Replace("MPEG", "MP3").Replace("EAC3", "AC3");
				//
				 //data about codecs mostly gathered from https://filehippo.com/software_audio-codecs/
				if (_codec == "DTSHDMA") _codec_bonus = 5.000; //ROOF is here
				else if (_codec == "TRUEHD") _codec_bonus = 5.000; //TrueHD is constructed of flac-25%/50%-vbr plus ac3-25%-cbr
				else if (_codec == "DTSHD" || _codec.Contains("FLAC")) _codec_bonus = 4.500; //DTS-HD is constructed of DTS-ES plus DTS
				else if (_codec == "DTSES") _codec_bonus = 4.250; //DTS+DtsX+DtsMA
				else if (_codec == "DTS" || _codec == "ADTS") _codec_bonus = 4.000;
				else if (_codec == "AAC") _codec_bonus = 3.500;
				else if (_codec == "AC3") _codec_bonus = 3.000;
				else if (_codec == "MP3") _codec_bonus = 2.200;
				else if (_codec == "WMA") _codec_bonus = 1.800;
				else if (_codec == "VORBIS") _codec_bonus = 1.000;
				//
				double _kbit_bonus = 0;
				if (_kbit > 0)
				{
					if (_kbit >= 1470) _kbit_bonus = 5.0; //roof
					else if (_kbit >= 1200) _kbit_bonus = 4.5;
					else if (_kbit >= 1000) _kbit_bonus = 4.0;
					else if (_kbit >= 800) _kbit_bonus = 3.5;
					else if (_kbit >= 600) _kbit_bonus = 3.0;
					else if (_kbit >= 400) _kbit_bonus = 2.5;
					else if (_kbit >= 300) _kbit_bonus = 2.0;
					else if (_kbit >= 200) _kbit_bonus = 1.5;
					else if (_kbit >= 100) _kbit_bonus = 1.0;
					else if (_kbit >= 50) _kbit_bonus = 0.5;
					else _kbit_bonus = 0;
				}
				//
				double _channels_bonus = 0;
				// A layout ending in ".0" (no extra channel) scores lower than the same main count
				// with one, for example "5.0" gets 4 while "5.1" gets 5.
				int _primary_channels_count = Utils.CInt(Utils.ChopperBlank(_layout, string.Empty, ".", 0, true), 0);
				//
				if (_primary_channels_count >= 5 && !_layout.Contains(".0")) _channels_bonus = 5;
				else if (_primary_channels_count >= 5 && _layout.Contains(".0")) _channels_bonus = 4;
				else if (_primary_channels_count >= 3 && !_layout.Contains(".0")) _channels_bonus = 3;
				else if (_primary_channels_count >= 3 && _layout.Contains(".0")) _channels_bonus = 2.5;
				else if (_primary_channels_count >= 2 && !_layout.Contains(".0")) _channels_bonus = 2;
				else if (_primary_channels_count >= 2 && _layout.Contains(".0")) _channels_bonus = 1;
				else _channels_bonus = 0;
				//
				double _final_quality = 0;
				if (_kbit_bonus > 0)
				{
					// The bitrate score is counted twice, so bitrate carries half the weight. For
					// example, DTS (4.0) at 1509 kbit (5.0) in 5.1 (5.0) gives (4 + 5 + 5 + 5) / 4
					// = 4.75.
					_final_quality = (_codec_bonus + _kbit_bonus + _kbit_bonus + _channels_bonus) / 4;
				}
				else
				{
					// Without a bitrate only codec and channels count, for example (4 + 5) / 2 =
					// 4.5, so such streams are not pulled down by a zero bitrate score.
					_final_quality = (_codec_bonus + _channels_bonus) / 2;
				}
				//
				return _final_quality;
			}
			catch { }
			return 0;
		}

		//which audio stream to use (based both on quality and kilobit)
		public int WhichStreamToUseForAudio
		{
			get {
				//
				try
				{
					//Use Duration.Main towards sources relative introspection (the concept that any given stream might intrinsically be longer than another stream of the same file source)
					//Use Kilobits/kbit/Bitrate.Calc towards destination relative consrerations (if a larger source stream yields a larger target file, than we should use the smallest of A or B, preferably)
					if (this._WhichStreamToUseForAudio != -1) return this._WhichStreamToUseForAudio;
					if (this.AudioStreams.Count <= 1)
					{
						// With zero or one audio stream the index is 0. With none, AudioStream's
						// lookup then fails and falls back to the placeholder.
						this._WhichStreamToUseForAudio = 0;
						return this._WhichStreamToUseForAudio;
					}
					//
					int _best_idx = 0; //use the first audio stream by default
					double _highest_rating = this.RateAudioQuality(0);
					//
					for (int x = 1; x < this.AudioStreams.Count; x++)
					{
						double _try_this_rating = this.RateAudioQuality(x);
						// The comparison is strict, so on a tie the earlier stream keeps the
						// choice.
						if (_try_this_rating > _highest_rating)
						{
							_highest_rating = _try_this_rating;
							_best_idx = x;
						}
					}
					//
					this._WhichStreamToUseForAudio = _best_idx;
					return this._WhichStreamToUseForAudio;
				}
				catch { }
				//
				return 0; //use the first audio stream by default
			}
		}

		//
		public StreamDetails VideoStream
		{
			get {
				foreach (StreamDetails _stream in FileStreams) if (_stream.Kind == StreamKind.Video) return _stream; //returns first stream found of designation
				// When there is no video stream, this returns a new placeholder with Index -1 on
				// every call. Callers test Index rather than checking for null.
				return new StreamDetails { VidInfo = this };
			}
		}

		public int VideoStreamID
		{
			get {
				return VideoStream.Index;
			}
		}

		public StreamDetails AudioStream
		{
			get {
				try
				{
					// The chosen index points into AudioStreams. If the lookup throws, the first
					// audio stream in FileStreams is used, or a placeholder with Index -1 when
					// there is none.
					return this.AudioStreams[this.WhichStreamToUseForAudio];
				}
				catch { }
				//default to this method, just in case
				foreach (StreamDetails _stream in FileStreams) if (_stream.Kind == StreamKind.Audio) return _stream;
				return new StreamDetails { VidInfo = this };
			}
		}

		public int AudioStreamID
		{
			get {
				return AudioStream.Index;
			}
		}

		public List<StreamDetails> AudioStreams
		{
			get {
				List<StreamDetails> answer = new List<StreamDetails>();
				foreach (StreamDetails _stream in FileStreams) if (_stream.Kind == StreamKind.Audio) answer.Add(_stream);
				return answer;
			}
		}

		public List<StreamDetails> SubtitleStreams
		{
			get {
				List<StreamDetails> answer = new List<StreamDetails>();
				foreach (StreamDetails _stream in FileStreams) if (_stream.Kind == StreamKind.Subtitle) answer.Add(_stream);
				return answer;
			}
		}

		/// <summary>
		/// Rebuilds FileStreams from the compact output. Each "stream|index=" line becomes one
		/// StreamDetails, and the "format|" line supplies ContainerFormatDuration.
		/// </summary>
		public void Parse_ffprobe()
		{
			this.FileStreams.Clear();
			foreach (string line in Utils.SubStrings(this.ffprobeAllTXT, Environment.NewLine))
			{
				string str_this = line.Trim();
				//
				if (str_this.StartsWith("stream|index="))
				{
					StreamDetails _stream = new StreamDetails { VidInfo = this };
					_stream.ffprobe_parts.AddRange(Utils.SubStrings(str_this, "|"));
					//
					foreach (string p in _stream.ffprobe_parts) //compact data (everything/all)
					{
						string _str_oneline = p.Trim();
						// A missing or unparsable index leaves -1, and such streams are not added
						// at the end.
						if (_str_oneline.StartsWith("index=")) _stream.Index = Utils.CInt(Utils.ChopperBlank(_str_oneline, "index=", null, 0, true).Trim(), -1);
						//
						if (_stream.Kind == StreamKind.Unknown)
						{
							// The kind is set only while it is still Unknown, so the first
							// codec_type field decides it. Image detection below can still
							// override Video or Unknown.
							if (_str_oneline == "codec_type=video") _stream.Kind = StreamKind.Video;
							if (_str_oneline == "codec_type=audio") _stream.Kind = StreamKind.Audio;
							if (_str_oneline == "codec_type=subtitle") _stream.Kind = StreamKind.Subtitle;
							if (_str_oneline == "codec_type=data") _stream.Kind = StreamKind.Data; //(pdf, s-tunes, binary/msc, mp4 keyframes, txt/gvid, ~avc/rtp_mt_h264/text, bz2/zip/rar/dll, ~ttf-truetypefamily-fonts)
							if (_str_oneline == "codec_type=attachment") _stream.Kind = StreamKind.Attachment; //(srt-subrip.tesseract.line, htm-html-containing-metadata, jpg/jpeg/png/mjpeg/mjpeg-mag, ogg-ogv, sfv-simpleFileVerification)
						}
						if (_str_oneline.StartsWith("color_range=")) _stream._RawColorRange = Utils.ChopperBlank(_str_oneline, "color_range=", null, 0, true).Trim().ToLower();
						if (_str_oneline.StartsWith("pix_fmt=")) _stream.PixelFormat = Utils.ChopperBlank(_str_oneline, "pix_fmt=", null, 0, true).Trim().ToLower();
						if (_str_oneline.StartsWith("color_space=")) _stream._RawColorSpace = Utils.ChopperBlank(_str_oneline, "color_space=", null, 0, true).Trim().ToLower();
						if (_str_oneline.StartsWith("color_primaries=")) _stream._RawColorPrimaries = Utils.ChopperBlank(_str_oneline, "color_primaries=", null, 0, true).Trim().ToLower();
						if (_str_oneline.StartsWith("tag:language=")) _stream.LanguageCode = Utils.ChopperBlank(_str_oneline, "tag:language=", null, 0, true).Trim().ToLower();
						if (_str_oneline.StartsWith("tag:filename=")) _stream.FileName = Utils.ChopperBlank(_str_oneline, "tag:filename=", null, 0, true).Trim();
						if (_str_oneline.StartsWith("tag:title=")) _stream.Title = Utils.ChopperBlank(_str_oneline, "tag:title=", null, 0, true).Trim();
						if (_str_oneline == "DISPOSITION:forced=0") _stream.IsForced = false;
						if (_str_oneline == "DISPOSITION:forced=1") _stream.IsForced = true;
						if (_str_oneline.StartsWith("codec_name=")) _stream.Codec = Utils.ChopperBlank(_str_oneline, "codec_name=", null, 0, true).Trim().ToLower();
						//
						if (_stream.LanguageCode == "und") _stream.LanguageCode = string.Empty;
						if (_stream.LanguageCode == "undetermined") _stream.LanguageCode = string.Empty;
						if (_stream.LanguageCode == "unk") _stream.LanguageCode = string.Empty;
						if (_stream.LanguageCode == "unknown") _stream.LanguageCode = string.Empty;
						// A code containing '?' is treated as unreliable and blanked.
						if (_stream.LanguageCode.Contains("?")) _stream.LanguageCode = string.Empty;  //misdetected, "dan", "swe" or "nor" as "da?" "sv?" "no?"
						//
						if (_stream.Kind == StreamKind.Video || _stream.Kind == StreamKind.Unknown) //redetect attached pictures
						{
							// Cover art and attached pictures show up as video streams. A JPEG or
							// PNG codec, the attached_pic disposition, an image MIME type or an
							// image file name reclassifies the stream as Image, so VideoStream
							// does not pick it.
							if (_str_oneline.ToLower().StartsWith("codec_name=jp")) _stream.Kind = StreamKind.Image; //jpg/jpeg
							if (_str_oneline == "codec_name=png") _stream.Kind = StreamKind.Image;
							if (_str_oneline.ToLower().Contains("codec_name=") && _str_oneline.ToLower().Contains("jpg")) _stream.Kind = StreamKind.Image;
							if (_str_oneline.ToLower().Contains("codec_name=") && _str_oneline.ToLower().Contains("jpeg")) _stream.Kind = StreamKind.Image;
							if (_str_oneline == "DISPOSITION:attached_pic=1") _stream.Kind = StreamKind.Image; //jpg/jpeg
																													//
							if (_str_oneline.ToLower().Contains("tag:mimetype=image/")) _stream.Kind = StreamKind.Image;
							if (_str_oneline.ToLower().Contains("tag:filename=") && _str_oneline.ToLower().EndsWith(".jpg")) _stream.Kind = StreamKind.Image;
							if (_str_oneline.ToLower().Contains("tag:filename=") && _str_oneline.ToLower().EndsWith(".jpeg")) _stream.Kind = StreamKind.Image;
							if (_str_oneline.ToLower().Contains("tag:filename=") && _str_oneline.ToLower().EndsWith(".png")) _stream.Kind = StreamKind.Image;
						}
					}
					//only take stream data we can use
					if (_stream.Index != -1) this.FileStreams.Add(_stream);
				}
				else if (str_this.StartsWith("format|")) //old video data and new video data combined
				{
					foreach (string s in Utils.SubStrings(str_this, "|"))
					{
						if (s.StartsWith("duration=")) this.ContainerFormatDuration = Utils.ChopperBlank(s, "duration=", null, 0, true).Trim();
					}
				}
			}
		}

		/// <summary>
		/// Guesses a three-letter language code from a subtitle file name. For example,
		/// "movie.eng.srt" gives "eng". "movie.english.srt" matches the word list and gives "eng".
		/// A two-letter part such as "movie.en.srt" matches no entry and gives "und". Any exception
		/// also returns "und".
		/// </summary>
		private static string AutodetectSubtitleLanguage(string filename) // for SUP/IDX pairs:  en/fr/it/de/esp  .sup.bd  SRT files:  en/fr/local  filename.language.srt
		{
			try
			{
				string _file_name = Path.GetFileName(filename).ToLower(); //#filename extension is the va, as ex. "something.en.srt" holds the magical inverted detection key.
				string _actual_located_lang = Path.GetFileNameWithoutExtension(filename).ToLower(); //#filename extension is the va, as ex. "something.en.srt" holds the magical inverted detection key.
				// This takes the text after the last dot of the name without its extension. A name
				// with no inner dot gets an empty code.
				if (_actual_located_lang.Contains(".")) _actual_located_lang = _actual_located_lang.Substring(_actual_located_lang.LastIndexOf(".") + 1);
				else _actual_located_lang = "";
												//
				//first see if we can be really literal and simple
				if (_actual_located_lang.Length == 3)
				{
					if (_actual_located_lang == "unk") return "und";
					if (_actual_located_lang == "zzz") return "und";
					// Any three-letter part is returned as it is, without checking it against a
					// list.
					return _actual_located_lang;
				}
				else //it was suitable, so no need for the below data that's slower to process
				{
					//
					//                   //AVS+ valid strings are English, German, Spanish, Italian, Russian, Urkaine, Thai, Chinese, and Japanese	
					if (_actual_located_lang.Contains("chinese")) return "chi";
					if (_actual_located_lang.Contains("czech")) return "cze";
					if (_actual_located_lang.Contains("danish")) return "dan";
					if (_actual_located_lang.Contains("english")) return "eng";
					if (_actual_located_lang.Contains("finnish")) return "fin";
					if (_actual_located_lang.Contains("french")) return "fre";
					if (_actual_located_lang.Contains("german")) return "ger";
					if (_actual_located_lang.Contains("hindi")) return "hin";
					if (_actual_located_lang.Contains("italian")) return "ita";
					if (_actual_located_lang.Contains("korean")) return "kor";
					if (_actual_located_lang.Contains("norwegian")) return "nor";
					if (_actual_located_lang.Contains("polish")) return "pol";
					if (_actual_located_lang.Contains("russian")) return "rus";
					if (_actual_located_lang.Contains("spanish")) return "spa";
					if (_actual_located_lang.Contains("swedish")) return "swe";
				}
				//
				//fanciful, but the odds for needing it are quite low at the current time
				if (_file_name.Length > 10) _file_name = _file_name.Substring(10);
				//
				//                   //AVS+ valid strings are English, German, Spanish, Italian, Russian, Urkaine, Thai, Chinese, and Japanese	
				if (_file_name.Contains("chinese")) return "chi";
				if (_file_name.Contains("czech")) return "cze";
				if (_file_name.Contains("danish")) return "dan";
				if (_file_name.Contains("english")) return "eng";
				if (_file_name.Contains("finnish")) return "fin";
				if (_file_name.Contains("french")) return "fre";
				if (_file_name.Contains("german")) return "ger";
				if (_file_name.Contains("hindi")) return "hin";
				if (_file_name.Contains("italian")) return "ita";
				if (_file_name.Contains("korean")) return "kor";
				if (_file_name.Contains("norwegian")) return "nor";
				if (_file_name.Contains("polish")) return "pol";
				if (_file_name.Contains("russian")) return "rus";
				if (_file_name.Contains("spanish")) return "spa";
				if (_file_name.Contains("swedish")) return "swe";
			}
			catch { }
			//
			return "und";
		}
	}
}
