using System;
using System.Collections.Generic;
using System.Linq;
using aqua.Dto.ProcessEngine.Ranorex;
using aqua.Dto.TestScenarios;

namespace aqua.ProcessEngine.Ranorex
{
    /// <summary>
    /// One Ranorex run sent to an agent: the process elements to execute (one per test step, in order), the utility
    /// elements they use, and the variable values of the run.
    /// </summary>
    [Serializable]
    public class RanorexTask
    {
        /// <summary>
        /// A process element in the task, with the execution it reports to and the test step it belongs to.
        /// </summary>
        [Serializable]
        public class ProcessElementWrapper
        {
            public RanorexProcessElement ProcessElement { get; set; }

            /// <summary>
            /// Id of the process element execution that receives the result (0 for utility elements).
            /// </summary>
            public int ProcessElementExecutionId { get; set; }

            /// <summary>
            /// True if the element is run; false if it only provides code to others.
            /// </summary>
            public bool Execute { get; set; }

            public string StepName { get; set; }

            public int StepIndex { get; set; }
        }

        private readonly List<ProcessElementWrapper> _processElements = new List<ProcessElementWrapper>();
        private readonly List<ProcessElementWrapper> _utilityElements = new List<ProcessElementWrapper>();

        public List<VariableValue> VariableValues { get; set; } = new List<VariableValue>();

        /// <summary>
        /// The elements of the test steps, in execution order.
        /// </summary>
        public IList<ProcessElementWrapper> ProcessElements
        {
            get { return _processElements; }
        }

        /// <summary>
        /// The step elements followed by the utility elements (each element once).
        /// </summary>
        public IList<ProcessElementWrapper> AllProcessElements
        {
            get { return _processElements.Concat(_utilityElements).ToList(); }
        }

        /// <summary>
        /// Adds the element of a test step.
        /// </summary>
        public void Add(RanorexProcessElement _processElement, int _processElementExecutionId, bool _execute, string _stepName, int _stepIndex)
        {
            _processElements.Add(new ProcessElementWrapper
            {
                ProcessElement = _processElement,
                ProcessElementExecutionId = _processElementExecutionId,
                Execute = _execute,
                StepName = _stepName,
                StepIndex = _stepIndex
            });
        }

        /// <summary>
        /// Adds a utility element (once, even if several steps use it).
        /// </summary>
        public void AddUtility(RanorexProcessElement _processElement, bool _execute)
        {
            if (_processElement == null || AllProcessElements.Any(w => w.ProcessElement.Id == _processElement.Id))
                return;
            _utilityElements.Add(new ProcessElementWrapper { ProcessElement = _processElement, Execute = _execute });
        }

        /// <summary>
        /// The element a file of the generated project belongs to: the one whose script directory holds the path,
        /// or that already has a script file with that path; null if none.
        /// </summary>
        public RanorexProcessElement GetProcessElementForPath(string _path)
        {
            if (string.IsNullOrEmpty(_path))
                return null;
            string path = _path.Replace('/', '\\').TrimStart('.', '\\');
            foreach (ProcessElementWrapper wrapper in AllProcessElements)
            {
                string dir = wrapper.ProcessElement.GetScriptDir() + "\\";
                if (path.StartsWith(dir, StringComparison.OrdinalIgnoreCase) || wrapper.ProcessElement.GetRanorexScriptFile(_path) != null)
                    return wrapper.ProcessElement;
            }
            return null;
        }
    }
}
