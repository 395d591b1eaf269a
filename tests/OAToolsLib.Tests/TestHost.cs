using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataSourcesRaster;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using OAToolsLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OAToolsLib.Tests
{
    /// <summary>
    /// Test helper: the user at the dialogs a job opens, and the data the add-in's user would
    /// have in the map.
    /// </summary>
    internal static class TestHost
    {
        private const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// Runs the job; every message box it shows is recorded and closed; a file dialog picks
        /// fileToPick, or is cancelled when that is null. Returns the messages in order.
        /// </summary>
        public static List<string> Run(Action job, string fileToPick = null)
        {
            List<string> messages = new List<string>();
            Timer timer = new Timer { Interval = 20 };
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    FieldInfo text = form.GetType().GetField("msgbox_text", Hidden);
                    FieldInfo owner = form.GetType().GetField("owner", Hidden);
                    FileDialog dialog = owner == null ? null : owner.GetValue(form) as FileDialog;
                    if (text != null) messages.Add((string)text.GetValue(form));
                    if (dialog != null && fileToPick != null)
                    {
                        ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", Hidden).GetValue(dialog)).Text = fileToPick;
                        typeof(FileDialog).GetMethod("OnClickOpenSaveButton", Hidden).Invoke(dialog, new object[] { null, EventArgs.Empty });
                    }
                    else form.Close();
                }
            };
            timer.Start();
            try { job(); }
            finally { timer.Stop(); timer.Dispose(); }
            return messages;
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "oatools-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Adds a point layer: each row is {x, y, then the fields' values}; the fields are double
        /// unless named in stringFields.
        /// </summary>
        public static IFeatureLayer PointLayer(IMxDocument doc, string folder, string name, string[] fields, params object[][] rows)
        {
            IFeatureClass fc = CSBasicClass.CreatePointShapefile(CSBasicClass.FeatureWorkspace(CSBasicClass.SHPWorkspaceFactory(), folder), name, doc.FocusMap.SpatialReference);
            return Fill(doc, fc, name, fields, rows.Select(r => Tuple.Create((IGeometry)Point((double)r[0], (double)r[1]), r.Skip(2).ToArray())));
        }

        /// <summary>Adds a polyline layer: each line is its vertices {x0, y0, x1, y1, ...}.</summary>
        public static IFeatureLayer LineLayer(IMxDocument doc, string folder, string name, params double[][] lines)
        {
            IFeatureClass fc = CSBasicClass.CreatePolylineShapefile(CSBasicClass.FeatureWorkspace(CSBasicClass.SHPWorkspaceFactory(), folder), name, doc.FocusMap.SpatialReference);
            return Fill(doc, fc, name, new string[0], lines.Select(l => Tuple.Create((IGeometry)Polyline(l), new object[0])));
        }

        private static IFeatureLayer Fill(IMxDocument doc, IFeatureClass fc, string name, string[] fields, IEnumerable<Tuple<IGeometry, object[]>> rows)
        {
            foreach (string field in fields)
                CSBasicClass.AddField(fc, CSBasicClass.CreateField(field.StartsWith("$") ? esriFieldType.esriFieldTypeString : esriFieldType.esriFieldTypeDouble, field.TrimStart('$')));
            foreach (Tuple<IGeometry, object[]> row in rows)
            {
                IFeature feature = fc.CreateFeature();
                feature.Shape = row.Item1;
                for (int i = 0; i < row.Item2.Length; i++) feature.set_Value(fc.FindField(fields[i].TrimStart('$')), row.Item2[i]);
                feature.Store();
            }
            CSBasicClass.AddSHPToArcMap(fc, name, doc);
            return (IFeatureLayer)CSBasicClass.GetLayerByName2(name, doc.FocusMap);
        }

        public static IPoint Point(double x, double y)
        {
            IPoint p = new PointClass();
            p.X = x;
            p.Y = y;
            return p;
        }

        public static IPolyline Polyline(params double[] xy)
        {
            List<double[]> vertices = new List<double[]>();
            for (int i = 0; i < xy.Length; i += 2) vertices.Add(new[] { xy[i], xy[i + 1] });
            return (IPolyline)CSToolsClass.CreatePointColLine(vertices);
        }

        /// <summary>
        /// Writes a DEM of double cells through the raster workspace, lower-left corner at
        /// (left, bottom), and adds it to the map; height(column, row) with row 0 at the top.
        /// </summary>
        public static IRasterLayer Dem(IMxDocument doc, string folder, string name, double left, double bottom, int columns, int rows, double cell, Func<int, int, double> height)
        {
            IRasterWorkspace2 ws = CSBasicClass.RasterWorkspace(CSBasicClass.RasterWorkspaceFactory(), folder);
            IRasterDataset ds = ws.CreateRasterDataset(name, "GRID", Point(left, bottom), columns, rows, cell, cell, 1, rstPixelType.PT_DOUBLE, doc.FocusMap.SpatialReference, true);
            IRaster raster = ds.CreateDefaultRaster();
            IPnt size = new PntClass();
            size.SetCoords(columns, rows);
            IPixelBlock3 block = (IPixelBlock3)raster.CreatePixelBlock(size);
            double[,] cells = (double[,])block.get_PixelData(0);
            for (int c = 0; c < columns; c++)
                for (int r = 0; r < rows; r++) cells[c, r] = height(c, r);
            block.set_PixelData(0, cells);
            IPnt topLeft = new PntClass();
            topLeft.SetCoords(0, 0);
            ((IRasterEdit)raster).Write(topLeft, (IPixelBlock)block);
            IRasterLayer layer = new RasterLayerClass();
            layer.CreateFromDataset(ds);
            doc.FocusMap.AddLayer(layer);
            return layer;
        }

        /// <summary>The features of a class, in OID order.</summary>
        public static List<IFeature> Features(IFeatureClass fc)
        {
            List<IFeature> features = new List<IFeature>();
            IFeatureCursor cursor = fc.Search(null, false);
            IFeature feature;
            while ((feature = cursor.NextFeature()) != null) features.Add(feature);
            return features;
        }

        /// <summary>One field's values over the features of a class, in OID order.</summary>
        public static List<object> Column(IFeatureClass fc, string field)
        {
            int index = fc.FindField(field);
            return Features(fc).Select(f => f.get_Value(index)).ToList();
        }

        public static IFeatureClass FeatureClassOf(IMxDocument doc, string layerName)
        {
            return ((IFeatureLayer)CSBasicClass.GetLayerByName2(layerName, doc.FocusMap)).FeatureClass;
        }
    }
}
