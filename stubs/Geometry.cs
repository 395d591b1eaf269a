// Stand-in for the host's object model (geometry): plain in-memory shapes,
// see the README's stubs/ section.
using System;
using System.Collections.Generic;

namespace ESRI.ArcGIS.Geometry
{
    public enum esriGeometryType { esriGeometryPoint = 1, esriGeometryMultipoint = 2, esriGeometryPolyline = 3, esriGeometryPolygon = 4 }
    public enum esriArcOrientation { esriArcClockwise, esriArcCounterClockwise }

    public interface ISpatialReference { }
    public class UnknownCoordinateSystemClass : ISpatialReference { }

    public interface IGeometry { IEnvelope Envelope { get; } }
    public interface IPoint : IGeometry { double X { get; set; } double Y { get; set; } }
    public interface Point : IPoint { }
    public interface IConstructPoint { void ConstructAngleDistance(IPoint p, double inAngle, double distance); }
    public interface IEnvelope : IGeometry
    {
        double XMin { get; }
        double YMin { get; }
        double XMax { get; }
        double YMax { get; }
        void PutCoords(double xMin, double yMin, double xMax, double yMax);
    }
    public interface ISegment { IPoint FromPoint { get; } IPoint ToPoint { get; } double Length { get; } }
    public interface ILine : ISegment { }
    public interface ICircularArc : ISegment
    {
        IPoint CenterPoint { get; }
        void PutCoords(IPoint centerPoint, IPoint fromPoint, IPoint toPoint, esriArcOrientation arcOrientation);
    }
    public interface IPointCollection { void AddPoint(IPoint inPoint, ref object before, ref object after); }
    public interface ISegmentCollection
    {
        int SegmentCount { get; }
        ISegment get_Segment(int i);
        void AddSegment(ISegment inSegment, ref object before, ref object after);
    }
    public interface IPolyline : IGeometry { double Length { get; } IPoint FromPoint { get; } IPoint ToPoint { get; } }
    public interface IMultipoint : IGeometry { }
    public interface IVector3D { double Azimuth { get; } void ConstructDifference(IPoint a, IPoint b); }
    public interface IEnumGeometry { IGeometry Next(); void Reset(); }
    public interface IGeometryFactory { IGeometry CreateGeometryFromEnumerator(IEnumGeometry geometries); }

    public class PointClass : Point, IConstructPoint
    {
        public double X { get; set; }
        public double Y { get; set; }
        public IEnvelope Envelope { get { return EnvelopeClass.Around(new IPoint[] { this }); } }

        // Angle in radians counter-clockwise from +X.
        public void ConstructAngleDistance(IPoint p, double inAngle, double distance)
        {
            X = p.X + distance * Math.Cos(inAngle);
            Y = p.Y + distance * Math.Sin(inAngle);
        }

        internal static PointClass Copy(IPoint p) { return new PointClass { X = p.X, Y = p.Y }; }
    }

    public class EnvelopeClass : IEnvelope
    {
        public double XMin { get; private set; }
        public double YMin { get; private set; }
        public double XMax { get; private set; }
        public double YMax { get; private set; }
        public IEnvelope Envelope { get { return this; } }

        public void PutCoords(double xMin, double yMin, double xMax, double yMax)
        {
            XMin = xMin; YMin = yMin; XMax = xMax; YMax = yMax;
        }

        internal static EnvelopeClass Around(IEnumerable<IPoint> points)
        {
            EnvelopeClass env = null;
            foreach (IPoint p in points)
            {
                if (env == null) { env = new EnvelopeClass(); env.PutCoords(p.X, p.Y, p.X, p.Y); }
                else env.PutCoords(Math.Min(env.XMin, p.X), Math.Min(env.YMin, p.Y), Math.Max(env.XMax, p.X), Math.Max(env.YMax, p.Y));
            }
            return env;
        }
    }

    public class LineClass : ILine
    {
        public IPoint FromPoint { get; set; }
        public IPoint ToPoint { get; set; }
        public double Length { get { return Math.Sqrt(Math.Pow(ToPoint.X - FromPoint.X, 2) + Math.Pow(ToPoint.Y - FromPoint.Y, 2)); } }
    }

    public class CircularArcClass : ICircularArc
    {
        public IPoint CenterPoint { get; private set; }
        public IPoint FromPoint { get; private set; }
        public IPoint ToPoint { get; private set; }
        private bool isClockwise;

        public void PutCoords(IPoint centerPoint, IPoint fromPoint, IPoint toPoint, esriArcOrientation arcOrientation)
        {
            CenterPoint = PointClass.Copy(centerPoint);
            FromPoint = PointClass.Copy(fromPoint);
            ToPoint = PointClass.Copy(toPoint);
            isClockwise = arcOrientation == esriArcOrientation.esriArcClockwise;
        }

        // Radius times the angle swept from FromPoint to ToPoint in the arc's direction.
        public double Length
        {
            get
            {
                double a1 = Math.Atan2(FromPoint.Y - CenterPoint.Y, FromPoint.X - CenterPoint.X);
                double a2 = Math.Atan2(ToPoint.Y - CenterPoint.Y, ToPoint.X - CenterPoint.X);
                double sweep = isClockwise ? a1 - a2 : a2 - a1;
                while (sweep <= 0) sweep += 2 * Math.PI;
                double radius = Math.Sqrt(Math.Pow(FromPoint.X - CenterPoint.X, 2) + Math.Pow(FromPoint.Y - CenterPoint.Y, 2));
                return radius * sweep;
            }
        }
    }

    // A list of points; read back by tests and the example through PointCount and get_Point.
    public abstract class PointListGeometry : IPointCollection, IGeometry
    {
        private readonly List<IPoint> points = new List<IPoint>();

        public void AddPoint(IPoint inPoint, ref object before, ref object after) { points.Add(PointClass.Copy(inPoint)); }
        public int PointCount { get { return points.Count; } }
        public IPoint get_Point(int i) { return points[i]; }
        public IEnvelope Envelope { get { return EnvelopeClass.Around(points); } }
    }

    public class MultipointClass : PointListGeometry, IMultipoint { }

    /// <summary>
    /// Only holds points. Unlike the ArcObjects PolygonClass, it has no rings and no IArea, so area
    /// and ring closure can't be read from it.
    /// </summary>
    public class PolygonClass : PointListGeometry { }

    // Segments joined end to end; AddPoint adds a line segment from the last point.
    public class PolylineClass : IPolyline, IPointCollection, ISegmentCollection
    {
        private readonly List<ISegment> segments = new List<ISegment>();
        private IPoint firstPoint;

        public void AddPoint(IPoint inPoint, ref object before, ref object after)
        {
            IPoint last = segments.Count > 0 ? segments[segments.Count - 1].ToPoint : firstPoint;
            if (last == null) firstPoint = PointClass.Copy(inPoint);
            else segments.Add(new LineClass { FromPoint = last, ToPoint = PointClass.Copy(inPoint) });
        }

        public void AddSegment(ISegment inSegment, ref object before, ref object after) { segments.Add(inSegment); }
        public int SegmentCount { get { return segments.Count; } }
        public ISegment get_Segment(int i) { return segments[i]; }
        public IPoint FromPoint { get { return segments.Count > 0 ? segments[0].FromPoint : firstPoint; } }
        public IPoint ToPoint { get { return segments.Count > 0 ? segments[segments.Count - 1].ToPoint : firstPoint; } }

        public double Length
        {
            get
            {
                double length = 0;
                foreach (ISegment s in segments) length += s.Length;
                return length;
            }
        }

        public IEnvelope Envelope
        {
            get
            {
                List<IPoint> ends = new List<IPoint>();
                if (FromPoint != null) ends.Add(FromPoint);
                foreach (ISegment s in segments) ends.Add(s.ToPoint);
                return EnvelopeClass.Around(ends);
            }
        }
    }

    public class Vector3DClass : IVector3D
    {
        private double dx, dy;

        public void ConstructDifference(IPoint a, IPoint b) { dx = a.X - b.X; dy = a.Y - b.Y; }

        // Radians clockwise from north (+Y), 0 to 2 pi.
        public double Azimuth
        {
            get
            {
                double az = Math.Atan2(dx, dy);
                return az < 0 ? az + 2 * Math.PI : az;
            }
        }
    }

    public class GeometryEnvironmentClass : IGeometryFactory
    {
        // A geometry whose envelope covers every enumerated geometry.
        public IGeometry CreateGeometryFromEnumerator(IEnumGeometry geometries)
        {
            // Each enumerated geometry adds only the two corners of its envelope, so only the
            // result's envelope is meaningful. ArcObjects builds the result from the geometries'
            // own parts.
            MultipointClass all = new MultipointClass();
            object missing = Type.Missing;
            geometries.Reset();
            IGeometry g;
            while ((g = geometries.Next()) != null)
            {
                IEnvelope e = g.Envelope;
                all.AddPoint(new PointClass { X = e.XMin, Y = e.YMin }, ref missing, ref missing);
                all.AddPoint(new PointClass { X = e.XMax, Y = e.YMax }, ref missing, ref missing);
            }
            return all;
        }
    }
}
