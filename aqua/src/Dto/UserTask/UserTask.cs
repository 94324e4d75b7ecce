/*
 * A serializable record that links an id to a user id; it has no logic.
 */
using System;

namespace aqua.Dto.UserTask
{
    [Serializable]
    public class UserTask
    {
        public virtual int Id { get; set; }
        public virtual int UserId { get; set; }
    }
}
