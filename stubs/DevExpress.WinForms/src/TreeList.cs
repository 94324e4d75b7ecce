// Small stand-in for the DevExpress WinForms controls, written from this project's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.Nodes.Operations;

namespace DevExpress.XtraTreeList
{
    public class FocusedNodeChangedEventArgs : EventArgs
    {
        public FocusedNodeChangedEventArgs(TreeListNode oldNode, TreeListNode node)
        {
            OldNode = oldNode;
            Node = node;
        }

        public TreeListNode OldNode { get; }

        public TreeListNode Node { get; }
    }

    public delegate void FocusedNodeChangedEventHandler(object sender, FocusedNodeChangedEventArgs e);

    public class RowClickEventArgs : MouseEventArgs
    {
        public RowClickEventArgs(MouseEventArgs mouse, TreeListNode node)
            : base(mouse.Button, mouse.Clicks, mouse.X, mouse.Y, mouse.Delta)
        {
            Node = node;
        }

        public TreeListNode Node { get; }
    }

    public delegate void RowClickEventHandler(object sender, RowClickEventArgs e);

    /// <summary>
    /// A tree of the records of DataSource: KeyFieldName and ParentFieldName link a record to
    /// its parent. Drawn by a System.Windows.Forms.TreeView showing the first visible column.
    /// </summary>
    public class TreeList : UserControl, ISupportInitialize
    {
        private readonly TreeView _treeView;
        private object _dataSource;
        private IBindingList _bindingList;
        private TreeListNode _focusedNode;
        private bool _initializing;

        public TreeList()
        {
            _treeView = new TreeView { Dock = DockStyle.Fill, HideSelection = false, FullRowSelect = true };
            _treeView.AfterSelect += (s, e) =>
            {
                if (e.Node?.Tag is TreeListNode node && node != _focusedNode)
                {
                    SetFocused(node);
                }
            };
            _treeView.NodeMouseClick += (s, e) =>
            {
                if (e.Node?.Tag is TreeListNode node)
                {
                    RowClick?.Invoke(this, new RowClickEventArgs(e, node));
                }
            };
            Controls.Add(_treeView);
            Nodes = new TreeListNodes();
            NodesIterator = new TreeListNodesIterator(this);
            Columns = new TreeListColumnCollection(this);
        }

        public TreeListColumnCollection Columns { get; }

        public string KeyFieldName { get; set; } = "ID";

        public string ParentFieldName { get; set; } = "ParentID";

        public TreeListNodes Nodes { get; }

        public TreeListNodesIterator NodesIterator { get; }

        public event FocusedNodeChangedEventHandler FocusedNodeChanged;

        public event RowClickEventHandler RowClick;

        public object DataSource
        {
            get { return _dataSource; }
            set
            {
                if (_bindingList != null)
                {
                    _bindingList.ListChanged -= ListChanged;
                    _bindingList = null;
                }
                _dataSource = value;
                object list = value is IListSource source ? source.GetList() : value;
                _bindingList = list as IBindingList;
                if (_bindingList != null)
                {
                    _bindingList.ListChanged += ListChanged;
                }
                RefreshDataSource();
            }
        }

        public TreeListNode FocusedNode
        {
            get { return _focusedNode; }
            set
            {
                if (value != _focusedNode)
                {
                    SetFocused(value);
                }
            }
        }

        /// <summary>
        /// Expands the nodes down to the given level (0 = the root nodes).
        /// </summary>
        public void ExpandToLevel(int level)
        {
            NodesIterator.DoOperation(node =>
            {
                if (node.Level <= level)
                {
                    node.Expanded = true;
                }
            });
        }

        public void BeginInit()
        {
            _initializing = true;
        }

        public void EndInit()
        {
            _initializing = false;
            RefreshDataSource();
        }

        internal void OnColumnsChanged()
        {
            if (!_initializing)
            {
                RefreshDataSource();
            }
        }

        private void ListChanged(object sender, ListChangedEventArgs e)
        {
            RefreshDataSource();
        }

        private void SetFocused(TreeListNode node)
        {
            TreeListNode old = _focusedNode;
            _focusedNode = node;
            if (node != null && _treeView.SelectedNode != node.TreeNode)
            {
                _treeView.SelectedNode = node.TreeNode;
            }
            FocusedNodeChanged?.Invoke(this, new FocusedNodeChangedEventArgs(old, node));
        }

        /// <summary>
        /// Builds the nodes from the records again.
        /// </summary>
        private void RefreshDataSource()
        {
            if (_initializing)
            {
                return;
            }
            object focusedRecord = _focusedNode?.Record;
            Nodes.Items.Clear();
            _treeView.BeginUpdate();
            _treeView.Nodes.Clear();
            IList list = (_dataSource is IListSource source ? source.GetList() : _dataSource) as IList;
            TreeListNode newFocus = null;
            if (list != null)
            {
                Dictionary<object, TreeListNode> byKey = new Dictionary<object, TreeListNode>();
                List<TreeListNode> all = new List<TreeListNode>();
                foreach (object record in list)
                {
                    TreeListNode node = new TreeListNode(this, record);
                    all.Add(node);
                    object key = node[KeyFieldName];
                    if (key != null && !byKey.ContainsKey(key))
                    {
                        byKey[key] = node;
                    }
                }
                TreeListColumn display = Columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex).FirstOrDefault();
                foreach (TreeListNode node in all)
                {
                    node.TreeNode.Text = display != null ? Convert.ToString(node[display.FieldName]) : Convert.ToString(node.Record);
                    object parentKey = node[ParentFieldName];
                    TreeListNode parent;
                    if (parentKey != null && byKey.TryGetValue(parentKey, out parent) && parent != node)
                    {
                        node.ParentNode = parent;
                        parent.Nodes.Items.Add(node);
                        parent.TreeNode.Nodes.Add(node.TreeNode);
                    }
                    else
                    {
                        Nodes.Items.Add(node);
                        _treeView.Nodes.Add(node.TreeNode);
                    }
                    if (focusedRecord != null && ReferenceEquals(node.Record, focusedRecord))
                    {
                        newFocus = node;
                    }
                }
            }
            _treeView.EndUpdate();
            SetFocused(newFocus ?? (Nodes.Count > 0 ? Nodes[0] : null));
        }
    }
}

namespace DevExpress.XtraTreeList.Columns
{
    public class TreeListOptionsColumn
    {
        public bool AllowEdit { get; set; } = true;

        public bool AllowSort { get; set; } = true;

        public bool ReadOnly { get; set; }
    }

    public class TreeListOptionsColumnFilter
    {
        public bool AllowFilter { get; set; } = true;
    }

    /// <summary>
    /// A column of a tree list; the first visible one gives the node text.
    /// </summary>
    public class TreeListColumn
    {
        public string Name { get; set; }

        public string Caption { get; set; }

        public string FieldName { get; set; } = string.Empty;

        public bool Visible { get; set; }

        public int VisibleIndex { get; set; } = -1;

        public int Width { get; set; } = 75;

        public TreeListOptionsColumn OptionsColumn { get; } = new TreeListOptionsColumn();

        public TreeListOptionsColumnFilter OptionsFilter { get; } = new TreeListOptionsColumnFilter();
    }

    public class TreeListColumnCollection : List<TreeListColumn>
    {
        private readonly TreeList _owner;

        internal TreeListColumnCollection(TreeList owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// Only AddRange tells the tree list to rebuild the node text in this stub. Add, Insert and
        /// Remove come straight from List and leave the node text as it was, and so do later
        /// changes to a column's Visible, VisibleIndex or FieldName. The DevExpress collection and
        /// columns update the control after any of these changes.
        /// </summary>
        public void AddRange(TreeListColumn[] columns)
        {
            base.AddRange(columns);
            _owner.OnColumnsChanged();
        }
    }
}

namespace DevExpress.XtraTreeList.Nodes
{
    /// <summary>
    /// A node of a tree list: one record; node["Field"] reads a field of the record.
    /// </summary>
    public class TreeListNode
    {
        internal TreeListNode(TreeList treeList, object record)
        {
            TreeList = treeList;
            Record = record;
            TreeNode = new TreeNode { Tag = this };
            Nodes = new TreeListNodes();
        }

        public TreeList TreeList { get; }

        public TreeListNodes Nodes { get; }

        public TreeListNode ParentNode { get; internal set; }

        public int Level { get { return ParentNode == null ? 0 : ParentNode.Level + 1; } }

        public bool Expanded
        {
            get { return TreeNode.IsExpanded; }
            set
            {
                if (value)
                {
                    TreeNode.Expand();
                }
                else
                {
                    TreeNode.Collapse();
                }
            }
        }

        public object this[string fieldName]
        {
            get
            {
                PropertyDescriptor property = Record == null || fieldName == null ? null : TypeDescriptor.GetProperties(Record)[fieldName];
                return property?.GetValue(Record);
            }
        }

        internal object Record { get; }

        internal TreeNode TreeNode { get; }
    }

    /// <summary>
    /// The child nodes of a node, or the root nodes of a tree list.
    /// </summary>
    public class TreeListNodes : IEnumerable<TreeListNode>
    {
        internal List<TreeListNode> Items { get; } = new List<TreeListNode>();

        public TreeListNode this[int index] { get { return index >= 0 && index < Items.Count ? Items[index] : null; } }

        public int Count { get { return Items.Count; } }

        public IEnumerator<TreeListNode> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

namespace DevExpress.XtraTreeList.Nodes.Operations
{
    /// <summary>
    /// Visits every node of a tree list, parents before children.
    /// </summary>
    public class TreeListNodesIterator
    {
        private readonly TreeList _treeList;

        internal TreeListNodesIterator(TreeList treeList)
        {
            _treeList = treeList;
        }

        public void DoOperation(Action<TreeListNode> operation)
        {
            Visit(_treeList.Nodes, operation);
        }

        private static void Visit(TreeListNodes nodes, Action<TreeListNode> operation)
        {
            foreach (TreeListNode node in nodes.ToList())
            {
                operation(node);
                Visit(node.Nodes, operation);
            }
        }
    }
}
