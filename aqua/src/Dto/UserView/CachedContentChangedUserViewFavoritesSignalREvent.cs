using System;

namespace aqua.Dto.UserView
{
    /// <summary>
    /// Tells the clients of a customer that a user marked or unmarked a user view as favorite.
    /// </summary>
    [Serializable]
    public class CachedContentChangedUserViewFavoritesSignalREvent
    {
        public CachedContentChangedUserViewFavoritesSignalREvent(int _customerId, int _userViewId, int _userId, bool _isFavorite)
        {
            CustomerId = _customerId;
            UserViewId = _userViewId;
            UserId = _userId;
            IsFavorite = _isFavorite;
        }

        public int CustomerId { get; set; }

        public string EventType
        {
            get { return GetType().Name; }
        }

        public int UserViewId { get; set; }

        public int UserId { get; set; }

        public bool IsFavorite { get; set; }
    }
}
