// Small stand-in for the DevExpress WinForms controls, written from this project's callers.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors.ButtonPanel;

namespace DevExpress.XtraBars.Docking2010
{
    /// <summary>
    /// A button of a WindowsUIButtonPanel.
    /// </summary>
    public class WindowsUIButton : IBaseButton
    {
        private string _caption;
        private Image _image;
        private bool _enabled = true;

        public string Caption { get { return _caption; } set { _caption = value; Changed?.Invoke(this, EventArgs.Empty); } }

        public Image Image { get { return _image; } set { _image = value; Changed?.Invoke(this, EventArgs.Empty); } }

        public bool Enabled { get { return _enabled; } set { _enabled = value; Changed?.Invoke(this, EventArgs.Empty); } }

        internal event EventHandler Changed;
    }

    public class ButtonEventArgs : EventArgs
    {
        public ButtonEventArgs(IBaseButton button)
        {
            Button = button;
        }

        public IBaseButton Button { get; }
    }

    public delegate void ButtonEventHandler(object sender, ButtonEventArgs e);

    /// <summary>
    /// The buttons of a WindowsUIButtonPanel; changes rebuild the panel.
    /// </summary>
    public class WindowsUIButtonCollection : List<IBaseButton>
    {
        private readonly WindowsUIButtonPanel _owner;

        internal WindowsUIButtonCollection(WindowsUIButtonPanel owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// In this stub, only Add, AddRange and Clear rebuild the panel. Remove, Insert, the
        /// indexer and any call made through a List&lt;IBaseButton&gt; reference skip these hiding
        /// methods and leave the shown buttons unchanged, whereas DevExpress updates the panel on
        /// every change to its button collection.
        /// </summary>
        public new void Add(IBaseButton button)
        {
            base.Add(button);
            _owner.RebuildButtons();
        }

        public void AddRange(IBaseButton[] buttons)
        {
            base.AddRange(buttons);
            _owner.RebuildButtons();
        }

        public new void Clear()
        {
            base.Clear();
            _owner.RebuildButtons();
        }
    }

    /// <summary>
    /// A row of image buttons with captions; a click raises ButtonClick with the button.
    /// </summary>
    public class WindowsUIButtonPanel : Control
    {
        private readonly FlowLayoutPanel _flow;
        private ContentAlignment _contentAlignment = ContentAlignment.MiddleCenter;

        public WindowsUIButtonPanel()
        {
            _flow = new FlowLayoutPanel { AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, WrapContents = false };
            Controls.Add(_flow);
            Buttons = new WindowsUIButtonCollection(this);
        }

        public WindowsUIButtonCollection Buttons { get; }

        public ContentAlignment ContentAlignment
        {
            get { return _contentAlignment; }
            set { _contentAlignment = value; PerformLayout(); }
        }

        public event ButtonEventHandler ButtonClick;

        internal void RebuildButtons()
        {
            _flow.SuspendLayout();
            foreach (Control control in _flow.Controls)
            {
                if (control.Tag is WindowsUIButton old)
                {
                    old.Changed -= ButtonChanged;
                }
            }
            _flow.Controls.Clear();
            foreach (IBaseButton button in Buttons)
            {
                IBaseButton clicked = button;
                Button control = new Button
                {
                    Tag = button,
                    AutoSize = true,
                    MinimumSize = new Size(60, 0),
                    TextImageRelation = TextImageRelation.ImageAboveText,
                    FlatStyle = FlatStyle.Flat
                };
                control.FlatAppearance.BorderSize = 0;
                control.Click += (s, e) => ButtonClick?.Invoke(this, new ButtonEventArgs(clicked));
                if (button is WindowsUIButton uiButton)
                {
                    uiButton.Changed += ButtonChanged;
                }
                Apply(control, button);
                _flow.Controls.Add(control);
            }
            _flow.ResumeLayout();
            PerformLayout();
        }

        private void ButtonChanged(object sender, EventArgs e)
        {
            foreach (Control control in _flow.Controls)
            {
                if (control.Tag == sender)
                {
                    Apply((Button)control, (IBaseButton)sender);
                }
            }
            PerformLayout();
        }

        private static void Apply(Button control, IBaseButton button)
        {
            control.Text = button.Caption ?? string.Empty;
            control.Enabled = button.Enabled;
            control.Image = (button as WindowsUIButton)?.Image;
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            Size size = _flow.PreferredSize;
            int x;
            switch (_contentAlignment)
            {
                case ContentAlignment.TopLeft:
                case ContentAlignment.MiddleLeft:
                case ContentAlignment.BottomLeft:
                    x = 0;
                    break;
                case ContentAlignment.TopRight:
                case ContentAlignment.MiddleRight:
                case ContentAlignment.BottomRight:
                    x = ClientSize.Width - size.Width;
                    break;
                default:
                    x = (ClientSize.Width - size.Width) / 2;
                    break;
            }
            int y;
            switch (_contentAlignment)
            {
                case ContentAlignment.TopLeft:
                case ContentAlignment.TopCenter:
                case ContentAlignment.TopRight:
                    y = 0;
                    break;
                case ContentAlignment.BottomLeft:
                case ContentAlignment.BottomCenter:
                case ContentAlignment.BottomRight:
                    y = ClientSize.Height - size.Height;
                    break;
                default:
                    y = (ClientSize.Height - size.Height) / 2;
                    break;
            }
            _flow.Bounds = new Rectangle(Math.Max(0, x), Math.Max(0, y), size.Width, size.Height);
        }
    }
}
