/*
 * Exposes label create, update, delete and lookup to remote callers, guarding each call with the
 * caller's rights in the label's project. Rights are checked per object type: a label's TypeMask
 * is expanded into object types, one PermissionCheckResult is computed per type and check, and
 * UserRightsContainer.And combines them. Work proceeds only when the combined result is
 * GrantTransparent; otherwise a PermissionException carries that result. Lookups run in a
 * ReadOnlySessionScope, and writes run in a ReadWriteSessionScope that is committed before the
 * method returns. Calls that take label ids first make sure none of those labels belongs to
 * another project.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using aqua.BusinessLogic.ServerSide;
using aqua.BusinessLogic.ServerSide.Objects;
using aqua.BusinessLogic.ServerSide.Util;
using aqua.DataAccess.NHibernateSupport;
using aqua.Dto;
using aqua.Dto.Label;
using aqua.Dto.RightsManagement;
using aqua.Exceptions;
using aqua.Interfaces;
using aqua.Remoting;
using aqua.Utils;
using Microsoft.Extensions.DependencyInjection;
using aqua.DI;

namespace aqua.BusinessLogic
{
    [ExposeRemoting(SoapUrl = "LabelManager.soap")]
    public class LabelManager : MarshalByRefObject, ILabelManager
    {
        /// <summary>
        /// Used by the private GetLabelList for the list query; the other operations call the
        /// static ServerLabelManager.
        /// </summary>
        private readonly IServerLabelManager _serverLabelManager;

        /// <summary>
        /// Resolves the label service from the shared ServiceLocator provider; GetRequiredService
        /// throws if it is not registered.
        /// </summary>
        public LabelManager() : this(ServiceLocator.ServiceProvider.GetRequiredService<IServerLabelManager>())
        {
        }

        public LabelManager(IServerLabelManager serverLabelManager)
        {
            _serverLabelManager = serverLabelManager;
        }

        #region ILabelManager

        public LabelInfo CreateLabel(Label label)
        {
            // A label that already has an id is routed to UpdateLabel, so CreateLabel also serves
            // as save-or-update.
            if (label.Id != 0)
            {
                return UpdateLabel(label);
            }

            var operationRights = ServerRightsManager.GetUserRightsInProject(label.ProjectId);

            var projectObjectTypes = label.TypeMask.ObjectTypeMaskToObjectTypes();
            // Both create and view rights are required for every type in the mask, each checked
            // with folder 0. A mask covering two types yields four results, AllowCreateItem for
            // each type followed by AllowViewContent for each, all combined by And.
            PermissionCheckResult totalRights = UserRightsContainer.And(
                    projectObjectTypes
                        .Select(ot => operationRights.AllowCreateItem(ot, 0)).Concat(
                            projectObjectTypes.Select(ot => operationRights.AllowViewContent(ot, 0))).ToArray()
               );
            if (totalRights == PermissionCheckResult.GrantTransparent)
            {
                using (var scope = new ReadWriteSessionScope())
                {
                    // The label returned by SaveLabel replaces the argument, so the LabelInfo
                    // below reports the stored Id and Version.
                    label = ServerLabelManager.SaveLabel(label);
                    scope.Commit();
                }

                return new LabelInfo
                    {
                        Id = label.Id,
                        ProjectId = label.ProjectId,
                        Version = label.Version
                    };
            }

            throw new PermissionException(totalRights);
        }

        public void DeleteLabel(int labelId)
        {
            Label label;
            // The label is loaded first because its project and TypeMask decide which rights are
            // checked. The read scope closes before the delete opens its own read-write scope.
            using (new ReadOnlySessionScope())
            {
                label = ServerLabelManager.GetLabelById(labelId);
            }

            var operationRights = ServerRightsManager.GetUserRightsInProject(label.ProjectId);
            var projectObjectTypes = label.TypeMask.ObjectTypeMaskToObjectTypes();
            // Deletion needs the same per-type create and view rights as creation.
            PermissionCheckResult totalRights = UserRightsContainer.And(
                    projectObjectTypes
                        .Select(ot => operationRights.AllowCreateItem(ot, 0)).Concat(
                            projectObjectTypes.Select(ot => operationRights.AllowViewContent(ot, 0))).ToArray()
               );
            if (totalRights == PermissionCheckResult.GrantTransparent)
            {
                using (var scope = new ReadWriteSessionScope())
                {
                    ServerLabelManager.DeleteLabel(labelId);
                    scope.Commit();
                }
            }
            else
            {
                throw new PermissionException(totalRights);
            }
        }

        /// <summary>
        /// Overloads without a folder pass 0 as the folder id, and an ObjectType is turned into a
        /// single-type mask. All of them end in the private GetLabelList.
        /// </summary>
        public IList<Label> GetLabelList(int projectId, ObjectType objectType, IList<int> filterIds = null)
        {
            return GetLabelList(projectId, 0, objectType.ObjectTypeToObjectTypeMask(), filterIds);
        }

        public IList<Label> GetLabelList(int projectId, int folderId, ObjectType objectType,
                                              IList<int> filterIds = null)
        {
            return GetLabelList(projectId, folderId, objectType.ObjectTypeToObjectTypeMask(), filterIds);
        }

        public IList<Label> GetLabelList(int projectId, ObjectTypeMask typeMask, IList<int> filterIds = null)
        {
            return GetLabelList(projectId, 0, typeMask, filterIds);
        }

        public IList<LabelWithSubLabels> GetLabelsWithSubLabels(int projectId, ObjectTypeMask typeMask,IList<int> filterIds = null)
        {
            var operationRights = ServerRightsManager.GetUserRightsInProject(projectId);
            // Reading needs only view rights, checked for every type in the mask with folder 0.
            PermissionCheckResult userRights = UserRightsContainer.And(typeMask.ObjectTypeMaskToObjectTypes().Select(
                ot => operationRights.AllowViewContent(ot, 0)).
                ToArray());
            if (userRights == PermissionCheckResult.GrantTransparent)
            {
                using (new ReadOnlySessionScope())
                {
                    // Any filterIds that belong to another project raise NoGrant before any label
                    // is returned; a null list skips the check.
                    EnsureLabelsInProject(projectId, filterIds);
                    return ServerLabelManager.GetLabelWithSubLabelsById(filterIds);
                }
            }

            throw new PermissionException(userRights);
        }

        public IList<LabelReference> GetLabelReferencesById(int projectId, ObjectTypeMask typeMask, IList<int> labelIds)
        {
            var operationRights = ServerRightsManager.GetUserRightsInProject(projectId);
            PermissionCheckResult userRights = UserRightsContainer.And(typeMask.ObjectTypeMaskToObjectTypes().Select(
                ot => operationRights.AllowViewContent(ot, 0)).
                ToArray());
            if (userRights == PermissionCheckResult.GrantTransparent)
            {
                using (new ReadOnlySessionScope())
                {
                    EnsureLabelsInProject(projectId, labelIds);
                    return ServerLabelManager.GetLabelReferencesById(labelIds);
                }
            }

            throw new PermissionException(userRights);
        }

        public LabelInfo UpdateLabel(Label label)
        {
            Label storedLabel;
            using (new ReadOnlySessionScope())
            {
                storedLabel = ServerLabelManager.GetLabelById(label.Id);
            }

            // A stored label may not be moved to a different project. The ProjectId sent by the
            // caller must match the stored one, otherwise NoGrant is thrown before any rights
            // lookup.
            if (storedLabel != null && storedLabel.ProjectId != label.ProjectId)
            {
                throw new PermissionException(PermissionCheckResult.NoGrant);
            }

            var operationRights = ServerRightsManager.GetUserRightsInProject(label.ProjectId);
            var projectObjectTypes = label.TypeMask.ObjectTypeMaskToObjectTypes();
            // Rights are checked for the new mask and, when a stored label exists, for its old
            // mask too. For example, changing a mask from type A to type B requires create and
            // view rights on both A and B. Types present in both masks are simply checked twice.
            var checkedObjectTypes = storedLabel == null
                ? projectObjectTypes.ToArray()
                : projectObjectTypes.Concat(storedLabel.TypeMask.ObjectTypeMaskToObjectTypes()).ToArray();
            PermissionCheckResult totalRights = UserRightsContainer.And(
                    checkedObjectTypes
                        .Select(ot => operationRights.AllowCreateItem(ot, 0)).Concat(
                            checkedObjectTypes.Select(ot => operationRights.AllowViewContent(ot, 0))).ToArray()
               );
            if (totalRights == PermissionCheckResult.GrantTransparent)
            {
                using (var scope = new ReadWriteSessionScope())
                {
                    ServerLabelManager.SaveLabel(label);
                    scope.Commit();
                }

                // The reply is built from the label object passed in, after SaveLabel has run on
                // it.
                return new LabelInfo
                    {
                        Id = label.Id,
                        ProjectId = label.ProjectId,
                        Version = label.Version
                    };
            }

            throw new PermissionException(totalRights);
        }

        /// <summary>
        /// Returns the label only if the caller may view content for every type in its mask.
        /// </summary>
        public Label GetLabel(int labelId)
        {
            Label curLabel;
            using (new ReadOnlySessionScope())
            {
                curLabel = ServerLabelManager.GetLabelById(labelId);
            }

            var operationRights = ServerRightsManager.GetUserRightsInProject(curLabel.ProjectId);
            PermissionCheckResult totalRights = UserRightsContainer.And(curLabel.TypeMask.ObjectTypeMaskToObjectTypes()
                .Select(ot => operationRights.AllowViewContent(ot, 0)).ToArray());
            if (totalRights == PermissionCheckResult.GrantTransparent)
            {
                return curLabel;
            }

            throw new PermissionException(totalRights);
        }

        #endregion

        /// <summary>
        /// Loads each listed label and throws NoGrant for the first one stored in a different
        /// project; ids with no stored label pass silently. Callers invoke it inside a read-only
        /// session scope because it reads from the data layer.
        /// </summary>
        private static void EnsureLabelsInProject(int projectId, IEnumerable<int> labelIds)
        {
            if (labelIds == null)
            {
                return;
            }

            foreach (int labelId in labelIds)
            {
                Label label = ServerLabelManager.GetLabelById(labelId);
                if (label != null && label.ProjectId != projectId)
                {
                    throw new PermissionException(PermissionCheckResult.NoGrant);
                }
            }
        }

        /// <summary>
        /// folderId is used only in the AllowViewContent check; the list query receives just the
        /// project, mask and filter ids.
        /// </summary>
        private IList<Label> GetLabelList(int projectId, int folderId, ObjectTypeMask typeMask,
                                              IList<int> filterIds = null)
        {
            var operationRights = ServerRightsManager.GetUserRightsInProject(projectId);
            PermissionCheckResult userRights = UserRightsContainer.And(typeMask.ObjectTypeMaskToObjectTypes().Select(
                ot => operationRights.AllowViewContent(ot, folderId)).
                ToArray());
            if (userRights == PermissionCheckResult.GrantTransparent)
            {
                using (new ReadOnlySessionScope())
                {
                    return _serverLabelManager.GetLabelList(projectId, typeMask, filterIds);
                }
            }

            throw new PermissionException(userRights);
        }
    }
}
