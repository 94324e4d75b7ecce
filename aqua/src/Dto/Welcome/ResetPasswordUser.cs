using System;

namespace aqua.Dto.Welcome
{
    /// <summary>
    /// Who asks for a new password: e-mail address and customer (tenant).
    /// </summary>
    [Serializable]
    public class ResetPasswordUser
    {
        public virtual string Email { get; set; }

        public virtual string Tenant { get; set; }
    }
}
