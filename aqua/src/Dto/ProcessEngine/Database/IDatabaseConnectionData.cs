/*
 * Password access shared by connection data; the encrypted form is read-only here.
 */
using System;

namespace aqua.Dto.ProcessEngine.Database
{
    public interface IDatabaseConnectionData
    {
        string CryptedPassword { get; }
        string Password { get; set; }
    }
}
