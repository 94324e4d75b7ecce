/*
 * Reads the whole text from a StreamReader and deserializes it as YAML into an object of the
 * requested class with YamlDotNet.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace aqua.Utils.Extensions
{
    /// <summary>
    /// Contains the extensions for stream reader.
    /// </summary>
    public static class StreamReaderExtensions
    {
        #region LoadFromYmlAsync
        /// <summary>
        /// Loads object from the Yml file.
        /// </summary>
        public static async Task<T> LoadFromYmlAsync<T>(this StreamReader reader) where T : class
        {
            if (reader == null)
            {
                // A null reader fails at once instead of failing later inside the read.
                throw new ArgumentNullException(nameof(reader));
            }

            var content = await reader.ReadToEndAsync();

            if (string.IsNullOrEmpty(content))
            {
                // An empty file returns null, so callers must handle null as well as a
                // deserialized object.
                return null;
            }

            // The camel case convention maps YAML keys such as filterString to properties such as
            // FilterString. A new deserializer is built on every call.
            return new DeserializerBuilder()
                .WithNamingConvention(CamelCaseNamingConvention.Instance)
                .Build()
                .Deserialize<T>(content);
        }
        #endregion
    }
}
