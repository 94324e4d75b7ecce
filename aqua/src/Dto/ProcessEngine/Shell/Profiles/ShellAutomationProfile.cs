using System;

namespace aqua.Dto.ProcessEngine.Shell.Profiles
{
    [Serializable]
    public class ShellAutomationProfile
    {
        /// <summary>A shell automation profile as stored (JSON) in the customer configuration.</summary>
        public virtual string Key { get; set; }
        public virtual string Name { get; set; }
        public virtual ShellAutomationProfileScript Script { get; set; }
    }
}
