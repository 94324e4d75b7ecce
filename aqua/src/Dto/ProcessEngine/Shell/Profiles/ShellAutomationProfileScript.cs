using System;

namespace aqua.Dto.ProcessEngine.Shell.Profiles
{
    [Serializable]
    public class ShellAutomationProfileScript
    {
        /// <summary>Content is Base64 of the UTF-8 script text; a script that is not editable replaces the element's script.</summary>
        public virtual string Content { get; set; }
        public virtual bool Editable { get; set; }
    }
}
