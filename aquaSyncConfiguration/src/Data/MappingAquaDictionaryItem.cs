namespace aquaSyncConfiguration.Data
{
    /// <summary>
    /// One aqua value of a dictionary field in the value mapping editor. Special ids:
    /// -1 not mapped, -2 create new, -3 null.
    /// </summary>
    public class MappingAquaDictionaryItem
    {
        public int AquaItemValueId { get; set; }

        public string AquaItemValueName { get; set; }

        /// <summary>
        /// Set while some Jira value is mapped to this value.
        /// </summary>
        public bool InUse { get; set; }

        /// <summary>
        /// Set when more than one Jira value is mapped to this value.
        /// </summary>
        public bool DuplicateUsage { get; set; }

        public override string ToString()
        {
            return AquaItemValueName;
        }
    }
}
