/*
 * Decides whether the current user may view, save or delete an element that has an owner, a
 * project and a public flag. It refuses by throwing ObjectNotFoundException or PermissionException
 * and allows by returning normally. Callers pass delegates that load the element by id and test
 * the publish and edit-public rights, so the same rules apply to any IPublishableElement. Each
 * check loads the stored element in a short read-only session scope. It then fetches the user's
 * rights for that element's project and hands them back through the out parameter for the caller
 * to reuse.
 */
using System.Linq;
using aqua.BusinessLogic.ServerSide.Objects;
using aqua.Dto;
using aqua.Dto.Interfaces;
using aqua.Dto.RightsManagement;
using aqua.Exceptions;

using aqua.DataAccess.NHibernateSupport;

namespace aqua.BusinessLogic.ServerSide
{
    internal static class ServerPublishableManager
    {
        /// <summary>
        /// Each permission delegate receives the user's rights in the element's project. Only a
        /// result of Allowed counts as granted; NotDefined or any other value refuses.
        /// </summary>
        public delegate PermissionCheckResult CheckPermissionAllowPublish(UserRightsInProject _rightsInProject);

        public delegate PermissionCheckResult CheckPermissionAllowEditPublic(UserRightsInProject _rightsInProject);
        
        /// <summary>
        /// Returns null when no element has the id, and every check turns that into
        /// ObjectNotFoundException before any rights are read.
        /// </summary>
        public delegate IPublishableElement GetPublishableElement(int _id);

        public static void CheckIfAllowedToViewPublishableElement(int _elementId,
            GetPublishableElement _getPublishableElementDelegate, out UserRightsInProject _rights)
        {
            IPublishableElement element = null;
            using (new ReadOnlySessionScope()) //Short transaction can be used here
            {
                element = _getPublishableElementDelegate.Invoke(_elementId);
            }

            if (element == null)
            {
                throw new ObjectNotFoundException("Element " + _elementId + " not found");
            }

            _rights = ServerRightsManager.GetUserRightsInProject(element.ProjectId);
            // The owner may always view. Anyone else may view only when the element is public, and
            // needs no further right for that.
            if (element.OwnerId == _rights.UserId)
            {
                return;
            }
            if (element.IsPublic)
            {
                return;
            }

            throw new PermissionException("Not allowed to get element", PermissionCheckResult.NotDefined);
        }

        public static void CheckIfAllowedToSavePublishableElement(IPublishableElement _newVersion,
            GetPublishableElement _getPublishableElementDelegate,
            CheckPermissionAllowPublish _checkPermissionAllowPublish,
            CheckPermissionAllowEditPublic _checkPermissionAllowEditPublic,
            out UserRightsInProject _rights)
        {
            
            // An Id of 0 marks an element that is not yet stored. There is no old version to load,
            // so rights come from the project the new version names.
            if (_newVersion.Id == 0)
            {
                //If saving new publishable element
                _rights = ServerRightsManager.GetUserRightsInProject(_newVersion.ProjectId);
                if (_newVersion.IsPublic && _checkPermissionAllowPublish(_rights) != PermissionCheckResult.Allowed)
                {
                    //if new element is public, check priviliges
                    throw new PermissionException("Not allowed to publish element", PermissionCheckResult.NotDefined);    
                }
                // A new element may only be created with the current user as owner, whether it is
                // public or private.
                if (_newVersion.OwnerId != _rights.UserId)
                {
                    //if new element must be owned by user
                    throw new PermissionException("Not allowed to save new element with different owner", PermissionCheckResult.NotDefined);    
                }
            }
            else
            {
                //if editing element
                IPublishableElement oldVersion = null;
                using (new ReadOnlySessionScope()) //Short transaction can be used here
                {
                    oldVersion = _getPublishableElementDelegate.Invoke(_newVersion.Id);
                }

                if (oldVersion == null)
                {
                    throw new ObjectNotFoundException("Element " + _newVersion.Id + " not found");
                }

                // Rights are taken from the stored project. Moving an element to another project
                // is therefore refused outright rather than checked against the target project.
                if (oldVersion.ProjectId != _newVersion.ProjectId)
                {
                    throw new PermissionException("Changing project of element not allowed", PermissionCheckResult.NotDefined);
                }

                _rights = ServerRightsManager.GetUserRightsInProject(oldVersion.ProjectId);

                // Worked case: user 7 saving a private element owned by user 3 fails here. If the
                // stored element is public, user 7 passes only with the edit-public right, while
                // user 3 passes both checks without any right.
                if (!oldVersion.IsPublic && oldVersion.OwnerId != _rights.UserId)
                {
                    //private element can only be saved by its owner
                    throw new PermissionException("Not allowed to save private element of another user", PermissionCheckResult.NotDefined);
                }

                if (oldVersion.IsPublic && oldVersion.OwnerId != _rights.UserId &&
                    _checkPermissionAllowEditPublic(_rights) != PermissionCheckResult.Allowed)
                {
                    //If element is public and is not owned by the user, user must have right to edit public
                    throw new PermissionException("Not allowed to save public element without permission", PermissionCheckResult.NotDefined);    
                }
                // Only the private-to-public change has its own check. The publish right alone is
                // not enough; the stored element must also belong to the user.
                if (!oldVersion.IsPublic && _newVersion.IsPublic)
                {
                    //To make element public from private
                    if (_checkPermissionAllowPublish(_rights) != PermissionCheckResult.Allowed)
                    {
                        //user must have permission to publish
                        throw new PermissionException("Not allowed to make element private without permission", PermissionCheckResult.NotDefined);
                    }
                    if (oldVersion.OwnerId != _rights.UserId)
                    {
                        //it must be own element
                        throw new PermissionException("Not allowed to publish not own element", PermissionCheckResult.NotDefined);    
                    }
                }
            }
        }

        public static void CheckIfAllowedToDeletePublishableElement(int _elementId,
            GetPublishableElement _getPublishableElementDelegate,
            CheckPermissionAllowEditPublic _checkPermissionAllowEditPublic,
            out UserRightsInProject _rights)
        {
            IPublishableElement element = null;
            using (new ReadOnlySessionScope()) //Short transaction can be used here
            {
                element = _getPublishableElementDelegate.Invoke(_elementId);
            }

            if (element == null)
            {
                throw new ObjectNotFoundException("Element " + _elementId + " not found");
            }

            _rights = ServerRightsManager.GetUserRightsInProject(element.ProjectId);
            // Deleting follows the same rules as viewing, except that a non-owner needs the
            // edit-public right as well as a public element.
            if (element.OwnerId == _rights.UserId)
            {
                return;
            }
            if (element.IsPublic && _checkPermissionAllowEditPublic(_rights) == PermissionCheckResult.Allowed)
            {
                return;
            }

            throw new PermissionException("Not allowed to delete element", PermissionCheckResult.NotDefined);
        }
    }
}
