/*
 * Shared helpers that create documents, floor plans, drawings and box solids, wrap Revit elements,
 * and unwrap Dynamo outputs. Project and Family create a new document and set it as
 * DocumentManager's current document. Calls under test that take no document then act on the
 * document the test just made. Each such call replaces the previous current document, and the
 * assembly attribute turns off parallel test runs.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using RevitServices.Persistence;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Builds stand-in models as a user's would be, and makes one Dynamo's current document.</summary>
internal static class Model
{
    internal static Document Project()
    {
        var document = new Application().NewProjectDocument("Default.rte");
        DocumentManager.Instance.CurrentDBDocument = document;
        return document;
    }

    /// <summary>
    /// Sets the family's category and placement type; placement defaults to OneLevelBased.
    /// </summary>
    internal static Document Family(BuiltInCategory category, FamilyPlacementType placement = FamilyPlacementType.OneLevelBased)
    {
        var document = new Application().NewFamilyDocument("Family.rft");
        document.OwnerFamily.FamilyCategory = document.Settings.Categories[category];
        document.OwnerFamily.FamilyPlacementType = placement;
        DocumentManager.Instance.CurrentDBDocument = document;
        return document;
    }

    internal static ViewPlan FloorPlan(Document document)
    {
        // The plan hangs on a new level at elevation 0 and uses the first floor-plan view family
        // type; First throws if there is none.
        var level = Level.Create(document, 0);
        var type = new FilteredElementCollector(document).OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>()
            .First(t => t.ViewFamily == ViewFamily.FloorPlan);
        return ViewPlan.Create(document, type.Id, level.Id);
    }

    /// <summary>Imports (or links) a drawing with these layers into the document.</summary>
    internal static ImportInstance Import(Document document, string file, IDictionary<string, IList<GeometryObject>> layers,
        View view = null, bool link = false)
    {
        // ThisViewOnly is true exactly when a view is given, which makes the instance
        // view-specific.
        var options = new DWGImportOptions { ThisViewOnly = view != null, Layers = layers };
        ElementId id;
        // Link and Import share the options and view, and each returns the new element's id
        // through id.
        if (link) document.Link(file, options, view, out id);
        else document.Import(file, options, view, out id);
        return (ImportInstance)document.GetElement(id);
    }

    /// <summary>An axis-aligned box solid, extruded up from its base rectangle; a flat one when min and max share Z.</summary>
    internal static Solid BoxSolid(XYZ min, XYZ max)
    {
        // The four corners run counterclockwise at min.Z, and only min.Z is used for all of them.
        var corners = new[] { min, new XYZ(max.X, min.Y, min.Z), new XYZ(max.X, max.Y, min.Z), new XYZ(min.X, max.Y, min.Z) };
        // (i + 1) % 4 closes the loop, because the last edge runs from corner 3 back to corner 0.
        var loop = CurveLoop.Create(Enumerable.Range(0, 4).Select(i => (Autodesk.Revit.DB.Curve)Line.CreateBound(corners[i], corners[(i + 1) % 4])).ToList());
        // The height is max.Z - min.Z, which is 0 for the flat HATCH box (0,0,0)–(2,1,0).
        return GeometryCreationUtilities.CreateExtrusionGeometry(new[] { loop }, XYZ.BasisZ, max.Z - min.Z);
    }

    internal static Revit.Elements.Element Wrap(Element element) => Revit.Elements.ElementWrapper.ToDSType(element, true);

    /// <summary>
    /// Casts every item of any enumerable output to T; Cast throws InvalidCastException on an item
    /// of another type.
    /// </summary>
    internal static List<T> Items<T>(object output) => ((IEnumerable)output).Cast<T>().ToList();
}
