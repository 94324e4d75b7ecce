using System;
using System.Windows.Forms;

using aquaSyncConfiguration.Do;

namespace aquaSyncConfiguration.Controls.Copy
{
    /// <summary>
    /// Base of the content of the copy dialog for one kind of sync. The dialog hands it the copy
    /// of the configuration, enables its Save button while <see cref="IsSaveEnabled"/> is set, and
    /// closes once <see cref="SaveClicked"/> returns true.
    /// </summary>
    public class CopyDialogContent : UserControl
    {
        protected System.ComponentModel.IContainer components = null;

        protected DoSyncModuleConfiguration _DoSyncModuleConfiguration;

        private bool _IsSaveEnabled;

        public CopyDialogContent()
        {
        }

        /// <summary>
        /// Raised when <see cref="IsSaveEnabled"/> changes.
        /// </summary>
        public event EventHandler IsSaveEnabledChanged;

        public bool IsSaveEnabled
        {
            get { return _IsSaveEnabled; }
            set
            {
                if (_IsSaveEnabled != value)
                {
                    _IsSaveEnabled = value;
                    if (IsSaveEnabledChanged != null)
                    {
                        IsSaveEnabledChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Binds the content to the configuration to be saved as the copy.
        /// </summary>
        public virtual void Initialize(DoSyncModuleConfiguration _doSyncModuleConfiguration)
        {
            _DoSyncModuleConfiguration = _doSyncModuleConfiguration;
        }

        /// <summary>
        /// Saves the copy; true when it was saved and the dialog may close.
        /// </summary>
        public virtual bool SaveClicked()
        {
            return false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
