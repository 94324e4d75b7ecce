/*
 * Rewrites rich text so that local screenshot references point to stored screenshots, and lists
 * the stored screenshot ids that a text needs. RTF is handled here with the regexes and format
 * from RtfScreenShotsHelper, while non-RTF text goes to the injected IHtmlParserService. The
 * object overload applies the string overload to the description, or for defects to the enclosure
 * texts, and to CustomText00 through CustomText04.
 */
using aqua.Dto;
using aqua.Dto.Attachments;
using aqua.Utils;
using aqua.Utils.TextExtraction;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace aqua.BusinessLogic.ServerSide.Util
{
  public class ServerRtfScreenShotHelper : IServerRtfScreenShotHelper, aqua.Utils.Attachments.IRtfScreenShotsHelper
  {
    public void RemoveLocalScreenShotIds(aquaBaseObject _bo,
      IList<ScreenShotInfo> _screenShotInfos)
    {
      // For a defect, Description is not assigned here; each enclosure row's text is rewritten and
      // the enclosures are stored back through SetEnclosures.
      if (!string.IsNullOrWhiteSpace(_bo.Description))
      {
        if (_bo is Defect defect)
        {
          var enclosures = defect.GetEnclosures();
          if (enclosures != null)
          {
            foreach (var row in enclosures.Enclosures)
            {
              row.Text = RemoveLocalScreenShotIds(row.Text, _screenShotInfos);
            }

            defect.SetEnclosures(enclosures);
          }
        }
        else
        {
          _bo.Description = RemoveLocalScreenShotIds(_bo.Description, _screenShotInfos);
        }
      }

      if (!string.IsNullOrWhiteSpace(_bo.CustomText00))
      {
        _bo.CustomText00 = RemoveLocalScreenShotIds(_bo.CustomText00, _screenShotInfos);
      }
      if (!string.IsNullOrWhiteSpace(_bo.CustomText01))
      {
        _bo.CustomText01 = RemoveLocalScreenShotIds(_bo.CustomText01, _screenShotInfos);
      }
      if (!string.IsNullOrWhiteSpace(_bo.CustomText02))
      {
        _bo.CustomText02 = RemoveLocalScreenShotIds(_bo.CustomText02, _screenShotInfos);
      }
      if (!string.IsNullOrWhiteSpace(_bo.CustomText03))
      {
        _bo.CustomText03 = RemoveLocalScreenShotIds(_bo.CustomText03, _screenShotInfos);
      }
      if (!string.IsNullOrWhiteSpace(_bo.CustomText04))
      {
        _bo.CustomText04 = RemoveLocalScreenShotIds(_bo.CustomText04, _screenShotInfos);
      }
    }

    public string RemoveLocalScreenShotIds(string _rtf,
      IList<ScreenShotInfo> _screenShotInfos)
    {
      // Without screenshot infos or text there is nothing to replace, so the input is returned as
      // is.
      if (_screenShotInfos == null || _screenShotInfos.Count <= 0 ||
        string.IsNullOrWhiteSpace(_rtf))
      {
        return _rtf;
      }

      if (!_rtf.IsTextRtf())
      {
        return _htmlParserService.ReplaceLocalScreenshotIds(_rtf, _screenShotInfos);
      }

      // currIdx marks the end of the last match, so with matches at 10–19 and 30–39 the pieces
      // copied verbatim are 0–9, 20–29 and 40 to the end, and each match is replaced by its tags.
      int currIdx = 0;
      StringBuilder sb = new StringBuilder();

      for (Match m = RtfScreenShotsHelper.AQUA_RTF_LOCALSCREENSHOTREGEX.Match(_rtf);
        m.Success; m = m.NextMatch())
      {
        sb.Append(_rtf.Substring(currIdx, m.Index - currIdx));
        sb.Append(GetImageTagsFromMatch(m, _screenShotInfos));
        currIdx = m.Index + m.Length;
      }
      sb.Append(_rtf.Substring(currIdx));

      return sb.ToString();
    }


    /// <summary>
    /// Ids of the stored screenshots that the text references: the {\*\aquascreenshot ID}
    /// references of RTF, otherwise the saved images of the HTML.
    /// </summary>
    public IEnumerable<int> ExtractRequiredScreenShotIds(string _richText)
    {
      if (string.IsNullOrWhiteSpace(_richText))
      {
        return Enumerable.Empty<int>();
      }
      if (!_richText.IsTextRtf())
      {
        return _htmlParserService.ExtractRequiredScreenshotIds(_richText);
      }
      // Ids are parsed lazily, only when the caller enumerates the result.
      return RtfScreenShotsHelper.AQUA_RTF_SCREENSHOTREGEX.Matches(_richText).Cast<Match>()
        .Select(m => int.Parse(m.Groups[RtfScreenShotsHelper.AQUA_RFT_LOCALSCREENSHOTREGEX_EXIDGROUPNAME].Value));
    }

    public ServerRtfScreenShotHelper(IHtmlParserService htmlParserService)
    {
      // A null service is rejected at construction rather than at the first non-RTF text.
      _htmlParserService = htmlParserService ?? throw new ArgumentNullException(nameof(htmlParserService));
    }


    private static string GetImageTagsFromMatch(Match match,
      IList<ScreenShotInfo> _screenShotInfos)
    {
      List<Tuple<int, string>> matches = new List<Tuple<int, string>>();
      // Captures of the id group are indexes into _screenShotInfos: index 2 whose entry has Id 57
      // formats 57 into AQUA_RTF_SCREENSHOT, and an index outside the list throws. EXID group
      // captures are formatted with their own value.
      foreach (Group group in match.Groups)
      {
        if (RtfScreenShotsHelper.AQUA_RFT_LOCALSCREENSHOTREGEX_IDGROUPNAME == group.Name)
        {
          foreach (Capture capture in group.Captures)
          {
            matches.Add(new Tuple<int, string>(capture.Index,
              string.Format(RtfScreenShotsHelper.AQUA_RTF_SCREENSHOT,
              _screenShotInfos[int.Parse(capture.Value)].Id)));
          }
        }

        if (RtfScreenShotsHelper.AQUA_RFT_LOCALSCREENSHOTREGEX_EXIDGROUPNAME == group.Name)
        {
          foreach (Capture capture in group.Captures)
          {
            matches.Add(new Tuple<int, string>(capture.Index,
              string.Format(RtfScreenShotsHelper.AQUA_RTF_SCREENSHOT, capture.Value)));
          }
        }
      }

      // Sorting by capture position puts the tags in the order their references had in the text,
      // whichever group they came from.
      return string.Concat(matches.OrderBy(a => a.Item1).Select(a => a.Item2));
    }

    private readonly IHtmlParserService _htmlParserService;
  }
}
