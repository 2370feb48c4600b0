/*
 * Button that shows the add-in's dockable window when it is hidden and hides it when it is shown,
 * finding it by the UID ThisAddIn.IDs.BNWindow; it does nothing if no such window is found.
 */
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Framework;

namespace BNClassify
{
    public class BNWindowToggle : ESRI.ArcGIS.Desktop.AddIns.Button
    {
        public BNWindowToggle()
        {
        }

        protected override void OnClick()
        {
            UID dockWinID = new UIDClass();
            dockWinID.Value = ThisAddIn.IDs.BNWindow;
            IDockableWindow dockWin = ArcMap.DockableWindowManager.GetDockableWindow(dockWinID);
            if (dockWin == null)
                return;

            if (dockWin.IsVisible() == false)
                dockWin.Show(true);
            else
                dockWin.Show(false);
        }

        protected override void OnUpdate()
        {
        }
    }
}
