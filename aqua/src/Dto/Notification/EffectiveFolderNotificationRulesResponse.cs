using System;
using System.Collections.Generic;

namespace aqua.Dto.Notification
{
    /// <summary>
    /// The folder notification rules that hold for a folder in a scope.
    /// </summary>
    [Serializable]
    public class EffectiveFolderNotificationRulesResponse
    {
        public virtual FolderNotificationScope Scope { get; set; }

        public virtual IList<FolderNotificationRule> EffectiveFolderNotificationRules { get; set; }
    }
}
