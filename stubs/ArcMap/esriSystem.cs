// Stand-in for ArcGIS Desktop's ESRI.ArcGIS.esriSystem types: only the members BNClassify calls.
namespace ESRI.ArcGIS.esriSystem
{
    public interface UID
    {
        object Value { get; set; }
    }

    public class UIDClass : UID
    {
        public object Value { get; set; }
    }
}
