using System;

namespace aqua.Dto.UserView
{
    /// <summary>
    /// Kind of a user view; stored as its number.
    /// </summary>
    [Serializable]
    public enum UserViewType
    {
    }
}
