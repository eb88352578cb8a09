// Stand-in for Dynamo's DynamoServices (Autodesk.DesignScript.Runtime), ProtoGeometry
// (Autodesk.DesignScript.Geometry), DSCore.Color and RevitServices (the current document and the
// transaction manager), which can't be had here. Only what the library and its callers use; the
// geometry is plain vector maths, lengths in Dynamo's units.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.DesignScript.Runtime
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class MultiReturnAttribute : Attribute
    {
        public MultiReturnAttribute(string[] names) { ReturnKeys = names; }
        public IEnumerable<string> ReturnKeys { get; }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class DefaultArgumentAttribute : Attribute
    {
        public DefaultArgumentAttribute(string argument) { Argument = argument; }
        public string Argument { get; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CanUpdatePeriodicallyAttribute : Attribute
    {
        public CanUpdatePeriodicallyAttribute(bool canUpdatePeriodically) { CanUpdatePeriodically = canUpdatePeriodically; }
        public bool CanUpdatePeriodically { get; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class IsVisibleInDynamoLibraryAttribute : Attribute
    {
        public IsVisibleInDynamoLibraryAttribute(bool visible) { Visible = visible; }
        public bool Visible { get; }
    }
}

namespace DSCore
{
    public class Color
    {
        private Color(int a, int r, int g, int b) { Alpha = a; Red = r; Green = g; Blue = b; }
        public int Alpha { get; }
        public int Red { get; }
        public int Green { get; }
        public int Blue { get; }
        public static Color ByARGB(int a = 255, int r = 0, int g = 0, int b = 0) => new Color(a, r, g, b);
        public override string ToString() => $"Color(Red = {Red}, Green = {Green}, Blue = {Blue}, Alpha = {Alpha})";
    }
}

namespace Autodesk.DesignScript.Geometry
{
    public class TagsContainer
    {
        private readonly Dictionary<string, object> tags = new Dictionary<string, object>();
        public void AddTag(string key, object value) => tags[key] = value;
        public object LookupTag(string key) => tags.TryGetValue(key, out var value) ? value : null;
    }

    public abstract class Geometry : IDisposable
    {
        public TagsContainer Tags { get; } = new TagsContainer();
        /// <summary>
        /// Dispose does nothing in this stub, while in ProtoGeometry it releases the geometry's
        /// native object.
        /// </summary>
        public void Dispose() { }
    }

    public class Vector : Geometry
    {
        protected Vector(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
        public static Vector ByCoordinates(double x, double y, double z) => new Vector(x, y, z);
        public override string ToString() => $"Vector(X = {X:0.000}, Y = {Y:0.000}, Z = {Z:0.000})";
    }

    public class Point : Geometry
    {
        private Point(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public static Point ByCoordinates(double x, double y, double z = 0) => new Point(x, y, z);
        public override string ToString() => $"Point(X = {X:0.000}, Y = {Y:0.000}, Z = {Z:0.000})";
    }

    public class CoordinateSystem : Geometry
    {
        private CoordinateSystem(Point origin, Vector x, Vector y, Vector z) { Origin = origin; XAxis = x; YAxis = y; ZAxis = z; }
        public Point Origin { get; }
        public Vector XAxis { get; }
        public Vector YAxis { get; }
        public Vector ZAxis { get; }
        public static CoordinateSystem Identity() => ByOriginVectors(Point.ByCoordinates(0, 0, 0),
            Vector.ByCoordinates(1, 0, 0), Vector.ByCoordinates(0, 1, 0), Vector.ByCoordinates(0, 0, 1));
        public static CoordinateSystem ByOriginVectors(Point origin, Vector xAxis, Vector yAxis, Vector zAxis) =>
            new CoordinateSystem(origin, xAxis, yAxis, zAxis);
        /// <summary>A point given in this system's axes, in world coordinates.</summary>
        internal Point Apply(double x, double y, double z) => Point.ByCoordinates(
            Origin.X + XAxis.X * x + YAxis.X * y + ZAxis.X * z,
            Origin.Y + XAxis.Y * x + YAxis.Y * y + ZAxis.Y * z,
            Origin.Z + XAxis.Z * x + YAxis.Z * y + ZAxis.Z * z);
    }

    public class Plane : Geometry
    {
        private Plane(Point origin, Vector x, Vector y) { Origin = origin; XAxis = x; YAxis = y; }
        public Point Origin { get; }
        public Vector XAxis { get; }
        public Vector YAxis { get; }
        public static Plane ByOriginXAxisYAxis(Point origin, Vector xAxis, Vector yAxis) => new Plane(origin, xAxis, yAxis);
    }

    public abstract class Curve : Geometry
    {
        public abstract Point StartPoint { get; }
        public abstract Point EndPoint { get; }
    }

    public class Line : Curve
    {
        private readonly Point start, end;
        private Line(Point start, Point end) { this.start = start; this.end = end; }
        public override Point StartPoint => start;
        public override Point EndPoint => end;
        public static Line ByStartPointEndPoint(Point startPoint, Point endPoint) => new Line(startPoint, endPoint);
        public override string ToString() => $"Line(StartPoint = {StartPoint}, EndPoint = {EndPoint})";
    }

    /// <summary>A circular arc; angles in degrees, counter-clockwise about Normal.</summary>
    public class Arc : Curve
    {
        private Arc(Point center, double radius, double startAngle, double sweepAngle, Vector normal)
        { CenterPoint = center; Radius = radius; StartAngle = startAngle; SweepAngle = sweepAngle; Normal = normal; }
        public Point CenterPoint { get; }
        public double Radius { get; }
        public double StartAngle { get; }
        public double SweepAngle { get; }
        public Vector Normal { get; }
        public override Point StartPoint => PointAtAngle(StartAngle);
        public override Point EndPoint => PointAtAngle(StartAngle + SweepAngle);
        public static Arc ByCenterPointRadiusAngle(Point centerPoint, double radius, double startAngle, double endAngle, Vector normal) =>
            new Arc(centerPoint, radius, startAngle, endAngle - startAngle, normal);
        /// <summary>The arc's X direction: world X projected on its plane (world Y for a vertical normal along X).</summary>
        internal Vector XAxis
        {
            get
            {
                var n = Normalized(Normal);
                var x = Math.Abs(n[0]) > 0.9 ? new[] { 0.0, 1, 0 } : new[] { 1.0, 0, 0 };
                var d = x[0] * n[0] + x[1] * n[1] + x[2] * n[2];
                var p = Normalized(new[] { x[0] - d * n[0], x[1] - d * n[1], x[2] - d * n[2] });
                return Vector.ByCoordinates(p[0], p[1], p[2]);
            }
        }
        private Point PointAtAngle(double degrees)
        {
            var n = Normalized(Normal);
            var x = XAxis;
            var y = new[] { n[1] * x.Z - n[2] * x.Y, n[2] * x.X - n[0] * x.Z, n[0] * x.Y - n[1] * x.X };
            var a = degrees * Math.PI / 180.0;
            double c = Math.Cos(a) * Radius, s = Math.Sin(a) * Radius;
            return Point.ByCoordinates(CenterPoint.X + c * x.X + s * y[0], CenterPoint.Y + c * x.Y + s * y[1],
                CenterPoint.Z + c * x.Z + s * y[2]);
        }
        private static double[] Normalized(Vector v) => Normalized(new[] { v.X, v.Y, v.Z });
        private static double[] Normalized(double[] v)
        {
            var l = Math.Sqrt(v[0] * v[0] + v[1] * v[1] + v[2] * v[2]);
            return new[] { v[0] / l, v[1] / l, v[2] / l };
        }
    }

    public class NurbsCurve : Curve
    {
        private readonly Point[] points;
        private NurbsCurve(Point[] points, int degree) { this.points = points; Degree = degree; }
        public int Degree { get; }
        public Point[] ControlPoints() => points.ToArray();
        public override Point StartPoint => points[0];
        public override Point EndPoint => points[points.Length - 1];
        public static NurbsCurve ByControlPoints(IEnumerable<Point> points, int degree = 3) =>
            new NurbsCurve(points.ToArray(), degree);
    }

    /// <summary>An elliptical arc; angles in degrees from the major axis.</summary>
    public class EllipseArc : Curve
    {
        private EllipseArc(Plane plane, double xRadius, double yRadius, double startAngle, double sweepAngle)
        {
            CenterPoint = plane.Origin;
            var xl = plane.XAxis.Length;
            var yl = plane.YAxis.Length;
            MajorAxis = Vector.ByCoordinates(plane.XAxis.X / xl * xRadius, plane.XAxis.Y / xl * xRadius, plane.XAxis.Z / xl * xRadius);
            MinorAxis = Vector.ByCoordinates(plane.YAxis.X / yl * yRadius, plane.YAxis.Y / yl * yRadius, plane.YAxis.Z / yl * yRadius);
            StartAngle = startAngle;
            SweepAngle = sweepAngle;
        }
        public Point CenterPoint { get; }
        public Vector MajorAxis { get; }
        public Vector MinorAxis { get; }
        public double StartAngle { get; }
        public double SweepAngle { get; }
        public override Point StartPoint => PointAtAngle(StartAngle);
        public override Point EndPoint => PointAtAngle(StartAngle + SweepAngle);
        public static EllipseArc ByPlaneRadiiAngles(Plane plane, double xRadius, double yRadius, double startAngle, double sweepAngle) =>
            new EllipseArc(plane, xRadius, yRadius, startAngle, sweepAngle);
        private Point PointAtAngle(double degrees)
        {
            double c = Math.Cos(degrees * Math.PI / 180.0), s = Math.Sin(degrees * Math.PI / 180.0);
            return Point.ByCoordinates(CenterPoint.X + c * MajorAxis.X + s * MinorAxis.X,
                CenterPoint.Y + c * MajorAxis.Y + s * MinorAxis.Y, CenterPoint.Z + c * MajorAxis.Z + s * MinorAxis.Z);
        }
    }

    /// <summary>A box solid: a coordinate system and its local extents.</summary>
    public class Solid : Geometry
    {
        internal Solid(CoordinateSystem cs, double[] min, double[] max) { ContextCoordinateSystem = cs; LocalMin = min; LocalMax = max; }
        public CoordinateSystem ContextCoordinateSystem { get; }
        internal double[] LocalMin { get; }
        internal double[] LocalMax { get; }
        public Point Centroid() => ContextCoordinateSystem.Apply((LocalMin[0] + LocalMax[0]) / 2,
            (LocalMin[1] + LocalMax[1]) / 2, (LocalMin[2] + LocalMax[2]) / 2);
        /// <summary>Makes a box solid of the given local extents; used by the geometry conversions.</summary>
        internal static Solid ByCoordinateSystemExtents(CoordinateSystem cs, double[] min, double[] max) => new Solid(cs, min, max);
    }

    public class Cuboid : Solid
    {
        private Cuboid(CoordinateSystem cs, double[] min, double[] max) : base(cs, min, max) { }
        public static Cuboid ByCorners(Point lowPoint, Point highPoint) => new Cuboid(CoordinateSystem.Identity(),
            new[] { lowPoint.X, lowPoint.Y, lowPoint.Z }, new[] { highPoint.X, highPoint.Y, highPoint.Z });
    }

    /// <summary>A planar four-sided surface.</summary>
    public class Surface : Geometry
    {
        private readonly Point[] corners;
        private Surface(Point[] corners) { this.corners = corners; }
        public static Surface ByPerimeterPoints(IEnumerable<Point> points) => new Surface(points.ToArray());
        public Point[] PerimeterPoints() => corners.ToArray();
    }

    public class BoundingBox : Geometry
    {
        private BoundingBox(Point min, Point max) { MinPoint = min; MaxPoint = max; }
        public Point MinPoint { get; }
        public Point MaxPoint { get; }
        public static BoundingBox ByCorners(Point min, Point max) => new BoundingBox(min, max);
    }
}

namespace RevitServices.Persistence
{
    public class DocumentManager
    {
        public static DocumentManager Instance { get; } = new DocumentManager();
        /// <summary>The document the graph runs on; set by the host.</summary>
        public Autodesk.Revit.DB.Document CurrentDBDocument { get; set; }
    }
}

namespace RevitServices.Transactions
{
    /// <summary>Plain: Dynamo keeps one transaction open across a run, and nothing here is undone.</summary>
    public class TransactionManager
    {
        public static TransactionManager Instance { get; } = new TransactionManager();
        /// <summary>
        /// Opens nothing in this stub, while RevitServices starts a transaction on the document
        /// when none is open, since Revit allows no change to a document outside one.
        /// </summary>
        public void EnsureInTransaction(Autodesk.Revit.DB.Document document) { }
        /// <summary>
        /// Does nothing in this stub, while RevitServices tells its manager that the caller's
        /// transaction work is finished.
        /// </summary>
        public void TransactionTaskDone() { }
    }
}
