/*
 * A custom criteria node that holds a search term and the properties to search in, both wrapped as
 * DevExpress operands. The constructor turns each property name into an OperandProperty in list
 * order and the term into an OperandValue. The Properties getter returns the node's own list, so
 * adding to that list changes the node itself.
 */
using System;
using System.Collections.Generic;
using DevExpress.Data.Filtering;

namespace aqua.DataAccess.Filtering {
	public class FullTextSearchOperator : CriteriaOperator {
		OperandValue _SearchTerm;

		List<OperandProperty> _Properties = new List<OperandProperty>();

		public FullTextSearchOperator(List<String> _properties, string _searchTerm) {
			foreach (string propertyName in _properties) {
				_Properties.Add(new OperandProperty(propertyName));
			}

			_SearchTerm = new OperandValue(_searchTerm);
		}

		public OperandValue SearchTerm {
			get { return _SearchTerm; }
		}

		public List<OperandProperty> Properties {
			get { return _Properties; }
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
	}
}
