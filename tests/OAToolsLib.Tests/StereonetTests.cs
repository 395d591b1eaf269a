/*
 * Runs OAToolsClass's stereonet jobs against in-memory ArcMap documents and checks what they leave
 * behind. Each case builds a fresh MxDocumentClass and a shapefile folder through TestHost, then
 * calls one OAToolsClass method. Calls that can show messages are wrapped in TestHost.Run, which
 * returns those messages; an empty result means none were shown. The case then reads back map
 * elements, layers, feature-class columns, raster pixels or selections. Expected plot positions
 * follow from the equal-area net of radius 200 about (200, 200) and the P60 and P30 offsets.
 * ListPointsInProj, ListNormalsInProj and ListLineationsInProj fill the static
 * OAToolsClass.coordsList, and the PlotOutput cases fill that list before calling the writers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataSourcesRaster;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using Xunit;

namespace OAToolsLib.Tests
{
    /// <summary>Stereonet jobs: projection frame, plotting, density raster, vectors, linking.</summary>
    public class StereonetTests
    {
        // Equal-area net of radius 200 about (200, 200), x east, y north: a line of plunge p
        // lies 200·√2·sin((90 - p)/2) from the centre, toward its trend. So P60 = 73.21
        // (plunge 60) and P30 = 141.42 (plunge 30).
        const double P60 = 73.205, P30 = 141.421;
        /// <summary>
        /// Attribute names for the Planes layer. Each row passed to PointLayer gives x and y first,
        /// then one value per name here, in this order. The plot calls name these columns "id",
        /// "type", "dd" and "d", and the exported tables carry them under those names.
        /// </summary>
        static readonly string[] Fields = { "$id", "$type", "dd", "d" };

        // Planes 90/30 ("a", OID 0) and 180/60 ("b", OID 1).
        static IFeatureLayer Planes(IMxDocument doc, string folder, string name = "planes")
        {
            // Rows are created in order, so "a" gets OID 0 and "b" gets OID 1. The layer is
            // returned so callers can select on it or use it as one side of a link.
            return TestHost.PointLayer(doc, folder, name, Fields, new object[] { 0.0, 0.0, "a", "S1", 90.0, 30.0 }, new object[] { 5.0, 0.0, "b", "S2", 180.0, 60.0 });
        }

        /// <summary>
        /// Takes an object so that boxed column values from TestHost.Column can be compared
        /// directly. The default tolerance of 0.01 map units absorbs the rounding in P60 and P30.
        /// </summary>
        static void Near(double expected, object actual, double tol = 0.01) { Assert.InRange(Convert.ToDouble(actual), expected - tol, expected + tol); }

        /// <summary>
        /// The cast to IPoint fails with InvalidCastException for any non-point geometry, so this
        /// also checks that a point was made.
        /// </summary>
        static void At(double x, double y, IGeometry g) { Near(x, ((IPoint)g).X); Near(y, ((IPoint)g).Y); }

        /// <summary>
        /// The colour must implement IRgbColor, or the cast throws.
        /// </summary>
        static void Rgb(int r, int g, int b, IColor c) { IRgbColor rgb = (IRgbColor)c; Assert.Equal(new[] { r, g, b }, new[] { rgb.Red, rgb.Green, rgb.Blue }); }

        /// <summary>
        /// Returns the OIDs of a layer's current selection, in the order the selection cursor
        /// yields them.
        /// </summary>
        static List<int> Selected(IFeatureLayer layer)
        {
            // A null query filter makes the search return every selected row. The cursor comes
            // back as an ICursor and is read as an IFeatureCursor.
            ICursor cursor;
            ((IFeatureSelection)layer).SelectionSet.Search(null, false, out cursor);
            List<int> oids = new List<int>();
            IFeature f;
            while ((f = ((IFeatureCursor)cursor).NextFeature()) != null) oids.Add(f.OID);
            return oids;
        }

        /// <summary>
        /// Adds one feature to the layer's selection by OID. It does not clear the selection first,
        /// so repeated calls accumulate.
        /// </summary>
        static void Select(IFeatureLayer layer, int oid) { ((IFeatureSelection)layer).Add(layer.FeatureClass.GetFeature(oid)); }

        /// <summary>
        /// When pick is true, TestHost.Run answers the file dialog with the outline shapefile's
        /// path. When it is false, a null answer acts as a cancelled dialog.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void CreateNewProjection_AddsFramedFocusMapAndThePickedOutline(bool pick)
        {
            string folder = TestHost.NewFolder();
            IMxDocument doc = new MxDocumentClass();
            IMap first = doc.FocusMap;
            // The outline shapefile must exist before the call so the dialog has a file to return.
            // It takes the first map's spatial reference.
            IFeatureClass outline = CSBasicClass.CreatePolylineShapefile(CSBasicClass.FeatureWorkspace(CSBasicClass.SHPWorkspaceFactory(), folder), "outline", first.SpatialReference);

            // Success means no messages are shown, whether or not a file was picked.
            Assert.Empty(TestHost.Run(() => OAToolsClass.CreateNewProjection(doc), pick ? Path.Combine(folder, "outline.shp") : null));

            IMap map = doc.FocusMap;
            // The call has to switch the focus to a newly made map rather than reuse the first
            // one.
            Assert.NotSame(first, map);
            Assert.Equal("Equal-area projection, lower hemisphere", map.Name);
            // The frame that holds the new map on the layout: DFSize {0, 0, 5, 5}, white fill,
            // black outline 0.5; the first map's frame keeps no background.
            PageLayoutClass layout = (PageLayoutClass)doc.PageLayout;
            IMapFrame frame = (IMapFrame)layout.FindFrame(map);
            IEnvelope env = (IEnvelope)((IElement)frame).Geometry;
            Assert.Equal(new double[] { 0, 0, 5, 5 }, new[] { env.XMin, env.YMin, env.XMax, env.YMax });
            ISimpleFillSymbol fill = frame.Background.FillSymbol;
            Rgb(255, 255, 255, fill.Color);
            Rgb(0, 0, 0, fill.Outline.Color);
            Assert.Equal(0.5, fill.Outline.Width);
            Assert.Null(((IMapFrame)layout.FindFrame(first)).Background);
            // After the call the layout holds exactly two elements.
            Assert.Equal(2, layout.Elements.Count);
            // The picked shapefile is the layer "diagram outline"; a cancelled dialog adds none.
            Assert.Equal(pick ? 1 : 0, map.LayerCount);
            if (pick) Assert.Same(outline, ((IFeatureLayer)CSBasicClass.GetLayerByName2("diagram outline", map)).FeatureClass);
        }

        /// <summary>
        /// r, g and b give the marker colour each plot kind must use. The two points are the
        /// expected positions of features 0 and 1. For example, the pole 270/60 lies west of centre
        /// at 200 - 73.205 = 126.795, y 200.
        /// </summary>
        [Theory]
        // Pole of 90/30 is 270/60: west of the centre; of 180/60 is 0/30: north.
        [InlineData("normals", 0, 0, 255, 200 - P60, 200, 200, 200 + P30)]
        // Line 90/30 lies east, 180/60 south.
        [InlineData("lineations", 255, 0, 0, 200 + P30, 200, 200, 200 - P60)]
        public void PlotTool_MarksEachFeatureInTheFocusMap(string plot, int r, int g, int b, double x0, double y0, double x1, double y1)
        {
            string folder = TestHost.NewFolder();
            IMxDocument doc = new MxDocumentClass();
            Planes(doc, folder);

            // The last argument 0 draws graphic markers in the focus map and exports no layer. The
            // argument before it, 0, uses all features.
            Assert.Empty(TestHost.Run(() => OAToolsClass.PlotTool(0, doc, plot, "planes", folder, "out", "id", "type", "dd", "d", 0, 0)));

            // Markers are expected in feature order, so marks[0] belongs to OID 0 ("a").
            List<IElement> marks = ((MapClass)doc.FocusMap).Elements.ToList();
            Assert.Equal(2, marks.Count);
            At(x0, y0, marks[0].Geometry);
            At(x1, y1, marks[1].Geometry);
            Assert.All(marks, m => Rgb(r, g, b, ((IMarkerElement)m).Symbol.Color));
            // Only the planes layer is present, which confirms that drawing markers added no
            // layer.
            Assert.Equal(1, doc.FocusMap.LayerCount);
        }

        [Fact]
        public void PlotTool_ExportsThePolesAsAPointLayer()
        {
            string folder = TestHost.NewFolder();
            IMxDocument doc = new MxDocumentClass();
            Planes(doc, folder);

            // With the last argument 1, the poles are written to the point shapefile "out" and
            // added to the map instead of being drawn as graphics.
            Assert.Empty(TestHost.Run(() => OAToolsClass.PlotTool(0, doc, "normals", "planes", folder, "out", "id", "type", "dd", "d", 0, 1)));

            IFeatureClass fc = TestHost.FeatureClassOf(doc, "out");
            List<IFeature> rows = TestHost.Features(fc);
            Assert.Equal(2, rows.Count);
            // Poles as in PlotTool_MarksEachFeatureInTheFocusMap; N is the source OID.
            At(200 - P60, 200, rows[0].Shape);
            At(200, 200 + P30, rows[1].Shape);
            Near(200 - P60, TestHost.Column(fc, "x")[0]);
            Near(200 + P30, TestHost.Column(fc, "y")[1]);
            Assert.Equal(new object[] { "a", "b" }, TestHost.Column(fc, "id"));
            Assert.Equal(new object[] { "S1", "S2" }, TestHost.Column(fc, "type"));
            Assert.Equal(new object[] { 90.0, 180.0 }, TestHost.Column(fc, "dd"));
            Assert.Equal(new object[] { 30.0, 60.0 }, TestHost.Column(fc, "d"));
            Assert.Equal(new[] { 0.0, 1.0 }, TestHost.Column(fc, "N").Select(Convert.ToDouble));
            Assert.Empty(((MapClass)doc.FocusMap).Elements);
        }

        [Fact]
        public void PlotTool_GreatCircles_ExportsAnArcPerPlaneAndADiameterForAVerticalOne()
        {
            string folder = TestHost.NewFolder();
            IMxDocument doc = new MxDocumentClass();
            // The second plane, 0/90, is vertical, so its great circle degenerates to a straight
            // diameter.
            TestHost.PointLayer(doc, folder, "planes", Fields, new object[] { 0.0, 0.0, "a", "S1", 90.0, 30.0 }, new object[] { 5.0, 0.0, "v", "S2", 0.0, 90.0 });

            Assert.Empty(TestHost.Run(() => OAToolsClass.PlotTool(0, doc, "great circles", "planes", folder, "gc", "id", "type", "dd", "d", 0, 1)));

            IFeatureClass fc = TestHost.FeatureClassOf(doc, "gc");
            Assert.Equal(esriGeometryType.esriGeometryPolyline, fc.ShapeType);
            List<IFeature> rows = TestHost.Features(fc);
            // 90/30: strike ends N (200, 400) and S (200, 0), dip point 200 + P30 east. The
            // circle through them has its centre c = (200² - P30²) / (2·P30) = 70.71 west of the
            // net's, radius c + P30 = 212.13; clockwise from N to S it sweeps the east side,
            // 2·atan(200 / 70.71) = 2.4619 rad, so 522.25 long (the west side would be 810.5).
            ICircularArc arc = (ICircularArc)((ISegmentCollection)rows[0].Shape).get_Segment(0);
            // The centre lies west of the net centre, on the side opposite the dip.
            At(200 - 70.711, 200, arc.CenterPoint);
            At(200, 400, arc.FromPoint);
            At(200, 0, arc.ToPoint);
            // The radius is measured from the arc's centre to the dip point (341.42, 200). This
            // confirms the arc passes through it as well as through its two ends.
            Near(212.132, Math.Sqrt(Math.Pow(200 + P30 - arc.CenterPoint.X, 2) + Math.Pow(200 - arc.CenterPoint.Y, 2)));
            // The length tells the east-side sweep of about 522.25 from the west side of about
            // 810.5.
            Near(522.25, arc.Length, 0.05);
            // 0/90: the diameter along the strike, W (0, 200) to E (400, 200).
            ISegmentCollection line = (ISegmentCollection)rows[1].Shape;
            // A vertical plane yields a single straight segment, with no circular arc.
            Assert.Equal(1, line.SegmentCount);
            At(0, 200, line.get_Segment(0).FromPoint);
            At(400, 200, line.get_Segment(0).ToPoint);
            // The input dip direction and dip are copied unchanged into each row, even for the
            // vertical plane.
            Assert.Equal(new object[] { 90.0, 0.0 }, TestHost.Column(fc, "dd"));
            Assert.Equal(new object[] { 30.0, 90.0 }, TestHost.Column(fc, "d"));
            Assert.Equal(new object[] { 0, 1 }, TestHost.Column(fc, "N"));
            Assert.Equal(new object[] { "a", "v" }, TestHost.Column(fc, "id"));
            Assert.Equal(new object[] { "S1", "S2" }, TestHost.Column(fc, "type"));
        }

        [Fact]
        public void PlotTool_UsesOnlyTheSelectionWithSelYes()
        {
            string folder = TestHost.NewFolder();
            IMxDocument doc = new MxDocumentClass();
            // Only OID 1 ("b", 180/60) is selected.
            Select(Planes(doc, folder), 1);

            // The argument 1 restricts the plot to the selection, so only the pole of 180/60 is
            // drawn, at 0/30, north of centre at y 341.42.
            Assert.Empty(TestHost.Run(() => OAToolsClass.PlotTool(0, doc, "normals", "planes", folder, "out", "id", "type", "dd", "d", 1, 0)));

            IList<IElement> elements = ((MapClass)doc.FocusMap).Elements;
            Assert.Single(elements);
            At(200, 200 + P30, elements.Last().Geometry);
        }

        /// <summary>
        /// These messages must match the shown text exactly. NoDipFields covers normals and great
        /// circles; lineations report their own trend/plunge message.
        /// </summary>
        const string NoLayer = "Layer with specified name wasn't found: nolayer";
        const string NoDipFields = "Dip direction or dip fields weren't found in the attribute table. Select field name from the drop-down list.";
        const string NoneSelected = "Option 'only selected features' is checked. But nothing is selected!";

        /// <summary>
        /// Each row gives a bad layer name, a missing dip-direction field, or selYes 1 with nothing
        /// selected. The last call argument, 1, asks for an export, so the folder check proves that
        /// no file was written.
        /// </summary>
        [Theory]
        [InlineData("normals", "nolayer", "dd", 0, NoLayer)]
        [InlineData("normals", "planes", "dipdir", 0, NoDipFields)]
        [InlineData("lineations", "planes", "dd", 1, NoneSelected)]
        [InlineData("lineations", "planes", "dipdir", 0, "Trend or plunge fields weren't found in the table. Select field name from the drop-down list.")]
        [InlineData("great circles", "nolayer", "dd", 0, NoLayer)]
        [InlineData("great circles", "planes", "dipdir", 0, NoDipFields)]
        [InlineData("great circles", "planes", "dd", 1, NoneSelected)]
        public void PlotTool_RefusesBadInputAndMakesNothing(string plot, string layer, string dd, int selYes, string message)
        {
            string folder = TestHost.NewFolder();
            IMxDocument doc = new MxDocumentClass();
            Planes(doc, folder);
            // This snapshot of the folder's files lets the final check prove the refused call
            // created no shapefile.
            string[] files = Directory.GetFiles(folder);

            Assert.Equal(new[] { message }, TestHost.Run(() => OAToolsClass.PlotTool(0, doc, plot, layer, folder, "out", "id", "type", dd, "d", selYes, 1)));

            // The map still holds only the planes layer.
            Assert.Equal(1, doc.FocusMap.LayerCount);
            Assert.Equal(files, Directory.GetFiles(folder));
        }

        [Fact]
        public void ListPointsInProj_ListsOnePreviewPoint()
        {
            // The second call must replace the list rather than append to it, so only the 0/30
            // entry remains.
            OAToolsClass.ListPointsInProj(90, 30);
            OAToolsClass.ListPointsInProj(0, 30);
            // Line 0/30 lies north; 9999 stands for the missing OID.
            Assert.Single(OAToolsClass.coordsList);
            // The row layout is x, y, trend, plunge, then the OID slot.
            double[] row = OAToolsClass.coordsList[0];
            Near(200, row[0]);
            // 0/30 plots north of centre: 200 + 141.421 = 341.42.
            Near(200 + P30, row[1]);
            Assert.Equal(new double[] { 0, 30, 9999 }, row.Skip(2));
        }

        [Fact]
        public void PlotOutput_WritesTheListedPointsThroughPlotOrientationAndPlotPoints()
        {
            string folder = TestHost.NewFolder();
            IMxDocument doc = new MxDocumentClass();
            Planes(doc, folder);
            // The final 0 uses all features. This fills coordsList with the poles of features 0
            // and 1: 270/60 west and 0/30 north.
            OAToolsClass.ListNormalsInProj(doc, "planes", "id", "type", "dd", "d", 0);

            // PlotOutput creates the point class "pts" in the folder and adds it to the document.
            // The later Assert.Same checks that the added layer holds this very class.
            IFeatureClass fc = OAToolsClass.PlotOutput(doc, "id", "type", "dd", "d", 1, folder, "pts", "point");
            OAToolsClass.PlotOrientationInSHP(doc, fc, "type", "dd", "d", "pole");
            OAToolsClass.PlotPointsSHP(doc, fc, "dd", "d");

            Assert.Equal(esriGeometryType.esriGeometryPoint, fc.ShapeType);
            Assert.Same(fc, TestHost.FeatureClassOf(doc, "pts"));
            // Each writer adds the two poles; only PlotOrientationInSHP sets the type.
            List<IFeature> rows = TestHost.Features(fc);
            // Rows 0 and 1 come from PlotOrientationInSHP and rows 2 and 3 from PlotPointsSHP. The
            // positions are checked on the second pair.
            At(200 - P60, 200, rows[2].Shape);
            At(200, 200 + P30, rows[3].Shape);
            Assert.Equal(new object[] { "pole", "pole", null, null }, TestHost.Column(fc, "type"));
            Assert.Equal(new object[] { 90.0, 180.0, 90.0, 180.0 }, TestHost.Column(fc, "dd"));
            Assert.Equal(new object[] { 30.0, 60.0, 30.0, 60.0 }, TestHost.Column(fc, "d"));
            Assert.Equal(new object[] { 0, 1, 0, 1 }, TestHost.Column(fc, "N"));
            // An id field exists because "id" was passed to PlotOutput, but neither writer fills
            // it.
            Assert.Equal(new object[] { null, null, null, null }, TestHost.Column(fc, "id"));
        }

        [Theory]
        [InlineData("id", "type")]
        [InlineData("id", "")]
        [InlineData("", "type")]
        [InlineData("", "")]
        public void PlotPointsSHPatts_WritesTheIdAndTypeFieldsThatExist(string id, string type)
        {
            string folder = TestHost.NewFolder();
            IMxDocument doc = new MxDocumentClass();
            Planes(doc, folder);
            // Lineations plot at their own trend and plunge. 90/30 lies east at 341.42, and 180/60
            // lies south at 200 - 73.205 = 126.79.
            OAToolsClass.ListLineationsInProj(doc, "planes", "id", "type", "dd", "d", 0);

            // An empty id or type name must leave that field out of the new class.
            IFeatureClass fc = OAToolsClass.PlotOutput(doc, id, type, "dd", "d", 1, folder, "pts", "point");
            OAToolsClass.PlotPointsSHPatts(doc, fc, id, type, "dd", "d");

            List<IFeature> rows = TestHost.Features(fc);
            At(200 + P30, 200, rows[0].Shape);
            At(200, 200 - P60, rows[1].Shape);
            // A field is made, and filled, only for a name given.
            Assert.Equal(id != "", fc.FindField("id") != -1);
            Assert.Equal(type != "", fc.FindField("type") != -1);
            if (id != "") Assert.Equal(new object[] { "a", "b" }, TestHost.Column(fc, "id"));
            if (type != "") Assert.Equal(new object[] { "S1", "S2" }, TestHost.Column(fc, "type"));
            Assert.Equal(new object[] { 90.0, 180.0 }, TestHost.Column(fc, "dd"));
            Assert.Equal(new object[] { 30.0, 60.0 }, TestHost.Column(fc, "d"));
            Assert.Equal(new object[] { 0, 1 }, TestHost.Column(fc, "N"));
        }

        [Fact]
        public void DensityDistribution_RastersThePoleDensity()
        {
            string folder = TestHost.NewFolder();
            IMxDocument doc = new MxDocumentClass();
            // Two identical planes 90/30 share one pole. The third, 0/80, has its pole at 180/10
            // near the southern rim, so the density away from the peak is not zero.
            TestHost.PointLayer(doc, folder, "planes", new[] { "dd", "d" }, new object[] { 0.0, 0.0, 90.0, 30.0 }, new object[] { 1.0, 0.0, 90.0, 30.0 }, new object[] { 2.0, 0.0, 0.0, 80.0 });

            // 10 is the smoothing value; the name "green" selects the ramp's end colour.
            Assert.Empty(TestHost.Run(() => OAToolsClass.DensityDistribution(doc, "planes", "dd", "d", 10, folder, "dens", 0, "green")));

            IRasterLayer layer = (IRasterLayer)CSBasicClass.GetLayerByName2("dens", doc.FocusMap);
            IRaster2 raster = (IRaster2)layer.Raster;
            // Cells of 2 from (0, 0) to (400, 400). The two poles 270/60 at (126.79, 200) lie in
            // column 63, row 100: e^10 each there (sm 10, cos² ≈ 1), plus about 1.25 from the
            // pole 180/10, 81° away. Outside the primitive circle every cell is 0.
            int[] peak = { -1, -1 };
            double max = 0;
            // c walks columns, with x = 2c, and w walks rows from the top, with y = 400 - 2w.
            for (int c = 0; c < 200; c++)
                for (int w = 0; w < 200; w++)
                {
                    double v = (double)raster.GetPixelValue(0, c, w);
                    if (v > max) { max = v; peak = new[] { c, w }; }
                    // Cells within one unit of the rim, between 199 and 201 from centre, are
                    // skipped, since a cell there may fall on either side.
                    if (Math.Sqrt(Math.Pow(2 * c - 200, 2) + Math.Pow(200 - 2 * w, 2)) > 201) Assert.Equal(0, v);
                    else if (Math.Sqrt(Math.Pow(2 * c - 200, 2) + Math.Pow(200 - 2 * w, 2)) < 199) Assert.True(v > 0);
                }
            // The peak cell follows from 126.79 / 2 = 63.4, giving column 63, and from (400 - 200)
            // / 2 = 100, giving row 100.
            Assert.Equal(new[] { 63, 100 }, peak);
            // The tolerance is 0.5% of e^10, enough to cover the small added term from the 180/10
            // pole.
            Near(2 * Math.Exp(10), max, 0.005 * Math.Exp(10));
            // A min-max stretch from white to the colour named.
            RasterStretchColorRampRendererClass renderer = (RasterStretchColorRampRendererClass)layer.Renderer;
            Assert.Same(layer.Raster, renderer.Raster);
            Assert.Equal(esriRasterStretchTypesEnum.esriRasterStretch_MinimumMaximum, renderer.StretchType);
            IAlgorithmicColorRamp ramp = (IAlgorithmicColorRamp)renderer.ColorRamp;
            Rgb(255, 255, 255, ramp.FromColor);
            // The colour name "green" gives this end colour.
            Rgb(38, 115, 0, ramp.ToColor);
        }

        [Theory]
        [InlineData("nolayer", "dd", NoLayer)]
        [InlineData("planes", "dipdir", "Selected fields wern't found in the attribute table.")]
        [InlineData("empty", "dd", "No features indentified.")]
        public void DensityDistribution_RefusesBadInputAndAddsNoRaster(string layer, string dd, string message)
        {
            string folder = TestHost.NewFolder();
            IMxDocument doc = new MxDocumentClass();
            Planes(doc, folder);
            // "empty" is a point layer with the right fields but no rows. It hits the "no
            // features" refusal.
            TestHost.PointLayer(doc, folder, "empty", new[] { "dd", "d" });

            Assert.Equal(new[] { message }, TestHost.Run(() => OAToolsClass.DensityDistribution(doc, layer, dd, "d", 10, folder, "dens", 0, "red")));

            // Two layers remain, planes and empty, so a refused call adds no raster.
            Assert.Equal(2, doc.FocusMap.LayerCount);
        }

        /// <summary>
        /// Components are x north, y east, z down. For example, the pole 270/60 gives
        /// (cos60·cos270, cos60·sin270, sin60) = (0, -0.5, 0.866).
        /// </summary>
        [Theory]
        // Pole of 90/30 is 270/60, of 180/60 is 0/30; {north, east, down} components.
        [InlineData("normal", 0, -0.5, 0.866, 0.866, 0, 0.5)]
        [InlineData("lineation", 0, 0.866, 0.5, -0.5, 0, 0.866)]
        public void ListOfVectors_GivesTheUnitVectorOfEachFeature(string kind, double x0, double y0, double z0, double x1, double y1, double z1)
        {
            IMxDocument doc = new MxDocumentClass();
            Planes(doc, TestHost.NewFolder());

            List<double[]> list = OAToolsClass.ListOfVectors(doc, "planes", "dd", "d", 0, kind);

            Assert.Equal(2, list.Count);
            // Both vectors are joined into one array of six values so they can be compared in a
            // single loop.
            double[] expected = { x0, y0, z0, x1, y1, z1 }, actual = list[0].Concat(list[1]).ToArray();
            for (int i = 0; i < 6; i++) Near(expected[i], actual[i], 1e-3);
        }

        [Theory]
        [InlineData("diagram-map")]
        [InlineData("map-diagram")]
        public void LinkData_SelectsTheLinkedFeaturesOnly(string linkDir)
        {
            string folder = TestHost.NewFolder();
            IMxDocument doc = new MxDocumentClass();
            IFeatureLayer map = Planes(doc, folder);
            // Diagram point 0 stands for map feature 1, point 1 for map feature 0.
            IFeatureLayer diagram = TestHost.PointLayer(doc, folder, "diagram", new[] { "N" }, new object[] { 200.0, 341.0, 1.0 }, new object[] { 126.0, 200.0, 0.0 });
            IFeatureLayer from = linkDir == "diagram-map" ? diagram : map, to = linkDir == "diagram-map" ? map : diagram;
            // Both sides start with OID 0 selected. The link has to replace the target's selection
            // and leave the source's untouched.
            Select(from, 0);
            Select(to, 0);

            Assert.Empty(TestHost.Run(() => OAToolsClass.LinkData(doc, from, to, linkDir)));

            // Feature 0 of either side links to feature 1 of the other; the old selection goes.
            Assert.Equal(new[] { 1 }, Selected(to));
            Assert.Equal(new[] { 0 }, Selected(from));
        }

        [Fact]
        public void LinkData_RefusesEventLayersAndAMissingNField()
        {
            string folder = TestHost.NewFolder();
            IMxDocument doc = new MxDocumentClass();
            IFeatureLayer map = Planes(doc, folder), other = Planes(doc, folder, "other");
            // ExportOutput with the type "event" returns an event layer with one row and an N
            // field. LinkData must reject it from either side.
            IFeatureLayer events = CSBasicClass.ExportOutput(doc, new[] { "x", "y", "N" }, new List<object[]> { new object[] { 1.0, 2.0, 0 } }, folder, "ev", "event");
            Select(map, 0);
            Select(other, 1);
            // Every layer starts with a selection so the final checks can show the refused calls
            // cleared and changed none of them.
            Select(events, 0);

            const string NoEvents = "Sorry, Link cannot work with Event layers, export and save the layer.";
            Assert.Equal(new[] { NoEvents }, TestHost.Run(() => OAToolsClass.LinkData(doc, events, map, "diagram-map")));
            Assert.Equal(new[] { NoEvents }, TestHost.Run(() => OAToolsClass.LinkData(doc, map, events, "map-diagram")));
            // "other" has no N field, as the diagram side of either direction.
            const string NoN = "N field wasn't found in the attribute table of diagram points.";
            // The diagram side is the source for "diagram-map" and the target for "map-diagram".
            // In both cases the N field is looked up on "other".
            Assert.Equal(new[] { NoN }, TestHost.Run(() => OAToolsClass.LinkData(doc, other, map, "diagram-map")));
            Assert.Equal(new[] { NoN }, TestHost.Run(() => OAToolsClass.LinkData(doc, map, other, "map-diagram")));

            Assert.Equal(new[] { 0 }, Selected(map));
            Assert.Equal(new[] { 1 }, Selected(other));
            Assert.Equal(new[] { 0 }, Selected(events));
        }
    }
}
