/*
 * Exports according to the options under customer-level rights and returns the export files.
 */
using System.Collections.Generic;
using aqua.Dto.Export;
using aqua.Dto.RightsManagement;

namespace aqua.BusinessLogic.ServerSide
{
	public interface IServerExportManager
	{
		List<ExportFile> ExportToFile(ExportOptions _options, UserRightsInCustomer _operationRights);
	}
}
