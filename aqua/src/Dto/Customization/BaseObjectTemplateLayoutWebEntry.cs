using System;
using aqua.Fields;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace aqua.Dto.Customization
{
    /// <summary>
    /// An entry of the web layout of an item type (stored as JSON list in the template's
    /// LayoutWebJSON). Entries that name a property are read as
    /// <see cref="BaseObjectTemplateLayoutWebEntryField"/>.
    /// </summary>
    [Serializable]
    [JsonConverter(typeof(BaseObjectTemplateLayoutWebEntryConverter))]
    public class BaseObjectTemplateLayoutWebEntry
    {
    }

    /// <summary>
    /// Reads layout entries as field entries when they carry a PropertyName; writes them as they are.
    /// </summary>
    public class BaseObjectTemplateLayoutWebEntryConverter : JsonConverter
    {
        public override bool CanWrite
        {
            get { return false; }
        }

        public override bool CanConvert(Type _objectType)
        {
            return typeof(BaseObjectTemplateLayoutWebEntry).IsAssignableFrom(_objectType);
        }

        public override object ReadJson(JsonReader _reader, Type _objectType, object _existingValue, JsonSerializer _serializer)
        {
            if (_reader.TokenType == JsonToken.Null)
            {
                return null;
            }
            JObject entry = JObject.Load(_reader);
            BaseObjectTemplateLayoutWebEntry result = entry["PropertyName"] != null
                ? new BaseObjectTemplateLayoutWebEntryField()
                : new BaseObjectTemplateLayoutWebEntry();
            using (JsonReader entryReader = entry.CreateReader())
            {
                _serializer.Populate(entryReader, result);
            }
            return result;
        }

        public override void WriteJson(JsonWriter _writer, object _value, JsonSerializer _serializer)
        {
            throw new NotSupportedException("Layout entries are written by the default serializer.");
        }
    }
}
