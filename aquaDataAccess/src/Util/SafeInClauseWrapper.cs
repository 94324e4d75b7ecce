using System;
using System.Text;

using NHibernate;
using NHibernate.Criterion;
using aqua.DataAccess.Util;
using aqua.DataAccess;
using aqua.DataAccess.DataFetch;
using aqua.Utils.Touples;
using System.Collections.Generic;
using System.Linq;
using log4net;

namespace aqua.DataAccess.Util
{
	/// <summary>
	/// Used in poor mans ORM as a secure way of taking care of huge IN Clauses
	/// that fails in Oracle due to the count limitation.
	/// Must be used wherever IN clauses are used in the poor mans ORM.
	/// </summary>
	public class SafeInClauseWrapper
	{
		#region EventLog

		private static ILog _Log = LogManager.GetLogger(typeof(SafeInClauseWrapper));

		#endregion

		/// <summary>
		/// Applies to every chunking helper process-wide. Changing it logs a warning. It must be
		/// positive, or the loops never shrink their lists.
		/// </summary>
		public static int DefaultMaxElementCountInClause
		{
			get
			{
				return _DefaultMaxElementCountInClause;
			}
			set
			{
				_DefaultMaxElementCountInClause = value;
				_Log.WarnFormat("Setting DefaultMaxElementCountInClause to {0}", _DefaultMaxElementCountInClause);
			}
		}

		private IList<Pair<String, object>> _Parameters;
		private static int _DefaultMaxElementCountInClause = 1000;

		private String _WhereClause;

		public string WhereClause
		{
			get { return _WhereClause; }
		}

		public void SetParameters(IQuery _query)
		{
			if (_Parameters != null)
			{
				foreach (var param in _Parameters)
				{
					BaseObjectDataFetchManager.SetParameterValue(_query, param);
				}
			}
		}

		public SafeInClauseWrapper(String _propertyName, IList<Int32> _values,
			String _paramPrefix)
			: this(_propertyName, _values, _paramPrefix, SafeInClauseWrapper.DefaultMaxElementCountInClause)
		{

		}

		private SafeInClauseWrapper(String _propertyName, IList<Int32> _values,
			String _paramPrefix, Int32 _maxCount)
		{
			_Parameters = new List<Pair<String, object>>();

			StringBuilder sbClause = new StringBuilder();

			// " ( 0=1 " makes an empty list match nothing and lets every chunk begin with "or".
			// Example: 1200 values with prefix p give "( 0=1 or prop in (:p0) or prop in (:p1) )".
			sbClause.AppendFormat(" ( 0=1 ");

			Int32 i = 0;
			while (_values.Count > 0)
			{
				List<int> part = _values.Take(_maxCount).ToList();
				_values = _values.Skip(_maxCount).ToList();

				String paramName = String.Format("{0}{1}", _paramPrefix, i);
				sbClause.AppendFormat("or {0} in (:{1}) ", _propertyName, paramName);

				// Each chunk list is bound under its own parameter name by SetParameters. That
				// method must be called on the query that uses WhereClause.
				_Parameters.Add(new Pair<string, object>(paramName, part));
				i++;
			}

			sbClause.AppendFormat(" ) ");

			_WhereClause = sbClause.ToString();
		}

		/// <summary>
		/// Prepares the safe in cluase - regular safe in clause limits preparation.
		/// </summary>
		/// <param name="_parameterName">Name of the _parameter.</param>
		/// <param name="_values">The _values.</param>
		/// <param name="_splitSize">The maximum number of values in one IN clause.</param>
		/// <returns></returns>
		private static ICriterion PrepareSafeInCluase(String _parameterName, IList<Int32> _values, Int32 _splitSize)
		{
			// A null or empty list yields "1=0", which matches no rows, instead of an empty IN
			// clause.
			if (_values == null || _values.Count == 0)
			{
				return Expression.Sql("1=0");
			}

			ICriterion criterion = null;

			var maxCount = _splitSize;

			while (_values.Count > 0)
			{
				var part = _values.Take(maxCount).ToList();
				_values = _values.Skip(maxCount).ToList();

				var inPartCriterion = Restrictions.In(_parameterName, part.ToArray());

				if (criterion == null)
				{
					criterion = inPartCriterion;
				}
				else
				{
					// The chunks are chained into a nested OR, one IN restriction per chunk.
					criterion = Restrictions.Or(criterion, inPartCriterion);
				}
			}

			return criterion;
		}

		public static ICriterion PrepareSafeInCluase(String _parameterName, IList<Int32> _values)
		{
			return PrepareSafeInCluase(_parameterName, _values, DefaultMaxElementCountInClause);
		}
	}
}
