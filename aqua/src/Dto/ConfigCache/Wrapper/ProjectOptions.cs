using System;
using System.Collections.Generic;
using System.Linq;

namespace aqua.Dto.ConfigCache.Wrapper
{
    /// <summary>
    /// The options of a project: the configuration values under
    /// <see cref="ConfigDataKeys.PREFIX_COMMON_PROJECTOPTIONS"/>, by option name.
    /// </summary>
    [Serializable]
    public class ProjectOptions
    {
        public ProjectOptions()
        {
        }

        public ProjectOptions(int _projectId, IEnumerable<ConfigData> _configData)
        {
            ProjectId = _projectId;
            foreach (ConfigData row in _configData ?? Enumerable.Empty<ConfigData>())
            {
                if (row.DataPath != null && row.DataPath.StartsWith(ConfigDataKeys.PREFIX_COMMON_PROJECTOPTIONS, StringComparison.Ordinal))
                {
                    Options[row.DataPath.Substring(ConfigDataKeys.PREFIX_COMMON_PROJECTOPTIONS.Length)] = row.LocalData;
                }
            }
        }

        public virtual int? ProjectId { get; set; }

        /// <summary>
        /// Value per option name.
        /// </summary>
        public virtual IDictionary<string, string> Options { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Writes the options into the project's stored rows; an option without a row gets a new
        /// row from <paramref name="_createRow"/> (given the data path), which is added to the list.
        /// </summary>
        public virtual void UpdateConfigData(IList<ConfigData> _configDataRows, Func<string, ConfigData> _createRow)
        {
            foreach (KeyValuePair<string, string> option in Options)
            {
                string dataPath = ConfigDataKeys.PREFIX_COMMON_PROJECTOPTIONS + option.Key;
                ConfigData row = _configDataRows.FirstOrDefault(cd => cd.DataPath == dataPath);
                if (row == null)
                {
                    row = _createRow(dataPath);
                    _configDataRows.Add(row);
                }
                row.LocalData = option.Value;
            }
        }
    }
}
