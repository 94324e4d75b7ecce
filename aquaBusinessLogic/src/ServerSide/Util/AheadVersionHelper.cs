using System.Collections.Generic;

using aqua.Utils;
using aqua.Dto;


namespace aqua.BusinessLogic.ServerSide.Util
{
	/// <summary>
	/// Copies a List into a new IList so only basic types pass the remoting interface.
	/// </summary>
	public class AheadVersionHelper
	{
		/// <summary>
		/// This method ensures that basic types can be passed through the remoting interface.
		/// </summary>
		public static IList<string> CreateIListFromGivenList(List<string> _versions)
		{
			IList<string> _return = new List<string>();
			foreach (string tmpString in _versions)
			{
				_return.Add(tmpString);
			}
			return _return;
		}
	}
}
