using System;

namespace aqua.Dto.Customization
{
    /// <summary>
    /// Kind of a custom field.
    /// </summary>
    [Serializable]
    public enum CustomFieldType
    {
        Html,
        UserList,
        UserListMultiSelect,
    }
}
