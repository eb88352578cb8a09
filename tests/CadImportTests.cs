/*
 * Exercises the CAD layer readers and curve creators on drawings built by Model.Import from named
 * layers of Revit geometry. Each test makes a fresh project or family document, which also becomes
 * Dynamo's current document. It then imports or links a drawing, wraps the instance and reads the
 * returned dictionary by key, such as layerKeys, Curves, DetailCurves, SymbolicCurves or report.
 * Expected layer order follows the order of Layers() with the empty layer dropped. Tests that
 * create curve elements also count what the document holds afterwards, so a refused call must
 * leave no curve elements behind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Xunit;
using static Model;
using DS = Autodesk.DesignScript.Geometry;

public class CadImportTests
{
    /// <summary>
    /// Builds a new dictionary on each call so no two tests share geometry objects. WALLS holds a
    /// bound 10-unit line and a quarter arc of radius 5 from (5,0) to (0,5) through the 45° point.
    /// EMPTY holds nothing. FURNITURE holds a polyline whose middle step is only 0.001 long. HATCH
    /// holds a flat 2 by 1 box solid. SPLINE holds an open three-point Hermite spline.
    /// </summary>
    private static Dictionary<string, IList<GeometryObject>> Layers() => new Dictionary<string, IList<GeometryObject>>
    {
        { "WALLS", new List<GeometryObject> { Line.CreateBound(XYZ.Zero, new XYZ(10, 0, 0)),
            Arc.Create(new XYZ(5, 0, 0), new XYZ(0, 5, 0), new XYZ(5 * Math.Cos(Math.PI / 4), 5 * Math.Sin(Math.PI / 4), 0)) } },
        { "EMPTY", new List<GeometryObject>() },
        { "FURNITURE", new List<GeometryObject> { PolyLine.Create(new[] { XYZ.Zero, new XYZ(4, 0, 0), new XYZ(4, 0.001, 0), new XYZ(4, 3, 0) }) } },
        { "HATCH", new List<GeometryObject> { BoxSolid(XYZ.Zero, new XYZ(2, 1, 0)) } },
        { "SPLINE", new List<GeometryObject> { HermiteSpline.Create(new[] { XYZ.Zero, new XYZ(1, 1, 0), new XYZ(2, 0, 0) }, false) } },
    };

    [Fact]
    public void CurvesFromCADLayersGivesEachLayersCurvesAsDynamoCurves()
    {
        var document = Family(BuiltInCategory.OST_GenericModel);
        var import = Import(document, "plan.dwg", Layers());

        // An empty layer list is expected to select every layer with geometry, and false asks for
        // Dynamo curves instead of model curves.
        var result = CAD.CurvesFromCADLayers(Wrap(import), new List<string>(), false, new List<string>());

        var keys = Items<string>(result["layerKeys"]);
        Assert.Equal(new[] { "WALLS", "FURNITURE", "HATCH", "SPLINE" }, keys);
        var curves = Items<List<object>>(result["Curves"]);
        // Per layer: WALLS gives 2 (line and arc), FURNITURE gives 2 of its 3 segments, HATCH
        // gives the box's 4 rectangle edges, and SPLINE gives 1.
        Assert.Equal(new[] { 2, 2, 4, 1 }, curves.Select(c => c.Count));
        var wall = Assert.IsType<DS.Line>(curves[0][0]);
        // The wall line runs from the origin along X, so its end X must be 10 to 9 decimal places.
        Assert.Equal(10, wall.EndPoint.X, 9);
        Assert.IsType<DS.Arc>(curves[0][1]);
        // The polyline's middle segment is shorter than the short curve tolerance and is left out.
        var furniture = curves[1].Cast<DS.Line>().ToList();
        // With the 0.001 step gone, the first kept segment ends at (4,0) and the second at (4,3).
        Assert.Equal(4, furniture[0].EndPoint.X, 9);
        Assert.Equal(3, furniture[1].EndPoint.Y, 9);
        // The Hermite spline is expected back as a Dynamo NURBS curve.
        Assert.IsType<DS.NurbsCurve>(curves[3][0]);
    }

    [Fact]
    public void CurvesFromCADLayersMakesModelCurvesInTheMappedLineStyle()
    {
        var document = Family(BuiltInCategory.OST_GenericModel);
        // The line style is a new subcategory of the family's own category, named Heavy, which is
        // the one name passed alongside WALLS.
        var heavy = document.Settings.Categories.NewSubcategory(document.OwnerFamily.FamilyCategory, "Heavy");
        var import = Import(document, "plan.dwg", Layers());

        var result = CAD.CurvesFromCADLayers(Wrap(import), new List<string> { "WALLS" }, true, new List<string> { "Heavy" });

        Assert.Equal(new[] { "WALLS" }, Items<string>(result["layerKeys"]));
        var created = Items<List<object>>(result["Curves"]).Single().Cast<Revit.Elements.Element>()
            .Select(e => (ModelCurve)e.InternalElement).ToList();
        Assert.Equal(2, created.Count);
        // Each created model curve must carry Heavy's projection graphics style.
        Assert.All(created, c => Assert.Equal(heavy.GetGraphicsStyle(GraphicsStyleType.Projection).Id, c.LineStyle.Id));
        // The second WALLS item is the arc, and it stays an arc as a Revit model curve.
        Assert.IsType<Arc>(created[1].GeometryCurve);
        // This counts the whole document, so only the two WALLS curves may exist after the call.
        Assert.Equal(2, new FilteredElementCollector(document).OfClass(typeof(ModelCurve)).GetElementCount());
    }

    [Fact]
    public void CurvesFromCADLayersRefusesModelCurvesInAnAnnotationFamily()
    {
        var document = Family(BuiltInCategory.OST_GenericAnnotation);
        var import = Import(document, "plan.dwg", Layers());

        // Model curves are refused in an annotation family, and the following assertion checks
        // that nothing was created before the throw.
        Assert.Throws<InvalidOperationException>(() => CAD.CurvesFromCADLayers(Wrap(import), new List<string>(), true, new List<string>()));
        Assert.Empty(new FilteredElementCollector(document).OfClass(typeof(CurveElement)));
    }

    [Fact]
    public void DetailCurvesFromCADLayersDrawsInTheViewOfAnAnnotationFamily()
    {
        var document = Family(BuiltInCategory.OST_GenericAnnotation);
        var view = FloorPlan(document);
        var import = Import(document, "plan.dwg", Layers());

        // Only the two named layers are read, in the order given: WALLS yields 2 curves and SPLINE
        // yields 1, so 3 in all.
        var result = CAD.DetailCurvesFromCADLayers(Wrap(import), Wrap(view), new List<string> { "WALLS", "SPLINE" }, new List<string>());

        Assert.Equal(new[] { "WALLS", "SPLINE" }, Items<string>(result["layerKeys"]));
        var curves = Items<List<object>>(result["DetailCurves"]).SelectMany(l => l).Cast<Revit.Elements.Element>()
            .Select(e => (DetailCurve)e.InternalElement).ToList();
        Assert.Equal(3, curves.Count);
        // Every detail curve must be owned by the floor plan passed in.
        Assert.All(curves, c => Assert.Equal(view.Id, c.OwnerViewId));
        // The spline comes last and is stored as a Revit NurbSpline.
        Assert.IsType<NurbSpline>(curves[2].GeometryCurve);
    }

    [Fact]
    public void DetailCurvesFromCADLayersRefusesOtherViewsAndFamilies()
    {
        var annotation = Family(BuiltInCategory.OST_GenericAnnotation);
        var view3D = View3D.CreateIsometric(annotation, ElementId.InvalidElementId);
        var import = Import(annotation, "plan.dwg", Layers());
        var viewError = Assert.Throws<InvalidOperationException>(() =>
            CAD.DetailCurvesFromCADLayers(Wrap(import), Wrap(view3D), new List<string>(), new List<string>()));
        // A 3D view is refused, and the message names its view type, ThreeD.
        Assert.Contains("ThreeD", viewError.Message);

        var model = Family(BuiltInCategory.OST_GenericModel);
        var plan = FloorPlan(model);
        var modelImport = Import(model, "plan.dwg", Layers());
        var familyError = Assert.Throws<InvalidOperationException>(() =>
            CAD.DetailCurvesFromCADLayers(Wrap(modelImport), Wrap(plan), new List<string>(), new List<string>()));
        // A floor plan in a generic model family is refused too, and the message names the family
        // category.
        Assert.Contains("GenericModel", familyError.Message);
    }

    [Fact]
    public void DetailCurvesFromCADLayersDrawsAFullCircleInADetailItemFamily()
    {
        var document = Family(BuiltInCategory.OST_DetailComponents);
        var view = FloorPlan(document);
        // A full circle of radius 2 from 0 to 2π, made unbound, so the import gives a curve
        // without end points.
        var circle = Arc.Create(XYZ.Zero, 2, 0, 2 * Math.PI, XYZ.BasisX, XYZ.BasisY);
        circle.MakeUnbound();
        var import = Import(document, "detail.dwg", new Dictionary<string, IList<GeometryObject>> { { "CIRCLE", new List<GeometryObject> { circle } } });

        var result = CAD.DetailCurvesFromCADLayers(Wrap(import), Wrap(view), new List<string>(), new List<string>());

        var curve = ((DetailCurve)Items<List<object>>(result["DetailCurves"]).Single().Cast<Revit.Elements.Element>().Single().InternalElement).GeometryCurve;
        Assert.True(curve.IsBound);
        // The detail curve comes back bound, with length equal to the circumference 2π·2 = 4π.
        Assert.Equal(4 * Math.PI, curve.Length, 9);
    }

    [Fact]
    public void SymbolicCurvesFromCADLayersDrawsByLayerInAModelFamily()
    {
        var document = Family(BuiltInCategory.OST_GenericModel);
        var import = Import(document, "plan.dwg", Layers());

        var result = CAD.SymbolicCurvesFromCADLayers(Wrap(import), new List<string> { "HATCH" }, new List<string>());

        var curves = Items<List<object>>(result["SymbolicCurves"]).Single().Cast<Revit.Elements.Element>()
            .Select(e => (SymbolicCurve)e.InternalElement).ToList();
        // The flat box on HATCH gives its 4 edges, of lengths 2 + 1 + 2 + 1 = 6.
        Assert.Equal(4, curves.Count);
        Assert.Equal(6, curves.Sum(c => c.GeometryCurve.Length), 9);
    }

    /// <summary>
    /// Both a view-based annotation family and an adaptive generic model family must refuse
    /// symbolic curves and leave no curve element.
    /// </summary>
    [Theory]
    [InlineData(BuiltInCategory.OST_GenericAnnotation, FamilyPlacementType.ViewBased)]
    [InlineData(BuiltInCategory.OST_GenericModel, FamilyPlacementType.Adaptive)]
    public void SymbolicCurvesFromCADLayersRefusesAnnotationAndAdaptiveFamilies(BuiltInCategory category, FamilyPlacementType placement)
    {
        var document = Family(category, placement);
        var import = Import(document, "plan.dwg", Layers());

        Assert.Throws<InvalidOperationException>(() => CAD.SymbolicCurvesFromCADLayers(Wrap(import), new List<string>(), new List<string>()));
        Assert.Empty(new FilteredElementCollector(document).OfClass(typeof(CurveElement)));
    }

    [Fact]
    public void LayerNamesInUseCountsOnlyLayersWithGeometry()
    {
        var document = Project();
        var import = Import(document, "plan.dwg", Layers());

        // EMPTY is left out because it has no geometry, unlike CAD.LayerNames, which lists every
        // layer.
        Assert.Equal(new[] { "WALLS", "FURNITURE", "HATCH", "SPLINE" }, CAD.LayerNamesInUse(Wrap(import)));
    }

    [Fact]
    public void ReportInstancesReportsTheImportsAndLinksOfTheCurrentDocument()
    {
        var document = Project();
        // Worksharing is enabled so the report has a workset to show, Workset1.
        document.EnableWorksharing("Shared Levels and Grids", "Workset1");
        var plan = FloorPlan(document);
        var linkedFile = Path.Combine(Path.GetTempPath(), "survey.dwg");
        // The link is given a file that exists on disk, and the report is expected to show its
        // full path.
        File.WriteAllText(linkedFile, string.Empty);
        var link = Import(document, linkedFile, Layers(), link: true);
        // Passing the plan makes this import view-specific, so its row carries the owner view and
        // level.
        var import = Import(document, "detail.dwg", Layers(), plan);

        // A null path makes the report read the current document.
        var result = CAD.ReportInstances(null, true, false);

        var rows = Items<List<object>>(result["report"]);
        Assert.Equal(2, rows.Count);
        // Each row has 9 entries: index 0, then name, linked, link status, view-specific, owner
        // view, workset, file path and level. The link row has null for view and level.
        Assert.All(rows, r => Assert.Equal(9, r.Count));
        Assert.Equal(new object[] { "survey.dwg", "Is Linked: True", "Status: Loaded", "Is View Specific: False", null,
            "Workset: Workset1", linkedFile, null }, rows[0].Skip(1));
        Assert.Equal(new object[] { "detail.dwg", "Is Linked: False", "Status: No link status", "Is View Specific: True" }, rows[1].Skip(1).Take(4));
        Assert.Equal(plan.Id, ((View)rows[1][5]).Id);
        Assert.Equal("No file path", rows[1][7]);
        // The Dynamo element's integer Id is compared with the Revit ElementId's IntegerValue.
        Assert.Equal(plan.GenLevel.Id.IntegerValue, ((Revit.Elements.Element)rows[1][8]).Id);
        Assert.Equal(link.Id.IntegerValue, Items<Revit.Elements.Element>(result["CADLinks"]).Single().Id);
        Assert.Equal(import.Id.IntegerValue, Items<Revit.Elements.Element>(result["CADImports"]).Single().Id);
    }

    [Fact]
    public void ReportInstancesSaysWhenThereAreNone()
    {
        Project();

        // An empty path also reads the current document, and with nothing found the report is a
        // single one-cell row.
        var result = CAD.ReportInstances(string.Empty, true, false);

        Assert.Equal("No CAD imports or links were found.", Items<List<object>>(result["report"]).Single().Single());
    }

    [Fact]
    public void ReportInstancesReadsAnotherDocumentAndClosesIt()
    {
        // A second document is saved to a temp path, and Project() then takes over as current, so
        // the path is the only route to it.
        var other = new Autodesk.Revit.ApplicationServices.Application().NewProjectDocument("Default.rte");
        Import(other, "other.dwg", Layers());
        var path = Path.Combine(Path.GetTempPath(), "other.rvt");
        other.SaveAs(path);
        Project();

        var report = CAD.ReportInstances(path, true, false);
        Assert.Equal("other.dwg", Items<List<object>>(report["report"]).Single()[1]);

        // With the last argument true, the report is expected to say the document was closed and
        // to return no imports.
        var closed = CAD.ReportInstances(path, true, true);
        Assert.Equal("The document was closed.", Items<List<object>>(closed["report"]).Single().Single());
        Assert.Empty(Items<object>(closed["CADImports"]));
    }
}
