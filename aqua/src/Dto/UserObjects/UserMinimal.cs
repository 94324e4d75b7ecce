using System;

namespace aqua.Dto.UserObjects
{
    /// <summary>
    /// What the lists of users need of a user: id, names and whether the account is deleted.
    /// </summary>
    [Serializable]
    public class UserMinimal
    {
        public UserMinimal()
        {
        }

        public UserMinimal(User _user)
        {
            Id = _user.Id;
            UserName = _user.UserName;
            FullName = _user.FullName;
            Deleted = _user.Deleted;
        }

        public virtual int Id { get; set; }

        public virtual string UserName { get; set; }

        public virtual string FullName { get; set; }

        public virtual bool Deleted { get; set; }
    }
}
