/*
 * Modal dialog that links a continuous node of the case's network to a numeric field of the
 * classification layer, with an optional standard-deviation field. The constructor chooses add or
 * update mode from the tag of the case's selected tree node. In add mode it lists candidate nodes
 * for the selected category; in update mode it shows only the existing variable's name. Choosing a
 * node fills the field lists. Apply either updates the existing BNContinuousVar or adds a new one,
 * then refreshes the shared tree in BNWindow.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ESRI.ArcGIS.Geodatabase;

namespace BNClassify {
	public class FormAddAttrContinuous : System.Windows.Forms.Form {

        private System.Windows.Forms.Label lblName;
        private System.Windows.Forms.Label lblField;
        private System.Windows.Forms.ComboBox cboxField;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnApply;
        private System.Windows.Forms.ComboBox cboxNode;
        private System.Windows.Forms.ComboBox cboxSdev;
        private System.Windows.Forms.Label lblSdev;
		private System.ComponentModel.Container components = null;
        /// <summary>
        /// True when editing an existing BNContinuousVar. The selection handler uses it to restore
        /// the stored fields, and Apply uses it to choose between UpdateAttr and AddAttr.
        /// </summary>
        private bool isUpdate = false;

        public FormAddAttrContinuous(BNClass bn)
        {
			InitializeComponent();
            lblSdev.Enabled = false;
            cboxSdev.Enabled = false;

            // Tag must be set before any SelectedIndex assignment below, because that raises
            // SelectedIndexChanged, which reads the case from Tag.
            this.Tag = bn;
            if (bn.SelectedNode.Tag is BNContinuousVar)
                isUpdate = true;
            else
                isUpdate = false;

            cboxNode.Items.Clear(); 
            if (isUpdate)
            {
                cboxNode.Items.Add(((BNContinuousVar)bn.SelectedNode.Tag).name);
                // Selecting the single name triggers the field lists to fill, and disabling the
                // box then keeps the node fixed.
                cboxNode.SelectedIndex = 0;
                cboxNode.Enabled = false;
            }
            else
            {
                foreach (BNodeDll n in bn.netNetica.Nodes)
                {
                    // A candidate is a continuous nature node not already in the case (FindSubNode
                    // returns null). Background takes only nodes without parents, while
                    // Observation and Mediator take only nodes with parents. Example: a continuous
                    // node with two parents is offered under Observation but not under Background.
                    if (n.Kind == NodeKind.NatureNode && (n.Type == NodeType.ContinuousType) && bn.FindSubNode(n.Name) == null)
                    {
                        if (bn.SelectedNode.Text == "Background")
                        {
                            if (n.Parents.Count == 0)
                                cboxNode.Items.Add(n.Name);
                        }
                        else if (bn.SelectedNode.Text == "Observation")
                        {
                            if (n.Parents.Count > 0)
                                cboxNode.Items.Add(n.Name);
                        }
                        else if (bn.SelectedNode.Text == "Classification")
                        {
                            // do nothing but break
                        }
                        else if (bn.SelectedNode.Text == "Mediator")
                        {
                            if (n.Parents.Count > 0)
                                cboxNode.Items.Add(n.Name);
                        }
                    }
                }

                // With no candidates, nothing is selected and the field lists stay empty, so Apply
                // finds no field and does nothing.
                if (cboxNode.Items.Count > 0)
                    cboxNode.SelectedIndex = 0;
            }
		}

        // Attribute Popup Form/Control: Combobox selected index change
        //  Fills in attribute combo box.
        private void cboxNode_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            BNClass bn = (BNClass)this.Tag;

            BNodeDll curnode = null;
            foreach (BNodeDll n in bn.netNetica.Nodes)
            {
                // Nodes are matched by name against the network's node list.
                if (n.Name == cboxNode.Items[cboxNode.SelectedIndex].ToString())
                {
                    curnode = n;
                    break;
                }
            }
            
            cboxField.Items.Clear();

            // Only Integer, SmallInteger, Double and Single fields are offered as values.
            for (int i = 0; i < bn.classifyLayer.FeatureClass.Fields.FieldCount; ++i)
            {
                if (bn.classifyLayer.FeatureClass.Fields.get_Field(i).Type == esriFieldType.esriFieldTypeInteger ||
                    bn.classifyLayer.FeatureClass.Fields.get_Field(i).Type == esriFieldType.esriFieldTypeSmallInteger ||
                    bn.classifyLayer.FeatureClass.Fields.get_Field(i).Type == esriFieldType.esriFieldTypeDouble ||
                    bn.classifyLayer.FeatureClass.Fields.get_Field(i).Type == esriFieldType.esriFieldTypeSingle )
                    cboxField.Items.Add(bn.classifyLayer.FeatureClass.Fields.get_Field(i).Name);
            }

            // A non-deterministic node enables the standard-deviation list. Its first entry is an
            // empty string, meaning no field.
            if (!curnode.IsDeterministic)
            {
                lblSdev.Enabled = true;
                cboxSdev.Enabled = true;
                cboxSdev.Items.Clear();
                cboxSdev.Items.Add("");
                for (int i = 0; i < bn.classifyLayer.FeatureClass.Fields.FieldCount; ++i)
                {
                    if (bn.classifyLayer.FeatureClass.Fields.get_Field(i).Type == esriFieldType.esriFieldTypeInteger ||
                        bn.classifyLayer.FeatureClass.Fields.get_Field(i).Type == esriFieldType.esriFieldTypeSmallInteger ||
                        bn.classifyLayer.FeatureClass.Fields.get_Field(i).Type == esriFieldType.esriFieldTypeDouble ||
                        bn.classifyLayer.FeatureClass.Fields.get_Field(i).Type == esriFieldType.esriFieldTypeSingle)
                        cboxSdev.Items.Add(bn.classifyLayer.FeatureClass.Fields.get_Field(i).Name);
                }
            }
            else
            {
                lblSdev.Enabled = false;
                cboxSdev.Enabled = false;
                // A deterministic node keeps only the empty entry, so index 0 selects no deviation
                // field.
                cboxSdev.Items.Clear();
                cboxSdev.Items.Add("");
            }

            if (isUpdate)
            {
                // Pull up information from the selected BNContinuousVar...
                BNContinuousVar tagcv = (BNContinuousVar)bn.SelectedNode.Tag;
                // Update mode restores the stored value and deviation fields if the layer still
                // has them. Otherwise it falls back to the first numeric field and no deviation.
                if( cboxField.Items.Contains(tagcv.value) )
                {
                    cboxField.SelectedIndex = cboxField.Items.IndexOf(tagcv.value);
                    if (tagcv.stddev != "" && cboxSdev.Items.Contains(tagcv.stddev))
                        cboxSdev.SelectedIndex = cboxSdev.Items.IndexOf(tagcv.stddev);
                    else
                        cboxSdev.SelectedIndex = 0;
                }
                else
                {
                    cboxField.SelectedIndex = cboxField.Items.Count > 0 ? 0 : -1;
                    cboxSdev.SelectedIndex = 0;
                }
            }
            else
            {
                cboxField.SelectedIndex = cboxField.Items.Count > 0 ? 0 : -1;
                cboxSdev.SelectedIndex = 0;
            }
        }

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
            this.lblName = new System.Windows.Forms.Label();
            this.lblField = new System.Windows.Forms.Label();
            this.cboxField = new System.Windows.Forms.ComboBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnApply = new System.Windows.Forms.Button();
            this.cboxNode = new System.Windows.Forms.ComboBox();
            this.cboxSdev = new System.Windows.Forms.ComboBox();
            this.lblSdev = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblName
            // 
            this.lblName.Location = new System.Drawing.Point(28, 17);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(172, 28);
            this.lblName.TabIndex = 0;
            this.lblName.Text = "Select Continuous Node:";
            // 
            // lblField
            // 
            this.lblField.Location = new System.Drawing.Point(25, 89);
            this.lblField.Name = "lblField";
            this.lblField.Size = new System.Drawing.Size(161, 25);
            this.lblField.TabIndex = 4;
            this.lblField.Text = "Select Value Attribute:";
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
            // cboxSdev
            // 
            this.cboxSdev.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboxSdev.Enabled = false;
            this.cboxSdev.Location = new System.Drawing.Point(31, 191);
            this.cboxSdev.Name = "cboxSdev";
            this.cboxSdev.Size = new System.Drawing.Size(324, 24);
            this.cboxSdev.TabIndex = 11;
            // 
            // lblSdev
            // 
            this.lblSdev.Enabled = false;
            this.lblSdev.Location = new System.Drawing.Point(28, 163);
            this.lblSdev.Name = "lblSdev";
            this.lblSdev.Size = new System.Drawing.Size(308, 25);
            this.lblSdev.TabIndex = 12;
            this.lblSdev.Text = "Select Standard Deviation Attribute (optional):";
            // 
            // FormAddAttrContinuous
            // 
            this.AcceptButton = this.btnApply;
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(395, 299);
            this.Controls.Add(this.lblSdev);
            this.Controls.Add(this.cboxSdev);
            this.Controls.Add(this.cboxNode);
            this.Controls.Add(this.btnApply);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.cboxField);
            this.Controls.Add(this.lblField);
            this.Controls.Add(this.lblName);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "FormAddAttrContinuous";
            this.Text = "BN Continuous Node - Attribute Link";
            this.ResumeLayout(false);
        }
		#endregion


        // Attribute Popup Form/Control: Accept - update or add the attribute link...
        private void btnattr_accept_Click(object sender, System.EventArgs e)
        {
            // With no value field selected, nothing is added or updated.
            if (cboxField.SelectedIndex == -1)
                return;

            BNClass bn = (BNClass)this.Tag;

            BNContinuousVar tagcv;
            if (isUpdate)
            {
                tagcv = (BNContinuousVar)bn.SelectedNode.Tag;
                // Update mode changes the existing variable in place before calling UpdateAttr.
                // With no deviation chosen, stddev becomes the empty text.
                tagcv.value = cboxField.Text;
                tagcv.stddev = cboxSdev.Text;
                bn.UpdateAttr(tagcv);
            }
            else
            {
                // Add mode builds a new variable named after the chosen node.
                tagcv = new BNContinuousVar();
                tagcv.name = cboxNode.Text;
                tagcv.value = cboxField.Text;
                tagcv.stddev = cboxSdev.Text;
                bn.AddAttr(tagcv);
            }

            // The shared tree is refreshed so the change shows in the dockable window.
            BNWindow._bntreeview.Refresh();

            this.Close();
        }

        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

    }
}
