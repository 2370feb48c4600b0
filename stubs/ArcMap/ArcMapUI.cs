// Stand-in for ArcGIS Desktop's ESRI.ArcGIS.ArcMapUI types: only the members BNClassify calls.
using ESRI.ArcGIS.Carto;

namespace ESRI.ArcGIS.ArcMapUI
{
    public interface IMxApplication
    {
    }

    public interface IMxDocument
    {
        IActiveView ActiveView { get; }
    }

    public interface IDocumentEvents_Event
    {
    }
}
