/*
 * Exception that may name the plugin concerned in PluginName. Only the (message, plugin name)
 * constructor sets it; the other public constructors leave it null. GetObjectData writes it under
 * the key "PluginName" and the protected constructor reads it back, so it survives serialization.
 */
using System;
using System.Runtime.Serialization;

namespace aqua.Dto.Customization.ExternalCustomString
{
    /// <summary>
    /// A custom string plugin was not found or failed.
    /// </summary>
    [Serializable]
    public class CustomStringPluginException : Exception
    {

        /// <summary>
        /// The plugin concerned.
        /// </summary>
        public string PluginName { get; private set; }

        public CustomStringPluginException()
        {
        }

        public CustomStringPluginException(string _message)
            : base(_message)
        {
        }

        public CustomStringPluginException(string _message, Exception _innerException)
            : base(_message, _innerException)
        {
        }

        /// <summary>
        /// The plugin name is kept beside the message, not placed in it, and no inner exception is
        /// set.
        /// </summary>
        public CustomStringPluginException(string _message, string _pluginName)
            : base(_message)
        {
            PluginName = _pluginName;
        }

        protected CustomStringPluginException(SerializationInfo _info, StreamingContext _context)
            : base(_info, _context)
        {
            PluginName = _info.GetString("PluginName");
        }

        public override void GetObjectData(SerializationInfo _info, StreamingContext _context)
        {
            base.GetObjectData(_info, _context);
            _info.AddValue("PluginName", PluginName);
        }
    }
}
