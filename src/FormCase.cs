/*
 * A dialog that lets the user choose one feature layer of the map and one Netica network file. The
 * caller builds it with an IMap, calls InitNew to fill the layer combo, and after it closes reads
 * the public classifyLayer and bnFile. InitNew and the combo handler both enumerate the map's
 * layers with the same UID filter. The combo handler maps the chosen name back to a layer object.
 * Accept stays disabled until a file has been picked while a layer is set.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;

namespace BNClassify
{
	public class FormCase : System.Windows.Forms.Form
	{
		private System.Windows.Forms.ComboBox cboxLayer;
		private System.Windows.Forms.Label lblLayer;
		private System.Windows.Forms.Button btnAccept;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Label lblBNFile;
		private System.Windows.Forms.Button btnFile;
		private System.Windows.Forms.Label lblFile;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Layer chosen in the combo. SelectedIndexChanged sets it, and the caller reads it after
		/// the dialog closes.
		/// </summary>
		public IFeatureLayer classifyLayer = null;
		/// <summary>
		/// Full path of the chosen network file. The label shows only its file name.
		/// </summary>
		public string bnFile = "";

		public FormCase (IMap map)
		{
			// The map is kept in Tag so that both InitNew and the combo handler can enumerate its
			// layers.
			Tag = map;
			InitializeComponent ();
		}
		public void InitNew ()
		{
			lblFile.Text = "";
			cboxLayer.Items.Clear ();

			UID uid = new UIDClass();
			uid.Value = "{E156D7E5-22AF-11D3-9F99-00C04F6BC78E}";
			IMap map = (IMap) Tag;

			// The second argument, true, asks the map to descend into group layers as well.
			IEnumLayer layer_enum = map.get_Layers (uid, true);
			layer_enum.Reset ();
			IFeatureLayer flayer = null;
			ILayer temp = layer_enum.Next ();
			while (temp != null)
			{
				// The cast assumes every enumerated layer implements IFeatureLayer; a layer that
				// does not would throw InvalidCastException.
				flayer = (IFeatureLayer) temp;
				cboxLayer.Items.Add (temp.Name);
				temp = layer_enum.Next ();
			}
			if (cboxLayer.Items.Count>0)
			{
				// SelectedIndex moves from -1 to 0 here, which raises SelectedIndexChanged. That
				// handler looks the layer up by name and sets classifyLayer again. With no layers
				// the combo stays empty and classifyLayer keeps its earlier value.
				classifyLayer=flayer;
				cboxLayer.SelectedIndex=0;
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormCase));
			this.cboxLayer = new System.Windows.Forms.ComboBox();
			this.lblLayer = new System.Windows.Forms.Label();
			this.lblBNFile = new System.Windows.Forms.Label();
			this.btnAccept = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnFile = new System.Windows.Forms.Button();
			this.lblFile = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// cboxLayer
			// 
			this.cboxLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboxLayer.Location = new System.Drawing.Point(27, 34);
			this.cboxLayer.Name = "cboxLayer";
			this.cboxLayer.Size = new System.Drawing.Size(285, 21);
			this.cboxLayer.TabIndex = 0;
			this.cboxLayer.SelectedIndexChanged += new System.EventHandler(this.cboxLayer_SelectedIndexChanged);
			// 
			// lblLayer
			// 
			this.lblLayer.Location = new System.Drawing.Point(24, 8);
			this.lblLayer.Name = "lblLayer";
			this.lblLayer.Size = new System.Drawing.Size(104, 24);
			this.lblLayer.TabIndex = 1;
			this.lblLayer.Text = "Select GIS Layer :";
			this.lblLayer.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// lblBNFile
			// 
			this.lblBNFile.Location = new System.Drawing.Point(27, 66);
			this.lblBNFile.Name = "lblBNFile";
			this.lblBNFile.Size = new System.Drawing.Size(101, 24);
			this.lblBNFile.TabIndex = 2;
			this.lblBNFile.Text = "Select BN File :";
			this.lblBNFile.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// btnAccept
			// 
			this.btnAccept.DialogResult = System.Windows.Forms.DialogResult.OK;
			// Starts disabled. btnFile_Click enables it once both a file and a layer are set.
			this.btnAccept.Enabled = false;
			this.btnAccept.Location = new System.Drawing.Point(133, 136);
			this.btnAccept.Name = "btnAccept";
			this.btnAccept.Size = new System.Drawing.Size(73, 23);
			this.btnAccept.TabIndex = 4;
			this.btnAccept.Text = "Accept";
			this.btnAccept.Click += new System.EventHandler(this.btnAccept_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(240, 136);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(72, 23);
			this.btnCancel.TabIndex = 5;
			this.btnCancel.Text = "Cancel";
			// 
			// btnFile
			// 
			this.btnFile.Image = ((System.Drawing.Image)(resources.GetObject("btnFile.Image")));
			this.btnFile.Location = new System.Drawing.Point(291, 90);
			this.btnFile.Name = "btnFile";
			this.btnFile.Size = new System.Drawing.Size(24, 24);
			this.btnFile.TabIndex = 6;
			this.btnFile.Click += new System.EventHandler(this.btnFile_Click);
			// 
			// lblFile
			// 
			this.lblFile.BackColor = System.Drawing.SystemColors.ControlLight;
			this.lblFile.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.lblFile.Location = new System.Drawing.Point(27, 90);
			this.lblFile.Name = "lblFile";
			this.lblFile.Size = new System.Drawing.Size(259, 24);
			this.lblFile.TabIndex = 7;
			this.lblFile.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// FormCase
			// 
			this.AcceptButton = this.btnAccept;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(392, 207);
			this.Controls.Add(this.lblFile);
			this.Controls.Add(this.btnFile);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnAccept);
			this.Controls.Add(this.lblBNFile);
			this.Controls.Add(this.lblLayer);
			this.Controls.Add(this.cboxLayer);
			this.Name = "FormCase";
			this.Text = "New Classification";
			this.ResumeLayout(false);

		}
		private void cboxLayer_SelectedIndexChanged (object sender, System.EventArgs e)
		{
			UID uid = new UIDClass();
			uid.Value = "{E156D7E5-22AF-11D3-9F99-00C04F6BC78E}";
			IMap map = (IMap) Tag;

			IEnumLayer layer_enum = map.get_Layers (uid, true);
			layer_enum.Reset ();
			ILayer temp = layer_enum.Next ();
			while (temp != null)
			{
				// Layers are matched by display name. If two layers share a name, the first one
				// enumerated wins.
				if (temp.Name == cboxLayer.Items[cboxLayer.SelectedIndex].ToString())
				{
					classifyLayer = (IFeatureLayer) temp;
					return;
				}
				temp = layer_enum.Next ();
			}
		}
		private void btnAccept_Click (object sender, System.EventArgs e)
		{
			// Checks the label rather than bnFile. btnFile_Click sets both together.
			if (lblFile.Text == "")
				MessageBox.Show ("You must select a Netica file...");
			else
				Close ();
		}
		private void btnFile_Click (object sender, System.EventArgs e)
		{
			OpenFileDialog odialog = new OpenFileDialog ();
			// Both the .dne and .neta extensions are offered in a single filter entry, so
			// FilterIndex 1 selects it.
			odialog.Filter = "Netica BN files (*.neta;*.dne)|*.dne;*.neta";
			odialog.FilterIndex = 1;
			odialog.RestoreDirectory = true;

			if (odialog.ShowDialog () == DialogResult.OK)
			{
				bnFile = odialog.FileName;
				lblFile.Text = Path.GetFileName (bnFile);
			}
			// Recomputed after every dialog. If the user cancels, an earlier bnFile still counts
			// and Accept stays enabled.
			btnAccept.Enabled = classifyLayer!=null && bnFile!="";
		}
	}
}
