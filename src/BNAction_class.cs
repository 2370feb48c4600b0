/*
 * Toolbar buttons that act on the BN case held in the static BNWindow._bnclass, mostly through
 * BNWindow's static NewCase, OpenCase, SaveCase and CloseCase. New and Open first close an open
 * case, but refuse with a message while it has unsaved changes (IsDirty). Save and Save As act
 * only when a case with a classify layer is loaded. Run drives ClassifyBNet with a status-bar
 * progress bar sized to the layer's feature count, and Help opens a compiled help file kept beside
 * the add-in assembly.
 */
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Serialization;
using Microsoft.Win32;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Desktop.AddIns;

namespace BNClassify {
    //
    // Original BN Classification customisations called by the Toolbar buttons
    //
    public class CommandNew : ESRI.ArcGIS.Desktop.AddIns.Button {
        public CommandNew() {
        }

        protected override void OnClick() {
            // A dirty open case blocks the new one rather than being discarded; a clean one is
            // closed first.
            if (BNWindow._bnclass != null && !BNWindow._bnclass.IsClosed()) {
                if( BNWindow._bnclass.IsDirty ){
                    MessageBox.Show("BN case already open, close it and retry...");
                    return;
                }
                BNWindow.CloseCase();
            }
            IMxDocument p_mxd = ArcMap.Application.Document as IMxDocument;
            IActiveView p_view = p_mxd.ActiveView;

            // The form is built on the focus map of the active view and set up by InitNew before
            // it is shown modally.
            FormCase p_form = new FormCase(p_view.FocusMap);
            p_form.InitNew();
            if (p_form.ShowDialog() == DialogResult.OK) {
                // Cancelling, or OK with no layer or an empty BN file name, creates no case; the
                // form is disposed on every path that reaches the end.
                if (p_form.classifyLayer != null && p_form.bnFile != "")
                    BNWindow.NewCase( p_form.classifyLayer, p_form.bnFile );
            }
            p_form.Dispose();
        }

        protected override void OnUpdate() {
        }
    }

    public class CommandOpen : ESRI.ArcGIS.Desktop.AddIns.Button {
        public CommandOpen() {
        }

        protected override void OnClick() {
            if (BNWindow._bnclass != null && !BNWindow._bnclass.IsClosed()) {
                if( BNWindow._bnclass.IsDirty ){
                    MessageBox.Show("BN case already open, close it and retry...");
                    return;
                }
                BNWindow.CloseCase();
            }
            // OpenCase is given an empty path rather than one chosen here.
            BNWindow.OpenCase( "" );
        }

        protected override void OnUpdate() {
        }
    }

    public class CommandSave : ESRI.ArcGIS.Desktop.AddIns.Button {
        public CommandSave() {
        }

        protected override void OnClick() {
            // Save passes false and Save As passes true to the same SaveCase; nothing happens when
            // no case or no classify layer is loaded.
            if( BNWindow._bnclass != null && BNWindow._bnclass.classifyLayer != null )
                BNWindow.SaveCase( false );
        }

        protected override void OnUpdate() {
        }
    }

    public class CommandSaveAs : ESRI.ArcGIS.Desktop.AddIns.Button {
        public CommandSaveAs() {
        }

        protected override void OnClick() {
            if( BNWindow._bnclass != null && BNWindow._bnclass.classifyLayer != null )
                BNWindow.SaveCase( true );
        }

        protected override void OnUpdate() {
        }
    }

    public class CommandClose : ESRI.ArcGIS.Desktop.AddIns.Button {
        public CommandClose() {
        }

        protected override void OnClick() {
            // Only a case that exists and is not already closed is closed.
            if( BNWindow._bnclass != null && !BNWindow._bnclass.IsClosed() )
                BNWindow.CloseCase();
        }

        protected override void OnUpdate() {
        }
    }
    
    public class CommandRun : ESRI.ArcGIS.Desktop.AddIns.Button {
        public CommandRun() {
        }

        /// <summary>
        /// Static so that the static progressCallback, handed to ClassifyBNet as a delegate, can
        /// reach the status bar that OnClick sets.
        /// </summary>
        static IStatusBar  p_status;
        
        /// <summary>
        /// Advances the bar one step per call and always returns true; OnClick must set p_status
        /// before ClassifyBNet can call this.
        /// </summary>
        public static bool progressCallback()
        {
        	p_status.StepProgressBar();
        	return true;
        }

        protected override void OnClick() {
        	if( BNWindow._bnclass == null || BNWindow._bnclass.classifyLayer == null ) {
        		MessageBox.Show( "BN case must be opened first..." );
        		return;
        	}
        	
			p_status = ArcMap.Application.StatusBar;
			// FeatureCount with a null filter counts every feature, so the bar runs from 0 to that
			// count in steps of 1, one step per callback call.
			int numRec = BNWindow._bnclass.classifyLayer.FeatureClass.FeatureCount(null);
			p_status.ShowProgressBar( "BN Classify...", 0, numRec, 1, true );
			BNClass.ProgressCallback p_progress = new BNClass.ProgressCallback(progressCallback);
        	// ClassifyBNet runs on this thread; the bar is hidden and the finish message shown
        	// only after it returns.
        	BNWindow._bnclass.ClassifyBNet( p_progress );
			p_status.HideProgressBar();
			p_status.set_Message( 0, "Finished BN Classification..." );
        }

        protected override void OnUpdate() {
        }
    }
    
    public class CommandHelp : ESRI.ArcGIS.Desktop.AddIns.Button
    {
        public CommandHelp()
        {
        }
        
        protected override void OnClick()
        {
        	// The help file is looked up in a support folder next to the add-in assembly, with
        	// BNWindow._bntreeview as the parent control of the help window.
        	Assembly this_asm = Assembly.GetExecutingAssembly();
			DirectoryInfo this_dir = Directory.GetParent( this_asm.Location );
			Help.ShowHelp(BNWindow._bntreeview, this_dir.FullName + "\\support\\BN Classification.chm" );
        }

        protected override void OnUpdate()
        {
        }
    }
}
