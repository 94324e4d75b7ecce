/*
 * Runs a background polling loop that drains agent messages queued in every customer database and
 * applies them to process executions. Start launches Run on its own thread, and Stop clears a
 * volatile flag and joins, so shutdown waits for the current pass to end. Each pass takes one
 * message per waiting sender in its own committed transaction and dispatches it through
 * ProcessMessage. The message is then deleted, or on failure rescheduled or dropped according to a
 * configurable retry limit. Status updates are recorded against their process element execution
 * and, once a test step finishes, move the test job on to its next step.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using aqua.BusinessLogic.ServerSide;
using aqua.DataAccess;
using aqua.DataAccess.NHibernateSupport;
using aqua.DataAccess.Util;
using aqua.Dto;
using aqua.Dto.Attachments;
using aqua.Dto.ProcessEngine;
using aqua.Dto.ProcessEngine.LoadTest;
using aqua.Dto.ProcessEngine.Queue;
using aqua.Dto.TestScenarios;
using aqua.Utils;
using log4net;

namespace aqua.BusinessLogic.ProcessEngine
{
	public class WorkFlowController
	{
		/// <summary>
		/// Read by the worker thread on each loop iteration; volatile so a Stop call from another
		/// thread is seen without a cached value.
		/// </summary>
		private volatile bool _ContinueRunning = true;

		private System.Threading.Thread _Thread = null;

		public void Start()
		{
			this._Thread = new System.Threading.Thread(Run);
			this._Thread.Start();
		}

		public void Stop()
		{
			if (this._Thread == null)
			{
				_Log.Info("Workflow controller wasn't started");
			}
			else
			{
				_Log.Info("- Stopping workflow controller");
				this._ContinueRunning = false;
				// Join blocks until the current pass over all customer databases ends, plus up to
				// the one-second idle sleep.
				this._Thread.Join();
				_Log.Info("- Workflow controller stopped");
			}
		}

		protected void Run()
		{
			// Default retry limit; a missing or unparsable ProcessEngineMaxRetries setting leaves
			// it at 5.
			int maxRetries = 5;
			if (ConfigurationManager.AppSettings["ProcessEngineMaxRetries"] != null)
			{
				try
				{
					maxRetries = Int32.Parse(ConfigurationManager.AppSettings["ProcessEngineMaxRetries"]);
				}
				catch (Exception)
				{ }
			}

			// The flag is checked only between passes, so a stop request takes effect after the
			// pass across all customer databases completes.
			while (this._ContinueRunning)
			{
				// Shared by the delegate across all customer databases in this pass, so the loop
				// skips sleeping whenever any database had work.
				bool anyMessageProcessed = false;
				MultiCustomerDatabaseIterator.ExecuteForAllCustomerDatabases(false, delegate
				{
					IList<string> senders = null;

					using (new ReadOnlySessionScope())
					{
						try
						{
							// If this read fails, senders stays null and this customer database is
							// skipped for this pass.
							senders = ProcessEngineQueueDataManager.GetAgentsWithWaitingMessages();
						}
						catch (Exception e)
						{
							_Log.Error("Error while getting list of agents sending messaged", e);
						}
					}

					if (senders != null && senders.Count > 0)
					{
						_Log.DebugFormat("Found waiting messages from {0} different agent(s)", senders.Count);

						ProcessEngineIncomingQueue messageFromClient;
						// Only one message per sender is fetched per pass, so waiting agents are
						// served in turns.
						foreach (string sender in senders)
						{
							messageFromClient = null;

							try
							{
								using (ReadWriteSessionScope scope = new ReadWriteSessionScope())
								{
									// The fetch is committed on its own, before processing starts
									// and separately from the work the message triggers.
									messageFromClient = ProcessEngineQueueDataManager.GetMessageFromAgent(sender);

									scope.Commit();
								}

								if (messageFromClient == null)
								{
									// Returning from the delegate ends the remaining senders of
									// this customer database for this pass, not only this sender.
									return;
								}

								// Both sides use local time; a message waiting more than 30
								// seconds is logged as delayed.
								TimeSpan timeAgo = DateTime.Now - messageFromClient.InsertDate;
								if (timeAgo.TotalSeconds > 30)
								{
									_Log.InfoFormat("Message from agent is being processed {0} seconds after enqueuing. Agent: {1}, KeyId: {2}, QueueId: {3}, Type: {4}, InsertDate: {5}",
									                timeAgo.TotalSeconds, messageFromClient.Sender, messageFromClient.KeyId, messageFromClient.Id, messageFromClient.ContentType, messageFromClient.InsertDate);
								}

								object contentObj = messageFromClient.ContentAsObject;
								this.ProcessMessage(contentObj);

								using (ReadWriteSessionScope scope = new ReadWriteSessionScope())
								{
									// The message is deleted only after ProcessMessage returns; an
									// exception before this point leaves it queued for the retry
									// handling below.
									ProcessEngineQueueDataManager.DeleteMessageFromClient(messageFromClient);
									scope.Commit();
								}

								anyMessageProcessed = true;
							}
							catch (Exception ex)
							{
								if (messageFromClient != null)
								{
									try
									{
										// With maxRetries 5, a message whose Retries is 0 to 4 is
										// rescheduled and one whose Retries is 5 or more is
										// deleted.
										if (messageFromClient.Retries < maxRetries)
										{
											_Log.WarnFormat("Cannot process message Id={0} (type: {1}) from agent {2} because of failure ({3}). Message will be scheduled for reprocessing (retries: {4}) ",
											                messageFromClient.Id, messageFromClient.ContentType, messageFromClient.Sender, ex.GetType().ToString() + " - " + ex.Message, messageFromClient.Retries);

											using (ReadWriteSessionScope scope = new ReadWriteSessionScope())
											{
												ProcessEngineQueueDataManager.ScheduleMessageFromClientForRetry(messageFromClient);
												scope.Commit();
											}
										}
										else
										{
											string msg = string.Format("Cannot process message Id={0} (type: {1}) from agent {2} because of failure (already tried {3} times). Message will be deleted.",
											                           messageFromClient.Id, messageFromClient.ContentType, messageFromClient.Sender, messageFromClient.Retries);
											_Log.Error(msg, ex);

											using (ReadWriteSessionScope scope = new ReadWriteSessionScope())
											{
												ProcessEngineQueueDataManager.DeleteMessageFromClient(messageFromClient);
												scope.Commit();
											}
										}
									}
									catch (Exception e)
									{
										// Failures while rescheduling or deleting are logged here
										// so one bad message does not end the loop.
										_Log.Error("Unexpected exception occurred when trying to deal with previous exception: ", e);
									}
								}
								else
								{
									// Reached when the failure came before any message was
									// obtained, so there is nothing to reschedule or delete.
									_Log.Error("Error while processing a messaging in ProcessEngine (agent: " + sender + ").", ex);
								}
							}
						}
					}
				}
				);

				// Sleeps one second only when no database yielded a message, so busy queues are
				// drained back to back.
				if (!anyMessageProcessed)
				{
					System.Threading.Thread.Sleep(1000);
				}
			}
		}

		/// <summary>
		/// Dispatches on the runtime type, and timing is logged only for status updates. An unknown
		/// type is logged and returns normally, so Run deletes it like a processed message.
		/// </summary>
		protected void ProcessMessage(object _obj)
		{
			Stopwatch watch = new Stopwatch();
			watch.Start();

			if (_obj is ProcessElementStatusUpdate)
			{
				ProcessElementStatusUpdate statusUpdate = (ProcessElementStatusUpdate)_obj;
				this.ProcessStatusUpdate(statusUpdate);

				_Log.DebugFormat("Processing of ProcessElementStatusUpdate took {0} ms. PEEId: {1}, Agent: {2}",
				                 watch.ElapsedMilliseconds, statusUpdate.ProcessElementExecutionId, statusUpdate.Agent);
			}
			else if (_obj is AgentBoundScreenShot)
			{
				this.ProcessScreenShot((AgentBoundScreenShot)_obj);
			}
			else
			{
				_Log.Error("Received message with body of unknown type " + _obj.GetType().FullName);
			}
		}

		/// <summary>
		/// Exceptions here are logged and swallowed, so Run treats the message as processed and
		/// deletes it even when the upload failed.
		/// </summary>
		private void ProcessScreenShot(AgentBoundScreenShot _screenShot)
		{
			try
			{
				_screenShot.ScreenShot.CheckSum = HashUtil.GetIncorrectMD5Hash(_screenShot.ScreenShot.Image);

				using (ReadWriteSessionScope scope = new ReadWriteSessionScope())
				{
					AttachmentDataManager.UploadScreenShot(_screenShot.ScreenShot);
					scope.Commit();
				}
			}
			catch (Exception e)
			{
				_Log.Error("Exception during saving of incoming screenshot", e);
			}
		}

		/// <summary>
		/// Works in two transactions. The first records the update, its log messages and any load
		/// test samples, and lets a finished element hand control to its parent runner. The second
		/// runs only when the step finished and the update was not a timeout, and advances the job.
		/// testJobId and ownerHashcode carry ids from the first transaction to the second.
		/// </summary>
		protected void ProcessStatusUpdate(ProcessElementStatusUpdate _su)
		{
			bool stepFinished = false;
			int testJobId = 0;
			int ownerHashcode = 0;

			using (ReadWriteSessionScope scope = new ReadWriteSessionScope())
			{
				aqua.Dto.ProcessEngine.ProcessElementExecution processElementExecution;

				NHibernate.ISession session = scope.Session;

				if (_su is LoadTestProcessElementStatusUpdate)
				{
					_Log.Info("Processing status update from LoadTestProcessElementExecution " + _su.ProcessElementExecutionId);

					LoadTestProcessElementStatusUpdate ltpesu = _su as LoadTestProcessElementStatusUpdate;

					processElementExecution = TestScenarioDataManager.GetProcessElementExecution(_su.ProcessElementExecutionId, false);

					foreach (LoadTestSample sample in ltpesu.SampleList)
					{
						session.SaveOrUpdate(sample);
						// After SaveOrUpdate the foreign key is set by raw SQL, tying each sample
						// row to this execution id.
						session.CreateSQLQuery("UPDATE LoadTestSample SET ProcessElementExecutionId=? WHERE ID=?")
							.SetInt32(0, _su.ProcessElementExecutionId)
							.SetInt32(1, sample.Id)
							.ExecuteUpdate();
					}
				}
				else
				{
					_Log.Info("Processing status update from ProcessElementExecution " + _su.ProcessElementExecutionId);
					processElementExecution = TestScenarioDataManager.GetProcessElementExecution(_su.ProcessElementExecutionId, false);
				}

				// For an unknown execution id, log messages and status are skipped but the scope
				// still commits, including any load test samples saved above.
				if (processElementExecution != null)
				{
					foreach (ExecutionLogMessage logMessage in _su.ExecutionLogMessages)
					{
						logMessage.ProcessElementExecutionId = _su.ProcessElementExecutionId;
						session.SaveOrUpdate(logMessage);
					}

					processElementExecution.AddStatusUpdate(_su);

					testJobId = processElementExecution.TestJobExecution.Id;
					// Holds the test step execution id, which the second transaction passes to
					// CheckSubsequentAutomatedStepAlreadyHandled.
					ownerHashcode = processElementExecution.TestStepExecution.Id;

					if (processElementExecution.IsFinished())
					{
						ProcessElementRunnerFactory factory = new ProcessElementRunnerFactory();
						// The runner for the parent building block decides what follows once this
						// element is finished.
						IProcessBuildingBlockRunner runner = (IProcessBuildingBlockRunner)factory.CreateRunner(processElementExecution.ProcessingElement.ParentBuildingBlock);
						_Log.Info("Process element " + processElementExecution.ProcessingElement.Id + " was finished, passing control over to its parent");
						runner.Finished(processElementExecution.ProcessingElement, processElementExecution.TestStepExecution);
					}

					stepFinished = processElementExecution.TestStepExecution.IsFinished();
					TestCaseDataManager.UpdateLastExecutionFields(processElementExecution.TestJobExecution);
				}
				scope.Commit();
			}

			// A TimedOut update never advances the job, even when its step is finished.
			if (stepFinished && _su.ExecutionStatus != ProcessElementExecutionStatus.TimedOut)
			{
				using (ReadWriteSessionScope scope = new ReadWriteSessionScope())
				{
					NHibernate.ISession session = scope.Session;

					_Log.Info("The last process element finished a test step execution, moving on to further test steps");

					AutomatedTestJobExecution testJobExecution = TestScenarioDataManager.GetTestJobExecutionById(testJobId, false, false) as AutomatedTestJobExecution;
					// Advancing is skipped when the job reports that the follow-up for this step
					// id was already handled.
					if (!testJobExecution.CheckSubsequentAutomatedStepAlreadyHandled(ownerHashcode))
					{
						// The scenario is resumed only when ExecuteNextTestStep returns true and
						// the job belongs to a scenario execution.
						if (ServerTestScenarioManager.ExecuteNextTestStep(testJobExecution))
						{
							if (testJobExecution.TestScenarioExecution != null)
								ServerTestScenarioManager.ResumeAutomatedExecutionOfTestScenario(testJobExecution.TestScenarioExecution.Id);
						}
					}
					scope.Commit();
				}
			}
		}

		private static ILog _Log = LogManager.GetLogger(typeof(WorkFlowController));
	}
}
