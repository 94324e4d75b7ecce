using System;

namespace aqua.Remoting
{
    /// <summary>
    /// Marks a MarshalByRefObject manager that the server publishes over .NET Remoting; the host registers it
    /// as well-known singleton at <see cref="aqua.Interfaces.InterfaceDefinition.INTERFACE_PREFIX"/> + <see cref="SoapUrl"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ExposeRemotingAttribute : Attribute
    {
        public ExposeRemotingAttribute()
        {
        }

        public ExposeRemotingAttribute(string soapUrl)
        {
            SoapUrl = soapUrl;
        }

        /// <summary>
        /// The object URI of the service, e.g. "ProjectManager.soap".
        /// </summary>
        public string SoapUrl { get; set; }
    }
}
