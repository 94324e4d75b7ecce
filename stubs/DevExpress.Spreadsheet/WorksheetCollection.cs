// Small stand-in for the DevExpress Spreadsheet document API, written from this project's callers; the
// workbook file itself is written by NPOI.
using System;
using System.Collections;
using System.Collections.Generic;

namespace DevExpress.Spreadsheet
{
    /// <summary>
    /// The worksheets of a workbook, in tab order.
    /// </summary>
    public class WorksheetCollection : IEnumerable<Worksheet>
    {
        private readonly List<Worksheet> _worksheets = new List<Worksheet>();
        private Worksheet _active;

        public int Count
        {
            get { return _worksheets.Count; }
        }

        public Worksheet this[int index]
        {
            get { return _worksheets[index]; }
        }

        /// <summary>The worksheet shown when the file is opened.</summary>
        public Worksheet ActiveWorksheet
        {
            get { return _active; }
            set
            {
                if (value == null || !_worksheets.Contains(value))
                {
                    throw new ArgumentException("The worksheet is not part of this workbook.", nameof(value));
                }
                _active = value;
            }
        }

        /// <summary>Appends a new empty worksheet with the given name.</summary>
        public Worksheet Add(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("A worksheet name can't be empty.", nameof(name));
            }
            Worksheet worksheet = new Worksheet(name);
            _worksheets.Add(worksheet);
            if (_active == null)
            {
                _active = worksheet;
            }
            return worksheet;
        }

        /// <summary>Removes the worksheet at the index; a workbook keeps at least one.</summary>
        public void RemoveAt(int index)
        {
            if (_worksheets.Count == 1)
            {
                throw new InvalidOperationException("A workbook must contain at least one worksheet.");
            }
            Worksheet removed = _worksheets[index];
            _worksheets.RemoveAt(index);
            if (_active == removed)
            {
                _active = _worksheets[Math.Min(index, _worksheets.Count - 1)];
            }
        }

        internal void Clear()
        {
            _worksheets.Clear();
            _active = null;
        }

        public IEnumerator<Worksheet> GetEnumerator()
        {
            return _worksheets.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
