// Small stand-in for the DevExpress WinForms controls, written from this project's callers.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace DevExpress.XtraEditors.Controls
{
    public enum ButtonPredefines
    {
        Glyph,
        Combo,
        Delete,
        Ellipsis,
        OK,
        Close
    }

    public enum CheckStyles
    {
        Standard,
        Radio
    }

    /// <summary>
    /// A button inside an editor (drop-down arrow, clear ...). The editors here draw their own
    /// drop-down buttons, so these are kept as a description only.
    /// </summary>
    public class EditorButton
    {
        public EditorButton()
        {
        }

        public EditorButton(ButtonPredefines kind)
        {
            Kind = kind;
        }

        public ButtonPredefines Kind { get; set; }
    }

    public class EditorButtonCollection : List<EditorButton>
    {
    }

    /// <summary>
    /// An entry of an image combo box: shown text, value and image index.
    /// </summary>
    public class ImageComboBoxItem
    {
        public ImageComboBoxItem()
        {
        }

        public ImageComboBoxItem(string description, object value)
        {
            Description = description;
            Value = value;
        }

        public ImageComboBoxItem(string description, object value, int imageIndex)
            : this(description, value)
        {
            ImageIndex = imageIndex;
        }

        public string Description { get; set; }

        public object Value { get; set; }

        public int ImageIndex { get; set; } = -1;

        public override string ToString()
        {
            return Description ?? Value?.ToString() ?? string.Empty;
        }
    }

    /// <summary>
    /// The entries of an image combo box; the editor rebuilds its list on every change.
    /// </summary>
    public class ImageComboBoxItemCollection : Collection<ImageComboBoxItem>
    {
        internal event EventHandler CollectionChanged;

        public void AddRange(IEnumerable<ImageComboBoxItem> items)
        {
            foreach (ImageComboBoxItem item in items)
            {
                Items.Add(item);
            }
            OnChanged();
        }

        /// <summary>
        /// The entry whose Value equals the given value, or null.
        /// </summary>
        public ImageComboBoxItem GetItem(object value)
        {
            foreach (ImageComboBoxItem item in this)
            {
                if (Equals(item.Value, value))
                {
                    return item;
                }
            }
            return null;
        }

        protected override void InsertItem(int index, ImageComboBoxItem item)
        {
            base.InsertItem(index, item);
            OnChanged();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            OnChanged();
        }

        protected override void SetItem(int index, ImageComboBoxItem item)
        {
            base.SetItem(index, item);
            OnChanged();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            OnChanged();
        }

        private void OnChanged()
        {
            CollectionChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// An edit value is about to change; Cancel keeps the old value.
    /// </summary>
    public class ChangingEventArgs : CancelEventArgs
    {
        public ChangingEventArgs(object oldValue, object newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; }

        public object NewValue { get; set; }
    }

    public delegate void ChangingEventHandler(object sender, ChangingEventArgs e);

    /// <summary>
    /// Asks for the text shown for a value.
    /// </summary>
    public class CustomDisplayTextEventArgs : EventArgs
    {
        public CustomDisplayTextEventArgs(object value, string displayText)
        {
            Value = value;
            DisplayText = displayText;
        }

        public object Value { get; }

        public string DisplayText { get; set; }
    }

    public delegate void CustomDisplayTextEventHandler(object sender, CustomDisplayTextEventArgs e);

    /// <summary>
    /// Asks a popup editor for the text of its edit value.
    /// </summary>
    public class QueryDisplayTextEventArgs : EventArgs
    {
        public QueryDisplayTextEventArgs(object editValue, string displayText)
        {
            EditValue = editValue;
            DisplayText = displayText;
        }

        public object EditValue { get; }

        public string DisplayText { get; set; }
    }

    public delegate void QueryDisplayTextEventHandler(object sender, QueryDisplayTextEventArgs e);

    /// <summary>
    /// Asks a popup editor's content for the value chosen when the popup closes.
    /// </summary>
    public class QueryResultValueEventArgs : EventArgs
    {
        public QueryResultValueEventArgs(object value)
        {
            Value = value;
        }

        public object Value { get; set; }
    }

    public delegate void QueryResultValueEventHandler(object sender, QueryResultValueEventArgs e);
}

namespace DevExpress.XtraEditors.ButtonPanel
{
    /// <summary>
    /// A button of a button panel.
    /// </summary>
    public interface IBaseButton
    {
        string Caption { get; set; }

        bool Enabled { get; set; }
    }
}
