/*
 * Runs OAToolsClass's map jobs end to end through TestHost on a few hand-placed points or lines:
 * the grid tools that average planes or find fold axes at each node, the rose-diagram jobs
 * CalcHisto and testhisto, and CalcAzimuths, which writes line azimuths into its input class.
 * Expected values are worked out by hand in the comments. Outputs are read back as row strings, as
 * petal polygons or as the renderer's symbol. Failure theories check the exact message list, that
 * the map keeps only its starting layers and that the folder gains no files beyond those expected.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using Xunit;

namespace OAToolsLib.Tests
{
    /// <summary>Map jobs: spatial averaging, fold-axis maps, rose diagrams, line azimuths.</summary>
    public class MapJobTests
    {
        /// <summary>
        /// Matched exactly, as the grid jobs word it, when the input extent exceeds their size
        /// limit.
        /// </summary>
        private const string Large = "Too large area, ore then 1000 x 1000 km, isn't it a mistake in coords?";
        /// <summary>
        /// The text refusing an export onto an existing shapefile, shared by every grid tool's
        /// "shp" case.
        /// </summary>
        private const string Exists = "File already exists. Cannot create file in given workspace.";
        /// <summary>
        /// Attribute names of the plane layers: each point row ends with its dip direction, then
        /// its dip.
        /// </summary>
        private static readonly string[] Planes = { "dipdir", "dip" };

        [Fact]
        public void SpatialAveragingTool_AddsTheInverseDistanceWeightedMeanPlaneOfEachNode()
        {
            string folder = TestHost.NewFolder();
            IMxDocument doc = new MxDocumentClass();
            // Two east-dipping planes 3 apart on the x axis: 30 at (0, 0) and 50 at (3, 0).
            TestHost.PointLayer(doc, folder, "planes", Planes, new object[] { 0.0, 0.0, 90.0, 30.0 }, new object[] { 3.0, 0.0, 90.0, 50.0 });

            // Step 1 and search radius 2.2, so a node takes a plane only when it lies within 2.2
            // of that node.
            List<string> messages = TestHost.Run(() => OAToolsClass.SpatialAveragingTool(0, doc, "planes", "dipdir", "dip", 1, 2.2, folder, "avg"));

            Assert.Equal(new[] { "Finished." }, messages);
            // Nodes x = -1..3, y = -1, 0 (one step beyond the envelope); each takes the planes
            // closer than 2.2, whose poles plunge 60 and 40 to the west. At (1, 0) the weights
            // are 1/1.001 and 1/2.001 (2 : 1): the mean pole turns from the first by f with
            // tan 2f = sin 40 / (2 + cos 40), f = 6.5: it plunges 53.5 -> 53, plane 90/37
            // (40 unweighted); at (2, 0) likewise 90/43. (1, -1), (2, -1) are 2.24 from the far one.
            Assert.Equal(new[] { "-1 -1 90 30", "-1 0 90 30", "0 -1 90 30", "0 0 90 30", "1 -1 90 30", "1 0 90 37", "2 -1 90 50", "2 0 90 43", "3 -1 90 50", "3 0 90 50" }, Rows(doc, "avg", 360));
            // The averaged layer draws glyph 104, turned by its dipdir field.
            AssertSymbol(doc, "avg", 104);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void FoldAxisMaps_GiveTheAxisOfThePolesNearEachNode_OfTheSelection(bool tool2)
        {
            string folder = TestHost.NewFolder();
            IMxDocument doc = new MxDocumentClass();
            // Limbs 120/30 and 300/50 dip both ways off the horizontal axis 030/00 (both poles are
            // normal to it); the pair at (10, 0), axis 150/00, is left out of the selection.
            IFeatureLayer layer = TestHost.PointLayer(doc, folder, "planes", Planes, new object[] { 0.0, 0.0, 120.0, 30.0 }, new object[] { 0.0, 0.0, 300.0, 50.0 },
                new object[] { 10.0, 0.0, 60.0, 40.0 }, new object[] { 10.0, 0.0, 240.0, 40.0 });
            // Selects the first two features, the pair at (0, 0); both tools read only the
            // selection, so the pair at (10, 0) adds neither poles nor nodes.
            foreach (IFeature f in TestHost.Features(layer.FeatureClass).Take(2)) ((IFeatureSelection)layer).Add(f);

            List<string> messages = TestHost.Run(() =>
            {
                // Tool2's last argument, "axes" here, picks the job; with "averages" it averages
                // planes instead.
                if (tool2) OAToolsClass.SpatialAveragingTool2(doc, "planes", "dipdir", "dip", 1, 5, folder, "axes", "axes");
                else OAToolsClass.MapOfFoldAxesTool(0, doc, "planes", "dipdir", "dip", 1, 5, folder, "axes");
            });

            // MapOfFoldAxesTool reports "Finished." where SpatialAveragingTool2 reports nothing.
            Assert.Equal(tool2 ? new string[0] : new[] { "Finished." }, messages);
            // Nodes x, y = -1, 0 around the selected pair, each with both limbs; a horizontal axis
            // is the same line at 030 and 210, so the trend is read modulo 180.
            Assert.Equal(new[] { "-1 -1 30 0", "-1 0 30 0", "0 -1 30 0", "0 0 30 0" }, Rows(doc, "axes", 180));
            // Axis output draws glyph 83, unlike the 104 of averaged planes.
            AssertSymbol(doc, "axes", 83);
        }

        [Theory]
        [InlineData("avg", "layer", "Layer with specified name wasn't found: nolayer")]
        [InlineData("avg", "field", "Selected fields wern't found in the attribute table.")]
        [InlineData("avg", "area", Large)]
        [InlineData("avg", "shp", Exists + "|Output FeatureClass was not created. Export failed.")]
        [InlineData("axes", "layer", "Layer with specified name wasn't found: nolayer")]
        [InlineData("axes", "field", "Selected fields wern't found in the attribute table.")]
        [InlineData("axes", "area", Large)]
        [InlineData("axes", "shp", Exists + "|Output FeatureClass was not created. Export failed.")]
        [InlineData("averages", "layer", "Input layer was not found in Table of Content.")]
        [InlineData("averages", "field", "Fields: dipdir or nodip was not found in the input table.")]
        [InlineData("averages", "area", Large)]
        [InlineData("averages", "shp", Exists)]
        [InlineData("axes2", "area", Large)]
        public void GridJobs_RefuseBadInput_AndAddNothing(string tool, string error, string expected)
        {
            string folder = TestHost.NewFolder();
            IMxDocument doc = new MxDocumentClass();
            // For "area" the planes lie 2000 km apart in x and in y.
            double far = error == "area" ? 2e6 : 2;
            // One plane at the origin and one at (far, far), so far alone sets the extent.
            TestHost.PointLayer(doc, folder, "planes", Planes, new object[] { 0.0, 0.0, 120.0, 30.0 }, new object[] { far, far, 300.0, 50.0 });
            // For "shp", out.shp exists before the job runs, so its export must collide.
            if (error == "shp") CSBasicClass.CreatePointShapefile(CSBasicClass.FeatureWorkspace(CSBasicClass.SHPWorkspaceFactory(), folder), "out", doc.FocusMap.SpatialReference);
            string[] files = Directory.GetFiles(folder);
            // Only the name or the field that the case is about goes wrong, so that one check
            // alone can refuse the job.
            string name = error == "layer" ? "nolayer" : "planes", dip = error == "field" ? "nodip" : "dip";
            // A step of 100 km keeps the grid small should a check be passed by.
            const double n = 1e5;

            List<string> messages = TestHost.Run(() =>
            {
                // Tool2 takes its mode from the case's tool name with any trailing 2 cut off:
                // "axes2" runs its axes job, "averages" its averaging job.
                if (tool == "avg") OAToolsClass.SpatialAveragingTool(0, doc, name, "dipdir", dip, n, 5, folder, "out");
                else if (tool == "axes") OAToolsClass.MapOfFoldAxesTool(0, doc, name, "dipdir", dip, n, 5, folder, "out");
                else OAToolsClass.SpatialAveragingTool2(doc, name, "dipdir", dip, n, 5, folder, "out", tool.TrimEnd('2'));
            });

            // '|' separates the expected messages: the older tools follow the export refusal with
            // a second message, Tool2 stops at the first.
            Assert.Equal(expected.Split('|'), messages);
            // Only the planes layer remains, because no refused job adds its output layer.
            Assert.Equal(1, doc.FocusMap.LayerCount);
            // Only the text table that the export starts from is written before the .shp check.
            Assert.Equal(files.Concat(error == "shp" ? new[] { Path.Combine(folder, "out.txt") } : new string[0]).OrderBy(f => f), Directory.GetFiles(folder).OrderBy(f => f));
        }

        // Lines: A north 10 long; B from (10, 10) to (0, 0), azimuth 225 (class 4 modulo 180),
        // 14.1 -> 14 long; C north 30 then east 10: segment average 45, from-to atan(10/30) = 18.4
        // (class 1), 40 long. Points: dip directions 120, 125, 45 strike 30, 35, 315 (classes 3, 3, 13).
        [Theory]
        [InlineData("line", 1, true, "0 1 10|1 1 40|4 1 14")]
        [InlineData("line", 1, false, "0 1 1|1 1 1|4 1 1")]
        [InlineData("line", 0, true, "0 1 10|4 2 54")]
        [InlineData("line", 0, false, "0 1 1|4 2 2")]
        [InlineData("point", 1, false, "3 2 2|13 1 1")]
        public void CalcHisto_AddsOnePetalPerTenDegreeClass(string geometry, int wayOfAz, bool weighted, string expected)
        {
            string folder = TestHost.NewFolder();
            IMxDocument doc = new MxDocumentClass();
            // Lines A, B and C as described above, in that OID order.
            Lines(doc, folder);
            // Dip directions 120, 125 and 45, whose strikes the point case puts into classes.
            TestHost.PointLayer(doc, folder, "pts", new[] { "dipdir" }, new object[] { 0.0, 0.0, 120.0 }, new object[] { 5.0, 0.0, 125.0 }, new object[] { 9.0, 0.0, 45.0 });

            // wayOfAz 1 classes lines by from-to azimuth and 0 by segment average, so C sits in
            // class 1 or joins B in class 4 (count 2, 14 + 40 = 54); unweighted, tot_length counts
            // features and so equals count.
            List<string> messages = TestHost.Run(() => OAToolsClass.CalcHisto(doc, geometry == "line" ? "lines" : "pts", "dipdir", folder, "rose", weighted, geometry, wayOfAz));

            Assert.Empty(messages);
            // Checks each petal's fields and its seven-point shape.
            AssertRose(TestHost.FeatureClassOf(doc, "rose"), expected);
        }

        [Fact]
        public void Testhisto_FillsTheCallersClass()
        {
            string folder = TestHost.NewFolder();
            IMxDocument doc = new MxDocumentClass();
            Lines(doc, folder);
            // A rose class made here, the way testhisto's caller makes it.
            IFeatureClass rose = RoseClass(doc, folder);

            // Weighted, with average azimuths: the same settings as CalcHisto's "0 1 10|4 2 54"
            // case.
            Assert.Empty(TestHost.Run(() => OAToolsClass.testhisto(doc, rose, "lines", folder, true, 0)));

            AssertRose(rose, "0 1 10|4 2 54");
            // testhisto fills the class it is given and adds no layer for it, so lines stays the
            // only layer.
            Assert.Equal(1, doc.FocusMap.LayerCount);
        }

        [Theory]
        [InlineData(false, "line", "pts", "rose", "Feature class must be polyline geometry!")]
        [InlineData(false, "point", "lines", "rose", "Feature class must be point geometry!")]
        [InlineData(false, "line", "nolayer", "rose", "Layer with specified name wasn't found: nolayer")]
        [InlineData(false, "line", "empty", "rose", "No feature was identified.")]
        [InlineData(false, "line", "lines", "pts", "'pts' already exists in the given file path.")]
        [InlineData(true, "line", "pts", "", "Feature class must be polyline geometry!")]
        [InlineData(true, "line", "nolayer", "", "Layer with specified name wasn't found: nolayer")]
        public void RoseJobs_RefuseBadInput_AndAddNothing(bool test, string geometry, string layer, string output, string expected)
        {
            string folder = TestHost.NewFolder();
            IMxDocument doc = new MxDocumentClass();
            TestHost.LineLayer(doc, folder, "lines", new[] { 0.0, 0, 0, 10 });
            // A line layer with no features, for the "No feature was identified." case.
            TestHost.LineLayer(doc, folder, "empty");
            // A point layer, the wrong kind for the line job; its name also collides with the
            // output "pts".
            TestHost.PointLayer(doc, folder, "pts", new[] { "dipdir" }, new object[] { 0.0, 0.0, 120.0 });
            // Made before the snapshot, so its files count as already present.
            IFeatureClass rose = test ? RoseClass(doc, folder) : null;
            string[] files = Directory.GetFiles(folder);

            List<string> messages = TestHost.Run(() =>
            {
                // testhisto takes no output name, since it writes into the class the test passes
                // in.
                if (test) OAToolsClass.testhisto(doc, rose, layer, folder, false, 1);
                else OAToolsClass.CalcHisto(doc, layer, "dipdir", folder, output, false, geometry, 1);
            });

            Assert.Equal(new[] { expected }, messages);
            Assert.Equal(3, doc.FocusMap.LayerCount);
            Assert.Equal(files, Directory.GetFiles(folder));
            // A refused testhisto writes no petals into the class.
            if (test) Assert.Empty(TestHost.Features(rose));
        }

        [Fact]
        public void CalcAzimuths_FillsAverageAndFromToAzimuths_AndReusesItsFields()
        {
            string folder = TestHost.NewFolder();
            IMxDocument doc = new MxDocumentClass();
            IFeatureLayer layer = Lines(doc, folder);
            IFeatureClass fc = layer.FeatureClass;

            // After the first run each line has an AvgAzimuth and a FrmToAngle value.
            Assert.Empty(TestHost.Run(() => OAToolsClass.CalcAzimuths(layer)));
            // See the lines above CalcHisto's test.
            Assert.Equal(new object[] { 0.0, 225.0, 45.0 }, TestHost.Column(fc, "AvgAzimuth"));
            // C's from-to angle, atan(10 / 30) = 18.4, is stored as 18 while its segment average
            // stays 45; B's single segment gives 225 both ways, not folded to 45.
            Assert.Equal(new object[] { 0.0, 225.0, 18.0 }, TestHost.Column(fc, "FrmToAngle"));

            // A turned to run east: the second run writes 90 into the same fields.
            int fieldCount = fc.Fields.FieldCount;
            IFeature a = TestHost.Features(fc)[0];
            a.Shape = TestHost.Polyline(0, 0, 10, 0);
            a.Store();
            Assert.Empty(TestHost.Run(() => OAToolsClass.CalcAzimuths(layer)));
            // The second run finds its two fields already there and adds none.
            Assert.Equal(fieldCount, fc.Fields.FieldCount);
            // Only A's values change; B and C keep theirs.
            Assert.Equal(new object[] { 90.0, 225.0, 45.0 }, TestHost.Column(fc, "AvgAzimuth"));
            Assert.Equal(new object[] { 90.0, 225.0, 18.0 }, TestHost.Column(fc, "FrmToAngle"));
        }

        [Fact]
        public void CalcAzimuths_RefusesAPointLayer()
        {
            IMxDocument doc = new MxDocumentClass();
            IFeatureLayer layer = TestHost.PointLayer(doc, TestHost.NewFolder(), "pts", new[] { "dipdir" }, new object[] { 0.0, 0.0, 120.0 });
            int fieldCount = layer.FeatureClass.Fields.FieldCount;

            // Refused with a message before any field is added, as the unchanged field count
            // shows.
            Assert.Equal(new[] { "Feature class must be polyline geometry!" }, TestHost.Run(() => OAToolsClass.CalcAzimuths(layer)));
            Assert.Equal(fieldCount, layer.FeatureClass.Fields.FieldCount);
        }

        private static IFeatureLayer Lines(IMxDocument doc, string folder)
        {
            // Each array lists a polyline's vertices as x, y pairs: A (0, 0)-(0, 10), B (10,
            // 10)-(0, 0), C (0, 0)-(0, 30)-(10, 30).
            return TestHost.LineLayer(doc, folder, "lines", new[] { 0.0, 0, 0, 10 }, new[] { 10.0, 10, 0, 0 }, new[] { 0.0, 0, 0, 30, 10, 30 });
        }

        // A polygon class with the rose fields, as the caller of testhisto makes it.
        private static IFeatureClass RoseClass(IMxDocument doc, string folder)
        {
            IFeatureClass fc = CSBasicClass.CreatePolygonShapefile(CSBasicClass.FeatureWorkspace(CSBasicClass.SHPWorkspaceFactory(), folder), "rose", doc.FocusMap.SpatialReference);
            // class_no is an integer field; the three measures below are doubles.
            CSBasicClass.AddField(fc, CSBasicClass.CreateField(esriFieldType.esriFieldTypeInteger, "class_no"));
            foreach (string field in new[] { "count", "tot_length", "rel_length" })
                CSBasicClass.AddField(fc, CSBasicClass.CreateField(esriFieldType.esriFieldTypeDouble, field));
            return fc;
        }

        // expected: "class_no count tot_length" per row. rel_length is tot_length over the largest
        // one, and the shape runs from (200, 200) out r * rel_length (r = 200) at azimuths 10i and
        // 10i + 10, back to the centre, the same at 10i + 180 and 10i + 190, back to the centre.
        private static void AssertRose(IFeatureClass rose, string expected)
        {
            List<IFeature> rows = TestHost.Features(rose);
            // Reads any field as a double, whatever type it is stored as.
            Func<IFeature, string, double> value = (f, field) => Convert.ToDouble(f.get_Value(rose.FindField(field)));
            // Rows are compared in feature order, so the expected classes are listed in the order
            // the job writes them.
            Assert.Equal(expected.Split('|'), rows.Select(f => value(f, "class_no") + " " + value(f, "count") + " " + value(f, "tot_length")));
            double max = rows.Max(f => value(f, "tot_length"));
            foreach (IFeature f in rows)
            {
                // Class i's petal starts at azimuth 10i: class 4 spans 40 to 50 and 220 to 230.
                double rel = value(f, "tot_length") / max, az = 10 * value(f, "class_no");
                Assert.Equal(rel, value(f, "rel_length"), 9);
                PolygonClass shape = (PolygonClass)f.Shape;
                // Seven points: centre, two outer corners, centre, the two opposite corners, and
                // the closing centre.
                Assert.Equal(7, shape.PointCount);
                double[] corners = { double.NaN, az, az + 10, double.NaN, az + 180, az + 190, double.NaN };
                for (int i = 0; i < 7; i++)
                {
                    // A centre point has length 0, so it lands on (200, 200) whatever its angle.
                    double length = double.IsNaN(corners[i]) ? 0 : 200 * rel, angle = double.IsNaN(corners[i]) ? 0 : corners[i] * Math.PI / 180;
                    // x takes the sine and y the cosine because azimuths turn clockwise from
                    // north: class 4 at full length puts point 1 at (200 + 200 sin 40, 200 + 200
                    // cos 40) = (328.6, 353.2).
                    Assert.Equal(200 + length * Math.Sin(angle), shape.get_Point(i).X, 6);
                    Assert.Equal(200 + length * Math.Cos(angle), shape.get_Point(i).Y, 6);
                }
            }
        }

        // Rows of an output layer as "x y dip-direction dip", the dip direction modulo turn.
        private static List<string> Rows(IMxDocument doc, string layer, double turn)
        {
            IFeatureClass fc = TestHost.FeatureClassOf(doc, layer);
            // Adding 0.0 turns a negative zero into 0, so a zero prints as "0" and never as "-0".
            Func<IFeature, string, double> value = (f, field) => Convert.ToDouble(f.get_Value(fc.FindField(field))) + 0.0;
            // The modulo lets an axis stored at 210 read as 30, the same horizontal line; a turn
            // of 360 leaves dip directions below 360 as stored.
            return TestHost.Features(fc).Select(f => string.Join(" ", new[] { value(f, "x"), value(f, "y"), value(f, "dipdir") % turn, value(f, "dip") }
                .Select(v => v.ToString(CultureInfo.InvariantCulture)))).ToList();
        }

        // The layer draws glyph `glyph` of the geology font, turned geographically by the dip direction.
        private static void AssertSymbol(IMxDocument doc, string layer, int glyph)
        {
            // The output layer is found by name, and its renderer must be a SimpleRendererClass or
            // the cast throws.
            SimpleRendererClass renderer = (SimpleRendererClass)((IGeoFeatureLayer)CSBasicClass.GetLayerByName2(layer, doc.FocusMap)).Renderer;
            ICharacterMarkerSymbol symbol = (ICharacterMarkerSymbol)renderer.Symbol;
            Assert.Equal(glyph, symbol.CharacterIndex);
            Assert.Equal("ESRI Geology USGS 95-525", ((stdole.StdFont)symbol.Font).Name);
            // Each feature's symbol is turned by its own dipdir value.
            Assert.Equal("dipdir", renderer.RotationField);
            Assert.Equal(esriSymbolRotationType.esriRotateSymbolGeographic, renderer.RotationType);
        }
    }
}
