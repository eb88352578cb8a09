/*
 * Covers Curve.RemoveDuplicates on both Revit model curves and Dynamo curves, then
 * Curve.IntersectAll and Curve.SolidIntersection. Revit cases draw curves on a horizontal sketch
 * plane through the origin with Drawn, wrap them, and read cleanedCurves, duplicateCurves and
 * report. Dynamo cases need only a current project from Project(). A line and its reverse count as
 * duplicates, but arcs of different spans and lines that overlap only in part stay distinct.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Xunit;
using static Model;
using DS = Autodesk.DesignScript.Geometry;

public class CurveTests
{
    /// <summary>
    /// Draws the curve as a model curve on a new plane with normal Z at the origin. A given style
    /// name is looked up among the Lines subcategories and applied as its projection graphics
    /// style.
    /// </summary>
    private static ModelCurve Drawn(Document document, Autodesk.Revit.DB.Curve curve, string lineStyle = null)
    {
        var plane = SketchPlane.Create(document, Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero));
        var modelCurve = document.Create.NewModelCurve(curve, plane);
        if (lineStyle != null)
            modelCurve.LineStyle = document.Settings.Categories[BuiltInCategory.OST_Lines].SubCategories[lineStyle]
                .GetGraphicsStyle(GraphicsStyleType.Projection);
        return modelCurve;
    }

    /// <summary>
    /// Builds a Dynamo point on the Z = 0 plane.
    /// </summary>
    private static DS.Point P(double x, double y) => DS.Point.ByCoordinates(x, y, 0);

    [Fact]
    public void RemoveDuplicatesKeepsOneCurveOfEachGroupByLineStyle()
    {
        var document = Project();
        var thin = Drawn(document, Line.CreateBound(XYZ.Zero, new XYZ(10, 0, 0)), "Thin Lines");
        var wide = Drawn(document, Line.CreateBound(new XYZ(10, 0, 0), XYZ.Zero), "Wide Lines");
        var unique = Drawn(document, Line.CreateBound(new XYZ(0, 5, 0), new XYZ(10, 5, 0)));
        var curves = new object[] { thin, wide, unique }.Select(e => (object)Wrap((Element)e)).ToList();

        // thin and wide are the same 10-unit line in opposite directions. Naming Wide Lines keeps
        // the wide one and reports the thin one as its duplicate. With false the document is left
        // alone, which the last assertion checks.
        var result = Curve.RemoveDuplicates(curves, new List<string> { "Wide Lines" }, false);

        // The curve without a duplicate comes first in cleanedCurves, ahead of the kept member of
        // the group.
        Assert.Equal(new[] { unique.Id.IntegerValue, wide.Id.IntegerValue },
            Items<Revit.Elements.Element>(result["cleanedCurves"]).Select(e => e.Id));
        Assert.Equal(thin.Id.IntegerValue, Items<List<object>>(result["duplicateCurves"]).Single().Cast<Revit.Elements.Element>().Single().Id);
        // The report opens with the duplicate count, 1.
        Assert.StartsWith("1", (string)result["report"]);
        Assert.NotNull(document.GetElement(thin.Id));
    }

    [Fact]
    public void RemoveDuplicatesDeletesTheRestFromTheDocument()
    {
        var document = Project();
        var first = Drawn(document, Line.CreateBound(XYZ.Zero, new XYZ(10, 0, 0)));
        var second = Drawn(document, Line.CreateBound(XYZ.Zero, new XYZ(10, 0, 0)));
        var third = Drawn(document, Line.CreateBound(new XYZ(10, 0, 0), XYZ.Zero));
        var curves = new[] { first, second, third }.Select(e => (object)Wrap(e)).ToList();

        // With true, duplicates are deleted: three copies of one line (the third reversed) leave
        // only the second one.
        var result = Curve.RemoveDuplicates(curves, new List<string>(), true);

        var kept = Items<Revit.Elements.Element>(result["cleanedCurves"]).Single();
        Assert.Equal(second.Id.IntegerValue, kept.Id);
        Assert.Empty(Items<object>(result["duplicateCurves"]));
        // The report opens with 2, the number of curves removed, and duplicateCurves is empty once
        // they are deleted.
        Assert.StartsWith("2", (string)result["report"]);
        Assert.Null(document.GetElement(first.Id));
        Assert.Null(document.GetElement(third.Id));
        Assert.NotNull(document.GetElement(second.Id));
    }

    [Fact]
    public void RemoveDuplicatesKeepsArcsOfOtherSpansAndPartlyOverlappingLines()
    {
        var document = Project();
        var plane = Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero);
        // Arcs spanning 0–90° and 45–180° on the same circle, and lines covering x 0–6 and 3–9 at
        // y = 10, share only part of their length, so none is removed.
        var curves = new[]
        {
            Drawn(document, Arc.Create(plane, 5, 0, Math.PI / 2)),
            Drawn(document, Arc.Create(plane, 5, Math.PI / 4, Math.PI)),
            Drawn(document, Line.CreateBound(new XYZ(0, 10, 0), new XYZ(6, 10, 0))),
            Drawn(document, Line.CreateBound(new XYZ(3, 10, 0), new XYZ(9, 10, 0))),
        }.Select(e => (object)Wrap(e)).ToList();

        var result = Curve.RemoveDuplicates(curves, new List<string>(), true);

        Assert.Equal(4, Items<object>(result["cleanedCurves"]).Count);
        Assert.Empty(Items<object>(result["duplicateCurves"]));
        Assert.Equal(4, new FilteredElementCollector(document).OfClass(typeof(CurveElement)).GetElementCount());
    }

    [Fact]
    public void RemoveDuplicatesKeepsTheFirstOfEachGroupOfDynamoCurves()
    {
        Project();
        var a = DS.Line.ByStartPointEndPoint(P(0, 0), P(4, 0));
        var b = DS.Line.ByStartPointEndPoint(P(4, 0), P(0, 0));
        var c = DS.Arc.ByCenterPointRadiusAngle(P(0, 0), 2, 0, 90, DS.Vector.ByCoordinates(0, 0, 1));
        var d = DS.Arc.ByCenterPointRadiusAngle(P(0, 0), 2, 0, 90, DS.Vector.ByCoordinates(0, 0, 1));

        var result = Curve.RemoveDuplicates(new List<object> { a, b, c, d }, new List<string>(), false);

        // a/b are one line reversed and c/d are identical arcs. In each pair the later curve in
        // the list is kept and the earlier one is grouped as its duplicate.
        Assert.Equal(new object[] { b, d }, Items<object>(result["cleanedCurves"]));
        Assert.Equal(new[] { new object[] { a }, new object[] { c } }, Items<List<object>>(result["duplicateCurves"]).Select(g => g.ToArray()));
    }

    [Fact]
    public void IntersectAllFindsWhereLinesArcsAndPolylinesMeet()
    {
        Project();
        var line = DS.Line.ByStartPointEndPoint(P(-10, 0), P(10, 0));
        var arc = DS.Arc.ByCenterPointRadiusAngle(P(0, 0), 5, 0, 180, DS.Vector.ByCoordinates(0, 0, 1));
        var polyline = DS.NurbsCurve.ByControlPoints(new[] { P(3, -2), P(3, 2), P(8, 2) }, 1);

        // The input is a Stack, so curves come off in reverse order. A single curve has nothing to
        // meet, as the final assertion checks.
        var points = Curve.IntersectAll(new Stack<DS.Curve>(new DS.Curve[] { line, arc, polyline }));

        // Points are matched to within 1e-6 in X and Y.
        bool Has(double x, double y) => points.Any(p => Math.Abs(p.X - x) < 1e-6 && Math.Abs(p.Y - y) < 1e-6);
        Assert.True(Has(5, 0) && Has(-5, 0), "the arc meets the line at both ends");
        Assert.True(Has(3, 0), "the polyline's first segment crosses the line");
        // The polyline's second segment lies on y = 2, which meets the radius-5 circle where x² +
        // 4 = 25, so x = √21 ≈ 4.583.
        Assert.True(Has(Math.Sqrt(21), 2), "the polyline's second segment crosses the arc");
        Assert.Empty(Curve.IntersectAll(new Stack<DS.Curve>(new DS.Curve[] { line })));
    }

    [Fact]
    public void SolidIntersectionTrimsCurvesToTheInsideOrTheOutsideOfACuboid()
    {
        Project();
        // The cuboid spans 0–4 in X and Y and -1 to 1 in Z, so the Z = 0 curves lie in its middle.
        var cuboid = DS.Cuboid.ByCorners(DS.Point.ByCoordinates(0, 0, -1), DS.Point.ByCoordinates(4, 4, 1));
        var through = DS.Line.ByStartPointEndPoint(P(-2, 2), P(6, 2));
        var arc = DS.Arc.ByCenterPointRadiusAngle(P(0, 0), 2, 0, 90, DS.Vector.ByCoordinates(0, 0, 1));

        // false keeps the parts inside: the line from x -2 to 6 at y = 2 is cut to 0–4, and the
        // radius-2 quarter arc lies wholly inside, so it comes back as an arc.
        var inside = Curve.SolidIntersection(cuboid, new List<DS.Curve> { through, arc }, false);
        // true keeps the parts outside: x from -2 to 0 and from 4 to 6.
        var outside = Curve.SolidIntersection(cuboid, new List<DS.Curve> { through }, true);

        var trimmed = Items<DS.Curve>(inside["Curve"]);
        Assert.Equal(2, trimmed.Count);
        Assert.Equal(0, trimmed[0].StartPoint.X, 6);
        Assert.Equal(4, trimmed[0].EndPoint.X, 6);
        Assert.IsType<DS.Arc>(trimmed[1]);
        // exceptions lists indexes of input curves whose intersection failed; here there are none.
        Assert.Empty(Items<int>(inside["exceptions"]));
        var parts = Items<DS.Curve>(outside["Curve"]);
        Assert.Equal(new[] { -2.0, 4.0 }, parts.Select(c => Math.Round(c.StartPoint.X, 6)));
        Assert.Equal(new[] { 0.0, 6.0 }, parts.Select(c => Math.Round(c.EndPoint.X, 6)));
    }

    [Fact]
    public void SolidIntersectionRecordsEachCurveWhoseIntersectionFails()
    {
        Project();
        // Both corners share Z = 0, so this cuboid has no height.
        var flat = DS.Cuboid.ByCorners(DS.Point.ByCoordinates(0, 0, 0), DS.Point.ByCoordinates(4, 4, 0));
        var curves = new List<DS.Curve> { DS.Line.ByStartPointEndPoint(P(-2, 2), P(6, 2)), DS.Line.ByStartPointEndPoint(P(1, 1), P(2, 2)) };

        var result = Curve.SolidIntersection(flat, curves, false);

        // Both curves fail against the flat cuboid, so their indexes 0 and 1 are recorded and no
        // curve is returned.
        Assert.Equal(new[] { 0, 1 }, Items<int>(result["exceptions"]));
        Assert.Empty(Items<object>(result["Curve"]));
    }
}
