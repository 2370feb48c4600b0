// Stand-in for ArcGIS Desktop's ESRI.ArcGIS.Carto types: only the members BNClassify calls.
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.Carto
{
    public interface IActiveView
    {
        IMap FocusMap { get; }
    }

    public interface IMap
    {
        IEnumLayer get_Layers(UID uid, bool recursive);
    }

    public interface IEnumLayer
    {
        void Reset();
        ILayer Next();
    }

    public interface ILayer
    {
        string Name { get; }
    }

    public interface IFeatureLayer : ILayer
    {
        IFeatureClass FeatureClass { get; }
    }
}
