/*
 * Hosts a tree view of the active BNClass case in an ArcMap dockable window, and holds the static
 * operations that create, open, save and close that case. Two static fields are shared state: the
 * constructor publishes its tree in _bntreeview, and NewCase and OpenCase store the case both in
 * _bnclass and in the tree's Tag, which every menu handler casts back to BNClass. A right click
 * selects a tree node and shows the popup menu. The menu's Opening handler rebuilds its items from
 * the selected node's text, or from its Tag and parent category, and each item opens a modal form
 * on the case. The nested AddinImpl builds the control when ArcMap asks the dockable window for
 * its child handle, so the static case methods depend on that having happened before they use
 * _bntreeview.
 */
using System;
using System.Windows.Forms;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;

namespace BNClassify
{

    public class BNWindow : UserControl
    {
        private System.Windows.Forms.TreeView BNTree;
        private System.Windows.Forms.ContextMenuStrip mnuPopup;
        private System.Windows.Forms.ImageList imgsBN;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// InitializeComponent has to run first so that BNTree exists before it is published. The
        /// static field keeps only the tree of the most recently constructed window.
        /// </summary>
        public BNWindow(object hook)
        {
            InitializeComponent();
            this.Hook = hook;
            _bntreeview = this.BNTree;
        }

        private object m_hook;
        private object Hook
        {
            get { return m_hook; }
            set { m_hook = value; }
        }

        /// <summary>
        /// Shared with the dialog forms: FormAddAttrContinuous, for one, refreshes this tree after
        /// it applies a change.
        /// </summary>
        internal static TreeView _bntreeview = null;
        /// <summary>
        /// Null when no case is open. CloseCase resets it to null after closing the case's network.
        /// </summary>
        internal static BNClass _bnclass = null;

        /// <summary>
        /// Looks the window up through ArcMap's dockable window manager by the ID string in
        /// ThisAddIn.IDs.BNWindow. That string has to match the ID the window is registered under.
        /// </summary>
        internal static IDockableWindow GetClientWindow()
        {
            UID uid = new UIDClass();
            uid.Value = ThisAddIn.IDs.BNWindow;
            return ArcMap.DockableWindowManager.GetDockableWindow(uid);
        }

        /// <summary>
        /// _bnclass is replaced before Init runs. If Init returns false, the window title, the
        /// tree's Tag and its visibility are left unchanged.
        /// </summary>
        internal static void NewCase(ESRI.ArcGIS.Carto.IFeatureLayer layer, string bnfile)
        {
            IDockableWindow dwin = GetClientWindow();

            _bnclass = new BNClass();
            // Starting dirty means CloseCase offers to save a new case even if nothing has been
            // edited since it was created.
            _bnclass.IsDirty = true; // relieve any confusion...
            if (_bnclass.Init(ref layer, bnfile)==false)
              return;

            // The title is set on the tree's parent control, which holds the dockable window's
            // text.
            _bntreeview.Parent.Text = "Layer : " + layer.Name;
            _bntreeview.Tag = _bnclass;

            dwin.Show(true);
        }

        internal static void OpenCase(string filename)
        {
            // An empty name means the user is asked for a .cxml file. Cancelling the dialog
            // returns before the current case is touched.
            if (filename == "")
            {
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.Filter = "cxml files (*.cxml)|*.cxml";
                dlg.FilterIndex = 1;
                dlg.RestoreDirectory = true;
                if (dlg.ShowDialog() == DialogResult.OK)
                    filename = dlg.FileName;
                else
                    return;
            }

            IDockableWindow dwin = GetClientWindow();

            BNStore storeBN = new BNStore();
            _bnclass = storeBN.Deserialize(filename);
            // The case remembers its file, so a later SaveCase writes back to it without asking
            // for a name.
            _bnclass.casefilename = filename;
            _bntreeview.Tag = _bnclass;

            // The case may be initialized in an ArcMap with no data loaded
            // or just in the wrong application.
            _bnclass.DeserializeGetLayer();
            _bnclass.DeserializeGetBN();

            // The tree is filled and the window shown only when both the layer and the network
            // were resolved. Otherwise the loaded case stays in _bnclass, but the window is left
            // as it was.
            if (_bnclass.classifyLayer != null && _bnclass.netNetica != null)
            {
                _bntreeview.Parent.Text = "Layer : " + _bnclass.s_classifyLayer;

                _bnclass.s_components.PopulateTree(_bntreeview);
                dwin.Show(true);
            }
        }


        /// <summary>
        ///  Close the case...
        /// </summary>
        internal static void CloseCase()
        {
            // Nothing to close when there is no case; nothing to save when its layer never
            // resolved, so its network is closed and the case dropped.
            if (_bnclass == null) return;
            if (_bnclass.classifyLayer == null)
            {
                _bnclass.CloseBNet();
                _bnclass = null;
                return;
            }

            // The user is asked only when there are unsaved changes. Yes saves to the case file,
            // and asks for a file first if the case has none; Cancel, or a save that is
            // cancelled, keeps the case open.
            if (_bnclass.IsDirty == true)
            {
                DialogResult result = MessageBox.Show(
                    "Do you want to save current case...",
                    "BN Classification Extension",
                    MessageBoxButtons.YesNoCancel,
                    MessageBoxIcon.Question);

                if (result == DialogResult.Cancel)
                    return;
                if (result == DialogResult.Yes)
                {
                    SaveCase(false);
                    // SaveCase clears IsDirty only after it has written the file. A case that is
                    // still dirty therefore means nothing was saved, and it stays open.
                    if (_bnclass.IsDirty)
                        return;
                }
            }
            // The window is hidden before the network is closed and the case is dropped.
            IDockableWindow dwin = GetClientWindow();

            dwin.Show(false);
            _bnclass.CloseBNet();
            _bnclass = null;
        }

        /// <summary>
        ///  Save Case as...
        /// </summary>
        internal static void SaveCase(bool asflag)
        {
            if (_bnclass == null) return;
            // With no case, or with a case whose layer is unresolved, nothing is saved and IsDirty
            // is left as it was.
            if (_bnclass.classifyLayer == null) return;

            // asflag forces the dialog, giving Save As. Otherwise the user is asked only when the
            // case has no file name yet. Cancelling leaves the name and IsDirty unchanged.
            if (_bnclass.casefilename == null || _bnclass.casefilename == "" || asflag)
            {
                SaveFileDialog dlg = new SaveFileDialog();
                dlg.Filter = "cxml files (*.cxml)|*.cxml";
                dlg.FilterIndex = 1;
                dlg.RestoreDirectory = true;
                if (dlg.ShowDialog() == DialogResult.OK)
                    _bnclass.casefilename = dlg.FileName;
                else
                    return;
            }

            BNStore storeBN = new BNStore();
            // SerializePrepare is called before each Serialize, and IsDirty is cleared only after
            // Serialize returns.
            _bnclass.SerializePrepare();
            storeBN.Serialize(_bnclass.casefilename, _bnclass);
            _bnclass.IsDirty = false;
        }

        // Content Context Menu: mnu_node...
        private void mnuPopup_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The items are rebuilt each time the menu opens so they match the current selection.
            // With no selected node, the menu opens empty.
            mnuPopup.Items.Clear();
            if (BNTree.SelectedNode == null)
              return;

            // Category nodes are recognised by their text. Classification offers no continuous
            // node, and Mediator offers only the plain node form.
            if (BNTree.SelectedNode.Text == "Background")
            {
                mnuPopup.Items.Add("Add Attributed Discrete Node", null, new System.EventHandler(AddAttrDiscreteComponent));
                mnuPopup.Items.Add("Add Attributed Continuous Node", null, new System.EventHandler(AddAttrContinuousComponent));
                mnuPopup.Items.Add("Add Attributed Probability Node", null, new System.EventHandler(AddAttrPercentComponent));
            }
            else if (BNTree.SelectedNode.Text == "Classification")
            {
                mnuPopup.Items.Add("Add Attributed Discrete Node", null, new System.EventHandler(AddAttrDiscreteComponent));
                mnuPopup.Items.Add("Add Attributed Probability Node", null, new System.EventHandler(AddAttrPercentComponent));
            }
            else if (BNTree.SelectedNode.Text == "Mediator")
            {
                mnuPopup.Items.Add("Add Node", null, new System.EventHandler(AddNodeComponent));                
            }
            else if (BNTree.SelectedNode.Text == "Observation")
            {
                mnuPopup.Items.Add("Add Attributed Discrete Node", null, new System.EventHandler(AddAttrDiscreteComponent));
                mnuPopup.Items.Add("Add Attributed Continuous Node", null, new System.EventHandler(AddAttrContinuousComponent));
                mnuPopup.Items.Add("Add Attributed Probability Node", null, new System.EventHandler(AddAttrPercentComponent));
            }
            else if (BNTree.SelectedNode.Tag!= null && BNTree.SelectedNode.Tag is BNVar)
            {
                // Under Background, a variable gets Properties and Remove but no ViewTable.
                // Classification, Mediator and Observation variables also get ViewTable.
                if (BNTree.SelectedNode.Parent.Text == "Background")
                {
                    if (BNTree.SelectedNode.Tag is BNDiscreteVar)
                        mnuPopup.Items.Add("Properties", null, new System.EventHandler(AddAttrDiscreteComponent));
                    else if (BNTree.SelectedNode.Tag is BNContinuousVar)
                        mnuPopup.Items.Add("Properties", null, new System.EventHandler(AddAttrContinuousComponent));
                    else if (BNTree.SelectedNode.Tag is BNAttrPercent)
                        mnuPopup.Items.Add("Properties", null, new System.EventHandler(AddAttrPercentComponent));                    
                }
                else if (BNTree.SelectedNode.Parent.Text == "Classification")
                {
                    if (BNTree.SelectedNode.Tag is BNDiscreteVar)
                        mnuPopup.Items.Add("Properties", null, new System.EventHandler(AddAttrDiscreteComponent));
                    else if (BNTree.SelectedNode.Tag is BNAttrPercent)
                        mnuPopup.Items.Add("Properties", null, new System.EventHandler(AddAttrPercentComponent));
                    mnuPopup.Items.Add("ViewTable", null, new System.EventHandler(ViewClassifyTable));
                }
                else if (BNTree.SelectedNode.Parent.Text == "Mediator")
                {
                    mnuPopup.Items.Add("Properties", null, new System.EventHandler(AddNodeComponent));  
                    mnuPopup.Items.Add("ViewTable", null, new System.EventHandler(ViewClassifyTable));
                }
                else if (BNTree.SelectedNode.Parent.Text == "Observation")
                {
                    if (BNTree.SelectedNode.Tag is BNDiscreteVar)
                        mnuPopup.Items.Add("Properties", null, new System.EventHandler(AddAttrDiscreteComponent));
                    else if (BNTree.SelectedNode.Tag is BNContinuousVar)
                        mnuPopup.Items.Add("Properties", null, new System.EventHandler(AddAttrContinuousComponent));
                    else if (BNTree.SelectedNode.Tag is BNAttrPercent)
                        mnuPopup.Items.Add("Properties", null, new System.EventHandler(AddAttrPercentComponent));
                    mnuPopup.Items.Add("ViewTable", null, new System.EventHandler(ViewClassifyTable));
                }
                // Remove is appended for every variable node, whatever its category.
                mnuPopup.Items.Add("Remove", null, new System.EventHandler(DelAttrComponent));
            }
        }

        // Tree - Click: right mouse button selects the node and shows the popup menu...
        private void BNTree_Click(object sender, System.EventArgs e)
        {
            // Click only acts when it arrives as MouseEventArgs. A right click does not select a
            // TreeView node on its own, so the node under the pointer is selected here before the
            // menu is shown, and the Opening handler then sees that node. A right click on empty
            // space clears the selection and shows no menu.
            if (e is System.Windows.Forms.MouseEventArgs) {
                System.Windows.Forms.MouseEventArgs me = e as System.Windows.Forms.MouseEventArgs;
                if (me.Button == System.Windows.Forms.MouseButtons.Right)
                {
                    TreeNode node = BNTree.GetNodeAt(me.Location);
                    if (node != null)
                    {
                        BNTree.SelectedNode = node;
                        mnuPopup.Show(BNTree, me.Location);
                    }
                    else
                        BNTree.SelectedNode = null;
                }
            }
        }

        /////////////////////////////

        private void AddAttrDiscreteComponent(object sender, System.EventArgs e)
        {
            // Every add handler reads the case from the tree's Tag. On OK it expands the selected
            // node so a newly added child is visible.
            BNClass bn = (BNClass)BNTree.Tag;
            FormAddAttrDiscrete form = new FormAddAttrDiscrete(bn);
            if (form.ShowDialog() == DialogResult.OK)
                BNTree.SelectedNode.Expand();
        }

        private void AddAttrContinuousComponent(object sender, System.EventArgs e)
        {
            BNClass bn = (BNClass)BNTree.Tag;
            FormAddAttrContinuous form = new FormAddAttrContinuous(bn);
            if (form.ShowDialog() == DialogResult.OK)
                BNTree.SelectedNode.Expand();
        }

        private void AddNodeComponent(object sender, System.EventArgs e)
        {
            BNClass bn = (BNClass)BNTree.Tag;
            FormAddNode form = new FormAddNode(bn);
            if (form.ShowDialog() == DialogResult.OK)
                BNTree.SelectedNode.Expand();
        }

        private void AddAttrPercentComponent(object sender, System.EventArgs e)
        {
            BNClass bn = (BNClass)BNTree.Tag;
            FormAddAttrPercent form = new FormAddAttrPercent(bn);
            if (form.ShowDialog() == DialogResult.OK)
                BNTree.SelectedNode.Expand();
        }

        private void DelAttrComponent(object sender, System.EventArgs e)
        {
            DialogResult result = MessageBox.Show(
                   "Hit yes if you wish to remove " + BNTree.SelectedNode.Text + "...",
                   "BN",
                  MessageBoxButtons.YesNo);

            if (result == DialogResult.Yes)
            {
                // The parent node's Tag is cleared, and then the selected node is detached from
                // the tree.
                BNTree.SelectedNode.Parent.Tag = null;
                BNTree.SelectedNode.Remove();
            }
        }

        private void ViewClassifyTable(object sender, System.EventArgs e)
        {
            BNClass bn = (BNClass)BNTree.Tag;
            FormTable form = new FormTable(bn);
            // Modal table view of the case, opened from a variable's ViewTable item.
            form.ShowDialog();
        }

        // this is just a test...
        private void showMessage(object sender, System.EventArgs e)
        {
            System.Windows.Forms.MessageBox.Show("Hi from " + sender.GetType().FullName);
        }

        protected override void Dispose(bool disposing)
        {
            // components owns the context menu and the image list, so disposing it releases both.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BNWindow));
            this.BNTree = new System.Windows.Forms.TreeView();
            this.mnuPopup = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.imgsBN = new System.Windows.Forms.ImageList(this.components);
            this.SuspendLayout();
            // 
            // BNTree
            // 
            this.BNTree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.BNTree.Location = new System.Drawing.Point(0, 0);
            this.BNTree.Name = "BNTree";
            this.BNTree.Size = new System.Drawing.Size(300, 300);
            this.BNTree.TabIndex = 0;
            this.BNTree.Click += new System.EventHandler(this.BNTree_Click);
            // 
            // mnuPopup
            // 
            this.mnuPopup.Name = "contextMenuStrip1";
            this.mnuPopup.Size = new System.Drawing.Size(153, 26);
            this.mnuPopup.Opening += new System.ComponentModel.CancelEventHandler(this.mnuPopup_Opening);
            // 
            // imgsBN
            // 
            this.imgsBN.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgsBN.ImageStream")));
            this.imgsBN.TransparentColor = System.Drawing.Color.Transparent;
            this.imgsBN.Images.SetKeyName(0, "layers_sparkle.bmp");
            this.imgsBN.Images.SetKeyName(1, "layer_node.bmp");
            this.imgsBN.Images.SetKeyName(2, "table_node.bmp");
            // 
            // BNWindow
            // 
            this.Controls.Add(this.BNTree);
            this.Name = "BNWindow";
            this.Size = new System.Drawing.Size(300, 300);
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// A class that represents the user interface that is provided by a dockable window add-in.
        /// </summary>
        public class AddinImpl : ESRI.ArcGIS.Desktop.AddIns.DockableWindow
        {
            private BNWindow m_windowUI;

            public AddinImpl()
            {
            }

            /// <summary>
            /// ArcMap calls this to obtain the window's child handle. Creating the control here
            /// runs the constructor, which publishes the tree to _bntreeview. Reading Handle forces
            /// the underlying window to be created.
            /// </summary>
            protected override System.IntPtr OnCreateChild()
            {
                m_windowUI = new BNWindow(this.Hook);
                return m_windowUI.Handle;
            }

            protected override void Dispose(bool disposing)
            {
                // The hosted control is disposed before the add-in's own base disposal.
                if (m_windowUI != null)
                    m_windowUI.Dispose(disposing);

                base.Dispose(disposing);
            }
        }
    }
}
