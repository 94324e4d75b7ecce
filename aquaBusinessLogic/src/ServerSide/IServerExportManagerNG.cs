/*
 * Exports according to import/export options under customer rights and returns a string.
 */
using aqua.Dto.Export;
using aqua.Dto.RightsManagement;

namespace aqua.BusinessLogic.ServerSide
{
	public interface IServerExportManagerNG
	{
		string ExportToFileNG(ImportExportOptions _options, UserRightsInCustomer _operationRights);
	}
}
