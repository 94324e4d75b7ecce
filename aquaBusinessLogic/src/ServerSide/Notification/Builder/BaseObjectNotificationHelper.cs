/*
 * Narrows a list of user ids to the users who are notified about an object, given its current and
 * previous folder location. It loads each project's user assignments and collects each location's
 * folder together with all of its parent folders. It also maps each user to the license profiles
 * that the customer of the current project actually has. A user is kept only with a History
 * license permission, and then either with assignments in those folders that grant both view and
 * History, or by being a forced recipient.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using aqua.BusinessLogic.ServerSide.Objects.Licensing;
using aqua.DataAccess;
using aqua.DI;
using aqua.Dto;
using aqua.Dto.Customization;
using aqua.Dto.RightsManagement;
using aqua.Services.FolderTree;
using aqua.Utils;
using Microsoft.Extensions.DependencyInjection;

namespace aqua.BusinessLogic.ServerSide.Notification.Builder
{
  class BaseObjectNotificationHelper
  {
    internal static IList<int> FilterUsersToBeNotified(IList<int> _userIds, ProjectFolderHolder _currLocation,
      ProjectFolderHolder _prevLocation, ObjectType _objectType, ISet<int> _forcedRecipients)
    {
      IFolderTreeService _folderTreeService = ServiceLocator.ServiceProvider.GetRequiredService<IFolderTreeService>();

      Permission _requiredViewPermission = UserRightsContainer.ViewPermissionByObjectType(_objectType);

      IDictionary<int, IList<ProjectUserAssignment>> _projectAssignmentsCurr = RightsManagementDataManager.GetAllProjectUserAssignmentsForProjectId(_currLocation.ProjectId);
      // When both locations are in one project, the current project's assignments are reused
      // instead of being loaded a second time.
      IDictionary<int, IList<ProjectUserAssignment>> _projectAssignmentsPrev = _currLocation.ProjectId == _prevLocation.ProjectId ?
        _projectAssignmentsCurr : RightsManagementDataManager.GetAllProjectUserAssignmentsForProjectId(_prevLocation.ProjectId);

      ISet<int> _allFoldersInLocationCurr = new HashSet<int>();
      ISet<int> _allFoldersInLocationPrev = new HashSet<int>();

      // A folder and all of its parents are collected, so an assignment on any ancestor folder
      // also counts for that location.
      _allFoldersInLocationCurr.Add(_currLocation.FolderId);
      foreach (int _folderId in _folderTreeService.GetParentFolderIds(_currLocation.ProjectId, _currLocation.FolderId))
      {
        _allFoldersInLocationCurr.Add(_folderId);
      }
      _allFoldersInLocationPrev.Add(_prevLocation.FolderId);
      foreach (int _folderId in _folderTreeService.GetParentFolderIds(_prevLocation.ProjectId, _prevLocation.FolderId))
      {
        _allFoldersInLocationPrev.Add(_folderId);
      }

      // check for each user:
      // 1. license profiles include History permissions
      // 2. project user assignments give him (at least) permissions to view in old location or in new location
      // 3. project user assignments include history (at least) permission in old or new location

      CustomerLicensesInfo _participantLicensesInfo =
          ServerLicenseManager.GetLicenseInfoForCustomerReadOnly(ProjectDataManager.GetProjectInfoById(_currLocation.ProjectId).CustomerId);
      // Licensing comes only from the customer of the current location's project.
      IDictionary<string, LicenseProfileInstance> _availableAquaLicenseProfiles = _participantLicensesInfo.AquaLicenseProfileInstances;
      // Assigned profiles are grouped by user id and kept only if their code is among the
      // customer's license profiles. A user with no assigned profile has no entry and is skipped
      // below.
      IDictionary<int, LicenseProfiles> _userToLicenseProfiles =
        UserDataManager.GetUserAssignedProfiles(_userIds, true)
        .ToLookup(uap => uap.User.Id)
        .ToDictionary(
          uaps => uaps.Key,
          uaps => new LicenseProfiles
          {
            Profiles = uaps
              .Where(uap => _availableAquaLicenseProfiles.ContainsKey(uap.ProfileCode))
              .Select(uap => _availableAquaLicenseProfiles[uap.ProfileCode].Profile)
              .ToList()
          }
       );

      // A set, so a user id listed twice is returned once.
      ISet<int> _filteredUsers = new HashSet<int>();

      foreach (int _userId in _userIds)
      {
        bool _addGroupAssignees = false;

        // if user has History profile
        if (_userToLicenseProfiles.ContainsKey(_userId) && _userToLicenseProfiles[_userId].HasPermission(Permission.History))
        {
          // A user without assignments in a project gets null here and skips that loop.
          IList<ProjectUserAssignment> _userAssignmentsCurr = _projectAssignmentsCurr.ContainsKey(_userId) ? _projectAssignmentsCurr[_userId] : null;
          IList<ProjectUserAssignment> _userAssignmentsPrev = _projectAssignmentsPrev.ContainsKey(_userId) ? _projectAssignmentsPrev[_userId] : null;

          bool _hasViewInCurrLocation = false;

          bool _hasHistoryPermsForCurrOrPrev = false;

          if (_userAssignmentsCurr != null)
          {
            foreach (ProjectUserAssignment _userAssignment in _userAssignmentsCurr)
            {
              if (_allFoldersInLocationCurr.Contains(_userAssignment.FolderId))
              {
                // permission to view
                if (_userAssignment.Role.Permissions.HasPermission(_requiredViewPermission))
                {
                  _hasViewInCurrLocation = true;
                }
                if (_userAssignment.Role.Permissions.HasPermission(Permission.History))
                {
                  _hasHistoryPermsForCurrOrPrev = true;
                }
              }
            }
          }

          if (_userAssignmentsPrev != null)
          {
            foreach (ProjectUserAssignment _userAssignment in _userAssignmentsPrev)
            {
              if (_allFoldersInLocationPrev.Contains(_userAssignment.FolderId))
              {
                // permission to view
                if (_userAssignment.Role.Permissions.HasPermission(_requiredViewPermission))
                {
                  // A view-granting assignment in the previous location sets the same flag as one
                  // in the current location.
                  _hasViewInCurrLocation = true;
                }
                if (_userAssignment.Role.Permissions.HasPermission(Permission.History))
                {
                  _hasHistoryPermsForCurrOrPrev = true;
                }
              }
            }
          }

          // View and History may come from different assignments or locations. For example, a role
          // with view on a parent of the current folder plus another role with History on the
          // previous folder together qualify the user.
          if (_hasViewInCurrLocation && _hasHistoryPermsForCurrOrPrev)
          {
            _addGroupAssignees = true;
          }

          // force inclusion of forced recipients
          if (_forcedRecipients.Contains(_userId))
          {
            // Forced recipients skip the assignment checks, but they are still inside the History
            // profile check, so a forced recipient without that license permission is left out.
            _addGroupAssignees = true;
          }

          if (_addGroupAssignees)
          {
            _filteredUsers.Add(_userId);
          }
        }
      }

      return _filteredUsers.ToList();
    }
  }
}
