/*
 * Generates the entry-point C# source for a Ranorex project: Runner.cs in edit mode,
 * ProjectExecutor.cs otherwise. WriteToPath fills a template with one indented step snippet per
 * executable process element. A step that has a name is preceded by data sheet assignments. The
 * template also receives log paths, the namespace and a license wait call. In execution mode it
 * also writes RanorexAquaReportLoggerAccess.cs. RanorexProject copies its license settings in
 * before calling WriteToPath and adds GetFileName's result as a Compile item.
 */
using aqua.ProcessEngine.Ranorex.Templates;
using aqua.Dto;
using aqua.Dto.TestScenarios;
using aqua.Utils;
using System.IO;
using System.Text;
using System;
using System.Collections.Generic;

namespace aqua.ProcessEngine.Ranorex {
    public class RanorexProjectExecutor {

        private RanorexTask _Task;
        private Boolean _EditMode;
        private String _Namespace;

        /// <summary>Obtain control over when the Ranorex license check is executed.
        /// When testing on timeouts, this will be executed prior to Ranorex running test assertions.
        /// The poll interval and timeout thus determine for how long testing should continue in case this fails.
        /// This is set to true by default.
        /// </summary>   
        public bool RanorexLicensePrecheck {
            get { return _RanorexLicensePrecheck; }
            set { _RanorexLicensePrecheck = value; }
        }
        /// <summary>Obtain control over polling interval of Ranorex license checks.
        /// This is done only when RanorexLicensePrecheck is enabled.
        /// </summary>
        public int RanorexLicensePollingIntervalMs {
            get { return _RanorexLicensePollingIntervalMs; }
            set { _RanorexLicensePollingIntervalMs = value; }
        }
        /// <summary>Obtain control over timeout of Ranorex license checks.
        /// This is done only when RanorexLicensePrecheck is enabled.
        /// </summary>
        public int RanorexLicenseTimeoutMs {
            get { return _RanorexLicenseTimeoutMs; }
            set { _RanorexLicenseTimeoutMs = value; }
        }
        /// <summary>
        /// Defaults: wait for a license in execution mode, polling every 200 ms for up to 3000 ms.
        /// </summary>
        bool _RanorexLicensePrecheck = true;
        int _RanorexLicensePollingIntervalMs = 200;
        int _RanorexLicenseTimeoutMs = 3000;

        public RanorexProjectExecutor(RanorexTask _task, bool _editMode, String _namespace) {
            _Task = _task;
            _EditMode = _editMode;
            _Namespace = _namespace;
        }

        /// <summary>
        /// The template must contain {StartMethod}; otherwise IndexOf returns -1 and the
        /// LastIndexOf call below throws.
        /// </summary>
        public void WriteToPath(String _path, String _logFileName, String _aquaLogDir) {
            String _projectExecutorTemplate = GetProjectTemplate();
            int _indexOfStartMethod = _projectExecutorTemplate.IndexOf("{StartMethod}");
            int _beginOfLineIndex = _projectExecutorTemplate.LastIndexOf('\n', _indexOfStartMethod);
            // The indentation equals the placeholder's column, e.g. "\n        {StartMethod}"
            // gives 8 spaces; with no earlier newline LastIndexOf gives -1 and the full index is
            // used.
            int _indentationAmount = _indexOfStartMethod - _beginOfLineIndex - 1;
            String _indentationString = "\r\n" + new String(' ', _indentationAmount);
            StringBuilder _sb = new StringBuilder();
            // Only executable elements of ProcessElements get a snippet, in the task's order.
            foreach (RanorexTask.ProcessElementWrapper _wrapper in _Task.ProcessElements) {
                RanorexProcessElement _elem = _wrapper.ProcessElement;
                String _switchCase = null;
                if (_elem.IsExecutable()) {
                    if (_switchCase == null) {
                        StringBuilder _sb1 = new StringBuilder();
                        String[] _lines = null;
                        if (_EditMode) {
                            _lines = RanorexTemplates.StepSnippetEdit.Split(new String[] { "\r\n" }, StringSplitOptions.None);
                        } else {
                            _lines = RanorexTemplates.StepSnippet.Split(new String[] { "\r\n" }, StringSplitOptions.None);
                        }
                        // Each snippet line starts with CRLF plus the indentation, so the first
                        // line begins on a fresh line after the placeholder.
                        foreach (String _l in _lines) {
                            _sb1.Append(_indentationString);
                            _sb1.Append(_l);
                        }
                        _switchCase = _sb1.ToString();
                    }
                    //add variable reporting
                    if (_wrapper.StepName != null) {
                        _sb.AppendLine(PrepareVariablesBlock(_Task.VariableValues, _wrapper.StepName, _wrapper.StepIndex));
                        // Backslashes are escaped before quotes so the added quote escapes are not
                        // doubled, e.g. a"b\c becomes a\"b\\c inside the generated literal.
                        _sb.AppendLine($"             ReportVariables(\"{_wrapper.StepName.Replace("\\", "\\\\").Replace("\"", "\\\"")}\");");
                    }

                    // Each snippet is tied to its element by id and script GUID.
                    _sb.Append(_switchCase.Replace("{ProcessElementId}", _elem.Id.ToString()).Replace("{ScriptGuid}", _elem.ScriptGuid));

                }
            }
            string ranorexLicensePrecheckCall = @"//RanorexLicensePreCheck disabled, it can be configured in agent config";
            if (!_EditMode && this._RanorexLicensePrecheck) {
                // The defaults give "ElementEngine.WaitForValidLicense(3000,200);", with the
                // timeout first and the interval second.
                ranorexLicensePrecheckCall = "ElementEngine.WaitForValidLicense(" + this._RanorexLicenseTimeoutMs + "," + this._RanorexLicensePollingIntervalMs + ");";
            }
            _projectExecutorTemplate = _projectExecutorTemplate.Replace("{Usings}", @"using Ranorex;");
            _projectExecutorTemplate = _projectExecutorTemplate.Replace("{AquaLogDir}", _aquaLogDir);
            _projectExecutorTemplate = _projectExecutorTemplate.Replace("{LogFileName}", _logFileName);
            _projectExecutorTemplate = _projectExecutorTemplate.Replace("{StartMethod}", _sb.ToString());
            _projectExecutorTemplate = _projectExecutorTemplate.Replace("{Namespace}", _Namespace);
            _projectExecutorTemplate = _projectExecutorTemplate.Replace("{RanorexLicensePrecheck}", ranorexLicensePrecheckCall);
            // Utility classes go in last, so their text is not scanned by the earlier
            // replacements.
            _projectExecutorTemplate = _projectExecutorTemplate.Replace("{UtilityClasses}", RanorexTemplates.UtilityClasses);
            using (StreamWriter sw = File.CreateText(_path + System.IO.Path.DirectorySeparatorChar + GetFileName())) {
                sw.Write(_projectExecutorTemplate);
            }
            if (!_EditMode) {
                // Only execution builds get the report logger file, with the same namespace as the
                // executor.
                String _reportLogger = RanorexTemplates.RanorexAquaReportLoggerAccess.Replace("{Namespace}", _Namespace);
                using (StreamWriter sw = File.CreateText(_path + System.IO.Path.DirectorySeparatorChar + "RanorexAquaReportLoggerAccess" + ".cs")) {
                    sw.Write(_reportLogger);
                }
            }
        }
        /// <summary>
        /// Emits two blank lines, a comment naming the step and its index, and DataSheet.Clear(),
        /// so each step starts with an empty data sheet; with no values that is all. Otherwise only
        /// values for this step index follow. Each is written as a verbatim string with quotes
        /// doubled, e.g. He said "hi" becomes @"He said ""hi""".
        /// </summary>
        protected string PrepareVariablesBlock(IList<VariableValue> _variableValues, string _stepName, int _stepIndex) {
            var _sb = new StringBuilder();
            _sb.AppendLine();
            _sb.AppendLine();
            _sb.AppendLine($"             // Setting variables for step: {_stepName.NullSafeStringNoTrim()} (step index: {_stepIndex})");
            _sb.AppendLine($"             DataSheet.Clear();");
            if (_variableValues == null || _variableValues.Count == 0)
                return _sb.ToString();

            _variableValues = VariableValue.GetVariableValuesForStep(_variableValues, _stepIndex);

            foreach (VariableValue _variableValue in _variableValues) {
                _sb.AppendLine(
                    $"             DataSheet[\"{_variableValue.Name.NullSafeStringNoTrim()}\"] = @\"{_variableValue.Value.NullSafeStringNoTrim().Replace("\"", "\"\"")}\";");
            }
            _sb.AppendLine();
            return _sb.ToString();
        }
        /// <summary>
        /// The names match the startup class RanorexProject sets; ProjectExecutor.cs is also the
        /// item RanorexProject skips when reading the project back.
        /// </summary>
        public String GetFileName() {
            if (_EditMode) {
                return "Runner.cs";
            }
            return "ProjectExecutor.cs";
        }

        private String GetProjectTemplate() {
            if (!_EditMode) {
                return RanorexTemplates.ProjectExecutor;
            } else {
                return RanorexTemplates.Runner;
            }
        }
    }
}
