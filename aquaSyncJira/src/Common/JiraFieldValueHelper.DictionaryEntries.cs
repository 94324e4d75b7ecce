/*
 * Finds values in auto-mapped Jira dictionary fields that have no aqua counterpart yet, and
 * appends them to the matching field value sets of the project template. It also reads comments,
 * attachments, description and sprint from raw Jira field maps, and moves issues between sprints
 * and the backlog. CheckForUnknownDictionaryEntries uses _RequiresNewEntry to collect the unknown
 * entries, grouped by aqua property name. Its output is meant to be passed to
 * AddMissingFieldValues, which adds the names and saves the template once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using aqua.BusinessLogic.ServerSide;
using aqua.DataAccess.Caching;
using aqua.DataAccess.NHibernateSupport;
using aqua.Dto.Agile;
using aqua.Dto.Customization;
using aqua.Dto.Utils;
using aqua.Fields;
using aqua.SyncJira.Configuration;
using aqua.SyncJira.Dto;
using aqua.SyncJira.Rest;
using aqua.Utils;
using log4net;

namespace aqua.SyncJira.Common
{
	internal partial class JiraFieldValueHelper : IJiraFieldValueHelper
	{
		/// <summary>
		/// Sets the out dictionary to null and returns false when nothing new is found, so callers
		/// must check the result before using the out value.
		/// </summary>
		public bool CheckForUnknownDictionaryEntries( 
			List<JiraIssue> issues, List<JiraFieldMapping> autoMapDictionaries,
			out Dictionary<string, List<JiraGenericDictionaryEntry>> newFieldValuesByAquaProperty)
		{
			Dictionary<string, List<JiraGenericDictionaryEntry>> fieldValuesByAquaPropertyName = null;
			foreach (JiraIssue issue in issues)
			{
				foreach (JiraFieldMapping fieldMapping in autoMapDictionaries)
				{
					object jiraVal;
					if (issue.fields.TryGetValue(fieldMapping.JiraItemFieldId, out jiraVal))
					{
						// Sprint mappings never produce new field values here.
						if (!fieldMapping.DictionaryItemMappings.JiraSprint)
						{
							JiraGenericDictionaryEntry dicEntry = JiraGenericDictionaryEntry.FromJson(jiraVal);
							if (dicEntry != null && _RequiresNewEntry(fieldMapping, dicEntry))
							{
								if (fieldValuesByAquaPropertyName == null)
								{
									fieldValuesByAquaPropertyName = new Dictionary<string, List<JiraGenericDictionaryEntry>>();
									fieldValuesByAquaPropertyName.Add(fieldMapping.AquaItemFieldProperty, new List<JiraGenericDictionaryEntry>() { dicEntry });
								}
								else
								{
									List<JiraGenericDictionaryEntry> existingEntries;
									if (fieldValuesByAquaPropertyName.TryGetValue(fieldMapping.AquaItemFieldProperty, out existingEntries))
									{
										// The same Jira id seen on several issues is collected
										// once per property. The continue jumps to the next
										// mapping, so the debug line below is skipped for repeats.
										if (existingEntries.Any(a => a.id == dicEntry.id))
										{
											continue;
										}
										else
										{
											existingEntries.Add(dicEntry);
										}
									}
									else
									{
									fieldValuesByAquaPropertyName.Add(fieldMapping.AquaItemFieldProperty, new List<JiraGenericDictionaryEntry>() { dicEntry });
									}
								}
								_Log.Debug("Found new fieldValue for aquaProperty '" + fieldMapping.AquaItemFieldProperty + "': ");
							}
						}
					}
				}
			}
			newFieldValuesByAquaProperty = fieldValuesByAquaPropertyName;
			return fieldValuesByAquaPropertyName != null;
		}

		/// <summary>
		/// Requires a non-null dictionary, because Count() throws on null; pass it only after
		/// CheckForUnknownDictionaryEntries returned true.
		/// </summary>
		public void AddMissingFieldValues( Dictionary<string, List<JiraGenericDictionaryEntry>> newFieldValuesByAquaProperty)
		{
			if (newFieldValuesByAquaProperty.Count() > 0)
			{
				ProjectTemplate projectTemplate;
				// The template is read inside a read-only scope, changed in memory for every
				// property, and saved a single time at the end.
				using (new ReadOnlySessionScope())
				{
					projectTemplate = ProjectCache.Instance.GetProjectTemplateByProjectFolder(_LocalProjectId, _LocalFolderId);
				}
				foreach (var kvp in newFieldValuesByAquaProperty)
				{
					string property = kvp.Key;
					List<JiraGenericDictionaryEntry> missingFieldValueEntries = kvp.Value;
					FieldValueSet fieldValueSet = FieldValueHelper.GetFieldValueSetForObjectTypeAndPropertyName(projectTemplate, _LocalObjectType, property);
					// New values get positions after the current highest one: with positions 0, 1
					// and 4, two new names get 5 and 6.
					int pos = 0;
					if (fieldValueSet.FieldValues != null && fieldValueSet.FieldValues.Count > 0)
					{
					 pos = fieldValueSet.FieldValues.Max(fv => fv.Position)+1;
					}
					// Deleted values are not filtered out here, so a name matching a deleted value
					// is not added again. The name comparison is exact and case-sensitive.
					// Distinct removes entries that have different Jira ids but the same name.
					var existingNames = fieldValueSet.FieldValues.Select(fv=>fv.Name);
					foreach (string newFieldValueName in missingFieldValueEntries.Select(j => j.GetNameOrValue()).Where(n => !existingNames.Contains(n)).Distinct())
					{
						fieldValueSet.FieldValues.Add(new FieldValue()
						{
							Position = pos++,
							Name = newFieldValueName
						});
					}
				}
				BusinessLogic.ServerSide.ServerProjectTemplateManager.SaveProjectTemplate(projectTemplate, null);
			}
		}

		/// <summary>
		/// Returns true only for AutoMapAndCreateNewValues mappings, when the entry's id has no
		/// element mapping and its name finds no match among the aqua values that are still
		/// unmapped. A null entry counts as new unless there is a "-1" element mapping.
		/// </summary>
		private bool _RequiresNewEntry(JiraFieldMapping _fieldMapping, JiraGenericDictionaryEntry _jiraEntry)
		{
			if (_fieldMapping.DictionaryItemMappings.JiraDictionaryType != JiraDictionaryType.AutoMapAndCreateNewValues)
			{
				return false;
			}
			if (_jiraEntry != null)
			{
				if (_jiraEntry.id != null)
				{
					//check for existing element Mappings first...
					foreach (JiraDictionaryElementMapping elementMapping in _fieldMapping.DictionaryItemMappings.JiraDictionaryElementMappings)
					{
						if (elementMapping.JiraFieldValueId == _jiraEntry.id)
						{
							return false;
						}
					}
				}
				// The grouping keeps the first mapping for each aqua id, so ToDictionary does not
				// throw when several Jira values point to one aqua value.
				IList<AquaDictionaryValue> currentDictionaryValues;

				// Element mappings sharing an AquaFieldValueId are grouped under one key.
				var elementMappingsByAquaId = _fieldMapping.DictionaryItemMappings.JiraDictionaryElementMappings.GroupBy(a => a.AquaFieldValueId).ToDictionary(
					g => g.Key, g => g.First());

				if (_fieldMapping.AquaItemFieldProperty == ReferenceFieldSet.BaseObjectPropertySprint)
				{
					// Candidate sprints are those that are unmapped and not in the recycle bin.
					// Sprints sharing a name are reduced to one, and an active sprint is preferred
					// because true sorts first in descending order.
					currentDictionaryValues =
						_LocalSprintsById.Values.Where(s => !elementMappingsByAquaId.ContainsKey(s.Id)).Where(s=>!s.InRecycleBin).GroupBy(s=>s.Name).Select(g=>g.OrderByDescending(s=>s.Active).First())
							.Select(s => new AquaDictionaryValue(s)).ToList();

				}
				else
				{
					//filter deleted fieldValues.
					currentDictionaryValues = FieldValueHelper.GetFieldValueSetForObjectTypeAndPropertyName(_AquaProjectTemplate,
						_LocalObjectType, _fieldMapping.AquaItemFieldProperty).FieldValues.Where(
							fv => !elementMappingsByAquaId.ContainsKey(fv.Id))
							.Where(fv => !fv.Deleted)
							.OrderBy(fv => fv.Id)
							.Select(fv => new AquaDictionaryValue(fv)).ToList();
				}
				// Only unmapped aqua values are candidates. A Jira name that matches only an aqua
				// value already mapped to another Jira id is therefore treated as new.
				var names = currentDictionaryValues.Select(s => s.Name).ToList();
				string matchingName;
			
				if (MappingHelper.FindBestMatchInList(_jiraEntry.GetNameOrValue(), names,
					out matchingName))
				{
					return false;
				}
			}
			else if (_fieldMapping.DictionaryItemMappings.JiraDictionaryElementMappings.FirstOrDefault((e) => e.JiraFieldValueId == "-1")!=null)
			{
				return false;
			}
			
			return true;
		}


		/// <summary>
		/// A null entry sends the issue to the backlog; otherwise the entry's id is used as the
		/// target sprint.
		/// </summary>
		public void UpdateSprintInJira(string _issueId, JiraGenericDictionaryEntry _value)
		{
			JiraGenericDictionaryEntry sprintEntry = _value;
			if (sprintEntry == null)
			{
				_RestClient.MoveJiraIssueToBacklog(_issueId);
			}
			else
			{
				_RestClient.MoveJiraIssueToSprint(sprintEntry.id, _issueId);
			}
		}


		Dictionary<string, JiraComment> GetCommentsFromJiraFields(Dictionary<string, object> _jiraFields)
		{
			// Comments are keyed by their id; Dictionary.Add throws if the comment field holds the
			// same id twice.
			Dictionary<string, JiraComment> dict = new Dictionary<string, JiraComment>();
			if (_jiraFields != null && _jiraFields.ContainsKey("comment"))
			{
				var comments = JiraComment.FromCommentField(_jiraFields["comment"]);
				if (comments != null)
				{
					foreach (var comment in comments)
					{
						dict.Add(comment.id, comment);
					}
				}

			}
			return dict;
		}

		/// <summary>
		/// Never returns null, so callers can iterate the result directly.
		/// </summary>
		List<JiraAttachment> GetAttachmentsFromJiraFields(Dictionary<string, object> _jiraFields)
		{
			if (_jiraFields != null && _jiraFields.ContainsKey("attachment"))
			{
				var attachments = JiraAttachment.FromJsonArray(_jiraFields["attachment"]);
				if (attachments != null)
				{
					return attachments;
				}
			}
			return new List<JiraAttachment>();
		}

		string GetDescriptionFromJiraFields(Dictionary<string, object> _jiraFields)
		{
			string value = null;
			if (_jiraFields != null && _jiraFields.ContainsKey("description"))
			{
				// A description that is not a plain string, for example a structured document,
				// yields null.
				value = _jiraFields["description"] as string;
			}
			return value;
		}

		JiraGenericDictionaryEntry GetSprintFromJiraFields(Dictionary<string, object> _jiraFields)
		{
			// The current "sprint" field wins. Without it, the closed sprint with the latest
			// completeDate is used.
			if (_jiraFields != null && _jiraFields.ContainsKey("sprint"))
			{
				return JiraGenericDictionaryEntry.FromJson(_jiraFields["sprint"]);
			}
			else
			{
				if (_jiraFields != null && _jiraFields.ContainsKey("closedSprints"))
				{
					RestSharp.JsonArray sprints = _jiraFields["closedSprints"] as RestSharp.JsonArray;
					if (sprints != null)
					{
						// A missing, empty or unparsable date sorts as DateTime.MinValue. Because
						// OrderByDescending is stable, if no sprint has a valid date, the first
						// one in the array is chosen.
						var latest = sprints.OfType<Dictionary<string,object>>().OrderByDescending(
							cs =>
							{
								if (!cs.ContainsKey("completeDate"))
								{
									return DateTime.MinValue;
								}
								string dt = cs["completeDate"] as string;
								if (string.IsNullOrEmpty(dt))
								{
									return DateTime.MinValue;
								}
								DateTime result = DateTime.MinValue;
								if (DateTime.TryParse(dt, out result))
								{
									return result;
								}
								return DateTime.MinValue;
							}
							).FirstOrDefault();

						if (latest != null)
						{
							return JiraGenericDictionaryEntry.FromJson(latest);
						}
					}
				}
			}
			return null;
		}
	}
}
