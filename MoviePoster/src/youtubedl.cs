/*
 * Defines the fixed set of video download formats. Each one pairs a display name and numeric code
 * with a file extension, the code of the next lower format, and the command-line option text to
 * pass on. getFormatFromCode looks a format up by its code, and getFormats supplies the list for
 * choosing one. Following NextLowestFmt through getFormatFromCode steps down a chain until code 0,
 * which maps to Custom.
 */
using System.Collections.Generic;

namespace MoviePoster
{
    struct YouTubeFormats
    {

        /// <summary>
        /// Unknown codes fall back to Prefer 1080p, Recode to MP4 (41080); for example, code 5
        /// returns that format. Code 0 returns Custom, where every chain ends. The struct is
        /// returned by value, so changing the result does not alter the static field.
        /// </summary>
        public static YouTubeFmt getFormatFromCode(int fmtCode)
        {
            YouTubeFmt myfmt = new YouTubeFmt();
            switch (fmtCode)
            {
                case 1360:
                    myfmt = mp4_360p;
                    break;
                case 1480:
                    myfmt = mp4_480p;
                    break;
                case 1720:
                    myfmt = mp4_720p;
                    break;
                case 11080:
                    myfmt = mp4_1080p;
                    break;
                case 10000:
                    myfmt = mp4_best;
                    break;
                case 12160:
                    myfmt = mp4_2160p;
                    break;
                case 40000:
                    myfmt = recode_mp4_best;
                    break;
                case 42160:
                    myfmt = recode_mp4_2160p;
                    break;
                case 41080:
                    myfmt = recode_mp4_1080p;
                    break;
                case 4720:
                    myfmt = recode_mp4_720p;
                    break;
                case 4480:
                    myfmt = recode_mp4_480p;
                    break;
                case 90000:
                    myfmt = any_best;
                    break;
                case 92160:
                    myfmt = any_2160p;
                    break;
                case 91080:
                    myfmt = any_1080p;
                    break;
                case 9720:
                    myfmt = any_720p;
                    break;
                case 9480:
                    myfmt = any_480p;
                    break;
                case 0:
                    myfmt = custom;
                    break;
                default:
                    myfmt = recode_mp4_1080p;
                    break;
            }
            return myfmt;
        }
        /// <summary>
        /// Lists 14 of the 17 formats and leaves out the three 2160p ones. getFormatFromCode still
        /// resolves their codes, and each Best entry chains down to its 2160p entry.
        /// </summary>
        public static List<YouTubeFmt> getFormats()
        {
            List<YouTubeFmt> formats = new List<YouTubeFmt>();
            formats.Add(mp4_best);
            formats.Add(mp4_1080p);
            formats.Add(mp4_720p);
            formats.Add(mp4_480p);
            formats.Add(mp4_360p);
            formats.Add(recode_mp4_best);
            formats.Add(recode_mp4_1080p);
            formats.Add(recode_mp4_720p);
            formats.Add(recode_mp4_480p);
            formats.Add(any_best);
            formats.Add(any_1080p);
            formats.Add(any_720p);
            formats.Add(any_480p);
            formats.Add(custom);
            return formats;
        }

        /// <summary>
        /// Each code ends in the resolution it names, for example 11080 for 1080p. The native MP4
        /// chain runs 10000, 12160, 11080, 1720, 1480, 1360, then 0 (Custom).
        /// </summary>
        public static YouTubeFmt mp4_best = new YouTubeFmt("Best Resolution, native MP4", 10000, "mp4", 12160, @"-S ""res:best, ext:mp4""");
        public static YouTubeFmt mp4_2160p = new YouTubeFmt("2160p, native MP4", 12160, "mp4", 11080, @"-S ""res:2160, ext:mp4""");
        public static YouTubeFmt mp4_1080p = new YouTubeFmt("1080p, native MP4", 11080, "mp4", 1720, @"-S ""res:1080, ext:mp4""");
        public static YouTubeFmt mp4_720p = new YouTubeFmt("720p, native MP4", 1720, "mp4", 1480, @"-S ""res:720, ext:mp4""");
        public static YouTubeFmt mp4_480p = new YouTubeFmt("480p, native MP4", 1480, "mp4", 1360, @"-S ""res:480, ext:mp4""");
        public static YouTubeFmt mp4_360p = new YouTubeFmt("360p, native MP4", 1360, "mp4", 0, @"-S ""res:360, ext:mp4""");

        /// <summary>
        /// The recode chain runs 40000, 42160, 41080, 4720, 4480, then 0. Stepping below 480p
        /// therefore lands on Custom rather than a 360p recode.
        /// </summary>
        public static YouTubeFmt recode_mp4_best = new YouTubeFmt("Best Resolution, Recode to MP4", 40000, "mp4", 42160, @"-S ""res:best"" --recode mp4");
        public static YouTubeFmt recode_mp4_2160p = new YouTubeFmt("Prefer 2160p, Recode to MP4", 42160, "mp4", 41080, @"-S ""res:2160"" --recode mp4");
        public static YouTubeFmt recode_mp4_1080p = new YouTubeFmt("Prefer 1080p, Recode to MP4", 41080, "mp4", 4720, @"-S ""res:1080"" --recode mp4");
        public static YouTubeFmt recode_mp4_720p = new YouTubeFmt("Prefer 720p, Recode to MP4", 4720, "mp4", 4480, @"-S ""res:720"" --recode mp4");
        public static YouTubeFmt recode_mp4_480p = new YouTubeFmt("Prefer 480p, Recode to MP4", 4480, "mp4", 0, @"-S ""res:480"" --recode mp4");

        /// <summary>
        /// An empty extension leaves the container open. The chain runs 90000, 92160, 91080, 9720,
        /// 9480, then 0.
        /// </summary>
        public static YouTubeFmt any_best = new YouTubeFmt("Best Resolution, any format", 90000, "", 92160, @"-S ""res:best""");
        public static YouTubeFmt any_2160p = new YouTubeFmt("Prefer 2160p, any format", 92160, "", 91080, @"-S ""res:2160""");
        public static YouTubeFmt any_1080p = new YouTubeFmt("Prefer 1080p, any format", 91080, "", 9720, @"-S ""res:1080""");
        public static YouTubeFmt any_720p = new YouTubeFmt("Prefer 720p, any format", 9720, "", 9480, @"-S ""res:720""");
        public static YouTubeFmt any_480p = new YouTubeFmt("Prefer 480p, any format", 9480, "", 0, @"-S ""res:480""");

        /// <summary>
        /// Code 0 with no extension and empty option text. It is both the end of every chain and
        /// the explicit Custom choice.
        /// </summary>
        public static YouTubeFmt custom = new YouTubeFmt("Custom", 0, "", 0, @"");
    }

    /// <summary>
    /// A value type, so each copy of a format is independent of the static fields it came from.
    /// </summary>
    public struct YouTubeFmt
    {
        public string Name;
        public int Code;
        public string Extention;
        /// <summary>
        /// Code of the format to try next. A value of 0 ends the chain and resolves to Custom.
        /// </summary>
        public int NextLowestFmt;
        public string FormatString;

        public YouTubeFmt(string name, int code, string ext, int nextLowestCode, string formatString)
        {
            this.Name = name;
            this.Code = code;
            this.Extention = ext;
            this.NextLowestFmt = nextLowestCode;
            this.FormatString = formatString;

        }

        /// <summary>
        /// Returning the name makes a list of these values display the readable names.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }
    }
}
