using System.Windows.Forms;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Carto;

namespace BNClassify
{
    /// <summary>
    /// Static access to the hosting ArcMap application and its document.
    /// </summary>
    internal static class ArcMap
    {
        private static ESRI.ArcGIS.ArcMapUI.IDocumentEvents_Event s_docEvent;
        private static ESRI.ArcGIS.Framework.IApplication s_app = null;

        /// <summary>
        /// The hosting ArcMap application.
        /// </summary>
        public static IApplication Application
        {
            get
            {
                // The hook is fetched on first use and then cached. A null result is not cached,
                // so the next access tries again.
                if (s_app == null)
                    s_app = BNClassify.Internal.AddInStartupObject.GetHook<IMxApplication>() as IApplication;
                return s_app;
            }
        }

        /// <summary>
        /// The current map document, or null without an application.
        /// </summary>
        public static IMxDocument Document
        {
            get { return Application != null ? Application.Document as IMxDocument : null; }
        }

        public static IMxApplication ThisApplication
        {
            get { return Application as IMxApplication; }
        }

        /// <summary>
        /// The application's dockable window manager.
        /// </summary>
        public static IDockableWindowManager DockableWindowManager
        {
            // This is the application object cast to the manager interface, so it is null when
            // there is no application.
            get { return Application as IDockableWindowManager; }
        }

        /// <summary>
        /// Events of the current map document.
        /// </summary>
        public static IDocumentEvents_Event Events
        {
            get
            {
                // Read again on every access, so it follows the document that is current at that
                // moment.
                s_docEvent = Document as IDocumentEvents_Event;
                return s_docEvent;
            }
        }
    }
}
