/*
 * Turns the changed elements of a history entry into an HTML bullet list for change notifications.
 * GetHtmlDetailsOfChangedElements writes one list item per element and picks a localized format
 * string from UtilStrings by element type and kind of change. For inner elements it calls itself,
 * so their changes appear as a nested list. User-reference values are stored as ids and are
 * replaced by user full names through the lookup service before formatting. Values and names are
 * HTML-encoded through Encode, while the localized format strings and the converted post content
 * are appended as they are.
 */
#region Using directives
using aqua.Dto;
using aqua.Dto.History;
using aqua.Dto.History.Elements;
using aqua.Dto.Notification;
using aqua.Dto.ProjectPlan;
using aqua.Fields;
using System;
using System.Collections.Generic;
using System.Linq;
using aqua.Dto.Customization;
using aqua.DI;
using aqua.Services.Lookup;
using System.Text;
using aqua.Utils;
using System.Globalization;
using System.Net;
using Microsoft.Extensions.DependencyInjection;

#endregion

namespace aqua.BusinessLogic.ServerSide.Notification.Builder
{
  static class ChangedPropertiesNotificationHelper
  {
    private const string HTML_DETAILS_START = "<ul>";
    private const string HTML_DETAILS_END = "</ul>";
    private const string HTML_DETAIL_START = "<li>";
    private const string HTML_DETAIL_END = "</li>";
    private const string HTML_POST_START = "<p>";
    private const string HTML_POST_END = "</p>";

    /// <summary>
    /// Throws NotSupportedException for any element type without a branch below, so a new history
    /// element type needs one before it can appear in a notification. The culture picks the
    /// language of every resource string and attribute title.
    /// </summary>
    internal static string GetHtmlDetailsOfChangedElements(IList<HistoryEntryElement> _changedElements, ProjectTemplate _projectTemplate, ReferenceFieldSet _rfs, ObjectType _objectType, CultureInfo _culture)
    {
      StringBuilder __result = new StringBuilder();
      __result.Append(HTML_DETAILS_START);

      foreach (HistoryEntryElement element in _changedElements)
      {
        if (element is HistoryPropertyChanged)
        {
          HistoryPropertyChanged __changedProperty = (HistoryPropertyChanged)element;

          string __attributeTitle = HistoryUtil.GetTitleForProperty(_projectTemplate, _rfs, _objectType, __changedProperty.AttributeName, _culture);

          string __detailText;

          //Special handling for user reference fields, as these need to be looked up by their ids.
          AbstractField __field = ObjectTypeHelper.GetRegularObjectTypes().Contains(_objectType) ? _rfs.GetFieldByBaseObjectPropertyName(__changedProperty.PropertyName, _objectType) : null;
          // Example: an Owner change on an object type without a field definition counts as a
          // single-user field. Its before value "3" and after value "7" are shown as the full
          // names of users 3 and 7.
          bool __isSingleUserField = (__field != null && __field is FieldUser) || (__field == null && (__changedProperty.PropertyName == "Resource" || __changedProperty.PropertyName == "Owner" ||
            __changedProperty.PropertyName == "Tester"));
          bool __isMultiUserField = __field != null && __field is FieldUserMultiChoice;
          string __valueBefore = PrepareHistoryValue(__changedProperty.ValueBefore, __isSingleUserField, __isMultiUserField);
          string __valueAfter = PrepareHistoryValue(__changedProperty.ValueAfter, __isSingleUserField, __isMultiUserField);

          // A null on either side decides the wording. Both null gives a plain "changed" message,
          // null before means added, null after means removed, and two values give a from-to
          // message. A multi-user value that cannot be parsed also arrives here as null.
          if (__valueBefore == null && __valueAfter == null)
            __detailText = string.Format(UtilStrings.ResourceManager.GetString("HistoryCommonPropertyChanged", _culture), Encode(__attributeTitle));

          else if (__valueBefore == null)
          {
            // Rich text values are never shown, only the attribute title, in each of the added,
            // changed and removed cases.
            if (__changedProperty.IsRtf == true)
              __detailText = string.Format(UtilStrings.ResourceManager.GetString("HistoryCommonAddedProperty", _culture), Encode(__attributeTitle));
            else
              __detailText = string.Format(UtilStrings.ResourceManager.GetString("HistoryCommonAddedPropertyValue", _culture), Encode(__attributeTitle), Encode(__valueAfter));
          }

          else if (__valueAfter != null)
          {
            if (__changedProperty.IsRtf == true)
              __detailText = string.Format(UtilStrings.ResourceManager.GetString("HistoryCommonPropertyChanged", _culture), Encode(__attributeTitle));
            else
              __detailText = string.Format(UtilStrings.ResourceManager.GetString("HistoryCommonPropertyChangedFromTo", _culture), Encode(__attributeTitle), Encode(__valueBefore), Encode(__valueAfter));
          }

          else
          {
            if (__changedProperty.IsRtf == true)
              __detailText = string.Format(UtilStrings.ResourceManager.GetString("HistoryCommonPropertyRemoved", _culture), Encode(__attributeTitle));
            else
              __detailText = string.Format(UtilStrings.ResourceManager.GetString("HistoryCommonPropertyRemovedValue", _culture), Encode(__attributeTitle), Encode(__valueBefore));
          }

          AppendDetail(__result, __detailText);
        }
        else if (element is HistoryListValuesChanged)
        {
          HistoryListValuesChanged __changes = element as HistoryListValuesChanged;

          string __delimiter = ", ";
          if (__changes.Type == HistoryListValuesChangedType.CompareFoldersAdded || __changes.Type == HistoryListValuesChangedType.CompareFoldersRemoved) //der Ordner kann auch Ã¼ber "," in der GUID besitzen.
            __delimiter = "; ";

          // The values are encoded after joining, so the delimiter is never encoded. For example,
          // ["a", "b<c"] gives "a, b&lt;c".
          string __newValues = Encode(string.Join(__delimiter, __changes.NewValues.ToArray()));

          string __detailText = "";
          // These change types get the encoded attribute title as the first format argument and
          // the values as the second. Every other type gets only the values.
          if (__changes.Type == HistoryListValuesChangedType.FilterChanged ||
            __changes.Type == HistoryListValuesChangedType.CreateTestCaseOptionValueChanged ||
            __changes.Type == HistoryListValuesChangedType.CreateTestCasesFilterChanged)
          {
            string __attributeTitle = HistoryUtil.GetTitleForProperty(_projectTemplate, _rfs, _objectType, __changes.AttributeName, _culture);

            __detailText = string.Format(__changes.Type.GetName(_culture), Encode(__attributeTitle), __newValues);
          }
          else
            __detailText = string.Format(__changes.Type.GetName(_culture), __newValues);

          AppendDetail(__result, __detailText);
        }
        else if (element is HistoryDependencyChanged)
        {
          HistoryDependencyChanged __changed = element as HistoryDependencyChanged;

          string __detailText = "";

          // Only insert and delete produce text. Any other operation still adds an empty list
          // item.
          if (__changed.Operation == DependencyOperation.Insert)
            __detailText = string.Format(UtilStrings.ResourceManager.GetString("HistoryDependencyInserted", _culture), Encode(__changed.ParticipantA), Encode(__changed.ParticipantB), __changed.OldType.GetName(__changed.NewTypeReversed, false, _culture));
          else if (__changed.Operation == DependencyOperation.Delete)
            __detailText = string.Format(UtilStrings.ResourceManager.GetString("HistoryDependencyDeleted", _culture), Encode(__changed.ParticipantA), Encode(__changed.ParticipantB));

          AppendDetail(__result, __detailText);
        }
        else if (element is HistoryInnerElement)
        {
          // The list item is opened here by hand, unlike in the other branches, because the nested
          // list from the recursive call must sit inside it after the localized element name.
          __result.Append(HTML_DETAIL_START);

          HistoryInnerElement __changed = element as HistoryInnerElement;

          __result.Append(string.Format(__changed.Type.GetName(_culture), Encode(__changed.Name)));

          __result.AppendLine(GetHtmlDetailsOfChangedElements(__changed.ChangedElements, _projectTemplate, _rfs, _objectType, _culture));

          __result.Append(HTML_DETAIL_END);
        }
        else if (element is HistoryScriptChanged)
        {
          HistoryScriptChanged __changed = element as HistoryScriptChanged;

          string __detailText = "";

          // A script added from a library is named by its library name, otherwise by its
          // technology. An event other than added or removed yields an empty list item.
          if (__changed.EventType == HistoryScriptChangedEvent.Added) {
            if(__changed.ScriptFromLibraryName != null) {
              __detailText = string.Format(UtilStrings.ResourceManager.GetString("HistoryScriptAddedFromLibrary", _culture), Encode(__changed.ScriptFromLibraryName));
            } else {
              __detailText = string.Format(UtilStrings.ResourceManager.GetString("HistoryScriptAdded", _culture), Encode(__changed.Technology));
            }
          }
          else if (__changed.EventType == HistoryScriptChangedEvent.Removed)
            __detailText = string.Format(UtilStrings.ResourceManager.GetString("HistoryScriptRemoved", _culture));

          AppendDetail(__result, __detailText);
        }
        else if (element is HistoryScriptFileChanged)
        {
          HistoryScriptFileChanged __changed = element as HistoryScriptFileChanged;

          string __detailText = string.Format(UtilStrings.ResourceManager.GetString("HistoryScriptFileChangedShort", _culture), Encode(__changed.FileName));

          AppendDetail(__result, __detailText);
        }
        else if (element is HistoryPostChanged)
        {
          __result.Append(HTML_DETAIL_START);

          HistoryPostChanged __changed = element as HistoryPostChanged;

          if (__changed.EventType == HistoryPostChangedEvent.Added)
            __result.Append(string.Format(UtilStrings.ResourceManager.GetString("HistoryPostAdded", _culture), __changed.PostNumber));
          else if (__changed.EventType == HistoryPostChangedEvent.Edited)
            __result.Append(string.Format(UtilStrings.ResourceManager.GetString("HistoryPostEdited", _culture), __changed.PostNumber));
          else if (__changed.EventType == HistoryPostChangedEvent.Deleted)
            __result.Append(string.Format(UtilStrings.ResourceManager.GetString("HistoryPostDeleted", _culture), __changed.PostNumber));

          // Mentions and content are left out for deleted posts. One mentioned user and several
          // users use different resource strings, and with none nothing is added. Example:
          // mentions A and B become "A, B", with each name encoded.
          if (__changed.EventType != HistoryPostChangedEvent.Deleted)
          {
            if (__changed.MentionedUsers.Count == 1)
              __result.Append(". " + string.Format(UtilStrings.ResourceManager.GetString("HistoryPostUserMentioned", _culture), Encode(__changed.MentionedUsers.First())));

            if (__changed.MentionedUsers.Count > 1)
              __result.Append(". " + string.Format(UtilStrings.ResourceManager.GetString("HistoryPostUsersMentioned", _culture), String.Join(", ", __changed.MentionedUsers.Select(u => Encode(u)))));

            __result.Append(HTML_POST_START);
			// The post content is converted from rich text to HTML and appended without encoding.
			// Null content is treated as empty.
			__result.Append(RtfHelper.ConvertRtfToHtmlForNotification(__changed.Content ?? ""));
			__result.Append(HTML_POST_END);
          }  
            
          __result.Append(HTML_DETAIL_END);
        }
        else
          throw new NotSupportedException("This history element is not supported in scope of the item-changed notification");

      }

      __result.Append(HTML_DETAILS_END);

      return __result.ToString();
    }

    /// <summary>
    /// Convert.ToString turns null into an empty string, so a missing value prints as nothing
    /// instead of failing.
    /// </summary>
    private static string Encode(object _value)
    {
      return WebUtility.HtmlEncode(Convert.ToString(_value));
    }

    private static void AppendDetail(StringBuilder _buffer, string _detailText)
    {
      _buffer.Append(HTML_DETAIL_START);
      _buffer.Append(_detailText);
      _buffer.Append(HTML_DETAIL_END);
    }

    /// <summary>
    /// Returns null for null input and returns the raw value for fields that hold no user ids.
    /// </summary>
    private static string PrepareHistoryValue(string value, bool isSingleUserField, bool isMultiUserField) {
      if (value == null)
        return null;

      if (isSingleUserField) {
        int __id;
        // A single-user value that is not a number is shown as the unknown user's name, not as the
        // raw text.
        if (Int32.TryParse(value, out __id))
          return LookupUserFullNameById(__id);
        return User.UnknownUser.FullName;
      }

      if (isMultiUserField) {
        try {
          // Ids map to full names joined with "; ", so ids 3 and 5 give "<name of 3>; <name of
          // 5>". Aggregate throws on an empty sequence, so an empty list returns null just like
          // any parse failure, and is then treated as no value.
          return (from id in MultiValuesHelper.ParseMultiValues(value) select LookupUserFullNameById(id)).Aggregate((u1, u2) => string.Format("{0}; {1}", u1, u2));
        }
        catch (Exception) {
          return null;
        }
      }

      return value;
    }

    private static string LookupUserFullNameById(int userId) {
      // The lookup service is resolved from the global service provider on every call, once per
      // user id. An id with no matching user gives the unknown user's name.
      ILookupService __lookupService = ServiceLocator.ServiceProvider.GetRequiredService<ILookupService>();
      User __user = __lookupService.GetUserById(userId);
      if (__user == null)
        return User.UnknownUser.FullName;
      return __user.FullName;
    }
  }
}
