/*
 * Looks up, lists and deletes export options and import settings through the current NHibernate
 * session. Lists are filtered by project id and single records are fetched by primary key. Each
 * delete method first calls its matching get-by-id method, so deleting an unknown id does nothing.
 */
using aqua.Dto.Export;
using aqua.Dto.Import;
using NHibernate.Criterion;
using System.Collections.Generic;

namespace aqua.DataAccess
{
    public class ExportImportDataManager
    {
        /// <summary>
        /// Returns all export options of provided project.
        /// </summary>
        public static IList<ExportOptions> GetExportOptions(int _projectId)
        {
            IList<ExportOptions> result = NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(ExportOptions))
                .Add(Restrictions.Eq("ProjectId", _projectId))
                .List<ExportOptions>();
            return result;
        }

        /// <summary>
        /// Returns export options with provided ID.
        /// </summary>
        public static ExportOptions GetExportOptionsById(int _id)
        {
            // Get returns null when no export options have this id, which DeleteExportOptions
            // relies on.
            ExportOptions result = NHibernateHelper.GetCurrentSession().Get<ExportOptions>(_id);
            return result;
        }

        /// <summary>
        /// Deletes export settings with provided ID if existes.
        /// </summary>
        public static void DeleteExportOptions(int _id)
        {
            ExportOptions o = GetExportOptionsById(_id);
            if(o != null)
            {
                // Delete marks the entity for removal in the current session; the row is removed
                // when that session flushes.
                NHibernateHelper.GetCurrentSession().Delete(o);
            }
        }

        public static ImportSettings GetImportSettingById(int _id)
        {
            // Returns null when no import settings have this id; DeleteImportSetting then skips
            // the delete.
            return NHibernateHelper.GetCurrentSession().Get<ImportSettings>(_id);
        }

        public static IList<ImportSettings> GetImportSettings(int _projectId)
        {
            IList<ImportSettings> res = NHibernateHelper.GetCurrentSession()
                .CreateCriteria(typeof(ImportSettings))
                .Add(Restrictions.Eq("ProjectId", _projectId))
                .List<ImportSettings>();
            return res;
        }

        /// <summary>
        /// Deletes import setting with provided ID if exists.
        /// </summary>
        public static void DeleteImportSetting(int _id)
        {
            ImportSettings o = GetImportSettingById(_id);
            if(o != null)
            {
                NHibernateHelper.GetCurrentSession().Delete(o);
            }
        }
    }
}
