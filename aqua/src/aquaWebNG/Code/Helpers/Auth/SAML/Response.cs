using System;
using System.Globalization;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;

namespace aquaWebNG.Code.Helpers.Auth.SAML
{
    /// <summary>
    /// A SAML 2.0 response of the identity provider. It is valid only if its signature (of the response or of its
    /// assertion) verifies with the configured certificate, the signature covers the signed element itself, and the
    /// assertion's time conditions hold.
    /// </summary>
    public class Response
    {
        private const string PROTOCOL_NS = "urn:oasis:names:tc:SAML:2.0:protocol";
        private const string ASSERTION_NS = "urn:oasis:names:tc:SAML:2.0:assertion";
        private static readonly TimeSpan ClockSkew = TimeSpan.FromMinutes(5);

        private readonly X509Certificate2 _certificate;
        private XmlDocument _document;
        private XmlNamespaceManager _namespaces;

        /// <param name="_signingCertificateBase64">Base64 of the identity provider's signing certificate</param>
        public Response(string _signingCertificateBase64)
        {
            _certificate = new X509Certificate2(Convert.FromBase64String(_signingCertificateBase64));
        }

        /// <summary>
        /// Loads the response, as XML or Base64 of the XML (as posted by the browser).
        /// </summary>
        public void LoadXml(string _xml)
        {
            string xml = _xml.TrimStart().StartsWith("<", StringComparison.Ordinal)
                ? _xml
                : Encoding.UTF8.GetString(Convert.FromBase64String(_xml.Trim()));
            _document = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
            using (var reader = XmlReader.Create(new System.IO.StringReader(xml), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                _document.Load(reader);
            }
            _namespaces = new XmlNamespaceManager(_document.NameTable);
            _namespaces.AddNamespace("samlp", PROTOCOL_NS);
            _namespaces.AddNamespace("saml", ASSERTION_NS);
            _namespaces.AddNamespace("ds", SignedXml.XmlDsigNamespaceUrl);
        }

        /// <summary>
        /// True if the response or its (single) assertion is correctly signed with the certificate and the assertion
        /// is within its validity period.
        /// </summary>
        public bool IsValid()
        {
            if (_document == null)
                return false;
            XmlNodeList assertions = _document.SelectNodes("/samlp:Response/saml:Assertion", _namespaces);
            if (assertions == null || assertions.Count != 1)
                return false;
            var response = (XmlElement)_document.SelectSingleNode("/samlp:Response", _namespaces);
            var assertion = (XmlElement)assertions[0];
            bool signed = IsSignedBy(response) || IsSignedBy(assertion);
            return signed && AreConditionsMet(assertion);
        }

        /// <summary>
        /// True if the identity provider reports success.
        /// </summary>
        public bool IsSuccess()
        {
            var status = _document?.SelectSingleNode("/samlp:Response/samlp:Status/samlp:StatusCode", _namespaces) as XmlElement;
            return status != null && status.GetAttribute("Value") == PROTOCOL_NS.Replace(":protocol", ":status:Success");
        }

        /// <summary>
        /// The first value of the assertion attribute; for "NameID" the subject's name id; null if there is none.
        /// </summary>
        public string GetAttributeByName(string _name)
        {
            if (_document == null)
                return null;
            XmlNode node = _name == "NameID"
                ? _document.SelectSingleNode("/samlp:Response/saml:Assertion/saml:Subject/saml:NameID", _namespaces)
                : _document.SelectSingleNode("/samlp:Response/saml:Assertion/saml:AttributeStatement/saml:Attribute[@Name='" +
                                             _name.Replace("'", "") + "']/saml:AttributeValue", _namespaces);
            return node?.InnerText.Trim();
        }

        /// <summary>
        /// True if the element carries a signature that verifies with the certificate and references the element
        /// itself (by its ID), so that a signature of some other part cannot vouch for it.
        /// </summary>
        private bool IsSignedBy(XmlElement _element)
        {
            var signatureElement = _element?.SelectSingleNode("ds:Signature", _namespaces) as XmlElement;
            if (signatureElement == null)
                return false;
            string id = _element.GetAttribute("ID");
            if (string.IsNullOrEmpty(id))
                return false;

            var signedXml = new IdSignedXml(_element);
            signedXml.LoadXml(signatureElement);
            if (signedXml.SignedInfo.References.Count != 1 || ((Reference)signedXml.SignedInfo.References[0]).Uri != "#" + id)
                return false;
            return signedXml.CheckSignature(_certificate, true);
        }

        private bool AreConditionsMet(XmlElement _assertion)
        {
            var conditions = _assertion.SelectSingleNode("saml:Conditions", _namespaces) as XmlElement;
            if (conditions == null)
                return true;
            DateTime now = DateTime.UtcNow;
            if (TryParseTime(conditions.GetAttribute("NotBefore"), out DateTime notBefore) && now + ClockSkew < notBefore)
                return false;
            if (TryParseTime(conditions.GetAttribute("NotOnOrAfter"), out DateTime notOnOrAfter) && now - ClockSkew >= notOnOrAfter)
                return false;
            return true;
        }

        private static bool TryParseTime(string _value, out DateTime _time)
        {
            return DateTime.TryParse(_value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out _time);
        }

        /// <summary>
        /// SignedXml that finds the referenced element by its SAML "ID" attribute.
        /// </summary>
        private sealed class IdSignedXml : SignedXml
        {
            private readonly XmlElement _signedElement;

            public IdSignedXml(XmlElement _signedElement) : base(_signedElement)
            {
                this._signedElement = _signedElement;
            }

            public override XmlElement GetIdElement(XmlDocument _document, string _idValue)
            {
                return _signedElement.GetAttribute("ID") == _idValue ? _signedElement : null;
            }
        }
    }
}
