using System;
using System.Text;
using aqua.BusinessLogic.ServerSide.Objects.Security;
using aqua.Dto.Security;
using aqua.Exceptions;
using Xunit;

namespace aqua.Tests
{
    /// <summary>
    /// Credential handling at login (aquaCrypto, LoginCredentials): what a client encrypts only the
    /// server decrypts, the stored form of a password does not depend on the time sent with it
    /// but on the user, and user name and password must carry the same time.
    /// </summary>
    public class CredentialCryptoTest
    {
        private static byte[] Plain(string text, long ticks)
        {
            return EncryptionContainer.BuildPlain(text, ticks);
        }

        [Fact]
        public void EncryptedCredentialDecryptsToThePlainBytes()
        {
            byte[] plain = Plain("s3cret!", DateTime.Now.Ticks);

            byte[] encrypted = aquaCrypto.encryptPublic(plain);

            Assert.NotEqual(plain, encrypted);
            Assert.Equal(plain, aquaCrypto.decryptPublic(encrypted));
        }

        [Fact]
        public void StoredFormIgnoresTheTimeButDependsOnTheUser()
        {
            string atLogin = aquaCrypto.getDbCredentialFormat(Plain("s3cret!", DateTime.Now.Ticks), 12);
            // The password encryption job stores ten zero bytes before the text.
            byte[] stored = new byte[10 + Encoding.Unicode.GetByteCount("s3cret!")];
            Encoding.Unicode.GetBytes("s3cret!").CopyTo(stored, 10);

            Assert.Equal(atLogin, aquaCrypto.getDbCredentialFormat(stored, 12));
            Assert.NotEqual(atLogin, aquaCrypto.getDbCredentialFormat(stored, 13));
            Assert.NotEqual(atLogin, aquaCrypto.getDbCredentialFormat(Plain("s3cret?", 0), 12));
            Assert.Equal("s3cret!", aquaCrypto.GetPasswordAsString(stored));
        }

        [Fact]
        public void LoginNeedsMatchingTimesOfNameAndPassword()
        {
            long now = DateTime.Now.Ticks;

            var credentials = new LoginCredentials(Plain("anna@corp", now), Plain("pw", now + 10));
            Assert.Equal("anna", credentials.getSuppliedUserName());
            Assert.Equal("corp", credentials.getSuppliedDomainName());

            Assert.Throws<PermissionException>(() => new LoginCredentials(Plain("anna", now), Plain("pw", now + TimeSpan.FromSeconds(11).Ticks)));
        }

        [Fact]
        public void SessionInfoSurvivesTheRoundTrip()
        {
            var info = new SessionInfo(DateTime.Now.Ticks, 12, 3) { LastAction = 99 };
            string token = Convert.ToBase64String(new byte[15] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15 });

            var copy = new SessionInfo();
            string returnedToken = copy.fromBase64String(info.toBase64String(token));

            Assert.Equal(token, returnedToken);
            Assert.Equal(info.LoginTime, copy.LoginTime);
            Assert.Equal(99, copy.LastAction);
            Assert.Equal(12, copy.UserId);
        }
    }
}
