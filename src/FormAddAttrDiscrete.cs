/*
 * Links a discrete node of the BNClass's Netica network to a state field, and optionally a
 * certainty field, of the classify layer's feature class. The constructor chooses between editing
 * the BNDiscreteVar already on the selected tree node and adding a new one, then fills the node
 * list. Selecting a node fires cboxNode_SelectedIndexChanged, which fills both field lists and
 * restores earlier choices. Apply writes the choices into a BNDiscreteVar, hands it to UpdateAttr
 * or AddAttr, refreshes the shared tree view and closes. The BNClass travels in the form's Tag,
 * and isUpdate is read by both handlers.
 */
using System;
using System.Windows.Forms;
using ESRI.ArcGIS.Geodatabase;

namespace BNClassify
{
    public class FormAddAttrDiscrete : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label lblName;
        private System.Windows.Forms.Label lblField;
        private System.Windows.Forms.ComboBox cboxField;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnApply;
        private ComboBox cboxNode;
        private ComboBox cboxCert;
        private Label lblCert;
        private System.ComponentModel.Container components = null;
        /// <summary>
        /// Set in the constructor before any node is selected, because the selection handler reads
        /// it to decide whether to restore saved fields.
        /// </summary>
        private bool isUpdate = false;
        public FormAddAttrDiscrete(BNClass bn)
        {
            InitializeComponent();
            lblCert.Enabled = false;
            cboxCert.Enabled = false;
            // Set before a node is selected below, since the selection handler casts Tag back to
            // BNClass.
            this.Tag = bn;
            if (bn.SelectedNode.Tag is BNDiscreteVar)
                isUpdate = true;
            else
                isUpdate = false;
            cboxNode.Items.Clear();
            if (isUpdate)
            {
                // In update mode the list holds only the attached node and is locked, so only its
                // fields can change.
                cboxNode.Items.Add(((BNDiscreteVar)bn.SelectedNode.Tag).name);
                cboxNode.SelectedIndex = 0;
                cboxNode.Enabled = false;
            }
            else
            {
                // Candidates are discrete nature nodes without a subnetwork node. The selected
                // tree node's text narrows them: Background keeps nodes with no parents,
                // Observation and Mediator keep nodes with parents, and Classification keeps all.
                // Any other text leaves the list empty.
                foreach (BNodeDll node in bn.netNetica.Nodes)
                {
                    //data node is Nature and there is no SubNetwork node associated with it
                    if (node.Kind == NodeKind.NatureNode && node.Type == NodeType.DiscreteType && bn.FindSubNode(node.Name) == null)
                    {
                        //only discrete nature node are needed to associated to - Background
                        if (bn.SelectedNode.Text == "Background")
                        {
                            if (node.Parents.Count == 0)
                                cboxNode.Items.Add(node.Name);
                        }//Zero-order Observations
                        else if (bn.SelectedNode.Text == "Observation")
                        {
                            if (node.Parents.Count > 0)
                                cboxNode.Items.Add(node.Name);
                        }
                        else if (bn.SelectedNode.Text == "Classification")
                        {
                            cboxNode.Items.Add(node.Name);
                        }
                        else if (bn.SelectedNode.Text == "Mediator")
                        {
                            if (node.Parents.Count > 0)
                                cboxNode.Items.Add(node.Name);
                        }
                    }
                }
                // Going from no selection to index 0 raises SelectedIndexChanged, which fills the
                // field lists. With no candidates nothing is selected and the field list stays
                // empty, so Apply stores nothing.
                if (cboxNode.Items.Count > 0)
                    cboxNode.SelectedIndex = 0;
            }
        }
        /// <summary>
        /// State fields may be double, integer or string. Certainty fields may be single, small
        /// integer, double or integer, and that list starts with an empty entry meaning no
        /// certainty field.
        /// </summary>
        private void cboxNode_SelectedIndexChanged(object sender, EventArgs e)
        {
            BNClass bn = (BNClass)this.Tag;
            BNodeDll currnode = null;
            foreach (BNodeDll node in bn.netNetica.Nodes)
            {
                if (node.Name == cboxNode.Items[cboxNode.SelectedIndex].ToString())
                {
                    currnode = node;
                    break;
                }
            }

            cboxField.Items.Clear();
            for (int i = 0; i < bn.classifyLayer.FeatureClass.Fields.FieldCount; i++)
            {
                if (bn.classifyLayer.FeatureClass.Fields.get_Field(i).Type == ESRI.ArcGIS.Geodatabase.esriFieldType.esriFieldTypeDouble ||
                    bn.classifyLayer.FeatureClass.Fields.get_Field(i).Type == ESRI.ArcGIS.Geodatabase.esriFieldType.esriFieldTypeInteger ||
                    bn.classifyLayer.FeatureClass.Fields.get_Field(i).Type == ESRI.ArcGIS.Geodatabase.esriFieldType.esriFieldTypeString)
                    cboxField.Items.Add(bn.classifyLayer.FeatureClass.Fields.get_Field(i).Name);
            }

            // A certainty field is offered only for nodes that are not deterministic. Otherwise
            // the list keeps just the empty entry, so Apply stores an empty certainty.
            if (!currnode.IsDeterministic)
            {
                lblCert.Enabled = true;
                cboxCert.Enabled = true;
                cboxCert.Items.Clear();
                cboxCert.Items.Add("");
                for (int i = 0; i < bn.classifyLayer.FeatureClass.Fields.FieldCount; i++)
                {
                    if (bn.classifyLayer.FeatureClass.Fields.get_Field(i).Type == ESRI.ArcGIS.Geodatabase.esriFieldType.esriFieldTypeSingle ||
                        bn.classifyLayer.FeatureClass.Fields.get_Field(i).Type == ESRI.ArcGIS.Geodatabase.esriFieldType.esriFieldTypeSmallInteger ||
                        bn.classifyLayer.FeatureClass.Fields.get_Field(i).Type == ESRI.ArcGIS.Geodatabase.esriFieldType.esriFieldTypeDouble ||
                        bn.classifyLayer.FeatureClass.Fields.get_Field(i).Type == ESRI.ArcGIS.Geodatabase.esriFieldType.esriFieldTypeInteger)
                        cboxCert.Items.Add(bn.classifyLayer.FeatureClass.Fields.get_Field(i).Name);
                }
            }
            else
            {
                lblCert.Enabled = false;
                cboxCert.Enabled = false;
                cboxCert.Items.Clear();
                cboxCert.Items.Add("");
            }
            if (isUpdate)
            {
                // The certainty is restored only together with a still-listed state field;
                // otherwise the empty entry is chosen.
                BNDiscreteVar attr = (BNDiscreteVar)bn.SelectedNode.Tag;

                //Update => ensure field still exists
                if (cboxField.Items.Contains(attr.state))
                {
                    cboxField.SelectedIndex = cboxField.Items.IndexOf(attr.state);
                    if (attr.certainty != "" && cboxCert.Items.Contains(attr.certainty))
                        cboxCert.SelectedIndex = cboxCert.Items.IndexOf(attr.certainty);
                    else
                        cboxCert.SelectedIndex = 0;
                }
                else
                {
                    // With no state-eligible field in the layer nothing is selected, and Apply
                    // does nothing.
                    cboxField.SelectedIndex = cboxField.Items.Count > 0 ? 0 : -1;
                    cboxCert.SelectedIndex = 0;
                }
            }
            else
            {
                cboxField.SelectedIndex = cboxField.Items.Count > 0 ? 0 : -1;
                cboxCert.SelectedIndex = 0;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Designer layout. It also wires cboxNode's SelectedIndexChanged, which must exist before
        /// the constructor selects a node.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblName = new System.Windows.Forms.Label();
            this.lblField = new System.Windows.Forms.Label();
            this.cboxField = new System.Windows.Forms.ComboBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnApply = new System.Windows.Forms.Button();
            this.cboxNode = new System.Windows.Forms.ComboBox();
            this.cboxCert = new System.Windows.Forms.ComboBox();
            this.lblCert = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblName
            // 
            this.lblName.Location = new System.Drawing.Point(28, 17);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(152, 28);
            this.lblName.TabIndex = 0;
            this.lblName.Text = "Select Discrete Node:";
            // 
            // lblField
            // 
            this.lblField.Location = new System.Drawing.Point(25, 89);
            this.lblField.Name = "lblField";
            this.lblField.Size = new System.Drawing.Size(116, 25);
            this.lblField.TabIndex = 4;
            this.lblField.Text = "Select Attribute:";
            // 
            // cboxField
            // 
            this.cboxField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboxField.Location = new System.Drawing.Point(31, 117);
            this.cboxField.Name = "cboxField";
            this.cboxField.Size = new System.Drawing.Size(324, 24);
            this.cboxField.TabIndex = 5;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(287, 236);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(68, 28);
            this.btnCancel.TabIndex = 8;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnApply
            // 
            this.btnApply.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnApply.Location = new System.Drawing.Point(170, 236);
            this.btnApply.Name = "btnApply";
            this.btnApply.Size = new System.Drawing.Size(77, 28);
            this.btnApply.TabIndex = 9;
            this.btnApply.Text = "Apply";
            this.btnApply.Click += new System.EventHandler(this.btnattr_accept_Click);
            // 
            // cboxNode
            // 
            this.cboxNode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboxNode.Location = new System.Drawing.Point(31, 48);
            this.cboxNode.Name = "cboxNode";
            this.cboxNode.Size = new System.Drawing.Size(324, 24);
            this.cboxNode.TabIndex = 10;
            this.cboxNode.SelectedIndexChanged += new System.EventHandler(this.cboxNode_SelectedIndexChanged);
            // 
            // cboxCert
            // 
            this.cboxCert.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboxCert.Enabled = false;
            this.cboxCert.Location = new System.Drawing.Point(31, 191);
            this.cboxCert.Name = "cboxCert";
            this.cboxCert.Size = new System.Drawing.Size(324, 24);
            this.cboxCert.TabIndex = 11;
            // 
            // lblCert
            // 
            this.lblCert.Enabled = false;
            this.lblCert.Location = new System.Drawing.Point(28, 163);
            this.lblCert.Name = "lblCert";
            this.lblCert.Size = new System.Drawing.Size(257, 25);
            this.lblCert.TabIndex = 12;
            this.lblCert.Text = "Select Certainty Attribute (optional):";
            // 
            // FormAddAttrDiscrete
            // 
            this.AcceptButton = this.btnApply;
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(395, 299);
            this.Controls.Add(this.lblCert);
            this.Controls.Add(this.cboxCert);
            this.Controls.Add(this.cboxNode);
            this.Controls.Add(this.btnApply);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.cboxField);
            this.Controls.Add(this.lblField);
            this.Controls.Add(this.lblName);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "FormAddAttrDiscrete";
            this.Text = "BN Discrete Node - Attribute Link";
            this.ResumeLayout(false);

        }
        /// <summary>
        /// Update mode edits the attached BNDiscreteVar in place for UpdateAttr. Otherwise a new
        /// one named after the chosen node goes to AddAttr. cboxCert.Text is empty when the blank
        /// entry is selected.
        /// </summary>
        private void btnattr_accept_Click(object sender, EventArgs e)
        {
            if (cboxField.SelectedIndex == -1)
                return;
            BNClass bn = (BNClass)this.Tag;
            if (isUpdate)
            {
                BNDiscreteVar attr = (BNDiscreteVar)bn.SelectedNode.Tag;
                attr.state = cboxField.Text;
                attr.certainty = cboxCert.Text;
                bn.UpdateAttr(attr);
            }
            else
            {
                BNDiscreteVar attr = new BNDiscreteVar();
                attr.name = cboxNode.Text;
                attr.state = cboxField.Text;
                attr.certainty = cboxCert.Text;
                bn.AddAttr(attr);
            }
            BNWindow._bntreeview.Refresh();
            this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

    }
}
