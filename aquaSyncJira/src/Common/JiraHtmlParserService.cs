/*
 * Converts stored HTML into text for Jira. Image nodes that carry a screenshot id become
 * "[ImageN.ext]" placeholders, and each placeholder name with its id is appended to the caller's
 * foundImages list. Spans holding a mentioned user id become "@UserName", or are removed when the
 * user is unknown. Tables are flattened into Jira-style header and row lines, and the body's inner
 * HTML is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AngleSharp.Html.Dom;
using aqua.Utils;
using aqua.Utils.TextExtraction;
using AngleSharp.Dom;
using aqua.Dto.Attachments;

namespace aqua.SyncJira.Common
{
    public class JiraHtmlParserService : HtmlParserService, IJiraHtmlParserService
    {
        public JiraHtmlParserService(IScreenshotHelper screenshotHelper) : base(screenshotHelper)
        {
            
        }
        /// <summary>
        /// Подготовка  для  отправки в Jira
        /// </summary>
        /// <param name="html">Исходный html</param>
        /// <param name="userHelper">помощник пользователей</param>
        /// <param name="screenShots">список вложений в дефекте содержащийся в foundImages</param>
        /// <param name="foundImages">Список описаний встреченных изображений</param>
        /// <returns>Очищенный Html</returns>
        public string PrepareHtmlForJira(string html, IJiraUserHelper userHelper, IList<ScreenShotInfo> screenShots, IList<Tuple<string, int>> foundImages)
        {

            var doc = this.LoadHtml(html);
            // Counts only images whose screenshot id was extracted, so numbering has no gaps: with
            // three images where the second has no id, the names are Image0 and Image1.
            int i = 0;
            this.ProcessImageNodes(doc, imgNode =>
            {
                int? aquaId = this.ExtractScreenshotIdFromImgNode(imgNode, false);
                if (aquaId != null)
                {
                    var screenShot = screenShots.FirstOrDefault(p => p.Id == aquaId);
                    // When no screenshot in the list matches the id, ".png" is used, giving names
                    // such as "Image0.png".
                    var fileExt = screenShot?.FileExtension ?? ".png";
                    string name = string.Format("Image{0}{1}", i, fileExt);
                    var replace = doc.CreateTextNode("[" + name + "]");
                    imgNode.Replace(replace);
                    // Entries are appended to the caller's list and nothing is cleared, so the
                    // caller can map each placeholder to its attachment id.
                    foundImages.Add(Tuple.Create(name, aquaId.Value));
                    i++;
                }
            });
            var mentions = doc.QuerySelectorAll("span");

            foreach (IElement element in mentions)
            {
                int userAquaId;
                // Spans without the attribute or with a non-numeric value fail TryParse and are
                // left unchanged.
                bool success = int.TryParse(element.Attributes["data-mentioned-user-id"]?.Value, out userAquaId);
                if (success == true)
                {
                    var user = userHelper.GetAquaUserById(userAquaId);
                    if (user != null)
                    {
                        string replaceText = "@" + user.UserName;
                        var replace = doc.CreateTextNode(replaceText);
                        element.Replace(replace);
                    }
                    else
                    {
                        // The whole span is removed, including its visible text.
                        element.Remove();
                    }
                }
            }


           var  tables = doc.QuerySelectorAll("table");
            foreach (IElement table in tables)
            {
                var newTableNodes = new List<INode>();
                bool firstRow = true;
                // Rows under thead, tbody and tfoot are taken in document order; whichever row
                // comes first becomes the header.
                var rows = table.QuerySelectorAll("thead tr,tbody tr,tfoot tr");
                foreach (var row in rows)
                {
                    if (firstRow)
                    {
                        // Only td cells are read, so th cells are skipped; cells "A" and "B" give
                        // "||*A*||*B*||".
                        newTableNodes.Add(doc.CreateTextNode("||*" + string.Join("*||*",
                            row.QuerySelectorAll("td").Select(a => a.GetInnerText().Trim()))
                            + "*||"));
                        newTableNodes.Add(doc.CreateElement("br"));
                        firstRow = false;
                    }
                    else
                    {
                        // Cells "1" and "2" give "|1|2|".
                        newTableNodes.Add(doc.CreateTextNode("|" + string.Join("|",
                          row.QuerySelectorAll("td").Select(a => a.GetInnerText().Trim()))
                            + "|"));
                        newTableNodes.Add(doc.CreateElement("br"));
                        
                    }

                }
                // A table with no rows under thead, tbody or tfoot is replaced by nothing.
                table.Replace(newTableNodes.ToArray());
            }
            // Only body content is returned, so anything in the document head is dropped.
            return doc.Body.InnerHtml;
        }


   }
}
