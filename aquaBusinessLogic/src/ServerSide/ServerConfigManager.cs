/*
 * Loads per-customer project configuration elements and turns them into typed objects, with
 * built-in fallbacks when nothing is stored. Both public overloads go through one internal method,
 * which first asks the database helper for the element by customer, project and type. The helper
 * expands compressed data before returning it. A stored element is deserialized from XML according
 * to its type. If nothing is stored, a default email template is built from localized resource
 * strings.
 */
using System.Globalization;
using aqua.DataAccess;
using aqua.BusinessLogic.ServerSide.Objects.Configuration;
using aqua.BusinessLogic.ServerSide.Util;
using aqua.Dto;
using aqua.DataAccess.NHibernateSupport;
using aqua.Utils;
using NHibernate.Criterion;

namespace aqua.BusinessLogic.ServerSide {
    public class ServerConfigManager {
    
        /// <summary>
        /// Reads the element for the exact customer/project/type triple. UniqueResult returns null
        /// when nothing matches and throws when more than one row matches. Compressed data is
        /// expanded into Data on the returned object and the Compressed flag is cleared, so callers
        /// always get plain bytes.
        /// </summary>
        private static ProjectConfigElement GetProjectConfigElementFromDb(int _customerId, int _projectId,
                                                                         ConfigElementType _type) {
            var crit = NHibernateHelper.GetCurrentSession().CreateCriteria(typeof (ProjectConfigElement));
            crit.Add(Restrictions.Eq("CustomerId", _customerId));
            crit.Add(Restrictions.Eq("ProjectId", _projectId));
            crit.Add(Restrictions.Eq("Type", _type));

            // From here on, callers can rely on Data never being compressed.
            ProjectConfigElement result = crit.UniqueResult<ProjectConfigElement>();
            if (result!= null && result.Compressed) {
                result.Data = CompressionHelper.ExpandByteArray(result.Data);
                result.Compressed = false;
            }

            return result;
        }

        /// <summary>
        /// Project-specific lookup. It passes a null culture, so any fallback template strings come
        /// from ResourceManager's current UI culture.
        /// </summary>
        public static object GetProjectConfigElement(int _customerId, int _projectId,
                                                     ConfigElementType _type) {
            return GetProjectConfigElementInternal(_customerId, _projectId, _type, null);
        }

        /// <summary>
        /// Gets a project config element valid for all projects of a given customer
        /// </summary>
        public static object GetProjectConfigElement(int _customerId, 
                                                     ConfigElementType _type, 
                                                     CultureInfo _culture) {
            // Project id 0 is the key used for elements that apply to every project of the
            // customer.
            return GetProjectConfigElementInternal(_customerId, 0, _type, _culture);
        }

        /// <summary>
        /// The stored-element branch switches on el.Type; the fallback branch switches on the
        /// requested _type. In both branches, only the two password-notification types produce a
        /// ServerEmailTemplate, and every other type returns null.
        /// </summary>
        private static object GetProjectConfigElementInternal(int _customerId, int _projectId,
                                                             ConfigElementType _type,
                                                             CultureInfo _culture) {
            ProjectConfigElement el = GetProjectConfigElementFromDb(_customerId, _projectId, _type);
            if (el != null) {
                switch (el.Type) {
                    case ConfigElementType.NotificationsTemplatesNewUserPassword:
                        return ProjectConfigElementHelper.DeserializeXmlData<ServerEmailTemplate>(el.Data);
                    case ConfigElementType.NotificationsTemplatesChangedPassword:
                        return ProjectConfigElementHelper.DeserializeXmlData<ServerEmailTemplate>(el.Data);

                    default:
                        return null;
                }
            }
            else {
                // No stored element was found, so the default subject and body come from resource
                // strings in _culture.
                switch (_type) {
                    case ConfigElementType.NotificationsTemplatesNewUserPassword:
                        return new ServerEmailTemplate {
                            Subject = UtilStrings.ResourceManager.GetString("GeneratedPasswordNotification_NewUser_Subject", _culture),
                            Body = UtilStrings.ResourceManager.GetString("GeneratedPasswordNotification_NewUser_Body", _culture)
                        };
                    case ConfigElementType.NotificationsTemplatesChangedPassword:
                        return new ServerEmailTemplate {
                            Subject = UtilStrings.ResourceManager.GetString("GeneratedPasswordNotification_ExistingUser_Subject", _culture),
                            Body = UtilStrings.ResourceManager.GetString("GeneratedPasswordNotification_ExistingUser_Body", _culture)
                        };
                }
            }
            return null;
        }
    }
}
