/*
 * Builds history entries from a process element's old and new state and from the nullable script
 * ids before and after.
 */
using System.Collections.Generic;
using aqua.Dto.History;
using aqua.Dto.ProcessEngine;

namespace aqua.BusinessLogic.ProcessEngine
{
	public interface IProcessElementHistoryGenerator
	{
		List<HistoryEntryElement> GenerateHistory(ProcessElement _oldPe, ProcessElement _newPe, int? _scriptIdBefore, int? _scriptIdAfter);
	}
}
