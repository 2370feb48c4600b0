/*
 * Links a non-deterministic node of the BNClass's Netica network to one classify-layer field per
 * node state, each field holding that state's percentage. Picking a node rebuilds a two-column
 * DataTable with one row per state name. Clicking a Percentage cell overlays a field combo on the
 * cell's edit box, and choosing a field writes its name into the current row. Apply copies the
 * Percentage column, in row order, into a BNAttrPercent and passes it to UpdateAttr or AddAttr.
 * The BNClass is carried in Tag, and the DataTable holds the choices until Apply.
 */
using System;
using System.Windows.Forms;

namespace BNClassify
{
    public class FormAddAttrPercent : Form
    {
        private DataGrid datagrid;
        private Label lbl_grid;
        private Button btnCancel;
        private Button btnApply;
        private System.ComponentModel.Container components = null;
        private DataGridTableStyle dataGridStyle;
        private System.Data.DataTable datatable;
        private DataGridTextBoxColumn stateCol;
        private DataGridTextBoxColumn percentCol;
        //currently chosen value in datagrid
        private ComboBox cboxField;
        private ComboBox cboxNode;
        private Label lblName;
        private bool isUpdate = false;
        public FormAddAttrPercent(BNClass bn)
        {
            // Set first because the node selection below runs cboxNode_SelectedIndexChanged, which
            // casts Tag back to BNClass.
            this.Tag = bn;
            InitializeComponent();

            // This combo is in no form control list here. It is placed inside the Percentage
            // column's edit box on each click in that column.
            cboxField = new ComboBox();
            datatable = new System.Data.DataTable("Data");
            datatable.Columns.Add(new System.Data.DataColumn("State", typeof(System.String)));
            datatable.Columns.Add(new System.Data.DataColumn("Percentage", typeof(System.String)));

            //define a new text box column for edit
            stateCol = new DataGridTextBoxColumn();
            percentCol = new DataGridTextBoxColumn();
            dataGridStyle = new DataGridTableStyle();

            dataGridStyle.RowHeadersVisible = false;
            dataGridStyle.PreferredRowHeight = 24;
            dataGridStyle.AllowSorting = false;
            // The style applies only because its MappingName matches the DataTable's name, "Data",
            // just as the column styles match the column names.
            dataGridStyle.MappingName = "Data";
            stateCol.MappingName = "State";
            stateCol.HeaderText = "State";
            stateCol.ReadOnly = true;
            // With the grid 381 wide, integer division gives 381 / 2 = 190, so State is 176 wide
            // and Percentage 200.
            stateCol.Width = datagrid.Size.Width / 2 - 14;
            percentCol.MappingName = "Percentage";
            percentCol.HeaderText = "Percentage";
            percentCol.Width = datagrid.Size.Width / 2 + 10;
            //add column to grid table style
            dataGridStyle.GridColumnStyles.Add(stateCol);
            dataGridStyle.GridColumnStyles.Add(percentCol);
            //add data source
            datagrid.DataSource = datatable;
            datagrid.TableStyles.Add(dataGridStyle);
            // With the grid read-only, Percentage values change only through the field combo.
            datagrid.ReadOnly = true;

            cboxField.Items.Clear();
            // Percentage fields must be numeric: double, integer, single or small integer.
            for (int i = 0; i < bn.classifyLayer.FeatureClass.Fields.FieldCount; i++)
            {
                if (bn.classifyLayer.FeatureClass.Fields.get_Field(i).Type == ESRI.ArcGIS.Geodatabase.esriFieldType.esriFieldTypeDouble ||
                    bn.classifyLayer.FeatureClass.Fields.get_Field(i).Type == ESRI.ArcGIS.Geodatabase.esriFieldType.esriFieldTypeInteger ||
                    bn.classifyLayer.FeatureClass.Fields.get_Field(i).Type == ESRI.ArcGIS.Geodatabase.esriFieldType.esriFieldTypeSingle ||
                    bn.classifyLayer.FeatureClass.Fields.get_Field(i).Type == ESRI.ArcGIS.Geodatabase.esriFieldType.esriFieldTypeSmallInteger)
                    cboxField.Items.Add(bn.classifyLayer.FeatureClass.Fields.get_Field(i).Name);
            }

            if (bn.SelectedNode.Tag != null && bn.SelectedNode.Tag is BNAttrPercent)
                isUpdate = true;
            if (isUpdate)
            {//load the previous parameters into the update form
                BNAttrPercent attr = (BNAttrPercent)bn.SelectedNode.Tag;
                cboxNode.Items.Add(attr.name);
                cboxNode.SelectedIndex = 0;
                cboxNode.Enabled = false;
                // Selecting index 0 above already ran the node handler, which created one row per
                // state. Saved fields are therefore written back by position, which needs the node
                // to have at least as many states as saved entries.
                for (int i = 0; i < attr.percentfield.Length; i++)
                    datatable.Rows[i]["Percentage"] = attr.percentfield[i];
            }
            else
            {
                // Candidates are non-deterministic nature nodes without a subnetwork node,
                // narrowed by the selected tree node's text. Background needs no parents,
                // Observation and Mediator need parents, and Classification needs a discrete node.
                foreach (BNodeDll node in bn.netNetica.Nodes)
                {
                    //data node is Nature and there is no SubNetwork node associated with it
                    if (node.Kind == NodeKind.NatureNode && bn.FindSubNode(node.Name) == null && !node.IsDeterministic)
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
                            if (node.Type == NodeType.DiscreteType)
                                cboxNode.Items.Add(node.Name);
                        }
                        else if (bn.SelectedNode.Text == "Mediator")
                        {
                            if (node.Parents.Count > 0)
                                cboxNode.Items.Add(node.Name);
                        }
                    }
                }
                // Selecting the first candidate raises SelectedIndexChanged, which builds the
                // state rows.
                if (cboxNode.Items.Count > 0)
                    cboxNode.SelectedIndex = 0;
            }
            // Dock Fill makes the combo cover the edit box it is added to. Its change handler is
            // attached only after the rows are loaded.
            cboxField.Cursor = Cursors.Hand;
            cboxField.Dock = DockStyle.Fill;
            cboxField.DropDownStyle = ComboBoxStyle.DropDownList;
            cboxField.SelectedIndexChanged += new EventHandler(cboxField_SelectedIndexChanged);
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
        private void InitializeComponent()
        {
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnApply = new System.Windows.Forms.Button();
            this.datagrid = new System.Windows.Forms.DataGrid();
            this.lbl_grid = new System.Windows.Forms.Label();
            this.cboxNode = new System.Windows.Forms.ComboBox();
            this.lblName = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.datagrid)).BeginInit();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(336, 272);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(67, 28);
            this.btnCancel.TabIndex = 8;
            this.btnCancel.Text = "Cancel";
            // 
            // btnApply
            // 
            this.btnApply.Location = new System.Drawing.Point(144, 272);
            this.btnApply.Name = "btnApply";
            this.btnApply.Size = new System.Drawing.Size(77, 28);
            this.btnApply.TabIndex = 9;
            this.btnApply.Text = "Apply";
            this.btnApply.Click += new System.EventHandler(this.btnattr_accept_Click);
            // 
            // datagrid
            // 
            this.datagrid.AllowSorting = false;
            this.datagrid.BackgroundColor = System.Drawing.SystemColors.ControlLight;
            this.datagrid.CaptionBackColor = System.Drawing.SystemColors.InactiveBorder;
            this.datagrid.CaptionFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.datagrid.CaptionForeColor = System.Drawing.SystemColors.ControlText;
            this.datagrid.CaptionVisible = false;
            this.datagrid.DataMember = "";
            this.datagrid.HeaderForeColor = System.Drawing.SystemColors.ControlText;
            this.datagrid.Location = new System.Drawing.Point(22, 113);
            this.datagrid.Name = "datagrid";
            this.datagrid.RowHeadersVisible = false;
            this.datagrid.Size = new System.Drawing.Size(381, 141);
            this.datagrid.TabIndex = 11;
            this.datagrid.MouseUp += new System.Windows.Forms.MouseEventHandler(this.datagrid_MouseUp);
            // 
            // lbl_grid
            // 
            this.lbl_grid.Location = new System.Drawing.Point(19, 87);
            this.lbl_grid.Name = "lbl_grid";
            this.lbl_grid.Size = new System.Drawing.Size(384, 23);
            this.lbl_grid.TabIndex = 13;
            this.lbl_grid.Text = "Select Attribute(%) - State Entries:";
            // 
            // cboxNode
            // 
            this.cboxNode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboxNode.Location = new System.Drawing.Point(22, 39);
            this.cboxNode.Name = "cboxNode";
            this.cboxNode.Size = new System.Drawing.Size(381, 24);
            this.cboxNode.TabIndex = 15;
            this.cboxNode.SelectedIndexChanged += new System.EventHandler(this.cboxNode_SelectedIndexChanged);
            // 
            // lblName
            // 
            this.lblName.Location = new System.Drawing.Point(25, 14);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(113, 28);
            this.lblName.TabIndex = 14;
            this.lblName.Text = "Select Node:";
            // 
            // FormAddAttrPercent
            // 
            this.AcceptButton = this.btnApply;
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(433, 319);
            this.Controls.Add(this.cboxNode);
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.lbl_grid);
            this.Controls.Add(this.datagrid);
            this.Controls.Add(this.btnApply);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "FormAddAttrPercent";
            this.Text = "Add Percentage Probabilities";
            ((System.ComponentModel.ISupportInitialize)(this.datagrid)).EndInit();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Finds the chosen node by name and replaces all rows with its state names. Every
        /// Percentage is left as DBNull, so Apply refuses until each one is filled.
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
            // The grid is unbound while its rows are rebuilt: Mono's DataGrid, when bound, gets
            // stuck on the first row added to the emptied table and its current cell never moves.
            datagrid.DataSource = null;
            datatable.Clear();
            for (int i = 0; i < currnode.NumberStates; i++)
            {
                System.Data.DataRow row = datatable.NewRow();
                row["State"] = currnode.StateName(i);
                datatable.Rows.Add(row);
            }
            datagrid.DataSource = datatable;
        }
        private void datagrid_MouseUp(object sender, MouseEventArgs e)
        {
            DataGrid.HitTestInfo myHitTest = datagrid.HitTest(e.X, e.Y);
            // Only column 1, Percentage, gets the combo.
            if (myHitTest != null && myHitTest.Column == 1)
            {
                percentCol.TextBox.Controls.Add(cboxField);
                // Cleared first, so a row with no listed field shows none and any pick is a change.
                cboxField.SelectedIndex = -1;
                for (int i = 0; i < cboxField.Items.Count; i++)
                    if (cboxField.Items[i].ToString() == datagrid[datagrid.CurrentRowIndex, 1].ToString())
                        cboxField.SelectedIndex = i;
            }
        }
        private void cboxField_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The chosen field is written into the current row; clearing the combo writes nothing.
            // Row order matches state order, and that order is what gets saved.
            if (cboxField.SelectedIndex != -1)
                datatable.Rows[datagrid.CurrentRowIndex][1] = cboxField.Text;
        }
        //edit the temporary info by users, and only record the final editions(do not collect when editing, since edit can be cancelled)
        private void btnattr_accept_Click(object sender, EventArgs e)
        {
            // Nothing is stored until a node is chosen and every state row has a field.
            if (datatable.Rows.Count == 0)
                return;
            foreach (System.Data.DataRow row in datatable.Rows)
                if (row["Percentage"] == DBNull.Value)
                    return;
            BNClass bn = (BNClass)this.Tag;
            BNAttrPercent attr;
            // In update mode the attached BNAttrPercent is overwritten in place; a new one takes
            // its name from the node combo.
            if (isUpdate)
                attr = (BNAttrPercent)bn.SelectedNode.Tag;
            else
            {
                attr = new BNAttrPercent();
                attr.name = cboxNode.Text;
            }
            // Rebuilt at the row count, so entry i is the field chosen for state i.
            attr.percentfield = new string[datatable.Rows.Count];
            for (int i = 0; i < datatable.Rows.Count; i++)
            {
                attr.percentfield[i] = (string)datatable.Rows[i]["Percentage"];
            }
            if (isUpdate)
                bn.UpdateAttr(attr);
            else
                bn.AddAttr(attr);
            BNWindow._bntreeview.Refresh();
            this.Close();
        }
    }
}
