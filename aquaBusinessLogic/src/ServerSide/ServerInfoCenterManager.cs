/*
 * Copies info-center items into a target project, either from another project or from the default
 * template, by taking a transient copy of each item, setting its ProjectId to the target and
 * saving it. Only the template path saves each copy's screenshot attachments, through the injected
 * attachment manager, before saving the item.
 */
using aqua.Dto.InfoCenter;

namespace aqua.BusinessLogic.ServerSide;

public class ServerInfoCenterManager : IServerInfoCenterManager
{
  private readonly IServerAttachmentManager _serverAttachmentManager;

  public ServerInfoCenterManager(IServerAttachmentManager serverAttachmentManager)
  {
    _serverAttachmentManager = serverAttachmentManager;
  }

  public void CopyInfoCenterDescriptionsFromProject(int _targetProjectId, int _sourceProjectId)
  {
    var infoCenterProjectItems = DataAccess.InfoCenterDataManager.GetInfoCenterProjectItems(_sourceProjectId);
    foreach (var projectDescription in infoCenterProjectItems)
    {
      var projectDescriptionCopy = projectDescription.GetTransientCopy();
      // Setting ProjectId is the only change made to the copy before it is saved.
      projectDescriptionCopy.ProjectId = _targetProjectId;
      DataAccess.InfoCenterDataManager.SaveInfoCenter(projectDescriptionCopy);
    }
  }

  public void CopyInfoCenterDescriptionsFromDefaultTemplate(int _targetProjectId)
  {
    var defaultProjectInfoCenters = DataAccess.InfoCenterDataManager.GetDefaultInfoCenterProjectItems();
    foreach (var projectDescription in defaultProjectInfoCenters)
    {
      var projectDescriptionCopy = projectDescription.GetTransientCopy();
      projectDescriptionCopy.ProjectId = _targetProjectId;
      // Runs before SaveInfoCenter for each template copy; the project-to-project copy above has
      // no such step.
      _serverAttachmentManager.SaveScreenShotAttachments(projectDescriptionCopy.ScreenShots);
      DataAccess.InfoCenterDataManager.SaveInfoCenter(projectDescriptionCopy);
    }
  }
}
