/*
 * A custom criteria node that carries a prefix, a number length and the property it applies to.
 * All three are fixed at construction and exposed read-only. When FormatIdOperatorHQLGenerator
 * turns the node into query text, it uses only the wrapped property; the prefix and length play no
 * part there.
 */
using System;
using DevExpress.Data.Filtering;

namespace aqua.DataAccess.Filtering {
	[Serializable]
	public class FormatIdOperator : CriteriaOperator {
		private String _Prefix;
		private int _NumberLength;

		private OperandProperty _Property;

		public String Prefix {
			get { return _Prefix; }
		}

		public int NumberLength {
			get { return _NumberLength; }
		}

		public OperandProperty Property {
			get { return _Property; }
		}

		public FormatIdOperator(String _Prefix, int _NumberLength, OperandProperty _Property) {
			this._Prefix = _Prefix;
			this._NumberLength = _NumberLength;
			this._Property = _Property;
		}

		public override T Accept<T>(ICriteriaVisitor<T> visitor) {
			throw new NotImplementedException();
		}

		public override void Accept(ICriteriaVisitor visitor) {
			throw new NotImplementedException();
		}

		protected override CriteriaOperator CloneCommon() {
			throw new NotImplementedException();
		}
	}
}
