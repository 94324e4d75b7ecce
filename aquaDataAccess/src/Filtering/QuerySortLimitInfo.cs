/*
 * Describes the ordering and optional row limit for a query. It holds an ordered list of sort
 * columns, each with a name, a direction and a case-insensitivity flag, plus a nullable maximum.
 * AddOrderColumn returns the same instance so calls can be chained, and columns keep the order in
 * which they were added.
 */
using System.Collections.Generic;

using DevExpress.Data.Filtering;

namespace aqua.DataAccess.Filtering {
	public class QuerySortLimitInfo {
		private int? _MaxResults; // can be null 
		private IList<QuerySortColumnInfo> _OrderByFields;


		/// <summary>
		/// Returns one shared instance, created once, with no columns and no limit. Columns added
		/// or a limit set through it are seen by every later caller of None.
		/// </summary>
		public static QuerySortLimitInfo None {
			get {
				return _None;
			}
		}

		public QuerySortLimitInfo() {
			_OrderByFields = new List<QuerySortColumnInfo>();
		}

		public QuerySortLimitInfo AddOrderColumn(string _name, QuerySortColumnInfo.SortMode _sortMode) {
			_OrderByFields.Add(new QuerySortColumnInfo(_name, _sortMode));
			return this;
		}


		/// <summary>
		/// The two-argument overload leaves CaseInsensitiveSorting at its default of false.
		/// </summary>
		public QuerySortLimitInfo AddOrderColumn(string _name, QuerySortColumnInfo.SortMode _sortMode, bool _caseInsensitiveSorting) {
			var sortInfo = new QuerySortColumnInfo(_name, _sortMode);
			sortInfo.CaseInsensitiveSorting = _caseInsensitiveSorting;
			_OrderByFields.Add(sortInfo);
			return this;
		}

		public int? MaxResults {
			get {
				return _MaxResults;
			}
			set {
				_MaxResults = value;
			}
		}

		/// <summary>
		/// Returns the instance's own list, not a copy, so changes to it alter the sort order.
		/// </summary>
		public IList<QuerySortColumnInfo> OrderByFields {
			get {
				return _OrderByFields;
			}
		}

		private static QuerySortLimitInfo _None = new QuerySortLimitInfo();
	}

	public class QuerySortColumnInfo {

		#region Enums
		public enum SortMode {
			Ascending,
			Descending
		};
		#endregion


		#region Member Fields

		private string _Name;
		private SortMode _Sorting;
		private bool _CaseInsensitiveSorting;

		#endregion

		#region C'tor/D'tor

		public QuerySortColumnInfo(string _Name, SortMode _Sorting) {
			this._Name = _Name;
			this._Sorting = _Sorting;
		}
		#endregion

		#region Properties

		public string Name {
			get {
				return _Name;
			}

			set {
				_Name = value;
			}
		}

		public SortMode Sorting {
			get {
				return _Sorting;
			}

			set {
				_Sorting = value;
			}
		}

		public bool CaseInsensitiveSorting {
			get {
				return _CaseInsensitiveSorting;
			}

			set {
				_CaseInsensitiveSorting = value;
			}
		}

		#endregion
	}
}
