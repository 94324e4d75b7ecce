using System;

namespace aqua.Dto.ConfigCache
{
    /// <summary>
    /// One stored configuration value of a customer, optionally of a project, a user and an
    /// element (RefId), under a data path. Short values are kept in the row, long ones in a
    /// <see cref="LongStringData"/>.
    /// </summary>
    [Serializable]
    public class ConfigData
    {
        public virtual int Id { get; set; }

        public virtual int CustomerId { get; set; }

        public virtual int? ProjectId { get; set; }

        public virtual int? OwnerUserId { get; set; }

        public virtual int? RefId { get; set; }

        public virtual string DataPath { get; set; }

        public virtual string Label { get; set; }

        public virtual string LocalData { get; set; }

        public virtual LongStringDataInfo ExternalData { get; set; }

        public virtual bool Locked { get; set; }

        public virtual DateTime LastModified { get; set; }

        public virtual int LastModifiedBy { get; set; }

        /// <summary>
        /// An unsaved copy; the long value is copied as new text (loaded through
        /// <paramref name="_resolver"/> if it is not loaded), so the copy does not share its row.
        /// </summary>
        public virtual ConfigData GetTransientCopy(LongStringDataInfo.LongStringDataResolver _resolver)
        {
            ConfigData copy = (ConfigData)MemberwiseClone();
            copy.Id = 0;
            if (ExternalData != null)
            {
                LongStringData source = ExternalData as LongStringData ?? (_resolver != null ? _resolver(ExternalData) : null);
                copy.ExternalData = source != null ? new LongStringData { Data = source.Data } : null;
            }
            return copy;
        }

        /// <summary>
        /// The text of the long value: directly if it is loaded, else through
        /// <paramref name="_resolver"/>; the short value if there is no long one.
        /// </summary>
        public virtual string GetExternalDataContent(Func<LongStringDataInfo, string> _resolver)
        {
            if (ExternalData == null)
            {
                return LocalData;
            }
            LongStringData loaded = ExternalData as LongStringData;
            return loaded != null ? loaded.Data : _resolver(ExternalData);
        }
    }
}
