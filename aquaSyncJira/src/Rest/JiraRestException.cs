/*
 * An exception whose Message is built on each read from a stored text, followed by any Jira error
 * messages, each on its own new line.
 */
using System;
using System.Collections.Generic;

namespace aqua.SyncJira.Rest
{
	public class JiraRestException : Exception
	{
		#region Fields

		private string _Text;
		/// <summary>
		/// Starts empty, so the parameterless and text-only constructors give a Message with
		/// nothing appended.
		/// </summary>
		private List<string> _JiraErrorMessages = new List<string>();

		#endregion Fields

		#region Constructors

		public JiraRestException()
		{
		}

		#region Constructor - JiraRestException(string _text)

		/// <summary>
		/// Create new exception.
		/// </summary>
		/// <param name="_text"></param>
		public JiraRestException(string _text)
		{
			this._Text = _text;
		}

		#endregion Constructor - JiraRestException(string _text)

		#region Constructor - JiraRestException(string _text, List<string> _jiraErrorMessage)

		/// <summary>
		/// Create new exception.
		/// </summary>
		/// <param name="_text"></param>
		/// <param name="_jiraErrorMessage"></param>
		public JiraRestException(string _text, List<string> _jiraErrorMessage)
			: this(_text)
		{
			// Keeps the caller's list object, so later changes to that list show up in Message. A
			// null list is allowed.
			this._JiraErrorMessages = _jiraErrorMessage;
		}

		#endregion Constructor - JiraRestException(string _text, List<string> _jiraErrorMessage)

		#endregion Constructors

		public List<String> JiraErrorMessages
		{
			get
			{
				return this._JiraErrorMessages;
			}
			set
			{
				this._JiraErrorMessages = value;
			}
		}

		#region Methods

		/// <summary>
		/// Get message text (for the exception message).
		/// </summary>
		public override String Message
		{
			get
			{
				// A null text gives an empty builder. For the text "Failed" and the messages A and
				// B, the result is "Failed", A and B on three lines, joined by the platform
				// newline.
				var _sb = new System.Text.StringBuilder(_Text);
				if (_JiraErrorMessages != null)
				{
					foreach (String _curr in _JiraErrorMessages)
					{
						_sb.Append(Environment.NewLine);
						_sb.Append(_curr);
					}
				}

				return _sb.ToString();
			}
		}

		#endregion Methods
	}
}
