/*
 * Saves and deletes discussion posts for an editor. A post can be addressed through the base
 * object itself or through its id, project id and object type, and several new posts can be saved
 * in one call.
 */
using aqua.Dto;
using aqua.Dto.Discussions;

namespace aqua.BusinessLogic.ServerSide
{
	public interface IServerDiscussionManager
	{
		Post DeletePost(int _baseObjectId, int _projectId, ObjectType _objectType, int _postId, User _editor);

		Post SavePostBaseObject(aquaBaseObject _baseObject, Post _post, User _editor);
		Post SavePostBaseObject(int _baseObjectId, int _projectId, ObjectType _objectType, Post _post, User _editor);
		void SaveNewPostsBaseObject(int _baseObjectId, int _projectId, ObjectType _objectType, System.Collections.Generic.IList<Post> _posts, User _editor);
	}
}
