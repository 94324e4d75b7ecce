// Small stand-in for the DevExpress WinForms controls, written from this project's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.XtraWizard
{
    public enum Direction
    {
        Forward,
        Backward
    }

    /// <summary>
    /// A page of a WizardControl. AllowBack, AllowNext and AllowFinish enable the wizard's
    /// buttons while the page is shown.
    /// </summary>
    public class BaseWizardPage : Panel
    {
        private bool _allowBack = true;
        private bool _allowNext = true;
        private bool _allowFinish = true;
        private bool _allowCancel = true;

        public BaseWizardPage()
        {
            Dock = DockStyle.Fill;
        }

        public bool AllowBack { get { return _allowBack; } set { _allowBack = value; OnAllowChanged(); } }

        public bool AllowNext { get { return _allowNext; } set { _allowNext = value; OnAllowChanged(); } }

        public bool AllowFinish { get { return _allowFinish; } set { _allowFinish = value; OnAllowChanged(); } }

        public bool AllowCancel { get { return _allowCancel; } set { _allowCancel = value; OnAllowChanged(); } }

        public override string Text
        {
            get { return base.Text; }
            set
            {
                base.Text = value;
                Wizard?.UpdateHeader();
            }
        }

        internal WizardControl Wizard { get; set; }

        private void OnAllowChanged()
        {
            Wizard?.UpdateButtons();
        }
    }

    /// <summary>
    /// An interior page.
    /// </summary>
    public class WizardPage : BaseWizardPage
    {
    }

    /// <summary>
    /// The first page.
    /// </summary>
    public class WelcomeWizardPage : BaseWizardPage
    {
    }

    /// <summary>
    /// The last page: its Next button reads Finish.
    /// </summary>
    public class CompletionWizardPage : BaseWizardPage
    {
    }

    /// <summary>
    /// The pages of a wizard, in order.
    /// </summary>
    public class WizardPageCollection : IEnumerable<BaseWizardPage>
    {
        private readonly List<BaseWizardPage> _pages = new List<BaseWizardPage>();
        private readonly WizardControl _owner;

        internal WizardPageCollection(WizardControl owner)
        {
            _owner = owner;
        }

        public int Count { get { return _pages.Count; } }

        public BaseWizardPage this[int index] { get { return _pages[index]; } }

        public void Add(BaseWizardPage page)
        {
            _pages.Add(page);
            _owner.OnPagesChanged();
        }

        public void AddRange(BaseWizardPage[] pages)
        {
            _pages.AddRange(pages);
            _owner.OnPagesChanged();
        }

        public void Clear()
        {
            _pages.Clear();
            _owner.OnPagesChanged();
        }

        public int IndexOf(BaseWizardPage page)
        {
            return _pages.IndexOf(page);
        }

        public IEnumerator<BaseWizardPage> GetEnumerator()
        {
            return _pages.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// The wizard is about to go from PrevPage to Page; a handler may choose another Page or
    /// cancel.
    /// </summary>
    public class WizardPageChangingEventArgs : CancelEventArgs
    {
        public WizardPageChangingEventArgs(BaseWizardPage prevPage, BaseWizardPage page, Direction direction)
        {
            PrevPage = prevPage;
            Page = page;
            Direction = direction;
        }

        public BaseWizardPage PrevPage { get; }

        public BaseWizardPage Page { get; set; }

        public Direction Direction { get; }
    }

    public delegate void WizardPageChangingEventHandler(object sender, WizardPageChangingEventArgs e);

    public class WizardPageChangedEventArgs : EventArgs
    {
        public WizardPageChangedEventArgs(BaseWizardPage prevPage, BaseWizardPage page, Direction direction)
        {
            PrevPage = prevPage;
            Page = page;
            Direction = direction;
        }

        public BaseWizardPage PrevPage { get; }

        public BaseWizardPage Page { get; }

        public Direction Direction { get; }
    }

    public delegate void WizardPageChangedEventHandler(object sender, WizardPageChangedEventArgs e);

    /// <summary>
    /// A wizard: shows one page at a time under a header with the page text, with Back,
    /// Next (Finish on the completion page) and Cancel buttons. Going back or forth raises
    /// SelectedPageChanging, where handlers can pick the target page or cancel, then
    /// SelectedPageChanged.
    /// </summary>
    public class WizardControl : Control, ISupportInitialize
    {
        private readonly Panel _pageHost;
        private readonly Label _header;
        private readonly Button _back;
        private readonly Button _next;
        private readonly Button _cancel;
        private BaseWizardPage _selectedPage;

        public WizardControl()
        {
            Pages = new WizardPageCollection(this);
            _header = new Label { Dock = DockStyle.Top, Height = 40, Font = new Font(SystemFonts.DefaultFont.FontFamily, 12f, FontStyle.Bold), TextAlign = ContentAlignment.MiddleLeft, Padding = new System.Windows.Forms.Padding(10, 0, 0, 0), BackColor = SystemColors.Window };
            _pageHost = new Panel { Dock = DockStyle.Fill, Padding = new System.Windows.Forms.Padding(10) };
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40, FlowDirection = FlowDirection.RightToLeft, Padding = new System.Windows.Forms.Padding(6) };
            _cancel = new Button { Text = "Cancel", Width = 85 };
            _next = new Button { Text = "Next >", Width = 85 };
            _back = new Button { Text = "< Back", Width = 85 };
            buttons.Controls.Add(_cancel);
            buttons.Controls.Add(_next);
            buttons.Controls.Add(_back);
            _back.Click += (s, e) => GoBack();
            _next.Click += (s, e) =>
            {
                if (IsLastPage)
                {
                    Finish();
                }
                else
                {
                    GoForward();
                }
            };
            _cancel.Click += (s, e) =>
            {
                CancelEventArgs args = new CancelEventArgs();
                CancelClick?.Invoke(this, args);
            };
            Controls.Add(_pageHost);
            Controls.Add(buttons);
            Controls.Add(_header);
        }

        public WizardPageCollection Pages { get; }

        public BaseWizardPage SelectedPage
        {
            get { return _selectedPage; }
            set { ShowPage(value); }
        }

        public event WizardPageChangingEventHandler SelectedPageChanging;

        public event WizardPageChangedEventHandler SelectedPageChanged;

        public event CancelEventHandler FinishClick;

        public event CancelEventHandler CancelClick;

        private bool IsLastPage
        {
            get { return _selectedPage is CompletionWizardPage || (Pages.Count > 0 && _selectedPage == Pages[Pages.Count - 1]); }
        }

        /// <summary>
        /// Goes to the next page (or the page a SelectedPageChanging handler picks).
        /// </summary>
        public bool GoForward()
        {
            return Navigate(Direction.Forward);
        }

        /// <summary>
        /// Goes to the previous page (or the page a SelectedPageChanging handler picks).
        /// </summary>
        public bool GoBack()
        {
            return Navigate(Direction.Backward);
        }

        private bool Navigate(Direction direction)
        {
            int index = _selectedPage == null ? -1 : Pages.IndexOf(_selectedPage);
            int target = direction == Direction.Forward ? index + 1 : index - 1;
            BaseWizardPage page = target >= 0 && target < Pages.Count ? Pages[target] : null;
            WizardPageChangingEventArgs changing = new WizardPageChangingEventArgs(_selectedPage, page, direction);
            SelectedPageChanging?.Invoke(this, changing);
            if (changing.Cancel || changing.Page == null || changing.Page == _selectedPage)
            {
                return false;
            }
            BaseWizardPage previous = _selectedPage;
            Select(changing.Page);
            SelectedPageChanged?.Invoke(this, new WizardPageChangedEventArgs(previous, changing.Page, direction));
            return true;
        }

        private void Finish()
        {
            CancelEventArgs args = new CancelEventArgs();
            FinishClick?.Invoke(this, args);
        }

        private void ShowPage(BaseWizardPage page)
        {
            if (page == _selectedPage)
            {
                return;
            }
            BaseWizardPage previous = _selectedPage;
            int oldIndex = previous == null ? -1 : Pages.IndexOf(previous);
            Direction direction = Pages.IndexOf(page) >= oldIndex ? Direction.Forward : Direction.Backward;
            Select(page);
            SelectedPageChanged?.Invoke(this, new WizardPageChangedEventArgs(previous, page, direction));
        }

        private void Select(BaseWizardPage page)
        {
            _selectedPage = page;
            _pageHost.SuspendLayout();
            foreach (Control control in _pageHost.Controls)
            {
                control.Visible = control == page;
            }
            if (page != null)
            {
                page.Wizard = this;
                if (page.Parent != _pageHost)
                {
                    _pageHost.Controls.Add(page);
                }
                page.Dock = DockStyle.Fill;
                page.Visible = true;
            }
            _pageHost.ResumeLayout();
            UpdateHeader();
            UpdateButtons();
        }

        internal void OnPagesChanged()
        {
            foreach (BaseWizardPage page in Pages)
            {
                page.Wizard = this;
                // The pages are the wizard's controls from the start, as in DevExpress: their
                // contents bind to their data while the wizard is built, not when first shown.
                if (page.Parent != _pageHost)
                {
                    page.Visible = false;
                    _pageHost.Controls.Add(page);
                }
            }
            if (_selectedPage == null || Pages.IndexOf(_selectedPage) < 0)
            {
                Select(Pages.Count > 0 ? Pages[0] : null);
            }
            else
            {
                UpdateButtons();
            }
        }

        internal void UpdateHeader()
        {
            _header.Text = _selectedPage?.Text ?? string.Empty;
        }

        internal void UpdateButtons()
        {
            BaseWizardPage page = _selectedPage;
            int index = page == null ? -1 : Pages.IndexOf(page);
            _back.Enabled = page != null && index > 0 && page.AllowBack;
            _next.Text = IsLastPage ? "Finish" : "Next >";
            _next.Enabled = page != null && (IsLastPage ? page.AllowFinish : page.AllowNext);
            _cancel.Enabled = page == null || page.AllowCancel;
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
            OnPagesChanged();
        }
    }
}
