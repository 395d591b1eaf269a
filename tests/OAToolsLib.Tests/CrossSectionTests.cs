using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using Xunit;

namespace OAToolsLib.Tests
{
    /// <summary>The cross-section jobs of CSToolsClass: a section line over a DEM.</summary>
    public class CrossSectionTests
    {
        // DEM "dem": 10 x 10 cells of 10 from (0, 0); cell (c, r), row 0 at the top, is centred on
        // (10c + 5, 95 - 10r) and holds 100 + 10(c + r), but cell (2, 4) at (25, 55) holds 0.
        // Line 0 of "section", (5, 55) -> (45, 55) -> (45, 15), runs on cell centres: row 4 for
        // columns 0..4, then column 4 for rows 4..8. At distance d along it the height is 140 + d
        // (100 + 10(c + 4) with d = 10c; 100 + 10(4 + r) with d = 40 + 10(r - 4)). Line 1 lies
        // east of the DEM. Points of "contacts" (num, name): 1 at (12, 55), d 7, cell (1, 4) = 150;
        // 2 at (45, 33), d 40 + 22 = 62, cell (4, 6) = 200; 3 at (70, 80), off the line; 4 at
        // (25, 55), d 20, on the 0 cell. The line and the DEM are in one folder, "contacts" in another.
        private class Scene
        {
            public IMxDocument Doc = new MxDocumentClass();
            public string LineFolder = TestHost.NewFolder(), IntFolder = TestHost.NewFolder();
            public IFeatureLayer Lines;

            public Scene()
            {
                Lines = TestHost.LineLayer(Doc, LineFolder, "section", new[] { 5.0, 55, 45, 55, 45, 15 }, new[] { 205.0, 55, 245, 55, 245, 15 });
                TestHost.Dem(Doc, LineFolder, "dem", 0, 0, 10, 10, 10, (c, r) => c == 2 && r == 4 ? 0 : 100 + 10 * (c + r));
                TestHost.PointLayer(Doc, IntFolder, "contacts", new[] { "num", "$name" },
                    new object[] { 12.0, 55.0, 1.0, "a" }, new object[] { 45.0, 33.0, 2.0, "b" },
                    new object[] { 70.0, 80.0, 3.0, "c" }, new object[] { 25.0, 55.0, 4.0, "d" });
                Select(0);
            }

            public void Select(params int[] lines)
            {
                List<IFeature> features = TestHost.Features(Lines.FeatureClass);
                ((IFeatureSelection)Lines).Clear();
                foreach (int i in lines) ((IFeatureSelection)Lines).Add(features[i]);
            }

            public string Files()
            {
                return string.Join(" ", Directory.GetFiles(LineFolder).Concat(Directory.GetFiles(IntFolder)).OrderBy(f => f));
            }
        }

        private static string Pts(IEnumerable<double[]> points)
        {
            return string.Join(" ", points.Select(p => string.Join(",", p.Select(v => (Math.Round(v, 4) + 0.0).ToString(CultureInfo.InvariantCulture)))));
        }

        private static IEnumerable<double[]> Shapes(IFeatureClass fc)
        {
            return TestHost.Features(fc).Select(f => new[] { ((IPoint)f.Shape).X, ((IPoint)f.Shape).Y });
        }

        // The vertices of the one polyline of a layer.
        private static List<double[]> Vertices(IMxDocument doc, string layer)
        {
            ISegmentCollection line = (ISegmentCollection)TestHost.Features(TestHost.FeatureClassOf(doc, layer)).Single().Shape;
            List<double[]> points = new List<double[]> { new[] { line.get_Segment(0).FromPoint.X, line.get_Segment(0).FromPoint.Y } };
            for (int i = 0; i < line.SegmentCount; i++) points.Add(new[] { line.get_Segment(i).ToPoint.X, line.get_Segment(i).ToPoint.Y });
            return points;
        }

        [Fact]
        public void CreateTopoProfileBresenham_DrawsTheProfileAndItsIntersections()
        {
            Scene s = new Scene();

            List<string> messages = TestHost.Run(() => CSToolsClass.CreateTopoProfileBresenham(s.Doc, "section", "dem", 2, "xs", "contacts"));

            Assert.Equal(new[] { "Finished." }, messages);
            // One vertex per cell crossed: d 0..40 on the first leg (20, the 0 cell, left out), then
            // 40..80 down the second; heights (140 + d) * (2 + 1).
            double[] d = { 0, 10, 30, 40, 40, 50, 60, 70, 80 };
            Assert.Equal(Pts(d.Select(x => new[] { x, 3 * (140 + x) })), Pts(Vertices(s.Doc, "xs_CS_line")));
            // Leg by leg, in OID order: 1 and 4 (height 0) on the first, 2 on the second; heights * 3.
            IFeatureClass points = TestHost.FeatureClassOf(s.Doc, "xs_CS_points");
            Assert.Equal("7,450 20,0 62,600", Pts(Shapes(points)));
            Assert.Equal(new object[] { 1.0, 4.0, 2.0 }, TestHost.Column(points, "num"));
            Assert.Equal(new object[] { "a", "d", "b" }, TestHost.Column(points, "name"));
            // Both classes are written beside the intersection layer.
            Assert.Equal(new[] { "contacts.shp", "xs_CS_points.shp", "xs_CS_profile.shp" }, Directory.GetFiles(s.IntFolder).Select(Path.GetFileName).OrderBy(f => f));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void NCreateProfile_SmoothsTheSampledProfile(bool txt)
        {
            Scene s = new Scene();
            List<string> messages;
            CSFunctions.txtYes = txt;
            try { messages = TestHost.Run(() => CSToolsClass.NCreateProfile(s.Doc, "section", "dem", 2, "xs")); }
            finally { CSFunctions.txtYes = false; }

            Assert.Empty(messages);
            Assert.True(File.Exists(Path.Combine(s.LineFolder, "xs_CS_profile.shp")));
            // Samples: one per cell on each leg and its end point again, the 0 cell left out, at
            // d 0, 10, 30, 40, 40 | 40, 50, 60, 70, 80, 80, heights (140 + d) * 2. The first pass
            // smooths groups 0..5 and 5..10 into 12 points; its first 3 are kept and the other 9
            // smoothed again (groups 0..5, 5..8): 15 vertices, on y = 2(140 + x) as the samples are.
            List<double[]> v = Vertices(s.Doc, "xs_CS_line");
            Assert.Equal(15, v.Count);
            Assert.All(v, p => Assert.Equal(2 * (140 + p[0]), p[1], 6));
            // Vertex 1 is the first curve at t = 0.2: Bernstein weights .32768, .4096, .2048, .0512,
            // .0064, .00032 on x 0, 10, 30, 40, 40, 40 give 12.5568. The last curve ends on the last sample.
            Assert.Equal("0,280 12.5568,305.1136", Pts(v.Take(2)));
            Assert.Equal("80,440", Pts(v.Skip(14)));

            string[] txtFiles = Directory.GetFiles(s.LineFolder, "*.txt").Select(Path.GetFileName).OrderBy(f => f).ToArray();
            if (!txt)
            {
                Assert.Empty(txtFiles);
                // A line within the 0 cell samples no height: the job still ends, with an empty profile.
                IFeature line = TestHost.Features(s.Lines.FeatureClass)[0];
                line.Shape = TestHost.Polyline(22, 55, 28, 55);
                line.Store();
                Assert.Empty(TestHost.Run(() => CSToolsClass.NCreateProfile(s.Doc, "section", "dem", 2, "short")));
                Assert.Equal(0, ((ISegmentCollection)TestHost.Features(TestHost.FeatureClassOf(s.Doc, "short_CS_line")).Single().Shape).SegmentCount);
                return;
            }
            Assert.Equal(new[] { "xs_bezierPoints.txt", "xs_mapPoints.txt", "xs_profilePoints.txt" }, txtFiles);
            Func<string, string> read = name => string.Join(" ", File.ReadAllLines(Path.Combine(s.LineFolder, "xs_" + name + ".txt")));
            // The map points {x, y, height * 2} of both legs, and their profile points {d, height * 2}.
            Assert.Equal("5,55,280 15,55,300 35,55,340 45,55,360 45,55,360 45,55,360 45,45,380 45,35,400 45,25,420 45,15,440 45,15,440", read("mapPoints"));
            Assert.Equal("0,280 10,300 30,340 40,360 40,360 40,360 50,380 60,400 70,420 80,440 80,440", read("profilePoints"));
            Assert.Equal(Pts(v), Pts(File.ReadAllLines(Path.Combine(s.LineFolder, "xs_bezierPoints.txt"))
                .Select(l => l.Split(',').Select(c => double.Parse(c, CultureInfo.InvariantCulture)).ToArray())));
        }

        [Fact]
        public void Intersections_PlacesThePointsOnTheLineOverTheDem()
        {
            Scene s = new Scene();

            List<string> messages = TestHost.Run(() => CSToolsClass.Intersections(s.Doc, "section", "dem", 2, "xs", "contacts", "num"));

            Assert.Empty(messages);
            // 1 at d 7, height 150 * 2; 2 at d 62, height 200 * 2; 3 is off the line, 4 on the 0 cell.
            IFeatureClass points = TestHost.FeatureClassOf(s.Doc, "xs_CS_points");
            Assert.Equal("7,300 62,400", Pts(Shapes(points)));
            Assert.Equal(new object[] { 1.0, 2.0 }, TestHost.Column(points, "num"));
            Assert.True(File.Exists(Path.Combine(s.LineFolder, "xs_CS_points.shp")));
        }

        // B: CreateTopoProfileBresenham, N: NCreateProfile, I: Intersections.
        [Theory]
        [InlineData("BNI", "line", "Layer with specified name wasn't found: noline")]
        [InlineData("BNI", "points", "it is not polyline geometry, select polyline!")]
        [InlineData("BNI", "two", "number of selected features must be 1!")]
        [InlineData("BNI", "dem", "Layer with specified name wasn't found: nodem")]
        [InlineData("BI", "ints", "Layer with specified name wasn't found: noints")]
        [InlineData("B", "outside", "Line is outside the selected DMR.")]
        [InlineData("I", "field", "Intersections ID field was not found in the table.")]
        public void Jobs_RefuseBadInputWithAMessageAndWriteNothing(string jobs, string fault, string message)
        {
            foreach (char job in jobs)
            {
                Scene s = new Scene();
                string line = fault == "line" ? "noline" : fault == "points" ? "contacts" : "section";
                string dem = fault == "dem" ? "nodem" : "dem";
                string ints = fault == "ints" ? "noints" : "contacts";
                if (fault == "two") s.Select(0, 1);
                if (fault == "outside") s.Select(1);
                string files = s.Files();
                int layers = s.Doc.FocusMap.LayerCount;
                Action run = job == 'B' ? () => CSToolsClass.CreateTopoProfileBresenham(s.Doc, line, dem, 2, "xs", ints)
                    : job == 'N' ? () => CSToolsClass.NCreateProfile(s.Doc, line, dem, 2, "xs")
                    : (Action)(() => CSToolsClass.Intersections(s.Doc, line, dem, 2, "xs", ints, fault == "field" ? "nofield" : "num"));

                Assert.Equal(new[] { message }, TestHost.Run(run));
                Assert.Equal(layers, s.Doc.FocusMap.LayerCount);
                Assert.Equal(files, s.Files());
            }
        }

        [Fact]
        public void PointHelpers_KeepEachPointsCoordinatesAndValues()
        {
            IFeatureClass fc = TestHost.PointLayer(new MxDocumentClass(), TestHost.NewFolder(), "p", new[] { "a", "b" }).FeatureClass;
            List<double[]> rows = new List<double[]> { new[] { 1.0, 2, 3, 4 }, new[] { 5.0, 6, 7, 8 } };

            CSToolsClass.CreatePointsFromList3(fc, rows, fc.FindField("a"), fc.FindField("b"));
            IPointCollection multi = CSToolsClass.CreatePointColMultiPoint(rows);

            // {x, y, a, b} per point.
            Assert.Equal("1,2 5,6", Pts(Shapes(fc)));
            Assert.Equal(new object[] { 3.0, 7.0 }, TestHost.Column(fc, "a"));
            Assert.Equal(new object[] { 4.0, 8.0 }, TestHost.Column(fc, "b"));
            MultipointClass points = Assert.IsType<MultipointClass>(multi);
            Assert.Equal("1,2 5,6", Pts(Enumerable.Range(0, points.PointCount).Select(i => new[] { points.get_Point(i).X, points.get_Point(i).Y })));
        }
    }
}
