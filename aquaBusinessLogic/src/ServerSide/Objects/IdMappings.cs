/*
 * Serializable containers for pairs of old and new integer ids. IdMappings collects IdMapping
 * pairs in a list that its constructor creates empty.
 */
using System;
using System.Collections.Generic;
using aqua.Dto;

namespace aqua.BusinessLogic.ServerSide.Objects
{
    [Serializable]
    public class IdMapping
    {
        public int OldId;
        public int NewId;
        public IdMapping(
            int oldId,
            int newId)
        {
            OldId = oldId;
            NewId = newId;
        }
        /// <summary>
        /// The parameterless constructor leaves both ids at zero.
        /// </summary>
        public IdMapping()
        {
        }
    }
    [Serializable]
    public class IdMappings : aquaElement
    {
        public List<IdMapping> Mappings;
        public IdMappings()
        {
            Mappings = new List<IdMapping>();
        }
    }
}
