// Small stand-in for the DevExpress WinForms controls, written from this project's callers.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    #region Forms and message box

    public enum FormBorderEffect
    {
        Default,
        None,
        Shadow,
        Glow
    }

    /// <summary>
    /// A skinnable form; here a plain form.
    /// </summary>
    public class XtraForm : Form
    {
        /// <summary>
        /// Stored only: this stub draws no shadow or glow, whereas DevExpress draws the chosen
        /// border effect around the form.
        /// </summary>
        public FormBorderEffect FormBorderEffect { get; set; }
    }

    /// <summary>
    /// A skinnable user control; here a plain user control.
    /// </summary>
    public class XtraUserControl : UserControl
    {
    }

    /// <summary>
    /// Message box; shown with the system message box.
    /// </summary>
    public static class XtraMessageBox
    {
        public static DialogResult Show(string text)
        {
            return MessageBox.Show(text);
        }

        public static DialogResult Show(string text, string caption)
        {
            return MessageBox.Show(text, caption);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(text, caption, buttons, icon);
        }

        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(owner, text, caption, buttons, icon);
        }
    }

    #endregion

    #region Editors

    /// <summary>
    /// Base of the editors: an EditValue with EditValueChanging (cancelable) and
    /// EditValueChanged, settings in Properties, shown by an inner System.Windows.Forms control.
    /// Data bindings bind "EditValue" and are written back on validation.
    /// </summary>
    public abstract class BaseEdit : Control
    {
        private object _editValue;

        protected BaseEdit()
        {
            TabStop = true;
        }

        /// <summary>
        /// The settings object (Properties) of the concrete editor.
        /// </summary>
        internal abstract RepositoryItem Repository { get; }

        /// <summary>
        /// The control that shows the value.
        /// </summary>
        protected abstract Control InnerControl { get; }

        /// <summary>
        /// Set while the inner control is filled from the edit value, so its change events are
        /// not taken for user input.
        /// </summary>
        protected bool UpdatingDisplay { get; private set; }

        [Bindable(true)]
        public virtual object EditValue
        {
            get { return _editValue; }
            // Mono's Binding shows a null source value as DBNull and hands that back to the
            // source, which a property of a class type refuses: the editors keep null for it.
            set { ChangeEditValue(value == DBNull.Value ? null : value, false); }
        }

        public event EventHandler EditValueChanged
        {
            add { Repository.EditValueChanged += value; }
            remove { Repository.EditValueChanged -= value; }
        }

        public event ChangingEventHandler EditValueChanging
        {
            add { Repository.EditValueChanging += value; }
            remove { Repository.EditValueChanging -= value; }
        }

        public bool ReadOnly
        {
            get { return Repository.ReadOnly; }
            set { Repository.ReadOnly = value; }
        }

        /// <summary>
        /// Stored only and never applied, unlike DevExpress, where a style controller sets the
        /// editor's look.
        /// </summary>
        public object StyleController { get; set; }

        /// <summary>
        /// Validates the editor: raises Validating (data bindings write their value there) and
        /// Validated. False when a handler cancelled.
        /// </summary>
        public bool DoValidate()
        {
            CancelEventArgs e = new CancelEventArgs();
            OnValidating(e);
            if (e.Cancel)
            {
                return false;
            }
            OnValidated(EventArgs.Empty);
            return true;
        }

        /// <summary>
        /// Changes the edit value through EditValueChanging; false when a handler cancelled. The
        /// display is refreshed unless the change came from the inner control and stood.
        /// </summary>
        protected bool ChangeEditValue(object value, bool fromUser)
        {
            if (Equals(_editValue, value))
            {
                return true;
            }
            ChangingEventArgs e = new ChangingEventArgs(_editValue, value);
            if (Repository.RaiseEditValueChanging(this, e))
            {
                if (fromUser)
                {
                    RefreshDisplay();
                }
                return false;
            }
            _editValue = e.NewValue;
            if (!fromUser || !Equals(e.NewValue, value))
            {
                RefreshDisplay();
            }
            OnEditValueChanged();
            return true;
        }

        protected virtual void OnEditValueChanged()
        {
            Repository.RaiseEditValueChanged(this);
        }

        /// <summary>
        /// Shows the edit value in the inner control.
        /// </summary>
        protected void RefreshDisplay()
        {
            UpdatingDisplay = true;
            try
            {
                UpdateDisplay();
            }
            finally
            {
                UpdatingDisplay = false;
            }
        }

        protected abstract void UpdateDisplay();

        /// <summary>
        /// Takes the settings over to the inner control.
        /// </summary>
        protected virtual void ApplyProperties()
        {
            Control inner = InnerControl;
            AppearanceObject appearance = Repository.Appearance;
            if (appearance.Options.UseBackColor && !appearance.BackColor.IsEmpty)
            {
                inner.BackColor = appearance.BackColor;
            }
            else if (inner.BackColor != SystemColors.Window && !(inner is CheckBox))
            {
                inner.BackColor = SystemColors.Window;
            }
            if (appearance.Font != null)
            {
                inner.Font = appearance.Font;
            }
        }

        /// <summary>
        /// Puts the inner control into the editor and follows the settings.
        /// </summary>
        protected void Attach()
        {
            InnerControl.Dock = DockStyle.Fill;
            Controls.Add(InnerControl);
            Repository.PropertiesChanged += (s, e) =>
            {
                ApplyProperties();
                RefreshDisplay();
            };
            InnerControl.GotFocus += (s, e) => OnGotFocus(e);
            InnerControl.KeyDown += (s, e) => OnKeyDown(e);
            InnerControl.Click += (s, e) => OnClick(e);
            ApplyProperties();
            RefreshDisplay();
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            if (!InnerControl.Focused)
            {
                InnerControl.Focus();
            }
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            InnerControl.Enabled = Enabled;
        }

        protected override Size DefaultSize
        {
            get { return new Size(100, 20); }
        }
    }

    /// <summary>
    /// Single-line text editor; EditValue is the text, changed with every keystroke.
    /// </summary>
    public class TextEdit : BaseEdit
    {
        private readonly TextBox _textBox;
        private readonly RepositoryItemTextEdit _properties;

        public TextEdit()
            : this(new RepositoryItemTextEdit(), false)
        {
        }

        internal TextEdit(RepositoryItemTextEdit properties, bool multiline)
        {
            _properties = properties;
            _textBox = new TextBox { Multiline = multiline, BorderStyle = BorderStyle.FixedSingle };
            _textBox.TextChanged += (s, e) =>
            {
                if (!UpdatingDisplay)
                {
                    ChangeEditValue(_textBox.Text, true);
                }
            };
            Attach();
        }

        public RepositoryItemTextEdit Properties { get { return _properties; } }

        internal override RepositoryItem Repository { get { return _properties; } }

        protected override Control InnerControl { get { return _textBox; } }

        protected TextBox TextBox { get { return _textBox; } }

        public override string Text
        {
            get { return _textBox.Text; }
            set { EditValue = value; }
        }

        protected override void UpdateDisplay()
        {
            object value = EditValue;
            _textBox.Text = value == null || value == DBNull.Value ? string.Empty : Convert.ToString(value);
        }

        protected override void ApplyProperties()
        {
            base.ApplyProperties();
            _textBox.ReadOnly = _properties.ReadOnly;
            // DevExpress takes a MaxLength of 0 as no limit. Here it becomes the TextBox default
            // of 32767, so typing stops at that many characters.
            _textBox.MaxLength = _properties.MaxLength > 0 ? _properties.MaxLength : 32767;
            _textBox.UseSystemPasswordChar = _properties.UseSystemPasswordChar;
            if (!_properties.UseSystemPasswordChar)
            {
                _textBox.PasswordChar = _properties.PasswordChar;
            }
        }
    }

    /// <summary>
    /// Multi-line text editor.
    /// </summary>
    public class MemoEdit : TextEdit
    {
        public MemoEdit()
            : base(new RepositoryItemMemoEdit(), true)
        {
            TextBox.AcceptsReturn = true;
        }

        public new RepositoryItemMemoEdit Properties { get { return (RepositoryItemMemoEdit)base.Properties; } }

        protected override void ApplyProperties()
        {
            base.ApplyProperties();
            TextBox.ScrollBars = Properties.ScrollBars;
            TextBox.WordWrap = Properties.WordWrap;
        }
    }

    /// <summary>
    /// Numeric editor with spin buttons; EditValue and Value are decimals.
    /// </summary>
    public class SpinEdit : BaseEdit
    {
        private readonly NumericUpDown _numeric;
        private readonly RepositoryItemSpinEdit _properties = new RepositoryItemSpinEdit();

        public SpinEdit()
        {
            _numeric = new SpinBox { Minimum = decimal.MinValue, Maximum = decimal.MaxValue };
            _numeric.ValueChanged += (s, e) =>
            {
                if (!UpdatingDisplay)
                {
                    ChangeEditValue(_numeric.Value, true);
                }
            };
            Attach();
            base.EditValue = 0m;
        }

        public RepositoryItemSpinEdit Properties { get { return _properties; } }

        internal override RepositoryItem Repository { get { return _properties; } }

        protected override Control InnerControl { get { return _numeric; } }

        public override object EditValue
        {
            get { return base.EditValue; }
            set { base.EditValue = value == null || value == DBNull.Value ? value : (object)Convert.ToDecimal(value); }
        }

        public decimal Value
        {
            get { return EditValue == null || EditValue == DBNull.Value ? 0m : Convert.ToDecimal(EditValue); }
            set { EditValue = value; }
        }

        public override string Text
        {
            get { return _numeric.Text; }
            set { EditValue = string.IsNullOrEmpty(value) ? null : (object)decimal.Parse(value); }
        }

        protected override void UpdateDisplay()
        {
            decimal value = Value;
            _numeric.Value = Math.Min(_numeric.Maximum, Math.Max(_numeric.Minimum, value));
        }

        /// <summary>
        /// The typed text is the edit value once the editor validates, before its bindings read it
        /// (the inner control would take it only after the focus has left).
        /// </summary>
        protected override void OnValidating(CancelEventArgs e)
        {
            ChangeEditValue(_numeric.Value, true);
            base.OnValidating(e);
        }

        /// <summary>
        /// Its spin buttons take the focus when clicked, as the editor's do, so the editor
        /// validates when the focus leaves it.
        /// </summary>
        private class SpinBox : NumericUpDown
        {
            public override void UpButton()
            {
                Focus();
                base.UpButton();
            }

            public override void DownButton()
            {
                Focus();
                base.DownButton();
            }
        }

        protected override void ApplyProperties()
        {
            base.ApplyProperties();
            bool limited = _properties.MinValue != 0m || _properties.MaxValue != 0m;
            _numeric.Minimum = limited ? _properties.MinValue : decimal.MinValue;
            _numeric.Maximum = limited ? _properties.MaxValue : decimal.MaxValue;
            // Always two decimal places when IsFloatValue is set and none otherwise, whereas
            // DevExpress shows the number according to the editor's mask and display format.
            _numeric.DecimalPlaces = _properties.IsFloatValue ? 2 : 0;
            _numeric.ReadOnly = _properties.ReadOnly;
            // The step is always 1 in this stub, whereas DevExpress steps by the repository item's
            // Increment.
            _numeric.Increment = 1;
        }
    }

    /// <summary>
    /// Check box, or radio button when Properties.CheckStyle is Radio (radio edits of one
    /// parent with the same RadioGroupIndex exclude each other). EditValue is a bool.
    /// </summary>
    public class CheckEdit : BaseEdit
    {
        private readonly CheckBox _checkBox;
        private readonly RepositoryItemCheckEdit _properties = new RepositoryItemCheckEdit();

        public CheckEdit()
        {
            _checkBox = new CheckBox { AutoCheck = false, FlatStyle = FlatStyle.Standard };
            _checkBox.Click += (s, e) =>
            {
                if (_properties.ReadOnly || (IsRadio && Checked))
                {
                    return;
                }
                ChangeEditValue(!Checked, true);
            };
            Attach();
            base.EditValue = false;
        }

        public RepositoryItemCheckEdit Properties { get { return _properties; } }

        internal override RepositoryItem Repository { get { return _properties; } }

        protected override Control InnerControl { get { return _checkBox; } }

        public bool AutoSizeInLayoutControl { get; set; }

        public bool Checked
        {
            get { return EditValue is bool value && value; }
            set { EditValue = value; }
        }

        public event EventHandler CheckedChanged;

        public override string Text
        {
            get { return _properties.Caption; }
            set { _properties.Caption = value; }
        }

        private bool IsRadio { get { return _properties.CheckStyle == CheckStyles.Radio; } }

        protected override void OnEditValueChanged()
        {
            _checkBox.Checked = Checked;
            if (IsRadio && Checked && Parent != null)
            {
                foreach (Control sibling in Parent.Controls)
                {
                    if (sibling != this && sibling is CheckEdit other && other.IsRadio
                        && other.Properties.RadioGroupIndex == _properties.RadioGroupIndex && other.Checked)
                    {
                        other.Checked = false;
                    }
                }
            }
            base.OnEditValueChanged();
            CheckedChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void UpdateDisplay()
        {
            _checkBox.Checked = Checked;
        }

        protected override void ApplyProperties()
        {
            base.ApplyProperties();
            _checkBox.Text = _properties.Caption;
            _checkBox.Appearance = Appearance.Normal;
        }
    }

    /// <summary>
    /// Drop-down list of ImageComboBoxItems; EditValue is the Value of the chosen item.
    /// </summary>
    public class ImageComboBoxEdit : BaseEdit
    {
        private readonly ComboBox _comboBox;
        private readonly RepositoryItemImageComboBox _properties = new RepositoryItemImageComboBox();

        public ImageComboBoxEdit()
        {
            _comboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, DrawMode = DrawMode.OwnerDrawFixed };
            _comboBox.SelectedIndexChanged += (s, e) =>
            {
                if (UpdatingDisplay)
                {
                    return;
                }
                int index = _comboBox.SelectedIndex;
                if (index >= 0 && index < _properties.Items.Count)
                {
                    UpdateDisplayIndex = index;
                    bool changed = ChangeEditValue(_properties.Items[index].Value, true);
                    UpdateDisplayIndex = null;
                    if (!changed)
                    {
                        RefreshDisplay();
                    }
                    else
                    {
                        RaiseSelectedIndexChanged(index);
                    }
                }
            };
            _comboBox.DrawItem += ComboBoxDrawItem;
            _comboBox.DropDown += (s, e) =>
            {
                CancelEventArgs args = new CancelEventArgs();
                QueryPopUp?.Invoke(this, args);
                if (args.Cancel || _properties.ReadOnly)
                {
                    BeginInvoke(new MethodInvoker(() => _comboBox.DroppedDown = false));
                }
            };
            Attach();
        }

        public RepositoryItemImageComboBox Properties { get { return _properties; } }

        internal override RepositoryItem Repository { get { return _properties; } }

        protected override Control InnerControl { get { return _comboBox; } }

        public event EventHandler SelectedIndexChanged;

        public event CancelEventHandler QueryPopUp;

        public event ListBoxDrawItemEventHandler DrawItem
        {
            add { _properties.DrawItem += value; }
            remove { _properties.DrawItem -= value; }
        }

        /// <summary>
        /// The item whose Value is the edit value (null when none).
        /// </summary>
        public object SelectedItem
        {
            get
            {
                int index = SelectedIndex;
                return index >= 0 ? _properties.Items[index] : null;
            }
            set
            {
                ImageComboBoxItem item = value as ImageComboBoxItem ?? _properties.Items.GetItem(value);
                SelectedIndex = item == null ? -1 : _properties.Items.IndexOf(item);
            }
        }

        public int SelectedIndex
        {
            get
            {
                int index = _comboBox.SelectedIndex;
                if (index >= 0 && index < _properties.Items.Count && Equals(_properties.Items[index].Value, EditValue))
                {
                    return index;
                }
                ImageComboBoxItem item = _properties.Items.GetItem(EditValue);
                return item == null ? -1 : _properties.Items.IndexOf(item);
            }
            set
            {
                object newValue = value >= 0 && value < _properties.Items.Count ? _properties.Items[value].Value : null;
                UpdateDisplayIndex = value;
                if (ChangeEditValue(newValue, false) && _comboBox.SelectedIndex != value)
                {
                    RefreshDisplay();
                }
                UpdateDisplayIndex = null;
                RaiseSelectedIndexChanged();
            }
        }

        public override string Text
        {
            get { return SelectedItem is ImageComboBoxItem item ? item.Description : string.Empty; }
            set { SelectedItem = null; }
        }

        /// <summary>
        /// The index chosen by the user or by SelectedIndex while the value changes (several
        /// items may share a value).
        /// </summary>
        private int? UpdateDisplayIndex { get; set; }

        private int _lastIndex = -1;

        protected override void OnEditValueChanged()
        {
            base.OnEditValueChanged();
            RaiseSelectedIndexChanged();
        }

        private void RaiseSelectedIndexChanged(int? chosen = null)
        {
            int index = chosen ?? UpdateDisplayIndex ?? SelectedIndex;
            if (index != _lastIndex)
            {
                _lastIndex = index;
                SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        protected override void UpdateDisplay()
        {
            if (_comboBox.Items.Count != _properties.Items.Count || !SameItems())
            {
                _comboBox.BeginUpdate();
                _comboBox.Items.Clear();
                foreach (ImageComboBoxItem item in _properties.Items)
                {
                    _comboBox.Items.Add(item);
                }
                _comboBox.EndUpdate();
            }
            int index = UpdateDisplayIndex ?? SelectedIndex;
            if (index >= _comboBox.Items.Count)
            {
                index = -1;
            }
            if (_comboBox.SelectedIndex != index)
            {
                _comboBox.SelectedIndex = index;
            }
            _comboBox.Invalidate();
        }

        private bool SameItems()
        {
            for (int i = 0; i < _comboBox.Items.Count; i++)
            {
                if (!ReferenceEquals(_comboBox.Items[i], _properties.Items[i]))
                {
                    return false;
                }
            }
            return true;
        }

        protected override void ApplyProperties()
        {
            base.ApplyProperties();
            _comboBox.Enabled = Enabled;
        }

        private void ComboBoxDrawItem(object sender, DrawItemEventArgs e)
        {
            DrawComboItem(this, _properties, _comboBox, e);
        }

        /// <summary>
        /// Draws an entry of a combo box through the repository item's DrawItem, or plainly.
        /// </summary>
        internal static void DrawComboItem(object sender, RepositoryItemImageComboBox properties, ComboBox comboBox, DrawItemEventArgs e)
        {
            if (e.Index < 0 || e.Index >= comboBox.Items.Count || !(comboBox.Items[e.Index] is ImageComboBoxItem item))
            {
                e.DrawBackground();
                return;
            }
            bool selected = (e.State & DrawItemState.Selected) != 0;
            AppearanceObject appearance = new AppearanceObject();
            appearance.BackColor = selected ? SystemColors.Highlight : comboBox.BackColor;
            appearance.ForeColor = selected ? SystemColors.HighlightText : comboBox.ForeColor;
            appearance.Font = e.Font ?? comboBox.Font;
            ListBoxDrawItemEventArgs args = new ListBoxDrawItemEventArgs(e.Graphics, appearance, e.Bounds, item, e.Index, e.State, properties?.SmallImages);
            properties?.RaiseDrawItem(sender, args);
            if (!args.Handled)
            {
                args.DefaultDraw();
            }
        }
    }

    /// <summary>
    /// Editor that drops down a PopupContainerControl. When the popup closes, QueryResultValue
    /// gives the new edit value; QueryDisplayText gives the text shown for it.
    /// </summary>
    public class PopupContainerEdit : BaseEdit
    {
        private readonly Panel _panel;
        private readonly TextBox _textBox;
        private readonly RepositoryItemPopupContainerEdit _properties = new RepositoryItemPopupContainerEdit();
        private ToolStripDropDown _dropDown;
        private bool _popupOpen;

        public PopupContainerEdit()
        {
            _panel = new Panel();
            _textBox = new TextBox { ReadOnly = true, BorderStyle = BorderStyle.FixedSingle, Dock = DockStyle.Fill };
            Button button = new Button { Text = "\u25BC", Dock = DockStyle.Right, Width = 22, TabStop = false, FlatStyle = FlatStyle.System };
            button.Click += (s, e) => ShowPopup();
            _textBox.Click += (s, e) => ShowPopup();
            _panel.Controls.Add(_textBox);
            _panel.Controls.Add(button);
            Attach();
        }

        public RepositoryItemPopupContainerEdit Properties { get { return _properties; } }

        internal override RepositoryItem Repository { get { return _properties; } }

        protected override Control InnerControl { get { return _panel; } }

        public event QueryDisplayTextEventHandler QueryDisplayText;

        public event QueryResultValueEventHandler QueryResultValue;

        public override string Text
        {
            get { return _textBox.Text; }
            set { _textBox.Text = value; }
        }

        /// <summary>
        /// Opens the popup below the editor (shown only when the editor is on screen).
        /// </summary>
        public void ShowPopup()
        {
            if (_popupOpen || _properties.PopupControl == null || _properties.ReadOnly)
            {
                return;
            }
            _popupOpen = true;
            if (!IsHandleCreated || !Visible)
            {
                return;
            }
            PopupContainerControl content = _properties.PopupControl;
            Size size = new Size(Math.Max(Width, Math.Max(content.Width, _properties.PopupFormMinSize.Width)),
                Math.Max(content.Height, Math.Max(_properties.PopupFormMinSize.Height, 150)));
            content.Size = size;
            ToolStripControlHost host = new ToolStripControlHost(content) { AutoSize = false, Size = size, Margin = Padding.Empty, Padding = Padding.Empty };
            _dropDown = new ToolStripDropDown { AutoSize = false, Size = size, Padding = Padding.Empty };
            _dropDown.Items.Add(host);
            _dropDown.Closed += (s, e) =>
            {
                ToolStripDropDown closed = (ToolStripDropDown)s;
                if (_dropDown == closed)
                {
                    _dropDown = null;
                    Commit();
                }
            };
            _dropDown.Show(this, new Point(0, Height));
        }

        /// <summary>
        /// Closes the popup and takes the value chosen in it.
        /// </summary>
        public void ClosePopup()
        {
            if (!_popupOpen)
            {
                return;
            }
            ToolStripDropDown dropDown = _dropDown;
            _dropDown = null;
            if (dropDown != null)
            {
                dropDown.Close();
                dropDown.Items.Clear();
            }
            Commit();
        }

        /// <summary>
        /// Shows the text for the current edit value again.
        /// </summary>
        public void RefreshEditValue()
        {
            RefreshDisplay();
        }

        private void Commit()
        {
            if (!_popupOpen)
            {
                return;
            }
            _popupOpen = false;
            QueryResultValueEventArgs e = new QueryResultValueEventArgs(EditValue);
            QueryResultValue?.Invoke(this, e);
            ChangeEditValue(e.Value, false);
            RefreshDisplay();
        }

        protected override void UpdateDisplay()
        {
            object value = EditValue;
            QueryDisplayTextEventArgs e = new QueryDisplayTextEventArgs(value, _properties.GetDisplayText(value));
            QueryDisplayText?.Invoke(this, e);
            _textBox.Text = e.DisplayText ?? string.Empty;
        }

        protected override void ApplyProperties()
        {
            base.ApplyProperties();
            AppearanceObject appearance = _properties.Appearance;
            _textBox.BackColor = appearance.Options.UseBackColor && !appearance.BackColor.IsEmpty ? appearance.BackColor : SystemColors.Window;
        }
    }

    #endregion

    #region Labels, buttons, lists, panels

    public enum LabelAutoSizeMode
    {
        Default,
        None,
        Horizontal,
        Vertical
    }

    public enum ImageAlignToText
    {
        None,
        LeftCenter,
        LeftTop,
        RightCenter,
        RightTop,
        TopCenter,
        BottomCenter
    }

    /// <summary>
    /// A label that draws its appearance: colors, font, an image beside the text, alignment
    /// and wrapping.
    /// </summary>
    public class LabelControl : Control, ISupportInitialize
    {
        public LabelControl()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.Selectable, false);
            TabStop = false;
            Appearance = new AppearanceObject();
            Appearance.Changed += (s, e) =>
            {
                Appearance.ApplyTo(this);
                Invalidate();
            };
        }

        public AppearanceObject Appearance { get; }

        /// <summary>
        /// Stored only: this label never resizes to its text, unlike DevExpress, where AutoSizeMode
        /// sizes the label to fit it.
        /// </summary>
        public LabelAutoSizeMode AutoSizeMode { get; set; }

        public ImageAlignToText ImageAlignToText { get; set; }

        /// <summary>
        /// Stored only and never applied, as in the editors above.
        /// </summary>
        public object StyleController { get; set; }

        protected override Size DefaultSize
        {
            get { return new Size(63, 13); }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Rectangle bounds = ClientRectangle;
            Image image = Appearance.GetImage();
            if (image != null)
            {
                int y = bounds.Top + Math.Max(0, (bounds.Height - image.Height) / 2);
                // Only the two Right values put the image on the right. Every other value,
                // including TopCenter and BottomCenter, draws it vertically centred on the left,
                // whereas DevExpress puts the image above or below the text for those two.
                if (ImageAlignToText == ImageAlignToText.RightCenter || ImageAlignToText == ImageAlignToText.RightTop)
                {
                    e.Graphics.DrawImage(image, bounds.Right - image.Width, y, image.Width, image.Height);
                    bounds.Width -= image.Width + 3;
                }
                else
                {
                    e.Graphics.DrawImage(image, bounds.Left, y, image.Width, image.Height);
                    bounds.X += image.Width + 3;
                    bounds.Width -= image.Width + 3;
                }
            }
            using (StringFormat format = Appearance.TextOptions.ToStringFormat())
            using (Brush brush = new SolidBrush(Enabled ? ForeColor : SystemColors.GrayText))
            {
                if (Appearance.TextOptions.VAlignment == VertAlignment.Default && image != null)
                {
                    format.LineAlignment = StringAlignment.Center;
                }
                e.Graphics.DrawString(Text ?? string.Empty, Appearance.GetFont(Font), brush, bounds, format);
            }
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }

    /// <summary>
    /// Push button.
    /// </summary>
    public class SimpleButton : Button
    {
        /// <summary>
        /// Stored only and never applied, unlike DevExpress, where it sets the button's look.
        /// </summary>
        public object StyleController { get; set; }
    }

    /// <summary>
    /// Button that drops down a DXPopupMenu.
    /// </summary>
    public class DropDownButton : Button
    {
        public object StyleController { get; set; }

        public object DropDownControl { get; set; }

        /// <summary>
        /// The menu opens only when this is called. This stub's button has no drop-down arrow, and
        /// clicking it opens nothing, whereas DevExpress opens the DropDownControl from its arrow.
        /// </summary>
        public void ShowDropDown()
        {
            if (DropDownControl is Utils.Menu.DXPopupMenu menu)
            {
                menu.ShowPopup(this, new Point(0, Height));
            }
        }
    }

    /// <summary>
    /// List box.
    /// </summary>
    public class ListBoxControl : ListBox, ISupportInitialize
    {
        public object StyleController { get; set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }

    /// <summary>
    /// Panel with a border.
    /// </summary>
    public class PanelControl : Panel, ISupportInitialize
    {
        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }

    /// <summary>
    /// The content of a PopupContainerEdit's popup.
    /// </summary>
    public class PopupContainerControl : PanelControl
    {
    }

    /// <summary>
    /// Drawing of a list or combo box entry. DefaultDraw draws it with Appearance; Handled tells
    /// the editor that it needs no drawing.
    /// </summary>
    public class ListBoxDrawItemEventArgs : EventArgs
    {
        private readonly object _images;
        private bool _drawn;

        public ListBoxDrawItemEventArgs(Graphics graphics, AppearanceObject appearance, Rectangle bounds, object item, int index, DrawItemState state, object images)
        {
            Graphics = graphics;
            Appearance = appearance;
            Bounds = bounds;
            Item = item;
            Index = index;
            State = state;
            _images = images;
        }

        public Graphics Graphics { get; }

        public AppearanceObject Appearance { get; }

        public Rectangle Bounds { get; }

        public object Item { get; }

        public int Index { get; }

        public DrawItemState State { get; }

        public bool Handled { get; set; }

        public void DefaultDraw()
        {
            if (_drawn)
            {
                return;
            }
            _drawn = true;
            using (Brush back = new SolidBrush(Appearance.BackColor))
            {
                Graphics.FillRectangle(back, Bounds);
            }
            Rectangle textBounds = Bounds;
            if (Item is ImageComboBoxItem comboItem && comboItem.ImageIndex >= 0)
            {
                AppearanceObject imageSource = new AppearanceObject { ImageList = _images, ImageIndex = comboItem.ImageIndex };
                Image image = imageSource.GetImage();
                if (image != null)
                {
                    Graphics.DrawImage(image, textBounds.Left + 1, textBounds.Top + Math.Max(0, (textBounds.Height - image.Height) / 2), image.Width, image.Height);
                    textBounds.X += image.Width + 3;
                    textBounds.Width -= image.Width + 3;
                }
            }
            using (Brush fore = new SolidBrush(Appearance.ForeColor))
            using (StringFormat format = new StringFormat { LineAlignment = StringAlignment.Center, FormatFlags = StringFormatFlags.NoWrap, Trimming = StringTrimming.EllipsisCharacter })
            {
                Graphics.DrawString(Item?.ToString() ?? string.Empty, Appearance.Font ?? SystemFonts.DefaultFont, fore, textBounds, format);
            }
        }
    }

    public delegate void ListBoxDrawItemEventHandler(object sender, ListBoxDrawItemEventArgs e);

    #endregion
}
