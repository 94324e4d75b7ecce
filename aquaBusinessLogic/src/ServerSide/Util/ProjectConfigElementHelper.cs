/*
 * Maps configuration element paths to ConfigElementType values and back, and converts objects to
 * and from UTF-8 XML bytes with XmlSerializer. Both maps are built once in the static constructor,
 * and the reverse map is derived from the forward one.
 */
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml.Serialization;

using aqua.BusinessLogic.ServerSide.Objects.Configuration;

namespace aqua.BusinessLogic.ServerSide.Util
{
  public class ProjectConfigElementHelper
  {
    static ProjectConfigElementHelper()
    {
      _PathToType = new Dictionary<string, ConfigElementType>();
      _PathToType.Add(_PathNotificationsTemplatesNewUser, ConfigElementType.NotificationsTemplatesNewUserPassword);
      _PathToType.Add(_PathNotificationsTemplatesChangedPassword, ConfigElementType.NotificationsTemplatesChangedPassword);

      _TypeToPath = new Dictionary<ConfigElementType, string>();
      // Entries mapped to Undefined stay out of the reverse map; two paths with the same type
      // would make Add throw and fail type initialization.
      foreach(KeyValuePair<string, ConfigElementType> pair in _PathToType)
      {
        if (pair.Value != ConfigElementType.Undefined)
        {
          _TypeToPath.Add(pair.Value, pair.Key);
        }
      }
    }

    /// <summary>
    /// Unknown paths give Undefined, and a null path makes ContainsKey throw ArgumentNullException;
    /// for example, the new-user path gives NotificationsTemplatesNewUserPassword.
    /// </summary>
    public static ConfigElementType GetTypeForPath(string _path)
    {
      if (_PathToType.ContainsKey(_path))
      {
        return _PathToType[_path];
      }
      else
      {
        return ConfigElementType.Undefined;
      }
    }

    /// <summary>
    /// Types without an entry, Undefined included, give the string "undefined".
    /// </summary>
    public static string GetPathForType(ConfigElementType _type)
    {
      if (_TypeToPath.ContainsKey(_type))
      {
        return _TypeToPath[_type];
      }
      else
      {
        return _PathUndefined;
      }
    }

    /// <summary>
    /// The bytes are decoded as UTF-8 and parsed from a string, the inverse of SerializeToXmlData.
    /// </summary>
    public static T DeserializeXmlData<T>(byte[] _data) where T : new()
    {
      string xmlString = Encoding.UTF8.GetString(_data);

      XmlSerializer serializer = new XmlSerializer(typeof(T));

      using (StringReader reader = new StringReader(xmlString))
      {
        return (T)serializer.Deserialize(reader);
      }
    }

    public static byte[] SerializeToXmlData<T>(T _object) where T : new()
    {
      XmlSerializer serializer = new XmlSerializer(typeof(T));

      StringBuilder sb = new StringBuilder();
      using (StringWriter writer = new StringWriter(sb))
      {
        serializer.Serialize(writer, _object);
      }

      return Encoding.UTF8.GetBytes(sb.ToString());
      
    }

    private static Dictionary<ConfigElementType, string> _TypeToPath;
    private static Dictionary<string, ConfigElementType> _PathToType;

    public const string _PathNotificationsTemplatesNewUser = "aqua.notifications.templates.new-user";
    public const string _PathNotificationsTemplatesChangedPassword = "aqua.notifications.templates.changed-password";
    public const string _PathUndefined = "undefined";
  }
}
