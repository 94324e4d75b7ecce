/*
 * Tracks in memory the latest keep-alive status per agent code, plus a separate set of agents
 * marked as new, in one process-wide instance. Keep-alives come from agents directly or are built
 * from process element status updates; FetchStatusForAgent later copies the stored status onto
 * agent objects, walking pools down to their single agents. Each collection is guarded by a lock
 * on itself.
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
    public class AgentStatusManager : IAgentStatusManager
    {
        private static ILog _Log = LogManager.GetLogger(typeof (AgentStatusManager));

        private static AgentStatusManager _Instance = new AgentStatusManager();

        private readonly IDictionary<string, AgentServerStatus> _KeepAlives;
        private readonly ISet<string> _NewAgents;

        public static AgentStatusManager Instance
        {
            get { return _Instance; }
        }

        private AgentStatusManager()
        {
            this._KeepAlives = new Dictionary<string, AgentServerStatus>();
            this._NewAgents = new HashSet<string>();
        }

        public void Flush()
        {
            lock (this._KeepAlives)
            {
                this._KeepAlives.Clear();
            }
        }

        /// <summary>
        /// Returns true only for the first keep-alive of an agent code; later ones return false
        /// even when they update the entry. A keep-alive whose _time is not after the stored
        /// LastKeepAlive is dropped with a warning; a null LastKeepAlive compares false, so it
        /// never blocks an update.
        /// </summary>
        public bool RegisterKeepAlive(KeepAlive _keepAlive, DateTime _time)
        {
            bool registered = true;

            lock (this._KeepAlives)
            {
                if (!this._KeepAlives.ContainsKey(_keepAlive.AgentCode))
                {
                    this._KeepAlives[_keepAlive.AgentCode] = new AgentServerStatus();
                }
                else
                {
                    registered = false;
                    if (this._KeepAlives[_keepAlive.AgentCode].LastKeepAlive >= _time)
                    {
                        _Log.WarnFormat("We already registered fresher KeepAlive for agent {0}: {1} vs {2}",
                            _keepAlive.AgentCode, this._KeepAlives[_keepAlive.AgentCode].LastKeepAlive, _time);
                        return false;
                    }
                }
                this._KeepAlives[_keepAlive.AgentCode].Update(_keepAlive);
            }

            return registered;
        }

        /// <summary>
        /// Success maps to OK and every other execution status to Error; the result is then
        /// registered like a real keep-alive at _time.
        /// </summary>
        public bool RegisterAgentStatusByProcessElementStatusUpdate(ProcessElementStatusUpdate pesu, string agentCode, DateTime _time)
        {
            var success = pesu.ExecutionStatus == ProcessElementExecutionStatus.Success;
            var keepAlive = new KeepAlive
            {
                AgentCode = agentCode,
                Status = success ? AgentServerExecutionStatus.OK : AgentServerExecutionStatus.Error
            };
            return RegisterKeepAlive(keepAlive, _time);
        }

        public void FetchStatusForAgent(AgentServerBase agent)
        {
            FetchStatusForAgent(agent, DateTime.Now);
        }

        /// <summary>
        /// Agents with no registered keep-alive get UnableToConnect and no LastKeepAlive. Pools
        /// recurse with the same _now, so every member is judged against one instant.
        /// </summary>
        private void FetchStatusForAgent(AgentServerBase _asb, DateTime _now)
        {
            if (_asb is SingleAgentServer)
            {
                SingleAgentServer sas = _asb as SingleAgentServer;
                AgentServerStatus status = new AgentServerStatus()
                {
                    LastKeepAlive = null,
                    Status = AgentServerExecutionStatus.UnableToConnect
                };
                lock (this._KeepAlives)
                {
                    if (this._KeepAlives.ContainsKey(sas.Code))
                    {
                        status = this._KeepAlives[sas.Code];
                        // Recalculated against _now inside the lock, since RegisterKeepAlive can
                        // change the stored entry concurrently.
                        status.RecalculateStatus(_now);
                    }
                }

                sas.Status = status;
            }
            else if (_asb is AgentServerPool)
            {
                AgentServerPool asp = _asb as AgentServerPool;
                foreach (var item in asp.AgentList)
                {
                        FetchStatusForAgent(item, _now);
                }
            }
        }

        public void DumpStatusToLog()
        {
            if (this._KeepAlives == null || this._KeepAlives.Keys.Count == 0)
            {
                _Log.DebugFormat("DumpStatusToLog: no agents registred.");
                return;
            }

            StringBuilder sb = new StringBuilder("DumpStatusToLog: ");
            foreach (var key in this._KeepAlives.Keys)
            {
                // The u format prints the time as yyyy-MM-dd HH:mm:ssZ.
                sb.AppendFormat("['{0}' : {1:u}], ", key, this._KeepAlives[key].LastKeepAlive);
            }
            _Log.Debug(sb.ToString());
        }

        /// <summary>
        /// New-agent marks live in their own set and lock, and Flush does not clear them.
        /// </summary>
        public void RegisterNewAgent(string agentCode)
        {
            lock (this._NewAgents)
            {
                this._NewAgents.Add(agentCode);
            }
        }

        public void UnregisterNewAgent(string agentCode)
        {
            lock (this._NewAgents)
            {
                this._NewAgents.Remove(agentCode);
            }
        }

        public bool IsNewAgent(string agentCode)
        {
            lock (this._NewAgents)
            {
                return this._NewAgents.Contains(agentCode);
            }
        }
    }
}
