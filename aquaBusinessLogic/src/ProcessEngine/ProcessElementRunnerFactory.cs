/*
 * Builds the runner for a process element, or for a list of them, by testing the concrete type and
 * wrapping the element in the matching runner. A list with one item is unwrapped first, so it gets
 * the same runner as the bare element. Longer lists are supported only when their first item is a
 * Ranorex element or a SimpleProcessBuildingBlock, and every item is then cast to that type. Null,
 * empty lists and all other inputs throw NotImplementedException.
 */
using aqua.BusinessLogic.ProcessEngine.Database;
using aqua.BusinessLogic.ProcessEngine.JMeter;
using aqua.BusinessLogic.ProcessEngine.QTP;
using aqua.BusinessLogic.ProcessEngine.Ranorex;
using aqua.BusinessLogic.ProcessEngine.Shell;
using aqua.BusinessLogic.ProcessEngine.SoapUI;
using aqua.BusinessLogic.ProcessEngine.UFT;
using aqua.Dto.ProcessEngine;
using aqua.Dto.ProcessEngine.Database;
using aqua.Dto.ProcessEngine.JMeter;
using aqua.Dto.ProcessEngine.QTP;
using aqua.Dto.ProcessEngine.Ranorex;
using aqua.Dto.ProcessEngine.Shell;
using aqua.Dto.ProcessEngine.SoapUI;
using aqua.Dto.ProcessEngine.UFT;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace aqua.BusinessLogic.ProcessEngine
{
  /// <summary>
  /// Process Element Runner Factory
  /// </summary>
  public class ProcessElementRunnerFactory
  {
    /// <summary>
    /// Creates Runner
    /// </summary>
    public IProcessElementRunner CreateRunner(Object _pe)
    {
      //Workaround if process element is in a list
      if (_pe is IList && (_pe as IList).Count == 1)
      {
        // For example, a list holding one RanorexProcessElement becomes that element and gets the
        // single-element Ranorex runner, not the list runner.
        _pe = (_pe as IList)[0];
      }

      if (_pe is JMeterProcessElement)
      {
        return new JMeterProcessElementRunner((JMeterProcessElement)_pe);
      }
      else if (_pe is RanorexProcessElement)
      {
        return new RanorexProcessElementRunner((RanorexProcessElement)_pe);
      }
      else if (_pe is SoapUIProcessElement)
      {
        return new SoapUIProcessElementRunner((SoapUIProcessElement)_pe);
      }
      else if (_pe is DatabaseProcessElement)
      {
        return new DatabaseProcessElementRunner((DatabaseProcessElement)_pe);
      }
      else if (_pe is QTPProcessElement)
      {
        return new QTPProcessElementRunner((QTPProcessElement)_pe);
      }
      else if (_pe is UFTProcessElement)
      {
        return new UFTProcessElementRunner((UFTProcessElement)_pe);
      }
      else if (_pe is ShellProcessElement)
      {
        return new ShellProcessElementRunner((ShellProcessElement)_pe);
      }
      else if (_pe is IList)
      {
        // Only lists with zero items or with two or more items reach this branch, because one-item
        // lists were already unwrapped.
        IList l = (_pe as IList);

        if (l.Count == 0)
        {
          throw new NotImplementedException("ProcessElement cannot be executed");
        }
        else if (l[0] is RanorexProcessElement)
        {
          // Only the first item's type is checked. The List constructor enumerates the Cast, so a
          // later item of another type throws InvalidCastException here.
          return new RanorexProcessElementRunner(new List<RanorexProcessElement>(l.Cast<RanorexProcessElement>()));
        }
        else if (l[0] is SimpleProcessBuildingBlock)
        {
          return new SimpleProcessBuildingBlockRunner(new List<SimpleProcessBuildingBlock>(l.Cast<SimpleProcessBuildingBlock>()));
        }
      }
      else if (_pe is SimpleProcessBuildingBlock)
      {
        // A bare building block goes to the single-element constructor of the same runner that
        // handles lists.
        return new SimpleProcessBuildingBlockRunner(_pe as SimpleProcessBuildingBlock);
      }

      // Reached by null, by unsupported element types and by lists whose first item is neither
      // Ranorex nor a building block.
      throw new NotImplementedException("ProcessElement cannot be executed");
    }
  }
}
