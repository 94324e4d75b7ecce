/*
 * Manages report definitions: copying them between projects, listing server-side report plugins,
 * and saving a definition for a user and session, either directly or through the reacquire
 * variant.
 */
using System.Collections.Generic;
using aqua.Dto.Reports.Plugins;
using aqua.Dto.Reports.Store;

namespace aqua.BusinessLogic.ServerSide
{
	public interface IServerReportManager
	{
		void CopyReportDefinitionsBetweenProjects(int _sourceProjectId, int _targetProjectId);
		IList<IServerSideReportPlugin> GetServerSideReportPlugins();
		void SaveReportDefinition(ReportDefinition _def, bool _finishEditMode, string _sessionId, int _userId);
		void SaveReportDefinitionWithReacquire(ReportDefinition _def, bool _finishEditMode, string _sessionId, int _userId);
	}
}
