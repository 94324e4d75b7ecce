/*
 * Starts a shell-type process element (PowerShell, Unix shell or Jenkins) for one test step. It
 * picks the matching execution type and may swap the element's script for content from a
 * non-editable automation profile. It then saves the execution with status EXECUTING in the
 * current NHibernate session and hands it to the agent message router. The single execution is
 * returned, and its final status is set elsewhere once the agent reports back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using aqua.Dto.ProcessEngine;
using aqua.Dto;
using aqua.DataAccess;
using aqua.Dto.TestScenarios;
using log4net;
using aqua.Dto.ProcessEngine.Shell;

namespace aqua.BusinessLogic.ProcessEngine.Shell
{
    public class ShellProcessElementRunner : IProcessElementRunner
    {
        /// <summary>
        /// Replaced by a clone in Run when a locked profile applies, so the runner keeps using that
        /// clone afterwards.
        /// </summary>
        private ShellProcessElement _ProcessElement;
        public ShellProcessElementRunner(ShellProcessElement _processElement)
        {
            _ProcessElement = _processElement;
        }
        private static ILog _Log = LogManager.GetLogger(typeof(ShellProcessElementRunner));

        public List<ProcessElementExecution> Run(IList<VariableValue> _variables, AutomatedTestJobExecution _tje, IList<int> _stepIndexes)
        {
            NHibernate.ISession session = aqua.DataAccess.NHibernateHelper.GetCurrentSession();
            // Only the first step index is used; any further indexes in the list are ignored by
            // this runner.
            int index = _stepIndexes[0];
            TestStepExecution testStepExec = _tje.ExecutedTestSteps[index];
            _variables = VariableValue.GetVariableValuesForStep(_variables, index);

            //on Profiled ProcessElements - check if the profile is editable or not
            //when it's not editable the values can't be changed in the processing element (we use the values configured in the profile instead)

            ShellProcessElementExecution uftProcessElementExec;

            // The concrete element type decides the execution subclass; any other shell element
            // type aborts the run with NotImplementedException before anything is saved.
            if (_ProcessElement is PowerShellProcessElement)
            {
                uftProcessElementExec = new PowerShellProcessElementExecution();
            }
            else if (_ProcessElement is UnixShellProcessElement)
            {
                uftProcessElementExec = new UnixShellProcessElementExecution();
            }
            else if (_ProcessElement is aqua.Dto.ProcessEngine.Jenkins.JenkinsProcessElement)
            {
                uftProcessElementExec = new aqua.Dto.ProcessEngine.Jenkins.JenkinsProcessElementExecution();
            }
            else
            {
                throw new NotImplementedException("Unknown process element found");
            }

            if (!string.IsNullOrEmpty(_ProcessElement.Profile))
            {
                //type parameter not needed - it has only to be queried once and all profiles are stored within this one version
                List<aqua.Dto.ConfigCache.ConfigData> configData = ConfigCacheDataManager.GetConfigData(ProjectDataManager.GetCustomerIdForProject(_tje.ProjectId), null, null, aqua.Dto.ConfigCache.ConfigDataKeys.KEY_COMMON_AUTOMATIONPROFILES).ToList();
                // Every stored profile is deserialized and checked, and the loop does not stop at
                // the first match, so if several profiles share the key, the last matching
                // non-editable one supplies the script.
                foreach (var item in configData)
                {
                    aqua.Dto.ProcessEngine.Shell.Profiles.ShellAutomationProfile profile = Newtonsoft.Json.JsonConvert.DeserializeObject<aqua.Dto.ProcessEngine.Shell.Profiles.ShellAutomationProfile>(item.GetExternalDataContent(info => ConfigCacheDataManager.GetLongStringData(info).Data));
                    if (profile.Key == _ProcessElement.Profile && profile.Script != null && profile.Script.Editable == false)
                    {
                        string scriptContent = "";
                        // Profile content is Base64 of UTF-8 text; empty or missing content leaves
                        // the script empty rather than keeping the element's own script.
                        if (!string.IsNullOrEmpty(profile.Script.Content))
                        {
                            byte[] data = Convert.FromBase64String(profile.Script.Content);
                            scriptContent = System.Text.Encoding.UTF8.GetString(data);
                        }
                        //make a clone of the processing element and use the profiles content instead
                        ShellProcessElement newPE = Utils.CloneHelper.Clone<ShellProcessElement>(_ProcessElement);
                        _ProcessElement = newPE;
                        _ProcessElement.ScriptContent = scriptContent;
                    }
                }
            }

            uftProcessElementExec.ProcessingElement = _ProcessElement;
            uftProcessElementExec.Status = ProcessElementExecutionStatus.EXECUTING;
            uftProcessElementExec.InputVariables = new List<VariableValue>(_variables);
            uftProcessElementExec.TestJobExecution = _tje;
            uftProcessElementExec.TestStepExecution = testStepExec;
            session.SaveOrUpdate(uftProcessElementExec);

            AgentMessageRouter.RouteMessage(uftProcessElementExec, uftProcessElementExec, _tje);

            return new List<ProcessElementExecution>() { uftProcessElementExec };
        }
    }
}
