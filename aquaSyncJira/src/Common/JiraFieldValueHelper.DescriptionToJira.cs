using aqua.Dto.Attachments;
using aqua.Dto.Discussions;
using aqua.Utils;
using aqua.SyncJira.Dto;
using aqua.Dto;
using AngleSharp.Dom;

namespace aqua.SyncJira.Common
{
    /// <summary>
    /// Класс отвечает за формировния поля Description для отправки в Jira
    /// </summary>
    internal partial class JiraFieldValueHelper : IJiraFieldValueHelper
    {
    }
}
