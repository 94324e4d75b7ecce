/*
 * Builds history entries for a Ranorex process element by comparing its script files before and
 * after an edit. The old and new script lists are matched by Id, which yields removed, added and
 * modified files. Removals and additions are each folded into one list-change entry under
 * "Scripts", and each modified file whose content differs gets its own script-file-changed entry.
 */
using System.Collections.Generic;
using aqua.Dto;
using aqua.Dto.ProcessEngine.Ranorex;
using aqua.Dto.History.Elements;
using aqua.Dto.ProcessEngine;
using aqua.BusinessLogic.ServerSide.Util;
using aqua.Dto.History;
using NHibernate;

namespace aqua.BusinessLogic.ProcessEngine.Ranorex
{
    public class RanorexProcessElementHistoryGenerator : IProcessElementHistoryGenerator
    {
        public List<HistoryEntryElement> GenerateHistory(ProcessElement _oldPe, ProcessElement _newPe, int? _scriptIdBefore, int? _scriptIdAfter)
        {
            RanorexProcessElement rpeOld = _oldPe as RanorexProcessElement;
            RanorexProcessElement rpeNew = _newPe as RanorexProcessElement;
            List<HistoryEntryElement> historyEntries = new List<HistoryEntryElement>();

            // The script comparison only runs when NHibernate has loaded the new element's Scripts
            // collection; otherwise an empty list is returned.
            if (NHibernateUtil.IsInitialized(rpeNew.Scripts))
            {
                // Script Files changed => what is new, removed or changed?
                using (Utils.ListComparer<RanorexScriptFile> figLC = new Utils.ListComparer<RanorexScriptFile>(rpeOld.Scripts, rpeNew.Scripts, _rsf => _rsf.Id))
                {
                    HistoryManagerHelper.ElementDescriptor<RanorexScriptFile> descriptor = new HistoryManagerHelper.ElementDescriptor<RanorexScriptFile>(_rsf => _rsf.Name);

                    // Removed files are recorded before added ones, so a deleted entry always
                    // precedes an added entry in the result.
                    HistoryListValuesChanged histListChanged = HistoryManagerHelper.CalculateHistoryListValuesChangedEntry<RanorexScriptFile>(figLC.RemovedElements, HistoryListValuesChangedType.Deleted, descriptor, "Scripts", _rsf => _rsf.Id.ToString());
                    if (histListChanged != null)
                    {
                        historyEntries.Add(histListChanged);
                    }
                    histListChanged = HistoryManagerHelper.CalculateHistoryListValuesChangedEntry<RanorexScriptFile>(figLC.AddedElements, HistoryListValuesChangedType.Added, descriptor, "Scripts", _rsf => _rsf.Id.ToString());
                    if (histListChanged != null)
                    {
                        historyEntries.Add(histListChanged);
                    }

                    foreach (KeyValuePair<RanorexScriptFile, RanorexScriptFile> entry in figLC.ModifiedElements)
                    {
                        RanorexScriptFile figOld = entry.Key;
                        RanorexScriptFile figNew = entry.Value;

                        // Only differing content produces an entry; a file whose name changed but
                        // whose content did not is not recorded here.
                        if (figOld.ContentAsString != figNew.ContentAsString)
                        {
                            HistoryScriptFileChanged histScriptChanged = new HistoryScriptFileChanged();
                            histScriptChanged.FileName = figNew.FileName;
                            historyEntries.Add(histScriptChanged);
                        }
                    }
                }
            }
            
            return historyEntries;
        }
    }
}
