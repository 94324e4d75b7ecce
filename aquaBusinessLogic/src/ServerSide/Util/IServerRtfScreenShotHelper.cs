using System.Collections.Generic;
using aqua.Dto;
using aqua.Dto.Attachments;

namespace aqua.BusinessLogic.ServerSide.Util
{
  /// <summary>
  /// Replaces the client-local screenshot references in rich text with the saved screenshots.
  /// </summary>
  public interface IServerRtfScreenShotHelper
  {
    void RemoveLocalScreenShotIds(aquaBaseObject _bo, IList<ScreenShotInfo> _screenShotInfos);

    string RemoveLocalScreenShotIds(string _rtf, IList<ScreenShotInfo> _screenShotInfos);
  }
}
