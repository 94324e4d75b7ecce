using System;
using aqua.Dto.Attachments;
using aqua.Dto.RightsManagement;

namespace aqua.Dto
{
    /// <summary>
    /// A user account.
    /// </summary>
    [Serializable]
    public class User
    {
        /// <summary>
        /// Id of the stand-in user for changes whose user is not known (e.g. imported texts with an
        /// unknown editor). No stored user has it.
        /// </summary>
        public const int UNKNOWN_USER_ID = -1;

        /// <summary>
        /// Stands for an editor or owner that is not known.
        /// </summary>
        public static readonly User UnknownUser = new User { Id = UNKNOWN_USER_ID, UserName = "unknown", FirstName = "Unknown", Surname = "User" };

        /// <summary>
        /// Stands for "no user found", as opposed to <see cref="UnknownUser"/>; it is never stored.
        /// </summary>
        public static readonly User NoUser = new User { Id = 0, UserName = string.Empty, FirstName = string.Empty, Surname = string.Empty };

        private bool _GeneratePassword;

        #region Properties

        public virtual int Id { get; set; }

        public virtual string UserName { get; set; }

        public virtual string FirstName { get; set; }

        public virtual string Surname { get; set; }

        public virtual string Email { get; set; }

        public virtual string Phone { get; set; }

        public virtual string Position { get; set; }

        public virtual UserStatus UserStatus { get; set; }

        public virtual bool Deleted { get; set; }

        public virtual ScreenShotInfo Picture { get; set; }

        /// <summary>
        /// Time of the last login in ticks; 0 if the user never logged in.
        /// </summary>
        public virtual long LastLogin { get; set; }

        /// <summary>
        /// A new password, encrypted for the transport to the server; null if unchanged.
        /// </summary>
        public virtual byte[] PasswordContainer { get; set; }

        /// <summary>
        /// First name and surname, separated by a blank (either may be missing).
        /// </summary>
        public virtual string FullName
        {
            get { return JoinNames(FirstName, Surname); }
        }

        /// <summary>
        /// Surname and first name, separated by a blank (the former form of the full name).
        /// </summary>
        public virtual string SurnameFirstName
        {
            get { return JoinNames(Surname, FirstName); }
        }

        #endregion

        private static string JoinNames(string _first, string _second)
        {
            if (string.IsNullOrEmpty(_first))
            {
                return _second ?? string.Empty;
            }
            return string.IsNullOrEmpty(_second) ? _first : _first + " " + _second;
        }

        /// <summary>
        /// Asks the server to generate a new password for the user when saving it.
        /// </summary>
        public virtual void IndicateGeneratePassword()
        {
            _GeneratePassword = true;
        }

        public virtual bool IsIndicatingGeneratePassword()
        {
            return _GeneratePassword;
        }
    }
}
