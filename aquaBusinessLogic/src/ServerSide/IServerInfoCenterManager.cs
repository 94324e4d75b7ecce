/*
 * Copies info center descriptions into a target project, either from the default template or from
 * another project.
 */
namespace aqua.BusinessLogic.ServerSide
{
	public interface IServerInfoCenterManager
	{
		void CopyInfoCenterDescriptionsFromDefaultTemplate(int _targetProjectId);
		void CopyInfoCenterDescriptionsFromProject(int _targetProjectId, int _sourceProjectId);
	}
}
