/*
 * A hand-written typed data set that holds one table of defect enclosures, in the shape of a
 * generated one. The set's constructor builds the table and registers it. The deserializing
 * constructor instead finds the restored table by name. The table defines its columns and key,
 * creates EnclosuresRow objects through the row-type overrides, and enumerates them typed. Every
 * row getter reads through one helper, which turns DBNull into StrongTypingException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Runtime.Serialization;

namespace aqua.Dto
{
    /// <summary>
    /// The enclosures (description, notes, replication procedure, resolution) of a defect, kept as
    /// a data set whose XML is the defect's description. Table "Enclosures", one row per enclosure.
    /// </summary>
    [Serializable]
    public class dsDefectEnclosures : DataSet
    {
        /// <summary>
        /// Set by both constructors. After deserialization it is null if no restored table is named
        /// "Enclosures".
        /// </summary>
        private EnclosuresDataTable _Enclosures;

        public dsDefectEnclosures()
        {
            // DataSetName becomes the root element name when the set is written as XML.
            DataSetName = "dsDefectEnclosures";
            _Enclosures = new EnclosuresDataTable();
            Tables.Add(_Enclosures);
        }

        protected dsDefectEnclosures(SerializationInfo _info, StreamingContext _context)
            : base(_info, _context)
        {
            // The base constructor has already restored the tables, so this only recovers the
            // typed reference by the name the table was given.
            _Enclosures = (EnclosuresDataTable)Tables["Enclosures"];
        }

        public EnclosuresDataTable Enclosures
        {
            get { return _Enclosures; }
        }

        /// <summary>
        /// The table of enclosures; its rows are <see cref="EnclosuresRow"/>s. The Id column counts
        /// up by itself.
        /// </summary>
        [Serializable]
        public class EnclosuresDataTable : DataTable, IEnumerable<EnclosuresRow>
        {
            public EnclosuresDataTable()
                : base("Enclosures")
            {
                // Id counts from 1 in steps of 1, so rows created in turn get 1, 2, 3. Id is
                // non-null and unique, so reading Id never throws for these rows.
                DataColumn id = Columns.Add("Id", typeof(int));
                id.AutoIncrement = true;
                id.AutoIncrementSeed = 1;
                id.AutoIncrementStep = 1;
                id.AllowDBNull = false;
                id.Unique = true;
                Columns.Add("EnclosureType", typeof(int));
                Columns.Add("Enclosure", typeof(string));
                // Date (a long) and DateX (a DateTime) are separate columns. Nothing here keeps
                // them in step.
                Columns.Add("Date", typeof(long));
                Columns.Add("Text", typeof(string));
                Columns.Add("DateX", typeof(DateTime));
                Columns.Add("EditorName", typeof(string));
                Columns.Add("DateText", typeof(string));
                Columns.Add("PlainText", typeof(string));
                Columns.Add("EditorId", typeof(int));
                // The key lets Rows.Find look a row up by Id. Adding a row whose Id is already
                // present throws ConstraintException.
                PrimaryKey = new[] { id };
            }

            /// <summary>
            /// The base constructor restores columns and key. Adding them here again would clash
            /// with the restored ones.
            /// </summary>
            protected EnclosuresDataTable(SerializationInfo _info, StreamingContext _context)
                : base(_info, _context)
            {
            }

            /// <summary>
            /// The index is the row's position in Rows, not its Id.
            /// </summary>
            public EnclosuresRow this[int _index]
            {
                get { return (EnclosuresRow)Rows[_index]; }
            }

            public EnclosuresRow NewEnclosuresRow()
            {
                // NewRow goes through NewRowFromBuilder, so the cast holds. The row stays detached
                // until it is added.
                return (EnclosuresRow)NewRow();
            }

            public void AddEnclosuresRow(EnclosuresRow _row)
            {
                Rows.Add(_row);
            }

            /// <summary>
            /// Adds an enclosure; its Id is the next free one.
            /// </summary>
            public EnclosuresRow AddEnclosuresRow(int _enclosureType, string _enclosure, long _date, string _text, DateTime _dateX, string _editorName, string _dateText, string _plainText, int _editorId)
            {
                // Null string arguments become DBNull through the setters. The int, long and
                // DateTime arguments are always stored.
                EnclosuresRow row = NewEnclosuresRow();
                row.EnclosureType = _enclosureType;
                row.Enclosure = _enclosure;
                row.Date = _date;
                row.Text = _text;
                row.DateX = _dateX;
                row.EditorName = _editorName;
                row.DateText = _dateText;
                row.PlainText = _plainText;
                row.EditorId = _editorId;
                Rows.Add(row);
                return row;
            }

            public void RemoveEnclosuresRow(EnclosuresRow _row)
            {
                // Unlike row.Delete, Remove detaches the row at once. It then leaves no Deleted
                // entry for GetChanges.
                Rows.Remove(_row);
            }

            /// <summary>
            /// This override and NewRowFromBuilder make every row the table creates an
            /// EnclosuresRow, which all casts in this file rely on.
            /// </summary>
            protected override Type GetRowType()
            {
                return typeof(EnclosuresRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder _builder)
            {
                return new EnclosuresRow(_builder);
            }

            protected override DataTable CreateInstance()
            {
                // Clone creates its copy through this, so clones stay typed.
                return new EnclosuresDataTable();
            }

            public IEnumerator<EnclosuresRow> GetEnumerator()
            {
                // Yields rows in Rows order, and this includes rows marked Deleted before
                // AcceptChanges. Reading a field of such a row throws.
                foreach (DataRow row in Rows)
                {
                    yield return (EnclosuresRow)row;
                }
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }

        /// <summary>
        /// One enclosure. Reading a column that is null throws StrongTypingException, as in
        /// generated typed data sets; the Is...Null methods tell.
        /// </summary>
        public class EnclosuresRow : DataRow
        {
            protected internal EnclosuresRow(DataRowBuilder _builder)
                : base(_builder)
            {
            }

            /// <summary>
            /// The cast unboxes, so T must be the column's exact type; for example, Id needs int,
            /// and long would fail.
            /// </summary>
            private T Get<T>(string _column)
            {
                if (IsNull(_column))
                {
                    throw new StrongTypingException("The value for column '" + _column + "' in table 'Enclosures' is DBNull.", null);
                }
                return (T)this[_column];
            }

            public int Id
            {
                get { return Get<int>("Id"); }
                // Value-type setters can't store null. Clearing Date, DateX or EditorId needs the
                // DataRow indexer with DBNull.Value.
                set { this["Id"] = value; }
            }

            /// <summary>
            /// The number of the <see cref="aqua.Dto.EnclosureType"/>.
            /// </summary>
            public int EnclosureType
            {
                get { return Get<int>("EnclosureType"); }
                set { this["EnclosureType"] = value; }
            }

            public string Enclosure
            {
                get { return Get<string>("Enclosure"); }
                // A null string is stored as DBNull, so reading it back throws rather than
                // returning null. Enclosure and DateText have no Is...Null method of their own, so
                // DataRow.IsNull with the column name serves.
                set { this["Enclosure"] = (object)value ?? DBNull.Value; }
            }

            /// <summary>
            /// Time of the enclosure in ticks.
            /// </summary>
            public long Date
            {
                get { return Get<long>("Date"); }
                set { this["Date"] = value; }
            }

            public string Text
            {
                get { return Get<string>("Text"); }
                set { this["Text"] = (object)value ?? DBNull.Value; }
            }

            public DateTime DateX
            {
                get { return Get<DateTime>("DateX"); }
                set { this["DateX"] = value; }
            }

            public string EditorName
            {
                get { return Get<string>("EditorName"); }
                set { this["EditorName"] = (object)value ?? DBNull.Value; }
            }

            public string DateText
            {
                get { return Get<string>("DateText"); }
                set { this["DateText"] = (object)value ?? DBNull.Value; }
            }

            public string PlainText
            {
                get { return Get<string>("PlainText"); }
                set { this["PlainText"] = (object)value ?? DBNull.Value; }
            }

            public int EditorId
            {
                get { return Get<int>("EditorId"); }
                set { this["EditorId"] = value; }
            }

            /// <summary>
            /// Call these before the matching getter whenever a column may hold DBNull.
            /// </summary>
            public bool IsDateNull()
            {
                return IsNull("Date");
            }

            public bool IsEditorNameNull()
            {
                return IsNull("EditorName");
            }

            public bool IsTextNull()
            {
                return IsNull("Text");
            }

            public bool IsPlainTextNull()
            {
                return IsNull("PlainText");
            }
        }
    }
}
