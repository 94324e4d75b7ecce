/*
 * Supports project comparison with lookups against customer data. It answers whether a role name
 * exists among the customer's project roles and whether a custom string plugin and method are
 * registered. It also reads and writes long string content. Role names are loaded once in the
 * constructor. Long string contents fetched through ConfigCacheDataManager are cached by id for
 * the helper's lifetime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using aqua.Dto.ConfigCache;
using aqua.Dto.Customization.ExternalCustomString;
using aqua.DataAccess;

namespace aqua.BusinessLogic.ServerSide.ProjectDiff
{
    public class ProjectDiffDelegateHelper
    {
        /// <summary>
        /// Maps LongStringDataInfo.Id to long strings already loaded, so reading the same id again
        /// does not call the data manager.
        /// </summary>
        IDictionary<int, LongStringData> _LongStringCache = new Dictionary<int, LongStringData>();


        HashSet<string> _Roles = new HashSet<string>();

        public ProjectDiffDelegateHelper(
            int customerId)
        {
            // The role names go into a HashSet, so duplicates collapse and CheckRole is an exact,
            // case-sensitive lookup.
            var allCusotmerRoles = RightsManagementDataManager.GetRolesForProjectsInCustomer(customerId);
            _Roles = new HashSet<string>(allCusotmerRoles.Select(r => r.Name));
        }



        public bool CheckRole(string _roleName)
        {
            return _Roles.Contains(_roleName);
        }

        /// <summary>
        /// Returns true only when a plugin with the same PluginName exists and its descriptor lists
        /// a method with the same MethodName; the plugin list is fetched again on every call.
        /// </summary>
        public bool CheckCustomStringPlugin(CustomStringPluginData _pluginData)
        {
            var pluginDescriptor = ServerProjectTemplateManager.GetExternalCustomStringPlugins()
                                                               .Select(pl => pl.GetDescriptor())
                                                               .FirstOrDefault(pl => pl.PluginName == _pluginData.PluginName);
            if (pluginDescriptor == null)
            {
                return false;
            }

            if (pluginDescriptor.Methods.FirstOrDefault(m => m.MethodName == _pluginData.MethodName) == null)
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Sets the named property by reflection. Null content clears the property. Otherwise a new
        /// LongStringData, built from the current info when there is one, receives the text and
        /// replaces the property value.
        /// </summary>
        public void SetLongStringDataContent(object _object,
                                             string _longStringPropertyName,
                                             string _newContent)
        {
            PropertyInfo pi = _object.GetType().GetProperty(_longStringPropertyName);
            if (_newContent == null)
            {
                pi.SetValue(_object, null, null);
            }
            else
            {
                LongStringDataInfo lsdi = (LongStringDataInfo)pi.GetValue(_object, null);
                LongStringData lsd;
                if (lsdi == null)
                    lsd = new LongStringData();
                else
                    lsd = new LongStringData(lsdi);
                
                lsd.Data = _newContent;
                pi.SetValue(_object, lsd, null);
            }
        }

        public string GetLongStringDataContent(LongStringDataInfo _info)
        {
            if (_info == null)
            {
                return null;
            }

            // An info that is already a LongStringData carries its own text, so it skips both the
            // cache and the data manager.
            if (_info is LongStringData)
            {
                return ((LongStringData)_info).Data;
            }

            LongStringData lsd;
            if (_LongStringCache.TryGetValue(_info.Id, out lsd) == true)
            {
                return lsd.Data;
            }

            lsd = ConfigCacheDataManager.GetLongStringData(_info);
            _LongStringCache.Add(lsd.Id, lsd);
            return lsd.Data;
        }


    }

}
