/*
 * Tells whether an ItemDescription belongs to a project or to a folder.
 */
using System;
using aqua.Dto.Tree;

namespace aqua.Dto.ItemDescription
{
    [Serializable]
    public enum ItemDescriptionItemType
    {
        Project,
        Folder,
    }
}
