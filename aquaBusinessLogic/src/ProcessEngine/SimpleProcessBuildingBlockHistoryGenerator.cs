using System.Collections.Generic;
using aqua.Dto.ProcessEngine;
using aqua.Dto.History;
using aqua.Dto.History.Elements;
using aqua.DataAccess;

namespace aqua.BusinessLogic.ProcessEngine
{
    /// <summary>
    /// Building block wrapping one concrete process element. History comes from the wrapped
    /// element's own generator, except when the wrapped element is cleared, newly set or swapped
    /// for another.
    /// </summary>
    public class SimpleProcessBuildingBlockHistoryGenerator : IProcessElementHistoryGenerator
    {
        public SimpleProcessBuildingBlockHistoryGenerator()
        {
        }

        public List<HistoryEntryElement> GenerateHistory(ProcessElement _oldPe, ProcessElement _newPe, int? _scriptIdBefore, int? _scriptIdAfter)
        {
            SimpleProcessBuildingBlock newSpbb = _newPe as SimpleProcessBuildingBlock;
            SimpleProcessBuildingBlock oldSpbb = _oldPe as SimpleProcessBuildingBlock;

            if (newSpbb == null || newSpbb.ProcessElement == null)
            {
                // overwrite the generator which would be used to generate the history of this empty occurrence (would just be an DefaultProcessElementHistoryGenerator)
                if (_oldPe == null || oldSpbb == null || oldSpbb.ProcessElement == null)
                {
                    // if the old process element was null (this is a new Building block) then return null as we do not overwrite script history and did not have a building block before anyway
                    return null;
                }

                // if the new SPBB is null (this SPBB was set to empty) while the old one was not then history must be created.
                // otherwise it would just return null (to not overwrite the script/BB history)
                List<HistoryEntryElement> historyEntries = new List<HistoryEntryElement>();
                HistoryScriptChanged histScr = new HistoryScriptChanged();
                histScr.EventType = HistoryScriptChangedEvent.Removed;
                historyEntries.Add(histScr);
                return historyEntries;
            }

            // this sets the generator for this kind building block dependent on the ProcessElementType of our new building block
            ProcessElementHistoryGeneratorFactory generatorFactory = new ProcessElementHistoryGeneratorFactory();
            // The generator is chosen from the new wrapped element's type. It is used only when
            // old and new wrap an element with the same Id.
            IProcessElementHistoryGenerator generator = generatorFactory.CreateGenerator(newSpbb.ProcessElement);

            if (_oldPe == null || oldSpbb == null || oldSpbb.ProcessElement == null)
            {
                List<HistoryEntryElement> historyEntries = new List<HistoryEntryElement>();
                HistoryScriptChanged histScr = new HistoryScriptChanged();
                histScr.EventType = HistoryScriptChangedEvent.New;

                // A script id of 0 is treated like no script, so ScriptFromLibraryName stays
                // unset.
                if (_scriptIdAfter != null && _scriptIdAfter.Value != 0)
                {
                    Script scriptAfter = ScriptDataManager.GetScriptById(_scriptIdAfter.Value);
                    histScr.ScriptFromLibraryName = scriptAfter.FullName;
                }

                // Technology always comes from the new wrapped element, because there is no old
                // one to take it from.
                histScr.Technology = newSpbb.ProcessElement.GetJobType();

                historyEntries.Add(histScr);
                return historyEntries;
                // we create a new script history entry in order to state that the new script is now extended with the generic stuff
            }
            
            // A different wrapped element is never diffed property by property. It is recorded as
            // a Removed entry followed by a New entry, in that order.
            if (newSpbb.ProcessElement.Id != oldSpbb.ProcessElement.Id)
            {
                List<HistoryEntryElement> historyEntries = new List<HistoryEntryElement>();
                HistoryScriptChanged histScr = new HistoryScriptChanged();
                histScr.EventType = HistoryScriptChangedEvent.Removed;
                historyEntries.Add(histScr);

                histScr = new HistoryScriptChanged();
                histScr.EventType = HistoryScriptChangedEvent.New;

                if (_scriptIdAfter != null && _scriptIdAfter.Value != 0)
                {
                    Script scriptAfter = ScriptDataManager.GetScriptById(_scriptIdAfter.Value);
                    histScr.ScriptFromLibraryName = scriptAfter.FullName;
                }

                histScr.Technology = newSpbb.ProcessElement.GetJobType();
                historyEntries.Add(histScr);

                return historyEntries;
            }

            // now generate history for special element
            return generator.GenerateHistory(oldSpbb.ProcessElement, newSpbb.ProcessElement, _scriptIdBefore, _scriptIdAfter);
        }
    }
}
