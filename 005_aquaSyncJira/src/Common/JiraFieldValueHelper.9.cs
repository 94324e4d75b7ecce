using aqua.Dto.Attachments;
using aqua.Dto.Discussions;
using aqua.Dto.Enums;
using aqua.Utils;
using aqua.SyncJira.Dto;
using aqua.Dto.Constants;
using aqua.Dto;
using AngleSharp.Dom;
using aqua.Dto.dsDefectEnclosures;

namespace aqua.SyncJira.Common
{
    /// <summary>
    /// Класс отвечает за формировния поля Description для отправки в Jira
    /// </summary>
    internal partial class JiraFieldValueHelper : IJiraFieldValueHelper
    {
    }
}
