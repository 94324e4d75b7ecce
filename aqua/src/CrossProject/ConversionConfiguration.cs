using System;

namespace aqua.CrossProject
{
    /// <summary>
    /// How items are converted when they are copied or moved from one project to another (stored per pair of
    /// projects when it differs from the default): the cultures used to convert formatted values and texts.
    /// </summary>
    [Serializable]
    public class ConversionConfiguration
    {
        public virtual int Id { get; set; }

        public virtual int SourceProjectId { get; set; }

        public virtual int TargetProjectId { get; set; }

        /// <summary>
        /// Culture name for converting formatted values (numbers, dates); null: the default.
        /// </summary>
        public virtual string CultureForFormats { get; set; }

        /// <summary>
        /// Culture name for converting texts (e.g. field value names); null: the default.
        /// </summary>
        public virtual string CultureForTexts { get; set; }

        /// <summary>
        /// True if anything differs from the default conversion (then the configuration is stored).
        /// </summary>
        public virtual bool ContainsCustomConfiguration()
        {
            return !string.IsNullOrEmpty(CultureForFormats) || !string.IsNullOrEmpty(CultureForTexts);
        }
    }
}
