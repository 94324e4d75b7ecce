/*
 * Records a change in a SoapUI process element's main file content as one file-changed entry named
 * after the SoapUI file; no other properties are compared.
 */
using System.Collections.Generic;
using aqua.Dto.ProcessEngine.SoapUI;
using aqua.Dto.History.Elements;
using aqua.Dto.ProcessEngine;
using aqua.Dto.History;
using NHibernate;

namespace aqua.BusinessLogic.ProcessEngine.SoapUI
{
    public class SoapUIProcessElementHistoryGenerator : IProcessElementHistoryGenerator
    {
        public List<HistoryEntryElement> GenerateHistory(ProcessElement _oldPe, ProcessElement _newPe, int? _scriptIdBefore, int? _scriptIdAfter)
        {
            SoapUIProcessElement oldSp = _oldPe as SoapUIProcessElement;
            SoapUIProcessElement newSp = _newPe as SoapUIProcessElement;
            List<HistoryEntryElement> historyEntries = new List<HistoryEntryElement>();

            // The comparison only runs when NHibernate has loaded the new element's Files
            // collection; otherwise an empty list is returned.
            if (NHibernateUtil.IsInitialized(newSp.Files))
            {
                if (oldSp.MainFile.Content != newSp.MainFile.Content)
                {
                    HistoryScriptFileChanged histScriptChanged = new HistoryScriptFileChanged();
                    histScriptChanged.FileName = newSp.SoapUIFileName;
                    historyEntries.Add(histScriptChanged);
                }
            }

            return historyEntries;
        }
    }
}
