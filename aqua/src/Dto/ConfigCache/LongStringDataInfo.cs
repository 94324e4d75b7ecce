using System;

namespace aqua.Dto.ConfigCache
{
    /// <summary>
    /// Reference to a long text kept in its own row (e.g. a layout): its id and the hash of its
    /// content. <see cref="LongStringData"/> carries the text itself.
    /// </summary>
    [Serializable]
    public class LongStringDataInfo
    {
        /// <summary>
        /// Loads the text a reference points to.
        /// </summary>
        public delegate LongStringData LongStringDataResolver(LongStringDataInfo _info);

        public virtual int Id { get; set; }

        /// <summary>
        /// Hash of the content; together with the id it identifies one version of the text.
        /// </summary>
        public virtual string UniqueHashcode { get; set; }
    }
}
