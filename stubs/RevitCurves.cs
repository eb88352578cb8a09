// Stand-in for Revit's API (Autodesk.Revit.DB), which can't be had here: geometry objects and
// curves (line, arc, ellipse, NURBS and Hermite splines, polyline) that compute from their
// definition. Intersections are exact for lines and arcs; other kinds work on a fine tessellation.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum SetComparisonResult { Superset = 8, Subset = 16, Equal = 32, Disjoint = 64, Overlap = 128 }

    public abstract class GeometryObject : IDisposable
    {
        public ElementId GraphicsStyleId { get; set; } = ElementId.InvalidElementId;
        /// <summary>
        /// Dispose has an empty body in this stub, unlike Revit, where disposing a geometry object
        /// releases the native data behind it.
        /// </summary>
        public void Dispose() { }

        /// <summary>Points that bound the object, for boxes.</summary>
        internal static IEnumerable<XYZ> PointsOf(GeometryObject geometry)
        {
            switch (geometry)
            {
                case Curve curve: return curve.Tessellate();
                case PolyLine polyLine: return polyLine.GetCoordinates();
                case Solid solid: return solid.Corners();
                case GeometryInstance instance: return instance.GetInstanceGeometry().SelectMany(PointsOf);
                default: return Enumerable.Empty<XYZ>();
            }
        }

        internal abstract GeometryObject Transformed(Transform transform);
    }

    public class GeometryElement : IEnumerable<GeometryObject>
    {
        private readonly List<GeometryObject> objects;
        internal GeometryElement(IEnumerable<GeometryObject> objects) { this.objects = objects.ToList(); }
        public IEnumerator<GeometryObject> GetEnumerator() => objects.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class GeometryInstance : GeometryObject
    {
        private readonly List<GeometryObject> symbolGeometry;
        internal GeometryInstance(IEnumerable<GeometryObject> symbolGeometry, Transform transform)
        { this.symbolGeometry = symbolGeometry.ToList(); Transform = transform; }
        public Transform Transform { get; }
        public GeometryElement GetSymbolGeometry() => new GeometryElement(symbolGeometry);
        public GeometryElement GetInstanceGeometry() => new GeometryElement(symbolGeometry.Select(g => g.Transformed(Transform)));
        internal override GeometryObject Transformed(Transform transform) => new GeometryInstance(symbolGeometry, transform.Multiply(Transform));
    }

    public class PolyLine : GeometryObject
    {
        private readonly List<XYZ> coordinates;
        private PolyLine(IEnumerable<XYZ> coordinates) { this.coordinates = coordinates.ToList(); }
        public static PolyLine Create(IList<XYZ> coordinates) => new PolyLine(coordinates);
        public int NumberOfCoordinates => coordinates.Count;
        public IList<XYZ> GetCoordinates() => coordinates.ToList();
        internal override GeometryObject Transformed(Transform transform) =>
            new PolyLine(coordinates.Select(transform.OfPoint)) { GraphicsStyleId = GraphicsStyleId };
    }

    public class IntersectionResult
    {
        internal IntersectionResult(XYZ point) { XYZPoint = point; }
        public XYZ XYZPoint { get; }
    }

    public class IntersectionResultArray : IEnumerable<IntersectionResult>
    {
        private readonly List<IntersectionResult> results = new List<IntersectionResult>();
        public int Size => results.Count;
        public IntersectionResult this[int index] => results[index];
        internal void Append(XYZ point) => results.Add(new IntersectionResult(point));
        public IEnumerator<IntersectionResult> GetEnumerator() => results.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class Curve : GeometryObject
    {
        internal const double Tolerance = 1e-6;
        private const int Segments = 256;
        private double start, end;

        protected Curve(double start, double end, bool bound) { this.start = start; this.end = end; IsBound = bound; }

        /// <summary>The point at a raw parameter.</summary>
        internal abstract XYZ At(double parameter);
        /// <summary>The parameter range of the unbound curve: a period, or a line's long stretch.</summary>
        internal abstract double UnboundStart { get; }
        internal abstract double UnboundEnd { get; }
        internal abstract Curve Copy();
        internal abstract Curve TransformedCurve(Transform transform);
        internal override GeometryObject Transformed(Transform transform)
        {
            var curve = TransformedCurve(transform);
            curve.GraphicsStyleId = GraphicsStyleId;
            return curve;
        }

        public bool IsBound { get; private set; }
        public virtual bool IsCyclic => false;
        public virtual double Period => throw new InvalidOperationException("The curve is not periodic.");
        internal double StartParameter => IsBound ? start : UnboundStart;
        internal double EndParameter => IsBound ? end : UnboundEnd;
        public double GetEndParameter(int index) => index == 0 ? StartParameter : EndParameter;

        public void MakeBound(double startParameter, double endParameter)
        {
            if (endParameter <= startParameter) throw new ArgumentException("The end parameter must follow the start parameter.");
            start = startParameter;
            end = endParameter;
            IsBound = true;
        }

        public void MakeUnbound() => IsBound = false;

        public XYZ GetEndPoint(int index)
        {
            if (!IsBound) throw new InvalidOperationException("An unbound curve has no end points.");
            return At(index == 0 ? start : end);
        }

        public XYZ Evaluate(double parameter, bool normalized) =>
            At(normalized ? StartParameter + parameter * (EndParameter - StartParameter) : parameter);

        /// <summary>Origin is the point and BasisX the unit tangent, in the direction of the parameter.</summary>
        public Transform ComputeDerivatives(double parameter, bool normalized)
        {
            var t = normalized ? StartParameter + parameter * (EndParameter - StartParameter) : parameter;
            var h = (EndParameter - StartParameter) * 1e-6;
            var tangent = At(t + h).Subtract(At(t - h)).Normalize();
            var result = Transform.Identity;
            result.Origin = At(t);
            // BasisX is scaled to unit length here, and BasisY and BasisZ stay at the identity
            // axes, unlike Revit, where BasisX holds the first derivative at its true length and
            // BasisY the second derivative.
            result.BasisX = tangent;
            return result;
        }

        /// <summary>
        /// Curves that do not override this, such as ellipses and both spline kinds, get a length
        /// summed over a 256-segment tessellation in this stub, unlike Revit, which gives the exact
        /// length.
        /// </summary>
        public virtual double Length => Pairs(Tessellate()).Sum(p => p.Item1.DistanceTo(p.Item2));

        public IList<XYZ> Tessellate()
        {
            var points = new List<XYZ>();
            // Every curve gives 257 evenly spaced points here, a line included, unlike Revit,
            // which returns only a line's two end points and spaces the points on other curves by
            // curvature.
            for (var i = 0; i <= Segments; i++) points.Add(Evaluate((double)i / Segments, true));
            return points;
        }

        public Curve Clone() { var copy = Copy(); copy.GraphicsStyleId = GraphicsStyleId; return copy; }

        /// <summary>The unbound copy given, bound as this curve is.</summary>
        internal Curve Bounded(Curve copy)
        {
            if (IsBound) copy.MakeBound(StartParameter, EndParameter);
            return copy;
        }

        public Curve CreateTransformed(Transform transform) => (Curve)Transformed(transform);

        /// <summary>The distance from a point to the curve.</summary>
        internal virtual double DistanceTo(XYZ point) =>
            Pairs(Tessellate()).Min(p => SegmentDistance(point, p.Item1, p.Item2));

        /// <summary>
        /// Equal when both trace the same path (either direction); Subset or Superset when one
        /// holds the other; Overlap when they meet at points or overlap in part; else Disjoint.
        /// </summary>
        public SetComparisonResult Intersect(Curve curve) => Intersect(curve, out _);

        public SetComparisonResult Intersect(Curve curve, out IntersectionResultArray resultArray)
        {
            resultArray = new IntersectionResultArray();
            var tolerance = Math.Max(Tolerance, ComparisonTolerance(curve));
            var thisOnOther = Samples().All(p => curve.DistanceTo(p) <= tolerance);
            var otherOnThis = curve.Samples().All(p => DistanceTo(p) <= tolerance);
            if (thisOnOther && otherOnThis) return SetComparisonResult.Equal;
            if (SameConic(curve) && (Samples().Any(p => curve.DistanceTo(p) <= tolerance)
                                     || curve.Samples().Any(p => DistanceTo(p) <= tolerance)))
                return SetComparisonResult.Equal;
            if (thisOnOther) return SetComparisonResult.Subset;
            if (otherOnThis) return SetComparisonResult.Superset;
            foreach (var point in IntersectionPoints(curve, tolerance)) resultArray.Append(point);
            return resultArray.Size > 0 ? SetComparisonResult.Overlap : SetComparisonResult.Disjoint;
        }

        /// <summary>Arcs or ellipses of one circle or ellipse: Revit calls them Equal when their spans overlap.</summary>
        internal virtual bool SameConic(Curve other) => false;

        private double ComparisonTolerance(Curve other) =>
            IsExact && other.IsExact ? Tolerance : Math.Max(Length, other.Length) * 1e-4;

        internal virtual bool IsExact => false;

        internal IEnumerable<XYZ> Samples()
        {
            for (var i = 0; i <= 16; i++) yield return Evaluate(i / 16.0, true);
        }

        internal virtual List<XYZ> IntersectionPoints(Curve other, double tolerance)
        {
            var points = new List<XYZ>();
            foreach (var a in Pairs(Tessellate()))
                foreach (var b in Pairs(other.Tessellate()))
                {
                    var p = SegmentIntersection(a.Item1, a.Item2, b.Item1, b.Item2, tolerance);
                    if (p != null && !points.Any(q => q.IsAlmostEqualTo(p, tolerance * 10))) points.Add(p);
                }
            return points;
        }

        internal static IEnumerable<Tuple<XYZ, XYZ>> Pairs(IList<XYZ> points)
        {
            for (var i = 0; i + 1 < points.Count; i++) yield return Tuple.Create(points[i], points[i + 1]);
        }

        internal static double SegmentDistance(XYZ p, XYZ a, XYZ b)
        {
            var ab = b.Subtract(a);
            var l = ab.DotProduct(ab);
            var t = l < 1e-18 ? 0 : Math.Max(0, Math.Min(1, p.Subtract(a).DotProduct(ab) / l));
            return p.DistanceTo(a.Add(ab.Multiply(t)));
        }

        /// <summary>The meeting point of two segments that cross, or null.</summary>
        internal static XYZ SegmentIntersection(XYZ a0, XYZ a1, XYZ b0, XYZ b1, double tolerance)
        {
            var u = a1.Subtract(a0);
            var v = b1.Subtract(b0);
            var w = a0.Subtract(b0);
            double a = u.DotProduct(u), b = u.DotProduct(v), c = v.DotProduct(v), d = u.DotProduct(w), e = v.DotProduct(w);
            var den = a * c - b * b;
            if (den < 1e-18) return null;
            var s = (b * e - c * d) / den;
            var t = (a * e - b * d) / den;
            if (s < -1e-9 || s > 1 + 1e-9 || t < -1e-9 || t > 1 + 1e-9) return null;
            var p = a0.Add(u.Multiply(s));
            var q = b0.Add(v.Multiply(t));
            return p.DistanceTo(q) <= tolerance ? p : null;
        }
    }

    public class Line : Curve
    {
        /// <summary>
        /// An unbound line in this stub runs only this far on each side of its origin, unlike
        /// Revit, where an unbound line is infinite.
        /// </summary>
        private const double Reach = 1e4;
        private readonly XYZ origin, direction;

        private Line(XYZ origin, XYZ direction, double start, double end, bool bound) : base(start, end, bound)
        { this.origin = origin; this.direction = direction; }

        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
        {
            var length = endpoint1.DistanceTo(endpoint2);
            if (length < 1.0 / 256.0) throw new ArgumentException("The curve is too short.");
            return new Line(endpoint1, endpoint2.Subtract(endpoint1).Normalize(), 0, length, true);
        }

        public XYZ Origin => IsBound ? At(StartParameter) : origin;
        public XYZ Direction => direction;
        internal override XYZ At(double parameter) => origin.Add(direction.Multiply(parameter));
        internal override double UnboundStart => -Reach;
        internal override double UnboundEnd => Reach;
        internal override Curve Copy() => Bounded(new Line(origin, direction, 0, 1, false));
        internal override bool IsExact => true;
        public override double Length => EndParameter - StartParameter;

        internal override Curve TransformedCurve(Transform transform) =>
            Bounded(new Line(transform.OfPoint(origin), transform.OfVector(direction), 0, 1, false));

        internal double ParameterOf(XYZ point) => point.Subtract(origin).DotProduct(direction);

        internal override double DistanceTo(XYZ point)
        {
            var t = Math.Max(StartParameter, Math.Min(EndParameter, ParameterOf(point)));
            return point.DistanceTo(At(t));
        }

        internal override List<XYZ> IntersectionPoints(Curve other, double tolerance)
        {
            if (other is Line line)
            {
                if (direction.CrossProduct(line.direction).GetLength() < 1e-9)
                {
                    // Collinear lines that overlap in part meet along the shared stretch: its ends.
                    if (line.DistanceToInfinite(origin) > tolerance) return new List<XYZ>();
                    var a = Math.Max(StartParameter, Math.Min(ParameterOf(line.Evaluate(0, true)), ParameterOf(line.Evaluate(1, true))));
                    var b = Math.Min(EndParameter, Math.Max(ParameterOf(line.Evaluate(0, true)), ParameterOf(line.Evaluate(1, true))));
                    if (b < a - tolerance) return new List<XYZ>();
                    return b - a <= tolerance ? new List<XYZ> { At(a) } : new List<XYZ> { At(a), At(b) };
                }
                var p = SegmentIntersection(Evaluate(0, true), Evaluate(1, true), line.Evaluate(0, true), line.Evaluate(1, true), tolerance);
                return p == null ? new List<XYZ>() : new List<XYZ> { p };
            }
            if (other is Arc arc) return arc.IntersectionPoints(this, tolerance);
            return base.IntersectionPoints(other, tolerance);
        }

        internal double DistanceToInfinite(XYZ point) => point.DistanceTo(At(ParameterOf(point)));
    }

    /// <summary>A circular arc: parameters are angles in radians from XDirection towards YDirection.</summary>
    public class Arc : Curve
    {
        private readonly XYZ center, xAxis, yAxis;
        private readonly double radius;

        private Arc(XYZ center, double radius, XYZ xAxis, XYZ yAxis, double start, double end, bool bound) : base(start, end, bound)
        { this.center = center; this.radius = radius; this.xAxis = xAxis.Normalize(); this.yAxis = yAxis.Normalize(); }

        public static Arc Create(XYZ center, double radius, double startAngle, double endAngle, XYZ xAxis, XYZ yAxis) =>
            new Arc(center, radius, xAxis, yAxis, startAngle, endAngle, true);

        public static Arc Create(Plane plane, double radius, double startAngle, double endAngle) =>
            Create(plane.Origin, radius, startAngle, endAngle, plane.XVec, plane.YVec);

        /// <summary>The arc through three points, from end0 to end1 through pointOnArc.</summary>
        public static Arc Create(XYZ end0, XYZ end1, XYZ pointOnArc)
        {
            var a = pointOnArc.Subtract(end0);
            var b = end1.Subtract(end0);
            var n = a.CrossProduct(b);
            if (n.GetLength() < 1e-12) throw new ArgumentException("The points are collinear.");
            var center = end0.Add(n.CrossProduct(a).Multiply(b.DotProduct(b)).Add(b.CrossProduct(n).Multiply(a.DotProduct(a)))
                .Divide(2 * n.DotProduct(n)));
            var x = end0.Subtract(center).Normalize();
            var y = n.Normalize().CrossProduct(x);
            var arc = new Arc(center, end0.DistanceTo(center), x, y, 0, 1, false);
            var endAngle = arc.AngleOf(end1);
            if (arc.AngleOf(pointOnArc) > endAngle)
            {
                y = y.Negate();
                arc = new Arc(center, arc.radius, x, y, 0, 1, false);
                endAngle = arc.AngleOf(end1);
            }
            arc.MakeBound(0, endAngle);
            return arc;
        }

        public XYZ Center => center;
        public double Radius => radius;
        public XYZ XDirection => xAxis;
        public XYZ YDirection => yAxis;
        public XYZ Normal => xAxis.CrossProduct(yAxis);
        public override bool IsCyclic => true;
        public override double Period => 2 * Math.PI;
        internal override XYZ At(double t) => center.Add(xAxis.Multiply(radius * Math.Cos(t))).Add(yAxis.Multiply(radius * Math.Sin(t)));
        internal override double UnboundStart => 0;
        internal override double UnboundEnd => 2 * Math.PI;
        internal override bool IsExact => true;
        public override double Length => radius * (EndParameter - StartParameter);
        internal override Curve Copy() => Bounded(new Arc(center, radius, xAxis, yAxis, 0, 1, false));

        /// <summary>
        /// The radius is kept as it is and the axes are normalized, so any scale in the transform
        /// is lost, unlike Revit, where the transformed arc takes on the transform's scale.
        /// </summary>
        internal override Curve TransformedCurve(Transform transform) =>
            Bounded(new Arc(transform.OfPoint(center), radius, transform.OfVector(xAxis), transform.OfVector(yAxis), 0, 1, false));

        /// <summary>The angle of a point's projection, 0 to 2 pi.</summary>
        internal double AngleOf(XYZ point)
        {
            var v = point.Subtract(center);
            var angle = Math.Atan2(v.DotProduct(yAxis), v.DotProduct(xAxis));
            return angle < 0 ? angle + 2 * Math.PI : angle;
        }

        internal bool OnSpan(double angle)
        {
            var a = angle - StartParameter;
            a -= 2 * Math.PI * Math.Floor(a / (2 * Math.PI));
            return a <= EndParameter - StartParameter + 1e-9 || a >= 2 * Math.PI - 1e-9;
        }

        internal override double DistanceTo(XYZ point)
        {
            var v = point.Subtract(center);
            var inPlane = xAxis.Multiply(v.DotProduct(xAxis)).Add(yAxis.Multiply(v.DotProduct(yAxis)));
            if (OnSpan(AngleOf(point)) && inPlane.GetLength() > 1e-12)
                return point.DistanceTo(center.Add(inPlane.Normalize().Multiply(radius)));
            return Math.Min(point.DistanceTo(Evaluate(0, true)), point.DistanceTo(Evaluate(1, true)));
        }

        internal override bool SameConic(Curve other) =>
            other is Arc arc && arc.center.IsAlmostEqualTo(center, Tolerance) && Math.Abs(arc.radius - radius) < Tolerance
            && arc.Normal.CrossProduct(Normal).GetLength() < 1e-9;

        internal override List<XYZ> IntersectionPoints(Curve other, double tolerance)
        {
            var candidates = new List<XYZ>();
            var n = Normal;
            if (other is Line line)
            {
                var d = line.Direction;
                var dn = d.DotProduct(n);
                var origin = line.Evaluate(0, true);
                if (Math.Abs(dn) > 1e-12)
                {
                    candidates.Add(origin.Add(d.Multiply(center.Subtract(origin).DotProduct(n) / dn)));
                }
                else if (Math.Abs(origin.Subtract(center).DotProduct(n)) <= tolerance)
                {
                    // In the arc's plane: |origin + t d - center| = radius.
                    var w = origin.Subtract(center);
                    double b = w.DotProduct(d), c = w.DotProduct(w) - radius * radius, disc = b * b - c;
                    if (disc >= -tolerance)
                    {
                        var root = Math.Sqrt(Math.Max(0, disc));
                        candidates.Add(origin.Add(d.Multiply(-b - root)));
                        if (root > 1e-9) candidates.Add(origin.Add(d.Multiply(-b + root)));
                    }
                }
            }
            else if (other is Arc arc)
            {
                if (arc.Normal.CrossProduct(n).GetLength() < 1e-9 && Math.Abs(arc.center.Subtract(center).DotProduct(n)) <= tolerance)
                {
                    // Two circles in one plane.
                    var between = arc.center.Subtract(center);
                    var d = between.GetLength();
                    if (d > 1e-12 && d <= radius + arc.radius + tolerance && d >= Math.Abs(radius - arc.radius) - tolerance)
                    {
                        var a = (radius * radius - arc.radius * arc.radius + d * d) / (2 * d);
                        var h = Math.Sqrt(Math.Max(0, radius * radius - a * a));
                        var u = between.Normalize();
                        var mid = center.Add(u.Multiply(a));
                        var perpendicular = n.CrossProduct(u);
                        candidates.Add(mid.Add(perpendicular.Multiply(h)));
                        if (h > 1e-9) candidates.Add(mid.Subtract(perpendicular.Multiply(h)));
                    }
                }
                else
                {
                    return base.IntersectionPoints(other, tolerance);
                }
            }
            else
            {
                return base.IntersectionPoints(other, tolerance);
            }
            return candidates.Where(p => DistanceTo(p) <= tolerance && other.DistanceTo(p) <= tolerance).ToList();
        }
    }

    /// <summary>An ellipse or elliptical arc: parameters are angles in radians from XDirection.</summary>
    public class Ellipse : Curve
    {
        private readonly XYZ center, xAxis, yAxis;
        private readonly double radiusX, radiusY;

        private Ellipse(XYZ center, double rx, double ry, XYZ x, XYZ y, double start, double end, bool bound) : base(start, end, bound)
        { this.center = center; radiusX = rx; radiusY = ry; xAxis = x.Normalize(); yAxis = y.Normalize(); }

        public static Curve CreateCurve(XYZ center, double xRadius, double yRadius, XYZ xAxis, XYZ yAxis, double startParameter, double endParameter)
        {
            if (Math.Abs(xRadius - yRadius) < 1e-9)
                return Arc.Create(center, xRadius, startParameter, endParameter, xAxis, yAxis);
            return new Ellipse(center, xRadius, yRadius, xAxis, yAxis, startParameter, endParameter, true);
        }

        public XYZ Center => center;
        public double RadiusX => radiusX;
        public double RadiusY => radiusY;
        public XYZ XDirection => xAxis;
        public XYZ YDirection => yAxis;
        public override bool IsCyclic => true;
        public override double Period => 2 * Math.PI;
        internal override XYZ At(double t) => center.Add(xAxis.Multiply(radiusX * Math.Cos(t))).Add(yAxis.Multiply(radiusY * Math.Sin(t)));
        internal override double UnboundStart => 0;
        internal override double UnboundEnd => 2 * Math.PI;

        internal override Curve Copy() => Bounded(new Ellipse(center, radiusX, radiusY, xAxis, yAxis, 0, 1, false));

        /// <summary>
        /// Both radii are kept as they are, so a scaling transform leaves the ellipse's size
        /// unchanged, unlike Revit, which scales it.
        /// </summary>
        internal override Curve TransformedCurve(Transform transform) => Bounded(new Ellipse(transform.OfPoint(center), radiusX, radiusY,
            transform.OfVector(xAxis), transform.OfVector(yAxis), 0, 1, false));

        internal override bool SameConic(Curve other) =>
            other is Ellipse e && e.center.IsAlmostEqualTo(center, Tolerance) && Math.Abs(e.radiusX - radiusX) < Tolerance
            && Math.Abs(e.radiusY - radiusY) < Tolerance && e.xAxis.CrossProduct(xAxis).GetLength() < 1e-9
            && e.yAxis.CrossProduct(yAxis).GetLength() < 1e-9;
    }

    /// <summary>A clamped B-spline of the given degree over its control points, parameter 0 to 1.</summary>
    public class NurbSpline : Curve
    {
        private readonly List<XYZ> controlPoints;
        private readonly double[] knots;

        private NurbSpline(IList<XYZ> controlPoints, int degree) : base(0, 1, true)
        {
            this.controlPoints = controlPoints.ToList();
            Degree = Math.Min(degree, controlPoints.Count - 1);
            var n = controlPoints.Count;
            knots = new double[n + Degree + 1];
            for (var i = 0; i < knots.Length; i++)
                knots[i] = i <= Degree ? 0 : i >= n ? 1 : (double)(i - Degree) / (n - Degree);
        }

        /// <summary>
        /// The knots argument is ignored in this stub, and a uniform clamped knot vector is built
        /// instead, unlike Revit, which uses and checks the knots given.
        /// </summary>
        public static NurbSpline CreateCurve(int degree, IList<double> knots, IList<XYZ> controlPoints) => new NurbSpline(controlPoints, degree);

        /// <summary>A degree-1 spline through the Hermite spline's tessellation.</summary>
        public static NurbSpline Create(HermiteSpline hermiteSpline)
        {
            // The result is a degree-1 spline through 257 sampled points, so it only approximates
            // the Hermite curve, unlike Revit, which returns a spline that follows it exactly.
            var spline = new NurbSpline(hermiteSpline.Tessellate(), 1) { GraphicsStyleId = hermiteSpline.GraphicsStyleId };
            return spline;
        }

        public int Degree { get; }
        public IList<XYZ> CtrlPoints => controlPoints.ToList();
        internal override double UnboundStart => 0;
        internal override double UnboundEnd => 1;

        internal override XYZ At(double t)
        {
            t = Math.Max(0, Math.Min(1, t));
            var n = controlPoints.Count;
            var span = Degree;
            while (span < n - 1 && knots[span + 1] <= t) span++;
            var d = new XYZ[Degree + 1];
            for (var j = 0; j <= Degree; j++) d[j] = controlPoints[j + span - Degree];
            for (var r = 1; r <= Degree; r++)
                for (var j = Degree; j >= r; j--)
                {
                    var i = j + span - Degree;
                    var den = knots[i + Degree - r + 1] - knots[i];
                    var alpha = den < 1e-12 ? 0 : (t - knots[i]) / den;
                    d[j] = d[j - 1].Multiply(1 - alpha).Add(d[j].Multiply(alpha));
                }
            return d[Degree];
        }

        /// <summary>
        /// The copy is always bound over 0 to 1, so bounds set earlier with MakeBound are lost,
        /// unlike Revit's Clone, which keeps them; the same holds for the Hermite spline's copy and
        /// for both splines' transformed curves.
        /// </summary>
        internal override Curve Copy() => new NurbSpline(controlPoints, Degree);
        internal override Curve TransformedCurve(Transform transform) => new NurbSpline(controlPoints.Select(transform.OfPoint).ToList(), Degree);
    }

    /// <summary>A spline through its points (Catmull-Rom), parameter 0 to 1.</summary>
    public class HermiteSpline : Curve
    {
        private readonly List<XYZ> points;
        private HermiteSpline(IList<XYZ> points) : base(0, 1, true) { this.points = points.ToList(); }
        /// <summary>
        /// The periodic argument is ignored in this stub, so the curve stays open, unlike Revit,
        /// which builds a closed periodic spline when it is true.
        /// </summary>
        public static HermiteSpline Create(IList<XYZ> controlPoints, bool periodic) => new HermiteSpline(controlPoints);
        internal override double UnboundStart => 0;
        internal override double UnboundEnd => 1;

        internal override XYZ At(double t)
        {
            t = Math.Max(0, Math.Min(1, t)) * (points.Count - 1);
            var i = Math.Min((int)Math.Floor(t), points.Count - 2);
            var u = t - i;
            XYZ P(int k) => points[Math.Max(0, Math.Min(points.Count - 1, k))];
            XYZ p0 = P(i - 1), p1 = P(i), p2 = P(i + 1), p3 = P(i + 2);
            var m1 = p2.Subtract(p0).Multiply(0.5);
            var m2 = p3.Subtract(p1).Multiply(0.5);
            double u2 = u * u, u3 = u2 * u;
            return p1.Multiply(2 * u3 - 3 * u2 + 1).Add(m1.Multiply(u3 - 2 * u2 + u))
                .Add(p2.Multiply(-2 * u3 + 3 * u2)).Add(m2.Multiply(u3 - u2));
        }

        internal override Curve Copy() => new HermiteSpline(points);
        internal override Curve TransformedCurve(Transform transform) => new HermiteSpline(points.Select(transform.OfPoint).ToList());
    }
}
