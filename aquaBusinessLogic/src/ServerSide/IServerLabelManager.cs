/*
 * Lists a project's labels for an object type mask, optionally narrowed by filter ids, which
 * default to null.
 */
using System.Collections.Generic;
using aqua.Dto;
using aqua.Dto.Label;

namespace aqua.BusinessLogic.ServerSide
{
	public interface IServerLabelManager
	{
		IList<Label> GetLabelList(int projectId, ObjectTypeMask typeMask, IEnumerable<int> filterIds = null);
	}
}
