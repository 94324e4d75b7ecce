using aqua.Dto;
using aqua.Dto.Agile;

namespace aqua.Fields.Update
{
    /// <summary>
    /// Resolves the ids in field updates to the objects the item properties hold.
    /// </summary>
    public interface IFieldUpdaterItemResolver
    {
        User GetUserById(int id);

        Sprint GetSprintById(int id);

        User GetCurrentUser();

        /// <summary>
        /// The name of the unit property that belongs to a time span value property.
        /// </summary>
        string GetTimeUnitValueNameByTimeSpanValueName(string _timeSpanValueName, ObjectType _objectType);
    }
}
