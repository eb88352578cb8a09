// Stand-in for Revit's API (Autodesk.Revit.DB), which can't be had here: a solid is an oriented
// box (a transform and local extents), with its faces, edges and the tests the filters need.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Models every solid as an oriented box: Frame carries local coordinates into the model, and
    /// the eight corners come from Local, where bits 1, 2 and 4 of the index pick Max over Min in
    /// X, Y and Z. Faces, edges, the centroid and the bounding box are all built from those
    /// corners, and Contains maps a point back through Frame.Inverse to compare it with the
    /// extents. IntersectWithCurve and OverlapsWithVolume build on Contains and the corners.
    /// GeometryCreationUtilities makes boxes from rectangles, and transforming a solid only
    /// composes its Frame.
    /// </summary>
    public enum SolidCurveIntersectionMode { CurveSegmentsInside, CurveSegmentsOutside }
    public enum TessellatedShapeBuilderTarget { AnyGeometry, Solid, Mesh }
    public enum TessellatedShapeBuilderFallback { Mesh, Abort, Salvage }

    public class Reference
    {
        internal Reference(ElementId elementId, int index, RevitLinkInstance link = null)
        { ElementId = elementId; Index = index; LinkedInstance = link; }
        public ElementId ElementId { get; }
        internal int Index { get; }
        internal RevitLinkInstance LinkedInstance { get; }
        public Reference CreateLinkReference(RevitLinkInstance linkInstance) => new Reference(ElementId, Index, linkInstance);
    }

    public abstract class Face : GeometryObject
    {
        public Reference Reference { get; internal set; }
    }

    public class PlanarFace : Face
    {
        internal PlanarFace(XYZ[] corners) { Corners = corners; }
        internal XYZ[] Corners { get; }
        internal override GeometryObject Transformed(Transform transform) =>
            new PlanarFace(Corners.Select(transform.OfPoint).ToArray()) { Reference = Reference };
    }

    public class Edge : GeometryObject
    {
        private readonly XYZ start, end;
        internal Edge(XYZ start, XYZ end) { this.start = start; this.end = end; }
        public Curve AsCurve() { var line = Line.CreateBound(start, end); line.GraphicsStyleId = GraphicsStyleId; return line; }
        internal override GeometryObject Transformed(Transform transform) =>
            new Edge(transform.OfPoint(start), transform.OfPoint(end)) { GraphicsStyleId = GraphicsStyleId };
    }

    public class FaceArray : IEnumerable<Face>, IDisposable
    {
        private readonly List<Face> faces;
        internal FaceArray(IEnumerable<Face> faces) { this.faces = faces.ToList(); }
        public int Size => faces.Count;
        public Face get_Item(int index) => faces[index];
        public IEnumerator<Face> GetEnumerator() => faces.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        /// <summary>
        /// Dispose does nothing in this stub, whereas Revit's Dispose releases the native object
        /// behind the array.
        /// </summary>
        public void Dispose() { }
    }

    public class EdgeArray : IEnumerable<Edge>
    {
        private readonly List<Edge> edges;
        internal EdgeArray(IEnumerable<Edge> edges) { this.edges = edges.ToList(); }
        public IEnumerator<Edge> GetEnumerator() => edges.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class SolidCurveIntersectionOptions
    {
        public SolidCurveIntersectionMode ResultType { get; set; } = SolidCurveIntersectionMode.CurveSegmentsInside;
    }

    public class SolidCurveIntersection
    {
        private readonly List<Curve> segments;
        internal SolidCurveIntersection(List<Curve> segments) { this.segments = segments; }
        public int SegmentCount => segments.Count;
        public Curve GetCurveSegment(int index) => segments[index];
    }

    /// <summary>An oriented box: Frame maps local coordinates to the model, Min and Max bound it locally.</summary>
    public class Solid : GeometryObject
    {
        private const double Eps = 1e-9;

        private Solid(Transform frame, XYZ min, XYZ max, ElementId owner, ElementId edgeStyle)
        { Frame = frame; Min = min; Max = max; OwnerId = owner; EdgeStyleId = edgeStyle; }

        internal Transform Frame { get; }
        internal XYZ Min { get; }
        internal XYZ Max { get; }
        internal ElementId OwnerId { get; set; }
        internal ElementId EdgeStyleId { get; }

        /// <summary>A box solid; with a graphics style its edges carry it, as an import's flat solids' do.</summary>
        internal static Solid CreateBox(Transform frame, XYZ min, XYZ max, ElementId edgeGraphicsStyleId = null) =>
            new Solid(frame, min, max, ElementId.InvalidElementId, edgeGraphicsStyleId ?? ElementId.InvalidElementId);

        private XYZ Extent => Max.Subtract(Min);
        public double Volume => Math.Abs(Extent.X * Extent.Y * Extent.Z);
        public XYZ ComputeCentroid() => Frame.OfPoint(Min.Add(Max).Multiply(0.5));

        private XYZ Local(int i) => new XYZ((i & 1) == 0 ? Min.X : Max.X, (i & 2) == 0 ? Min.Y : Max.Y, (i & 4) == 0 ? Min.Z : Max.Z);
        internal IEnumerable<XYZ> Corners() => Enumerable.Range(0, 8).Select(i => Frame.OfPoint(Local(i)));

        public FaceArray Faces
        {
            get
            {
                var faces = new List<Face>();
                int[][] quads = { new[] { 0, 2, 6, 4 }, new[] { 1, 5, 7, 3 }, new[] { 0, 4, 5, 1 }, new[] { 2, 3, 7, 6 }, new[] { 0, 1, 3, 2 }, new[] { 4, 6, 7, 5 } };
                for (var f = 0; f < quads.Length; f++)
                    faces.Add(new PlanarFace(quads[f].Select(i => Frame.OfPoint(Local(i))).ToArray()) { Reference = new Reference(OwnerId, f) });
                return new FaceArray(faces);
            }
        }

        /// <summary>The box's distinct edges of non-zero length.</summary>
        public EdgeArray Edges
        {
            get
            {
                var edges = new List<Edge>();
                var seen = new List<Tuple<XYZ, XYZ>>();
                for (var i = 0; i < 8; i++)
                    for (var bit = 1; bit < 8; bit <<= 1)
                    {
                        if ((i & bit) != 0) continue;
                        XYZ a = Frame.OfPoint(Local(i)), b = Frame.OfPoint(Local(i | bit));
                        if (a.IsAlmostEqualTo(b) || seen.Any(s => (s.Item1.IsAlmostEqualTo(a) && s.Item2.IsAlmostEqualTo(b))
                                                                 || (s.Item1.IsAlmostEqualTo(b) && s.Item2.IsAlmostEqualTo(a)))) continue;
                        seen.Add(Tuple.Create(a, b));
                        edges.Add(new Edge(a, b) { GraphicsStyleId = EdgeStyleId });
                    }
                return new EdgeArray(edges);
            }
        }

        /// <summary>The axis-aligned box, given relative to the centroid.</summary>
        public BoundingBoxXYZ GetBoundingBox()
        {
            var corners = Corners().ToList();
            var centroid = ComputeCentroid();
            return new BoundingBoxXYZ
            {
                Min = new XYZ(corners.Min(p => p.X), corners.Min(p => p.Y), corners.Min(p => p.Z)).Subtract(centroid),
                Max = new XYZ(corners.Max(p => p.X), corners.Max(p => p.Y), corners.Max(p => p.Z)).Subtract(centroid),
            };
        }

        internal bool Contains(XYZ point)
        {
            var p = Frame.Inverse.OfPoint(point);
            return p.X >= Min.X - Eps && p.X <= Max.X + Eps && p.Y >= Min.Y - Eps && p.Y <= Max.Y + Eps
                   && p.Z >= Min.Z - Eps && p.Z <= Max.Z + Eps;
        }

        /// <summary>The parts of the curve inside the box (or outside), as bound curves.</summary>
        public SolidCurveIntersection IntersectWithCurve(Curve curve, SolidCurveIntersectionOptions options)
        {
            if (!curve.IsBound) throw new ArgumentException("The curve must be bound.");
            if (Volume < Eps) throw new InvalidOperationException("The solid is not closed.");
            var inside = options.ResultType == SolidCurveIntersectionMode.CurveSegmentsInside;
            double t0 = curve.StartParameter, t1 = curve.EndParameter;
            const int steps = 512;
            // Crossings are found by sampling the curve at 512 equal parameter steps and bisecting
            // each change of side 60 times, so a curve that enters and leaves within one step
            // gives no segment; Revit returns every crossing.
            bool In(double t) => Contains(curve.Evaluate(t, false)) == inside;
            double Edge(double a, double b)
            {
                var aIn = In(a);
                for (var i = 0; i < 60; i++) { var m = (a + b) / 2; if (In(m) == aIn) a = m; else b = m; }
                return (a + b) / 2;
            }
            var segments = new List<Curve>();
            double? runStart = In(t0) ? t0 : (double?)null;
            for (var i = 1; i <= steps; i++)
            {
                double a = t0 + (t1 - t0) * (i - 1) / steps, b = t0 + (t1 - t0) * i / steps;
                if (In(a) == In(b)) continue;
                var crossing = Edge(a, b);
                if (runStart == null) runStart = crossing;
                else { AddSegment(segments, curve, runStart.Value, crossing); runStart = null; }
            }
            if (runStart != null) AddSegment(segments, curve, runStart.Value, t1);
            return new SolidCurveIntersection(segments);
        }

        private static void AddSegment(List<Curve> segments, Curve curve, double start, double end)
        {
            if (end - start < 1e-9) return;
            var part = curve.Clone();
            part.MakeBound(start, end);
            segments.Add(part);
        }

        private IEnumerable<XYZ> Axes() => new[] { Frame.BasisX, Frame.BasisY, Frame.BasisZ }.Select(v => v.Normalize());

        /// <summary>True when the two boxes share a part of positive volume (separating axes).</summary>
        internal bool OverlapsWithVolume(Solid other)
        {
            if (Volume < Eps || other.Volume < Eps) return false;
            var axes = Axes().Concat(other.Axes()).ToList();
            foreach (var a in Axes().ToList())
                foreach (var b in other.Axes().ToList())
                {
                    var c = a.CrossProduct(b);
                    if (c.GetLength() > 1e-9) axes.Add(c.Normalize());
                }
            var mine = Corners().ToList();
            var theirs = other.Corners().ToList();
            foreach (var axis in axes)
            {
                double aMin = mine.Min(p => p.DotProduct(axis)), aMax = mine.Max(p => p.DotProduct(axis));
                double bMin = theirs.Min(p => p.DotProduct(axis)), bMax = theirs.Max(p => p.DotProduct(axis));
                if (Math.Min(aMax, bMax) - Math.Max(aMin, bMin) <= 1e-6) return false;
            }
            return true;
        }

        internal override GeometryObject Transformed(Transform transform) =>
            new Solid(transform.Multiply(Frame), Min, Max, OwnerId, EdgeStyleId) { GraphicsStyleId = GraphicsStyleId };
    }

    public class CurveLoop : IEnumerable<Curve>
    {
        private readonly List<Curve> curves = new List<Curve>();
        public static CurveLoop Create(IList<Curve> curves) { var loop = new CurveLoop(); loop.curves.AddRange(curves); return loop; }
        public void Append(Curve curve) => curves.Add(curve);
        public IEnumerator<Curve> GetEnumerator() => curves.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class GeometryCreationUtilities
    {
        /// <summary>
        /// Extrudes a rectangular profile (the stand-in's solids are boxes; other profiles throw). A
        /// zero distance gives a flat solid, as a drawing's filled regions come in on import.
        /// </summary>
        public static Solid CreateExtrusionGeometry(IList<CurveLoop> profileLoops, XYZ extrusionDir, double extrusionDist)
        {
            // Only the first loop is read, and of each curve only its start point; Revit also uses
            // further loops, as openings in the profile, and extrudes the curves themselves.
            var points = profileLoops[0].Select(c => c.GetEndPoint(0)).ToList();
            if (points.Count != 4) throw new NotSupportedException("The stand-in extrudes rectangles only.");
            XYZ x = points[1].Subtract(points[0]), y = points[3].Subtract(points[0]);
            if (Math.Abs(x.Normalize().DotProduct(y.Normalize())) > 1e-9) throw new NotSupportedException("The stand-in extrudes rectangles only.");
            var z = extrusionDir.Normalize();
            var frame = Transform.Identity;
            frame.Origin = points[0];
            frame.BasisX = x.Normalize();
            frame.BasisY = y.Normalize();
            frame.BasisZ = z;
            return Solid.CreateBox(frame, XYZ.Zero, new XYZ(x.GetLength(), y.GetLength(), extrusionDist));
        }
    }

    public static class SolidUtils
    {
        public static Solid CreateTransformed(Solid solid, Transform transform) => (Solid)solid.Transformed(transform);
    }
}
