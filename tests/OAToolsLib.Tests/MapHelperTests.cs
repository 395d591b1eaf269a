/*
 * Exercises CSBasicClass's layer lookups, workspace and table openers, shapefile creators,
 * XY-event and export output, and its bearing, point-on-line, focus-map and editor helpers, each
 * test on a new document and folder. Calls that should be refused run inside TestHost.Run, which
 * returns the messages they raise. Each refusal is then checked by its exact message list, a null
 * result and an unchanged folder or layer count. Results captured inside Run start as non-null
 * values, so a null afterwards proves that the call returned it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using Xunit;

namespace OAToolsLib.Tests
{
    /// <summary>CSBasicClass's calls that the add-in's forms use, on a stand-in document.</summary>
    public class MapHelperTests
    {
        /// <summary>
        /// Column names for the {x, y, value} rows of Rows(), in the same order: x and y become the
        /// point coordinates and dip the attribute.
        /// </summary>
        private static readonly string[] XYDip = { "x", "y", "dip" };

        /// <summary>
        /// Lists layer names in the enumerator's order, which the lookup test compares with the
        /// map's top-down index order.
        /// </summary>
        private static List<string> Names(IEnumLayer layers)
        {
            List<string> names = new List<string>();
            ILayer layer;
            // Reset first, so an enumerator that was already advanced still yields from its first
            // layer; the loop ends when Next returns null.
            layers.Reset();
            while ((layer = layers.Next()) != null) names.Add(layer.Name);
            return names;
        }

        // Each feature as {x, y, value of field}.
        private static List<double[]> XYOf(IFeatureClass fc, string field)
        {
            return TestHost.Features(fc).Select(f => new[] { ((IPoint)f.Shape).X, ((IPoint)f.Shape).Y, Convert.ToDouble(f.get_Value(fc.FindField(field))) }).ToList();
        }

        /// <summary>
        /// Built anew on each call, so no job can alter rows that another call uses: (1, 2) with
        /// dip 30 and (3, 4) with dip 40.
        /// </summary>
        private static List<object[]> Rows() { return new List<object[]> { new object[] { 1.0, 2.0, 30.0 }, new object[] { 3.0, 4.0, 40.0 } }; }

        [Fact]
        public void FindingLayers_ByNameTopIndexAndKind()
        {
            IMxDocument doc = new MxDocumentClass();
            string folder = TestHost.NewFolder();
            IFeatureLayer a = TestHost.PointLayer(doc, folder, "a", new string[0]);
            // Created with no coordinates, an empty line layer; only its kind matters to the
            // lookups.
            IFeatureLayer b = TestHost.LineLayer(doc, folder, "b");
            // A one-cell raster of 0; only its being a raster layer matters here.
            IRasterLayer dem = TestHost.Dem(doc, folder, "dem", 0, 0, 1, 1, 1, (c, r) => 0);
            IMap map = doc.FocusMap;
            // Each new layer goes on top: dem 0, b 1, a 2. The stand-in has no group layers, so
            // GetLayerByName2's walk into groups is only its recursive get_Layers call.
            Assert.Same(b, CSBasicClass.GetLayerByName2("b", map));
            Assert.Same(dem, CSBasicClass.GetLayerByName2("dem", map));
            // Names are matched case-sensitively: "B" finds nothing though "b" is in the map.
            Assert.Null(CSBasicClass.GetLayerByName2("B", map));
            // GetLayerByName returns the top-down index; an unknown name, a null map and a null
            // name each give -1.
            Assert.Equal(new[] { 2, 1, 0, -1, -1, -1 }, new[] {
                CSBasicClass.GetLayerByName("a", map), CSBasicClass.GetLayerByName("b", map), CSBasicClass.GetLayerByName("dem", map),
                CSBasicClass.GetLayerByName("c", map), CSBasicClass.GetLayerByName("a", null), CSBasicClass.GetLayerByName(null, map) });
            // GetVectorLayers keeps only the feature layers, in index order: b (1) before a (2),
            // with dem left out.
            Assert.Equal(new[] { "b", "a" }, Names(CSBasicClass.GetVectorLayers(map)));
            Assert.Equal(new[] { "dem" }, Names(CSBasicClass.GetRasterLayers(map)));
            // Each kind test is checked both ways, so neither passes by always answering true.
            Assert.True(CSBasicClass.IsFeatureLayer(a) && !CSBasicClass.IsFeatureLayer(dem));
            Assert.True(CSBasicClass.IsRasterLayer(dem) && !CSBasicClass.IsRasterLayer(b));
        }

        [Fact]
        public void MissingFolder_MessageAndNullFromEachOpener()
        {
            string folder = TestHost.NewFolder();
            string missing = Path.Combine(folder, "nope");
            // Non-null start values, so the null check below proves each opener returned null
            // rather than being skipped.
            object fc = 1, fws = 1, rws = 1, table = 1;
            // All four run under one Run, so their messages come back in call order.
            List<string> messages = TestHost.Run(() =>
            {
                fc = CSBasicClass.FeatureClass(missing, "a");
                fws = CSBasicClass.FeatureWorkspace(CSBasicClass.SHPWorkspaceFactory(), missing);
                rws = CSBasicClass.RasterWorkspace(CSBasicClass.RasterWorkspaceFactory(), missing);
                table = CSBasicClass.GetTableFromFolder(missing, "t");
            });
            // The first three openers share one message; GetTableFromFolder has its own shorter
            // text.
            Assert.Equal(new[] { "Specified workspace doesn't exist.", "Specified workspace doesn't exist.", "Specified workspace doesn't exist.", "Workspace doesn't exist." }, messages);
            Assert.True(fc == null && fws == null && rws == null && table == null);
            // No opener creates the folder it was given.
            Assert.False(Directory.Exists(missing));

            // An existing folder: FeatureClass opens the shapefile made there.
            IMxDocument doc = new MxDocumentClass();
            IFeatureLayer a = TestHost.PointLayer(doc, folder, "a", new string[0]);
            // The same object, not merely an equal one: opening by folder and name reaches the
            // class the layer already holds.
            Assert.Same(a.FeatureClass, CSBasicClass.FeatureClass(folder, "a"));
        }

        [Fact]
        public void CreateShapefiles_ShapeTypeAndRefusals()
        {
            string folder = TestHost.NewFolder();
            // One shapefile workspace serves all four creators; the folder exists because
            // NewFolder made it.
            IFeatureWorkspace ws = CSBasicClass.FeatureWorkspace(CSBasicClass.SHPWorkspaceFactory(), folder);
            ISpatialReference sr = new MxDocumentClass().FocusMap.SpatialReference;
            // makers and types are paired by index: point, polyline, multipoint, polygon.
            Func<IFeatureWorkspace, string, ISpatialReference, IFeatureClass>[] makers = {
                CSBasicClass.CreatePointShapefile, CSBasicClass.CreatePolylineShapefile, CSBasicClass.CreateMultiPointShapefile, CSBasicClass.CreatePolygonShapefile };
            esriGeometryType[] types = { esriGeometryType.esriGeometryPoint, esriGeometryType.esriGeometryPolyline, esriGeometryType.esriGeometryMultipoint, esriGeometryType.esriGeometryPolygon };
            for (int i = 0; i < 4; i++)
            {
                IFeatureClass fc = makers[i](ws, "s" + i, sr);
                Assert.Equal(types[i], fc.ShapeType);
                // A new class carries only FID and Shape, so every attribute field must be added
                // afterwards.
                Assert.Equal(new[] { "FID", "Shape" }, Enumerable.Range(0, fc.Fields.FieldCount).Select(k => fc.Fields.get_Field(k).Name));
                // Seeded with the real class so that the null check proves each refused call
                // returned null.
                IFeatureClass empty = fc, noSr = fc, again = fc;
                List<string> messages = TestHost.Run(() =>
                {
                    // An empty name and a null spatial reference are refused with no message; only
                    // the repeated name two calls later raises one, as the message list shows.
                    empty = makers[i](ws, "", sr);
                    noSr = makers[i](ws, "n" + i, null);
                    again = makers[i](ws, "s" + i, sr);
                });
                Assert.Equal(new[] { "'s" + i + "' already exists in the given file path." }, messages);
                Assert.True(empty == null && noSr == null && again == null);
                // The refused duplicate leaves the first class in place and still reachable by
                // folder and name.
                Assert.Same(fc, CSBasicClass.FeatureClass(folder, "s" + i));
            }
            // Only the four made files, none for the refused calls.
            Assert.Equal(new[] { "s0.shp", "s1.shp", "s2.shp", "s3.shp" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n));
        }

        [Fact]
        public void EventXY_RefusesATableNotLoadedInTheMap()
        {
            IMxDocument doc = new MxDocumentClass();
            // Writes t as a text table in a new folder but never adds it to the map, and EventXY
            // looks for its table in the map.
            CSFunctions.WriteTxt3(Rows(), TestHost.NewFolder(), "t", XYDip, false, false);
            IFeatureLayer byName = null;
            Assert.Equal(new[] { "Cannot create table from specified table. Table wasn't found in Table of Content." },
                TestHost.Run(() => byName = CSBasicClass.EventXY(doc, "t", "x", "y")));
            Assert.Null(byName);
        }

        [Fact]
        public void ExportOutput_EventAddsTheEventLayer_ExportAddsTheShapefileLayer()
        {
            IMxDocument doc = new MxDocumentClass();
            string folder = TestHost.NewFolder();
            // Rows() as doubles: the {x, y, dip} that each output feature should carry.
            double[][] expected = { new[] { 1.0, 2.0, 30.0 }, new[] { 3.0, 4.0, 40.0 } };

            // In "event" mode the rows go to ev.txt, and the returned layer, placed on top at
            // index 0, is built over that text without a shapefile.
            IFeatureLayer ev = CSBasicClass.ExportOutput(doc, XYDip, Rows(), folder, "ev", "event");
            Assert.Same(ev, doc.FocusMap.get_Layer(0));
            Assert.Equal(expected, XYOf(ev.FeatureClass, "dip"));
            Assert.True(File.Exists(Path.Combine(folder, "ev.txt")));
            Assert.False(File.Exists(Path.Combine(folder, "ev.shp")));

            // Export: only the shapefile layer "ex" is added (2 layers now), holding the rows.
            IFeatureLayer ex = CSBasicClass.ExportOutput(doc, XYDip, Rows(), folder, "ex", "export");
            Assert.Equal(2, doc.FocusMap.LayerCount);
            Assert.Same(ex, doc.FocusMap.get_Layer(0));
            Assert.Equal("ex", ex.Name);
            // The layer's class is the very ex.shp that opening the folder returns.
            Assert.Same(CSBasicClass.FeatureClass(folder, "ex"), ex.FeatureClass);
            Assert.Equal(expected, XYOf(ex.FeatureClass, "dip"));
        }

        [Fact]
        public void ExportOutput_RefusesAnExistingFileAMissingFolderOrAnotherMode()
        {
            IMxDocument doc = new MxDocumentClass();
            string folder = TestHost.NewFolder();
            // A header-only old.txt whose name must be refused and whose text must stay as
            // written.
            File.WriteAllText(Path.Combine(folder, "old.txt"), "x,y,dip\n");
            // An existing sh.shp for the "export" call to collide with.
            IFeatureLayer a = TestHost.PointLayer(doc, folder, "sh", new string[0]);
            // Seeded with a real layer so that the null check proves each call returned null.
            IFeatureLayer txt = a, shp = a, missing = a, other = a;

            List<string> messages = TestHost.Run(() =>
            {
                txt = CSBasicClass.ExportOutput(doc, XYDip, Rows(), folder, "old", "event");
                shp = CSBasicClass.ExportOutput(doc, XYDip, Rows(), folder, "sh", "export");
                missing = CSBasicClass.ExportOutput(doc, XYDip, Rows(), Path.Combine(folder, "nope"), "m", "event");
                // The mode is matched case-sensitively: "Event" is refused with no message, since
                // four calls give only three messages.
                other = CSBasicClass.ExportOutput(doc, XYDip, Rows(), folder, "o", "Event");
            });
            Assert.Equal(new[] { "File " + Path.Combine(folder, "old.txt") + " already exists.",
                "File already exists. Cannot create file in given workspace.", "Workspace doesn't exist." }, messages);
            Assert.True(txt == null && shp == null && missing == null && other == null);
            // Only the layer made before; old.txt untouched; nothing written for "o".
            Assert.Equal(1, doc.FocusMap.LayerCount);
            Assert.Equal("x,y,dip\n", File.ReadAllText(Path.Combine(folder, "old.txt")));
            Assert.False(File.Exists(Path.Combine(folder, "o.txt")));
            // The refused export added no rows to the existing sh.shp.
            Assert.Empty(TestHost.Features(a.FeatureClass));
        }

        [Fact]
        public void GetBearing_FoldsEachQuadrantAndRefusesOutsideTheCircle()
        {
            // NE as is; SE 180 - a; SW a - 180; NW 360 - a; outside 0..360: -1.
            double[] azimuths = { 0, 45, 90, 135, 180, 200, 270, 300, 360, -1, 361 };
            // Worked: 135 -> 180 - 135 = 45, 200 -> 200 - 180 = 20, 300 -> 360 - 300 = 60, and 360
            // folds to 0 like 0.
            double[] bearings = { 0, 45, 90, 45, 0, 20, 90, 60, 0, -1, -1 };
            Assert.Equal(bearings, azimuths.Select(CSBasicClass.GetBearing));
        }

        [Fact]
        public void PointOnLine_OnOffAndWithinTheTolerance()
        {
            IPoint a = TestHost.Point(0, 0), b = TestHost.Point(10, 0);
            // On the segment AP + BP equals AB exactly (5 + 5 = 10), so even a tolerance of 0
            // accepts the point.
            Assert.True(CSBasicClass.PointOnLine(a, b, TestHost.Point(5, 0), 0));
            // Beyond B: AP + BP = 12 + 2 = 14 against 10.
            Assert.False(CSBasicClass.PointOnLine(a, b, TestHost.Point(12, 0), 1));
            // (5, 1): AP = BP = sqrt(26) -> 5.099, gap 0.198.
            Assert.False(CSBasicClass.PointOnLine(a, b, TestHost.Point(5, 1), 0.1));
            // The same point passes at 0.2: its excess of AP + BP over AB, 0.198, is measured
            // against the tolerance.
            Assert.True(CSBasicClass.PointOnLine(a, b, TestHost.Point(5, 1), 0.2));
        }

        [Fact]
        public void FocusMap_WithThePageLayoutActiveOnlyTheFocusChanges()
        {
            IMxDocument doc = new MxDocumentClass();
            // CreateNewMap adds a second map named Second to the document and returns it.
            IMap second = CSBasicClass.CreateNewMap(doc, "Second");
            // The page layout is made the active view first, the case in which FocusMap must leave
            // the view alone.
            doc.ActiveView = (IActiveView)doc.PageLayout;
            CSBasicClass.FocusMap(doc, second, doc.ActiveView);
            Assert.Same(doc.PageLayout, doc.ActiveView);
            Assert.Same(second, doc.FocusMap);
        }

        [Fact]
        public void Editor_NullAppIsRefused()
        {
            // Seeded with a live editor so that the null check proves Editor returned null.
            IEditor none = new EditorClass();
            // A null application yields the message "app is null" and no editor.
            Assert.Equal(new[] { "app is null" }, TestHost.Run(() => none = CSBasicClass.Editor(new MxDocumentClass(), null)));
            Assert.Null(none);
        }
    }
}
