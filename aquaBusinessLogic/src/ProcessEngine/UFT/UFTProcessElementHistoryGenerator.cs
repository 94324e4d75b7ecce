/*
 * Records edits to a UFT process element as history entries. Each of ScriptName, LocalSvnPath and
 * Description whose value differs gets a property-changed entry holding the old and new value. The
 * attached-file entries added by the base generator follow them.
 */
using System.Collections.Generic;
using aqua.Dto.ProcessEngine;
using aqua.Dto.History.Elements;
using aqua.Dto.ProcessEngine.UFT;
using aqua.Dto.History;

namespace aqua.BusinessLogic.ProcessEngine.UFT
{
    public class UFTProcessElementHistoryGenerator : BaseProcessElementHistoryGenerator
    {
        public override List<HistoryEntryElement> GenerateHistory(ProcessElement _oldPe, ProcessElement _newPe, int? _scriptIdBefore, int? _scriptIdAfter)
        {
            UFTProcessElement ue = _oldPe as UFTProcessElement;
            UFTProcessElement newUe = _newPe as UFTProcessElement;

            List<HistoryEntryElement> historyEntries = new List<HistoryEntryElement>();
            // Entries are added in a fixed order: ScriptName, LocalSvnPath, Description, then
            // attachments. An unchanged property adds nothing, so an edit with no differences
            // yields only what the attachment routine adds.
            if (ue.ScriptName != newUe.ScriptName)
            {
                HistoryPropertyChanged histPropChanged = new HistoryPropertyChanged();
                histPropChanged.AttributeName = "ScriptName";
                histPropChanged.ValueBefore = ue.ScriptName;
                histPropChanged.ValueAfter = newUe.ScriptName;

                historyEntries.Add(histPropChanged);
            }

            if (ue.LocalSvnPath != newUe.LocalSvnPath)
            {
                HistoryPropertyChanged histPropChanged = new HistoryPropertyChanged();
                histPropChanged.AttributeName = "LocalSvnPath";
                histPropChanged.ValueBefore = ue.LocalSvnPath;
                histPropChanged.ValueAfter = newUe.LocalSvnPath;

                historyEntries.Add(histPropChanged);
            }

            if (ue.Description != newUe.Description)
            {
                HistoryPropertyChanged histPropChanged = new HistoryPropertyChanged();
                histPropChanged.AttributeName = "Description";
                histPropChanged.ValueBefore = ue.Description;
                histPropChanged.ValueAfter = newUe.Description;

                historyEntries.Add(histPropChanged);
            }

            // generating history of the attached files
            GenerateHistoryAttachedFiles(ue, newUe, historyEntries);

            return historyEntries;
        }
    }
}
