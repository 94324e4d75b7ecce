/*
 * Manages the Label rows of a project through the current NHibernate session. Before writing,
 * SaveLabel enforces three rules: every sub-label must belong to the label's project, no sub-label
 * may have sub-labels of its own, and the name must be unique in the project. Any breach throws
 * before Merge runs. The read methods filter by id, or by project and object type mask, and run
 * their LINQ queries at once with ToList or FirstOrDefault.
 */
using System;
using System.Linq;
using aqua.Dto.Label;
using System.Collections.Generic;
using aqua.Dto;
using log4net;
using NHibernate;
using aqua.Exceptions;
using aqua.Utils;
using aqua.Utils.Extensions;

namespace aqua.DataAccess
{
    public static class LabelDataManager
    {
        private static ILog _Log = LogManager.GetLogger(typeof(LabelDataManager));

        /**
         * Create a new Label DTO if it is a new Label or update an existing label DTO
         * @return Returns the new Label (the newly created one or the updated one)
         */
        public static Label SaveLabel(Label newLabel)
        {
            var session = NHibernateHelper.GetCurrentSession();

            // locking the subLabel is necessary because they cannot be checked, if they are superLabels;
            // This has to be locked, because e.g. a superLabel could be unlinked from all previous subLabels
            // in another session
            
            if (!newLabel.SubLabels.IsNullOrEmpty())
            {
                foreach (LabelInfo subLabel in newLabel.SubLabels)
                {
                    // The project check and the lock run per sub-label, so a mismatch further down
                    // the list throws after earlier sub-labels are already locked.
                    if (newLabel.ProjectId != subLabel.ProjectId)
                    {
                        throw new TargetProjectDifferentException();
                    }
                    session.Lock(subLabel, NHibernate.LockMode.Force);
                }

                var subLabels = newLabel.SubLabels
                    .Select(x => x.Id)
                    .ToHashSet();

                // This runs in the database against stored labels. A sub-label counts as a
                // super-label when it has persisted SubLabels, whatever the passed-in LabelInfo
                // holds.
                if (session.Query<Label>()
                    .Any(l => subLabels.Contains(l.Id) && l.SubLabels.Count > 0))
                {
                    throw new NestedSuperlabelsException();
                }
            }

            // check if the name is unique
            bool nameIsUnique = !session.Query<Label>().Any(l =>
                l.ProjectId == newLabel.ProjectId && l.Name == newLabel.Name && l.Id != newLabel.Id);
            // Excluding the label's own Id lets an update keep its current name.
            if (!nameIsUnique)
            {
                throw new ObjectNameNotUniqueException();
            }

            // Merge returns the session's persistent instance, so callers should use this return
            // value rather than newLabel.
            return session.Merge(newLabel);
        }

        public static void DeleteLabel(int labelId)
        {
            var label = NHibernateHelper.GetCurrentSession().Query<Label>()
                .FirstOrDefault(l => l.Id == labelId);
            NHibernateHelper.GetCurrentSession().Delete(label);
        }

        public static IList<Label> GetLabelList(int projectId, ObjectTypeMask typeMask, IEnumerable<int> filterIds = null)
        {
            var session = NHibernateHelper.GetCurrentSession();

            var objectTypeMasks = typeMask.ObjectTypeMaskToObjectTypes()
                .Select(ot => ot.ObjectTypeToObjectTypeMask());

            IQueryable<Label> result = session.Query<Label>()
                .Where(l => l.ProjectId == projectId);

            foreach (var objectMask in objectTypeMasks)
            {
                // Each single-type mask adds its own condition, so a label must carry all of them.
                // With masks 1 and 4, a TypeMask of 5 or 7 passes and 1 fails. Each iteration's
                // lambda captures its own objectMask.
                result = result.Where(l => (l.TypeMask & objectMask) == objectMask);
            }

            // A null filterIds skips the id filter, while an empty one matches no label.
            if (filterIds != null)
            {
                result = result.Where(l => filterIds.Contains(l.Id));
            }

            return result.ToList();
        }

        public static Label GetLabelById(int labelId)
        {
            return NHibernateHelper.GetCurrentSession().Query<Label>().FirstOrDefault(l => l.Id == labelId);
        }

        public static IList<LabelWithSubLabels> GetLabelWithSubLabelsById(IEnumerable<int> labelIds)
        {
            return NHibernateHelper.GetCurrentSession().Query<LabelWithSubLabels>().Where(l => labelIds.Contains(l.Id)).ToList();
        }

        public static IList<LabelReference> GetLabelReferencesById(IEnumerable<int> labelIds)
        {
            return NHibernateHelper.GetCurrentSession().Query<LabelReference>().Where(l => labelIds.Contains(l.Id))
                .ToList();
        }
    }
}
