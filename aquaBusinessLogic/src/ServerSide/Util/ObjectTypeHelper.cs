/*
 * Helpers for arrays of object types: converting them to their integer values and narrowing them
 * to those a user may view in a project folder.
 */
using aqua.Dto;
using aqua.Dto.RightsManagement;

using System.Collections.Generic;


namespace aqua.BusinessLogic.ServerSide.Util
{
  internal class ObjectTypeHelper
  {
    public static ObjectType[] AllVisibleObjectTypes
    {
      get { return _AllVisibleObjectTypes; }
    }

    /// <summary>
    /// Null input gives null, not an empty array; each element is cast to its enum value in the
    /// same order.
    /// </summary>
    public static int[] ObjectTypesToIntArray(ObjectType[] _objectTypes)
    {
      int[] result = null;
      if (_objectTypes != null)
      {
        result = new int[_objectTypes.Length];
        for (int i = 0; i < _objectTypes.Length; i++)
        {
          result[i] = (int)_objectTypes[i];
        }
      }

      return result;
    }

    public static ObjectType[] FilterObjectTypes(ObjectType[] _objectTypes, UserRightsInCustomer _operationRights, int _projectId,
      int _folderId)
    {
      // Null stands for the five default visible types; an empty array stays empty and yields an
      // empty result.
      if (_objectTypes == null)
      {
        _objectTypes = AllVisibleObjectTypes;
      }

      List<ObjectType> result = new List<ObjectType>();
      foreach (ObjectType ot in _objectTypes)
      {
        // A type is kept only when AllowViewContentAnySubfolder returns Allowed for it; input
        // order is preserved.
        if (_operationRights.AllowViewContentAnySubfolder(_projectId, _folderId, ot) == PermissionCheckResult.Allowed)
        {
          result.Add(ot);
        }
      }

      return result.ToArray();
    }


    private static ObjectType[] _AllVisibleObjectTypes = new ObjectType[]
    {
      ObjectType.Defect,
      ObjectType.Requirement,
      ObjectType.TestCase,
      ObjectType.TestScenario,
      ObjectType.Script
    };
  }
}
