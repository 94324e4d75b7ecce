using System;
using System.Linq;
using aqua.Dto;

namespace aqua.BusinessLogic.ServerSide.Util
{
  /// <summary>
  /// Which dependency (link) types users manage themselves and which the server maintains
  /// (test jobs of scenarios, nested test cases, script use, requirement hierarchy, copy and
  /// version links).
  /// </summary>
  public static class DependencyTypeUtils
  {
    /// <summary>
    /// Link types created and removed by users.
    /// </summary>
    private static readonly DependencyType[] _UserManagedTypes =
    {
      DependencyType.IsCausedBy,
      DependencyType.Duplication
    };

    /// <summary>
    /// False for the types the server maintains; such a link cannot be changed to another type.
    /// </summary>
    public static bool CanModifyDependencyOfType(DependencyType _dependencyType)
    {
      return _UserManagedTypes.Contains(_dependencyType);
    }

    /// <summary>
    /// The types whose links are recreated between copies when linked items are copied together
    /// (the links the server maintains come with the copied items themselves).
    /// </summary>
    public static DependencyType[] GetCopyableDependencyTypes()
    {
      return (DependencyType[])_UserManagedTypes.Clone();
    }
  }
}
