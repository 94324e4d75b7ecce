/*
 * Gives per-type history generators a shared helper for attachment changes. Subclasses implement
 * GenerateHistory, and GenerateHistoryAttachedFiles compares the old and new script file lists of
 * two elements. It appends up to two entries, one for removed and one for added files, to the
 * caller's list.
 */
using aqua.BusinessLogic.ServerSide.Util;
using aqua.Dto;
using aqua.Dto.History;
using aqua.Dto.History.Elements;
using aqua.Dto.ProcessEngine;
using aqua.Utils;
using System.Collections.Generic;

namespace aqua.BusinessLogic.ProcessEngine
{
  /// <summary>
  /// Base class for history generators of process elements.
  /// </summary>
  public abstract class BaseProcessElementHistoryGenerator : IProcessElementHistoryGenerator
  {
    /// <summary>
    /// generate Specific History for given ProcessElement specific types
    /// </summary>
    public abstract List<HistoryEntryElement> GenerateHistory(ProcessElement _oldPe, ProcessElement _newPe, int? _scriptIdBefore, int? _scriptIdAfter);

    /// <summary>
    /// generates History of base properties attached files
    /// </summary>
    protected void GenerateHistoryAttachedFiles(BaseProcessElementWithAttachedFiles _oldElem, BaseProcessElementWithAttachedFiles _newElem, List<HistoryEntryElement> _history)
    {
      // Files are matched by Id, so a file whose name changes but whose Id stays the same counts
      // as neither removed nor added.
      using (var comparer = new ListComparer<AttachedScriptFileInfo>(_oldElem.ScriptFiles, _newElem.ScriptFiles, _sf => _sf.Id))
      {
        // Both entries describe each file by its FileName.
        var scriptFileDescriptor = new HistoryManagerHelper.ElementDescriptor<AttachedScriptFileInfo>(_df => _df.FileName);

        var genericHLVE = HistoryManagerHelper.CalculateHistoryListValuesChangedEntry(comparer.RemovedElements, HistoryListValuesChangedType.AttachmentsRemoved, scriptFileDescriptor, "ScriptFiles");
        // A null result is skipped, so only real entries reach the history.
        if (genericHLVE != null)
        {
          _history.Add(genericHLVE);
        }

        // The added entry is built after the removed one, so when both exist the removed entry
        // comes first in the list.
        genericHLVE = HistoryManagerHelper.CalculateHistoryListValuesChangedEntry(comparer.AddedElements, HistoryListValuesChangedType.AttachmentsAdded, scriptFileDescriptor, "ScriptFiles");
        if (genericHLVE != null)
        {
          _history.Add(genericHLVE);
        }
      }
    }
  }
}
