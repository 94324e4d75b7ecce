using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using aqua.Dto.Attachments;
using aqua.Utils.TextExtraction;

namespace aqua.Utils
{
    /// <summary>
    /// Screenshots in rich texts. An RTF refers to a stored screenshot with the ignorable destination
    /// <c>{\*\aquascreenshot ID}</c>; before the screenshots of a new text are saved it refers to them by their index
    /// in the item's screenshot list, <c>{\*\aqualocalscreenshot N}</c>. A screenshot taken from an RTF is stored as
    /// the RTF picture group itself (file extension ".rtf"). HTML texts refer to screenshots by img attributes
    /// (see <see cref="HtmlParserService"/>).
    /// </summary>
    public static class RtfScreenShotsHelper
    {
        /// <summary>
        /// Returns the content to put in place of a screenshot reference (RTF picture group or data URI).
        /// </summary>
        public delegate string GetScreenShotDelegate(ScreenShotInfo _screenShotInfo);

        /// <summary>
        /// Format of the reference to a stored screenshot; {0} is its id.
        /// </summary>
        public const string AQUA_RTF_SCREENSHOT = @"{{\*\aquascreenshot {0}}}";

        public const string AQUA_RFT_LOCALSCREENSHOTREGEX_IDGROUPNAME = "id";
        public const string AQUA_RFT_LOCALSCREENSHOTREGEX_EXIDGROUPNAME = "exid";

        public const string RTF_SCREENSHOT_FILE_EXTENSION = ".rtf";

        private const string LOCAL_REFERENCE = @"\{\\\*\\aqualocalscreenshot (?<id>\d+)\}";
        private const string STORED_REFERENCE = @"\{\\\*\\aquascreenshot (?<exid>\d+)\}";

        /// <summary>
        /// A run of adjacent screenshot references that holds at least one local reference; the local indexes are in
        /// the group "id", the stored ids in the group "exid".
        /// </summary>
        public static readonly Regex AQUA_RTF_LOCALSCREENSHOTREGEX = new Regex(
            "(?:" + LOCAL_REFERENCE + "|" + STORED_REFERENCE + ")*" + LOCAL_REFERENCE + "(?:" + LOCAL_REFERENCE + "|" + STORED_REFERENCE + ")*",
            RegexOptions.Compiled);

        /// <summary>
        /// A reference to a stored screenshot; its id is in the group "exid".
        /// </summary>
        public static readonly Regex AQUA_RTF_SCREENSHOTREGEX = new Regex(STORED_REFERENCE, RegexOptions.Compiled);

        /// <summary>
        /// An embedded picture that is a copy of a stored screenshot: a picture group carrying
        /// <c>{\*\aquascreenshotid ID}</c>.
        /// </summary>
        private static readonly Regex _FakeScreenShotIdRegex = new Regex(@"\{\\\*\\aquascreenshotid (?<exid>\d+)\}", RegexOptions.Compiled);

        #region Screenshot data

        /// <summary>
        /// True if the screenshot is stored as an RTF picture group (not as an image file).
        /// </summary>
        public static bool IsRtfScreenshot(ScreenShotInfo _screenShotInfo)
        {
            return _screenShotInfo != null &&
                   string.Equals(_screenShotInfo.FileExtension?.Trim(), RTF_SCREENSHOT_FILE_EXTENSION, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The RTF picture group of a stored RTF screenshot (expanded first if it is stored compressed).
        /// </summary>
        public static string ScreenShotBytesToString(byte[] _bytes, bool _isCompressed)
        {
            if (_bytes == null)
                return null;
            return Encoding.UTF8.GetString(_isCompressed ? CompressionHelper.ExpandByteArray(_bytes) : _bytes);
        }

        #endregion

        #region Import: embedded pictures -> screenshots

        /// <summary>
        /// Moves the pictures embedded in a rich text into the screenshot list and puts local references in their
        /// place. RTF pictures become RTF screenshots; in HTML the data: images are taken by the HTML parser
        /// (<paramref name="_htmlParserService"/>, or a default one).
        /// </summary>
        public static string ProcessImagesInRichText(string _richText, IList<ScreenShotInfo> _screenShots, IHtmlParserService _htmlParserService = null)
        {
            if (string.IsNullOrEmpty(_richText))
                return _richText;
            if (!StringUtils.IsTextRtf(_richText))
            {
                HtmlParserService parser = _htmlParserService as HtmlParserService ?? new HtmlParserService(new ScreenshotHelper());
                return parser.ParseHtml(_richText, _screenShots);
            }

            var result = new StringBuilder();
            int position = 0;
            foreach (Tuple<int, int> picture in FindPictureGroups(_richText))
            {
                result.Append(_richText, position, picture.Item1 - position);
                byte[] data = Encoding.UTF8.GetBytes(_richText.Substring(picture.Item1, picture.Item2 - picture.Item1));
                string checkSum = HashUtil.GetCorrectMD5Hash(data);
                _screenShots.Add(new ScreenShot
                {
                    Image = data,
                    CheckSum = checkSum,
                    FileName = checkSum,
                    FileExtension = RTF_SCREENSHOT_FILE_EXTENSION,
                    IsCompressed = false
                });
                result.Append(@"{\*\aqualocalscreenshot ").Append(_screenShots.Count - 1).Append('}');
                position = picture.Item2;
            }
            result.Append(_richText, position, _richText.Length - position);
            return result.ToString();
        }

        /// <summary>
        /// Start and end (exclusive) of each embedded picture: a {\*\shppict ...} or {\pict ...} group, together with
        /// a directly following {\nonshppict ...} alternative.
        /// </summary>
        private static IEnumerable<Tuple<int, int>> FindPictureGroups(string _rtf)
        {
            int search = 0;
            while (true)
            {
                int shp = _rtf.IndexOf(@"{\*\shppict", search, StringComparison.Ordinal);
                int pict = _rtf.IndexOf(@"{\pict", search, StringComparison.Ordinal);
                int start = shp >= 0 && (pict < 0 || shp < pict) ? shp : pict;
                if (start < 0)
                    yield break;
                int end = FindGroupEnd(_rtf, start);
                if (end < 0)
                    yield break;
                int alternative = SkipWhiteSpace(_rtf, end);
                if (string.CompareOrdinal(_rtf, alternative, @"{\nonshppict", 0, 12) == 0)
                {
                    int alternativeEnd = FindGroupEnd(_rtf, alternative);
                    if (alternativeEnd > 0)
                        end = alternativeEnd;
                }
                yield return Tuple.Create(start, end);
                search = end;
            }
        }

        private static int SkipWhiteSpace(string _text, int _index)
        {
            while (_index < _text.Length && (_text[_index] == '\r' || _text[_index] == '\n' || _text[_index] == ' '))
                _index++;
            return _index;
        }

        /// <summary>
        /// Index after the '}' that closes the group opened at <paramref name="_start"/>; -1 if it is not closed.
        /// </summary>
        private static int FindGroupEnd(string _rtf, int _start)
        {
            int depth = 0;
            for (int i = _start; i < _rtf.Length; i++)
            {
                char c = _rtf[i];
                if (c == '\\')
                {
                    i++;
                    continue;
                }
                if (c == '{')
                    depth++;
                else if (c == '}' && --depth == 0)
                    return i + 1;
            }
            return -1;
        }

        #endregion

        #region Export and migration

        /// <summary>
        /// Puts the screenshots back into a rich text: in an RTF each reference to a stored screenshot of the list is
        /// replaced by what the delegate returns for it; in HTML the img tags get it as their source.
        /// References to screenshots not in the list, or for which the delegate returns null, stay as they are.
        /// </summary>
        public static string FillRtfWithScreenShots(string _richText, IList<ScreenShotInfo> _screenShotInfos, GetScreenShotDelegate _getScreenShot)
        {
            if (string.IsNullOrEmpty(_richText))
                return _richText;
            if (!StringUtils.IsTextRtf(_richText))
                return new HtmlParserService(new ScreenshotHelper()).FillScreenshots(_richText, _screenShotInfos, _getScreenShot);

            return AQUA_RTF_SCREENSHOTREGEX.Replace(_richText, m =>
            {
                int id = int.Parse(m.Groups["exid"].Value);
                ScreenShotInfo info = _screenShotInfos?.FirstOrDefault(s => s.Id == id);
                string content = info == null ? null : _getScreenShot(info);
                return content ?? m.Value;
            });
        }

        /// <summary>
        /// Replaces embedded pictures that are copies of stored screenshots (picture groups carrying
        /// {\*\aquascreenshotid ID}) by references to the stored screenshots. Other texts are returned unchanged.
        /// </summary>
        public static string ConvertFakeScreenShotsToPlaceholders(string _rtf)
        {
            if (!StringUtils.IsTextRtf(_rtf) || !_FakeScreenShotIdRegex.IsMatch(_rtf))
                return _rtf;

            var result = new StringBuilder();
            int position = 0;
            foreach (Tuple<int, int> picture in FindPictureGroups(_rtf))
            {
                Match id = _FakeScreenShotIdRegex.Match(_rtf, picture.Item1, picture.Item2 - picture.Item1);
                if (!id.Success)
                    continue;
                result.Append(_rtf, position, picture.Item1 - position);
                result.AppendFormat(AQUA_RTF_SCREENSHOT, id.Groups["exid"].Value);
                position = picture.Item2;
            }
            result.Append(_rtf, position, _rtf.Length - position);
            return result.ToString();
        }

        #endregion
    }
}
