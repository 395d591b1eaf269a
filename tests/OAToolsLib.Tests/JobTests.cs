using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Geodatabase;
using Xunit;

namespace OAToolsLib.Tests
{
    /// <summary>A job run end to end through a stand-in document, as the add-in calls it.</summary>
    public class JobTests
    {
        [Fact]
        public void SpatialAveragingTool2_AddsTheAveragedPlaneOfEachGridNode()
        {
            string folder = TestHost.NewFolder();
            IMxDocument doc = new MxDocumentClass();
            // Planes 90/10 at (1, 0) and 90/55 at (0, 3); 270/40 far off at (100, 0).
            TestHost.PointLayer(doc, folder, "planes", new[] { "dipdir", "dip" },
                new object[] { 1.0, 0.0, 90.0, 10.0 }, new object[] { 0.0, 3.0, 90.0, 55.0 }, new object[] { 100.0, 0.0, 270.0, 40.0 });

            List<string> messages = TestHost.Run(() => OAToolsClass.SpatialAveragingTool2(doc, "planes", "dipdir", "dip", 50, 20, folder, "avg", "averages"));

            Assert.Empty(messages);
            IFeatureClass avg = TestHost.FeatureClassOf(doc, "avg");
            // The loops run from min - n while below max + n: nodes x = -50, 0, 50, 100 and
            // y = -50, 0, 50. Only (0, 0) and (100, 0) have measurements closer than 20.
            // (0, 0) sees the first two at 1.001 and 3.001, weighted 1 / distance. Their poles
            // lie 45 degrees apart in one vertical plane, so the mean pole turns from the first
            // by f with tan 2f = w2 / w1 = 1.001 / 3.001: f = 9.2, dip 10 + 9.2 -> 19 (equal
            // weights: 32.5).
            List<IFeature> rows = TestHost.Features(avg);
            Assert.Equal(2, rows.Count);
            Assert.Equal(new object[] { 0.0, 0.0, 90.0, 19.0 }, new[] { "x", "y", "dipdir", "dip" }.Select(f => rows[0].get_Value(avg.FindField(f))));
            Assert.Equal(new object[] { 100.0, 0.0, 270.0, 40.0 }, new[] { "x", "y", "dipdir", "dip" }.Select(f => rows[1].get_Value(avg.FindField(f))));
        }
    }
}
