/*
 * Produces the query fragment for a time span stored as an amount plus a unit. It asks the shared
 * context to render both properties. It then multiplies the amount by the multiplier that
 * TimeSpanWithUnit gives for the stored unit, so values in different units compare on one scale.
 */
using System.Linq;
using System.Text;
using DevExpress.Data.Filtering;
using log4net;
using aqua.Dto;

namespace aqua.DataAccess.Filtering.HQLGenerators
{
	public class TimeSpanWithUnitOperatorHQLGenerator : IOperatorHQLGenerator
	{
		private TimeSpanWithUnitOperator _Operator;

		private OperatorHQLContext _Context;

		public TimeSpanWithUnitOperatorHQLGenerator(TimeSpanWithUnitOperator _operator, OperatorHQLContext _context)
		{
			_Operator = _operator;
			_Context = _context;
		}

		public string GetQueryString()
		{
			string tsPropertyString = _Context.GetQueryString(_Operator.TimeSpanProperty);
			string UnitPropertyString = _Context.GetQueryString(_Operator.UnitProperty);

			// If either property can't be rendered, null is returned and no fragment is produced.
			if (tsPropertyString == null || UnitPropertyString == null)
			{
				return null;
			}
			return GetHQLStringForNormalization(tsPropertyString, UnitPropertyString);			
		}

		public static string GetHQLStringForNormalization(string timeSpanProperty, string unitProperty)
		{			
			StringBuilder sb = new StringBuilder();			
			sb.Append("( ");
			sb.Append(timeSpanProperty);
			sb.Append(" * case ");
			// Each branch compares the unit column with the enum's integer value. For example, for
			// properties t and u the text begins "( t * case when u = ...".
			sb.Append("  when " + unitProperty + " = " + ((int)TimeUnit.Minute).ToString() + " then " + TimeSpanWithUnit.GetMultiplierForTimeUnit(TimeUnit.Minute).ToString() + " ");
			sb.Append("  when " + unitProperty + " = " + ((int)TimeUnit.Day).ToString() + " then " + TimeSpanWithUnit.GetMultiplierForTimeUnit(TimeUnit.Day).ToString() + " ");
			sb.Append("  when " + unitProperty + " = " + ((int)TimeUnit.Hour).ToString() + " then " + TimeSpanWithUnit.GetMultiplierForTimeUnit(TimeUnit.Hour).ToString() + " ");
			sb.Append("  when " + unitProperty + " = " + ((int)TimeUnit.Second).ToString() + " then " + TimeSpanWithUnit.GetMultiplierForTimeUnit(TimeUnit.Second).ToString() + " ");
			sb.Append("  when " + unitProperty + " = " + ((int)TimeUnit.Month).ToString() + " then " + TimeSpanWithUnit.GetMultiplierForTimeUnit(TimeUnit.Month).ToString() + " ");
			sb.Append("  when " + unitProperty + " = " + ((int)TimeUnit.Year).ToString() + " then " + TimeSpanWithUnit.GetMultiplierForTimeUnit(TimeUnit.Year).ToString() + " ");
			// A case with no else yields null for any unit not listed, which makes the whole
			// product null.
			sb.Append(" end ");
			sb.Append(" )");
			return sb.ToString();
		}
	}
}
