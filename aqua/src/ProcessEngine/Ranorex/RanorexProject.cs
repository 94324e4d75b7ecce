/*
 * Turns a RanorexTask's process elements into an MSBuild project for Ranorex, builds it, and reads
 * it back after edits. WriteToPath first has a RanorexProjectExecutor write the entry-point
 * source. It then fills a version-specific project template with one item per used script file
 * and, in edit mode, writes solution files too. The written text stays in _SavedTemplate, and
 * IsProjectFileChanged compares the file on disk against it. RetrieveNewIncludedFiles parses the
 * edited project and pushes new items and references back into the task's process elements. For an
 * execution run, PrepareForExecution must come before WriteToPath so the log directory and logging
 * library path are set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using aqua.Dto;
using aqua.Dto.ProcessEngine.Ranorex;
using log4net;
using System.Text;
using System.Xml;

namespace aqua.ProcessEngine.Ranorex {

    /// <summary>
    /// Represents a Ranorex project that can be imported in ranorex and be executed in aqua
    /// </summary>
    public class RanorexProject {

        /// <summary>
        /// Shared class logger, used for unmatched project items, unreadable project files and
        /// build failures.
        /// </summary>
        private static ILog _Log = LogManager.GetLogger(typeof(RanorexProject));

        /// <summary>
        /// Compilation option key that marks a linked item; WriteToPath swaps its value with the
        /// item's Include path so linked files survive a write and read-back.
        /// </summary>
        public static readonly string COMPILEOPTION_LINK = "Link";

        private readonly RanorexTask _Task;
        private RanorexVersion _RanorexVersion;
        private string _ProjectPath;
        private string _LogFileName;
        private bool _EditMode;
        private string _AquaLogDir;
        /// <summary>
        /// Job id used as the name of the log subdirectory; the constructor leaves it at -1 until
        /// PrepareForExecution sets it.
        /// </summary>
        private int _TestJobExecutionId;
        private string _PathToAquaLoggingLib;
        /// <summary>
        /// Exact project text last written by WriteToPath; null before the first write, in which
        /// case IsProjectFileChanged reports any readable file as changed.
        /// </summary>
        private string _SavedTemplate;
        private bool _RanorexCompileAndRunAs32bit;

        public String LogFileName { get { return _LogFileName; } }
        public String AquaLogDir { get { return _AquaLogDir; } }
        public String ProjectPath {
            get {
                return _ProjectPath;
            }
            // Strips one trailing separator before building derived paths, e.g. "C:\proj\" becomes
            // "C:\proj" and the log file "C:\proj\aquaProject.csproj.rxlog"; a null value throws
            // because EndsWith is called on it.
            set {
                _ProjectPath = value.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) ? value.Substring(0, value.Length - 1) : value;
                _LogFileName = _ProjectPath + System.IO.Path.DirectorySeparatorChar + FileName + ".rxlog";
                // Built from the job id current at the time of the set; PrepareForExecution
                // recomputes it with the real id.
                _AquaLogDir = _ProjectPath + System.IO.Path.DirectorySeparatorChar + _TestJobExecutionId.ToString();
            }
        }

        /// <summary>
        /// Only this class reads the version; it picks the templates, the tools version, the
        /// Ranorex version placeholder and whether bin\Debug is created.
        /// </summary>
        public RanorexVersion RanorexVersion {
            private get { return _RanorexVersion; }
            set {
                _RanorexVersion = value;
            }
        }

        /// <summary>Obtain control over when the Ranorex license check is executed.
        /// In addition to the execution-based check, this can be done in the beginning of every script execution.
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
        /// Defaults copied into each RanorexProjectExecutor by WriteToPath: precheck on, poll every
        /// 200 ms, give up after 3000 ms.
        /// </summary>
        bool _RanorexLicensePrecheck = true;
        int _RanorexLicensePollingIntervalMs = 200;
        int _RanorexLicenseTimeoutMs = 3000;
        /// <summary>
        /// Selects the x86 platform instead of AnyCPU in Compile; PrepareForExecution overwrites it
        /// with its own argument.
        /// </summary>
        public bool RanorexCompileAndRunAs32bit { get { return _RanorexCompileAndRunAs32bit; } set { _RanorexCompileAndRunAs32bit = value; } }

        public RanorexProject(RanorexTask _task, String _path, bool _editMode, RanorexVersion _ranorexVersion) {
            _Task = _task;
            // The setter runs here while _TestJobExecutionId is still 0, so the log directory it
            // computes is discarded by the null assignment below and stays null until
            // PrepareForExecution.
            ProjectPath = _path;
            _EditMode = _editMode;
            _RanorexVersion = _ranorexVersion;
            _AquaLogDir = null;
            _TestJobExecutionId = -1;
        }

        /// <summary>
        /// Switches the project to execution mode and recomputes both log paths from the job id,
        /// e.g. path "C:\proj" and id 42 give log directory "C:\proj\42". It must run before
        /// WriteToPath, since only the execution template receives the logging library path. The
        /// 32-bit flag defaults to false, replacing any value set through the property.
        /// </summary>
        public void PrepareForExecution(int _testJobExecutionId, string _pathToAquaLoggingLib, bool _compileAndRunAs32bit = false) {
            _EditMode = false;
            _TestJobExecutionId = _testJobExecutionId;
            _LogFileName = _ProjectPath + System.IO.Path.DirectorySeparatorChar + FileName + ".rxlog";
            _AquaLogDir = _ProjectPath + System.IO.Path.DirectorySeparatorChar + _TestJobExecutionId.ToString();
            _PathToAquaLoggingLib = _pathToAquaLoggingLib;
            _RanorexCompileAndRunAs32bit = _compileAndRunAs32bit;
        }

        /// <summary>
        /// Writes the project file and returns, in missingLinkedFiles, linked source paths that do
        /// not exist. The order is executor source, item list from every used script of all process
        /// elements, template fill, file write, and in edit mode the .sln and .rxsln. Calling it
        /// again rewrites every file and refreshes _SavedTemplate.
        /// </summary>
        public void WriteToPath(out List<String> missingLinkedFiles) {
            missingLinkedFiles = new List<string>();
            RanorexProjectExecutor _projectExecutor = new RanorexProjectExecutor(_Task, _EditMode, GetNamespace());
            _projectExecutor.RanorexLicensePrecheck = this.RanorexLicensePrecheck;
            _projectExecutor.RanorexLicensePollingIntervalMs = this.RanorexLicensePollingIntervalMs;
            _projectExecutor.RanorexLicenseTimeoutMs = this.RanorexLicenseTimeoutMs;
            // The executor file is written first; its name is added as a Compile item after the
            // loop.
            _projectExecutor.WriteToPath(_ProjectPath, _LogFileName, _AquaLogDir);
            StringBuilder _projectCompiles = new StringBuilder();
            StringBuilder _projectReferences = new StringBuilder();
            // Keyed by the in-project path, so a script shared by several process elements yields
            // only one item.
            Dictionary<String, String> _hash = new Dictionary<string, string>();
            foreach (RanorexTask.ProcessElementWrapper _wrapper in _Task.AllProcessElements) {
                foreach (RanorexScriptFile _scriptFile in _wrapper.ProcessElement.Scripts) {
                    if (_scriptFile.IsUsedInProject) {
                        // In-project path, e.g. script dir "Step1" and relative path "Main.cs"
                        // give "Step1\Main.cs" on Windows.
                        String _include = _wrapper.ProcessElement.GetScriptDir() + System.IO.Path.DirectorySeparatorChar + _scriptFile.GetRelativePath();
                        if (!_hash.ContainsKey(_include)) {
                            _hash.Add(_include, _include);
                            String _type;
                            // Source code compiles and embedded resources are embedded; every
                            // other file type becomes a None item that is only carried in the
                            // project.
                            if (_scriptFile.FileType == RanorexFileType.SourceCode) {
                                _type = "Compile";
                            } else if (_scriptFile.FileType == RanorexFileType.EmbeddedResource) {
                                _type = "EmbeddedResource";
                            } else {
                                _type = "None";
                            }
                            if (!_scriptFile.IsLink) {
                                _projectCompiles.AppendLine("<" + _type + " Include=\"" + _include + "\">");
                            } else {
                                // For a linked file the Include names the external file taken from
                                // the Link option, while the Link child below gets the in-project
                                // path; ProcessNode reverses this swap when reading back.
                                var linkName = _scriptFile.CompilationOptions[COMPILEOPTION_LINK];
                                _projectCompiles.AppendLine("<" + _type + " Include=\"" + linkName + "\">");
                                // A missing link target does not stop the write; it is only
                                // reported to the caller.
                                if (!File.Exists(linkName)) {
                                    missingLinkedFiles.Add(linkName);
                                }
                            }
                            foreach (KeyValuePair<String, String> _kv in _scriptFile.CompilationOptions) {
                                // Every compilation option becomes a child element, with the Link
                                // value replaced by the in-project path.
                                _projectCompiles.AppendLine(String.Format("   <{0}>{1}</{0}>", _kv.Key, _kv.Key == COMPILEOPTION_LINK ? _include : _kv.Value));
                            }
                            _projectCompiles.AppendLine("</" + _type + ">");
                            // A script with a Reference becomes an assembly reference whose
                            // HintPath is its in-project path; ProcessReferenceNode matches on
                            // that path when reading back.
                            if (_scriptFile.Reference != null) {
                                _projectReferences.AppendLine("<Reference Include=\"" + _scriptFile.Reference + "\">");
                                _projectReferences.AppendLine("  <HintPath>" + _include + "</HintPath>");
                                _projectReferences.AppendLine("</Reference>");
                            }
                        }
                    }
                }
            }
            _projectCompiles.AppendLine("<Compile Include=\"" + _projectExecutor.GetFileName() + "\"/>");
            String r = GetProjectTemplate();
            r = r.Replace("{AssemblyName}", AssemblyName);
            if (!_EditMode) {
                // Only execution builds get the logging library path; in edit mode the placeholder
                // is left untouched.
                r = r.Replace("{PathToAquaLogDll}", _PathToAquaLoggingLib);
            }
            r = r.Replace("{References}", _projectReferences.ToString());
            r = r.Replace("{Compiles}", _projectCompiles.ToString());
            r = r.Replace("{Namespace}", GetNamespace());
            if (_EditMode) {
                r = r.Replace("{Startup}", GetNamespace() + ".Runner");
            } else {
                r = r.Replace("{Startup}", GetNamespace() + ".ProjectExecutor");
            }

            // A Ranorex.Core assembly loadable by this process gives the version first; if it
            // cannot be found, the installed version reported by ProgramDetector is used instead.
            Assembly _RanorexCoreAssembly = null;
            try {
                _RanorexCoreAssembly = Assembly.Load("Ranorex.Core");
            } catch (FileNotFoundException) {
            }

            String _RanorexCoreVersion;
            if (_RanorexCoreAssembly != null) {
                _RanorexCoreVersion = _RanorexCoreAssembly.GetName().Version.Major.ToString() + "." + _RanorexCoreAssembly.GetName().Version.Minor.ToString();
            } else {
                if (aqua.Utils.ProgramDetector.CheckRanorexInstalled(out _RanorexCoreVersion)) {
                    // Shortens a full version to major.minor, e.g. "9.3.1.12345" becomes "9.3"; a
                    // string that does not parse is used as is.
                    if (System.Version.TryParse(_RanorexCoreVersion, out var version)) {
                        _RanorexCoreVersion = (version.Major.ToString() + "." + version.Minor.ToString());
                    }
                }
            }
            // Versions 6 to 10 take the detected core version; older ones use fixed numbers, and
            // any other value, Version2 included, gets tools version 2.0 and "2".
            switch (_RanorexVersion) {
                case RanorexVersion.Version10:
                case RanorexVersion.Version9:
                case RanorexVersion.Version8:
                case RanorexVersion.Version7:
                case RanorexVersion.Version6:
                    r = r.Replace("{ToolsVersion}", "4.0");
                    r = r.Replace("{RanorexVersion}", _RanorexCoreVersion);
                    break;
                case RanorexVersion.Version5:
                    r = r.Replace("{ToolsVersion}", "4.0");
                    r = r.Replace("{RanorexVersion}", "5");
                    break;
                case RanorexVersion.Version4:
                    r = r.Replace("{ToolsVersion}", "4.0");
                    r = r.Replace("{RanorexVersion}", "4");
                    break;
                case RanorexVersion.Version3:
                    r = r.Replace("{ToolsVersion}", "3.5");
                    r = r.Replace("{RanorexVersion}", "3");
                    break;
                default:
                    r = r.Replace("{ToolsVersion}", "2.0");
                    r = r.Replace("{RanorexVersion}", "2");
                    break;
            }
            using (StreamWriter sw = File.CreateText(_ProjectPath + System.IO.Path.DirectorySeparatorChar + FileName)) {
                sw.Write(r);
            }
            // Kept after the write so IsProjectFileChanged can tell whether the studio altered the
            // file.
            _SavedTemplate = r;
            if (_RanorexVersion == RanorexVersion.Version6 || _RanorexVersion == RanorexVersion.Version7 || _RanorexVersion == RanorexVersion.Version8) {
                //because version 6+ copies the built exe to this folder when compiling, but does not create it if it does not already exist, we create the directory 
                System.IO.Directory.CreateDirectory(System.IO.Path.Combine(_ProjectPath, "bin", "Debug") + System.IO.Path.DirectorySeparatorChar);
            }
            // Edit mode also needs a solution for the studio; the same text goes into .sln and
            // .rxsln, and RunRanorexStudio opens the .sln.
            if (_EditMode) {
                String r2;
                if (_RanorexVersion == RanorexVersion.Version10) {
                    r2 = Templates.Ranorex10Templates.ProjectSolution;
                } else if (_RanorexVersion == RanorexVersion.Version9) {
                    r2 = Templates.Ranorex9Templates.ProjectSolution;
                } else if (_RanorexVersion == RanorexVersion.Version8) {
                    r2 = Templates.Ranorex8Templates.ProjectSolution;
                } else if (_RanorexVersion == RanorexVersion.Version7) {
                    r2 = Templates.Ranorex7Templates.ProjectSolution;
                } else if (_RanorexVersion == RanorexVersion.Version6) {
                    r2 = Templates.Ranorex6Templates.ProjectSolution;
                } else {
                    r2 = Templates.RanorexTemplates.ProjectSolution;
                }
                r2 = r2.Replace("{AssemblyName}", AssemblyName);
                r2 = r2.Replace("{ProjectFileName}", FileName);
                using (StreamWriter sw2 = File.CreateText(_ProjectPath + System.IO.Path.DirectorySeparatorChar + SolutionName)) {
                    sw2.Write(r2);
                }
                using (StreamWriter sw3 = File.CreateText(_ProjectPath + System.IO.Path.DirectorySeparatorChar + RxSolutionName)) {
                    sw3.Write(r2);
                }
            }
        }

        /// <summary>
        /// Exact, case-sensitive match against "aquaProject.csproj"; a full path never matches.
        /// </summary>
        public Boolean IsProjectFile(String _fileName) {
            return (_fileName == FileName);
        }

        /// <summary>
        /// Returns true when the file on disk differs from the saved template. FileShare.ReadWrite lets
        /// the read succeed while the studio still has the file open.
        /// </summary>
        public Boolean IsProjectFileChanged() {
            try {
                using (FileStream fs = File.Open(_ProjectPath + System.IO.Path.DirectorySeparatorChar + FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                    using (StreamReader sr = new StreamReader(fs)) {
                        // The comparison is exact, so a change in whitespace or line endings alone
                        // counts as a change.
                        return (sr.ReadToEnd() != _SavedTemplate);
                    }
                }
            } catch (IOException) {
                //File is probably being written by Ranorex, safer to assume it has indeed changed
                _Log.Info("Cannot read project file to check whether it has changed, this usually occurs when Ranorex is writing it, so we assume it has been changed");
                // A missing file also ends here, since FileNotFoundException is an IOException.
                return true;
            }
        }

        /// <summary>
        /// Parses the project file in the given directory, and the parameter shadows the field. It
        /// returns script files for every Compile, None and EmbeddedResource item owned by a
        /// process element, and sets _NewFiles when any of them had to be added. The generated
        /// executor and unowned items are left out. References are handled last so that files added
        /// by the item loops can receive their reference name.
        /// </summary>
        public List<RanorexScriptFile> RetrieveNewIncludedFiles(string _ProjectPath, out Boolean _NewFiles) {
            bool _newFiles = false;
            List<RanorexScriptFile> _list = new List<RanorexScriptFile>();
            using (FileStream fs = File.OpenRead(_ProjectPath + System.IO.Path.DirectorySeparatorChar + FileName)) {
                XmlDocument doc = new XmlDocument();
                // With no resolver, no external resources are fetched while loading.
                doc.XmlResolver = null;
                doc.Load(fs);
                XmlNamespaceManager manager = new XmlNamespaceManager(doc.NameTable);
                // Items are matched only in the MSBuild 2003 namespace; elements outside it are
                // not found.
                manager.AddNamespace("msbuild", "http://schemas.microsoft.com/developer/msbuild/2003");
                RanorexScriptFile _scriptFile = null;
                foreach (XmlNode node in doc.SelectNodes("/msbuild:Project/msbuild:ItemGroup/msbuild:Compile", manager)) {
                    _scriptFile = ProcessNode(node, RanorexFileType.SourceCode, ref _newFiles, _ProjectPath);
                    if (_scriptFile != null) {
                        _list.Add(_scriptFile);
                    }
                }
                foreach (XmlNode node in doc.SelectNodes("/msbuild:Project/msbuild:ItemGroup/msbuild:None", manager)) {
                    // None items come back as IncludedInProject, a type WriteToPath turns into
                    // None again.
                    _scriptFile = ProcessNode(node, RanorexFileType.IncludedInProject, ref _newFiles, _ProjectPath);
                    if (_scriptFile != null) {
                        _list.Add(_scriptFile);
                    }
                }
                //Ranorex stores the whole path of an included additional file in ranorex version 6 and up, currently not used, in future this can be used to build a folder structure that has nested folders
                foreach (XmlNode node in doc.SelectNodes("/msbuild:Project/msbuild:ItemGroup/msbuild:EmbeddedResource", manager)) {
                    _scriptFile = ProcessNode(node, RanorexFileType.EmbeddedResource, ref _newFiles, _ProjectPath);
                    if (_scriptFile != null) {
                        _list.Add(_scriptFile);
                    }
                }
                foreach (XmlNode node in doc.SelectNodes("/msbuild:Project/msbuild:ItemGroup/msbuild:Reference", manager)) {
                    ProcessReferenceNode(node);
                }
            }
            _NewFiles = _newFiles;
            return _list;
        }

        /// <summary>
        /// Runs the build tool at _pathToBuild on the project with Clean and Build in the Debug
        /// configuration. It returns true only if the tool exits within the timeout with code 0.
        /// Standard output is gathered into _compileLog, and build.log is written in the project
        /// directory. On timeout the process is killed and false is returned.
        /// </summary>
        public bool Compile(String _pathToBuild, int _timeOutInSeconds, out String _compileLog, out String _compileErrorLog) {
            //always compile in debug mode because executor is in debug mode and will not import pdb's for a release build
            bool _result = false;
            using (Process _process = new Process()) {
                StringBuilder compileLog = new StringBuilder();
                StringBuilder compileErrorLog = new StringBuilder();
                // x86 when 32-bit was requested, so the output runs as a 32-bit process; otherwise
                // AnyCPU.
                string _platform = this._RanorexCompileAndRunAs32bit ? "x86" : "AnyCPU";
                ProcessStartInfo processStartInfo = new ProcessStartInfo(
                    _pathToBuild,
                    "/T:Clean,Build /l:FileLogger,Microsoft.Build.Engine;logfile=build.log /p:Configuration=Debug /p:Platform="
                    + _platform + " " + FileName)
                {
                    WorkingDirectory = _ProjectPath,
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                };
                _process.StartInfo = processStartInfo;
                _process.OutputDataReceived += (object sender, DataReceivedEventArgs args) => {
                    compileLog.AppendLine(args.Data);
                };
                _process.ErrorDataReceived += (object sender, DataReceivedEventArgs args) => {
                    compileErrorLog.AppendLine(args.Data);
                };
                _process.Start();
                _process.BeginOutputReadLine();
                // WaitForExit takes milliseconds, so the seconds value is converted.
                _process.WaitForExit(_timeOutInSeconds * 1000);
                // A build still running after the wait goes to the else branch, keeps _result
                // false and is killed.
                if (_process.HasExited) {
                    if (_process.ExitCode == 0) { //compile succeeded
                        _result = true;
                    } else {
                        _Log.Error("Compile process exited with code: " + _process.ExitCode);
                    }
                } else {
                    try {
                        _process.Kill();
                        // Waits up to 10 s for the killed process to end before the logs are read.
                        _process.WaitForExit(10000);
                    } catch (Exception) {
                        _Log.Error("Compile process could not be killed.");
                    }
                }
                // If this exception occurs, both logs are returned empty.
                try {
                    _compileLog = compileLog.ToString();
                    _compileErrorLog = compileErrorLog.ToString();
                } catch (ArgumentOutOfRangeException) {
                    _compileLog = "";
                    _compileErrorLog = "";
                    _Log.Error("Compile process could not be killed.");
                }
            }
            return _result;
        }

        public Process RunRanorexStudio(String _ranorexPath) {
            // The solution path is quoted so a directory with spaces stays one argument; the .sln
            // exists only after WriteToPath ran in edit mode.
            ProcessStartInfo _startInfo = new ProcessStartInfo(_ranorexPath, "\"" + _ProjectPath + System.IO.Path.DirectorySeparatorChar + SolutionName + "\"") { WorkingDirectory = _ProjectPath };
            return Process.Start(_startInfo);
        }

        public String GetAssemblyPath() {
            // Built with backslashes and bin\Debug, matching the Debug configuration Compile
            // passes, e.g. "C:\proj\bin\Debug\aquaProject.dll".
            return _ProjectPath + "\\bin\\" + "Debug" + "\\" + AssemblyName + ".dll";
        }

        public String GetExecutablePath() {
            return _ProjectPath + "\\bin\\" + "Debug" + "\\" + AssemblyName + ".exe";
        }

        /// <summary>
        /// Fixed namespace used for the template's {Namespace}, the startup class name and the
        /// executor source.
        /// </summary>
        public String GetNamespace() {
            return "aqua";
        }

        #region private properties
        private String FileName {
            get {
                return AssemblyName + ".csproj";
            }
        }

        private String SolutionName {
            get {
                return AssemblyName + ".sln";
            }
        }

        private String RxSolutionName {
            get {
                return AssemblyName + ".rxsln";
            }
        }

        private String AssemblyName {
            get {
                return "aquaProject";
            }
        }
        #endregion

        #region private functions
        /// <summary>
        /// Maps one project item back to a script file. For a linked item, the Include is the
        /// external file and the Link child is the in-project path. E.g. Include
        /// "..\shared\Util.cs" and Link "Scripts\Util.cs" under "C:\proj\app" give _linkFrom
        /// "C:\proj\shared\Util.cs" and a lookup of "Scripts\Util.cs". It returns null for the
        /// generated executor or when no process element owns the path.
        /// </summary>
        private RanorexScriptFile ProcessNode(XmlNode n, RanorexFileType _fileType, ref bool _newFile, string _ProjectPath = "") {
            String _include = n.Attributes.GetNamedItem("Include").InnerText;
            String _linkFrom = null;
            if (_include == "ProjectExecutor.cs") {
                return null;
            }
            foreach (XmlNode _childNode in n.ChildNodes) {
                if (_childNode.Name == COMPILEOPTION_LINK) {
                    _linkFrom = new FileInfo(Path.IsPathRooted(_include)
                        ? _include
                        : $"{_ProjectPath}{Path.DirectorySeparatorChar}{_include}").FullName;
                    _include = _childNode.InnerText;
                    break;
                }
            }
            // The lookup uses the in-project path, so linked items are matched by where they
            // appear in the project, not by their source.
            RanorexProcessElement _elem = _Task.GetProcessElementForPath(_include);
            if (_elem != null) {
                // The caller's flag is passed on by ref so a file added here can mark it.
                _elem.AddFileIfNotPresent(_include, _fileType, ref _newFile);
                RanorexScriptFile _file = _elem.GetRanorexScriptFile(_include);
                // Options are rebuilt from the item's child elements each time, so options removed
                // in the studio are dropped; Link stores the absolute source path, which
                // WriteToPath writes back as the Include.
                _file.CompilationOptions.Clear();
                foreach (XmlNode _childNode in n.ChildNodes) {
                    if (_childNode.Name == "Link") {
                        _file.CompilationOptions.Add(_childNode.Name, _linkFrom);
                    } else {
                        _file.CompilationOptions.Add(_childNode.Name, _childNode.InnerText);
                    }
                }
                return _file;
            }
            _Log.Warn("No script found for " + _include);
            return null;
        }

        /// <summary>
        /// Only references with a HintPath are used, and if several exist the last one wins. The
        /// reference name goes to each script, in any process element, whose relative path equals
        /// the hint path.
        /// </summary>
        private void ProcessReferenceNode(XmlNode n) {
            XmlNode _hintPath = null;
            foreach (XmlNode _childNode in n.ChildNodes) {
                if (_childNode.Name == "HintPath") {
                    _hintPath = _childNode;
                }
            }
            if (_hintPath == null) { return; }

            string _relativePath = _hintPath.InnerText;
            foreach (RanorexTask.ProcessElementWrapper _wrapper in _Task.AllProcessElements) {
                RanorexScriptFile _script = _wrapper.ProcessElement.GetRanorexScriptFile(_relativePath);
                if (_script != null) {
                    _script.Reference = n.Attributes.GetNamedItem("Include").Value;
                }
            }
        }

        /// <summary>
        /// Picks the edit or execution variant of the project template for the current version.
        /// </summary>
        private String GetProjectTemplate() {
            if (!_EditMode) {
                return GetProjectTemplate(_RanorexVersion);
            } else {
                return GetProjectTemplateEdit(_RanorexVersion);
            }
        }

        /// <summary>
        /// Versions 3 and 4 share the R3 template and Version2 uses the base one; any unlisted
        /// value falls back to R3.
        /// </summary>
        private static string GetProjectTemplate(RanorexVersion version) {
            switch (version) {
                case RanorexVersion.Version10:
                    return Templates.Ranorex10Templates.ProjectTemplate;
                case RanorexVersion.Version9:
                    return Templates.Ranorex9Templates.ProjectTemplate;
                case RanorexVersion.Version8:
                    return Templates.Ranorex8Templates.ProjectTemplate;
                case RanorexVersion.Version7:
                    return Templates.Ranorex7Templates.ProjectTemplate;
                case RanorexVersion.Version6:
                    return Templates.Ranorex6Templates.ProjectTemplate;
                case RanorexVersion.Version5:
                    return Templates.Ranorex5Templates.ProjectTemplate;
                case RanorexVersion.Version4:
                    return Templates.RanorexTemplates.ProjectTemplateR3;
                case RanorexVersion.Version3:
                    return Templates.RanorexTemplates.ProjectTemplateR3;
                case RanorexVersion.Version2:
                    return Templates.RanorexTemplates.ProjectTemplate;
            }
            return Templates.RanorexTemplates.ProjectTemplateR3;
        }

        /// <summary>
        /// Same mapping as the execution variant, using the edit templates.
        /// </summary>
        private static string GetProjectTemplateEdit(RanorexVersion version) {
            switch (version) {
                case RanorexVersion.Version10:
                    return Templates.Ranorex10Templates.ProjectTemplateEdit;
                case RanorexVersion.Version9:
                    return Templates.Ranorex9Templates.ProjectTemplateEdit;
                case RanorexVersion.Version8:
                    return Templates.Ranorex8Templates.ProjectTemplateEdit;
                case RanorexVersion.Version7:
                    return Templates.Ranorex7Templates.ProjectTemplateEdit;
                case RanorexVersion.Version6:
                    return Templates.Ranorex6Templates.ProjectTemplateEdit;
                case RanorexVersion.Version5:
                    return Templates.Ranorex5Templates.ProjectTemplateEdit;
                case RanorexVersion.Version4:
                    return Templates.RanorexTemplates.ProjectTemplateEditR3;
                case RanorexVersion.Version3:
                    return Templates.RanorexTemplates.ProjectTemplateEditR3;
                case RanorexVersion.Version2:
                    return Templates.RanorexTemplates.ProjectTemplateEdit;
            }
            return Templates.RanorexTemplates.ProjectTemplateEditR3;
        }
        #endregion
    }
}
