/*
 * Builds history entries for an edit of a JMeter process element by comparing old and new
 * versions. The JMX file, AggregationPeriod and NumberOfInstances are compared directly. Data
 * files are then matched by Id to report removals, additions and changed content. Entries go into
 * one list in that order, and the list is empty when nothing differs.
 */
using System.Collections.Generic;
using aqua.Dto.ProcessEngine;
using aqua.Dto.History;
using aqua.Dto.History.Elements;
using aqua.Dto.ProcessEngine.JMeter;
using aqua.Utils;
using aqua.BusinessLogic.ServerSide.Util;
using NHibernate;

namespace aqua.BusinessLogic.ProcessEngine.JMeter
{
	public class JMeterProcessElementHistoryGenerator: IProcessElementHistoryGenerator
	{
		public List<HistoryEntryElement> GenerateHistory(ProcessElement _oldPe, ProcessElement _newPe,
			int? _scriptIdBefore = null, int? _scriptIdAfter = null)
		{
			JMeterProcessElement oldPe = _oldPe as JMeterProcessElement;
			JMeterProcessElement newPe = _newPe as JMeterProcessElement;

			List<HistoryEntryElement> historyList = new List<HistoryEntryElement>();

			if (oldPe.JMXFile != newPe.JMXFile)
			{
				HistoryScriptFileChanged script = new HistoryScriptFileChanged();
				// A changed JMX file is recorded by the new file name only, without before and
				// after values.
				script.FileName = newPe.JMXFileName;

				historyList.Add(script);
			}	

			if (oldPe.AggregationPeriod != newPe.AggregationPeriod)
			{
				HistoryPropertyChanged hpc = new HistoryPropertyChanged();
				hpc.AttributeName = "AggregationPeriod";
				hpc.ValueBefore = oldPe.AggregationPeriod.ToString();
				hpc.ValueAfter = newPe.AggregationPeriod.ToString();
				historyList.Add(hpc);
			}

			if (oldPe.NumberOfInstances != newPe.NumberOfInstances)
			{
				HistoryPropertyChanged hpc = new HistoryPropertyChanged();
				hpc.AttributeName = "NumberOfInstances";
				hpc.ValueBefore = oldPe.NumberOfInstances.ToString();
				hpc.ValueAfter = newPe.NumberOfInstances.ToString();
				historyList.Add(hpc);
			}

			/* DataFiles */
			if (NHibernateUtil.IsInitialized(newPe.DataFiles))
			{
				// Files are paired by Id. For example, old {1, 2} and new {2, 3} give 1 as
				// removed, 3 as added, and Id 2 matched across both lists.
				using (ListComparer<JMeterDataFile> comparer = new ListComparer<JMeterDataFile>(oldPe.DataFiles, newPe.DataFiles, new ListComparer<JMeterDataFile>.Identity(_sf => _sf.Id)))
				{
					HistoryManagerHelper.ElementDescriptor<JMeterDataFile> descr = new HistoryManagerHelper.ElementDescriptor<JMeterDataFile>(_df => 
					{ 
						return _df.Name; 
					});
					HistoryManagerHelper.ElementIdentifier<JMeterDataFile> idfy = new HistoryManagerHelper.ElementIdentifier<JMeterDataFile>(_df => 
					{ 
						return _df.Id.ToString(); 
					});

					HistoryListValuesChanged hlvc = null;
					
					// The helper can return null, and only non-null entries are added.
					hlvc = HistoryManagerHelper.CalculateHistoryListValuesChangedEntry(comparer.RemovedElements, aqua.Dto.HistoryListValuesChangedType.DataFileRemoved, descr, "DataFiles");
					if (hlvc != null)
					{
						historyList.Add(hlvc);
					}
					
					hlvc = HistoryManagerHelper.CalculateHistoryListValuesChangedEntry(comparer.AddedElements, aqua.Dto.HistoryListValuesChangedType.DataFileAdded, descr, "DataFiles");
					if (hlvc != null)
					{
						historyList.Add(hlvc);
					}

					foreach (KeyValuePair<JMeterDataFile, JMeterDataFile> kvp in comparer.ModifiedElements)
					{
						JMeterDataFile varBefore = kvp.Key;
						JMeterDataFile varAfter = kvp.Value;

						// A matched file whose Data differs is logged as a script file change
						// under its new name.
						if (varBefore.Data != varAfter.Data)
						{
							HistoryScriptFileChanged script = new HistoryScriptFileChanged();
							script.FileName = varAfter.Name;

							historyList.Add(script);
						}
					}
				}
			}
			
			return historyList;
		}
	}
}
