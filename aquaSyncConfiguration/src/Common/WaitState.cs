/*
 * Shows the wait cursor from construction until disposal, then restores whichever cursor was
 * current before, so a using block covers a busy section.
 */
using System;
using System.Windows.Forms;

namespace aquaSyncConfiguration.Common
{
    public class WaitState : IDisposable
    {
        private Cursor _OldCursor;

        public WaitState()
        {
            _OldCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
        }

        public void Dispose()
        {
            Cursor.Current = _OldCursor;
        }
    }
}
