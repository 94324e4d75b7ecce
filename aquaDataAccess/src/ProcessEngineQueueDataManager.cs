#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using aqua.DataAccess.Caching;
using aqua.Dto.ProcessEngine;
using aqua.Dto.ProcessEngine.AgentServer;
using aqua.Dto.ProcessEngine.LoadTest;
using aqua.Dto.ProcessEngine.Queue;
using log4net;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Transform;

#endregion

namespace aqua.DataAccess
{
    /// <summary>
    ///   Data manage class for the hibernate manager
    /// </summary>
    public class ProcessEngineQueueDataManager : IProcessEngineQueueDataManager
    {
        /// <summary>
        ///   The log
        /// </summary>
        private static readonly ILog _Log = LogManager.GetLogger(typeof(ProcessEngineQueueDataManager));

        /// <summary>
        /// The server's own identity: it is the sender of every outgoing message and the assignee
        /// of incoming messages it has claimed.
        /// </summary>
        private static string DefaultServerRecipient = "aquaBackEnd";

        #region Server interface

        public static void EnqueueMessageToServer(string _sender, object _obj)
        {
            // Eg. This message stores the FailureEvent reported from the agent to the server

            var startTime = Stopwatch.StartNew();
            // The server is always the receiver of incoming entries, and each one starts as
            // Waiting with no assignee.
            var queueEntry = new ProcessEngineIncomingQueue(_sender, DefaultServerRecipient,
                ProcessEngineQueueStatus.Waiting, null, _obj);
            NHibernateHelper.GetCurrentSession().Save(queueEntry);

            // Do NOT remove this conditional logging code branch: very useful for debugging!!
            if (queueEntry.ContentType != null)
                _Log.DebugFormat("Saving message took {0} ms. Message from agent {1}, size: {2}, type {3}, keyId: {4} ",
                    startTime.ElapsedMilliseconds, _sender,
                    queueEntry.Content != null ? queueEntry.Content.Length : 0, queueEntry.ContentType,
                    queueEntry.KeyId);
        }

        #endregion

        #region Client interface

        /// <summary>
        ///   Enqueue message for agent.
        /// </summary>
        /// <param name="_agent">The agent.</param>
        /// <param name="_obj">The object.</param>
        public static void EnqueueMessageToAgent(string _agent, object _obj)
        {
            // Eg. This message delivers the ExecutionRequest from the server to the agent

            var startTime = Stopwatch.StartNew();
            var queueEntry = new ProcessEngineOutgoingQueue(DefaultServerRecipient, _agent, ProcessEngineQueueStatus.Waiting, null, _obj);
            NHibernateHelper.GetCurrentSession().Save(queueEntry);

            _Log.DebugFormat("Saving message took {0} ms. Message to agent {1}, size: {2}, type {3}, keyId: {4} ",
                startTime.ElapsedMilliseconds, _agent,
                queueEntry.Content != null ? queueEntry.Content.Length : 0, queueEntry.ContentType,
                queueEntry.KeyId);
        }

        /// <summary>
        /// Gets the message from the queue for the server for a given agent. 
        /// </summary>
        /// <param name="_sender">The agent sending the message.</param>
        /// <returns>Message for client</returns>
        public static ProcessEngineIncomingQueue GetMessageFromAgent(string _sender)
        {
            var session = NHibernateHelper.GetCurrentSession();

            var startTime = Stopwatch.StartNew();
            // Returns the oldest entry from this sender that is Waiting, or that is Processing and
            // already assigned to the server. This means an entry left in Processing, for example
            // after a failed attempt, is picked up again rather than stranded. InsertDate ties are
            // broken by Id.
            var list = session.CreateCriteria(typeof(ProcessEngineIncomingQueue))
                .Add(Restrictions.Or(
                    Restrictions.Eq("Status", ProcessEngineQueueStatus.Waiting),
                    Restrictions.And(
                        Restrictions.Eq("Status", ProcessEngineQueueStatus.Processing),
                        Restrictions.Eq("AssignedId", DefaultServerRecipient))))
                .Add(Restrictions.Eq("Sender", _sender))
                .AddOrder(Order.Asc("InsertDate")).AddOrder(Order.Asc("Id"))
                .SetMaxResults(1).List<ProcessEngineIncomingQueue>();

            if (list == null || list.Count == 0)
                return null;

            var queueEntry = list.First();
            // The entry stays in the table marked Processing. It disappears only through
            // DeleteMessageFromClient, or is fetched again after
            // ScheduleMessageFromClientForRetry.
            queueEntry.Status = ProcessEngineQueueStatus.Processing;
            queueEntry.AssignedId = DefaultServerRecipient;
            session.SaveOrUpdate(queueEntry);

            _Log.DebugFormat(
                "Found entry in ProcessEngineIncomingQueue with id={0} (type: {2}) sent by agent '{1}'. Select & update took {3} ms.",
                queueEntry.Id, queueEntry.Sender, queueEntry.ContentType, startTime.ElapsedMilliseconds);
            return queueEntry;
        }


        /// <summary>
        /// Lists each sender once, in ascending order, if it has Waiting or Processing incoming
        /// entries. Processing is included so that entries being retried still count.
        /// </summary>
        public static IList<string> GetAgentsWithWaitingMessages()
        {
            var query =
                NHibernateHelper.GetCurrentSession()
                    .CreateQuery(
                        "select distinct processEngineIncomingQueue.Sender from ProcessEngineIncomingQueue processEngineIncomingQueue where processEngineIncomingQueue.Status in (:statuses) order by processEngineIncomingQueue.Sender asc");
            query.SetParameterList("statuses",
                new[] { ProcessEngineQueueStatus.Waiting, ProcessEngineQueueStatus.Processing });
            return query.List<string>();
        }


        public static void DeleteMessageFromClient(ProcessEngineIncomingQueue _entry)
        {
            _Log.InfoFormat(
                "Deleting processed entry in ProcessEngineIncomingQueue with id={0} (type: {2}) sent by agent '{1}'.",
                _entry.Id, _entry.Sender, _entry.ContentType);
            NHibernateHelper.GetCurrentSession().Delete(_entry);
        }

        /// <summary>
        /// Only Retries is incremented and the row is saved. Status stays Processing, so the next
        /// GetMessageFromAgent for this sender returns the same entry again unless an older one is
        /// waiting.
        /// </summary>
        public static void ScheduleMessageFromClientForRetry(ProcessEngineIncomingQueue _entry)
        {
            _entry.Retries += 1;
            _Log.InfoFormat(
                "Saving entry in ProcessEngineIncomingQueue for retry:  id={0} (type: {2}) sent by agent '{1}'. Retry: {3}.",
                _entry.Id, _entry.Sender, _entry.ContentType, _entry.Retries);
            NHibernateHelper.GetCurrentSession().SaveOrUpdate(_entry);
        }

        /// <summary>
        ///   Get the message for the agent. We start looping the queue in a breadth first traversal, then if no entry is found for
        ///   this agent, then loop on all its children.
        /// </summary>
        /// <param name="_agentCode">The agent code.</param>
        /// <param name="_type">The type of the message content.</param>
        /// <returns>Message</returns>
        public static ProcessEngineOutgoingQueue GetAndDeleteMessageForAgent(string _agentCode, Type _type)
        {
            var session = NHibernateHelper.GetCurrentSession();

            var typeName = _type.ToString();
            var messageId = 0; // Id of the message that we are going to return

            // We're doing a BFS traversal. This variable (acting as a simple FIFO queue) holds the unvisited nodes. 
            var agentQueue = new Queue<string>();
            agentQueue.Enqueue(_agentCode);

            // Breadth-first walk: the agent itself is checked first, then each pool that lists the
            // agent as a member. Only the first Waiting message of the requested type is taken.
            // Pools are queued only while visiting the original agent, so pools of pools are never
            // expanded.
            while (agentQueue.Count > 0)
            {
                // Query the DB to see if the agent (i.e. the node we're visiting) has any incoming messages: 
                var agent = agentQueue.Dequeue();
                // This query projects only the Id, mapped back onto an entity shell, so no row is
                // locked and no content is loaded while the agent and its pools are searched. The
                // full row is read and locked afterwards.
                var list = session.CreateCriteria(typeof(ProcessEngineOutgoingQueue))
                    .Add(Restrictions.Eq("Receiver", agent))
                    .Add(Restrictions.Eq("Status", ProcessEngineQueueStatus.Waiting))
                    .Add(Restrictions.Like("ContentType", typeName + "%"))
                    .AddOrder(Order.Asc("InsertDate")).AddOrder(Order.Asc("Id"))
                    .SetProjection(Projections.ProjectionList()
                        .Add(Projections.Property("Id"), "Id"))
                    .SetResultTransformer(Transformers.AliasToBean(typeof(ProcessEngineOutgoingQueue)))
                    .SetMaxResults(1)
                    .List<ProcessEngineOutgoingQueue>();

                // If there are actually incoming messages, we put the id of the message on our temp variable, and break the loop in order to get the entire message in the next query:

                if (list.Count > 0)
                {
                    messageId = list.First().Id;
                    break;
                }

                // If there are no incoming messages for our target node, we visit the children of the current nodes. NOTE: LoadTestProcessElementExecutions are only for a specific Agent => no children (they don't support horizontal scaling)
                else if (agent == _agentCode && _type != typeof(LoadTestProcessElementExecution))
                {
                    foreach (var child in AgentPoolCache.Instance.GetAllAgentPools()
                        .Where(pool => pool.AgentList.Any(a => a.Code == _agentCode))
                        .Select(pool => pool.Code))
                    {
                        agentQueue.Enqueue(child);
                    }
                }
            }

            // Update the entry and return it if the entry still exists: otherwise return null
            if (messageId == 0)
                return null;

            // The chosen row is read again by Id with an upgrade lock. If another server deleted
            // it between the two queries, nothing comes back and this call returns null.
            var list2 = session.CreateCriteria(typeof(ProcessEngineOutgoingQueue))
                .Add(Restrictions.Eq("Id", messageId))
                .SetLockMode(LockMode.Upgrade).List<ProcessEngineOutgoingQueue>();
            if (list2.Count == 0)
                // Another server has taken this element away from us
            {
                _Log.InfoFormat("The message Id:{0} has been already taken by an other agent", messageId);
                return null;
            }

            var queueEntry = list2.First();
            _Log.DebugFormat("Agent {0} is taking message Id:{1} (RefId:{2}) sent to {3}", _agentCode, queueEntry.Id,
                queueEntry.KeyId, queueEntry.Receiver);

            // The message is consumed by deleting it. The immediate flush sends the delete while
            // the row lock is held, so the same row cannot be handed out twice.
            session.Delete(queueEntry);
            session.Flush();

            return queueEntry;
        }

        ProcessEngineOutgoingQueue IProcessEngineQueueDataManager.GetAndDeleteMessageForAgent(string _agentCode, Type _type)
        {
            return GetAndDeleteMessageForAgent(_agentCode, _type);
        }

        /// <summary>
        /// Removes the oldest Waiting ExecutionRequest addressed directly to this agent for the
        /// given execution id. Pool-addressed requests are not considered. Returns null when none
        /// is found.
        /// </summary>
        public static ProcessEngineOutgoingQueue GetAndDeleteExecutionRequestForAgent(string _agentCode,
            int _peExecutionId)
        {
            var session = NHibernateHelper.GetCurrentSession();

            //Load matching outgoing request 
            var list = session.CreateCriteria(typeof(ProcessEngineOutgoingQueue))
                .Add(Restrictions.Eq("Receiver", _agentCode))
                .Add(Restrictions.Eq("Status", ProcessEngineQueueStatus.Waiting))
                .Add(Restrictions.Like("ContentType", typeof(ExecutionRequest) + "%"))
                .Add(Restrictions.Eq("KeyId", _peExecutionId))
                .AddOrder(Order.Asc("InsertDate")).AddOrder(Order.Asc("Id"))
                .SetMaxResults(1).List<ProcessEngineOutgoingQueue>();

            //Return null if the entrty has been already taken by another agent or was not there
            if (list == null || list.Count == 0)
                return null;

            var queueEntry = list.First();

            // Delete message
            _Log.InfoFormat(
                "Pending ExecutionRequest related to ExecutionId:{0} directed to agent:{1} has been removed from outgoing queue",
                queueEntry.KeyId, _agentCode);
            session.Delete(queueEntry);
            return queueEntry;
        }

        /// <summary>
        /// Looks only at the single oldest Waiting message for the agent. That message is deleted
        /// only if it is an ExecutionRequest. Otherwise nothing is removed and null is returned,
        /// even if ExecutionRequests exist further back in the queue.
        /// </summary>
        public static ProcessEngineOutgoingQueue GetAndDeleteExecutionRequestForAgentInFrontOfTheQueue(
            string _agentCode)
        {
            var session = NHibernateHelper.GetCurrentSession();

            //Load matching outgoing request 
            var list = session.CreateCriteria(typeof(ProcessEngineOutgoingQueue))
                .Add(Restrictions.Eq("Receiver", _agentCode))
                .Add(Restrictions.Eq("Status", ProcessEngineQueueStatus.Waiting))
                .AddOrder(Order.Asc("InsertDate")).AddOrder(Order.Asc("Id"))
                .SetMaxResults(1).List<ProcessEngineOutgoingQueue>();

            //Return null if the entrty has been already taken by another agent or was not there
            if (list == null || list.Count == 0)
                return null;

            var queueEntry = list.First();
            // Type.GetType returns null for a name it cannot resolve, and such an entry is then
            // treated as not being an ExecutionRequest.
            var contentType = Type.GetType(queueEntry.ContentType);

            // Exact type equality is used, so subclasses of ExecutionRequest are not removed here.
            if (typeof(ExecutionRequest).Equals(contentType))
            {
                // Delete message
                _Log.InfoFormat(
                    "Pending ExecutionRequest related to ExecutionId:{0} directed to agent:{1} has been removed from outgoing queue",
                    queueEntry.KeyId, _agentCode);
                session.Delete(queueEntry);
                return queueEntry;
            }

            return null;
        }

        /// <summary>
        /// Locks every Waiting message for this agent with the given KeyId, then deletes only the
        /// first one whose content type is a ProcessElementExecution or a subtype of it. Returns
        /// false if there is none.
        /// </summary>
        public static bool DeleteProcessElementExecutionForAgent(string _agentCode, int _peExecutionId)
        {
            var session = NHibernateHelper.GetCurrentSession();

            //Load matching outgoing request 
            var list = session.CreateCriteria(typeof(ProcessEngineOutgoingQueue))
                .Add(Restrictions.Eq("Receiver", _agentCode))
                .Add(Restrictions.Eq("Status", ProcessEngineQueueStatus.Waiting))
                .Add(Restrictions.Eq("KeyId", _peExecutionId))
                .AddOrder(Order.Asc("InsertDate")).AddOrder(Order.Asc("Id"))
                .SetLockMode(LockMode.Upgrade).List<ProcessEngineOutgoingQueue>();

            foreach (var queueEntry in list)
            {
                var contentType = Type.GetType(queueEntry.ContentType);
                if (typeof(ProcessElementExecution).IsAssignableFrom(contentType))
                {
                    session.Delete(queueEntry);
                    _Log.InfoFormat(
                        "Execution of type:{0} with Id:{1} directed to agent:{2} has been removed from outgoing queue",
                        queueEntry.ContentType, queueEntry.KeyId, _agentCode);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A null or empty agent list returns an empty result without running a query. Otherwise
        /// two grouped counts are made, one per queue, with agents that have no rows reported as 0.
        /// The counts include every status, not just Waiting.
        /// </summary>
        public static IList<ProcessEngineAgentQueueStatistic> GetQueueStatistics(IList<AgentServerBase> _agents)
        {
            if (_agents == null || _agents.Count == 0)
            {
                return new List<ProcessEngineAgentQueueStatistic>();
            }

            var session = NHibernateHelper.GetCurrentSession();

            // A duplicate code in _agents is harmless in the IN list. Each input agent still gets
            // its own result item.
            var queryAgentCodes = new List<string>();
            foreach (var agent in _agents)
            {
                queryAgentCodes.Add(agent.Code);
            }

            var outgoingMessageCountMap = new Dictionary<string, int>();
            var outgoingList = session.CreateQuery(
                    "select processEngineOutgoingQueue.Receiver, count(processEngineOutgoingQueue)  from ProcessEngineOutgoingQueue processEngineOutgoingQueue  where processEngineOutgoingQueue.Receiver in (:agentCodes) group by Receiver")
                .SetParameterList("agentCodes", queryAgentCodes).List<object[]>();
            foreach (var obj in outgoingList)
            {
                // The count comes back as a provider-specific numeric type, which is why it goes
                // through ToString and int.Parse rather than a cast. Add throws if the same
                // Receiver appears twice, which the group by prevents.
                outgoingMessageCountMap.Add((string)obj[0], int.Parse(obj[1].ToString()));
            }

            var incomingMessageCountMap = new Dictionary<string, int>();
            var incomingList = session.CreateQuery(
                    "select processEngineIncomingQueue.Sender, count(processEngineIncomingQueue)  from ProcessEngineIncomingQueue processEngineIncomingQueue  where processEngineIncomingQueue.Sender in (:agentCodes) group by Sender")
                .SetParameterList("agentCodes", queryAgentCodes).List<object[]>();
            foreach (var obj in incomingList)
            {
                incomingMessageCountMap.Add((string)obj[0], int.Parse(obj[1].ToString()));
            }

            var result = new List<ProcessEngineAgentQueueStatistic>();

            foreach (var agent in _agents)
            {
                var item = new ProcessEngineAgentQueueStatistic();
                item.AgentCode = agent.Code;
                item.AgentId = agent.Id;
                item.NumberOfMessagesOutgoingQueue =
                    outgoingMessageCountMap.ContainsKey(agent.Code) ? outgoingMessageCountMap[agent.Code] : 0;
                item.NumberOfMessagesIncomingQueue =
                    incomingMessageCountMap.ContainsKey(agent.Code) ? incomingMessageCountMap[agent.Code] : 0;
                result.Add(item);
            }

            return result;
        }

        /// <summary>
        /// Raw SQL bulk delete on the mapped table, which bypasses the session. Entities from this
        /// table already loaded in the session are not updated. Returns the number of rows deleted.
        /// </summary>
        public static int DeleteIncomingMessages(string _agentCode)
        {
            var session = NHibernateHelper.GetCurrentSession();
            return session.CreateSQLQuery("delete from PEIncomingQueue where Sender = :sender").SetString("sender", _agentCode).ExecuteUpdate();
        }

        /// <summary>
        /// This only deletes messages addressed to this exact agent code. Messages addressed to
        /// pools the agent belongs to are kept.
        /// </summary>
        public static int DeleteOutgoingMessages(string _agentCode)
        {
            var session = NHibernateHelper.GetCurrentSession();
            return session.CreateSQLQuery("delete from PEOutgoingQueue where Receiver = :receiver").SetString("receiver", _agentCode).ExecuteUpdate();
        }

        #endregion
    }
}
