using System;
using System.Collections.Generic;
using OAToolsLib;
using Xunit;

namespace OAToolsLib.Tests
{
    /// <summary>OAFunctions' orientation maths. Axes: x north, y east, z down.</summary>
    public class OrientationTests
    {
        private readonly OAFunctions f = new OAFunctions();

        private static void Near(double expected, double actual, double tol = 0.02)
        {
            Assert.InRange(actual, expected - tol, expected + tol);
        }

        // One line per quadrant and axis; 315/10 and 135/45 have y = -x.
        [Theory]
        [InlineData(0, 30)]
        [InlineData(90, 30)]
        [InlineData(200, 60)]
        [InlineData(270, 10)]
        [InlineData(315, 10)]
        public void Conversions_LineToVectorAndBack_PlaneToPole(double trend, double plunge)
        {
            VectorComponents v = f.Vector(trend, plunge);
            PlaneStr e = f.EulerAngles(v);
            Assert.Equal(new[] { trend, plunge }, new[] { e.dipdir, e.dip });
            foreach (LineStr l in new[] { f.EulerAngles3(v), f.EulerAngles4(v), f.EulerAngles6(v) })
                Assert.Equal(new[] { trend, plunge }, new[] { l.trend, l.plunge });
            LineStr l5 = f.EulerAngles5(v); // not rounded
            Near(trend, l5.trend); Near(plunge, l5.plunge);

            // Read as a plane: the pole trends opposite the dip direction and plunges 90 - dip.
            double poleTrend = (trend + 180) % 360;
            LineStr pole = f.PoleToPlane2(trend, plunge);
            Assert.Equal(new[] { poleTrend, 90 - plunge }, new[] { pole.trend, pole.plunge });
            LineStr fromNormal = f.EulerAngles6(f.Normal(trend, plunge));
            Assert.Equal(new[] { poleTrend, 90 - plunge }, new[] { fromNormal.trend, fromNormal.plunge });
            VectorComponents n2 = f.Normal2(trend, plunge), n = f.Normal(trend, plunge);
            Near(n.x, n2.x, 1e-4); Near(n.y, n2.y, 1e-4); Near(n.z, n2.z, 1e-4);
            PlaneStr back = f.PoleToPlane(pole.trend, pole.plunge);
            Assert.Equal(new[] { trend, plunge }, new[] { back.dipdir, back.dip });
        }

        [Fact]
        public void Conversions_HandValuesAndVerticalVectors()
        {
            // 90/30: (cos90 cos30, sin90 cos30, sin30); its pole 270/60: (0, -sin30, cos30).
            VectorComponents v = f.Vector(90, 30), n = f.Normal(90, 30);
            Assert.Equal(new[] { 0, 0.866, 0.5 }, new[] { v.x, v.y, v.z });
            Assert.Equal(new[] { 0, -0.5, 0.866 }, new[] { n.x, n.y, n.z });
            // Only x = y = 0 is vertical: 0/90 (trend arbitrary in EulerAngles5/6).
            VectorComponents up = new VectorComponents { x = 0, y = 0, z = 1 };
            Assert.Equal(new double[] { 0, 90 }, new[] { f.EulerAngles(up).dipdir, f.EulerAngles(up).dip });
            foreach (LineStr l in new[] { f.EulerAngles3(up), f.EulerAngles4(up) })
                Assert.Equal(new double[] { 0, 90 }, new[] { l.trend, l.plunge });
            Assert.Equal(90, f.EulerAngles5(up).plunge);
            Assert.Equal(90, f.EulerAngles6(up).plunge);
            // Strike is 90 before the dip direction; ZeroTwoPi wraps once.
            Assert.Equal(new double[] { 0, 315, 330, 40, 90 },
                new[] { f.GetStrike(90), f.GetStrike(45), f.ZeroTwoPi(-30), f.ZeroTwoPi(400), f.ZeroTwoPi(90) });
        }

        [Fact]
        public void AppDip_IsTrueDipAlongDipDirectionAndLessAtAnAngle()
        {
            // Plane 90/30, strike 0. atan(tan30 * sin45) = atan(0.408) = 22.2.
            Assert.Equal(30, f.AppDip(90, 90, 30));
            Assert.Equal(22, f.AppDip(45, 90, 30));
            Assert.Equal(0, f.AppDip(0, 90, 30));    // along strike
            Assert.Equal(22, f.AppDip(135, 90, 30)); // 135 from strike folds to 45
            Assert.Equal(30, f.AppDip(270, 90, 30)); // 270 folds to 90
        }

        [Fact]
        public void PlaneFromLines_GivesDipDirectionAndDipOfThePlane()
        {
            // A strike line and the dip line give the plane itself, in either order.
            PlaneStr[] got = { f.PlaneFromLines(0, 0, 90, 30), f.PlaneFromLines(90, 30, 0, 0),
                f.PlaneFromLines(30, 0, 120, 45), f.PlaneFromLines(30, 0, 300, 45),
                f.PlaneFromLines(0, 10, 180, 20), f.PlaneFromLines(40, 20, 40, 20) };
            double[,] expected = { { 90, 30 }, { 90, 30 }, { 120, 45 }, { 300, 45 }, { 90, 90 }, { 999, 999 } };
            for (int i = 0; i < got.Length; i++)
            {
                Near(expected[i, 0], got[i].dipdir, 0.05);
                Near(expected[i, 1], got[i].dip, 0.05);
            }
        }

        [Fact]
        public void IntersectPlaneLine_FindsThePointOrMarksParallelLines()
        {
            // Plane 90/60 through the origin: depth = 1.732 * east.
            PlaneStr plane = new PlaneStr { dipdir = 90, dip = 60 };
            Func<double, double, double, double, double, VectorComponents> hit = (t, p, x, y, z) =>
                f.IntersectPlaneLine(plane, new LineStr { trend = t, plunge = p, Xa = x, Ya = y, Za = z });
            // Horizontal east-west line at depth 0 meets it at the origin, from either side.
            foreach (VectorComponents pt in new[] { hit(90, 0, 0, -10, 0), hit(270, 0, 0, 10, 0) })
            {
                Near(0, pt.x, 1e-9); Near(0, pt.y, 1e-9); Near(0, pt.z, 1e-9);
            }
            // Vertical line 10 east meets it at depth 10 tan60 = 17.32.
            VectorComponents down = hit(0, 90, 0, 10, 0);
            Near(0, down.x); Near(10, down.y); Near(17.32, down.z);
            // The strike line lies in it; 3 deeper it is parallel.
            VectorComponents inPlane = hit(0, 0, 5, 0, 0), parallel = hit(0, 0, 5, 0, 3);
            Assert.Equal(new double[] { 999, 999, 999 }, new[] { inPlane.x, inPlane.y, inPlane.z });
            Assert.Equal(new double[] { 111, 111, 111 }, new[] { parallel.x, parallel.y, parallel.z });
        }

        [Fact]
        public void Intersect2Planes_GivesTheLowerHemisphereLine()
        {
            // 90/30: z = 0.577 y; 180/30: z = -0.577 x. Common line (-1, 1, 0.577):
            // trend 135, plunge atan(0.577 / 1.414) = 22.2.
            LineStr a = f.Intersect2Planes(new PlaneStr { dipdir = 90, dip = 30 }, new PlaneStr { dipdir = 180, dip = 30 });
            LineStr b = f.Intersect2Planes(new PlaneStr { dipdir = 180, dip = 30 }, new PlaneStr { dipdir = 90, dip = 30 });
            Assert.Equal(new double[] { 135, 22, 135, 22 }, new[] { a.trend, a.plunge, b.trend, b.plunge });
        }

        [Fact]
        public void MeanOrientations_InPlaneOnSphereAveragedAndFoldAxis()
        {
            // Bisectors: 10 and 30 give 20; 350 and 30 give 10.
            Assert.Equal(20, f.MeanVectorInPlane(new List<double> { 10, 30 }));
            Assert.Equal(10, f.MeanVectorInPlane(new List<double> { 350, 30 }));
            Assert.Equal(-1, f.MeanVectorInPlane(new List<double>()));
            Assert.Equal(-1, f.MeanVectorInPlane(null));

            LineStr m = f.MeanVectorOnSphere(new List<double[]> { new double[] { 30, 20 }, new double[] { 30, 40 } });
            Assert.Equal(new double[] { 30, 30 }, new[] { m.trend, m.plunge });
            Assert.Null(f.MeanVectorOnSphere(new List<double[]> { new double[] { 30, 20, 1 } }));

            // Poles of 90/20 (270/70) and 90/40 (270/50): mean pole 270/60, plane 90/30.
            PlaneStr p = f.AveragedOrientation(new List<double[]> { new[] { 0, -0.3420, 0.9397 }, new[] { 0, -0.6428, 0.7660 } });
            Assert.Equal(new double[] { 90, 30 }, new[] { p.dipdir, p.dip });
            PlaneStr none = p;
            Assert.Equal(new[] { "List of vector components doesn't contain three columns." },
                TestHost.Run(() => none = f.AveragedOrientation(new List<double[]> { new double[] { 90, 30 } })));
            Assert.Null(none);

            // Poles (0,1,0), (-0.5,0,0.866) and their bisector are all normal to 0/30
            // (0.866, 0, 0.5): the fold axis.
            LineStr axis = f.FoldAxis(new List<double[]> { new double[] { 0, 1, 0 }, new[] { -0.5, 0, 0.866 }, new[] { -0.3536, 0.7071, 0.6124 } });
            Assert.Equal(new double[] { 0, 30 }, new[] { axis.trend, axis.plunge });
            // Two perpendicular horizontal poles: two equal eigenvalues, the axis is vertical.
            Assert.Equal(90, f.FoldAxis(new List<double[]> { new double[] { 1, 0, 0 }, new double[] { 0, 1, 0 } }).plunge);
        }

        [Fact]
        public void Statistics_SortedEigenvaluesUnitEigenvectorsShapeAndStrength()
        {
            // Orthonormal a, b, c taken 4, 2 and 1 times: T = 4aa' + 2bb' + cc', so the
            // eigenvalues are 1, 2, 4 with eigenvectors c, b, a; K = ln(4/2)/ln(2/1) = 1,
            // C = ln(4/1).
            double[] a = { 1 / 3.0, -2 / 3.0, 2 / 3.0 }, b = { -2 / 3.0, 1 / 3.0, 2 / 3.0 }, c = { 2 / 3.0, 2 / 3.0, 1 / 3.0 };
            List<double[]> stats = OAToolsClass.Statistics(new List<double[]> { a, b, a, c, a, b, a });
            double[][] expected = { new double[] { 1, 2, 4 }, c, b, a, new[] { 1, Math.Log(4) } };
            Assert.Equal(expected.Length, stats.Count);
            for (int i = 0; i < expected.Length; i++)
                for (int j = 0; j < expected[i].Length; j++)
                    Near(expected[i][j], stats[i][j], 1e-9);

            List<double[]> empty = null;
            Assert.Equal(new[] { "No feature identified." }, TestHost.Run(() => empty = OAToolsClass.Statistics(new List<double[]>())));
            Assert.Empty(empty);
        }

        [Fact]
        public void Projection_DipLineAndGreatCircleCentre()
        {
            // Equal-area radius of plunge 30: 200 * sqrt2 * sin30 = 141.42, east of centre.
            double x, y;
            f.AngleToXYinProj(f.Vector(90, 30), out x, out y);
            Near(341.42, x); Near(200, y);
            f.AngleToXYinProj(new VectorComponents { x = 0, y = 0, z = 1 }, out x, out y);
            Assert.Equal(new double[] { 200, 200 }, new[] { x, y });
            // The arc of 90/30 passes (341.42, 200), (200, 0) and (200, 400): its centre c on
            // y = 200 has (341.42 - c)^2 = (200 - c)^2 + 200^2, c = 129.29, opposite the dip.
            f.GreatCircleCenterPoint(90, 30, out x, out y, 200, 200);
            Near(129.29, x); Near(200, y);
            f.GreatCircleCenterPoint(0, 30, out x, out y, 200, 200);
            Near(200, x); Near(129.29, y);
        }

        // Azimuth clockwise from north (+dY); GetPositiveTan = atan(|dX|/|dY|).
        [Theory]
        [InlineData(1, 1.7320508, 30, 30)]
        [InlineData(1.7320508, -1, 120, 60)]
        [InlineData(-1, -1.7320508, 210, 30)]
        [InlineData(-1.7320508, 1, 300, 60)]
        [InlineData(1, 0, 90, 90)]
        [InlineData(-1, 0, 270, 90)]
        public void AzimuthHelpers(double dX, double dY, double azimuth, double positiveTan)
        {
            // GetPositiveTan's 3.1415 for pi adds up to 0.01 degree.
            Near(azimuth, OAFunctions.GetAzimuthFrom2Points(dX, dY));
            Near(azimuth, OAFunctions.GetAzimuthFrom2PointsOld(dX, dY));
            Near(positiveTan, OAFunctions.GetPositiveTan(dX, dY));
        }

        [Fact]
        public void Azimuth_EqualPointsGiveMinusOne_StepPointsFromTo()
        {
            Assert.Equal(-1, OAFunctions.GetAzimuthFrom2Points(0, 0));
            Assert.Equal(-1, OAFunctions.GetAzimuthFrom2PointsOld(0, 0));
            Assert.Equal(new double[] { -1, 1, 1 }, new[] { OAFunctions.Step(2, 1), OAFunctions.Step(1, 2), OAFunctions.Step(5, 5) });
        }
    }
}
