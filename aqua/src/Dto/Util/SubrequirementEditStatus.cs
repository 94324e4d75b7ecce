/*
 * The edit states of a subrequirement; MAY_EDIT, listed first, is the default of an unset field.
 */
using System;

namespace aqua.Dto.Util
{
    [Serializable]
    public enum SubrequirementEditStatus
    {
        MAY_EDIT,
        NOT_EDITABLE,
        CantBeReadDueToReadPermission,
        CantBeUpdatedDueToUpdatePermission,
        NotModified,
        BeingModified,
    }
}
