/*
 * Declares the three edit-lock operations (start, check and finish editing an object by id, for a
 * session and an optional user) and makes IGenericLockingManager<T> inherit them.
 */
using aqua.BusinessLogic.ServerSide.Objects;
using NHibernate;

namespace aqua.BusinessLogic.ServerSide
{
    public interface EditLockingBinding
    {
        void StartEditMode(int _id, string _sessionKey, int? _userId);

        void FinishEditMode(int _id, string _sessionKey, int? _userId);

        void CheckEditMode(int _id, string _sessionKey, int? _userId);
    }

    public partial interface IGenericLockingManager<T> : EditLockingBinding where T : AbstractLock, new()
    {
    }
}
