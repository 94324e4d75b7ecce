/*
 * Converts the values of fields read from a Jira issue into the values stored on a local aqua
 * item, choosing a conversion from the field schema's type and, for strings, its custom type. Init
 * must run before any mapping: it loads the project's sprints, clears the per-sync caches, stores
 * the REST client, template, user and rights, and initializes the user and RTF helpers. Priority,
 * status, resolution, version, option, select, component and sprint values all go through
 * _MapJiraDictionaryValue. That method checks configured mappings first. In auto-map modes it then
 * matches by name against unused local values and records each new pairing for reuse during the
 * same sync.
 */
using aqua.BusinessLogic.ServerSide;
using aqua.BusinessLogic.ServerSide.Objects;
using aqua.Dto;
using aqua.Dto.Agile;
using aqua.Dto.Attachments;
using aqua.Dto.Customization;
using aqua.Dto.Discussions;
using aqua.Dto.Utils;
using aqua.DataAccess;
using aqua.Fields;
using aqua.SyncJira.Common.Exceptions;
using aqua.SyncJira.Configuration;
using aqua.SyncJira.Dto;
using aqua.SyncJira.Rest;
using aqua.Utils;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace aqua.SyncJira.Common
{
	internal partial class JiraFieldValueHelper : IJiraFieldValueHelper
	{
		#region PrivateFields
		private readonly IJiraUserHelper _UserHelper;
		private readonly IJiraRtfHelper _JiraRtfHelper;
		private readonly IRtfHelper _RtfHelper;
		private readonly IAttachmentDataManager _attachmentDataManager;
		private readonly INHibernateHelper _nHibernateHelper;
		private IJiraSyncRestClient _RestClient;
		private int _LocalProjectId;
		private int _LocalFolderId;
		private string _RemoteProjectKey;
		private readonly ObjectType _LocalObjectType;
		private readonly Type _LocalElementType;
		private ProjectTemplate _AquaProjectTemplate;
		private User _LocalUser;
		private UserRightsInProject _LocalUserRights;
		private readonly IServerDiscussionManager _serverDiscussionManager;
		/// <summary>
		/// Local sprints of the project keyed by id, refilled by Init; they are the candidates for
		/// sprint auto-mapping and the list checked by _IsAquaDictionaryValueValid.
		/// </summary>
		private Dictionary<int, Sprint> _LocalSprintsById = new Dictionary<int, Sprint>();
		/// <summary>
		/// Set back to null on every Init call.
		/// </summary>
		private Dictionary<int, JiraSprint> _RemoteSprintsById;
		/// <summary>
		/// Mappings found by name during the current sync, keyed by Jira field id;
		/// _MapJiraDictionaryValue appends to these lists and Init clears them.
		/// </summary>
		private Dictionary<string, List<JiraDictionaryElementMapping>> _DiscoveredDictionaryElementMappingsDuringSync = new Dictionary<string, List<JiraDictionaryElementMapping>>();
		#endregion

		#region PublicConstants
		public const string EMTPY_PLACEHOLDER = "·/·";
		#endregion

		#region PublicProperties
		/// <summary>
		/// Returns the live dictionary rather than a snapshot, so callers see pairings added by
		/// later mapping calls and lose them on the next Init.
		/// </summary>
		public Dictionary<string, List<JiraDictionaryElementMapping>> DiscoveredDictionaryElementMappingsDuringSync => _DiscoveredDictionaryElementMappingsDuringSync;
		#endregion

		#region PublicConstructors
		/// <summary>
		/// Project, folder, remote key, object type and element type stay fixed for the instance;
		/// the REST client, template and local user are only set by Init.
		/// </summary>
		public JiraFieldValueHelper(int _localProjectId, int _localFolderId, string _remoteProjectKey, ObjectType _localObjectType,
			Type _localElementType, IJiraUserHelper userHelper, IJiraRtfHelper jiraRtfHelper, IRtfHelper rtfHelper, IAttachmentDataManager attachmentDataManager, INHibernateHelper nHibernateHelper, IServerDiscussionManager serverDiscussionManager)
		{
			_LocalProjectId = _localProjectId;
			_LocalFolderId = _localFolderId;
			_LocalObjectType = _localObjectType;
			_LocalElementType = _localElementType;
			_RemoteProjectKey = _remoteProjectKey;
			_UserHelper = userHelper;
			_JiraRtfHelper = jiraRtfHelper;
			_RtfHelper = rtfHelper;
			_attachmentDataManager = attachmentDataManager;
			_nHibernateHelper = nHibernateHelper;
			_serverDiscussionManager = serverDiscussionManager;
		}
		#endregion

		#region PublicMethods
		public void Init(IJiraSyncRestClient _restClient, ProjectTemplate _aquaProjectTemplate, User _localUser, UserRightsInProject _localUserRights)
		{
			// Sprints are loaded before anything else so that dictionary mapping of sprint fields
			// has its candidates ready.
			IDictionary<int, IList<Sprint>> sprints = AgileDataManager.GetSprintsForMultipleProjects(new int[] { _LocalProjectId }, true);
			if (sprints.ContainsKey(_LocalProjectId))
			{
				_LocalSprintsById = sprints[_LocalProjectId].ToDictionary(s => s.Id);
			}
			else
			{
				// A project with no sprint entry empties the cache instead of keeping sprints from
				// an earlier Init.
				_LocalSprintsById.Clear();
			}
			_RemoteSprintsById = null;
			_DiscoveredDictionaryElementMappingsDuringSync.Clear();
			_RestClient = _restClient;
			_AquaProjectTemplate = _aquaProjectTemplate;
			_LocalUser = _localUser;
			_LocalUserRights = _localUserRights;
			// The user helper is initialized first because the RTF helper is handed that same
			// helper on the next line.
			_UserHelper.Init(_restClient, _localUser, UserDataManager.GetProjectUsers(_LocalProjectId, false));
			_JiraRtfHelper.Init(_restClient, _UserHelper);
		}

		/// <summary>
		/// Result types differ by case: the raw value for plain strings, decimal for numbers, the
		/// user helper's result for users, DateTime or null for dates, an int id for dictionary
		/// types and the formatted multi-value list for arrays. An unlisted schema type throws
		/// NotImplementedException.
		/// </summary>
		public object MapJiraValueToAqua(JiraIssue _issue, JiraFieldMapping fieldMapping, JiraFieldSchema _schema, object _jiraValue)
		{
			switch (_schema.type)
			{
				case "string":
					return this._MapJiraString(fieldMapping, _schema, _jiraValue);
				case "number":
					return this._MapJiraNumber(_schema, _jiraValue);
				case "user":
					return this._MapJiraUserFromObject(_jiraValue, false);
				case "priority":
					return this._MapJiraPriority(fieldMapping, _schema, _jiraValue);
				case "date":
				case "datetime":
					return this._MapJiraDate(_jiraValue);
				case "resolution":
					return this._MapJiraResolution(fieldMapping, _schema, _jiraValue);
				case "status":
					return this._MapJiraStatus(fieldMapping, _schema, _jiraValue);
				case "array":
					return this._MapJiraArray(_issue, fieldMapping, _schema, _jiraValue);
				case "version":
					return this._MapJiraDictionaryValue(fieldMapping, JiraGenericDictionaryEntry.FromJson(_jiraValue));
				case "option":
					return this._MapJiraDictionaryValue(fieldMapping, JiraGenericDictionaryEntry.FromJson(_jiraValue));
				default:
					throw new NotImplementedException($"Unknown jira type '{_schema.type}'.");
			}
		}

		/// <summary>
		/// Status, resolution and priority are handled alike: the JSON value is parsed into a
		/// generic entry and resolved through the field's dictionary mappings.
		/// </summary>
		private object _MapJiraStatus(JiraFieldMapping _fieldMapping, JiraFieldSchema _schema, object _jiraValue)
		{
			JiraGenericDictionaryEntry jiraStatus = JiraGenericDictionaryEntry.FromJson(_jiraValue);
			return this._MapJiraDictionaryValue(_fieldMapping, jiraStatus);
		}

		private object _MapJiraResolution(JiraFieldMapping _fieldMapping, JiraFieldSchema _schema, object _jiraValue)
		{
			JiraGenericDictionaryEntry jiraResolution = JiraGenericDictionaryEntry.FromJson(_jiraValue);
			return this._MapJiraDictionaryValue(_fieldMapping, jiraResolution);
		}

		/// <summary>
		/// Any non-string value, null included, yields null. A string goes through DateTime.Parse
		/// with the current culture, so a malformed date throws FormatException.
		/// </summary>
		private object _MapJiraDate(object _jiraValue)
		{
			if (_jiraValue is string)
			{
				return DateTime.Parse(_jiraValue as string);
			}
			return null;
		}

		private object _MapJiraPriority(JiraFieldMapping _fieldMapping, JiraFieldSchema _schema, object _jiraValue)
		{
			JiraGenericDictionaryEntry jiraPriority = JiraGenericDictionaryEntry.FromJson(_jiraValue);
			return this._MapJiraDictionaryValue(_fieldMapping, jiraPriority);
		}

		/// <summary>
		/// The fallback flag is passed straight to the user helper; both callers here pass false.
		/// </summary>
		private object _MapJiraUserFromObject(object _jiraValue, bool _fallbackToSyncUser)
		{
			JiraUser jiraUser = JiraUser.FromJson(_jiraValue);
			return _UserHelper.MapJiraUser(jiraUser, _fallbackToSyncUser);
		}

		/// <summary>
		/// A null number becomes 0m rather than null. Otherwise the value must be a boxed double,
		/// for example 3.5 gives 3.5m; any other boxed type fails the unboxing cast with
		/// InvalidCastException.
		/// </summary>
		private object _MapJiraNumber(JiraFieldSchema _schema, object _jiraValue)
		{
			if (_jiraValue == null)
			{
				return 0m;
			}
			return System.Convert.ToDecimal((double)_jiraValue);
		}

		private object _MapJiraString(JiraFieldMapping _fieldMapping, JiraFieldSchema _schema, object _jiraValue)
		{
			// A null custom type, as on system string fields, reaches the default branch and the
			// raw value is returned unchanged.
			switch (_schema.custom)
			{
				case "com.atlassian.jira.plugin.system.customfieldtypes:textfield":
				case "com.atlassian.jira.plugin.system.customfieldtypes:url":
					return _jiraValue;
				case "com.atlassian.jira.plugin.system.customfieldtypes:textarea":
					throw new JiraSyncInvalidFieldOperationException($"There should not be a text mapped at this time.");
				case "com.atlassian.jira.plugin.system.customfieldtypes:radiobuttons":
				case "com.atlassian.jira.plugin.system.customfieldtypes:select":
					return this._MapJiraDictionaryValue(_fieldMapping, JiraGenericDictionaryEntry.FromJson(_jiraValue));
				// These custom types carry a schema type other than string, so meeting them here
				// is treated as an inconsistent schema.
				case "com.atlassian.jira.plugin.system.customfieldtypes:float":
				case "com.atlassian.jira.plugin.system.customfieldtypes:datetime":
				case "com.atlassian.jira.plugin.system.customfieldtypes:datepicker":
				case "com.atlassian.jira.plugin.system.customfieldtypes:multicheckboxes":
				case "com.atlassian.jira.plugin.system.customfieldtypes:multiselect":
				case "com.atlassian.jira.plugin.system.customfieldtypes:multiversion":
				case "com.atlassian.jira.plugin.system.customfieldtypes:userpicker":
				case "com.atlassian.jira.plugin.system.customfieldtypes:version":
					throw new NotImplementedException($"Field type is {_schema.type} but custom field type is {_schema.custom}. This combination should not occur.");
				default:
					return _jiraValue;
			}
		}

		private object _MapJiraArray(JiraIssue _issue, JiraFieldMapping _fieldMapping, JiraFieldSchema _schema, object _jiraValue)
		{
			// A null value or one of another type is treated as an empty array, which still
			// returns a formatted, empty multi-value result.
			JsonArray jiraFieldValues = _jiraValue as JsonArray;
			if (jiraFieldValues == null)
			{
				jiraFieldValues = new JsonArray();
			}
			List<int> mappedFieldValues = new List<int>();
			switch (_schema.items)
			{
				case "component":
				case "version":
					// Each element must be a Dictionary<string, object>, or the foreach cast
					// throws InvalidCastException. A result of 0 means the value was mapped to "no
					// value" and is dropped.
					foreach (Dictionary<string, object> jiraFieldValue in jiraFieldValues)
					{
						int mappedFieldValue = this._MapJiraDictionaryValue(_fieldMapping, JiraGenericDictionaryEntry.FromJson(jiraFieldValue));
						if (mappedFieldValue != 0)
						{
							mappedFieldValues.Add(mappedFieldValue);
						}
					}
					break;
				case "option":
					foreach (Dictionary<string, object> jiraFieldValue in jiraFieldValues)
					{
						int mappedFieldValue = this._MapJiraDictionaryValue(_fieldMapping, JiraGenericDictionaryEntry.FromJson(jiraFieldValue));
						if (mappedFieldValue != 0)
						{
							mappedFieldValues.Add(mappedFieldValue);
						}
					}
					break;
				case "json":
				case "string":
					if (_schema.system == "labels" || _schema.custom == "com.atlassian.jira.plugin.system.customfieldtypes:labels")
					{
						throw new NotImplementedException("Syncing labels not supported yet");
					}

					// The sprint branch ignores the passed value and fetches the issue's sprint
					// data through the REST client. It returns a single local id rather than a
					// multi-value list.
					if (_schema.custom == "com.pyxis.greenhopper.jira:gh-sprint")
					{
						// retrieve the sprint data for the lasted jira sprint.
						var jiraIssue = _RestClient.GetJiraIssueSprint(_issue.id);
						var jiraSprintDictionaryEntry = this.GetSprintFromJiraFields(jiraIssue.fields);
						return this._MapJiraDictionaryValue(_fieldMapping, jiraSprintDictionaryEntry);
					}
					else
					{
						foreach (Dictionary<string, object> jiraFieldValue in jiraFieldValues)
						{
							int mappedFieldValue = this._MapJiraDictionaryValue(_fieldMapping, JiraGenericDictionaryEntry.FromJson(jiraFieldValue));
							if (mappedFieldValue != 0)
							{
								mappedFieldValues.Add(mappedFieldValue);
							}
						}
					}
					break;
				case "user":
					foreach (Dictionary<string, object> jiraFieldValue in jiraFieldValues)
					{
						// Jira users the helper cannot map come back as null and are skipped. Ids
						// are kept in array order, and duplicates are not removed here.
						User mappedFieldValue = this._MapJiraUserFromObject(jiraFieldValue, false) as User;
						if (mappedFieldValue != null)
						{
							mappedFieldValues.Add(mappedFieldValue.Id);
						}
					}
					break;
				default:
					throw new NotImplementedException($"Cannot map Jira array values to aqua. The array type {_schema.items} is not supported.");
			}
			return MultiValuesHelper.FormatMultiValues(mappedFieldValues);
		}

		/// <summary>
		/// Returns a local dictionary id, or 0 for "no value". A configured mapping whose id
		/// matches wins, but its local value must still exist and not be deleted, otherwise
		/// JiraSyncUnexpectedValueException is thrown. When nothing matches and the mode is not one
		/// of the two auto-map types, or no name match is found, KeyNotFoundException is thrown.
		/// </summary>
		private int _MapJiraDictionaryValue(JiraFieldMapping _fieldMapping, JiraGenericDictionaryEntry _jiraEntry)
		{
			if (_jiraEntry != null)
			{
				if (_jiraEntry.id != null)
				{
					foreach (var elementMapping in _fieldMapping.DictionaryItemMappings.JiraDictionaryElementMappings)
					{
						if (elementMapping.JiraFieldValueId == _jiraEntry.id)
						{
							int aquaFieldValueId = _GetNullAdjustedAquaFieldValueId(elementMapping);
							if (!this._IsAquaDictionaryValueValid(aquaFieldValueId, _fieldMapping.AquaItemFieldProperty))
							{
								throw new JiraSyncUnexpectedValueException($"Cannot map the value {_jiraEntry.GetNameOrValue()}(Id: {_jiraEntry.id}) of the Jira field {_fieldMapping.JiraItemFieldId}. The corresponding value with Id {aquaFieldValueId} of the aqua field {_fieldMapping.AquaItemFieldProperty} does no longer exist. Please review the mapping.");
							}
							return aquaFieldValueId;
						}
					}
				}

				// Both auto-map modes behave the same here: an existing local value may be matched
				// by name, and no new local value is created.
				if (_fieldMapping.DictionaryItemMappings.JiraDictionaryType == JiraDictionaryType.AutoMapAndCreateNewValues ||
						_fieldMapping.DictionaryItemMappings.JiraDictionaryType == JiraDictionaryType.AutoMapNewValues)
				{
					List<JiraDictionaryElementMapping> newMappings = null;
					if (_DiscoveredDictionaryElementMappingsDuringSync.ContainsKey(_fieldMapping.JiraItemFieldId))
					{
						newMappings = _DiscoveredDictionaryElementMappingsDuringSync[_fieldMapping.JiraItemFieldId];
						foreach (var elementMapping in newMappings)
						{
							if (elementMapping.JiraFieldValueId == _jiraEntry.id)
							{
								// A pairing discovered earlier in this sync is reused as is,
								// without the validity check applied to configured mappings.
								return _GetNullAdjustedAquaFieldValueId(elementMapping);
							}
						}
					}
					else
					{
						newMappings = new List<JiraDictionaryElementMapping>();
						_DiscoveredDictionaryElementMappingsDuringSync.Add(_fieldMapping.JiraItemFieldId, newMappings);
					}

					// Gathers every local id already taken, by configured or discovered mappings,
					// so one local value is never matched to two remote values. Configured mappings
					// that share a local id count once; Add throws if a discovered one repeats an id.
					Dictionary<int, JiraDictionaryElementMapping> elementMappingsByAquaId = _fieldMapping.DictionaryItemMappings.JiraDictionaryElementMappings.GroupBy(a => a.AquaFieldValueId).ToDictionary(g => g.Key, g => g.First());
					foreach (var elementMapping in newMappings)
					{
						elementMappingsByAquaId.Add(elementMapping.AquaFieldValueId, elementMapping);
					}

					IList<AquaDictionaryValue> aquaFieldValues;
					if (_fieldMapping.AquaItemFieldProperty == ReferenceFieldSet.BaseObjectPropertySprint)
					{
						// Sprints already mapped or in the recycle bin are excluded, and sprints
						// sharing a name collapse to one, preferring an active one. For example,
						// sprints 4 (inactive) and 9 (active), both named S1, offer only 9.
						aquaFieldValues = _LocalSprintsById.Values
								.Where(s => !elementMappingsByAquaId.ContainsKey(s.Id))
								.Where(s => !s.InRecycleBin)
								.GroupBy(s => s.Name)
								.Select(g => g
									.OrderByDescending(s => s.Active)
									.First()
								)
								.Select(s => new AquaDictionaryValue(s))
								.ToList();
					}
					else
					{
						// Template values already mapped or deleted are excluded and sorted by id.
						// Because First picks the first exact name match, duplicate names resolve
						// to the lowest id; values 12 and 7 named High map to 7.
						aquaFieldValues = _AquaProjectTemplate
							.GetFieldValueSetForObjectTypeAndPropertyName(_LocalObjectType, _fieldMapping.AquaItemFieldProperty)
							.FieldValues
							.Where(fv => !elementMappingsByAquaId.ContainsKey(fv.Id))
							.Where(fv => !fv.Deleted)
							.OrderBy(fv => fv.Id)
							.Select(fv => new AquaDictionaryValue(fv))
							.ToList();
					}

					if (MappingHelper.FindBestMatchInList(_jiraEntry.GetNameOrValue(),
							aquaFieldValues.Select(s => s.Name).ToList<string>(), out var match))
					{
						var aquaFieldValue = aquaFieldValues.First(s => string.Equals(s.Name, match));
						var newMapping = new JiraDictionaryElementMapping
						{
							AquaFieldValueId = aquaFieldValue.Id,
							JiraFieldValueId = _jiraEntry.id
						};
						// The pairing is stored before returning, so the same Jira id in a later
						// issue hits the discovered-mapping loop above. The local id is also
						// excluded as a candidate for other Jira values of this field.
						newMappings.Add(newMapping);
						return _GetNullAdjustedAquaFieldValueId(newMapping);
					}
				}
				throw new KeyNotFoundException($"No mapping found for the value {_jiraEntry.GetNameOrValue()}(Id: {_jiraEntry.id}) of the Jira field {_fieldMapping.JiraItemFieldId}.");
			}
			else
			{
				// A null Jira value is only mappable when a configured mapping uses the Jira id
				// "-1".
				JiraDictionaryElementMapping nullElementMapping = _fieldMapping.DictionaryItemMappings.JiraDictionaryElementMappings.FirstOrDefault(e => e.JiraFieldValueId == "-1");
				if (nullElementMapping != null)
				{
					return _GetNullAdjustedAquaFieldValueId(nullElementMapping);
				}
				throw new KeyNotFoundException($"No mapping found for the value null of the Jira field {_fieldMapping.JiraItemFieldId}.");
			}
		}

		/// <summary>
		/// Converts the AQUA_NULL_ID sentinel to 0, which callers read as "no value": arrays drop
		/// it and _IsAquaDictionaryValueValid accepts it.
		/// </summary>
		private static int _GetNullAdjustedAquaFieldValueId(JiraDictionaryElementMapping _elementMapping)
		{
			if (_elementMapping.AquaFieldValueId == JiraDictionaryElementMapping.AQUA_NULL_ID)
			{
				return 0;
			}
			return _elementMapping.AquaFieldValueId;
		}

		/// <summary>
		/// A value is valid when it is 0, or when an entry with that id exists and is not flagged
		/// Deleted. Unlike candidate selection, recycle-bin sprints are not filtered out here.
		/// </summary>
		private bool _IsAquaDictionaryValueValid(int _fieldValueId, string _aquaPropertyName)
		{
			IList<AquaDictionaryValue> aquaFieldValues;
			if (_aquaPropertyName == ReferenceFieldSet.BaseObjectPropertySprint)
			{
				aquaFieldValues = _LocalSprintsById.Values.OrderBy(s => s.Id).Select(s => new AquaDictionaryValue(s)).ToList();
			}
			else
			{
				aquaFieldValues = _AquaProjectTemplate
					.GetFieldValueSetForObjectTypeAndPropertyName(_LocalObjectType, _aquaPropertyName)
					.FieldValues
					.OrderBy(fv => fv.Position)
					.Select(fv => new AquaDictionaryValue(fv)).ToList();
			}

			// 0 stands for an explicit "no value" mapping and has no list entry, so it is accepted
			// before the lookup.
			if (_fieldValueId == 0)
			{
				return true;
			}
			AquaDictionaryValue aquaFieldValue = aquaFieldValues.FirstOrDefault(v => v.Id == _fieldValueId);
			if (aquaFieldValue == null || aquaFieldValue.Deleted)
			{
				return false;
			}

			return true;
		}
		#endregion
	}
}
