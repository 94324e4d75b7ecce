using System.Collections.Generic;
using aqua.Dto;
using aqua.Dto.Customization;

namespace aqua.DataAccess
{
    /// <summary>
    /// Instance access to the project queries of ProjectDataManager.
    /// </summary>
    public interface IProjectDataManager
    {
        List<ItemNameDict> GetAllItemNameDicts();

        IList<CustomField> GetCustomFields(ObjectType _objectType, int _projectId);
    }
}
