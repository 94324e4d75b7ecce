/*
 * One permission entry, and a map of entries keyed by permission key with a lookup for the
 * ADMINISTER entry.
 */
using System;
using System.Collections.Generic;

namespace aqua.SyncJira.Dto
{
    public class JiraPermission
    {
        public Int32 id { get; set; }

        public String key { get; set; }

        public String name { get; set; }

        public String type { get; set; }

        public Boolean havePermission { get; set; }
    }

    public class JiraPermissions
    {
        public const String ADMINISTER = "ADMINISTER";

        public Dictionary<String, JiraPermission> permissions { get; set; }

        /// <summary>
        /// Returns null when the map is null or has no ADMINISTER key. A returned entry may still
        /// have havePermission false, so callers must check that flag.
        /// </summary>
        public JiraPermission GetJiraAdminPermission()
        {
            if (permissions == null)
            {
                return null;
            }
            JiraPermission jiraPermission;
            if (!this.permissions.TryGetValue(JiraPermissions.ADMINISTER, out jiraPermission))
            {
                return null;
            }
            return jiraPermission;
        }
    }
}
