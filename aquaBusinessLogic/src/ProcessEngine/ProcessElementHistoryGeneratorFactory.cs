/*
 * Picks the history generator that matches the concrete type of a process element and returns a
 * new instance on each call. A null element gives null rather than an exception. An element of any
 * type not listed here throws NotImplementedException.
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

namespace aqua.BusinessLogic.ProcessEngine
{
  /// <summary>
  /// Process Element History Generator Factory
  /// </summary>
  public class ProcessElementHistoryGeneratorFactory
  {
    /// <summary>
    /// Create History Generator
    /// </summary>
    public IProcessElementHistoryGenerator CreateGenerator(ProcessElement _pe)
    {
      if (_pe == null)
      {
        // Callers must check for null, because a missing element produces no generator instead of
        // an error.
        return null;
      }

      // The type checks run in order and the first match wins, so a type that derives from more
      // than one listed class gets the generator of the earlier branch.
      if (_pe is JMeterProcessElement)
      {
        return new JMeterProcessElementHistoryGenerator();
      }
      else if (_pe is RanorexProcessElement)
      {
        return new RanorexProcessElementHistoryGenerator();
      }
      else if (_pe is SoapUIProcessElement)
      {
        return new SoapUIProcessElementHistoryGenerator();
      }
      else if (_pe is DatabaseProcessElement)
      {
        return new DatabaseProcessElementHistoryGenerator();
      }
      else if (_pe is QTPProcessElement)
      {
        return new QTPProcessElementHistoryGenerator();
      }
      else if (_pe is UFTProcessElement)
      {
        return new UFTProcessElementHistoryGenerator();
      }
      else if (_pe is ShellProcessElement)
      {
        return new ShellProcessElementHistoryGenerator();
      }
      else if (_pe is SimpleProcessBuildingBlock)
      {
        // Building blocks get a generator here just like the script element types.
        return new SimpleProcessBuildingBlockHistoryGenerator();
      }
      else
      {
        // The message includes the element's ToString text, which helps identify the unsupported
        // type.
        throw new NotImplementedException("Cannot create history generator for " + _pe);
      }
    }
  }
}
