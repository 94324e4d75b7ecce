/*
 * Declares the contract for moving field values, text, attachments and comments between aqua
 * objects and the field dictionaries of Jira issues, in both directions. Init hands over the REST
 * client, project template, local user and user rights, which no other member takes as a
 * parameter. Many members return a bool and pass further results back through out or ref
 * parameters. Others fill lists that the caller creates and reads afterwards, such as the new,
 * updated and deleted comment lists. Dictionary element mappings found during a sync are exposed
 * through a read-only property keyed by string.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using aqua.BusinessLogic.ServerSide.Objects;
using aqua.Dto;
using aqua.Dto.Attachments;
using aqua.Dto.Customization;
using aqua.Dto.Discussions;
using aqua.SyncJira.Configuration;
using aqua.SyncJira.Dto;
using aqua.SyncJira.Dto.SyncDataXml;
using aqua.SyncJira.Rest;
using aqua.Utils;

namespace aqua.SyncJira.Common
{
    public interface IJiraFieldValueHelper
    {
        void Init(IJiraSyncRestClient _restClient, ProjectTemplate _aquaProjectTemplate, User _localUser, UserRightsInProject _localUserRights);
        
        /// <summary>
        /// Only a getter is declared, so callers can read these mappings, grouped by string key,
        /// but cannot replace the dictionary.
        /// </summary>
        Dictionary<string, List<JiraDictionaryElementMapping>> DiscoveredDictionaryElementMappingsDuringSync { get; }

        /// <summary>
        /// Accepts exactly the shape that CheckForUnknownDictionaryEntries hands back through its
        /// out parameter, so that result can be passed straight in.
        /// </summary>
        void AddMissingFieldValues(Dictionary<string, List<JiraGenericDictionaryEntry>> newFieldValuesByAquaProperty);
        /// <summary>
        /// The property attribute is passed along with both values, so an implementation can
        /// compare per property rather than only by object equality.
        /// </summary>
        bool AreAquaValuesEqual(PropertyAttribute _aquaPropertyAttribute, object _a, object _b);
        bool CheckForUnknownDictionaryEntries(List<JiraIssue> issues, List<JiraFieldMapping> autoMapDictionaries, out Dictionary<string, List<JiraGenericDictionaryEntry>> newFieldValuesByAquaProperty);
        /// <summary>
        /// The nullable return leaves room for a result with no issue type id, unlike the
        /// non-nullable DateTime of GetJiraLastModified.
        /// </summary>
        long? GetJiraIssueTypeId(Dictionary<string, object> _jiraFields);
        DateTime GetJiraLastModified(Dictionary<string, object> _jiraFields);
        string GetJiraParentIssueKey(Dictionary<string, object> _jiraFields);
        string GetJiraProjectKey(Dictionary<string, object> _jiraFields);
        string GetJiraStatusId(Dictionary<string, object> _jiraFields);
        void MapAquaAttachments(string _issueId, IList<HostedFileInfo> _attachedFiles, IList<ScreenShotInfo> _screenshots, IList<ScreenShotAttachmentLink> _screenShotAttachmentLinks, Dictionary<string, object> _jiraFields, SyncItemData _syncData);
        /// <summary>
        /// Unlike MapAquaText, this takes no field mapping, and the converted description comes
        /// back through the out parameter.
        /// </summary>
        bool MapAquaDescription(string _aquaDescription, Dictionary<string, object> _jiraFields, SyncItemData _syncItemData, out string _changedDescription, IList<ScreenShotInfo> _screenshots, IList<ScreenShotAttachmentLink> _screenshotAttachmentLinks);
        /// <summary>
        /// Returns a bool and gives the Jira text through the out parameter; the overload below
        /// takes no field mapping and returns the text directly.
        /// </summary>
        bool MapAquaText(string aquaText, JiraFieldMapping jiraFieldMapping, Dictionary<string, object> _jiraFields, SyncItemData _syncItemData, out string newJiraText, IList<ScreenShotInfo> _screenshots, IList<ScreenShotAttachmentLink> _screenshotAttachmentLinks);
        string MapAquaText(string aquaText, Dictionary<string, object> _jiraFields, SyncItemData _syncItemData, IList<ScreenShotInfo> _screenshots, IList<ScreenShotAttachmentLink> _screenshotAttachmentLinks);
        /// <summary>
        /// The target status is chosen against the list of allowed transitions passed in, not
        /// against every status.
        /// </summary>
        JiraStatus MapAquaStatusValueToJira(JiraFieldMapping _fieldMapping, List<JiraTransition> _allowedTransitions, string _aquaStatusValue);
        /// <summary>
        /// String-based counterpart of MapAquaValueToJira; it also receives the issue, screenshot
        /// links and sync data.
        /// </summary>
        object MapAquaStringValueToJira(JiraFieldMapping _fieldMapping, JiraFieldMeta _fieldMeta, string _aquaStringValue, aquaBaseObject _baseObject, JiraIssue _issue, List<ScreenShotAttachmentLink> screenShotAttachmentLinks, SyncItemData syncItemData);
        object MapAquaValueToJira(JiraFieldMapping _fieldMapping, JiraFieldMeta _fieldMeta, aquaBaseObject _baseObject);
        /// <summary>
        /// Takes enclosure XML and writes comment changes into the three caller-owned lists, using
        /// the same list types as MapPostsToJiraComments and MergeJiraCommentsWithAquaPosts.
        /// Affected enclosure ids go into the given set.
        /// </summary>
        bool MapDefectEnclosuresToJiraDescriptionAndComments(string _enclosureXml, Dictionary<string, object> _jiraFields, SyncItemData _syncItemData, List<Tuple<string, CommentLink>> _newComments, List<Tuple<string, CommentLink>> _updatedComments, List<string> _deletedComments, out string _changedDescription, IList<ScreenShotInfo> _screenshots, IList<ScreenShotAttachmentLink> _screenShotAttachmentLinks, ISet<int> _changedEnclosureIds);
        bool MapJiraAttachments(IList<HostedFileInfo> _existingAttachments, Dictionary<string, object> _jiraFields, SyncItemData _syncData, IList<ScreenShotAttachmentLink> _screenShotAttachmentLinks);
        /// <summary>
        /// Fills _newPosts with pairs of an aqua post and its Jira comment, the same list type that
        /// SaveNewPostsMappedFromJira takes.
        /// </summary>
        bool MapJiraComments(aquaBaseObject _aquaItem, Dictionary<string, object> _jiraFields, SyncItemData _syncData, IList<ScreenShotAttachmentLink> _screenShotAttachmentLinks, IList<Tuple<Post, JiraComment>> _newPosts);
        bool MapJiraDescription(aquaBaseObject _baseObject, Dictionary<string, object> _jiraFields, SyncItemData _syncData, IList<ScreenShotAttachmentLink> _screenShotAttachmentLinks);
        bool MapJiraDescriptionAndCommentsForDefect(aquaBaseObject _baseObject, Dictionary<string, object> _jiraFields, SyncItemData _syncData, IList<ScreenShotAttachmentLink> _screenShotAttachmentLinks);
        bool MapJiraText(string _aquaRtf, string _jiraMarkup, aquaBaseObject _baseObject, Dictionary<string, object> _jiraFields, SyncItemData _syncData, IList<ScreenShotAttachmentLink> _screenShotAttachmentLinks, out string rtf);
        /// <summary>
        /// Returns an untyped object whose form depends on the schema and field mapping passed in.
        /// </summary>
        object MapJiraValueToAqua(JiraIssue _issue, JiraFieldMapping fieldMapping, JiraFieldSchema _schema, object _jiraValue);
        bool MapPostsToJiraComments(IList<Post> _aquaPosts, Dictionary<string, object> _jiraFields, SyncItemData _syncItemData, List<Tuple<string, CommentLink>> _newComments, List<Tuple<string, CommentLink>> _updatedComments, List<string> _deletedComments, IList<ScreenShotAttachmentLink> _screenShotAttachmentLinks);
        /// <summary>
        /// Each Merge member takes _forceMerge alongside the sync data and the base object.
        /// </summary>
        bool MergeJiraAttachments(SyncItemData _syncData, bool _forceMerge, aquaBaseObject _baseObject, string _issueId, Dictionary<string, object> _jiraFields, IList<ScreenShotAttachmentLink> _screenShotAttachmentLinks);
        bool MergeJiraCommentsWithAquaPosts(SyncItemData _syncData, bool _forceMerge, aquaBaseObject _baseObject, Dictionary<string, object> _jiraFields, IList<ScreenShotAttachmentLink> _screenShotAttachmentLinks, List<Tuple<string, CommentLink>> _newComments, List<Tuple<string, CommentLink>> _updatedComments, List<string> _deletedComments);
        bool MergeJiraDescription(bool _forceMerge, aquaBaseObject _baseObject, Dictionary<string, object> _jiraFields, SyncItemData _syncData, IList<ScreenShotAttachmentLink> _screenShotAttachmentLinks);
        bool MergeJiraDescriptionCommentsWithAquaEnclosures(SyncItemData _syncData, bool _forceMerge, aquaBaseObject _baseObject, Dictionary<string, object> _jiraFields, IList<ScreenShotAttachmentLink> _screenShotAttachmentLinks, List<Tuple<string, CommentLink>> _newComments, List<Tuple<string, CommentLink>> _updatedComments, List<string> _deletedComments);
        /// <summary>
        /// Consumes the post and comment pairs gathered by MapJiraComments for the given aqua item.
        /// </summary>
        void SaveNewPostsMappedFromJira(aquaBaseObject _aquaItem, IList<Tuple<Post, JiraComment>> _newPosts, SyncItemData _syncData);
        /// <summary>
        /// SetValueInAqua writes without returning a result; this variant returns a bool and shares
        /// its parameters with HasValueChanged.
        /// </summary>
        bool SetValueInAquaIfChanged(PropertyInfo _pi, aquaBaseObject _localElement, object _aquaJiraValue);
        void SetValueInAqua(PropertyInfo _pi, aquaBaseObject _localElement, object _aquaJiraValue);
        /// <summary>
        /// The value is passed by ref, so an implementation may replace the caller's value while
        /// checking it.
        /// </summary>
        bool HasValueChanged(PropertyInfo _pi, aquaBaseObject _localElement, ref object _aquaJiraValue);
        /// <summary>
        /// The sprint is given as a generic dictionary entry, the same entry type used for
        /// dictionary field values.
        /// </summary>
        void UpdateSprintInJira(string _issueId, JiraGenericDictionaryEntry _value);
    }
}
