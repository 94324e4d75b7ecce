using System.Collections.Specialized;

namespace aqua.Auth.SAML
{
    /// <summary>
    /// SAML single sign-on settings from the app settings: "SAMLIdPSigningKey" (Base64 of the identity provider's
    /// signing certificate) and "SAMLUsernameAttribute" (the assertion attribute with the user name; "NameID", the
    /// default, takes the subject's name id).
    /// </summary>
    public class SAMLConfig
    {
        public const string IDP_SIGNING_KEY_SETTING = "SAMLIdPSigningKey";
        public const string USERNAME_ATTRIBUTE_SETTING = "SAMLUsernameAttribute";
        public const string NAME_ID = "NameID";

        /// <summary>
        /// Base64 of the X.509 certificate whose key signs the identity provider's responses.
        /// </summary>
        public string IdPSigningKey { get; private set; }

        public string UsernameAttribute { get; private set; }

        /// <summary>
        /// The settings; null if SAML is not configured (no signing key).
        /// </summary>
        public static SAMLConfig ConfigureFromAppSettings(NameValueCollection _appSettings)
        {
            string key = _appSettings?[IDP_SIGNING_KEY_SETTING];
            if (string.IsNullOrWhiteSpace(key))
                return null;
            string attribute = _appSettings[USERNAME_ATTRIBUTE_SETTING];
            return new SAMLConfig
            {
                IdPSigningKey = key.Trim(),
                UsernameAttribute = string.IsNullOrWhiteSpace(attribute) ? NAME_ID : attribute.Trim()
            };
        }
    }
}
