using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataSourcesRaster;
using ESRI.ArcGIS.Editor;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using Xunit;

namespace OAToolsLib.Tests
{
    /// <summary>CSBasicClass's calls that the add-in's forms use, on a stand-in document.</summary>
    public class MapHelperTests
    {
        private static readonly string[] XYDip = { "x", "y", "dip" };

        private static List<string> Names(IEnumLayer layers)
        {
            List<string> names = new List<string>();
            ILayer layer;
            layers.Reset();
            while ((layer = layers.Next()) != null) names.Add(layer.Name);
            return names;
        }

        // Each feature as {x, y, value of field}.
        private static List<double[]> XYOf(IFeatureClass fc, string field)
        {
            return TestHost.Features(fc).Select(f => new[] { ((IPoint)f.Shape).X, ((IPoint)f.Shape).Y, Convert.ToDouble(f.get_Value(fc.FindField(field))) }).ToList();
        }

        private static List<object[]> Rows() { return new List<object[]> { new object[] { 1.0, 2.0, 30.0 }, new object[] { 3.0, 4.0, 40.0 } }; }

        [Fact]
        public void FindingLayers_ByNameTopIndexAndKind()
        {
            IMxDocument doc = new MxDocumentClass();
            string folder = TestHost.NewFolder();
            IFeatureLayer a = TestHost.PointLayer(doc, folder, "a", new string[0]);
            IFeatureLayer b = TestHost.LineLayer(doc, folder, "b");
            IRasterLayer dem = TestHost.Dem(doc, folder, "dem", 0, 0, 1, 1, 1, (c, r) => 0);
            IMap map = doc.FocusMap;
            // Each new layer goes on top: dem 0, b 1, a 2. The stand-in has no group layers, so
            // GetLayerByName2's walk into groups is only its recursive get_Layers call.
            Assert.Same(b, CSBasicClass.GetLayerByName2("b", map));
            Assert.Same(dem, CSBasicClass.GetLayerByName2("dem", map));
            Assert.Null(CSBasicClass.GetLayerByName2("B", map));
            Assert.Equal(new[] { 2, 1, 0, -1, -1, -1 }, new[] {
                CSBasicClass.GetLayerByName("a", map), CSBasicClass.GetLayerByName("b", map), CSBasicClass.GetLayerByName("dem", map),
                CSBasicClass.GetLayerByName("c", map), CSBasicClass.GetLayerByName("a", null), CSBasicClass.GetLayerByName(null, map) });
            Assert.Equal(new[] { "b", "a" }, Names(CSBasicClass.GetVectorLayers(map)));
            Assert.Equal(new[] { "dem" }, Names(CSBasicClass.GetRasterLayers(map)));
            Assert.True(CSBasicClass.IsFeatureLayer(a) && !CSBasicClass.IsFeatureLayer(dem));
            Assert.True(CSBasicClass.IsRasterLayer(dem) && !CSBasicClass.IsRasterLayer(b));
        }

        [Fact]
        public void LayerSource_FolderAndDatasetNameOfTheLayersClass()
        {
            IMxDocument doc = new MxDocumentClass();
            string folder = TestHost.NewFolder();
            IFeatureClass fc = CSBasicClass.CreatePointShapefile(CSBasicClass.FeatureWorkspace(CSBasicClass.SHPWorkspaceFactory(), folder), "src", doc.FocusMap.SpatialReference);
            CSBasicClass.AddSHPToArcMap(fc, "shown", doc);
            ILayer shown = CSBasicClass.GetLayerByName2("shown", doc.FocusMap);
            IRasterLayer dem = TestHost.Dem(doc, folder, "dem", 0, 0, 1, 1, 1, (c, r) => 0);

            // The layer is named "shown"; its data is src.shp in the folder.
            Assert.Equal(folder, CSBasicClass.GetLayerSource(shown));
            Assert.Equal("src", CSBasicClass.GetLayerSourceName(shown));
            Assert.Equal(folder, CSBasicClass.GetPathForALayer(shown));
            // A raster layer is not a dataset; nor is a missing layer.
            Assert.Null(CSBasicClass.GetPathForALayer(dem));
            Assert.Null(CSBasicClass.GetPathForALayer(null));
        }

        [Fact]
        public void Selection_CountFirstFeatureAndEnvelope()
        {
            IMxDocument doc = new MxDocumentClass();
            IFeatureLayer pts = TestHost.PointLayer(doc, TestHost.NewFolder(), "pts", new string[0],
                new object[] { 0.0, 0.0 }, new object[] { 4.0, 1.0 }, new object[] { 2.0, 5.0 });
            IFeatureSelection sel = (IFeatureSelection)pts;
            Assert.Equal(0, CSBasicClass.SelFeatCount(CSBasicClass.GetSelSet(pts)));
            Assert.Null(CSBasicClass.GetSelectedFeature(CSBasicClass.GetSelSet(pts)));

            sel.Add(pts.FeatureClass.GetFeature(2));
            sel.Add(pts.FeatureClass.GetFeature(1));
            ISelectionSet set = CSBasicClass.GetSelSet(pts);
            Assert.Equal(2, CSBasicClass.SelFeatCount(set));
            // The first of the set (OID order) is feature 1 at (4, 1).
            Assert.Equal(1, CSBasicClass.GetSelectedFeature(set).OID);
            // Selected points (4, 1) and (2, 5): x 2..4, y 1..5; (0, 0) is left out.
            IEnvelope env = CSBasicClass.GetEnvelopeFromSelSet(set);
            Assert.Equal(new[] { 2.0, 1.0, 4.0, 5.0 }, new[] { env.XMin, env.YMin, env.XMax, env.YMax });
        }

        [Fact]
        public void ReadSelectionOrAll_TheSelectionOrEveryFeatureLeavingTheLayerUnselected()
        {
            IMxDocument doc = new MxDocumentClass();
            IFeatureLayer pts = TestHost.PointLayer(doc, TestHost.NewFolder(), "pts", new string[0],
                new object[] { 0.0, 0.0 }, new object[] { 4.0, 1.0 }, new object[] { 2.0, 5.0 });

            // Nothing selected: all three features, and the layer's own selection stays empty.
            Assert.Equal(3, CSBasicClass.SelFeatCount(CSBasicClass.ReadSelectionOrAll(pts)));
            Assert.Equal(0, CSBasicClass.SelFeatCount(CSBasicClass.GetSelSet(pts)));

            ((IFeatureSelection)pts).Add(pts.FeatureClass.GetFeature(2));
            ISelectionSet set = CSBasicClass.ReadSelectionOrAll(pts);
            Assert.Equal(1, CSBasicClass.SelFeatCount(set));
            Assert.Equal(2, CSBasicClass.GetSelectedFeature(set).OID);
            Assert.Equal(1, CSBasicClass.SelFeatCount(CSBasicClass.GetSelSet(pts)));
        }

        [Fact]
        public void MissingFolder_MessageAndNullFromEachOpener()
        {
            string folder = TestHost.NewFolder();
            string missing = Path.Combine(folder, "nope");
            object fc = 1, fws = 1, rws = 1, table = 1;
            List<string> messages = TestHost.Run(() =>
            {
                fc = CSBasicClass.FeatureClass(missing, "a");
                fws = CSBasicClass.FeatureWorkspace(CSBasicClass.SHPWorkspaceFactory(), missing);
                rws = CSBasicClass.RasterWorkspace(CSBasicClass.RasterWorkspaceFactory(), missing);
                table = CSBasicClass.GetTableFromFolder(missing, "t");
            });
            Assert.Equal(new[] { "Specified workspace doesn't exist.", "Specified workspace doesn't exist.", "Specified workspace doesn't exist.", "Workspace doesn't exist." }, messages);
            Assert.True(fc == null && fws == null && rws == null && table == null);
            Assert.False(Directory.Exists(missing));

            // An existing folder: FeatureClass opens the shapefile made there.
            IMxDocument doc = new MxDocumentClass();
            IFeatureLayer a = TestHost.PointLayer(doc, folder, "a", new string[0]);
            Assert.Same(a.FeatureClass, CSBasicClass.FeatureClass(folder, "a"));
        }

        [Fact]
        public void CreateShapefiles_ShapeTypeAndRefusals()
        {
            string folder = TestHost.NewFolder();
            IFeatureWorkspace ws = CSBasicClass.FeatureWorkspace(CSBasicClass.SHPWorkspaceFactory(), folder);
            ISpatialReference sr = new MxDocumentClass().FocusMap.SpatialReference;
            Func<IFeatureWorkspace, string, ISpatialReference, IFeatureClass>[] makers = {
                CSBasicClass.CreatePointShapefile, CSBasicClass.CreatePolylineShapefile, CSBasicClass.CreateMultiPointShapefile, CSBasicClass.CreatePolygonShapefile };
            esriGeometryType[] types = { esriGeometryType.esriGeometryPoint, esriGeometryType.esriGeometryPolyline, esriGeometryType.esriGeometryMultipoint, esriGeometryType.esriGeometryPolygon };
            for (int i = 0; i < 4; i++)
            {
                IFeatureClass fc = makers[i](ws, "s" + i, sr);
                Assert.Equal(types[i], fc.ShapeType);
                Assert.Equal(new[] { "FID", "Shape" }, Enumerable.Range(0, fc.Fields.FieldCount).Select(k => fc.Fields.get_Field(k).Name));
                IFeatureClass empty = fc, noSr = fc, again = fc;
                List<string> messages = TestHost.Run(() =>
                {
                    empty = makers[i](ws, "", sr);
                    noSr = makers[i](ws, "n" + i, null);
                    again = makers[i](ws, "s" + i, sr);
                });
                Assert.Equal(new[] { "'s" + i + "' already exists in the given file path." }, messages);
                Assert.True(empty == null && noSr == null && again == null);
                Assert.Same(fc, CSBasicClass.FeatureClass(folder, "s" + i));
            }
            // Only the four made files, none for the refused calls.
            Assert.Equal(new[] { "s0.shp", "s1.shp", "s2.shp", "s3.shp" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n));
        }

        [Fact]
        public void Fields_AddFieldOnceAndCursorOverEveryFeature()
        {
            IMxDocument doc = new MxDocumentClass();
            IFeatureLayer pts = TestHost.PointLayer(doc, TestHost.NewFolder(), "pts", new string[0], new object[] { 0.0, 0.0 }, new object[] { 1.0, 1.0 });
            IFeatureClass fc = pts.FeatureClass;
            CSBasicClass.AddField(fc, CSBasicClass.CreateField(esriFieldType.esriFieldTypeDouble, "dip"));
            CSBasicClass.AddField(fc, CSBasicClass.CreateField(esriFieldType.esriFieldTypeString, "dip"));
            // FID, Shape, dip: the second "dip" was not added and the first keeps its type.
            Assert.Equal(3, fc.Fields.FieldCount);
            Assert.Equal(esriFieldType.esriFieldTypeDouble, fc.Fields.get_Field(fc.FindField("dip")).Type);

            IQueryFilter filter = CSBasicClass.QueryFilter("dip > 0", "ORDER BY dip");
            Assert.Equal("dip > 0", filter.WhereClause);
            Assert.Equal("ORDER BY dip", ((IQueryFilterDefinition)filter).PostfixClause);
            IFeatureCursor cursor = CSBasicClass.FeatureCursor(fc, null, false);
            Assert.Equal(0, cursor.NextFeature().OID);
            Assert.Equal(1, cursor.NextFeature().OID);
            Assert.Null(cursor.NextFeature());
        }

        [Fact]
        public void TableAndEventXY_ByNameInTheMapAndByTable()
        {
            IMxDocument doc = new MxDocumentClass();
            string folder = TestHost.NewFolder();
            CSFunctions.WriteTxt3(Rows(), folder, "t", XYDip, false, false);
            ITable table = CSBasicClass.GetTableFromFolder(folder, "t");
            Assert.Equal("t.txt", ((IDataset)table).Name);

            // Not loaded in the map yet: refused by name.
            IFeatureLayer byName = null, nullTable = null;
            Assert.Equal(new[] { "Cannot create table from specified table. Table wasn't found in Table of Content." },
                TestHost.Run(() => byName = CSBasicClass.EventXY(doc, "t", "x", "y")));
            Assert.Null(byName);
            Assert.Equal(new[] { "Table is null" }, TestHost.Run(() => nullTable = CSBasicClass.EventXY(doc, (ITable)null, "x", "y")));
            Assert.Null(nullTable);

            CSBasicClass.AddTable(doc.FocusMap, table);
            IStandaloneTableCollection tables = (IStandaloneTableCollection)doc.FocusMap;
            Assert.Equal(1, tables.StandaloneTableCount);
            Assert.Same(table, tables.get_StandaloneTable(0).Table);

            byName = CSBasicClass.EventXY(doc, "t", "x", "y");
            IFeatureLayer byTable = CSBasicClass.EventXY(doc, table, "x", "y");
            Assert.Equal("t_Events", byName.Name);
            Assert.Equal("t.txt_Events", byTable.Name);
            // One point per row at (x, y), carrying dip; neither layer is added to the map.
            double[][] expected = { new[] { 1.0, 2.0, 30.0 }, new[] { 3.0, 4.0, 40.0 } };
            Assert.Equal(expected, XYOf(byName.FeatureClass, "dip"));
            Assert.Equal(expected, XYOf(byTable.FeatureClass, "dip"));
            Assert.Equal(0, doc.FocusMap.LayerCount);
        }

        [Fact]
        public void ExportOutput_EventAddsTheEventLayer_ExportAddsTheShapefileLayer()
        {
            IMxDocument doc = new MxDocumentClass();
            string folder = TestHost.NewFolder();
            double[][] expected = { new[] { 1.0, 2.0, 30.0 }, new[] { 3.0, 4.0, 40.0 } };

            IFeatureLayer ev = CSBasicClass.ExportOutput(doc, XYDip, Rows(), folder, "ev", "event");
            Assert.Same(ev, doc.FocusMap.get_Layer(0));
            Assert.Equal("XY Event Source", ev.DataSourceType);
            Assert.Equal(expected, XYOf(ev.FeatureClass, "dip"));
            Assert.True(File.Exists(Path.Combine(folder, "ev.txt")));
            Assert.False(File.Exists(Path.Combine(folder, "ev.shp")));

            // Export: only the shapefile layer "ex" is added (2 layers now), holding the rows.
            IFeatureLayer ex = CSBasicClass.ExportOutput(doc, XYDip, Rows(), folder, "ex", "export");
            Assert.Equal(2, doc.FocusMap.LayerCount);
            Assert.Same(ex, doc.FocusMap.get_Layer(0));
            Assert.Equal("ex", ex.Name);
            Assert.Same(CSBasicClass.FeatureClass(folder, "ex"), ex.FeatureClass);
            Assert.Equal(expected, XYOf(ex.FeatureClass, "dip"));
        }

        [Fact]
        public void ExportOutput_RefusesAnExistingFileAMissingFolderOrAnotherMode()
        {
            IMxDocument doc = new MxDocumentClass();
            string folder = TestHost.NewFolder();
            File.WriteAllText(Path.Combine(folder, "old.txt"), "x,y,dip\n");
            IFeatureLayer a = TestHost.PointLayer(doc, folder, "sh", new string[0]);
            IFeatureLayer txt = a, shp = a, missing = a, other = a;

            List<string> messages = TestHost.Run(() =>
            {
                txt = CSBasicClass.ExportOutput(doc, XYDip, Rows(), folder, "old", "event");
                shp = CSBasicClass.ExportOutput(doc, XYDip, Rows(), folder, "sh", "export");
                missing = CSBasicClass.ExportOutput(doc, XYDip, Rows(), Path.Combine(folder, "nope"), "m", "event");
                other = CSBasicClass.ExportOutput(doc, XYDip, Rows(), folder, "o", "Event");
            });
            Assert.Equal(new[] { "File " + Path.Combine(folder, "old.txt") + " already exists.",
                "File already exists. Cannot create file in given workspace.", "Workspace doesn't exist." }, messages);
            Assert.True(txt == null && shp == null && missing == null && other == null);
            // Only the layer made before; old.txt untouched; nothing written for "o".
            Assert.Equal(1, doc.FocusMap.LayerCount);
            Assert.Equal("x,y,dip\n", File.ReadAllText(Path.Combine(folder, "old.txt")));
            Assert.False(File.Exists(Path.Combine(folder, "o.txt")));
            Assert.Empty(TestHost.Features(a.FeatureClass));
        }

        [Fact]
        public void ExportLayer_CopiesTheFeaturesIntoANewShapefile()
        {
            IMxDocument doc = new MxDocumentClass();
            string folder = TestHost.NewFolder();
            IFeatureLayer pts = TestHost.PointLayer(doc, folder, "pts", new[] { "dip" }, new object[] { 1.0, 2.0, 30.0 }, new object[] { 3.0, 4.0, 40.0 });
            Assert.True(CSBasicClass.ExportLayer(0, pts, folder, "copy"));
            IFeatureClass copy = CSBasicClass.FeatureClass(folder, "copy");
            Assert.Equal(esriGeometryType.esriGeometryPoint, copy.ShapeType);
            Assert.Equal(new[] { new[] { 1.0, 2.0, 30.0 }, new[] { 3.0, 4.0, 40.0 } }, XYOf(copy, "dip"));
            Assert.Equal(1, doc.FocusMap.LayerCount);

            bool result = true;
            Assert.Equal(new[] { "Workspace doesn't exist." }, TestHost.Run(() => result = CSBasicClass.ExportLayer(0, pts, Path.Combine(folder, "nope"), "c2")));
            Assert.False(result);
        }

        [Fact]
        public void Raster_RowColumnAndPixelValues()
        {
            IMxDocument doc = new MxDocumentClass();
            // 3 columns x 2 rows of 10, lower left (100, 200), so top 220; cell value 10 * row + column.
            IRaster2 raster = (IRaster2)TestHost.Dem(doc, TestHost.NewFolder(), "dem", 100, 200, 3, 2, 10, (c, r) => 10 * r + c).Raster;
            // (125, 205): column (125 - 100) / 10 -> 2, row (220 - 205) / 10 -> 1; given as {row, column}.
            Assert.Equal(new[] { 1, 2 }, CSBasicClass.GetRowColumn(raster, 125, 205));
            Assert.Equal(12.0, CSBasicClass.GetPixelValue(raster, 125, 205));
            // (105, 215): column 0, row 0.
            Assert.Equal(0.0, CSBasicClass.GetPixelValue(raster, 105, 215));
            Assert.Equal(12.0, CSBasicClass.GetPixelValue2(raster, 2, 1));
            Assert.Equal(1.0, CSBasicClass.GetPixelValue2(raster, 1, 0));
        }

        [Fact]
        public void Azimuth_RadiansClockwiseFromNorthInTheDirectionOfTravel()
        {
            // (0,0) to (1,1) is north-east, pi/4; back is south-west, 5 pi/4.
            Assert.Equal(Math.PI / 4, CSBasicClass.Get_Azimuth(new LineClass { FromPoint = TestHost.Point(0, 0), ToPoint = TestHost.Point(1, 1) }), 9);
            Assert.Equal(5 * Math.PI / 4, CSBasicClass.Get_Azimuth(new LineClass { FromPoint = TestHost.Point(1, 1), ToPoint = TestHost.Point(0, 0) }), 9);
            // Due west is 3 pi/2, due south pi.
            Assert.Equal(3 * Math.PI / 2, CSBasicClass.Get_Azimuth(TestHost.Point(0, 0), TestHost.Point(-2, 0)), 9);
            Assert.Equal(Math.PI, CSBasicClass.Get_Azimuth(TestHost.Point(5, 5), TestHost.Point(5, 1)), 9);
        }

        [Fact]
        public void GetBearing_FoldsEachQuadrantAndRefusesOutsideTheCircle()
        {
            // NE as is; SE 180 - a; SW a - 180; NW 360 - a; outside 0..360: -1.
            double[] azimuths = { 0, 45, 90, 135, 180, 200, 270, 300, 360, -1, 361 };
            double[] bearings = { 0, 45, 90, 45, 0, 20, 90, 60, 0, -1, -1 };
            Assert.Equal(bearings, azimuths.Select(CSBasicClass.GetBearing));
        }

        [Fact]
        public void PointOnLine_OnOffAndWithinTheTolerance()
        {
            IPoint a = TestHost.Point(0, 0), b = TestHost.Point(10, 0);
            Assert.True(CSBasicClass.PointOnLine(a, b, TestHost.Point(5, 0), 0));
            // Beyond B: AP + BP = 12 + 2 = 14 against 10.
            Assert.False(CSBasicClass.PointOnLine(a, b, TestHost.Point(12, 0), 1));
            // (5, 1): AP = BP = sqrt(26) -> 5.099, gap 0.198.
            Assert.False(CSBasicClass.PointOnLine(a, b, TestHost.Point(5, 1), 0.1));
            Assert.True(CSBasicClass.PointOnLine(a, b, TestHost.Point(5, 1), 0.2));
        }

        [Fact]
        public void NewMapWithItsFrameAndFocus()
        {
            IMxDocument doc = new MxDocumentClass();
            IMap first = doc.FocusMap;
            IMap second = CSBasicClass.CreateNewMap(doc, "Second");
            Assert.Equal("Second", second.Name);
            Assert.NotSame(first, second);
            Assert.Same(first, doc.FocusMap);

            CSBasicClass.AddDataFrame(doc, second, new List<int> { 1, 2, 5, 6 });
            IElement frame = ((IGraphicsContainer)doc.PageLayout).FindFrame(second);
            IEnvelope env = (IEnvelope)frame.Geometry;
            Assert.Equal(new[] { 1.0, 2.0, 5.0, 6.0 }, new[] { env.XMin, env.YMin, env.XMax, env.YMax });

            // A map active: the new map becomes the active view.
            CSBasicClass.FocusMap(doc, second, doc.ActiveView);
            Assert.Same(second, doc.ActiveView);
            Assert.Same(second, doc.FocusMap);

            // The page layout active: it stays active, with the first map in focus.
            doc.ActiveView = (IActiveView)doc.PageLayout;
            CSBasicClass.FocusMap(doc, first, doc.ActiveView);
            Assert.Same(doc.PageLayout, doc.ActiveView);
            Assert.Same(first, doc.FocusMap);
        }

        [Fact]
        public void RotatePointSymbol_GeographicRotationByTheField()
        {
            IMxDocument doc = new MxDocumentClass();
            IFeatureLayer pts = TestHost.PointLayer(doc, TestHost.NewFolder(), "pts", new[] { "dipdir" });
            CSBasicClass.RotatePointSymbol((IGeoFeatureLayer)pts, "dipdir");
            IRotationRenderer renderer = (IRotationRenderer)((IGeoFeatureLayer)pts).Renderer;
            Assert.Equal("dipdir", renderer.RotationField);
            Assert.Equal(esriSymbolRotationType.esriRotateSymbolGeographic, renderer.RotationType);
        }

        [Fact]
        public void Editor_NullAppAndEditingState()
        {
            IMxDocument doc = new MxDocumentClass();
            IEditor none = new EditorClass();
            Assert.Equal(new[] { "app is null" }, TestHost.Run(() => none = CSBasicClass.Editor(doc, null)));
            Assert.Null(none);

            ApplicationClass app = new ApplicationClass();
            IEditor editor = CSBasicClass.Editor(doc, app);
            Assert.Same(app.Editor, editor);
            Assert.False(CSBasicClass.EditorEnabled(editor));
            app.Editor.EditState = esriEditState.esriStateEditing;
            Assert.True(CSBasicClass.EditorEnabled(editor));
        }

        [Fact]
        public void FileDialog_PickedFileOrEmptyWhenCancelled()
        {
            string folder = TestHost.NewFolder();
            CSBasicClass.CreatePointShapefile(CSBasicClass.FeatureWorkspace(CSBasicClass.SHPWorkspaceFactory(), folder), "pick", new MxDocumentClass().FocusMap.SpatialReference);
            string file = Path.Combine(folder, "pick.shp"), picked = null, cancelled = null;
            Assert.Empty(TestHost.Run(() => picked = CSBasicClass.GetFileName(CSBasicClass.OpenFileDialog()), file));
            Assert.Empty(TestHost.Run(() => cancelled = CSBasicClass.GetFileName(CSBasicClass.OpenFileDialog())));
            Assert.Equal(file, picked);
            Assert.Equal("", cancelled);
        }
    }
}
