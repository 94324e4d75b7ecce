// Small stand-in for the DevExpress WinForms controls, written from this project's callers.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;

namespace DevExpress.XtraEditors.Repository
{
    /// <summary>
    /// The settings and events of an editor. A stand-alone editor owns one (its Properties);
    /// a grid column uses one for its cells (ColumnEdit). The editor raises the events here.
    /// </summary>
    public class RepositoryItem : Component, ISupportInitialize
    {
        private bool _readOnly;

        public RepositoryItem()
        {
            Appearance = new AppearanceObject();
            Appearance.Changed += (s, e) => OnPropertiesChanged();
        }

        public AppearanceObject Appearance { get; }

        public string Name { get; set; }

        public bool AutoHeight { get; set; } = true;

        public bool ReadOnly { get { return _readOnly; } set { _readOnly = value; OnPropertiesChanged(); } }

        public event EventHandler EditValueChanged;

        public event ChangingEventHandler EditValueChanging;

        /// <summary>
        /// A setting that the owning editor shows has changed.
        /// </summary>
        internal event EventHandler PropertiesChanged;

        protected internal void OnPropertiesChanged()
        {
            PropertiesChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises EditValueChanging; true when a handler cancelled the change.
        /// </summary>
        internal bool RaiseEditValueChanging(object sender, ChangingEventArgs e)
        {
            EditValueChanging?.Invoke(sender, e);
            return e.Cancel;
        }

        internal void RaiseEditValueChanged(object sender)
        {
            EditValueChanged?.Invoke(sender, EventArgs.Empty);
        }

        /// <summary>
        /// The text shown for a value when the editor is not active (grid cells).
        /// </summary>
        public virtual string GetDisplayText(object value)
        {
            return value == null || value == DBNull.Value ? string.Empty : value.ToString();
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
            OnPropertiesChanged();
        }
    }

    /// <summary>
    /// Edit mask; the editors here take plain input and the mask is kept.
    /// </summary>
    public class MaskProperties
    {
        public string EditMask { get; set; } = string.Empty;
    }

    /// <summary>
    /// Settings of a text editor.
    /// </summary>
    public class RepositoryItemTextEdit : RepositoryItem
    {
        private int _maxLength;
        private char _passwordChar;
        private bool _useSystemPasswordChar;

        public DefaultBoolean AllowNullInput { get; set; } = DefaultBoolean.Default;

        public int MaxLength { get { return _maxLength; } set { _maxLength = value; OnPropertiesChanged(); } }

        public char PasswordChar { get { return _passwordChar; } set { _passwordChar = value; OnPropertiesChanged(); } }

        public bool UseSystemPasswordChar { get { return _useSystemPasswordChar; } set { _useSystemPasswordChar = value; OnPropertiesChanged(); } }

        public MaskProperties Mask { get; } = new MaskProperties();

        public FormatInfo DisplayFormat { get; } = new FormatInfo();

        public FormatInfo EditFormat { get; } = new FormatInfo();

        public event CustomDisplayTextEventHandler CustomDisplayText;

        public override string GetDisplayText(object value)
        {
            string text = DisplayFormat.GetDisplayText(value);
            if (CustomDisplayText != null)
            {
                CustomDisplayTextEventArgs e = new CustomDisplayTextEventArgs(value, text);
                CustomDisplayText(this, e);
                text = e.DisplayText;
            }
            return text;
        }
    }

    /// <summary>
    /// Settings of a multi-line text editor.
    /// </summary>
    public class RepositoryItemMemoEdit : RepositoryItemTextEdit
    {
        private ScrollBars _scrollBars = ScrollBars.Vertical;
        private bool _wordWrap = true;

        public ScrollBars ScrollBars { get { return _scrollBars; } set { _scrollBars = value; OnPropertiesChanged(); } }

        public bool WordWrap { get { return _wordWrap; } set { _wordWrap = value; OnPropertiesChanged(); } }
    }

    /// <summary>
    /// Settings of an editor with buttons.
    /// </summary>
    public class RepositoryItemButtonEdit : RepositoryItemTextEdit
    {
        public EditorButtonCollection Buttons { get; } = new EditorButtonCollection();
    }

    /// <summary>
    /// Settings of a numeric spin editor.
    /// </summary>
    public class RepositoryItemSpinEdit : RepositoryItemButtonEdit
    {
        private decimal _minValue;
        private decimal _maxValue;
        private bool _isFloatValue = true;

        public decimal MinValue { get { return _minValue; } set { _minValue = value; OnPropertiesChanged(); } }

        public decimal MaxValue { get { return _maxValue; } set { _maxValue = value; OnPropertiesChanged(); } }

        public bool IsFloatValue { get { return _isFloatValue; } set { _isFloatValue = value; OnPropertiesChanged(); } }
    }

    /// <summary>
    /// Settings of a check box or radio button.
    /// </summary>
    public class RepositoryItemCheckEdit : RepositoryItem
    {
        private string _caption = "Check";
        private CheckStyles _checkStyle;

        public string Caption { get { return _caption; } set { _caption = value; OnPropertiesChanged(); } }

        public CheckStyles CheckStyle { get { return _checkStyle; } set { _checkStyle = value; OnPropertiesChanged(); } }

        /// <summary>
        /// Radio check edits of one parent with the same index form a group.
        /// </summary>
        public int RadioGroupIndex { get; set; } = -1;
    }

    /// <summary>
    /// Settings of a combo box of ImageComboBoxItems: the items, their images and the drawing
    /// of an entry.
    /// </summary>
    public class RepositoryItemImageComboBox : RepositoryItemButtonEdit
    {
        public RepositoryItemImageComboBox()
        {
            Items.CollectionChanged += (s, e) => OnPropertiesChanged();
        }

        public ImageComboBoxItemCollection Items { get; } = new ImageComboBoxItemCollection();

        public object SmallImages { get; set; }

        public event ListBoxDrawItemEventHandler DrawItem;

        internal bool HasDrawItem { get { return DrawItem != null; } }

        internal void RaiseDrawItem(object sender, ListBoxDrawItemEventArgs e)
        {
            DrawItem?.Invoke(sender, e);
        }

        public override string GetDisplayText(object value)
        {
            ImageComboBoxItem item = Items.GetItem(value);
            return item != null ? item.Description : base.GetDisplayText(value);
        }
    }

    /// <summary>
    /// Settings of an editor that drops down a PopupContainerControl.
    /// </summary>
    public class RepositoryItemPopupContainerEdit : RepositoryItemButtonEdit
    {
        public PopupContainerControl PopupControl { get; set; }

        public Size PopupFormMinSize { get; set; }
    }

    /// <summary>
    /// Settings of a date editor.
    /// </summary>
    public class RepositoryItemDateEdit : RepositoryItemButtonEdit
    {
        public RepositoryItemButtonEdit CalendarTimeProperties { get; } = new RepositoryItemButtonEdit();
    }

    /// <summary>
    /// Settings of a text editor whose full text drops down in a memo.
    /// </summary>
    public class RepositoryItemMemoExEdit : RepositoryItemButtonEdit
    {
        public ScrollBars ScrollBars { get; set; } = ScrollBars.Vertical;

        public bool ShowIcon { get; set; } = true;

        public Size PopupFormMinSize { get; set; }
    }

    public class RepositoryItemCollection : System.Collections.Generic.List<RepositoryItem>
    {
    }
}
