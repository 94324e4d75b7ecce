/*
 * Holds license data and converts it to and from XML with XmlSerializer. ToXml writes the current
 * layout and, for the V1_0 and V1_1 license versions, patches the text so it matches those
 * formats. FromXml undoes the LicensedComponents value change before deserializing, so output in
 * every version reads back.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using aqua.Dto.RightsManagement;
using aqua.Dto.Security;

namespace aqua.BusinessLogic.ServerSide.Objects.Licensing
{
	[Serializable]
	public class LicenseContainer
	{
		public const string LICENSEEXTENSION = "lic";

		private string _LicenseId;
		private LicensedComponents _LicensedComponents;
		private string _CustomerAccount;

		private int _UserCount;
		private DateTime _StartTime;
		private DateTime _ExpiryTime;

		private string _Signature;

		private bool _FloatingLicense;
		private bool _APIOnly;

		public LicenseContainer()
		{
		}
		
		public string LicenseId
		{
			get { return _LicenseId; }
			set { _LicenseId = value; }
		}

		public LicensedComponents LicensedComponents
		{
			get { return _LicensedComponents; }
			set { _LicensedComponents = value; }
		}

		public string CustomerAccount
		{
			get { return _CustomerAccount; }
			set { _CustomerAccount = value; }
		}

		public int UserCount
		{
			get { return _UserCount; }
			set { _UserCount = value; }
		}

		public DateTime StartTime
		{
			get { return _StartTime; }
			set { _StartTime = value; }
		}

		public DateTime ExpiryTime
		{
			get { return _ExpiryTime; }
			set { _ExpiryTime = value; }
		}

		public string Signature
		{
			get { return _Signature; }
			set { _Signature = value; }
		}

		public bool FloatingLicense
		{
			get { return _FloatingLicense; }
			set { _FloatingLicense = value; }
		}

		/// <summary>
		/// XmlSerializer reads a public XxxSpecified property to decide whether to write element
		/// Xxx, so FloatingLicense is emitted only when it is true.
		/// </summary>
		public bool FloatingLicenseSpecified
		{
			get { return _FloatingLicense; }
		}

		public bool APIOnly
		{
			get { return _APIOnly; }
			set { _APIOnly = value; }
		}

		/// <summary>
		/// Same pattern: APIOnly is written only when true.
		/// </summary>
		public bool APIOnlySpecified
		{
			get { return _APIOnly; }
		}

		public FloatingLicenseInfo GetFloatingLicenseInfo()
		{
			return new FloatingLicenseInfo { LicenseId = this.LicenseId, NumberOfUsers = this.UserCount, APIOnly = this.APIOnly };
		}

		public virtual string ToXml(LicenseVersion _licenseVersion)
		{
			XmlSerializer xs = new XmlSerializer(typeof(LicenseContainer));
			StringBuilder sb = new StringBuilder();
			StringWriter sw = new StringWriter(sb);
			XmlSerializerNamespaces _namespaces = new XmlSerializerNamespaces();
			// Mapping the empty prefix to the empty namespace stops the serializer from adding xsi
			// and xsd declarations; the V1_0 branch puts them back by hand.
			_namespaces.Add("", "");
			xs.Serialize(sw, this, _namespaces);

			if (_licenseVersion == LicenseVersion.V1_0)
			{
				// For V1_0, the root gets the namespace declarations back, and fixed
				// UnlimitedUsers, NeverExpires and LicenseType elements are inserted after
				// UserCount, ExpiryTime and LicenseId.
				sb.Replace("<LicenseContainer>", "<LicenseContainer xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">")
					.Replace("</UserCount>", "</UserCount>\r\n  <UnlimitedUsers>false</UnlimitedUsers>")
					.Replace("</ExpiryTime>", "</ExpiryTime>\r\n  <NeverExpires>false</NeverExpires>")
					.Replace("</LicenseId>", "</LicenseId>\r\n  <LicenseType>Timed</LicenseType>");
			}

			if (_licenseVersion == LicenseVersion.V1_0 || _licenseVersion == LicenseVersion.V1_1)
			{
				// Replaces every occurrence of None anywhere in the document text, not only the
				// LicensedComponents value.
				sb.Replace("None", "Any");
			}

			return sb.ToString();
		}

		public virtual string ToXml()
		{
			return this.ToXml(LicenseVersion.V2_0);
		}

		public static LicenseContainer FromXml(string _xml)
		{
			// Null or empty input returns null instead of reaching the serializer.
			if (_xml == null || _xml == "")
			{
				return null;
			}

			// Maps Any back to None only when it is the whole LicensedComponents element content,
			// matching what ToXml writes for V1_0 and V1_1.
			_xml = _xml.Replace("<LicensedComponents>Any</LicensedComponents>", "<LicensedComponents>None</LicensedComponents>");
			
			XmlSerializer xs = new XmlSerializer(typeof(LicenseContainer));
			StringReader sr = new StringReader(_xml);
			return (LicenseContainer)xs.Deserialize(sr);
		}
	}
}
