// Stand-in for the host's object model (geodatabase): in-memory fields, feature classes,
// features, selections and name objects, see the README's stubs/ section.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Geodatabase
{
    public enum esriFieldType { esriFieldTypeInteger = 1, esriFieldTypeDouble = 3, esriFieldTypeString = 4, esriFieldTypeOID = 6, esriFieldTypeGeometry = 7 }
    public enum esriDatasetType { esriDTFeatureClass = 5 }
    public enum esriFeatureType { esriFTSimple = 1 }
    public enum esriSchemaLock { esriSharedSchemaLock = 1, esriExclusiveSchemaLock = 2 }
    public enum rstPixelType { PT_FLOAT = 9, PT_DOUBLE = 10 }
    public enum rstResamplingTypes { RSP_NearestNeighbor, RSP_BilinearInterpolation }

    public interface IWorkspace { string PathName { get; } }
    public interface IWorkspace2 { bool get_NameExists(esriDatasetType type, string name); }
    public interface IWorkspaceFactory { IWorkspace OpenFromFile(string fileName, int hWnd); }
    public interface IFeatureWorkspace
    {
        IFeatureClass OpenFeatureClass(string name);
        ITable OpenTable(string name);
        IFeatureClass CreateFeatureClass(string name, IFields fields, UID clsid, UID extClsid, esriFeatureType featureType, string shapeFieldName, string configKeyword);
    }
    public interface IDataset { string Name { get; } IWorkspace Workspace { get; } IName FullName { get; } }
    public interface ITable { IFields Fields { get; } }
    public interface IFeatureClass
    {
        IFields Fields { get; }
        esriGeometryType ShapeType { get; }
        string OIDFieldName { get; }
        int FindField(string name);
        void AddField(IField field);
        IFeature CreateFeature();
        IFeature GetFeature(int id);
        IFeatureCursor Search(IQueryFilter filter, bool recycling);
    }
    public interface ISchemaLock { void ChangeSchemaLock(esriSchemaLock schemaLock); }
    public interface IFeature
    {
        int OID { get; }
        IGeometry Shape { get; set; }
        IEnvelope Extent { get; }
        object get_Value(int index);
        void set_Value(int index, object value);
        void Store();
    }
    public interface ICursor { }
    public interface IFeatureCursor { IFeature NextFeature(); }
    public interface ISelectionSet { int Count { get; } void Search(IQueryFilter filter, bool recycling, out ICursor cursor); }
    public interface IQueryFilter { string WhereClause { get; set; } }
    public interface IQueryFilterDefinition { string PostfixClause { get; set; } }
    public interface IFields { int FieldCount { get; } IField get_Field(int index); int FindField(string name); }
    public interface IFieldsEdit { void AddField(IField field); }
    public interface IField { string Name { get; } esriFieldType Type { get; } IGeometryDef GeometryDef { get; } }
    public interface IFieldEdit
    {
        string Name_2 { set; }
        esriFieldType Type_2 { set; }
        bool IsNullable_2 { set; }
        bool Editable_2 { set; }
        IGeometryDef GeometryDef_2 { set; }
    }
    public interface IGeometryDef { esriGeometryType GeometryType { get; } }
    public interface IGeometryDefEdit { esriGeometryType GeometryType_2 { set; } ISpatialReference SpatialReference_2 { set; } }
    public interface IEnumGeometryBind { void BindGeometrySource(IQueryFilter outputFilter, object source); }
    public interface IDatasetName { string Name { get; set; } IWorkspaceName WorkspaceName { get; set; } }
    public interface IFeatureClassName { }
    public interface IWorkspaceName { string PathName { get; set; } string WorkspaceFactoryProgID { get; set; } }
    public interface IXYEvent2FieldsProperties { string XFieldName { get; set; } string YFieldName { get; set; } }
    public interface IXYEventSourceName
    {
        IXYEvent2FieldsProperties EventProperties { get; set; }
        ISpatialReference SpatialReference { get; set; }
        IName EventTableName { get; set; }
    }
    public interface IXYEventSource { }
    public interface IRasterDataset { IRaster CreateDefaultRaster(); }
    public interface IRaster { IPixelBlock CreatePixelBlock(IPnt size); }
    public interface IRasterProps { IPnt MeanCellSize(); }
    public interface IRasterEdit { void Write(IPnt topLeftCorner, IPixelBlock block); }
    public interface IPixelBlock { }
    public interface IPixelBlock3 { object get_PixelData(int band); void set_PixelData(int band, object value); }
    public interface IPnt { double X { get; } double Y { get; } void SetCoords(double x, double y); }

    public class PntClass : IPnt
    {
        public double X { get; private set; }
        public double Y { get; private set; }
        public void SetCoords(double x, double y) { X = x; Y = y; }
    }

    public class QueryFilterClass : IQueryFilter, IQueryFilterDefinition
    {
        public string WhereClause { get; set; }
        public string PostfixClause { get; set; }
    }

    public class GeometryDefClass : IGeometryDef, IGeometryDefEdit
    {
        public esriGeometryType GeometryType { get; private set; }
        public ISpatialReference SpatialReference { get; private set; }
        public esriGeometryType GeometryType_2 { set { GeometryType = value; } }
        public ISpatialReference SpatialReference_2 { set { SpatialReference = value; } }
    }

    public class FieldClass : IField, IFieldEdit
    {
        public string Name { get; private set; }
        public esriFieldType Type { get; private set; }
        public IGeometryDef GeometryDef { get; private set; }
        public bool IsNullable { get; private set; }
        public bool Editable { get; private set; }
        public string Name_2 { set { Name = value; } }
        public esriFieldType Type_2 { set { Type = value; } }
        public bool IsNullable_2 { set { IsNullable = value; } }
        public bool Editable_2 { set { Editable = value; } }
        public IGeometryDef GeometryDef_2 { set { GeometryDef = value; } }

        internal static FieldClass Make(string name, esriFieldType type, IGeometryDef geometryDef = null)
        {
            return new FieldClass { Name = name, Type = type, GeometryDef = geometryDef, IsNullable = true, Editable = true };
        }
    }

    public class FieldsClass : IFields, IFieldsEdit
    {
        private readonly List<IField> fields = new List<IField>();

        public int FieldCount { get { return fields.Count; } }
        // Null for an index outside the fields.
        public IField get_Field(int index) { return index >= 0 && index < fields.Count ? fields[index] : null; }
        public int FindField(string name) { return fields.FindIndex(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)); }
        public void AddField(IField field) { fields.Add(field); }
    }

    // The name object of a table or feature class; Open gives the dataset it was made for.
    public class TableNameClass : IDatasetName, IName
    {
        public string Name { get; set; }
        public IWorkspaceName WorkspaceName { get; set; }
        internal object Dataset;

        public object Open() { return Dataset; }

        internal static T For<T>(object dataset, string name, IWorkspace workspace, string progID) where T : TableNameClass, new()
        {
            return new T { Name = name, Dataset = dataset, WorkspaceName = new WorkspaceNameClass { PathName = workspace.PathName, WorkspaceFactoryProgID = progID } };
        }
    }

    public class FeatureClassNameClass : TableNameClass, IFeatureClassName { }

    public class WorkspaceNameClass : IWorkspaceName
    {
        public string PathName { get; set; }
        public string WorkspaceFactoryProgID { get; set; }
    }

    // A workspace is per folder and kind: opening the same folder again gives the same object.
    public abstract class FolderWorkspace : IWorkspace
    {
        private static readonly Dictionary<string, FolderWorkspace> opened = new Dictionary<string, FolderWorkspace>();

        public string PathName { get; private set; }

        protected static T Open<T>(string folder, Func<T> create) where T : FolderWorkspace
        {
            string path = Path.GetFullPath(folder.Replace('\\', '/')).TrimEnd('/');
            if (!Directory.Exists(path)) throw new DirectoryNotFoundException("Folder not found: " + folder);
            string key = typeof(T).Name + "|" + path;
            FolderWorkspace ws;
            if (!opened.TryGetValue(key, out ws))
            {
                ws = create();
                ws.PathName = path;
                opened[key] = ws;
            }
            return (T)ws;
        }
    }

    public class FeatureClassObject : IFeatureClass, ITable, IDataset, ISchemaLock
    {
        private readonly FieldsClass fields;
        private readonly string shapeFieldName;
        private readonly SortedDictionary<int, FeatureObject> features = new SortedDictionary<int, FeatureObject>();
        private int nextOID;

        public FeatureClassObject(string name, IWorkspace workspace, IFields fields, string shapeFieldName)
        {
            Name = name;
            Workspace = workspace;
            this.fields = (FieldsClass)fields;
            this.shapeFieldName = shapeFieldName;
        }

        public string Name { get; private set; }
        public IWorkspace Workspace { get; private set; }
        public virtual IName FullName { get { return TableNameClass.For<FeatureClassNameClass>(this, Name, Workspace, "esriDataSourcesFile.ShapefileWorkspaceFactory"); } }
        public IFields Fields { get { return fields; } }
        public esriSchemaLock SchemaLock { get; private set; }
        public esriGeometryType ShapeType { get { return fields.get_Field(FindField(shapeFieldName)).GeometryDef.GeometryType; } }

        public string OIDFieldName
        {
            get
            {
                for (int i = 0; i < fields.FieldCount; i++)
                    if (fields.get_Field(i).Type == esriFieldType.esriFieldTypeOID) return fields.get_Field(i).Name;
                return null;
            }
        }

        public int FindField(string name) { return fields.FindField(name); }
        /// <summary>
        /// Only records the lock that was requested. ArcObjects throws when an exclusive lock can't
        /// be granted because a shared lock is held elsewhere; this stub never throws here.
        /// </summary>
        public void ChangeSchemaLock(esriSchemaLock schemaLock) { SchemaLock = schemaLock; }

        // Existing features get null in the new field.
        public void AddField(IField field)
        {
            fields.AddField(field);
            foreach (FeatureObject f in features.Values) f.Values.Add(null);
        }

        public IFeature CreateFeature()
        {
            FeatureObject feature = new FeatureObject(this, nextOID++);
            features.Add(feature.OID, feature);
            return feature;
        }

        public IFeature GetFeature(int id)
        {
            FeatureObject feature;
            // A missing OID throws ArgumentException here, whereas ArcObjects raises a
            // COMException.
            if (!features.TryGetValue(id, out feature)) throw new ArgumentException("No feature with OID " + id + " in " + Name + ".");
            return feature;
        }

        // Every feature in OID order; the library passes no filter.
        public IFeatureCursor Search(IQueryFilter filter, bool recycling) { return new FeatureCursorObject(features.Values.ToList<IFeature>()); }
    }

    public class FeatureObject : IFeature
    {
        private readonly FeatureClassObject featureClass;
        internal readonly List<object> Values;

        internal FeatureObject(FeatureClassObject featureClass, int oid)
        {
            this.featureClass = featureClass;
            OID = oid;
            Values = new List<object>(new object[featureClass.Fields.FieldCount]);
        }

        public int OID { get; private set; }
        public IGeometry Shape { get; set; }
        public IEnvelope Extent { get { return Shape.Envelope; } }
        /// <summary>
        /// Does nothing, since set_Value and Shape already change the in-memory feature. In
        /// ArcObjects, Store is what writes those changes to the data source.
        /// </summary>
        public void Store() { }

        public object get_Value(int index)
        {
            esriFieldType type = featureClass.Fields.get_Field(index).Type;
            if (type == esriFieldType.esriFieldTypeOID) return OID;
            if (type == esriFieldType.esriFieldTypeGeometry) return Shape;
            return Values[index];
        }

        // The value is stored as the field's type, as the host does.
        public void set_Value(int index, object value)
        {
            esriFieldType type = featureClass.Fields.get_Field(index).Type;
            if (type == esriFieldType.esriFieldTypeGeometry) { Shape = (IGeometry)value; return; }
            if (type == esriFieldType.esriFieldTypeOID) throw new InvalidOperationException("The OID field can't be set.");
            if (value != null && type == esriFieldType.esriFieldTypeInteger) value = Convert.ToInt32(value, CultureInfo.InvariantCulture);
            else if (value != null && type == esriFieldType.esriFieldTypeDouble) value = Convert.ToDouble(value, CultureInfo.InvariantCulture);
            else if (value != null && type == esriFieldType.esriFieldTypeString) value = Convert.ToString(value, CultureInfo.InvariantCulture);
            Values[index] = value;
        }
    }

    public class FeatureCursorObject : IFeatureCursor, ICursor
    {
        private readonly List<IFeature> features;
        private int next;

        internal FeatureCursorObject(List<IFeature> features) { this.features = features; }

        public IFeature NextFeature() { return next < features.Count ? features[next++] : null; }
    }

    // A set of its own: later changes to the layer's selection don't change it.
    public class SelectionSetObject : ISelectionSet
    {
        private readonly IFeatureClass featureClass;
        private readonly List<int> oids;

        internal SelectionSetObject(IFeatureClass featureClass, IEnumerable<int> oids)
        {
            this.featureClass = featureClass;
            this.oids = oids.OrderBy(o => o).ToList();
        }

        public int Count { get { return oids.Count; } }

        public void Search(IQueryFilter filter, bool recycling, out ICursor cursor)
        {
            // The filter is ignored and every OID in the set is returned. ArcObjects applies the
            // filter's where clause to the selected rows.
            cursor = new FeatureCursorObject(oids.Select(featureClass.GetFeature).ToList());
        }
    }

    public class EnumFeatureGeometryClass : IEnumGeometry, IEnumGeometryBind
    {
        private readonly List<IGeometry> shapes = new List<IGeometry>();
        private int next;

        public void BindGeometrySource(IQueryFilter outputFilter, object source)
        {
            ICursor cursor;
            ((ISelectionSet)source).Search(outputFilter, false, out cursor);
            IFeature feature;
            shapes.Clear();
            while ((feature = ((IFeatureCursor)cursor).NextFeature()) != null) shapes.Add(feature.Shape);
            next = 0;
        }

        public IGeometry Next() { return next < shapes.Count ? shapes[next++] : null; }
        public void Reset() { next = 0; }
    }

    public class XYEvent2FieldsPropertiesClass : IXYEvent2FieldsProperties
    {
        public string XFieldName { get; set; }
        public string YFieldName { get; set; }
    }

    // Open gives a point feature class with one feature per row of the event table, at
    // (X field, Y field), carrying the row's fields.
    public class XYEventSourceNameClass : IXYEventSourceName, IName
    {
        public IXYEvent2FieldsProperties EventProperties { get; set; }
        public ISpatialReference SpatialReference { get; set; }
        public IName EventTableName { get; set; }

        public object Open()
        {
            ITable table = (ITable)EventTableName.Open();
            IDataset dataset = (IDataset)table;
            FieldsClass fields = new FieldsClass();
            fields.AddField(FieldClass.Make("ObjectID", esriFieldType.esriFieldTypeOID));
            for (int i = 0; i < table.Fields.FieldCount; i++) fields.AddField(table.Fields.get_Field(i));
            GeometryDefClass geometryDef = new GeometryDefClass { GeometryType_2 = esriGeometryType.esriGeometryPoint, SpatialReference_2 = SpatialReference };
            fields.AddField(FieldClass.Make("Shape", esriFieldType.esriFieldTypeGeometry, geometryDef));

            XYEventSourceObject source = new XYEventSourceObject(dataset.Name, dataset.Workspace, fields);
            int x = table.Fields.FindField(EventProperties.XFieldName), y = table.Fields.FindField(EventProperties.YFieldName);
            foreach (object[] row in ((IRowSource)table).Rows)
            {
                IFeature feature = source.CreateFeature();
                for (int i = 0; i < row.Length; i++) feature.set_Value(i + 1, row[i]);
                feature.Shape = new PointClass { X = Convert.ToDouble(row[x], CultureInfo.InvariantCulture), Y = Convert.ToDouble(row[y], CultureInfo.InvariantCulture) };
            }
            return source;
        }
    }

    // A table that hands its rows to an XY event source.
    internal interface IRowSource { IEnumerable<object[]> Rows { get; } }

    public class XYEventSourceObject : FeatureClassObject, IXYEventSource
    {
        internal XYEventSourceObject(string name, IWorkspace workspace, IFields fields) : base(name, workspace, fields, "Shape") { }

        public override IName FullName { get { return TableNameClass.For<FeatureClassNameClass>(this, Name, Workspace, "esriGeoDatabase.XYEventSourceName"); } }
    }
}
