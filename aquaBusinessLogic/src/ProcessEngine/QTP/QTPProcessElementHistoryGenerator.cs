/*
 * Builds history entries for an edit of a QTP process element. ScriptName, LocalSvnPath and
 * Description are compared as strings, and each difference produces a property-changed entry with
 * before and after values. The base class then appends attached-file changes to the same list.
 */
using System.Collections.Generic;
using aqua.Dto.ProcessEngine;
using aqua.Dto.History;
using aqua.Dto.History.Elements;
using aqua.Dto.ProcessEngine.QTP;

namespace aqua.BusinessLogic.ProcessEngine.QTP
{
	public class QTPProcessElementHistoryGenerator: BaseProcessElementHistoryGenerator
	{
		public override List<HistoryEntryElement> GenerateHistory(ProcessElement _oldPe, ProcessElement _newPe,
		                                                          int? _scriptIdBefore = null, int? _scriptIdAfter = null)
		{
			// Both arguments must be QTPProcessElement instances, since the as casts give null for
			// any other type.
			QTPProcessElement oldPE = _oldPe as QTPProcessElement;
			QTPProcessElement newPE = _newPe as QTPProcessElement;

			List<HistoryEntryElement> historyList = new List<HistoryEntryElement>();

			if (oldPE.ScriptName != newPE.ScriptName)
			{
				HistoryPropertyChanged hpc = new HistoryPropertyChanged();
				hpc.AttributeName = "ScriptName";
				hpc.ValueBefore = oldPE.ScriptName;
				hpc.ValueAfter = newPE.ScriptName;
				historyList.Add(hpc);
			}

			if (oldPE.LocalSvnPath != newPE.LocalSvnPath)
			{
				HistoryPropertyChanged hpc = new HistoryPropertyChanged();
				hpc.AttributeName = "LocalSvnPath";
				hpc.ValueBefore = oldPE.LocalSvnPath;
				hpc.ValueAfter = newPE.LocalSvnPath;
				historyList.Add(hpc);
			}

            if (oldPE.Description != newPE.Description)
            {
                HistoryPropertyChanged hpc = new HistoryPropertyChanged();
                hpc.AttributeName = "Description";
                hpc.ValueBefore = oldPE.Description;
                hpc.ValueAfter = newPE.Description;
                historyList.Add(hpc);
            }

            // Runs last, so attached-file entries follow the property entries in the returned
            // list.
            GenerateHistoryAttachedFiles(oldPE, newPE, historyList);

            return historyList;
		}
	}
}
