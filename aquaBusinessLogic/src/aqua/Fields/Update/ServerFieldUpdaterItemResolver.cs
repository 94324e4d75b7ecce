/*
 * Resolves users, sprints and time-unit field names for server-side field updates within one
 * project fixed at construction; users come from cached project assignments, sprints from the
 * agile data manager.
 */
using aqua.Dto;
using aqua.Dto.Agile;
using aqua.Dto.RightsManagement;
using aqua.Fields;
using aqua.DataAccess;
using aqua.DataAccess.Caching;
using aqua.BusinessLogic.ServerSide;
using System;
using System.Linq;


namespace aqua.Fields.Update
{
    public class ServerFieldUpdaterItemResolver : IFieldUpdaterItemResolver
    {
        private Int32 _ProjectId;
        private ReferenceFieldSet _ReferenceFieldSet;


        public ServerFieldUpdaterItemResolver(Int32 _projectId)
        {

            _ProjectId = _projectId;
            // Built once per resolver from the project's cached template and reused by every
            // unit-name lookup.
            _ReferenceFieldSet = new ReferenceFieldSet(ProjectTemplateEagerCache.Instance.GetBareProjectTemplateByProjectId(_ProjectId));
        }

        /// <summary>
        /// First throws if the id has no assignment in this project, rather than returning null.
        /// </summary>
        public User GetUserById(Int32 id) =>
            ProjectCache.Instance.GetProjectUsers(_ProjectId).ProjectUserAssignments.First(ass => ass.User.Id == id).User;

        public Sprint GetSprintById(Int32 id) =>
            AgileDataManager.GetSprintById(id);

        public User GetCurrentUser()
        {
            Int32 currentUserID = ServerRightsManager.GetCurrentUserID();
            // The current user must be assigned to this project, or the lookup throws.
            return GetUserById(currentUserID);
        }

        /// <summary>
        /// Parameter name: a time span VALUE fieldname.
        /// Returned value: name of the unit
        /// </summary>
        public String GetTimeUnitValueNameByTimeSpanValueName(String _timeSpanValueName, ObjectType _objectType)
        {
            // The cast assumes the named field maps to a time span with unit; any other mapping
            // type throws InvalidCastException.
            return ((BaseObjectTimeSpanWithUnitFieldMapping)_ReferenceFieldSet.GetFieldByBaseObjectPropertyName(_timeSpanValueName, _objectType).BaseObjectFieldMapping).UnitName;

        }

    }


}
