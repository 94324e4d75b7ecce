/*
 * Compares two database process elements and returns history entries for what changed. Only the
 * query text is checked, so an unchanged query yields an empty list.
 */
using System.Collections.Generic;
using aqua.Dto.ProcessEngine;
using aqua.Dto.History;
using aqua.Dto.History.Elements;
using aqua.Dto.ProcessEngine.Database;

namespace aqua.BusinessLogic.ProcessEngine.Database
{
	public class DatabaseProcessElementHistoryGenerator: IProcessElementHistoryGenerator
	{
		public List<HistoryEntryElement> GenerateHistory(ProcessElement _oldPe, ProcessElement _newPe,
			int? _scriptIdBefore = null, int? _scriptIdAfter = null)
		{
			DatabaseProcessElement oldPE = _oldPe as DatabaseProcessElement;
			DatabaseProcessElement newPE = _newPe as DatabaseProcessElement;

			List<HistoryEntryElement> historyList = new List<HistoryEntryElement>();

			// Both arguments must be DatabaseProcessElement instances, since the as casts give
			// null for any other type.
			if (oldPE.Query != newPE.Query)
			{
				HistoryScriptFileChanged script = new HistoryScriptFileChanged();
				script.FileName = "";
				script.ValueBefore = oldPE.Query;
				script.ValueAfter = newPE.Query;

				historyList.Add(script);
			}

			return historyList;
		}
	}
}
