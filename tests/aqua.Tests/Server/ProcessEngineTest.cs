using System;
using System.Collections.Generic;
using System.Linq;
using aqua.BusinessLogic;
using aqua.BusinessLogic.ProcessEngine;
using aqua.Dto;
using aqua.Dto.ProcessEngine;
using aqua.Dto.ProcessEngine.AgentServer;
using aqua.Exceptions;
using Xunit;

namespace aqua.Tests.Server
{
    /// <summary>
    /// Agents of a project, as an administrator sets them up, then as the agents use them: login and
    /// first keep-alive (behind the agent licence), polling their queue through their pool, the
    /// administrator asking what an agent runs.
    /// </summary>
    [Collection("Server")]
    public class ProcessEngineTest
    {
        private readonly ServerFixture _Server;

        public ProcessEngineTest(ServerFixture _server)
        {
            _Server = _server;
        }

        [Fact]
        public void AgentsLogInKeepAlivePollAndReportTheirTask()
        {
            Assert.True(_Server.Login());
            int projectId = _Server.Service<ProjectManager>("ProjectManager.soap").CreateProject("Agents " + Guid.NewGuid().ToString("N"), 0, false, false).ProjectId;
            var engine = _Server.Service<ProcessEngineManager>("ProcessEngineManager.soap");
            engine.SaveAgentServers(new List<AgentServerBase> { new SingleAgentServer { Name = "Agent A", ProjectId = projectId }, new SingleAgentServer { Name = "Agent B", ProjectId = projectId } }, new List<AgentServerBase>());
            var agents = engine.GetAgentServerList(new[] { projectId }).OfType<SingleAgentServer>().OrderBy(a => a.Name).ToList();
            engine.SaveAgentServers(new List<AgentServerBase> { new AgentServerPool { Name = "Pool", ProjectId = projectId, AgentList = agents } }, new List<AgentServerBase>());

            var capabilities = new[] { AquaAgentJobTypes.UnixShell, AquaAgentJobTypes.PowerShell };
            for (int i = 0; i < agents.Count; i++)
            {
                string code = agents[i].Code;
                engine.LoginAsAgent(code);
                engine.SendKeepAlive(code, new KeepAlive { AgentCode = code, Capability = capabilities[i] });
                Assert.Null(engine.GetAndDeleteMessagForAgent(code, typeof(ProcessElementExecution)));
            }
            Assert.Throws<PermissionException>(() => engine.LoginAsAgent("not an agent"));

            engine = _Server.Service<ProcessEngineManager>("ProcessEngineManager.soap");
            var saved = engine.GetAgentServerList(new[] { projectId }).OfType<SingleAgentServer>().OrderBy(a => a.Name).ToList();
            Assert.Equal(capabilities.ToList(), saved.Select(a => a.SupportedType).ToList());
            Assert.All(saved, a => Assert.Null(engine.GetCurrentlyExecutedTaskForAgent(a.Id)));
        }
    }
}
