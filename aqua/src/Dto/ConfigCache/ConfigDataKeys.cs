namespace aqua.Dto.ConfigCache
{
    /// <summary>
    /// Data paths of stored configuration data. A path ending in "$" is matched exactly; other
    /// paths are prefixes.
    /// </summary>
    public static class ConfigDataKeys
    {
        /// <summary>
        /// Prefix of the options of a project; the option name follows it.
        /// </summary>
        public const string PREFIX_COMMON_PROJECTOPTIONS = "common.projectoptions.";

        /// <summary>
        /// The automation profiles (shell scripts) of the customer, one row each.
        /// </summary>
        public const string KEY_COMMON_AUTOMATIONPROFILES = "common.automationprofiles$";

        public const string KEY_RICHCLIENT_GRID_TESTJOB_PREVIEW_LAYOUT = "richclient.grid.testjob.preview.layout$";

        public const string KEY_RICHCLIENT_GRID_TESTJOB_EDIT_LAYOUT = "richclient.grid.testjob.edit.layout$";
    }
}
