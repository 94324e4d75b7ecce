/*
 * Adapts two delegates to NHibernate's transaction completion hooks: the first runs before the
 * transaction completes and the second after it, receiving whether it succeeded. Either delegate
 * may be null, and then that hook does nothing. The async variants call the same delegate
 * synchronously, ignore the cancellation token and return an already completed task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using NHibernate.Action;
using NHibernate.Transaction;

namespace aqua.DataAccess.NHibernateSupport
{
	public class GenericActionSynchronization : ITransactionCompletionSynchronization, IBeforeTransactionCompletionProcess, IAfterTransactionCompletionProcess
	{
		private readonly Action _BeforeCompletion;
		private readonly Action<bool> _AfterCompletion;
		public GenericActionSynchronization(Action action, Action<bool> onCompletion)
		{
			_BeforeCompletion = action;
			_AfterCompletion = onCompletion;
		}

		public void ExecuteAfterTransactionCompletion(bool success)
		{
			_AfterCompletion?.Invoke(success);
		}

		public Task ExecuteAfterTransactionCompletionAsync(bool success, CancellationToken cancellationToken)
		{
			_AfterCompletion?.Invoke(success);
			return Task.CompletedTask;
		}

		public void ExecuteBeforeTransactionCompletion()
		{
			_BeforeCompletion?.Invoke();
		}

		public Task ExecuteBeforeTransactionCompletionAsync(CancellationToken cancellationToken)
		{
			_BeforeCompletion?.Invoke();
			return Task.CompletedTask;
		}
	}
}
