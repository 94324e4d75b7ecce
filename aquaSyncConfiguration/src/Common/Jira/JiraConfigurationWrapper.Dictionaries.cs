using System.Collections.Generic;
using aqua.SyncJira.Configuration;
using aquaSyncConfiguration.Do.Jira;

namespace aquaSyncConfiguration.Common.Jira
{
    /// <summary>
    /// The value mappings of the dictionary fields, written into the configuration on save.
    /// </summary>
    public partial class JiraConfigurationWrapper
    {
        private List<DoJiraDictionaryEdit> _JiraDictionaryMappings = new List<DoJiraDictionaryEdit>();

        /// <summary>
        /// Builds the saved value mapping of the dictionary field with the given aqua property.
        /// Versions and name-matched (implicit) dictionaries carry no value rows; otherwise each
        /// mapped Jira value is written with the aqua value it maps to. Null when the field has no
        /// value mapping.
        /// </summary>
        private JiraDictionaryMapping _PrepareJiraDictionaryMappings(string _aquaFieldProperty, bool _multiChoice)
        {
            foreach (DoJiraDictionaryEdit dictEdit in _JiraDictionaryMappings)
            {
                if (_aquaFieldProperty != dictEdit.AquaFieldProperty)
                {
                    continue;
                }

                JiraDictionaryMapping retVal = new JiraDictionaryMapping();
                retVal.MultiChoice = _multiChoice;
                if (dictEdit.JiraDictionary != null && dictEdit.JiraDictionary.DictionaryType == DoJiraDictionary.DictionaryTypeEnum.Version)
                {
                    retVal.JiraDictionaryType = JiraDictionaryType.Version;
                    return retVal;
                }
                if (dictEdit.ImplicitMapping)
                {
                    retVal.JiraDictionaryType = JiraDictionaryType.ImplicitMapping;
                    return retVal;
                }

                retVal.JiraDictionaryType = JiraDictionaryType.Default;
                foreach (DoJiraDictionaryItemMapping dictItemMapping in dictEdit.Mappings)
                {
                    // -1: not mapped, left out; -3: mapped to no value.
                    if (dictItemMapping.AquaItem.AquaItemValueId == -1)
                    {
                        continue;
                    }
                    JiraDictionaryElementMapping element = new JiraDictionaryElementMapping();
                    if (dictItemMapping.AquaItem.AquaItemValueId == -3)
                    {
                        element.AquaFieldValueName = "--null--";
                        element.AquaFieldValueId = JiraDictionaryElementMapping.AQUA_NULL_ID;
                    }
                    else
                    {
                        element.AquaFieldValueName = dictItemMapping.AquaItem.AquaItemValueName;
                        element.AquaFieldValueId = dictItemMapping.AquaItem.AquaItemValueId;
                    }
                    element.JiraFieldValueName = dictItemMapping.JiraItem.JiraItemId != -1 ? dictItemMapping.JiraItem.JiraItemName : "--null--";
                    element.JiraFieldValueId = dictItemMapping.JiraItem.JiraItemId.ToString();
                    retVal.JiraDictionaryElementMappings.Add(element);
                }
                return retVal;
            }
            return null;
        }
    }
}
