/*
 * Holds one classification case: a network file opened through BNetDll, the feature layer whose
 * rows are classified, and the grouping of network variables shown in the shared BNWindow tree
 * view. Init, or DeserializeGetLayer and DeserializeGetBN after loading, attach the layer and open
 * the network. The tree holds the groups Background, Classification, Mediator and Observation, and
 * AddAttr places variables into the selected group. ClassifyBNet compiles the network, binds every
 * variable to its node and to the table, then walks the layer with an update cursor, entering
 * evidence for each row and writing the results back. Because the tree view is static, every tree
 * operation acts on whatever case it currently shows.
 */
using System;
using System.Xml.Serialization;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Carto;
using System.Collections;
using System.Windows.Forms;
using System.Reflection;

namespace BNClassify
{
	public class BNClass
	{
        /// <summary>
        /// ClassifyBNet calls this once before each row; returning false stops the walk and reports
        /// cancellation.
        /// </summary>
        public delegate bool ProgressCallback();
        const string Netica_Node_Style = "BeliefBars";

        // general settings
        public string version;
        /// <summary>
        /// Set whenever the case changes in a way worth saving: a variable added or updated, or a
        /// layer or network file repicked while loading.
        /// </summary>
        [XmlIgnore]
        public bool IsDirty;

        // persistent storage properties
        [XmlIgnore]
        public string casefilename;
        /// <summary>
        /// Persisted so DeserializeGetBN can reopen the network, and replaced there if the user
        /// picks another file.
        /// </summary>
        public string bnfilename;
        /// <summary>
        /// Filled by SerializePrepare before saving and by the serializer on load; it is the form
        /// the tree takes in the XML file.
        /// </summary>
        public TreeViewData s_components;
        /// <summary>
        /// The layer is stored by name because classifyLayer is XmlIgnore'd; DeserializeGetLayer
        /// looks the layer up by this name in the focus map.
        /// </summary>
        public string s_classifyLayer;

        // transient properties
        [XmlIgnore]
        public IFeatureLayer classifyLayer;
        /// <summary>
        /// Null whenever no network is open; each failure path in Init and DeserializeGetBN resets
        /// it to null, and ClassifyBNet and SaveBNet do nothing while it is null.
        /// </summary>
        [XmlIgnore]
        public BNetDll		netNetica = null;


// CREATION / DESTRUCTION ////////////////////////////////////////

		//-----------------------------------------------------------------
		public  BNClass()
		//-----------------------------------------------------------------
		{
            Assembly myAssembly = Assembly.GetExecutingAssembly();
            version = myAssembly.GetName().Version.Major.ToString() + "." + myAssembly.GetName().Version.Minor.ToString();

            bnfilename = "";
            casefilename = "";
            s_classifyLayer = "";

            classifyLayer = null;
            s_components = null;
            IsDirty = false;
		}

        //-----------------------------------------------------------------
        ~BNClass()
        //-----------------------------------------------------------------
        {
            // The finaliser thread must not touch the shared tree view, so only the network is
            // closed here.
            if (netNetica != null) netNetica.Close();
        }

// OPERATIONS /////////////////////////////////////////////////

        //-----------------------------------------------------------------
        public bool Init(ref IFeatureLayer layer, string bnfile)
        //-----------------------------------------------------------------
        {
            // The layer and file name are stored before the network is opened, so they stay set
            // even when Init returns false.
            classifyLayer = layer;
            s_classifyLayer = layer.Name;
            bnfilename = bnfile;
            try
            {
                netNetica = new BNetDll();
                // Any failure to create or open the network reports and returns false before the
                // tree is touched, so the old groups stay, and leaves no network to classify with.
                netNetica.Open(bnfile);
            }
            catch
            {
                netNetica = null;
                MessageBox.Show("Unable to open Netica file " + bnfile, "BN Classification",
                         MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            // Redraw is suspended while the tree is rebuilt; clearing it first discards the groups
            // and variables of any earlier case.
            BNWindow._bntreeview.BeginUpdate();
            BNWindow._bntreeview.Nodes.Clear();
            // Groups are found by their text in HasClassifications, AddAttr, ClassifyBNet and
            // TreeNodeData.ToTreeNode, so these names must stay exactly as written.
            TreeNode nb = new TreeNode("Background", 0, 0);
            BNWindow._bntreeview.Nodes.Add(nb);
            nb = new TreeNode("Classification", 0, 0);
            nb.ImageIndex = 0;  // custom folder
            BNWindow._bntreeview.Nodes.Add(nb);
            nb = new TreeNode("Mediator", 0, 0);
            BNWindow._bntreeview.Nodes.Add(nb);
            nb = new TreeNode("Observation", 0, 0);
            BNWindow._bntreeview.Nodes.Add(nb);
            BNWindow._bntreeview.EndUpdate();
            return true;
        }

        //-----------------------------------------------------------------
        public void CloseBNet()
        //-----------------------------------------------------------------
        {
            classifyLayer = null;
            // The shared tree is cleared only when it shows this case, so closing a dropped case
            // leaves the current case's tree alone.
            if (BNWindow._bntreeview != null && BNWindow._bntreeview.Tag == this)
            {
                BNWindow._bntreeview.Nodes.Clear();
                BNWindow._bntreeview.Tag = null;
            }
            if (netNetica != null)
            {
                netNetica.Close();
                netNetica = null;
            }
        }

        //-----------------------------------------------------------------
        public bool IsClosed()
        //-----------------------------------------------------------------
        {
            return (BNWindow._bntreeview == null && netNetica == null);
        }

        //-----------------------------------------------------------------
        public TreeNode FindSubNode(string name)
        //-----------------------------------------------------------------
        {
            // Only the level below the groups is searched, so just variables match; the first hit
            // wins, so a name that occurs in two groups is found in the earlier group.
            foreach (TreeNode node in BNWindow._bntreeview.Nodes)
                foreach (TreeNode subnode in node.Nodes)
                    if (subnode.Text == name) return subnode;
            return null;
        }

        //-----------------------------------------------------------------
        public bool HasClassifications()
        //-----------------------------------------------------------------
        {
            // True only when a Classification group exists and holds at least one variable;
            // ClassifyBNet uses this to skip a run that would write nothing.
            foreach (TreeNode node in BNWindow._bntreeview.Nodes)
                if (node.Text == "Classification" && node.Nodes.Count > 0) return true;
            return false;
        }

//-----------------------------------------------------------------   
        public void AddAttr(BNVar var)
//-----------------------------------------------------------------   
        {
            // The node text is the variable's name and its Tag is the variable itself, which
            // ClassifyBNet later casts back to BNVar. A node must be selected, since the new node
            // goes under SelectedNode.
            TreeNode node = new TreeNode(var.name);
            node.Tag = var;
            // Image 2 marks Mediator variables and image 1 all others, the same indexes
            // TreeNodeData.ToTreeNode uses when the tree is rebuilt from a saved file.
            if (BNWindow._bntreeview.SelectedNode.Text == "Mediator")
                node.ImageIndex = 2;
            else
                node.ImageIndex = 1;
            BNWindow._bntreeview.SelectedNode.Nodes.Add(node);
            IsDirty = true;
        }

        //-----------------------------------------------------------------
        public void UpdateAttr(BNVar var)
        //-----------------------------------------------------------------
        {
            // Only marks the case as changed; nothing in the tree is altered here.
            IsDirty = true;
        }

        //-----------------------------------------------------------------
        [XmlIgnore]
        public TreeNode SelectedNode
        //-----------------------------------------------------------------
        {
            get
            {
                // Reads the shared tree's selection, so this reports the selection of whichever
                // case's tree is shown.
                return BNWindow._bntreeview.SelectedNode;
            }
        }

//-----------------------------------------------------------------
        public void SerializePrepare()
//-----------------------------------------------------------------
        {
            // Must run before BNStore.Serialize, since the tree view itself is not serialised; the
            // snapshot keeps each node's text and Tag object.
            s_components = new TreeViewData(BNWindow._bntreeview);
        }

        //-----------------------------------------------------------------
        public void DeserializeGetLayer()
        //-----------------------------------------------------------------
        {
            // Starts from no layer, so a failed search or a cancelled dialog leaves the case
            // without one, and ClassifyBNet then returns at once.
            classifyLayer = null;
            IMxDocument pMxDoc = ArcMap.Document;
            IActiveView pActiveView = pMxDoc.ActiveView;
            UID pUID = new UIDClass();
            pUID.Value = "{E156D7E5-22AF-11D3-9F99-00C04F6BC78E}"; // Feature layer/Group layer
            // The second argument makes the enumeration recursive, so layers inside group layers
            // are also visited; names are compared exactly and the first match wins.
            IEnumLayer pEnumLayer = pActiveView.FocusMap.get_Layers(pUID, true);
            pEnumLayer.Reset();
            ILayer pLayer = pEnumLayer.Next();
            while (pLayer != null)
            {
                if (pLayer.Name == s_classifyLayer)
                {
                    classifyLayer = (IFeatureLayer)pLayer;
                    return;
                }
                pLayer = pEnumLayer.Next();
            }

            // When no layer has the saved name, the user may pick from every layer name the same
            // enumeration yields.
            DialogResult res = MessageBox.Show("Classification layer '" + s_classifyLayer +
                "' not found, do you want to find by other name...", "BN Classification Extension",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (res == DialogResult.Yes)
            {
                pEnumLayer.Reset();
                pLayer = pEnumLayer.Next();
                ArrayList al = new ArrayList();
                while (pLayer != null)
                {
                    al.Add(pLayer.Name);
                    pLayer = pEnumLayer.Next();
                }
                if (al.Count > 0)
                {
                    IListDialog d = new ListDialogClass();
                    foreach (string name in al)
                        d.AddString(name);
                    if (d.DoModal("Pick other layer", 0, ArcMap.Application.hWnd))
                    {
                        // d.Choice is a position in the list, and al holds the names in
                        // enumeration order, so it maps the choice back to a name; IsDirty is set
                        // because the saved name has changed.
                        s_classifyLayer = (string)al[d.Choice];
                        IsDirty = true;
                        // The enumeration is restarted and searched again by the chosen name, not
                        // by position.
                        pEnumLayer.Reset();
                        pLayer = pEnumLayer.Next();
                        while (pLayer != null)
                        {
                            if (pLayer.Name == s_classifyLayer)
                            {
                                classifyLayer = (IFeatureLayer)pLayer;
                                return;
                            }
                            pLayer = pEnumLayer.Next();
                        }
                    }
                }
                else
                    MessageBox.Show("No suitable layers found");
            }
        }

        //-----------------------------------------------------------------
        public void DeserializeGetBN()
        //-----------------------------------------------------------------
        {
            // Starts from no network, and like DeserializeGetLayer gives the user one chance to
            // point at another file.
            netNetica = null;
            try
            {
                netNetica = new BNetDll();
                netNetica.Open(bnfilename);
            }
            catch
            {
                netNetica = null;
                // Any exception from creating or opening the network is reported here as a file
                // that was not found.
                DialogResult res = MessageBox.Show("Netica BN file '" + bnfilename + "' not found, do you want to find by other name...", "BN Classification Extension",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (res == DialogResult.Yes)
                {
                    OpenFileDialog ofd = new OpenFileDialog();
                    ofd.Filter = "Netica BN files (*.neta;*.dne)|*.dne;*.neta";
                    ofd.FilterIndex = 1;
                    ofd.RestoreDirectory = true;
                    if (ofd.ShowDialog() == DialogResult.OK)
                    {
                        // If the file dialog is cancelled, the old name is kept and the second
                        // attempt below retries the same path.
                        bnfilename = ofd.FileName;
                        IsDirty = true;
                    }
                }
                else
                    return;
                // Reached only after the user answered Yes; a second failure is reported and
                // leaves netNetica null with no further prompt.
                try
                {
                    netNetica = new BNetDll();
                    netNetica.Open(bnfilename);
                }
                catch
                {
                    MessageBox.Show("Unable to open BN file '" + bnfilename + "'...", "BN Classification Extension",
                         MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    netNetica = null;
                }
            }
        }

        //-----------------------------------------------------------------
        public void SaveBNet(string filename)
        //-----------------------------------------------------------------
        {
            // Saving with no network open does nothing.
            if( netNetica != null ) netNetica.SaveAs( filename );
        }

        //-----------------------------------------------------------------
        public void ClassifyBNet( ProgressCallback progress )
        //-----------------------------------------------------------------
        {
            // Returns without a message when there is no network, no layer, or no Classification
            // variable to write.
            if (netNetica == null || classifyLayer == null) return;
            if (!HasClassifications()) return;    
            // AutoUpdate stays false while compiling and while evidence is entered for a row, and
            // is set true only before the results of a row that took all its evidence are read.
            netNetica.AutoUpdate( false );

            try
            {
                // A compile failure is shown to the user and then rethrown, so the caller sees it
                // and no row is touched.
                netNetica.Compile();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "BN Classification");
                throw ex;
            }

            // The feature class is used as a table so that its rows can be read and written back
            // through a cursor.
            ITable therecordset = (ITable)classifyLayer.FeatureClass;

            // Compute field indexes
            foreach (TreeNode node in BNWindow._bntreeview.Nodes)
                foreach (TreeNode subnode in node.Nodes)
                {
                    // Every variable in every group, Mediator included, is bound to its network
                    // node and to the table before any row is read.
                    BNVar bnvar = (BNVar)subnode.Tag;
                    bnvar.Initialise(netNetica.GetNode(bnvar.name), therecordset);
                }

            // walk the input table and update the result table
            ICursor cursor = therecordset.Update(null, false);
            IRow row = cursor.NextRow();
            // Counts rows skipped because some evidence could not be entered; it is used only in
            // the final message.
            int badrows = 0;
            bool cancelled = false;
            while (row != null)
            {
                if (progress != null)
                {
                    // The callback is checked before each row, so rows written before a cancel
                    // keep their new values.
                    cancelled = !progress();
                    if (cancelled)
                        break;
                }

                // classify in Netica first to see if data is compatible
                netNetica.AutoUpdate(false);
                bool rowerror = false;
                // Evidence comes from the Background and Observation groups (Mediator links carry no
                // field), and one failed EnterData skips the whole row.
                foreach (TreeNode node in BNWindow._bntreeview.Nodes)
                    if (node.Text != "Classification" && node.Text != "Mediator" && !rowerror)
                        foreach (TreeNode subnode in node.Nodes)
                        {
                            BNVar bnvar = (BNVar)subnode.Tag;
                            if (!bnvar.EnterData(row))
                            {
                                rowerror = true;
                                break;
                            }
                        }
                // Only rows whose evidence all went in are written back; any other row is counted
                // in badrows and not passed to UpdateRow.
                if (!rowerror)
                {
                    // all ok...write result to table
                    netNetica.AutoUpdate(true);
                    // Each Classification variable writes its result into the row, and the row is
                    // stored once after all of them.
                    foreach (TreeNode node in BNWindow._bntreeview.Nodes)
                        if (node.Text == "Classification" && !rowerror)
                            foreach (TreeNode subnode in node.Nodes)
                            {
                                BNVar bnvar = (BNVar)subnode.Tag;
                                bnvar.UpdateData(row);
                            }
                    cursor.UpdateRow(row);
                }
                else badrows++;
                row = cursor.NextRow();                
            }
            // end of inner algorithm
            netNetica.ClearErrors();
            // Exactly one summary is shown, and cancellation outranks the skipped-row count: e.g.
            // 3 bad rows followed by a cancel still report only the cancel.
            if( cancelled )
                 MessageBox.Show("Classification cancelled...", "BN Classification");
            else if (badrows > 0)
                MessageBox.Show("Classification completed (" + badrows.ToString() +
                    " rows had missing or wrong data and were skipped...)", "BN Classification");
            else
                 MessageBox.Show("Classification completed (all rows computed...)", "BN Classification");
        }
		
	}
}
