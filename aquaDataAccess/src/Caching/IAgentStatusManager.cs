/*
 * Declares status tracking for agents from two inputs, keep-alive messages and process element
 * status updates, each passed with the time it was received. Both Register calls return a bool. A
 * separate group of calls marks agent codes as new.
 */
using System;
using System.Collections.Generic;
using System.Text;
using aqua.Dto;
using aqua.Dto.ProcessEngine;
using aqua.Dto.ProcessEngine.AgentServer;
using log4net;

namespace aqua.DataAccess.Caching
{
    /// <summary>
    /// Keep-alive and status of agents.
    /// </summary>
    public interface IAgentStatusManager
    {
        void Flush();
        bool RegisterKeepAlive(KeepAlive _keepAlive, DateTime _time);
        bool RegisterAgentStatusByProcessElementStatusUpdate(ProcessElementStatusUpdate pesu, string agentCode, DateTime _time);
        void FetchStatusForAgent(AgentServerBase agent);
        void DumpStatusToLog();
        void RegisterNewAgent(string agentCode);
        void UnregisterNewAgent(string agentCode);
        bool IsNewAgent(string agentCode);
    }
}
