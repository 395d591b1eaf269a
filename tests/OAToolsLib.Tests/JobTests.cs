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
            // Two planes 90/30 near (0, 0) and one 270/40 far off at (100, 0).
            TestHost.PointLayer(doc, folder, "planes", new[] { "dipdir", "dip" },
                new object[] { 0.0, 0.0, 90.0, 30.0 }, new object[] { 2.0, 0.0, 90.0, 30.0 }, new object[] { 100.0, 0.0, 270.0, 40.0 });

            List<string> messages = TestHost.Run(() => OAToolsClass.SpatialAveragingTool2(doc, "planes", "dipdir", "dip", 50, 20, folder, "avg", "averages"));

            Assert.Empty(messages);
            IFeatureClass avg = TestHost.FeatureClassOf(doc, "avg");
            // Nodes at x = -50, 0, 50, 100, 150 and y = -50, 0, 50: only (0, 0) and (100, 0)
            // have measurements closer than 20.
            List<IFeature> rows = TestHost.Features(avg);
            Assert.Equal(2, rows.Count);
            Assert.Equal(new object[] { 0.0, 0.0, 90.0, 30.0 }, new[] { "x", "y", "dipdir", "dip" }.Select(f => rows[0].get_Value(avg.FindField(f))));
            Assert.Equal(new object[] { 100.0, 0.0, 270.0, 40.0 }, new[] { "x", "y", "dipdir", "dip" }.Select(f => rows[1].get_Value(avg.FindField(f))));
        }
    }
}
