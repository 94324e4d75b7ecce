using System;
using System.Collections.Generic;

namespace aqua.Dto.Dynamic
{
    [Serializable]
    public class ManageableLicenses
    {
        /// <summary>The customer's licence infos (server-side licence info objects).</summary>
        public virtual IEnumerable<object> Licenses { get; set; }
    }
}
