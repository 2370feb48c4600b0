// Stand-in for ArcGIS Desktop's ESRI.ArcGIS.Geodatabase types: only the members BNClassify calls.
namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>
    /// The library's enum also has Date, OID, Geometry, Blob and more; these five keep its values.
    /// </summary>
    public enum esriFieldType
    {
        esriFieldTypeSmallInteger = 0,
        esriFieldTypeInteger = 1,
        esriFieldTypeSingle = 2,
        esriFieldTypeDouble = 3,
        esriFieldTypeString = 4,
    }

    public interface IQueryFilter
    {
    }

    public interface IField
    {
        string Name { get; }
        esriFieldType Type { get; }
    }

    public interface IFields
    {
        int FieldCount { get; }
        IField get_Field(int index);
    }

    public interface IFeatureClass
    {
        int FeatureCount(IQueryFilter filter);
        IFields Fields { get; }
    }

    public interface ITable
    {
        int FindField(string name);
        ICursor Update(IQueryFilter filter, bool recycling);
    }

    public interface IRow
    {
        object get_Value(int index);
        void set_Value(int index, object value);
        IFields Fields { get; }
    }

    public interface ICursor
    {
        IRow NextRow();
        void UpdateRow(IRow row);
    }
}
