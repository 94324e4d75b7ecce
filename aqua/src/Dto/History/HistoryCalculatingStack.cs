using System;
using System.Collections.Generic;

namespace aqua.Dto.History
{
    /// <summary>
    /// While the differences of an item are calculated, holds the pairs (before, after) of the
    /// elements that are being compared, innermost on top.
    /// </summary>
    public class HistoryCalculatingStack
    {
        private readonly Stack<KeyValuePair<object, object>> _Frames = new Stack<KeyValuePair<object, object>>();

        public void Push(object _before, object _after)
        {
            _Frames.Push(new KeyValuePair<object, object>(_before, _after));
        }

        /// <summary>
        /// Removes the innermost pair. Throws InvalidOperationException when empty.
        /// </summary>
        public void Pop()
        {
            _Frames.Pop();
        }

        public int Count
        {
            get { return _Frames.Count; }
        }
    }
}
