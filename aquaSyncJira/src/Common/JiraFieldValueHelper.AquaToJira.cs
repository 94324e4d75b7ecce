using aqua.BusinessLogic.ServerSide;
using aqua.BusinessLogic.ServerSide.Objects;
using aqua.DataAccess;
using aqua.DataAccess.NHibernateSupport.CommitCommands;
using aqua.Dto;
using aqua.Dto.Agile;
using aqua.Dto.Customization;
using aqua.Dto.Discussions;
using aqua.Dto.Utils;
using aqua.SignalR.BackEnd;
using aqua.DI;
using aqua.Services.DistributedCache;
using aqua.SyncJira.Common.Exceptions;
using aqua.SyncJira.Configuration;
using aqua.SyncJira.Dto;
using aqua.SyncJira.Dto.SyncDataXml;
using aqua.Utils;
using log4net;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace aqua.SyncJira.Common
{
    /// <summary>
    /// Provides helper methods to transfer values from aqua to Jira and vice versa.
    /// </summary>
    internal partial class JiraFieldValueHelper : IJiraFieldValueHelper
    {
        /// <summary>
        /// Saves a post for the given base object, publishes the change after commit and returns the stored post.
        /// Saving is retried if it fails.
        /// </summary>
        /// <param name="_baseObject"></param>
        /// <param name="_post"></param>
        /// <param name="_editor"></param>
        /// <returns></returns>
        private Post _SavePostForBaseObject(aquaBaseObject _baseObject, Post _post, User _editor)
        {
            // Captured before saving, because the save returns a post that carries an id, so this
            // is the only point where a new post can still be told apart from an edited one.
            bool isNew = _post.Id == 0;

            // The loop makes two attempts whose exceptions are logged and swallowed. A third
            // attempt after the loop lets its exception reach the caller, so a post is saved at
            // most three times.
            for (int _attempt = 0; _attempt < 2; _attempt++)
            {
                try
                {
                    _post = _serverDiscussionManager.SavePostBaseObject(_baseObject, _post, _editor);
                    // The event is published only after the transaction commits, so listeners
                    // never see a post that is later rolled back. Priority 0 is passed as given.
                    _nHibernateHelper.RegisterAfterCommitCommand(new GenericAfterCommitCommand(() =>
                    {
                        // The lambda reads _post when the commit runs. By then _post holds the
                        // saved post and its assigned id, not the post that came in.
                        ServiceLocator.ServiceProvider.GetRequiredService<ISignalRService>().PublishDiscussionChangedSignalREvent(
                            DiscussionChangedSignalREvent.CreateForAddedOrModifiedPost(_LocalUserRights.CustomerId, _baseObject.Id, _post.Id, isNew));
                    }, 0));
                    // The stored post is reloaded by id, so the caller gets the persisted state
                    // rather than the object handed to the manager.
                    return DiscussionDataManager.GetPostById(_post.Id);
                }
                catch (Exception _exception)
                {
                    // Only Info is logged here. Two failures in a row are not visible as errors
                    // unless the final attempt also throws.
                    _Log.Info("Exception occured when saving a post. This might happen in rare cases. Retrying", _exception);
                }
            }

            /*
             * Last attempt, exceptions are passed on to the caller
             */
            _post = _serverDiscussionManager.SavePostBaseObject(_baseObject, _post, _editor);
            _nHibernateHelper.RegisterAfterCommitCommand(new GenericAfterCommitCommand(() =>
            {
                ServiceLocator.ServiceProvider.GetRequiredService<ISignalRService>().PublishDiscussionChangedSignalREvent(
                    DiscussionChangedSignalREvent.CreateForAddedOrModifiedPost(_LocalUserRights.CustomerId, _baseObject.Id, _post.Id, isNew));
            }, 0));
            return DiscussionDataManager.GetPostById(_post.Id);
        }

        /// <summary>
        /// Maps an aqua field value to a Jira field value. In the case of composite values (users, dropdowns, 
        /// multichoice dropdowns etc) Jira ids are automatically looked up.
        /// </summary>
        /// <param name="_fieldMapping">The field mapping configuration</param>
        /// <param name="_fieldMeta"></param>
        /// <param name="_baseObject">The object from which the value should be extracted.</param>
        /// <returns></returns>
        public object MapAquaValueToJira(JiraFieldMapping _fieldMapping, JiraFieldMeta _fieldMeta, aquaBaseObject _baseObject)
        {
            /*
             * Get the property 
             */
            PropertyInfo _aquaProperty = _LocalElementType.GetProperty(_fieldMapping.AquaItemFieldProperty);

            // GetProperty returns null for an unknown property name, and this line then throws a
            // NullReferenceException. AquaItemFieldProperty must therefore name a public property
            // of _LocalElementType.
            object _result = _aquaProperty.GetValue(_baseObject, null);

            /*
             * Map the value depending on the type
             */
            PropertyAttribute _attribute = _aquaProperty.GetCustomAttributes(typeof(PropertyAttribute), false).FirstOrDefault() as PropertyAttribute;

            if (_attribute != null)
            {
                switch (_attribute.PropertyType)
                {
                    case AquaElementPropertyType.Text:
                        return _result;

                    case AquaElementPropertyType.Decimal:
                        return _MapAquaDecimal(_result, _fieldMeta);

                    case AquaElementPropertyType.DateTime:
                        return _MapAquaDateTime(_result, _fieldMeta);

                    case AquaElementPropertyType.DropDown:
                        return _MapAquaDropDown(_fieldMapping, _fieldMeta, _result);

                    // Memo text can only be merged against the current issue text, and only
                    // MapAquaStringValueToJira receives that text. Reaching this path from a live
                    // object is treated as a configuration error.
                    case AquaElementPropertyType.MemoBox:
                        throw new JiraSyncInvalidFieldOperationException("There should not be a text mapped at this time.");

                    case AquaElementPropertyType.User:
                        return _MapAquaUserToJira(_result, _fieldMeta);

                    case AquaElementPropertyType.MultiUser:
                        return _MapAquaMultiUserToJira(_result);

                    case AquaElementPropertyType.DropDownMultiChoice:
                        return _MapAquaDropDownMultiChoice(_fieldMapping, _fieldMeta, _result);

                    case AquaElementPropertyType.Integer:
                        return _MapAquaInt(_result, _fieldMeta);

                    // A rating is stored as an int, so it follows the integer conversion rules.
                    case AquaElementPropertyType.Rating:
                        return _MapAquaInt(_result, _fieldMeta);

                    case AquaElementPropertyType.Sprint:
                        return _MapAquaSprint(_fieldMapping, _fieldMeta, _result);
                }

                // Sprint is handled here, but Rating is not handled in MapAquaStringValueToJira. A
                // Rating value taken from history therefore ends in this exception there.
                throw new NotImplementedException(string.Format("property type {0} of aqua field {1} is not supported for sync.",_attribute.PropertyType, _fieldMapping.AquaItemFieldProperty));
            }
            throw new JiraSyncInvalidFieldOperationException(string.Format("Cannot map the value of the aqua field {0} to Jira. The field has no aqua property attribute.", _fieldMapping.AquaItemFieldProperty));
        }
        
        /// <summary>
        /// Maps an aqua field value to a Jira field value. In the case of composite values (users, dropdowns, 
        /// multichoice dropdowns etc) jira ids are automatically looked up.
        /// </summary>
        /// <param name="_fieldMapping">The field mapping configuration</param>
        /// <param name="_fieldMeta"></param>
        /// <param name="_aquaStringValue">The aqua string value from the aqua history entry</param>
        /// <param name="_baseObject">The base object after the sync</param>
        /// <param name="_issue">The jira issue before the sync</param>
        /// <returns></returns>
        public object MapAquaStringValueToJira(JiraFieldMapping _fieldMapping, JiraFieldMeta _fieldMeta, string _aquaStringValue, aquaBaseObject _baseObject, JiraIssue _issue, List<ScreenShotAttachmentLink> screenShotAttachmentLinks, SyncItemData syncItemData)
        {

            /*
             * Get the property 
             */
            PropertyInfo _aquaProperty = _LocalElementType.GetProperty(_fieldMapping.AquaItemFieldProperty);

            /*
             * Map the value depending on the type
             */
            PropertyAttribute _attribute = _aquaProperty.GetCustomAttributes(typeof(PropertyAttribute), false).FirstOrDefault() as PropertyAttribute;

            if (_attribute == null) 
            {
                throw new JiraSyncInvalidFieldOperationException(string.Format("Cannot map the value of the aqua field {0} to Jira. The field has no aqua property attribute.", _fieldMapping.AquaItemFieldProperty));
            }

            switch (_attribute.PropertyType)
            {
                case AquaElementPropertyType.Text:
                    return _aquaStringValue;

                case AquaElementPropertyType.Decimal:
                    // decimal.Parse follows the current culture. A null or empty history value
                    // throws here instead of clearing the Jira field.
                    return _MapAquaDecimal(decimal.Parse(_aquaStringValue), _fieldMeta);

                case AquaElementPropertyType.DateTime:
                    long filterVal;
                    // This check has to run before DateTime.Parse. A plain number such as "0"
                    // would otherwise fail to parse as a date. Zero ticks means no value.
                    if (Int64.TryParse(_aquaStringValue, out filterVal)) 
                    {
                        /*
                         * This handles a strange issue. Instead of the expected DateTime value in the history
                         * a long value has been recorded. Until now, we have never seen one practical value,
                         * so we still don't know what's wrong.
                         */
                        _Log.DebugFormat("Mapping aqua DateTime field {0} to Jira. Found a long value instead of a DateTime value in history.", _fieldMapping.AquaItemFieldProperty);
                        return _MapAquaDateTimeFromTicks(filterVal, _fieldMeta);
                    }

                    DateTime? dateValue = null;
                    // An empty or null history value becomes a null date, and the Jira field is
                    // cleared.
                    if (!string.IsNullOrEmpty(_aquaStringValue))
                    {
                        dateValue = DateTime.Parse(_aquaStringValue);
                    }
                    return _MapAquaDateTime(dateValue, _fieldMeta);

                case AquaElementPropertyType.DropDown:
                    // int.Parse throws on an empty value. A "None" dropdown therefore has to be
                    // recorded as "0" in history, which then matches a -1 mapping.
                    return _MapAquaDropDown(_fieldMapping, _fieldMeta, int.Parse(_aquaStringValue));

                case AquaElementPropertyType.MemoBox:

                    object _currentJiraIssueText;
                    // A missing field leaves _currentJiraIssueText null, and MapAquaText then
                    // merges against no existing text.
                    _issue.fields.TryGetValue(_fieldMapping.JiraItemFieldId, out _currentJiraIssueText);
                    
                    string mergedAquaListViewTextForJira;
                    if (MapAquaText(_aquaStringValue, _currentJiraIssueText as string, _issue.fields, syncItemData, out mergedAquaListViewTextForJira, _baseObject.ScreenShots, screenShotAttachmentLinks))
                    {
                        return  mergedAquaListViewTextForJira;
                    }
                    // If no merge is needed, the current Jira text goes back unchanged, so writing
                    // the field does not alter it.
                    return _currentJiraIssueText;

                case AquaElementPropertyType.User:
                    User _aquaUser = _FindAquaUserByHistoryValue(_aquaStringValue);
                    return _MapAquaUserToJira(_aquaUser, _fieldMeta);


                case AquaElementPropertyType.MultiUser:
                    return _MapAquaMultiUserToJira(_aquaStringValue);

                case AquaElementPropertyType.DropDownMultiChoice:
                    return _MapAquaDropDownMultiChoice(_fieldMapping, _fieldMeta, _aquaStringValue);

                case AquaElementPropertyType.Integer:
                    // Unlike the live-object path, an empty integer history value throws instead
                    // of mapping to null.
                    return _MapAquaInt(int.Parse(_aquaStringValue), _fieldMeta);

                case AquaElementPropertyType.Sprint:
                    Sprint _sprint = _FindAquaSprintByHistoryValue(_aquaStringValue);
                    return _MapAquaSprint(_fieldMapping, _fieldMeta, _sprint);
            }
            throw new NotImplementedException(string.Format("property type {0} of aqua field {1} is not supported for sync.", _attribute.PropertyType, _fieldMapping.AquaItemFieldProperty));
        }

        /// <summary>
        /// Maps the aqua status value to a Jira status value. If not set explicitly, an attempt is made 
        /// to find a matching status value (comparing using Levenstein DIstance) in the Jira workflow.
        /// </summary>
        /// <param name="_fieldMapping"></param>
        /// <param name="_allowedTransitions"></param>
        /// <param name="_aquaStatusValue"></param>
        /// <returns></returns>
        public JiraStatus MapAquaStatusValueToJira(JiraFieldMapping _fieldMapping, List<JiraTransition> _allowedTransitions, string _aquaStatusValue)
        {
            // Status history always holds a numeric value id. A non-numeric value throws a
            // FormatException.
            int _aquaValueId = int.Parse(_aquaStatusValue);

            // Deleted values are included so that history entries pointing at a value removed
            // since then still resolve to a name for matching.
            FieldValue _aquaValue = aqua.Dto.Utils.FieldValueHelper.GetFieldValueSetForObjectTypeAndPropertyName(_AquaProjectTemplate, _LocalObjectType, _fieldMapping.AquaItemFieldProperty).GetValueByIdIncludeDeleted(_aquaValueId);

            string _jiraValueId;
            // An explicit mapping to "-1" yields a null id here, which builds a JiraStatus with a
            // null id.
            if (_FindDropDownValueIdForAquaValue(_fieldMapping, _aquaValueId, out _jiraValueId))
            {
                return new JiraStatus { id = _jiraValueId };
            }

            /* 
             * Nothing explicitly defined. Try to map automatically.
             */
            if (_fieldMapping.DictionaryItemMappings.JiraDictionaryType == JiraDictionaryType.AutoMapAndCreateNewValues ||
                _fieldMapping.DictionaryItemMappings.JiraDictionaryType == JiraDictionaryType.AutoMapNewValues)
            {
                /*
                 * Get all mappings discovered during this sync
                 */
                List<JiraDictionaryElementMapping> _discoveredMappings;
                // Mappings discovered during the sync are kept per Jira field id. Later items in
                // the same sync reuse them through _FindDropDownValueIdForAquaValue without
                // matching again.
                if (!_DiscoveredDictionaryElementMappingsDuringSync.TryGetValue(_fieldMapping.JiraItemFieldId, out _discoveredMappings))
                {
                    _discoveredMappings = new List<JiraDictionaryElementMapping>();
                    _DiscoveredDictionaryElementMappingsDuringSync.Add(_fieldMapping.JiraItemFieldId, _discoveredMappings);
                }

                /* 
                 * Get all defined mappings for quick access by jira field id
                 */
                Dictionary<string, JiraDictionaryElementMapping> _elementMappingsByJiraId = _fieldMapping.DictionaryItemMappings.JiraDictionaryElementMappings.ToDictionary(a => a.JiraFieldValueId);

                foreach (JiraDictionaryElementMapping _discoveredMapping in _discoveredMappings)
                {
                    // Add throws if a discovered mapping shares a Jira id with a configured one.
                    // Configured targets are excluded from matching below, so this should not
                    // occur.
                    _elementMappingsByJiraId.Add(_discoveredMapping.JiraFieldValueId, _discoveredMapping);
                }

                /*
                 * Get all jira field values, excluding those that have been explicitly mapped
                 */

                List<string> _allowedJiraValues = _allowedTransitions.Where(t => !_elementMappingsByJiraId.ContainsKey(t.to.id)).Select(t => t.to.name).ToList();

                string _jiraMatch;
                // Only transitions allowed from the issue's current state are candidates. The same
                // aqua status can therefore map differently depending on the issue's workflow
                // position.
                if (MappingHelper.FindBestMatchInList(_aquaValue.Name, _allowedJiraValues, out _jiraMatch))
                {
                    /*
                     * We found a match. Find the Jira value belonging to the match.
                     */
                    var _matchingJiraValue = _allowedTransitions.Select(t => t.to).Where(s => s.name == _jiraMatch).First();

                    /*
                     * Remember the mapping so that we don't need to do a fuzzy match again
                     */
                    JiraDictionaryElementMapping _newMapping = new JiraDictionaryElementMapping
                    {
                        AquaFieldValueId = _aquaValueId,
                        JiraFieldValueId = _matchingJiraValue.id
                    };
                    // The target is recorded as taken for this sync. No other aqua status can
                    // later be fuzzy-matched to the same Jira status.
                    _discoveredMappings.Add(_newMapping);

                    /*
                     * Return the value
                     */
                    return _matchingJiraValue;
                }
            }
            
            // _aquaValue can be null here when the id is unknown even among deleted values. In
            // that case Name is never reached, because the fuzzy branch dereferences it first and
            // would already have thrown.
            throw new JiraSyncInvalidFieldOperationException(string.Format("Cannot sync aqua field '{0}' to Jira field '{1}'. No mapping for aqua value '{2}'(id={3})", _fieldMapping.AquaItemFieldProperty, _fieldMapping.JiraItemFieldId, _aquaValue != null ? _aquaValue.Name : "NULL", _aquaValueId));
        }

        /// <summary>
        /// Locates an aqua user based on the user id in the history.
        /// </summary>
        /// <param name="_aquaStringValue"></param>
        /// <returns></returns>
        private User _FindAquaUserByHistoryValue(string _aquaStringValue)
        {
            if (_aquaStringValue == null)
            {
                return null;
            }

            // The history stores the user id as text, for example "42" becomes user 42.
            // Non-numeric text throws.
            int _userId = int.Parse(_aquaStringValue);

            return _UserHelper.GetAquaUserById(_userId);
        }

        private object _MapAquaUserToJira(object _aquaValue, JiraFieldMeta _fieldMeta)
        {
            User _aquaUser = (User)_aquaValue;

            if (_aquaUser == null)
            {
                return null;
            }

            // A Jira field of string type receives the user's display text instead of a user
            // object.
            if (_fieldMeta != null && _fieldMeta.schema.type == "string") 
            {
                return _aquaUser.ToString();
            }

            return _UserHelper.MapAquaUserToJira(_aquaUser);
        }
        
        private object _MapAquaMultiUserToJira(object _aquaValue)
        {
            // MultiValuesHelper parses the stored id list. A non-string value becomes null here.
            IList<int> _userIds = MultiValuesHelper.ParseMultiValues(_aquaValue as string);

            List<object> _result = new List<object>();

            foreach (int _userId in _userIds)
            {
                // An id that no longer resolves is passed on to MapAquaUserToJira as null.
                User _aquaUser = _UserHelper.GetAquaUserById(_userId);
                object _jiraUser = _UserHelper.MapAquaUserToJira(_aquaUser);

                _result.Add(_jiraUser);
            }

            return _result;
        }

        /// <summary>
        /// Maps one aqua drop down value to an object to post to Jira.
        /// </summary>
        /// <param name="_fieldMapping"></param>
        /// <param name="_fieldMeta"></param>
        /// <param name="_aquaValue"></param>
        /// <returns></returns>
        private object _MapAquaDropDown(JiraFieldMapping _fieldMapping, JiraFieldMeta _fieldMeta, object _aquaValue)
        {
            // The unboxing cast requires a boxed int. A null dropdown value throws
            // InvalidCastException or NullReferenceException.
            int _aquaValueId = (int)_aquaValue;

            FieldValue _aquaFieldValue = aqua.Dto.Utils.FieldValueHelper.GetFieldValueSetForObjectTypeAndPropertyName(_AquaProjectTemplate, _LocalObjectType, _fieldMapping.AquaItemFieldProperty).GetValueByIdIncludeDeleted(_aquaValueId);

            string _jiraValueId;
            if (_FindDropDownValueIdForAquaValue(_fieldMapping, _aquaValueId, out _jiraValueId))
            {
                // A null id means the value was explicitly mapped to "-1". Returning null clears
                // the Jira field.
                if (_jiraValueId == null)
                {
                    return null;
                }

                return new JiraGenericDictionaryEntry { id = _jiraValueId };
            }

            /* 
             * Nothing explicitly defined. Try to map automatically, e.g. perform fuzzy match
             */
            if (_aquaFieldValue != null && _fieldMeta != null)
            {
                if (_fieldMapping.DictionaryItemMappings.JiraDictionaryType == JiraDictionaryType.AutoMapAndCreateNewValues ||
                    _fieldMapping.DictionaryItemMappings.JiraDictionaryType == JiraDictionaryType.AutoMapNewValues)
                {
                    // Fuzzy matching can only target values that the Jira field metadata lists as
                    // allowed.
                    List<JiraGenericDictionaryEntry> _allowedJiraValues = _fieldMeta.allowedValues.Select(v => JiraGenericDictionaryEntry.FromJson(v)).ToList();

                    JiraGenericDictionaryEntry _jiraValue;
                    if (_AutomapAquaDictionaryValue(_aquaFieldValue.Id, _aquaFieldValue.Name, _fieldMapping, _allowedJiraValues, out _jiraValue))
                    {
                        return _jiraValue;
                    }
                }
            }

            string _offendingDetails = string.Format("Cannot sync aqua field '{0}' to Jira field '{1}'. No mapping for aqua value '{2}'(id={3})", _fieldMapping.AquaItemFieldProperty, _fieldMapping.JiraItemFieldId, _aquaFieldValue != null ? _aquaFieldValue.Name : "NULL", _aquaValueId);
            // This hint explains why no automatic mapping was tried, since that needs field
            // metadata.
            if(_fieldMeta == null)
                _offendingDetails += ". Jira field meta is null";

            throw new JiraSyncInvalidFieldOperationException(_offendingDetails);
        }

        /// <summary>
        /// Checks if the actual value mapping defined a jira value id for the given aqua field value id
        /// </summary>
        /// <param name="_fieldMapping"></param>
        /// <param name="_aquaFieldValueId"></param>
        /// <param name="_jiraValueId"></param>
        /// <returns></returns>
        private bool _FindDropDownValueIdForAquaValue(JiraFieldMapping _fieldMapping, int _aquaFieldValueId, out string _jiraValueId)
        {
            // Configured mappings are searched before mappings discovered during the sync, so a
            // configured value always wins.
            foreach (JiraDictionaryElementMapping _mapping in _fieldMapping.DictionaryItemMappings.JiraDictionaryElementMappings)
            {
                /* 
                 * For None user mapping, a value of 0 is stored in the history. We have to record the mapping with Id -1 though,
                 * because aquaBaseObject analysis has no possibility to distinguish None mapping from None user mapping otherwise.
                 */
                if (_mapping.AquaFieldValueId == _aquaFieldValueId ||
                    (_aquaFieldValueId == 0 && _mapping.AquaFieldValueId == JiraDictionaryElementMapping.AQUA_NULL_ID))
                {
                    _jiraValueId = _GetNullAdjustedJiraFieldValueId(_mapping);
                    return true;
                }
            }

            /*
             * Since auto mapping will only find new matches for jira statуses, we need to look first in the records already mapped in previous syncs
             */
            if (_fieldMapping.DictionaryItemMappings.JiraDictionaryType == JiraDictionaryType.AutoMapAndCreateNewValues ||
                _fieldMapping.DictionaryItemMappings.JiraDictionaryType == JiraDictionaryType.AutoMapNewValues)
            {
                if (_DiscoveredDictionaryElementMappingsDuringSync.ContainsKey(_fieldMapping.JiraItemFieldId))
                {
                    foreach (JiraDictionaryElementMapping _mapping in _DiscoveredDictionaryElementMappingsDuringSync[_fieldMapping.JiraItemFieldId])
                    {
                        // Unlike the configured list, discovered mappings get no 0 to -1
                        // translation. Auto mapping never creates an entry for id 0.
                        if (_mapping.AquaFieldValueId == _aquaFieldValueId)
                        {
                            _jiraValueId = _GetNullAdjustedJiraFieldValueId(_mapping);
                            return true;
                        }
                    }
                }


            }

            _jiraValueId = null;
            return false;
        }

        /// <summary>
        /// Assumes that no dictionary mapping is defined for the aqua value.
        /// Gets or creates an instance of JiraDictionaryElementMapping for the given aqua value and returns it.
        /// </summary>
        /// <param name="_aquaValueId"></param>
        /// <param name="_aquaValueName"></param>
        /// <param name="_fieldMapping"></param>
        /// <param name="_allowedJiraValues"></param>
        /// <param name="jiraValue"></param>
        /// <returns></returns>
        private bool _AutomapAquaDictionaryValue(int _aquaValueId, string _aquaValueName, JiraFieldMapping _fieldMapping, List<JiraGenericDictionaryEntry> _allowedJiraValues, out JiraGenericDictionaryEntry jiraValue)
        {
            jiraValue = null;

            /*
             * Get all mappings discovered during this sync
             */
            List<JiraDictionaryElementMapping> _discoveredMappings;
            if (!_DiscoveredDictionaryElementMappingsDuringSync.TryGetValue(_fieldMapping.JiraItemFieldId, out _discoveredMappings))
            {
                _discoveredMappings = new List<JiraDictionaryElementMapping>();
                _DiscoveredDictionaryElementMappingsDuringSync.Add(_fieldMapping.JiraItemFieldId, _discoveredMappings);
            }

            /* 
             * Get all defined mappings for quick access by jira field id
             */
            Dictionary<string, JiraDictionaryElementMapping> _elementMappingsByJiraId = _fieldMapping.DictionaryItemMappings.JiraDictionaryElementMappings.ToDictionary(a => a.JiraFieldValueId);

            foreach (JiraDictionaryElementMapping _discoveredMapping in _discoveredMappings)
            {
                _elementMappingsByJiraId.Add(_discoveredMapping.JiraFieldValueId, _discoveredMapping);
            }

            /*
             * Get all jira field values, excluding those that have been explicitly mapped
             */

            List<string> _allowedJiraValueNames = _allowedJiraValues.Where(v => !_elementMappingsByJiraId.ContainsKey(v.id)).Select(v => v.GetNameOrValue()).ToList();

            string _jiraMatch;
            if (MappingHelper.FindBestMatchInList(_aquaValueName, _allowedJiraValueNames, out _jiraMatch))
            {
                /*
                 * We found a match. Find the Jira value belonging to the match.
                 */
                var _matchingJiraValue = _allowedJiraValues.Where(v => String.Equals(v.GetNameOrValue(), _jiraMatch)).First();

                /*
                 * Remember the mapping so that we don't need to do a fuzzy match again
                 */
                JiraDictionaryElementMapping _newMapping = new JiraDictionaryElementMapping
                {
                    AquaFieldValueId = _aquaValueId,
                    JiraFieldValueId = _matchingJiraValue.id
                };
                _discoveredMappings.Add(_newMapping);

                /*
                 * Return the value
                 */

                jiraValue = _matchingJiraValue;
                return true;
            }
            return false;
        }

        private static string _GetNullAdjustedJiraFieldValueId(JiraDictionaryElementMapping _elementMapping)
        {
            /*
             * Null mapping is handled by Jira API by passing null as value
             */
            if (_elementMapping.JiraFieldValueId == JiraDictionaryElementMapping.JIRA_NULL_ID)
            {
                return null;
            }

            return _elementMapping.JiraFieldValueId;
        }

        /// <summary>
        /// Maps all selected values of one aqua multichoice box to an array of the corresponding values for Jira
        /// </summary>
        /// <param name="_fieldMapping"></param>
        /// <param name="_fieldMeta"></param>
        /// <param name="_aquaValue"></param>
        /// <returns></returns>
        private object _MapAquaDropDownMultiChoice(JiraFieldMapping _fieldMapping, JiraFieldMeta _fieldMeta, object _aquaValue)
        {
            IList<int> _aquaValueIds = MultiValuesHelper.ParseMultiValues(_aquaValue as string);

            List<object> _result = new List<object>();

            // Each element goes through single-value mapping, so one unmapped choice fails the
            // whole field. A "-1" mapping adds a null entry to the array.
            foreach (int _aquaValueId in _aquaValueIds)
            {
                /*
                 * Jira API syntax for multivalue fields: 
                 * Entry = { "name" | "value" | "id": value }
                 * fieldObject = [ Entry, Entry, ... ]
                 */
                object _jiraValue = _MapAquaDropDown(_fieldMapping, _fieldMeta, _aquaValueId);
                _result.Add(_jiraValue);
            }

            return _result;
        }

        private object _MapAquaDateTime(object _aquaValue, JiraFieldMeta _fieldMeta)
        {
            if (_aquaValue == null)
            {
                return null;
            }

            DateTime _aquaDepartureDate = (DateTime)_aquaValue;
            // _fieldMeta is required from here on. A null value passes, but a null meta on a
            // non-null date throws.
            if (_fieldMeta.schema.type == "string")
            {
                return _aquaDepartureDate.ToString();
            }
            else if (_fieldMeta.schema.type == "date")
            {
                /* 
                 * yyyy-mm-dd
                 */
                return string.Format("{0:yyyy}-{0:MM}-{0:dd}", _aquaDepartureDate);
            }
            else
            {
                // For example, 2020-03-05 14:07:09.123 at +02 becomes
                // "2020-03-05T14:07:09.123+0200". "zz" yields the hour offset, and the appended
                // "00" assumes whole-hour offsets.
                return string.Format("{0:yyyy}-{0:MM}-{0:dd}T{0:HH}:{0:mm}:{0:ss}.{0:fff}{0:zz}00", _aquaDepartureDate);
            }
        }

        private object _MapAquaDateTimeFromTicks(object _aquaValue, JiraFieldMeta _fieldMeta)
        {
            // Zero ticks stands for a missing date. A non-zero value is taken as ticks with an
            // unspecified DateTimeKind, so the local offset is used when formatting.
            if ((long)_aquaValue == 0)
            {
                /*
                 * Check ticks for null. NET null check does no work because aquaBaseObject instances are 
                 * obtained from history.
                 */
                 return _MapAquaDateTime(null, _fieldMeta);
            }
            else
            {
                return _MapAquaDateTime(new DateTime((long)_aquaValue), _fieldMeta);
            }
        }

        private object _MapAquaDecimal(object _aquaValue, JiraFieldMeta _fieldMeta)
        {
            // Converting to double can lose digits beyond about 15 significant figures, for
            // example 0.1m becomes 0.1.
            double _aquaDouble = Convert.ToDouble((decimal)_aquaValue);
            if (_fieldMeta.schema.type == "string")
            {
                return _aquaDouble.ToString();
            }
            else
            {
                return _aquaDouble;
            }
        }

        private object _MapAquaInt(object _aquaValue, JiraFieldMeta _fieldMeta)
        {
            int _aquaInt = (int)_aquaValue;
            if (_fieldMeta.schema.type == "string")
            {
                return _aquaInt.ToString();
            }
            else
            {
                return _aquaInt;
            }
        }

        /// <summary>
        /// Locates an aqua sprint based on the sprint id or name in the history.
        /// </summary>
        /// <param name="_aquaStringValue"></param>
        /// <returns></returns>
        private Sprint _FindAquaSprintByHistoryValue(string _aquaStringValue)
        {
            if (_aquaStringValue == null)
            {
                return null;
            }

            /*
             * A Sprint log entry is not an object id anymore but the name of the sprint
             * That's why we need an extra check to insure backward compatibility
             */
            if (int.TryParse(_aquaStringValue, out int _sprintId) && _LocalSprintsById.TryGetValue(_sprintId, out var sprint)) 
            {
                return sprint;
            }

            var foundSprints = _LocalSprintsById.Values.Where(s => string.Equals(s.Name, _aquaStringValue));

            if (foundSprints.Count() == 0) 
            {
                throw new JiraSyncUnexpectedValueException(string.Format("Cannot find the aqua sprint {0} mentioned in the history entry", _aquaStringValue)); 
            }

            // Names are compared case-sensitively and exactly. Duplicate names stop the sync
            // instead of guessing.
            if (foundSprints.Count() > 1) 
            {
                //There are multiple Sprints with the same name. Since this is not clear which one to be used from the history, we will fail the sync
                throw new JiraSyncUnexpectedValueException(string.Format("More than one sprint with the name {0} found. Don't know which one to use.", _aquaStringValue));
            }
                
            return foundSprints.Single();
        }

        private object _MapAquaSprint(JiraFieldMapping _fieldMapping, JiraFieldMeta _fieldMeta, object _aquaValue)
        {
            Sprint _aquaSprint = (Sprint)_aquaValue;
            // No sprint maps to id 0, which lets an explicit mapping from -1 ("none") apply.
            int _aquaSprintId = _aquaSprint?.Id ?? 0;

            if (_FindDropDownValueIdForAquaValue(_fieldMapping, _aquaSprintId, out string _jiraValueId))
            {
                if (_jiraValueId == null)
                {
                    // This returns null so an explicit mapping to "-1" clears the Jira sprint
                    // field.
                    return null; //this is needed because the user can explicitly map a jira value to a null value
                }

                return new JiraGenericDictionaryEntry { id = _jiraValueId };
            }

            /* 
             * Nothing explicitly defined. Try to map automatically, e.g. perform fuzzy match
             */
            if (_aquaSprint != null)
            {
                if (_fieldMapping.DictionaryItemMappings.JiraDictionaryType == JiraDictionaryType.AutoMapAndCreateNewValues ||
                    _fieldMapping.DictionaryItemMappings.JiraDictionaryType == JiraDictionaryType.AutoMapNewValues)
                {
                    // Candidates are all known Jira sprints, and matching runs on sprint names.
                    var _allowedJiraValues = GetJiraSprints().Values.Select(s => JiraGenericDictionaryEntry.FromJiraSprint(s)).ToList();

                    if (_AutomapAquaDictionaryValue(_aquaSprint.Id, _aquaSprint.Name, _fieldMapping, _allowedJiraValues, out JiraGenericDictionaryEntry _jiraValue))
                    {
                        return _jiraValue;
                    }
                }
            }

            throw new JiraSyncUnexpectedValueException(string.Format("Cannot sync aqua field '{0}' to Jira field '{1}'. No mapping for aqua sprint '{2}'(id={3})", _fieldMapping.AquaItemFieldProperty, _fieldMapping.JiraItemFieldId, _aquaSprint?.Name ?? "NULL", _aquaSprintId));
        }
    }
}
