/*
 * Shows the conditional probability table of the selected tree node in a read-only grid. The node
 * is looked up in the Netica net by the tree node's text. There is one column per parent, holding
 * state names. These are followed by a single column, for a node without a table or a
 * deterministic node, or by one column per state holding whole percentages. The rows run through
 * every combination of parent states, using IncCounter as an odometer.
 */
using System;
using System.Drawing;
using System.Data;
using System.ComponentModel;
using System.Windows.Forms;

namespace BNClassify
{
	public class FormTable : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lbltc_name;
		private System.Windows.Forms.Label lbltc_nodename;
		private System.Windows.Forms.DataGrid grid_tc;
		private System.Windows.Forms.Button btntc_OK;
		private System.ComponentModel.Container components = null;

		public FormTable (BNClass bnc)
			{
			InitializeComponent ();
			Tag = bnc;

			TreeNode tn = bnc.SelectedNode;
			lbltc_nodename.Text = tn.Text;
			// The tree node's text must equal the Netica node name for this lookup to find the
			// node.
			BNodeDll node = bnc.netNetica.GetNode (tn.Text);
			DataTable dt = new DataTable ();
			DataColumn dc;
			foreach (BNodeDll parent in node.Parents)
			{
				dc = new DataColumn (parent.Name, System.Type.GetType ("System.String"));
				dc.ReadOnly = true;
				dt.Columns.Add (dc);
			}
			bool has_table;
			bool blank = !node.HasTable (out has_table);
			if (blank)
			{
				dc = new DataColumn (node.Name+" (Blank)", System.Type.GetType ("System.String"));
				dc.ReadOnly = true;
				dt.Columns.Add (dc);
			}
			else if (node.IsDeterministic)
			{
				dc = new DataColumn (node.Name, System.Type.GetType ("System.String"));
				dc.ReadOnly = true;
				dt.Columns.Add (dc);
			}
			else
				for (int i=0; i<node.NumberStates; i++)
				{
					dc = new DataColumn (node.StateName (i), System.Type.GetType ("System.String"));
					dc.ReadOnly = true;
					dt.Columns.Add (dc);
				}

			// Rows is the product of the parents' state counts. For example, parents with 2 and 3
			// states give 6 rows, and a node with no parents gives 1 row.
			int Rows = 1;
			int[] State_Index = new int[node.Parents.Count]; 
			int[] Parent_Dim = new int[node.Parents.Count]; 
			for (int i=0; i<node.Parents.Count; i++)
			{
				Parent_Dim [i] = node.Parents[i].NumberStates;
				State_Index [i] = 0;
				Rows *= Parent_Dim[i];
			}

			// Each row stores one parent-state combination, with the last parent changing fastest.
			// For 2×3 parents this gives (0,0), (0,1), (0,2), (1,0), (1,1), (1,2).
			int[][] steps = new int[Rows][];

			for (int i=0; i<Rows; i++)
			{
				steps [i] = new int[Parent_Dim.Length];
				for (int j=0; j<Parent_Dim.Length; j++)
					steps [i][j] = State_Index [j];
				IncCounter (Parent_Dim, State_Index);
			}

			int Cols;
			// A node without a table, or a deterministic node, gets one value column. Otherwise
			// there is one column per state.
			if (blank || node.IsDeterministic)
				Cols = 1;
			else
				Cols = node.NumberStates;

			for (int i=0; i<Rows; i++)
			{
				// Each row holds the parent state names followed by the value cells. A probability
				// of 0.456 shows as 46, from Math.Round(45.6).
				string[] ss = new string[Parent_Dim.Length+Cols];
				for (int j=0; j<Parent_Dim.Length; j++)
					ss[j]=node.Parents[j].StateName (steps[i][j]);
				// A node with no table has no probabilities, so its one cell stays blank.
				float[] probs = blank ? null : node.GetProbs (steps[i]);
				if (blank)
					ss[Parent_Dim.Length] = "";
				else if (Cols == 1)
				{
					// For a deterministic node, the shown state is the one with the highest
					// probability. On ties the first such state is kept, and if every probability
					// is 0 the first state is shown.
					float mx = 0f;
					int index = 0;
					for (int j=0; j<node.NumberStates; j++)
						if (probs[j]>mx)
						{
							mx = probs[j];
							index = j;
						}
					ss[Parent_Dim.Length]=node.StateName (index);
				}
				else
					for (int j=0; j<Cols; j++)
						ss[Parent_Dim.Length+j]=((int)Math.Round (probs[j]*100)).ToString ();

				dt.Rows.Add (ss);
			}

			grid_tc.DataSource = dt;
			// A table style holding a text-box column bound to the last data column is added, and
			// sorting is turned off for that style.
			CurrencyManager cm = (CurrencyManager) BindingContext [grid_tc.DataSource];
			PropertyDescriptor pd = cm.GetItemProperties ()[dt.Columns.Count-1];
			DataGridTextBoxColumn ssr = new DataGridTextBoxColumn (pd);
			grid_tc.TableStyles.Add (new DataGridTableStyle ());
			grid_tc.TableStyles[0].GridColumnStyles.Add (ssr);
			grid_tc.TableStyles[0].AllowSorting = false;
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
			this.lbltc_name = new System.Windows.Forms.Label();
			this.lbltc_nodename = new System.Windows.Forms.Label();
			this.grid_tc = new System.Windows.Forms.DataGrid();
			this.btntc_OK = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.grid_tc)).BeginInit();
			this.SuspendLayout();
			// 
			// lbltc_name
			// 
			this.lbltc_name.Location = new System.Drawing.Point(26, 28);
			this.lbltc_name.Name = "lbltc_name";
			this.lbltc_name.Size = new System.Drawing.Size(68, 18);
			this.lbltc_name.TabIndex = 0;
			this.lbltc_name.Text = "Name:";
			// 
			// lbltc_nodename
			// 
			this.lbltc_nodename.BackColor = System.Drawing.SystemColors.ControlLight;
			this.lbltc_nodename.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lbltc_nodename.Location = new System.Drawing.Point(85, 28);
			this.lbltc_nodename.Name = "lbltc_nodename";
			this.lbltc_nodename.Size = new System.Drawing.Size(220, 27);
			this.lbltc_nodename.TabIndex = 1;
			this.lbltc_nodename.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// grid_tc
			// 
			this.grid_tc.AllowSorting = false;
			this.grid_tc.BackgroundColor = System.Drawing.SystemColors.ControlLight;
			this.grid_tc.CaptionBackColor = System.Drawing.SystemColors.ActiveBorder;
			this.grid_tc.CaptionVisible = false;
			this.grid_tc.DataMember = "";
			this.grid_tc.HeaderForeColor = System.Drawing.SystemColors.ControlText;
			this.grid_tc.Location = new System.Drawing.Point(29, 74);
			this.grid_tc.Name = "grid_tc";
			this.grid_tc.PreferredColumnWidth = 80;
			this.grid_tc.ReadOnly = true;
			this.grid_tc.RowHeadersVisible = false;
			this.grid_tc.Size = new System.Drawing.Size(432, 378);
			this.grid_tc.TabIndex = 2;
			// 
			// btntc_OK
			// 
			this.btntc_OK.Location = new System.Drawing.Point(374, 471);
			this.btntc_OK.Name = "btntc_OK";
			this.btntc_OK.Size = new System.Drawing.Size(87, 27);
			this.btntc_OK.TabIndex = 4;
			this.btntc_OK.Text = "OK";
			this.btntc_OK.Click += new System.EventHandler(this.btntc_OK_Click);
			// 
			// FormTable
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.ClientSize = new System.Drawing.Size(476, 513);
			this.Controls.Add(this.btntc_OK);
			this.Controls.Add(this.grid_tc);
			this.Controls.Add(this.lbltc_nodename);
			this.Controls.Add(this.lbltc_name);
			this.Name = "FormTable";
			this.Text = "Conditional Probability Table";
			((System.ComponentModel.ISupportInitialize)(this.grid_tc)).EndInit();
			this.ResumeLayout(false);

		}
		private void btntc_OK_Click(object sender, System.EventArgs e)
		{
			Close ();
		}
		/// <summary>
		/// Counts like an odometer over dims. The last position increments, and any position that
		/// reaches its dimension resets to 0 and carries to the one before it. For dims {2,3}, the
		/// counter (0,2) becomes (1,0), and (1,2) wraps back to (0,0).
		/// </summary>
		private void IncCounter (int[] dims, int[] counter)
		{
			for (int i=dims.Length-1; i>=0; i--)
				if ((counter[i]+1) < dims[i])
				{
					counter[i]++;
					break;
				}
				else
					counter[i]=0;
		}
	}
}
