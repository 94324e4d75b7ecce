using System;
using System.Collections.Generic;
using aqua.Dto.Discussions;

namespace aqua.BusinessLogic.ServerSide
{
    /// <summary>
    /// Recent discussion posts per item, for client polling.
    /// </summary>
    public interface IServerPollingCache
    {
        void AddUpdatedPostForBaseObject(int _baseObjectId, Post _post);

        bool GetRecentPostsForBaseObject(int _baseObjectId, DateTime _modifiedAfter, out List<Post> _posts);

        DateTime? GetTimestampOfMostRecentPostForBaseObject(int _baseObjectId);
    }
}
