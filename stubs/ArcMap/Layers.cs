// Stand-in for ArcMap's map and feature layers: each CSV file named on the host's command line is
// one feature layer, named after the file. The first line names the fields as Name:Type, Type being
// an esriFieldType without its prefix (String, Integer, SmallInteger, Single, Double); an empty cell
// reads as DBNull; UpdateRow writes the rows back to the file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;

namespace ArcMap
{
    public class Map : IMap, IMxDocument, IActiveView, IDocumentEvents_Event
    {
        private readonly List<ILayer> layers;

        public Map(IEnumerable<string> layerFiles)
        {
            layers = layerFiles.Select(f => (ILayer)new CsvLayer(f)).ToList();
        }

        public IActiveView ActiveView { get { return this; } }
        public IMap FocusMap { get { return this; } }

        /// <summary>
        /// uid and recursive are ignored and every layer is listed, while ArcMap lists only layers
        /// of the type the UID names and enters group layers only when recursive is true.
        /// </summary>
        public IEnumLayer get_Layers(UID uid, bool recursive)
        {
            return new LayerEnum(layers);
        }

        private class LayerEnum : IEnumLayer
        {
            private readonly List<ILayer> layers;
            private int next;

            public LayerEnum(List<ILayer> layers) { this.layers = layers; }
            public void Reset() { next = 0; }
            public ILayer Next() { return next < layers.Count ? layers[next++] : null; }
        }
    }

    public class Field : IField
    {
        public string Name { get; set; }
        public esriFieldType Type { get; set; }
    }

    public class CsvLayer : IFeatureLayer, IFeatureClass, ITable, IFields
    {
        private readonly string path;
        private readonly string header;
        private readonly List<Field> fields;
        private readonly List<object[]> rows;

        public CsvLayer(string path)
        {
            this.path = path;
            string[] lines = File.ReadAllLines(path);
            header = lines[0];
            fields = header.Split(',').Select(h => h.Split(':')).Select(p => new Field
            {
                Name = p[0].Trim(),
                Type = (esriFieldType)Enum.Parse(typeof(esriFieldType), "esriFieldType" + p[1].Trim())
            }).ToList();
            rows = lines.Skip(1).Where(l => l.Trim() != "")
                .Select(l => l.Split(',').Select((cell, i) => Parse(cell.Trim(), fields[i].Type)).ToArray()).ToList();
        }

        public string Name { get { return Path.GetFileNameWithoutExtension(path); } }
        public IFeatureClass FeatureClass { get { return this; } }
        public IFields Fields { get { return this; } }
        public int FieldCount { get { return fields.Count; } }
        public IField get_Field(int index) { return fields[index]; }

        /// <summary>
        /// The filter is ignored and every row counted, while the library counts only the features
        /// a non-null filter matches.
        /// </summary>
        public int FeatureCount(IQueryFilter filter) { return rows.Count; }

        public int FindField(string name)
        {
            return fields.FindIndex(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The filter and recycling flag are ignored: every row is walked and each NextRow gives a
        /// new copy, while the library applies the filter and reuses one row object when recycling.
        /// </summary>
        public ICursor Update(IQueryFilter filter, bool recycling) { return new Cursor(this); }

        private static object Parse(string cell, esriFieldType type)
        {
            if (cell == "") return DBNull.Value;
            return Convert(cell, type);
        }

        private static object Convert(object value, esriFieldType type)
        {
            if (value == null || value == DBNull.Value) return DBNull.Value;
            IFormatProvider inv = CultureInfo.InvariantCulture;
            switch (type)
            {
                case esriFieldType.esriFieldTypeSmallInteger: return System.Convert.ToInt16(value, inv);
                case esriFieldType.esriFieldTypeInteger: return System.Convert.ToInt32(value, inv);
                case esriFieldType.esriFieldTypeSingle: return System.Convert.ToSingle(value, inv);
                case esriFieldType.esriFieldTypeDouble: return System.Convert.ToDouble(value, inv);
                default: return System.Convert.ToString(value, inv);
            }
        }

        private void Save()
        {
            File.WriteAllLines(path, new[] { header }.Concat(rows.Select(r =>
                string.Join(",", r.Select(v => System.Convert.ToString(v, CultureInfo.InvariantCulture))))));
        }

        private class Row : IRow
        {
            public readonly CsvLayer Layer;
            public readonly int Index;
            public readonly object[] Values;

            public Row(CsvLayer layer, int index)
            {
                Layer = layer;
                Index = index;
                Values = (object[])layer.rows[index].Clone();
            }

            public IFields Fields { get { return Layer; } }
            public object get_Value(int index) { return Values[index]; }
            public void set_Value(int index, object value) { Values[index] = Convert(value, Layer.fields[index].Type); }
        }

        private class Cursor : ICursor
        {
            private readonly CsvLayer layer;
            private int next;

            public Cursor(CsvLayer layer) { this.layer = layer; }

            public IRow NextRow() { return next < layer.rows.Count ? new Row(layer, next++) : null; }

            public void UpdateRow(IRow row)
            {
                Row r = (Row)row;
                layer.rows[r.Index] = (object[])r.Values.Clone();
                layer.Save();
            }
        }
    }
}
