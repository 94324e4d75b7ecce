/*
 * Declares a single conversion of HTML for Jira, given a user helper, screenshots and a list of
 * string and number pairs for found images.
 */
using System;
using System.Collections.Generic;
using aqua.Dto.Attachments;


namespace aqua.SyncJira.Common
{
    public interface IJiraHtmlParserService
    {
        string PrepareHtmlForJira(string html, IJiraUserHelper userHelper, IList<ScreenShotInfo> screenShots,
                                  IList<Tuple<string, int>> foundImages);
    }
}
