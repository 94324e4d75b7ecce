/*
 * A custom criteria node that pairs a time-span property with the property holding its unit. Both
 * operands are fixed at construction and exposed read-only; how they are interpreted is left to
 * the code that consumes the node.
 */
using System;
using DevExpress.Data.Filtering;

namespace aqua.DataAccess.Filtering {
	[Serializable]
	public class TimeSpanWithUnitOperator : CriteriaOperator {
		private OperandProperty _TimeSpanProperty;
		private OperandProperty _UnitProperty;

		public TimeSpanWithUnitOperator(OperandProperty _timeSpanProperty, OperandProperty _unitProperty) {
			_TimeSpanProperty = _timeSpanProperty;
			_UnitProperty = _unitProperty;
		}

		public override void Accept(ICriteriaVisitor visitor) {
			throw new NotImplementedException();
		}

		public override T Accept<T>(ICriteriaVisitor<T> visitor) {
			throw new NotImplementedException();
		}

		protected override CriteriaOperator CloneCommon() {
			throw new NotImplementedException();
		}

		public OperandProperty TimeSpanProperty {
			get { return _TimeSpanProperty; }
		}

		public OperandProperty UnitProperty {
			get { return _UnitProperty; }
		}
	}
}
