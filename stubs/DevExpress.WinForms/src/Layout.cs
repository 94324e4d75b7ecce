// Small stand-in for the DevExpress WinForms controls, written from this project's callers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraLayout.Utils;

namespace DevExpress.XtraLayout.Utils
{
    public enum LayoutVisibility
    {
        Always,
        Never,
        /// <summary>
        /// This stub has no customization mode, so items with this value are never shown; in
        /// DevExpress they appear while the end user customizes the layout.
        /// </summary>
        OnlyInCustomization,
        OnlyInRuntime
    }

    /// <summary>
    /// Inner spacing of a layout item or group.
    /// </summary>
    public struct Padding
    {
        public Padding(int left, int right, int top, int bottom)
        {
            Left = left;
            Right = right;
            Top = top;
            Bottom = bottom;
        }

        public int Left { get; set; }

        public int Right { get; set; }

        public int Top { get; set; }

        public int Bottom { get; set; }
    }
}

namespace DevExpress.XtraLayout
{
    public enum SizeConstraintsType
    {
        Default,
        SupportHorzAlignment,
        Custom
    }

    /// <summary>
    /// Background image of a layout group.
    /// </summary>
    public class BackgroundImageOptions
    {
        public Image Image { get; set; }

        public ImageLayout Layout { get; set; }

        public bool Visible { get; set; }
    }

    /// <summary>
    /// Customization form settings (design time only).
    /// </summary>
    public class OptionsCustomizationForm
    {
        public Rectangle DesignTimeCustomizationFormPositionAndSize { get; set; }
    }

    /// <summary>
    /// An element of a layout: location and size in its group (as the designer placed it),
    /// caption text and visibility. A change lays the owning LayoutControl out again.
    /// </summary>
    public abstract class BaseLayoutItem : Component, ISupportInitialize
    {
        private string _text = string.Empty;
        private LayoutVisibility _visibility = LayoutVisibility.Always;
        private Point _location;
        private Size _size;
        private bool _textVisible = true;

        protected BaseLayoutItem()
        {
            AppearanceItemCaption = new AppearanceObject();
            AppearanceItemCaption.Changed += (s, e) => OnChanged();
        }

        public string Name { get; set; }

        public string Text { get { return _text; } set { _text = value ?? string.Empty; OnChanged(); } }

        public string CustomizationFormText { get; set; }

        public Point Location { get { return _location; } set { _location = value; OnChanged(); } }

        public Size Size { get { return _size; } set { _size = value; OnChanged(); } }

        public LayoutVisibility Visibility { get { return _visibility; } set { _visibility = value; OnChanged(); } }

        public bool TextVisible { get { return _textVisible; } set { _textVisible = value; OnChanged(); } }

        public Size TextSize { get; set; }

        public int TextToControlDistance { get; set; } = 5;

        /// <summary>
        /// MinSize and MaxSize are not enforced here; the layout reads them only in CanGrow, to
        /// decide whether a Custom-constrained item may take spare room, while DevExpress keeps
        /// Custom-constrained items within these limits.
        /// </summary>
        public Size MinSize { get; set; }

        public Size MaxSize { get; set; }

        public SizeConstraintsType SizeConstraintsType { get; set; }

        /// <summary>
        /// This is stored only and nothing here reads it, so no item is hot-tracked under the mouse
        /// as DevExpress does when this is set.
        /// </summary>
        public bool AllowHotTrack { get; set; }

        public AppearanceObject AppearanceItemCaption { get; }

        public BaseLayoutItemOptionsToolTip OptionsToolTip { get; } = new BaseLayoutItemOptionsToolTip();

        public Utils.Padding Padding { get; set; } = new Utils.Padding(2, 2, 2, 2);

        public Utils.Padding Spacing { get; set; }

        /// <summary>
        /// The group that holds the item.
        /// </summary>
        public LayoutControlGroup Parent { get; internal set; }

        /// <summary>
        /// The layout control the item belongs to (through its groups).
        /// </summary>
        internal virtual LayoutControl Owner { get { return Parent?.Owner; } }

        /// <summary>
        /// Shown at run time (and its groups too).
        /// </summary>
        internal bool IsShown
        {
            get
            {
                return (_visibility == LayoutVisibility.Always || _visibility == LayoutVisibility.OnlyInRuntime)
                    && (Parent == null || Parent.IsShown);
            }
        }

        protected void OnChanged()
        {
            Owner?.OnItemChanged();
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }

    /// <summary>
    /// An item that holds a control, with its caption on the left.
    /// </summary>
    public class LayoutControlItem : BaseLayoutItem
    {
        private Control _control;

        public Control Control { get { return _control; } set { _control = value; OnChanged(); } }
    }

    /// <summary>
    /// Empty space that takes up the room the designer gave it.
    /// </summary>
    public class EmptySpaceItem : BaseLayoutItem
    {
        public EmptySpaceItem()
        {
            TextVisible = false;
        }
    }

    /// <summary>
    /// A caption without a control.
    /// </summary>
    public class SimpleLabelItem : BaseLayoutItem
    {
    }

    /// <summary>
    /// A splitter between items; here it keeps its room.
    /// </summary>
    public class SplitterItem : BaseLayoutItem
    {
    }

    /// <summary>
    /// The items of a group.
    /// </summary>
    public class LayoutGroupItemCollection : List<BaseLayoutItem>
    {
        private readonly LayoutControlGroup _owner;

        internal LayoutGroupItemCollection(LayoutControlGroup owner)
        {
            _owner = owner;
        }

        public new void Add(BaseLayoutItem item)
        {
            item.Parent = _owner;
            base.Add(item);
            _owner.Owner?.OnItemChanged();
        }

        public void AddRange(BaseLayoutItem[] items)
        {
            foreach (BaseLayoutItem item in items)
            {
                item.Parent = _owner;
            }
            base.AddRange(items);
            _owner.Owner?.OnItemChanged();
        }
    }

    /// <summary>
    /// A group of items, drawn with a border and caption when GroupBordersVisible and
    /// TextVisible are set.
    /// </summary>
    public class LayoutControlGroup : BaseLayoutItem
    {
        private bool _groupBordersVisible = true;
        private bool _enabled = true;

        public LayoutControlGroup()
        {
            Items = new LayoutGroupItemCollection(this);
            AppearanceGroup = new AppearanceObject();
        }

        public LayoutGroupItemCollection Items { get; }

        public bool GroupBordersVisible { get { return _groupBordersVisible; } set { _groupBordersVisible = value; OnChanged(); } }

        public DefaultBoolean EnableIndentsWithoutBorders { get; set; }

        public bool Enabled { get { return _enabled; } set { _enabled = value; OnChanged(); } }

        public AppearanceObject AppearanceGroup { get; }

        public Image BackgroundImage { get; set; }

        public ImageLayout BackgroundImageLayout { get; set; }

        public bool BackgroundImageVisible { get; set; }

        public BackgroundImageOptions BackgroundImageOptions { get; } = new BackgroundImageOptions();

        internal LayoutControl RootOwner { get; set; }

        internal override LayoutControl Owner { get { return RootOwner ?? base.Owner; } }

        internal bool HasCaption { get { return _groupBordersVisible && TextVisible; } }

        internal bool IsEnabled { get { return _enabled && (Parent == null || Parent.IsEnabled); } }
    }

    /// <summary>
    /// Arranges controls in the items of its Root group. Each item keeps the place the designer
    /// gave it; hidden items give their rows and columns up, and the spare room goes to the
    /// rows and columns of items that can grow (grids, lists, memos, empty space).
    /// </summary>
    public class LayoutControl : ScrollableControl, ISupportInitialize
    {
        /// <summary>
        /// Every item is inset by this fixed amount. The items' own Padding and Spacing values are
        /// stored but never read by this layout, unlike DevExpress, which uses them when sizing and
        /// placing items.
        /// </summary>
        private const int ItemPadding = 2;
        private LayoutControlGroup _root;
        private readonly List<Placed> _placed = new List<Placed>();
        private bool _initializing;
        private bool _inLayout;

        public LayoutControl()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
            HiddenItems = new List<BaseLayoutItem>();
            AutoScroll = true;
        }

        public LayoutControlGroup Root
        {
            get { return _root; }
            set
            {
                if (_root != null)
                {
                    _root.RootOwner = null;
                }
                _root = value;
                if (_root != null)
                {
                    _root.RootOwner = this;
                }
                OnItemChanged();
            }
        }

        public List<BaseLayoutItem> HiddenItems { get; }

        /// <summary>
        /// This is stored only and nothing here reads it, so no Customization Form can be opened at
        /// run time, unlike DevExpress, where setting it lets the end user customize the layout.
        /// </summary>
        public bool AllowCustomization { get; set; }

        public OptionsCustomizationForm OptionsCustomizationForm { get; } = new OptionsCustomizationForm();

        public void BeginInit()
        {
            _initializing = true;
        }

        public void EndInit()
        {
            _initializing = false;
            OnItemChanged();
        }

        internal void OnItemChanged()
        {
            if (_initializing)
            {
                return;
            }
            PerformLayout();
            Invalidate();
        }

        #region Layout

        private class Placed
        {
            public BaseLayoutItem Item;
            public Rectangle Design;
            public Rectangle Bounds;
            public bool Shown;
            public bool IsGroup;
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            if (_root == null || _initializing || _inLayout)
            {
                return;
            }
            _inLayout = true;
            try
            {
                ArrangeItems();
            }
            finally
            {
                _inLayout = false;
            }
        }

        /// <summary>
        /// Places the items and their controls; when they need more room than the control has,
        /// it scrolls.
        /// </summary>
        private void ArrangeItems()
        {
            _placed.Clear();
            Size rootSize = _root.Size;
            Collect(_root, Point.Empty, rootSize, _root.IsShown);
            if (rootSize.IsEmpty)
            {
                foreach (Placed placed in _placed)
                {
                    rootSize = new Size(Math.Max(rootSize.Width, placed.Design.Right), Math.Max(rootSize.Height, placed.Design.Bottom));
                }
            }
            Func<int, int> mapY = BuildMap(false, rootSize.Height, ClientSize.Height);
            int totalHeight = mapY(rootSize.Height);
            int availableWidth = ClientSize.Width;
            if (totalHeight > ClientSize.Height)
            {
                availableWidth = Math.Min(availableWidth, Width - SystemInformation.VerticalScrollBarWidth);
            }
            Func<int, int> mapX = BuildMap(true, rootSize.Width, availableWidth);
            int totalWidth = mapX(rootSize.Width);
            Size scrollSize = new Size(totalWidth > availableWidth ? totalWidth : 0, totalHeight > ClientSize.Height ? totalHeight : 0);
            if (AutoScrollMinSize != scrollSize)
            {
                AutoScrollMinSize = scrollSize;
            }
            Point offset = AutoScrollPosition;
            foreach (Placed placed in _placed)
            {
                int left = mapX(placed.Design.Left) + offset.X;
                int top = mapY(placed.Design.Top) + offset.Y;
                placed.Bounds = new Rectangle(left, top, Math.Max(0, mapX(placed.Design.Right) + offset.X - left), Math.Max(0, mapY(placed.Design.Bottom) + offset.Y - top));
                if (placed.Item is LayoutControlItem item && item.Control != null)
                {
                    PlaceControl(item, placed);
                }
            }
            foreach (BaseLayoutItem hidden in HiddenItems)
            {
                if (hidden is LayoutControlItem item && item.Control != null)
                {
                    item.Control.Visible = false;
                }
            }
        }

        /// <summary>
        /// Lists the items of a group with their design rectangles in root coordinates.
        /// </summary>
        private void Collect(LayoutControlGroup group, Point origin, Size groupSize, bool shown)
        {
            int maxRight = 0;
            int maxBottom = 0;
            foreach (BaseLayoutItem item in group.Items)
            {
                maxRight = Math.Max(maxRight, item.Location.X + item.Size.Width);
                maxBottom = Math.Max(maxBottom, item.Location.Y + item.Size.Height);
            }
            int padX = Math.Max(0, (groupSize.Width - maxRight) / 2);
            int padY = group.HasCaption ? Math.Max(0, groupSize.Height - maxBottom - padX) : Math.Max(0, (groupSize.Height - maxBottom) / 2);
            if (groupSize.IsEmpty)
            {
                padX = group.GroupBordersVisible ? 7 : 0;
                padY = group.HasCaption ? 24 : padX;
            }
            foreach (BaseLayoutItem item in group.Items)
            {
                Rectangle design = new Rectangle(origin.X + padX + item.Location.X, origin.Y + padY + item.Location.Y, item.Size.Width, item.Size.Height);
                bool itemShown = shown && (item.Visibility == LayoutVisibility.Always || item.Visibility == LayoutVisibility.OnlyInRuntime);
                LayoutControlGroup subGroup = item as LayoutControlGroup;
                _placed.Add(new Placed { Item = item, Design = design, Shown = itemShown, IsGroup = subGroup != null });
                if (subGroup != null)
                {
                    Collect(subGroup, design.Location, design.Size, itemShown);
                }
            }
        }

        /// <summary>
        /// Maps a design coordinate to the actual one along one axis: the design is cut into
        /// bands at every item edge; bands only hidden items cover are dropped, bands covered
        /// by an item that can grow share the spare room.
        /// </summary>
        private Func<int, int> BuildMap(bool horizontal, int designLength, int actualLength)
        {
            SortedSet<int> cuts = new SortedSet<int> { 0, designLength };
            foreach (Placed placed in _placed)
            {
                cuts.Add(horizontal ? placed.Design.Left : placed.Design.Top);
                cuts.Add(horizontal ? placed.Design.Right : placed.Design.Bottom);
            }
            List<int> points = new List<int>(cuts);
            int count = points.Count - 1;
            bool[] collapse = new bool[count];
            bool[] stretch = new bool[count];
            double fixedLength = 0;
            double stretchLength = 0;
            for (int i = 0; i < count; i++)
            {
                int from = points[i];
                int to = points[i + 1];
                bool coveredShown = false;
                bool coveredHidden = false;
                foreach (Placed placed in _placed)
                {
                    int start = horizontal ? placed.Design.Left : placed.Design.Top;
                    int end = horizontal ? placed.Design.Right : placed.Design.Bottom;
                    if (start > from || end < to || start == end)
                    {
                        continue;
                    }
                    if (!placed.Shown)
                    {
                        coveredHidden = true;
                    }
                    else if (!placed.IsGroup)
                    {
                        coveredShown = true;
                        if (CanGrow(placed.Item, horizontal))
                        {
                            stretch[i] = true;
                        }
                    }
                }
                collapse[i] = coveredHidden && !coveredShown;
                if (collapse[i])
                {
                    stretch[i] = false;
                }
                else if (stretch[i])
                {
                    stretchLength += to - from;
                }
                else
                {
                    fixedLength += to - from;
                }
            }
            // Growing items keep at least half their designed size; beyond that the control scrolls.
            double factor = stretchLength > 0 ? Math.Max(0.5, (actualLength - fixedLength) / stretchLength) : 1;
            double[] mapped = new double[points.Count];
            for (int i = 0; i < count; i++)
            {
                double length = points[i + 1] - points[i];
                mapped[i + 1] = mapped[i] + (collapse[i] ? 0 : stretch[i] ? length * factor : length);
            }
            return value =>
            {
                int index = points.BinarySearch(value);
                if (index >= 0)
                {
                    return (int)Math.Round(mapped[index]);
                }
                index = ~index;
                if (index <= 0)
                {
                    return value;
                }
                if (index >= points.Count)
                {
                    return (int)Math.Round(mapped[points.Count - 1] + value - points[points.Count - 1]);
                }
                double part = (double)(value - points[index - 1]) / (points[index] - points[index - 1]);
                return (int)Math.Round(mapped[index - 1] + part * (mapped[index] - mapped[index - 1]));
            };
        }

        /// <summary>
        /// Whether an item takes spare room along an axis: not when the designer fixed its size,
        /// and vertically only for controls that show more with more height.
        /// </summary>
        private static bool CanGrow(BaseLayoutItem item, bool horizontal)
        {
            if (item.SizeConstraintsType == SizeConstraintsType.Custom)
            {
                int max = horizontal ? item.MaxSize.Width : item.MaxSize.Height;
                int min = horizontal ? item.MinSize.Width : item.MinSize.Height;
                if (max > 0 && max <= min)
                {
                    return false;
                }
            }
            if (horizontal)
            {
                return !(item is SimpleLabelItem);
            }
            if (item is EmptySpaceItem)
            {
                return true;
            }
            if (item is LayoutControlItem controlItem && controlItem.Control != null)
            {
                return !HasFixedHeight(controlItem.Control);
            }
            return false;
        }

        private static bool HasFixedHeight(Control control)
        {
            return (control is BaseEdit && !(control is MemoEdit)) || control is ButtonBase || control is LabelControl
                || control is XtraBars.Docking2010.WindowsUIButtonPanel;
        }

        /// <summary>
        /// Puts an item's control into the item's bounds, right of its caption.
        /// </summary>
        private void PlaceControl(LayoutControlItem item, Placed placed)
        {
            Control control = item.Control;
            if (control.Parent != this)
            {
                Controls.Add(control);
            }
            bool shown = placed.Shown && placed.Bounds.Width > 0 && placed.Bounds.Height > 0;
            control.Visible = shown;
            control.Enabled = item.Parent == null || item.Parent.IsEnabled;
            if (!shown)
            {
                return;
            }
            Rectangle inner = Rectangle.Inflate(placed.Bounds, -ItemPadding, -ItemPadding);
            int captionWidth = CaptionWidth(item);
            if (captionWidth > 0)
            {
                inner.X += captionWidth + item.TextToControlDistance;
                inner.Width -= captionWidth + item.TextToControlDistance;
            }
            if (HasFixedHeight(control))
            {
                inner.Height = Math.Min(inner.Height, Math.Max(placed.Design.Height - 2 * ItemPadding, control is BaseEdit ? 20 : 0));
            }
            control.Bounds = new Rectangle(inner.X, inner.Y, Math.Max(0, inner.Width), Math.Max(0, inner.Height));
        }

        private int CaptionWidth(LayoutControlItem item)
        {
            if (!item.TextVisible || string.IsNullOrEmpty(item.Text))
            {
                return 0;
            }
            return item.TextSize.Width > 0 ? item.TextSize.Width : TextRenderer.MeasureText(item.Text, CaptionFont(item)).Width;
        }

        private Font CaptionFont(BaseLayoutItem item)
        {
            Font font = Font;
            if (item.Parent != null && item.Parent.AppearanceItemCaption.Font != null)
            {
                font = item.Parent.AppearanceItemCaption.Font;
            }
            return item.AppearanceItemCaption.GetFont(font);
        }

        #endregion

        #region Painting

        protected override void OnScroll(ScrollEventArgs se)
        {
            base.OnScroll(se);
            PerformLayout();
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            foreach (Placed placed in _placed)
            {
                if (!placed.Shown || placed.Bounds.Width <= 0 || placed.Bounds.Height <= 0)
                {
                    continue;
                }
                if (placed.Item is LayoutControlGroup group)
                {
                    PaintGroup(e.Graphics, group, placed.Bounds);
                }
                else if (placed.Item is LayoutControlItem item)
                {
                    int captionWidth = CaptionWidth(item);
                    if (captionWidth > 0)
                    {
                        Rectangle caption = new Rectangle(placed.Bounds.X + ItemPadding, placed.Bounds.Y + ItemPadding, captionWidth, Math.Min(placed.Bounds.Height - 2 * ItemPadding, 20));
                        DrawText(e.Graphics, item, caption);
                    }
                }
                else if (placed.Item is SimpleLabelItem label && label.TextVisible)
                {
                    DrawText(e.Graphics, label, Rectangle.Inflate(placed.Bounds, -ItemPadding, -ItemPadding));
                }
            }
        }

        private void PaintGroup(Graphics graphics, LayoutControlGroup group, Rectangle bounds)
        {
            if (group.BackgroundImageVisible || group.BackgroundImageOptions.Visible)
            {
                Image image = group.BackgroundImageOptions.Image ?? group.BackgroundImage;
                if (image != null)
                {
                    using (TextureBrush brush = new TextureBrush(image))
                    {
                        graphics.FillRectangle(brush, bounds);
                    }
                }
            }
            if (!group.GroupBordersVisible || group == _root)
            {
                return;
            }
            Rectangle border = new Rectangle(bounds.X + 1, bounds.Y + (group.HasCaption ? 8 : 1), bounds.Width - 3, bounds.Height - (group.HasCaption ? 10 : 3));
            ControlPaint.DrawBorder(graphics, border, SystemColors.ControlDark, ButtonBorderStyle.Solid);
            if (group.HasCaption && !string.IsNullOrEmpty(group.Text))
            {
                Font font = group.AppearanceGroup.GetFont(Font);
                Size size = TextRenderer.MeasureText(group.Text, font);
                Rectangle caption = new Rectangle(bounds.X + 8, bounds.Y, size.Width, size.Height);
                using (Brush back = new SolidBrush(BackColor))
                {
                    graphics.FillRectangle(back, caption);
                }
                TextRenderer.DrawText(graphics, group.Text, font, caption, ForeColor);
            }
        }

        private void DrawText(Graphics graphics, BaseLayoutItem item, Rectangle bounds)
        {
            Color color = item.AppearanceItemCaption.Options.UseForeColor ? item.AppearanceItemCaption.ForeColor : ForeColor;
            TextRenderer.DrawText(graphics, item.Text, CaptionFont(item), bounds, Enabled ? color : SystemColors.GrayText,
                TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak | TextFormatFlags.EndEllipsis);
        }

        #endregion
    }
}
