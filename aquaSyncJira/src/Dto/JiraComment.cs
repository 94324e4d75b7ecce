using RestSharp;
using System;
using System.Collections.Generic;

namespace aqua.SyncJira.Dto
{
	/// <summary>
	/// A comment on an issue, with both the creating and the last-updating user.
	/// </summary>
	public class JiraComment
	{
		public string id { get; set; }
		public JiraUser author { get; set; }
		public string body { get; set; }
		public JiraUser updateAuthor { get; set; }
		public string updated { get; set; }
		public string created { get; set; }

		/// <summary>
		/// Returns null for non-object input. Every key except "created" is checked before it is
		/// read.
		/// </summary>
		public static JiraComment FromJson(Object _json)
		{
			Dictionary<String, Object> jObject = _json as Dictionary<String, Object>;
			if (jObject != null)
			{
				JiraComment _result = new JiraComment();
				if (jObject.ContainsKey("id"))
					_result.id = jObject["id"] as string;

				if (jObject.ContainsKey("author"))
					_result.author = JiraUser.FromJson(jObject["author"]);

				if (jObject.ContainsKey("updateAuthor"))
					_result.updateAuthor = JiraUser.FromJson(jObject["updateAuthor"]);

				if (jObject.ContainsKey("body"))
					_result.body = jObject["body"] as string;

				// Unlike the other keys, this indexer throws KeyNotFoundException when "created"
				// is absent.
				_result.created = jObject["created"] as string;
				if (jObject.ContainsKey("updated"))
					_result.updated = jObject["updated"] as string;

				return _result;
			}
			return null;
		}

		/// <summary>
		/// Never returns null. Elements that are not objects are dropped.
		/// </summary>
		public static List<JiraComment> FromJsonArray(Object _jsonArray)
		{
			List<JiraComment> _result = new List<JiraComment>();
			JsonArray _array = _jsonArray as JsonArray;
			if (_array != null)
			{
				foreach (Object currentObject in _array)
				{
					JiraComment _tmp = FromJson(currentObject);
					if (_tmp != null)
						_result.Add(_tmp);
				}
			}
			return _result;
		}

		/// <summary>
		/// Unwraps the comment field, whose list sits under "comments". Returns null, not
		/// an empty list, when that key or the object itself is missing.
		/// </summary>
		public static List<JiraComment> FromCommentField(Object _json)
		{
			Dictionary<String, Object> jObject = _json as Dictionary<String, Object>;
			if (jObject != null && jObject.ContainsKey("comments"))
			{
				return FromJsonArray(jObject["comments"]);
			}
			return null;
		}
	}
}
