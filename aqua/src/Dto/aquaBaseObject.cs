using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using aqua.Dto.Attachments;
using aqua.Dto.Customization;
using aqua.Dto.Interfaces;
using aqua.Dto.MindMaps;

namespace aqua.Dto
{
    /// <summary>
    /// A full item: the thin columns plus description, custom texts and attachments.
    /// </summary>
    [Serializable]
    public class aquaBaseObject : aquaThinBaseObject, IAttachable
    {
        #region Properties

        [Property(PropertyType = AquaElementPropertyType.Text, PlainTextProperty = nameof(PlainTextDescription))]
        public virtual string Description { get; set; }

        public virtual string PlainTextDescription { get; set; }

        /// <summary>
        /// False while PlainTextDescription has not been computed from the description yet.
        /// </summary>
        public virtual bool PlainTextDescriptionInitialized { get; set; }

        #region Custom rich texts (with their plain-text twins)

        [Property(PropertyType = AquaElementPropertyType.Text, IsCustomField = true, PlainTextProperty = nameof(CustomPlainText00))]
        public virtual string CustomText00 { get; set; }

        public virtual string CustomPlainText00 { get; set; }

        [Property(PropertyType = AquaElementPropertyType.Text, IsCustomField = true, PlainTextProperty = nameof(CustomPlainText01))]
        public virtual string CustomText01 { get; set; }

        public virtual string CustomPlainText01 { get; set; }

        [Property(PropertyType = AquaElementPropertyType.Text, IsCustomField = true, PlainTextProperty = nameof(CustomPlainText02))]
        public virtual string CustomText02 { get; set; }

        public virtual string CustomPlainText02 { get; set; }

        [Property(PropertyType = AquaElementPropertyType.Text, IsCustomField = true, PlainTextProperty = nameof(CustomPlainText03))]
        public virtual string CustomText03 { get; set; }

        public virtual string CustomPlainText03 { get; set; }

        [Property(PropertyType = AquaElementPropertyType.Text, IsCustomField = true, PlainTextProperty = nameof(CustomPlainText04))]
        public virtual string CustomText04 { get; set; }

        public virtual string CustomPlainText04 { get; set; }

        #endregion

        [Property]
        public virtual bool HasAttachment { get; set; }

        public virtual TimeUnit EstimatedTimeSpanTimeUnit { get; set; }

        public virtual TimeUnit ActualTimeSpanTimeUnit { get; set; }

        public virtual IList<ScreenShotInfo> ScreenShots { get; set; } = new List<ScreenShotInfo>();

        public virtual IList<HostedFileInfo> AttachedFiles { get; set; } = new List<HostedFileInfo>();

        /// <summary>
        /// Files that belong to the item but are not shown as attachments.
        /// </summary>
        public virtual IList<HostedFileInfo> SpecialFiles { get; set; } = new List<HostedFileInfo>();

        public virtual IList<MindMap> MindMaps { get; set; } = new List<MindMap>();

        #endregion

        #region Lifecycle

        /// <summary>
        /// Called before the item is saved by the given user: stamps the modification time and,
        /// for a new item, the creation time and the owner.
        /// </summary>
        public virtual void OnSave(User _user)
        {
            DateTime now = DateTime.Now;
            LastModifiedDateTime = now;
            if (Id == 0)
            {
                if (DateCreatedDateTime == null)
                {
                    DateCreatedDateTime = now;
                }
                if (Owner == null)
                {
                    Owner = _user;
                }
            }
        }

        /// <summary>
        /// Called on a transient copy before it is saved as a new item: the copy gets no id, a new
        /// version counter and the copying user as owner.
        /// </summary>
        public virtual void OnCreatingCopy(User _user)
        {
            Id = 0;
            Version = 0;
            OperationNumber = 0;
            SubOperationNumber = 0;
            Guid = System.Guid.NewGuid().ToString();
            InRecycleBin = false;
            HasNotification = false;
            HasDependency = false;
            Owner = _user;
            DateCreatedDateTime = DateTime.Now;
            LastModifiedDateTime = DateCreatedDateTime;
        }

        /// <summary>
        /// Called on a transient copy of <paramref name="_original"/> that becomes its new item version.
        /// </summary>
        public virtual void OnCreatingNewVersion(User _user, int _newVersionFieldValueId, aquaBaseObject _original)
        {
            OnCreatingCopy(_user);
            ItemVersion = _newVersionFieldValueId;
        }

        /// <summary>
        /// A copy that is not attached to any session. Lists are copied into new lists, so adding
        /// to or removing from them does not touch the original; the elements are shared.
        /// </summary>
        public virtual object GetTransientCopy(bool _copyCollections = true)
        {
            aquaBaseObject copy = (aquaBaseObject)MemberwiseClone();
            if (_copyCollections)
            {
                foreach (PropertyInfo property in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (!property.CanRead || !property.CanWrite || property.GetIndexParameters().Length > 0)
                    {
                        continue;
                    }
                    Type type = property.PropertyType;
                    if (!type.IsGenericType || type.GetGenericArguments().Length != 1)
                    {
                        continue;
                    }
                    Type listType = typeof(List<>).MakeGenericType(type.GetGenericArguments()[0]);
                    if (!type.IsAssignableFrom(listType))
                    {
                        continue;
                    }
                    IEnumerable value = property.GetValue(this, null) as IEnumerable;
                    if (value != null)
                    {
                        IList newList = (IList)Activator.CreateInstance(listType);
                        foreach (object element in value)
                        {
                            newList.Add(element);
                        }
                        property.SetValue(copy, newList, null);
                    }
                }
            }
            return copy;
        }

        /// <summary>
        /// Typed form of <see cref="GetTransientCopy(bool)"/>.
        /// </summary>
        public virtual T GetTransientCopy<T>() where T : aquaBaseObject
        {
            return (T)GetTransientCopy(true);
        }

        #endregion

        #region Attachments

        /// <summary>
        /// Attaches the files an import archive holds for this item (the entries listed under the
        /// item's formatted id, from its key in the import sheet). Entries whose name starts with the
        /// key are the exported rich texts of the item and are not attached.
        /// </summary>
        public virtual void AddAttachmentsFromArchive(Dictionary<string, List<ZipArchiveEntry>> _archivesByFormattedId, string _key)
        {
            List<ZipArchiveEntry> entries;
            _key = aqua.Dto.Utils.ImportExportExtensions.GetArchiveKey(_key, ObjectType);
            if (_archivesByFormattedId == null || string.IsNullOrEmpty(_key) || !_archivesByFormattedId.TryGetValue(_key, out entries))
            {
                return;
            }
            if (AttachedFiles == null)
            {
                AttachedFiles = new List<HostedFileInfo>();
            }
            foreach (ZipArchiveEntry entry in entries)
            {
                if (string.IsNullOrEmpty(entry.Name) || entry.Name.StartsWith(_key, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                byte[] data;
                using (Stream input = entry.Open())
                using (MemoryStream buffer = new MemoryStream())
                {
                    input.CopyTo(buffer);
                    data = buffer.ToArray();
                }
                AttachedFiles.Add(new HostedFile
                {
                    FileName = entry.Name,
                    FileExtension = Path.GetExtension(entry.Name),
                    FileDate = entry.LastWriteTime.DateTime,
                    FileSize = data.LongLength,
                    Data = data,
                });
                HasAttachment = true;
            }
        }

        #endregion

        #region Raw property access

        /// <summary>
        /// The declared type of a public property of this item, null if there is none.
        /// </summary>
        public virtual Type GetPropertyType(string _propertyName)
        {
            PropertyInfo property = GetType().GetProperty(_propertyName);
            return property != null ? property.PropertyType : null;
        }

        /// <summary>
        /// True if the property holds the id of a value of a value set (a drop-down field).
        /// </summary>
        public virtual bool IsFieldValueSetProperty(string _propertyName)
        {
            PropertyInfo property = GetType().GetProperty(_propertyName);
            if (property == null)
            {
                return false;
            }
            PropertyAttribute attribute = property.GetCustomAttributes(typeof(PropertyAttribute), true).OfType<PropertyAttribute>().LastOrDefault();
            return attribute != null
                && (attribute.PropertyType == AquaElementPropertyType.DropDown || attribute.PropertyType == AquaElementPropertyType.DropDownMultiChoice);
        }

        /// <summary>
        /// Sets a property by name. The value is converted to the property's type (ids of value
        /// sets as int, numbers with the invariant culture); a null value resets it to its default.
        /// </summary>
        public virtual void SetRawPropertyValue(KeyValuePair<string, object> _propertyValue, ProjectTemplate _projectTemplate)
        {
            PropertyInfo property = GetType().GetProperty(_propertyValue.Key);
            if (property == null || !property.CanWrite)
            {
                throw new ArgumentException("Unknown or read-only property " + _propertyValue.Key + " of " + GetType().Name);
            }
            property.SetValue(this, ConvertRawValue(_propertyValue.Value, property.PropertyType), null);
        }

        private static object ConvertRawValue(object _value, Type _targetType)
        {
            Type underlying = Nullable.GetUnderlyingType(_targetType);
            if (_value == null)
            {
                return _targetType.IsValueType && underlying == null ? Activator.CreateInstance(_targetType) : null;
            }
            if (_targetType.IsInstanceOfType(_value))
            {
                return _value;
            }
            Type type = underlying ?? _targetType;
            if (type.IsEnum)
            {
                return _value is string ? Enum.Parse(type, (string)_value) : Enum.ToObject(type, _value);
            }
            if (typeof(IConvertible).IsAssignableFrom(type) && _value is IConvertible)
            {
                return Convert.ChangeType(_value, type, CultureInfo.InvariantCulture);
            }
            return _value;
        }

        #endregion
    }
}
