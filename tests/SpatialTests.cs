/*
 * Tests the bounding box, intersection and linked-element nodes on a host that holds two boxes and
 * a link instance. The linked document has three boxes, a model line and a chair. Host elements
 * are wrapped directly, while the link's elements are read through LinkElement.OfCategory, which
 * returns them placed by the link's transform. Several node tests mix both kinds in one list. The
 * expected id lists follow from mapping each linked coordinate (x, y) to (100 - y, x) and
 * comparing the resulting extents with each query box.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Xunit;
using static Model;
using DS = Autodesk.DesignScript.Geometry;
using RE = Revit.Elements;

/// <summary>
/// A host with two boxes, and a link moved by (100, 0, 0) and turned a quarter about Z, so that a
/// point (x, y) of the link stands at (100 - y, x) in the host.
/// </summary>
public class SpatialTests
{
    private readonly Document host;
    private readonly Element nearBox, farBox, linkedA, linkedB, linkedC, linkedLine, linkedChair;
    private readonly RevitLinkInstance link;

    public SpatialTests()
    {
        var linked = new Application().NewProjectDocument("Default.rte");
        // In the linked document, box A spans 0..2 on each axis, B is the same box ten units
        // further along x, and C overlaps A from 1 to 3.
        linkedA = Box(linked, new XYZ(0, 0, 0), new XYZ(2, 2, 2));
        linkedB = Box(linked, new XYZ(10, 0, 0), new XYZ(12, 2, 2));
        linkedC = Box(linked, new XYZ(1, 1, 1), new XYZ(3, 3, 3));
        linkedLine = linked.Create.NewModelCurve(Line.CreateBound(new XYZ(0, 0, 0), new XYZ(4, 0, 0)),
            SketchPlane.Create(linked, Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero)));
        var chairs = new Application().NewFamilyDocument("Furniture.rft");
        chairs.OwnerFamily.FamilyCategory = chairs.Settings.Categories[BuiltInCategory.OST_Furniture];
        var chair = (FamilySymbol)linked.GetElement(chairs.LoadFamily(linked).GetFamilySymbolIds().Single());
        linkedChair = linked.Create.NewFamilyInstance(new XYZ(5, 0, 0), chair, StructuralType.NonStructural);
        // The linked project is saved to disk because the link type below is created from a file
        // path.
        var path = Path.Combine(Path.GetTempPath(), "structure.rvt");
        linked.SaveAs(path);

        host = Project();
        // In host coordinates, A covers x 98..100, y 0..2, and C covers x 97..99, y 1..3, z 1..3.
        // nearBox, at 98.5..99.5, lies inside A and overlaps C, while farBox is far from all of
        // them.
        nearBox = Box(host, new XYZ(98.5, 0.5, 0.5), new XYZ(99.5, 1.5, 1.5));
        farBox = Box(host, new XYZ(0, 0, 0), new XYZ(1, 1, 1));
        var type = RevitLinkType.Create(host, new FilePath(path), new RevitLinkOptions(false));
        link = RevitLinkInstance.Create(host, type.ElementId);
        // Rotating about the Z axis through the origin before moving gives the (100 - y, x)
        // mapping. Moving first would give (-y, x + 100) instead, and every expected coordinate
        // would be off.
        ElementTransformUtils.RotateElement(host, link.Id, Line.CreateBound(XYZ.Zero, XYZ.BasisZ), Math.PI / 2);
        ElementTransformUtils.MoveElement(host, link.Id, new XYZ(100, 0, 0));
    }

    private static Element Box(Document document, XYZ min, XYZ max)
    {
        var shape = DirectShape.CreateElement(document, new ElementId(BuiltInCategory.OST_GenericModel));
        shape.SetShape(new GeometryObject[] { BoxSolid(min, max) });
        return shape;
    }

    private List<Revit.LinkElement> Linked(BuiltInCategory category) =>
        Revit.LinkElement.OfCategory(Wrap(link), RE.Category.ById((int)category));

    /// <summary>
    /// Host boxes come first, then the linked boxes A, B and C, which fixes the order of ids the
    /// tests expect.
    /// </summary>
    private List<RE.Element> All() =>
        new List<RE.Element> { Wrap(nearBox), Wrap(farBox) }.Concat(Linked(BuiltInCategory.OST_GenericModel)).ToList();

    private static DS.BoundingBox DsBox(double x0, double y0, double z0, double x1, double y1, double z1) =>
        DS.BoundingBox.ByCorners(DS.Point.ByCoordinates(x0, y0, z0), DS.Point.ByCoordinates(x1, y1, z1));

    private static int[] Ids(IEnumerable<RE.Element> elements) => elements.Select(e => e.Id).ToArray();

    [Fact]
    public void GetElementsInsideFindsHostAndLinkedElementsInTheBox()
    {
        // nearBox, A and C fall within x 97..101, y 0..3, z 0..3. B lies at y 10..12 in the host
        // and farBox at x 0..1, so both stay out.
        var inside = Revit.BoundingBox.GetElementsInside(DsBox(97, 0, 0, 101, 3, 3), All());

        Assert.Equal(new[] { nearBox.Id.IntegerValue, linkedA.Id.IntegerValue, linkedC.Id.IntegerValue }, Ids(inside));
        // Linked results come back as LinkElement rather than as plain elements.
        Assert.IsType<Revit.LinkElement>(inside[1]);
    }

    [Fact]
    public void GetElementsIntersectFindsElementsThatTouchTheBox()
    {
        // C only reaches x = 99, the box's lower x edge, so touching a face counts as
        // intersecting. B misses the thin y band 1..1.2, and farBox misses the x range.
        var touching = Revit.BoundingBox.GetElementsIntersect(DsBox(99, 1, 1, 110, 1.2, 1.2), All());

        Assert.Equal(new[] { nearBox.Id.IntegerValue, linkedA.Id.IntegerValue, linkedC.Id.IntegerValue }, Ids(touching));
    }

    [Fact]
    public void GetElementsInsideGrowsTheBoxByAToleranceInDisplayUnits()
    {
        var units = host.GetUnits();
        // Switching display units to millimetres makes the query box and the tolerance read as
        // millimetres.
        units.GetFormatOptions(UnitType.UT_Length).DisplayUnits = DisplayUnitType.DUT_MILLIMETERS;
        var box = DsBox(0, 0, 0, 280, 304.8, 304.8);
        var elements = new List<RE.Element> { Wrap(farBox) };

        // farBox spans one internal foot, 304.8 mm, but the box reaches only 280 mm in x, so
        // farBox is left out. A tolerance of 30 brings that edge to at least 310 mm, and farBox
        // then counts as inside.
        Assert.Empty(Revit.BoundingBox.GetElementsInside(box, elements, 0));
        Assert.Single(Revit.BoundingBox.GetElementsInside(box, elements, 30));
    }

    [Fact]
    public void TheSpatialNodesRefuseAnEmptyListAndAPlainLinkedElement()
    {
        var box = DsBox(0, 0, 0, 1, 1, 1);
        // An empty element list is refused, and so is a wrapped element of the linked document
        // itself rather than a LinkElement.
        Assert.Throws<InvalidOperationException>(() => Revit.BoundingBox.GetElementsInside(box, new List<RE.Element>()));
        Assert.Throws<InvalidOperationException>(() => Revit.BoundingBox.GetElementsIntersect(box, new List<RE.Element> { Wrap(linkedA) }));
        Assert.Throws<InvalidOperationException>(() => Revit.Element.IntersectsElement(new List<RE.Element> { Wrap(linkedA) }, All()));
    }

    [Fact]
    public void IntersectsElementFindsOverlapsAcrossHostAndLink()
    {
        var linkedBoxes = Linked(BuiltInCategory.OST_GenericModel);
        var setA = new List<RE.Element> { Wrap(nearBox), linkedBoxes[0], Wrap(host.Create.NewModelCurve(Line.CreateBound(XYZ.Zero, XYZ.BasisX),
            SketchPlane.Create(host, Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero)))) };

        // Each result list belongs to the element at the same index of the first list and leaves
        // that element out. nearBox overlaps A and C, and A overlaps nearBox and C. The model
        // curve has no solid and overlaps nothing.
        var result = Revit.Element.IntersectsElement(setA, All());

        Assert.Equal(new[] { linkedA.Id.IntegerValue, linkedC.Id.IntegerValue }, Ids(result[0]));
        Assert.Equal(new[] { nearBox.Id.IntegerValue, linkedC.Id.IntegerValue }, Ids(result[1]));
        Assert.Empty(result[2]);
    }

    [Fact]
    public void IntersectsSolidFindsTheElementsEachSolidOverlaps()
    {
        var cuboid = DS.Cuboid.ByCorners(DS.Point.ByCoordinates(99, 0.8, 0.8), DS.Point.ByCoordinates(99.2, 1.2, 1.2));
        var flat = DS.Cuboid.ByCorners(DS.Point.ByCoordinates(0, 0, 0), DS.Point.ByCoordinates(1, 1, 0));

        // The thin cuboid (x 99..99.2, y and z 0.8..1.2) lies inside nearBox and A but only
        // touches C at x = 99, so C is absent. The flat cuboid has zero height; it gets an empty
        // result and its index 1 is listed under exceptions.
        var result = Revit.Element.IntersectsSolid(new List<DS.Solid> { cuboid, flat }, All());

        var found = Items<List<RE.Element>>(result["element"]);
        Assert.Equal(new[] { nearBox.Id.IntegerValue, linkedA.Id.IntegerValue }, Ids(found[0]));
        Assert.Empty(found[1]);
        Assert.Equal(new[] { 1 }, Items<int>(result["exceptions"]));
    }

    [Fact]
    public void IsElementSupportedAndIsCategorySupportedAcceptHostSolidsOnly()
    {
        var linkedBox = Linked(BuiltInCategory.OST_GenericModel)[0];

        Assert.True(Revit.Element.IsElementSupported(Wrap(nearBox)));
        Assert.True(Revit.Element.IsCategorySupported(Wrap(nearBox)));
        // A box reached through the link counts as unsupported for both checks, while the same
        // kind of box in the host passes.
        Assert.False(Revit.Element.IsElementSupported(linkedBox));
        Assert.False(Revit.Element.IsCategorySupported(linkedBox));
    }

    [Fact]
    public void OfCategoryPlacesTheLinksElementsInTheHost()
    {
        var boxes = Linked(BuiltInCategory.OST_GenericModel);

        Assert.Equal(new[] { linkedA.Id.IntegerValue, linkedB.Id.IntegerValue, linkedC.Id.IntegerValue }, Ids(boxes));
        var box = boxes[0];
        // Id is the element's id in the linked document, and the link instance's id is kept
        // separately.
        Assert.Equal(link.Id.IntegerValue, box.LinkInstanceId);
        Assert.Equal(linkedA.Id.IntegerValue, box.Element.Id);
        // An origin of (100, 0, 0) with an x axis of (0, 1, 0) is the quarter turn and move set up
        // in the constructor.
        Assert.Equal(new[] { 100.0, 0, 0, 0, 1, 0 }, new[] { box.TotalTransform.Origin.X, box.TotalTransform.Origin.Y,
            box.TotalTransform.Origin.Z, box.TotalTransform.XAxis.X, box.TotalTransform.XAxis.Y, box.TotalTransform.XAxis.Z }.Select(v => Math.Round(v, 9)));
        // A's extents of 0..2 map to x 98..100 and y 0..2 in the host, and its centroid (1, 1, 1)
        // maps to (99, 1, 1).
        Assert.Equal(new[] { 98.0, 0, 0, 100, 2, 2 }, new[] { box.BoundingBox.MinPoint.X, box.BoundingBox.MinPoint.Y, box.BoundingBox.MinPoint.Z,
            box.BoundingBox.MaxPoint.X, box.BoundingBox.MaxPoint.Y, box.BoundingBox.MaxPoint.Z }.Select(v => Math.Round(v, 9)));
        var centroid = box.Solids.Single().Centroid();
        Assert.Equal(new[] { 99.0, 1, 1 }, new[] { centroid.X, centroid.Y, centroid.Z }.Select(v => Math.Round(v, 9)));
        var faces = box.Faces;
        Assert.Equal(6, faces.Count);
        Assert.All(faces.SelectMany(f => f.PerimeterPoints()), p => Assert.InRange(p.X, 98 - 1e-9, 100 + 1e-9));

        // The line from (0, 0) to (4, 0) maps to (100, 0) to (100, 4), and the chair at (5, 0, 0)
        // maps to (100, 5, 0).
        var line = (DS.Line)Linked(BuiltInCategory.OST_Lines).Single(e => e.Id == linkedLine.Id.IntegerValue).Location;
        Assert.Equal(new[] { 100.0, 0, 100, 4 }, new[] { line.StartPoint.X, line.StartPoint.Y, line.EndPoint.X, line.EndPoint.Y }.Select(v => Math.Round(v, 9)));
        var seat = (DS.Point)Linked(BuiltInCategory.OST_Furniture).Single().Location;
        Assert.Equal(new[] { 100.0, 5, 0 }, new[] { seat.X, seat.Y, seat.Z }.Select(v => Math.Round(v, 9)));
        Assert.Equal(linkedChair.Id.IntegerValue, Linked(BuiltInCategory.OST_Furniture).Single().Id);
        // The chair family is loaded straight from its template with no geometry added, so it has
        // no solids.
        Assert.Empty(Linked(BuiltInCategory.OST_Furniture).Single().Solids);
    }
}
