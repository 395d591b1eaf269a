/*
 * Builds a five-point shapefile of plane measurements in a new temporary folder and adds it to a
 * fresh document as layer "planes". It then runs the library's plot tool and spatial-averaging
 * tool on that layer and prints what each produced. Both tools find their input by the layer name
 * and by the field names dipdir and dip given when the shapefile is made, so those strings must
 * stay in step. The plot's output is read back as point graphics of the focus map. The averages
 * are read as features of the layer named "averages".
 */
using System;
using System.Globalization;
using System.IO;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using OAToolsLib;

namespace OAToolsExample
{
    /// <summary>
    /// Does the host's part: a document with a point layer of plane measurements in a temporary
    /// folder. Then runs two jobs as the add-in does and prints what they added.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            // The N format gives 32 hex digits without hyphens, so every run works in a new empty
            // folder and the shapefiles created below never meet files left by an earlier run.
            string folder = Path.Combine(Path.GetTempPath(), "oatools-example-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            IMxDocument doc = new MxDocumentClass();

            // x, y, dip direction, dip
            double[][] planes = { new[] { 0.0, 0, 90, 30 }, new[] { 10.0, 5, 100, 35 }, new[] { 20.0, 0, 80, 25 },
                                  new[] { 200.0, 200, 270, 60 }, new[] { 210.0, 190, 260, 55 } };
            IFeatureWorkspace ws = CSBasicClass.FeatureWorkspace(CSBasicClass.SHPWorkspaceFactory(), folder);
            // The shapefile takes the focus map's spatial reference, so the point coordinates are
            // in the map's own system.
            IFeatureClass fc = CSBasicClass.CreatePointShapefile(ws, "planes", doc.FocusMap.SpatialReference);
            // Both fields must exist before the loop, which looks each one up by name with
            // FindField for every feature it writes.
            CSBasicClass.AddField(fc, CSBasicClass.CreateField(esriFieldType.esriFieldTypeDouble, "dipdir"));
            CSBasicClass.AddField(fc, CSBasicClass.CreateField(esriFieldType.esriFieldTypeDouble, "dip"));
            foreach (double[] p in planes)
            {
                IPoint point = new PointClass();
                point.X = p[0];
                point.Y = p[1];
                IFeature feature = fc.CreateFeature();
                feature.Shape = point;
                feature.set_Value(fc.FindField("dipdir"), p[2]);
                feature.set_Value(fc.FindField("dip"), p[3]);
                // Store commits the shape and both values; a feature that is created but not
                // stored would not be among those the tools read.
                feature.Store();
            }
            // The tools below reach the data only through this layer name in the document, not
            // through fc.
            CSBasicClass.AddSHPToArcMap(fc, "planes", doc);

            // Reads layer "planes" with its dipdir and dip fields and writes its output under the
            // name "poles" in the same folder.
            OAToolsClass.PlotTool(0, doc, "normals", "planes", folder, "poles", "", "", "dipdir", "dip", 0, 0);
            Console.WriteLine("Poles on the equal-area net (centre 200, 200; radius 200):");
            // Graphics come back in the order they were added. Each one is cast to IPoint, so any
            // element with another geometry would throw InvalidCastException.
            foreach (IElement element in ((MapClass)doc.FocusMap).Elements)
            {
                IPoint p = (IPoint)element.Geometry;
                Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "  x = {0:F1}, y = {1:F1}", p.X, p.Y));
            }

            // Uses the same layer and fields; 50 and 40 are the grid step and radius named in the
            // next message, and the result goes into the folder and into the document under the
            // name looked up below.
            OAToolsClass.SpatialAveragingTool2(doc, "planes", "dipdir", "dip", 50, 40, folder, "averages", "averages");
            Console.WriteLine("Averaged planes (grid step 50, radius 40):");
            IFeatureClass averages = ((IFeatureLayer)CSBasicClass.GetLayerByName2("averages", doc.FocusMap)).FeatureClass;
            // A null filter returns every feature, and the loop stops when NextFeature gives null.
            IFeatureCursor cursor = averages.Search(null, false);
            IFeature row;
            while ((row = cursor.NextFeature()) != null)
            {
                Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "  x = {0}, y = {1}: dip direction {2}, dip {3}",
                    row.get_Value(averages.FindField("x")), row.get_Value(averages.FindField("y")),
                    row.get_Value(averages.FindField("dipdir")), row.get_Value(averages.FindField("dip"))));
            }
        }
    }
}
