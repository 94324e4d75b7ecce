/*
 * Describes an item type of an external project: its object type, title and fields, plus lookup of
 * a single field by name.
 */
using System.Collections.Generic;


using aqua.Dto;

namespace aqua.External.ProjectConfig.Common
{
    public interface IExternalItem
    {
        ObjectType ObjectType { get; }
        string Title { get; }

        IList<IExternalItemField> Fields { get; } 
        IExternalItemField GetFieldByName(string _name);        
    }
}
