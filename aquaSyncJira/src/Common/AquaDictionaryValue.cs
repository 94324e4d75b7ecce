/*
 * Wraps either an agile sprint or a customization field value in one read-only shape of id, name
 * and deleted flag, so both sources can be handled alike.
 */
using aqua.Dto.Agile;
using aqua.Dto.Customization;
using aqua.SyncJira.Configuration;

namespace aqua.SyncJira.Common
{
    public class AquaDictionaryValue
    {
        public AquaDictionaryValue(Sprint sprint)
        {
            Id = sprint.Id;
            Name = sprint.Name;
            // A sprint counts as deleted when it sits in the recycle bin.
            Deleted = sprint.InRecycleBin;
        }

        public AquaDictionaryValue(FieldValue fieldValue)
        {
            Id = fieldValue.Id;
            Name = fieldValue.Name;
            Deleted = fieldValue.Deleted;
        }

        public int Id
        {
            get;
            private set;
        }

        public string Name
        {
            get;
            private set;
        }

        public bool Deleted
        {
            get;
            private set;
        }
    }
}
