/*
 * Builds the notification for a base object moved between folders, adding the old and new folder
 * paths to the inherited tags.
 */
using System.Globalization;
using System.Text;

using aqua.Dto;
using aqua.Dto.Notification;
using aqua.Utils;

namespace aqua.BusinessLogic.ServerSide.Notification.Builder
{
  class BaseObjectMovedNotificationBuilder : AbstractBaseObjectNotificationBuilder
  {
    private string _OldFolderPath;
    private string _NewFolderPath;

    private ProjectFolderHolder _OldProjectFolder;
    private ProjectFolderHolder _NewProjectFolder;

    /// <summary>
    /// The new folder path is passed as the base path, so &lt;path&gt; and &lt;path_after&gt;
    /// receive the same text.
    /// </summary>
    public BaseObjectMovedNotificationBuilder(NotificationTemplate _notificationTemplate, aquaThinBaseObject _baseObject, string _editor,
      ProjectFolderHolder _oldProjectFolder, string _oldFolderPath, ProjectFolderHolder _newProjectFolder, string _newFolderPath)
      : base(_notificationTemplate, _baseObject, _newFolderPath, _editor)
    {
      _OldFolderPath = _oldFolderPath;
      _NewFolderPath = _newFolderPath;
      _OldProjectFolder = _oldProjectFolder;
      _NewProjectFolder = _newProjectFolder;
    }

    protected override void ProcessTags(StringBuilder _subject, StringBuilder _body, CultureInfo _culture)
    {
      base.ProcessTags(_subject, _body, _culture);

      // The subject gets the paths as plain text, and the body gets them HTML-encoded.
      ReplaceTextAsIs(_subject, "<path_before>", _OldFolderPath);
      ReplaceTextEncodeHTML(_body, "&lt;path_before&gt;", _OldFolderPath);

      ReplaceTextAsIs(_subject, "<path_after>", _NewFolderPath);
      ReplaceTextEncodeHTML(_body, "&lt;path_after&gt;", _NewFolderPath);
    }
  }
}
