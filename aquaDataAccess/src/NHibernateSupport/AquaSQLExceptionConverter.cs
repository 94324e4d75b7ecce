/*
 * Turns ADO errors raised by NHibernate into exceptions: a database message containing the
 * lowercase text "deadlock" becomes a DeadlockADOException carrying a dump of other threads with
 * NHibernate methods on their stack, and every other error becomes a GenericADOException.
 */
using System;
using NHibernate.Exceptions;

namespace aqua.DataAccess.NHibernateSupport
{
	public class AquaSQLExceptionConverter : ISQLExceptionConverter
	{
		public AquaSQLExceptionConverter(IViolatedConstraintNameExtracter extracter)
		{

		}

		public Exception Convert(AdoExceptionContextInfo _exceptionInfo)
		{
			if (_exceptionInfo.SqlException.Message.Contains("deadlock"))
			{
				using (var processIntrospectionHelper = new aqua.Utils.ProcessIntrospectionHelper())
				return new aqua.Exceptions.DeadlockADOException(
					_exceptionInfo.Message, _exceptionInfo.SqlException, _exceptionInfo.Sql, processIntrospectionHelper.DumpOtherThreadsWithMethodOnStack("NHibernate"));
			}
			else
				return new GenericADOException(_exceptionInfo.Message, _exceptionInfo.SqlException, _exceptionInfo.Sql);
		}
	}
}
