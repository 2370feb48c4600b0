/*
 * Constant strings that describe the add-in and the IDs of its commands and dockable window, plus
 * a ToUID extension that wraps an ID string in an ArcGIS UID. BNWindow.GetClientWindow builds the
 * same kind of UID from IDs.BNWindow to find its window.
 */
using System;
using System.Windows.Forms;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.esriSystem;

namespace BNClassify
{
    /// <summary>
    /// Add-in information as defined in the .esriaddinx config file.</summary>
    internal static class ThisAddIn
    {
        internal static string Name
        {
            get { return "BNClassify"; }
        }

        /// <summary>
        /// ID referenced in the *.esriaddinx config file.
        /// </summary>
        internal static string AddInID
        {
            get { return "{7a86fcf8-41cf-4495-a88c-fa05bd21744e}"; }
        }

        internal static string Company
        {
            get { return "EvneTia"; }
        }

        internal static string Version
        {
            get { return "1.0"; }
        }

        internal static string Description
        {
            get { return "This application links a probability-based assessment to GIS."; }
        }

        internal static string Author
        {
            get { return "David Galrolio"; }
        }

        internal static string Date
        {
            get { return "5/12/2012"; }
        }

        /// <summary>
        /// Converts a string ID to UID ArcGIS type
        /// </summary>
        internal static UID ToUID(this string id)
        {
            // Each call creates a new UIDClass and assigns the string as its Value.
            UID uid = new UIDClass();
            uid.Value = id;
            return uid;
        }

        /// <summary> 
        /// IDs of the add-in components as declared in the config file.
        /// </summary>
        internal class IDs
        {
            /// <summary>
            /// Each ID is compared as an exact string, so it has to match the config file's
            /// declaration character for character; GetClientWindow's lookup, for example, goes
            /// through IDs.BNWindow.
            /// </summary>
            internal static string CommandNew
            {
                get { return "EvneTia_BNClassify_CommandNew"; }
            }

            internal static string CommandOpen
            {
                get { return "EvneTia_BNClassify_CommandOpen"; }
            }

            internal static string CommandSave
            {
                get { return "EvneTia_BNClassify_CommandSave"; }
            }

            internal static string CommandSaveAs
            {
                get { return "EvneTia_BNClassify_ComandSaveAs"; }
            }

            internal static string CommandClose
            {
                get { return "EvneTia_BNClassify_CommandClose"; }
            }

            internal static string CommandHelp
            {
                get { return "EvneTia_BNClassify_CommandHelp"; }
            }

            internal static string CommandRun
            {
                get { return "EvneTia_BNClassify_CommandRun"; }
            }

            internal static string BNWindowToggle
            {
                get { return "EvneTia_BNClassify_BNWindowToggle"; }
            }

            /// <summary>
            /// Used by BNWindow.GetClientWindow to find the dockable window that hosts the case
            /// tree.
            /// </summary>
            internal static string BNWindow
            {
                get { return "EvneTia_BNClassify_BNWindow"; }
            }
        }
    }
}
