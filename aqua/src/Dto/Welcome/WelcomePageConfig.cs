using System;

namespace aqua.Dto.Welcome
{
    /// <summary>
    /// The layout of a user's welcome page.
    /// </summary>
    [Serializable]
    public class WelcomePageConfig
    {
        public virtual int Id { get; set; }

        public virtual int UserId { get; set; }
    }
}
