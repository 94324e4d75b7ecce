/*
 * Shows a tree of project folders and reports which one the user picks. SetTreeData loads the list
 * and focuses the requested folder. Focus changes raise FolderSelected, and the two Query handlers
 * turn the focused node into display text and a result value. _NoNodeSelected marks a requested
 * folder that was not found in the tree.
 */
using System;
using System.Collections.Generic;

namespace aquaSyncConfiguration.Controls.Wizard
{
    public partial class ProjectTreePopup : System.Windows.Forms.UserControl
    {
        private bool _NoNodeSelected;

        public ProjectTreePopup()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Returns the requested id if a node has it, otherwise 0. For example, a request for 7
        /// with no such node returns 0, sets _NoNodeSelected and leaves focus on the first root
        /// node.
        /// </summary>
        public int SetTreeData(List<Data.ProjectTree.TreeFolder> _folderList, int _selectedFolderId)
        {
            _TreeListFolderBindingSource.DataSource = _folderList;

            _TreeListProjects.ExpandToLevel(0);
            _TreeListProjects.FocusedNode = _TreeListProjects.Nodes[0];

            int selectedFolderId = this.SelectFolder(_selectedFolderId);
            _NoNodeSelected = (selectedFolderId != _selectedFolderId);

            return selectedFolderId;
        }

        private int SelectFolder(int _folderId)
        {
            // Stays 0 unless some node's Id matches. A request for 0 that finds no node therefore
            // also returns 0 and does not set _NoNodeSelected.
            int selectedFolderId = 0;

            _TreeListProjects.NodesIterator.DoOperation(
                   (DevExpress.XtraTreeList.Nodes.TreeListNode node) =>
                   {
                       object val = node["Id"];

                       if (val != null && (int)val == _folderId)
                       {
                           _TreeListProjects.FocusedNode = node;
                           selectedFolderId = _folderId;
                       }
                   }
               );

            return selectedFolderId;
        }

        public event EventHandler FolderSelected;

        public void HandleQueryDisplayText(object sender, DevExpress.XtraEditors.Controls.QueryDisplayTextEventArgs e)
        {
            if (_TreeListProjects.FocusedNode != null)
            {
                string path = _TreeListProjects.FocusedNode["Path"] as string;

                if (path != null)
                {
                    e.DisplayText = path;

                    return;
                }
            }

            // Falls back to this text when no node is focused or the node has no string Path.
            e.DisplayText = "Invalid Path!";
        }

        public void HandleQueryResultValue(object sender, DevExpress.XtraEditors.Controls.QueryResultValueEventArgs e)
        {
            if (_TreeListProjects.FocusedNode != null)
            {
                object val = _TreeListProjects.FocusedNode["Id"];

                if (val != null)
                {
                    e.Value = val;

                    return;
                }
            }

            // The value is -1 when nothing usable is focused.
            e.Value = -1;
        }

        private void _TreeListProjects_FocusedNodeChanged(object sender, DevExpress.XtraTreeList.FocusedNodeChangedEventArgs e)
        {
            if (FolderSelected != null)
            {
                this.FolderSelected(this, new EventArgs());
            }
        }

        /// <summary>
        /// While the requested folder is missing, a click on the already focused node would not
        /// change focus, so FolderSelected is raised here. The flag is then cleared, and later
        /// picks rely on FocusedNodeChanged.
        /// </summary>
        private void _TreeListProjects_RowClick(object sender, DevExpress.XtraTreeList.RowClickEventArgs e)
        {
            if (_NoNodeSelected && e.Node != null)
            {
                object val = e.Node["Id"];

                if (val != null)
                {
                    this.SelectFolder((int)val);

                    if (FolderSelected != null)
                    {
                        this.FolderSelected(this, new EventArgs());
                    }

                    _NoNodeSelected = false;
                }
            }
        }
    }
}
