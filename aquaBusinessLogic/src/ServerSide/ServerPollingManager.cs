/*
 * Answers batches of client poll requests by dispatching each one on its runtime type to a handler
 * that reads a server-side source: updated posts from ServerPollingCache, edit locks from
 * ServerLockingPollingCache, and long-running task state from ServerLongRunningTaskManager. Each
 * response carries the Guid of its request so the client can pair them.
 */
using aqua.Dto;
using aqua.Dto.Discussions;
using aqua.Dto.Documents;
using aqua.Dto.Polling;
using System;
using System.Collections.Generic;

namespace aqua.BusinessLogic.ServerSide
{
    public static class ServerPollingManager
    {
        public static IList<ServerPollResponse> Poll(IList<ServerPollRequest> _requests)
        {
            // Responses keep the order of the requests, but a request of an unrecognized type
            // yields no entry, so the two lists can differ in length.
            List<ServerPollResponse> responses = new List<ServerPollResponse>();
            foreach (ServerPollRequest request in _requests)
            {
                ServerPollResponse response = HandleServerPollRequest(request);
                if (response != null)
                {
                    responses.Add(response);
                }
            }
            return responses;
        }

        public static ServerPollResponse HandleServerPollRequest(ServerPollRequest _request)
        {
            // The type checks run in this order, and a request that matches none of them returns
            // null.
            if (_request is UpdatedPostsServerPollRequest)
            {
                return HandleUpdatedPostsServerPollRequest((UpdatedPostsServerPollRequest)_request);
            }
            if (_request is BaseObjectEditLockPollRequest)
            {
                return HandleBaseObjectEditLockPollRequest((BaseObjectEditLockPollRequest)_request);
            }
            if (_request is LongRunningTaskPollRequest)
            {
                return HandleLongRunningTaskPollRequest((LongRunningTaskPollRequest)_request);
            }
            return null;
        }

        private static UpdatedPostsServerPollResponse HandleUpdatedPostsServerPollRequest(UpdatedPostsServerPollRequest _request)
        {
            var response = new UpdatedPostsServerPollResponse();
            response.Guid = _request.Guid;
            // TimeStamp is the server's local time when the response was built.
            response.TimeStamp = DateTime.Now;

            List<Post> posts;
            // When the cache refuses, for example because ModifiedAfter is older than the cache's
            // coverage, the status is RetryDelayed and UpdatedPosts stays unset.
            if (ServerPollingCache.Instance.GetRecentPostsForBaseObject(_request.BaseObjectId, _request.ModifiedAfter, out posts))
            {
                response.ResponseStatus = PollingResponseStatus.Ok;
                response.UpdatedPosts = posts;
            }
            else
            {
                response.ResponseStatus = PollingResponseStatus.RetryDelayed;
            }

            return response;
        }

        private static BaseObjectEditLockPollResponse HandleBaseObjectEditLockPollRequest(BaseObjectEditLockPollRequest _request)
        {
            // When no lock exists, the response reports only false and carries no start time,
            // touch time or owner.
            var lockInfo = ServerLockingPollingCache.Instance.CheckExistingLock<Objects.ObjectLock>(_request.BaseObjectId);

            if (lockInfo != null)
            { // Lock exists.
                return new BaseObjectEditLockPollResponse(_request.Guid, _request.BaseObjectId, true, lockInfo.StartTime, lockInfo.TouchTime, lockInfo.Owner);
            }
            // Lock does not exist.
            return new BaseObjectEditLockPollResponse(_request.Guid, _request.BaseObjectId, false);
        }


        private static LongRunningTaskPollResponse HandleLongRunningTaskPollRequest(LongRunningTaskPollRequest _request)
        {
            // The task info is passed to the response exactly as the lookup returns it.
            var task = LongRunningTask.ServerLongRunningTaskManager.GetLongRunningTaskInfo(_request.TaskGuid);

            var response = new LongRunningTaskPollResponse(_request.TaskGuid, task);
            response.Guid = _request.Guid;
            response.TimeStamp = DateTime.Now;

            return response;
        }
    }
}
