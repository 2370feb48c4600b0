/*
 * A dialog that links one node of the Netica network to the section of the classification tree
 * that is currently selected. The constructor reads the BNClass passed in. If the selected tree
 * node already holds a BNVar, it shows that variable and locks the choice. Otherwise it lists the
 * nature nodes that fit the section. Apply then adds a new BNDiscreteVar through AddAttr,
 * refreshes the shared tree view and closes the form.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;

namespace BNClassify
{
	public class FormAddNode : System.Windows.Forms.Form
	{
		private System.Data.DataTable datatable_mixed;
		private System.Data.DataColumn State;
		private System.Data.DataColumn Percentage;
		private System.Windows.Forms.Label lblName;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnApply;
		private System.Windows.Forms.ComboBox cboxNode;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// True when the selected tree node already holds a BNVar. The constructor sets it once,
		/// and Apply reads it to decide whether anything is added.
		/// </summary>
		private bool isUpdate = false;

		public FormAddNode (BNClass bn)
		{
			InitializeComponent ();

			// Tag carries the BNClass so that the Apply handler can reach it later without a
			// separate field.
			Tag = bn;

			if (bn.SelectedNode.Tag is BNVar)
				isUpdate = true;
			else
				isUpdate = false;

			cboxNode.Items.Clear ();
			if (isUpdate)
			{
				// Update mode shows only the existing variable's name and disables the combo, so
				// the selection cannot be changed.
				cboxNode.Items.Add (((BNVar)bn.SelectedNode.Tag).name);
				cboxNode.SelectedIndex=0;
                cboxNode.Enabled=false;
			}
			else
			{
				// Candidates are the nature nodes of the net that FindSubNode does not already
				// find. They are then filtered by the selected tree node's text. Background keeps
				// nodes with no parents, Observation and Mediator keep nodes with at least one
				// parent, and Classification keeps discrete nodes. Any other text lists nothing.
				foreach (BNodeDll n in bn.netNetica.Nodes)
					if (n.Kind == NodeKind.NatureNode &&
						bn.FindSubNode (n.Name) == null)
						if (bn.SelectedNode.Text == "Background")
						{
							if (n.Parents.Count == 0)
								cboxNode.Items.Add (n.Name);
						}
						else if (bn.SelectedNode.Text == "Observation")
						{
							if (n.Parents.Count > 0)
								cboxNode.Items.Add (n.Name);
						}
						else if (bn.SelectedNode.Text == "Classification")
						{
							if (n.Type == NodeType.DiscreteType)
								cboxNode.Items.Add (n.Name);
						}
						else if (bn.SelectedNode.Text == "Mediator")
						{
							if (n.Parents.Count > 0)
								cboxNode.Items.Add (n.Name);
						}

				// Preselects the first candidate. With an empty list the index stays -1, so Apply
				// adds nothing.
				if (cboxNode.Items.Count > 0)
					cboxNode.SelectedIndex=0;
			}
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		private void InitializeComponent ()
		{
			this.lblName = new System.Windows.Forms.Label();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnApply = new System.Windows.Forms.Button();
			this.datatable_mixed = new System.Data.DataTable();
			this.State = new System.Data.DataColumn();
			this.Percentage = new System.Data.DataColumn();
			this.cboxNode = new System.Windows.Forms.ComboBox();
			((System.ComponentModel.ISupportInitialize)(this.datatable_mixed)).BeginInit();
			this.SuspendLayout();
			// 
			// lblName
			// 
			this.lblName.Location = new System.Drawing.Point(18, 15);
			this.lblName.Name = "lblName";
			this.lblName.Size = new System.Drawing.Size(94, 24);
			this.lblName.TabIndex = 0;
			this.lblName.Text = "Select Node:";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(247, 81);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(56, 25);
			this.btnCancel.TabIndex = 8;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// btnApply
			// 
			this.btnApply.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnApply.Location = new System.Drawing.Point(127, 81);
			this.btnApply.Name = "btnApply";
			this.btnApply.Size = new System.Drawing.Size(64, 25);
			this.btnApply.TabIndex = 9;
			this.btnApply.Text = "Apply";
			this.btnApply.Click += new System.EventHandler(this.btnattr_accept_Click);
			// 
			// datatable_mixed
			// 
			this.datatable_mixed.Columns.AddRange(new System.Data.DataColumn[] {
																				   this.State,
																				   this.Percentage});
			// 
			// State
			// 
			this.State.ColumnName = "State";
			this.State.ReadOnly = true;
			// 
			// Percentage
			// 
			this.Percentage.ColumnName = "Percentage";
			this.Percentage.DataType = typeof(int);
			// 
			// cboxNode
			// 
			this.cboxNode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboxNode.Location = new System.Drawing.Point(21, 36);
			this.cboxNode.Name = "cboxNode";
			this.cboxNode.Size = new System.Drawing.Size(282, 21);
			this.cboxNode.TabIndex = 10;
			// 
			// FormAddNode
			// 
			this.AcceptButton = this.btnApply;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(395, 149);
			this.Controls.Add(this.cboxNode);
			this.Controls.Add(this.btnApply);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.lblName);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "FormAddNode";
			this.Text = "BN Node - Attribute Link";
			((System.ComponentModel.ISupportInitialize)(this.datatable_mixed)).EndInit();
			this.ResumeLayout(false);

		}
		/// <summary>
		/// In update mode, or with no node chosen, Apply adds nothing and only refreshes the tree.
		/// New links are always created as BNDiscreteVar, named by the combo text.
		/// </summary>
		private void btnattr_accept_Click(object sender, System.EventArgs e)
		{
			BNClass bn = (BNClass)Tag;
			if (!isUpdate && cboxNode.SelectedIndex != -1)
			{
				BNDiscreteVar v = new BNDiscreteVar ();
				// With the DropDownList style, Text equals the selected item, so the new variable
				// takes the node name exactly as it was listed.
				v.name=cboxNode.Text;
				bn.AddAttr (v);
			}
    
			BNWindow._bntreeview.Refresh ();
			Close ();
		}
		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			Close ();
		}
	}
}
