/*
 * Records the history of a shell process element edit by comparing the inline script and the
 * description of the old and new versions, then appending attachment changes through the base
 * generator's shared routine.
 */
using System.Collections.Generic;
using aqua.Dto.ProcessEngine.Shell;
using aqua.Dto.History.Elements;
using aqua.Dto.ProcessEngine;
using aqua.Dto.History;

namespace aqua.BusinessLogic.ProcessEngine.Shell
{
    public class ShellProcessElementHistoryGenerator : BaseProcessElementHistoryGenerator
    {
        public override List<HistoryEntryElement> GenerateHistory(ProcessElement _oldPe, ProcessElement _newPe, int? _scriptIdBefore, int? _scriptIdAfter)
        {
            ShellProcessElement oldSpe = _oldPe as ShellProcessElement;
            ShellProcessElement newSpe = _newPe as ShellProcessElement;
            List<HistoryEntryElement> historyEntries = new List<HistoryEntryElement>();

            if (oldSpe.ScriptContent != newSpe.ScriptContent)
            {
                HistoryScriptFileChanged histScriptChanged = new HistoryScriptFileChanged();
                // The inline script has no file name of its own, so an empty name is stored and
                // the full old and new script text go into the entry instead.
                histScriptChanged.FileName = "";
                histScriptChanged.ValueBefore = oldSpe.ScriptContent;
                histScriptChanged.ValueAfter = newSpe.ScriptContent;
                historyEntries.Add(histScriptChanged);
            }

            if (oldSpe.Description != newSpe.Description)
            {
                HistoryPropertyChanged histPropChanged = new HistoryPropertyChanged();
                histPropChanged.AttributeName = "Description";
                histPropChanged.ValueBefore = oldSpe.Description;
                histPropChanged.ValueAfter = newSpe.Description;

                historyEntries.Add(histPropChanged);
            }

            // Attached-file entries are appended after the script and description entries, so they
            // come last in the returned list.
            GenerateHistoryAttachedFiles(oldSpe, newSpe, historyEntries);

            return historyEntries;
        }
    }
}
