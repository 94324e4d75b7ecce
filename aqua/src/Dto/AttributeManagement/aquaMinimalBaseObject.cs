/*
 * Read-only contract for any object exposing just an id and a name.
 */
using System;

namespace aqua.Dto.AttributeManagement
{
    public interface aquaMinimalBaseObject
    {
        int Id { get; }
        string Name { get; }
    }
}
