/*
 * Error body with two shapes: general messages in errorMessages and keyed messages in errors.
 * Either one may be left null.
 */
using RestSharp.Deserializers;
using System.Collections.Generic;

namespace aqua.SyncJira.Dto
{
	public class JiraErrorMessage
	{
		private List<string> _ErrorMessages;
		private Dictionary<string, string> _Errors;

		public List<string> errorMessages
		{
			get
			{
				return _ErrorMessages;
			}
			set
			{
				_ErrorMessages = value;
			}
		}

		public Dictionary<string, string> errors
		{
			get
			{
				return _Errors;
			}
			set
			{
				_Errors = value;
			}
		}
	}
}
