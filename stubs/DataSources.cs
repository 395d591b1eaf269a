// Stand-in for the host's object model (shapefile, text file and raster workspaces, export):
// folders hold in-memory datasets, see the README's stubs/ section.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.DataSourcesFile
{
    public class ShapefileWorkspaceFactoryClass : IWorkspaceFactory
    {
        public IWorkspace OpenFromFile(string fileName, int hWnd) { return ShapefileWorkspaceObject.Open(fileName); }
    }

    public class ShapefileWorkspaceObject : FolderWorkspace, IWorkspace2, IFeatureWorkspace
    {
        private readonly Dictionary<string, IFeatureClass> classes = new Dictionary<string, IFeatureClass>(StringComparer.OrdinalIgnoreCase);

        private ShapefileWorkspaceObject() { }

        internal static ShapefileWorkspaceObject Open(string folder) { return Open(folder, () => new ShapefileWorkspaceObject()); }

        public bool get_NameExists(esriDatasetType type, string name) { return classes.ContainsKey(name); }
        public ITable OpenTable(string name) { return (ITable)OpenFeatureClass(name); }

        public IFeatureClass OpenFeatureClass(string name)
        {
            IFeatureClass fc;
            // This stub throws ArgumentException for a name it does not hold, while ArcObjects
            // reports a missing dataset as a COMException.
            if (!classes.TryGetValue(name, out fc)) throw new ArgumentException("Shapefile not found: " + name);
            return fc;
        }

        // Also writes an empty <name>.shp into the folder, so that file checks see it.
        public IFeatureClass CreateFeatureClass(string name, IFields fields, UID clsid, UID extClsid, esriFeatureType featureType, string shapeFieldName, string configKeyword)
        {
            if (classes.ContainsKey(name)) throw new ArgumentException("Shapefile already exists: " + name);
            IFeatureClass fc = new FeatureClassObject(name, this, fields, shapeFieldName);
            File.WriteAllBytes(Path.Combine(PathName, name + ".shp"), new byte[0]);
            classes.Add(name, fc);
            return fc;
        }
    }
}

namespace ESRI.ArcGIS.DataSourcesOleDB
{
    public class TextFileWorkspaceFactoryClass : IWorkspaceFactory
    {
        public IWorkspace OpenFromFile(string fileName, int hWnd) { return TextFileWorkspaceObject.Open(fileName); }
    }

    public class TextFileWorkspaceObject : FolderWorkspace, IFeatureWorkspace
    {
        private TextFileWorkspaceObject() { }

        internal static TextFileWorkspaceObject Open(string folder) { return Open(folder, () => new TextFileWorkspaceObject()); }

        public ITable OpenTable(string name) { return new TextTable(this, name); }
        public IFeatureClass OpenFeatureClass(string name) { throw new NotSupportedException("A text file workspace holds tables only."); }

        public IFeatureClass CreateFeatureClass(string name, IFields fields, UID clsid, UID extClsid, esriFeatureType featureType, string shapeFieldName, string configKeyword)
        {
            throw new NotSupportedException("A text file workspace holds tables only.");
        }
    }

    // A comma-separated file: the first line names the fields; a column whose values all read
    // as numbers (invariant culture) is a double field, any other a string field.
    public class TextTable : ITable, IDataset, IRowSource
    {
        private readonly FieldsClass fields = new FieldsClass();
        private readonly List<object[]> rows = new List<object[]>();

        internal TextTable(IWorkspace workspace, string name)
        {
            Name = name;
            Workspace = workspace;
            string[] lines = File.ReadAllLines(Path.Combine(workspace.PathName, name)).Where(l => l.Trim() != "").ToArray();
            string[] header = lines.Length > 0 ? lines[0].Split(',') : new string[0];
            List<string[]> cells = lines.Skip(1).Select(l => l.Split(',')).ToList();
            double number;
            for (int c = 0; c < header.Length; c++)
            {
                bool numeric = cells.All(r => double.TryParse(r[c], NumberStyles.Float, CultureInfo.InvariantCulture, out number));
                fields.AddField(FieldClass.Make(header[c].Trim(), numeric ? esriFieldType.esriFieldTypeDouble : esriFieldType.esriFieldTypeString));
            }
            foreach (string[] r in cells)
                rows.Add(r.Select((v, c) => fields.get_Field(c).Type == esriFieldType.esriFieldTypeDouble ? (object)double.Parse(v, CultureInfo.InvariantCulture) : v).ToArray());
        }

        public string Name { get; private set; }
        public IWorkspace Workspace { get; private set; }
        public IName FullName { get { return TableNameClass.For<TableNameClass>(this, Name, Workspace, "esriDataSourcesOleDB.TextFileWorkspaceFactory"); } }
        public IFields Fields { get { return fields; } }
        public IEnumerable<object[]> Rows { get { return rows; } }
    }
}

namespace ESRI.ArcGIS.DataSourcesRaster
{
    public interface IRaster2
    {
        int ToPixelColumn(double x);
        int ToPixelRow(double y);
        object GetPixelValue(int band, int column, int row);
    }

    public interface IRasterWorkspace2
    {
        IRasterDataset CreateRasterDataset(string name, string format, IPoint origin, int columnCount, int rowCount,
            double cellSizeX, double cellSizeY, int numBands, rstPixelType pixelType, ISpatialReference spatialReference, bool permanent);
    }

    public class RasterWorkspaceFactoryClass : IWorkspaceFactory
    {
        public IWorkspace OpenFromFile(string fileName, int hWnd) { return RasterWorkspaceObject.Open(fileName); }
    }

    public class RasterWorkspaceObject : FolderWorkspace, IRasterWorkspace2
    {
        private readonly HashSet<string> names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        private RasterWorkspaceObject() { }

        internal static RasterWorkspaceObject Open(string folder) { return Open(folder, () => new RasterWorkspaceObject()); }

        // The origin is the lower-left corner.
        public IRasterDataset CreateRasterDataset(string name, string format, IPoint origin, int columnCount, int rowCount,
            double cellSizeX, double cellSizeY, int numBands, rstPixelType pixelType, ISpatialReference spatialReference, bool permanent)
        {
            if (!names.Add(name)) throw new ArgumentException("Raster dataset already exists: " + name);
            // Only PT_DOUBLE keeps its type here, and every other pixel type is stored as float.
            // format, spatialReference and permanent are ignored, so nothing is written to the
            // folder. ArcObjects creates the raster's files there and keeps each pixel type.
            Type cellType = pixelType == rstPixelType.PT_DOUBLE ? typeof(double) : typeof(float);
            Array[] bands = new Array[numBands];
            for (int b = 0; b < numBands; b++) bands[b] = Array.CreateInstance(cellType, columnCount, rowCount);
            return new RasterDatasetObject(name, this, origin.X, origin.Y + rowCount * cellSizeY, cellSizeX, cellSizeY, bands);
        }
    }

    public class RasterDatasetObject : IRasterDataset, IDataset
    {
        internal readonly double Left, Top, CellX, CellY;
        internal readonly Array[] Bands;

        internal RasterDatasetObject(string name, IWorkspace workspace, double left, double top, double cellX, double cellY, Array[] bands)
        {
            Name = name; Workspace = workspace; Left = left; Top = top; CellX = cellX; CellY = cellY; Bands = bands;
        }

        public string Name { get; private set; }
        public IWorkspace Workspace { get; private set; }
        public IName FullName { get { return TableNameClass.For<TableNameClass>(this, Name, Workspace, "esriDataSourcesRaster.RasterWorkspaceFactory"); } }
        public IRaster CreateDefaultRaster() { return new RasterObject(this); }
    }

    // Cells are [column, row], row 0 at the top.
    public class RasterObject : IRaster, IRaster2, IRasterProps, IRasterEdit
    {
        private readonly RasterDatasetObject ds;

        internal RasterObject(RasterDatasetObject dataset) { ds = dataset; }

        public IPixelBlock CreatePixelBlock(IPnt size)
        {
            Array[] data = ds.Bands.Select(b => Array.CreateInstance(b.GetType().GetElementType(), (int)size.X, (int)size.Y)).ToArray();
            return new PixelBlockObject(data);
        }

        public void Write(IPnt topLeftCorner, IPixelBlock block)
        {
            Array[] data = ((PixelBlockObject)block).Data;
            for (int b = 0; b < data.Length; b++)
                for (int c = 0; c < data[b].GetLength(0); c++)
                    for (int r = 0; r < data[b].GetLength(1); r++)
                    {
                        int col = (int)topLeftCorner.X + c, row = (int)topLeftCorner.Y + r;
                        if (col < ds.Bands[b].GetLength(0) && row < ds.Bands[b].GetLength(1)) ds.Bands[b].SetValue(data[b].GetValue(c, r), col, row);
                    }
        }

        public int ToPixelColumn(double x) { return (int)Math.Floor((x - ds.Left) / ds.CellX); }
        public int ToPixelRow(double y) { return (int)Math.Floor((ds.Top - y) / ds.CellY); }

        // Null outside the raster.
        public object GetPixelValue(int band, int column, int row)
        {
            Array cells = ds.Bands[band];
            if (column < 0 || row < 0 || column >= cells.GetLength(0) || row >= cells.GetLength(1)) return null;
            return cells.GetValue(column, row);
        }

        public IPnt MeanCellSize()
        {
            IPnt size = new PntClass();
            size.SetCoords(ds.CellX, ds.CellY);
            return size;
        }
    }

    public class PixelBlockObject : IPixelBlock, IPixelBlock3
    {
        internal readonly Array[] Data;

        internal PixelBlockObject(Array[] data) { Data = data; }

        public object get_PixelData(int band) { return Data[band]; }
        public void set_PixelData(int band, object value) { Data[band] = (Array)value; }
    }
}

namespace ESRI.ArcGIS.GeoDatabaseUI
{
    public interface IExportOperation
    {
        void ExportFeatureClass(IDatasetName inputDatasetName, IQueryFilter queryFilter, ISelectionSet selectionSet,
            IGeometryDef geometryDef, IFeatureClassName outputName, int hWnd);
    }

    // Copies the named class's attribute fields and features into a new shapefile in the
    // folder of the output's workspace name.
    public class ExportOperationClass : IExportOperation
    {
        public void ExportFeatureClass(IDatasetName inputDatasetName, IQueryFilter queryFilter, ISelectionSet selectionSet,
            IGeometryDef geometryDef, IFeatureClassName outputName, int hWnd)
        {
            // queryFilter and selectionSet are ignored here, so every feature of the input is
            // copied. ArcObjects exports only the selected features when a selection set is
            // passed, and it applies the filter.
            IFeatureClass input = (IFeatureClass)((IName)inputDatasetName).Open();
            IDatasetName output = (IDatasetName)outputName;
            IFeatureWorkspace ws = (IFeatureWorkspace)new DataSourcesFile.ShapefileWorkspaceFactoryClass().OpenFromFile(output.WorkspaceName.PathName, hWnd);

            FieldsClass fields = new FieldsClass();
            fields.AddField(FieldClass.Make("FID", esriFieldType.esriFieldTypeOID));
            fields.AddField(FieldClass.Make("Shape", esriFieldType.esriFieldTypeGeometry, geometryDef));
            List<int> copied = new List<int>();
            for (int i = 0; i < input.Fields.FieldCount; i++)
            {
                IField field = input.Fields.get_Field(i);
                if (field.Type == esriFieldType.esriFieldTypeOID || field.Type == esriFieldType.esriFieldTypeGeometry) continue;
                fields.AddField(field);
                copied.Add(i);
            }
            IFeatureClass fc = ws.CreateFeatureClass(output.Name, fields, null, null, esriFeatureType.esriFTSimple, "Shape", "");

            IFeatureCursor cursor = input.Search(null, false);
            IFeature from;
            while ((from = cursor.NextFeature()) != null)
            {
                IFeature to = fc.CreateFeature();
                to.Shape = from.Shape;
                for (int k = 0; k < copied.Count; k++) to.set_Value(k + 2, from.get_Value(copied[k]));
                to.Store();
            }
        }
    }
}
