// Small stand-in for the DevExpress WinForms controls, written from this project's callers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace DevExpress.Utils
{
    public enum DefaultBoolean
    {
        True,
        False,
        Default
    }

    public enum HorzAlignment
    {
        Default,
        Near,
        Center,
        Far
    }

    public enum VertAlignment
    {
        Default,
        Top,
        Center,
        Bottom
    }

    public enum WordWrap
    {
        Default,
        Wrap,
        NoWrap
    }

    public enum FormatType
    {
        None,
        Numeric,
        DateTime,
        Custom
    }

    /// <summary>
    /// Display or edit format of a value: a .NET format string applied by type.
    /// </summary>
    public class FormatInfo
    {
        public string FormatString { get; set; } = string.Empty;

        public FormatType FormatType { get; set; }

        /// <summary>
        /// The value as text, formatted with FormatString where the value supports it.
        /// </summary>
        public string GetDisplayText(object value)
        {
            if (value == null || value == DBNull.Value)
            {
                return string.Empty;
            }
            if (FormatType != FormatType.None && !string.IsNullOrEmpty(FormatString) && value is IFormattable formattable)
            {
                return FormatString.Contains("{") ? string.Format(FormatString, value) : formattable.ToString(FormatString, null);
            }
            return value.ToString();
        }
    }

    /// <summary>
    /// Which appearance settings are in force.
    /// </summary>
    public class AppearanceOptions
    {
        public bool UseFont { get; set; }

        public bool UseForeColor { get; set; }

        public bool UseBackColor { get; set; }

        public bool UseImageList { get; set; }

        public bool UseTextOptions { get; set; }
    }

    /// <summary>
    /// Text alignment and wrapping.
    /// </summary>
    public class TextOptions
    {
        private readonly AppearanceObject _owner;
        private HorzAlignment _hAlignment;
        private VertAlignment _vAlignment;
        private WordWrap _wordWrap;

        internal TextOptions(AppearanceObject owner)
        {
            _owner = owner;
        }

        public HorzAlignment HAlignment { get { return _hAlignment; } set { _hAlignment = value; _owner.OnChanged(); } }

        public VertAlignment VAlignment { get { return _vAlignment; } set { _vAlignment = value; _owner.OnChanged(); } }

        public WordWrap WordWrap { get { return _wordWrap; } set { _wordWrap = value; _owner.OnChanged(); } }

        internal StringFormat ToStringFormat()
        {
            StringFormat format = new StringFormat();
            format.Alignment = HAlignment == HorzAlignment.Center ? StringAlignment.Center : HAlignment == HorzAlignment.Far ? StringAlignment.Far : StringAlignment.Near;
            format.LineAlignment = VAlignment == VertAlignment.Center ? StringAlignment.Center : VAlignment == VertAlignment.Bottom ? StringAlignment.Far : StringAlignment.Near;
            if (WordWrap == WordWrap.NoWrap)
            {
                format.FormatFlags |= StringFormatFlags.NoWrap;
            }
            return format;
        }
    }

    /// <summary>
    /// Colors, font, image and text options of a control or a part of it. Controls listen to
    /// Changed and take the colors and font over.
    /// </summary>
    public class AppearanceObject
    {
        private Color _backColor = Color.Empty;
        private Color _foreColor = Color.Empty;
        private Font _font;
        private Image _image;
        private int _imageIndex = -1;
        private object _imageList;
        private FontStyle _fontStyleDelta;

        public AppearanceObject()
        {
            Options = new AppearanceOptions();
            TextOptions = new TextOptions(this);
        }

        /// <summary>
        /// Raised whenever a setting changes.
        /// </summary>
        public event EventHandler Changed;

        public Color BackColor { get { return _backColor; } set { _backColor = value; Options.UseBackColor = true; OnChanged(); } }

        public Color ForeColor { get { return _foreColor; } set { _foreColor = value; Options.UseForeColor = true; OnChanged(); } }

        public Font Font { get { return _font; } set { _font = value; OnChanged(); } }

        public FontStyle FontStyleDelta { get { return _fontStyleDelta; } set { _fontStyleDelta = value; OnChanged(); } }

        public Image Image { get { return _image; } set { _image = value; OnChanged(); } }

        public int ImageIndex { get { return _imageIndex; } set { _imageIndex = value; OnChanged(); } }

        public object ImageList { get { return _imageList; } set { _imageList = value; OnChanged(); } }

        public AppearanceOptions Options { get; }

        public TextOptions TextOptions { get; }

        internal void OnChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The font to draw with: the own font, else the given one, with FontStyleDelta added.
        /// </summary>
        internal Font GetFont(Font defaultFont)
        {
            Font font = _font ?? defaultFont;
            if (_fontStyleDelta != FontStyle.Regular && font != null)
            {
                font = new Font(font, font.Style | _fontStyleDelta);
            }
            return font;
        }

        /// <summary>
        /// The image to draw: Image, else ImageList[ImageIndex].
        /// </summary>
        internal Image GetImage()
        {
            if (_image != null)
            {
                return _image;
            }
            if (_imageIndex >= 0)
            {
                if (_imageList is ImageCollection collection && _imageIndex < collection.Images.Count)
                {
                    return collection.Images[_imageIndex];
                }
                if (_imageList is ImageList list && _imageIndex < list.Images.Count)
                {
                    return list.Images[_imageIndex];
                }
            }
            return null;
        }

        /// <summary>
        /// Takes colors and font over to a control.
        /// </summary>
        internal void ApplyTo(Control control)
        {
            if (Options.UseBackColor && !_backColor.IsEmpty)
            {
                control.BackColor = _backColor;
            }
            if (Options.UseForeColor && !_foreColor.IsEmpty)
            {
                control.ForeColor = _foreColor;
            }
            if (_font != null)
            {
                control.Font = GetFont(control.Font);
            }
        }
    }

    /// <summary>
    /// Serialized image list as stored in form resources.
    /// </summary>
    [Serializable]
    public class ImageCollectionStreamer : ISerializable
    {
        public ImageCollectionStreamer()
        {
        }

        protected ImageCollectionStreamer(SerializationInfo info, StreamingContext context)
        {
            foreach (SerializationEntry entry in info)
            {
                if (entry.Value is Image image)
                {
                    Images.Add(image);
                }
            }
        }

        public List<Image> Images { get; } = new List<Image>();

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            for (int i = 0; i < Images.Count; i++)
            {
                info.AddValue("Image" + i, Images[i]);
            }
        }
    }

    /// <summary>
    /// A list of small images, referenced by index from editors, labels and grid cells.
    /// </summary>
    public class ImageCollection : Component, ISupportInitialize
    {
        public ImageCollection()
        {
        }

        public ImageCollection(IContainer container)
        {
            container?.Add(this);
        }

        public List<Image> Images { get; } = new List<Image>();

        /// <summary>
        /// The images as a serializable stream object; setting it replaces the images.
        /// </summary>
        public ImageCollectionStreamer ImageStream
        {
            get
            {
                ImageCollectionStreamer streamer = new ImageCollectionStreamer();
                streamer.Images.AddRange(Images);
                return streamer;
            }
            set
            {
                Images.Clear();
                if (value != null)
                {
                    Images.AddRange(value.Images);
                }
            }
        }

        public void AddImage(Image image)
        {
            Images.Add(image);
        }

        public void Clear()
        {
            Images.Clear();
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }

    /// <summary>
    /// Tool tip of a layout item.
    /// </summary>
    public class BaseLayoutItemOptionsToolTip
    {
        public bool EnableIconToolTip { get; set; }

        public string ToolTip { get; set; }
    }
}

namespace DevExpress.Utils.Menu
{
    /// <summary>
    /// A popup menu; shown as a context menu strip.
    /// </summary>
    public class DXPopupMenu
    {
        public DXMenuItemCollection Items { get; } = new DXMenuItemCollection();

        /// <summary>
        /// Shows the menu at a point of a control.
        /// </summary>
        internal void ShowPopup(Control control, Point position)
        {
            ContextMenuStrip strip = new ContextMenuStrip();
            foreach (DXMenuItem item in Items)
            {
                DXMenuItem menuItem = item;
                ToolStripMenuItem stripItem = new ToolStripMenuItem(item.Caption, item.Image);
                stripItem.Enabled = item.Enabled;
                stripItem.Click += (s, e) => menuItem.OnClick();
                strip.Items.Add(stripItem);
            }
            strip.Show(control, position);
        }
    }

    public class DXMenuItemCollection : List<DXMenuItem>
    {
    }

    /// <summary>
    /// An entry of a DXPopupMenu.
    /// </summary>
    public class DXMenuItem
    {
        public DXMenuItem()
        {
        }

        public DXMenuItem(string caption, EventHandler click)
        {
            Caption = caption;
            Click += click;
        }

        public string Caption { get; set; }

        public Image Image { get; set; }

        public bool Enabled { get; set; } = true;

        public event EventHandler Click;

        internal void OnClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace DevExpress.Data
{
    // UnboundColumnType comes from the DevExpress.Data stand-in.

    public enum ColumnSortOrder
    {
        None,
        Ascending,
        Descending
    }
}

namespace DevExpress.Skins
{
    /// <summary>
    /// Skins are drawn by the system here; enabling form skins changes nothing.
    /// </summary>
    public static class SkinManager
    {
        public static void EnableFormSkins()
        {
        }
    }
}

namespace DevExpress.LookAndFeel
{
    /// <summary>
    /// The application look and feel: the skin name is kept; drawing is the system's.
    /// </summary>
    public class UserLookAndFeel
    {
        public static UserLookAndFeel Default { get; } = new UserLookAndFeel();

        public string SkinName { get; private set; } = "DevExpress Style";

        public void SetSkinStyle(string skinName)
        {
            SkinName = skinName;
        }
    }
}
