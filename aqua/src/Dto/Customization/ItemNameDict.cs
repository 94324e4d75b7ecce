using System;
using System.Collections.Generic;

namespace aqua.Dto.Customization
{
    /// <summary>
    /// Names to show for placeholders such as "[AQUA]" in texts (the product and item names a
    /// customer uses).
    /// </summary>
    [Serializable]
    public class ItemNameDict
    {
        private readonly Dictionary<string, string> _Dict = new Dictionary<string, string>();

        public virtual int Id { get; set; }

        /// <summary>
        /// Name per placeholder; filled with a collection initializer.
        /// </summary>
        public virtual Dictionary<string, string> Dict
        {
            get { return _Dict; }
        }
    }
}
