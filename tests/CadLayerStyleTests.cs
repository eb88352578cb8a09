/*
 * Checks how one imported three-layer drawing in a new project lists its layers and takes
 * per-layer object styles. LayerNames is expected to return every layer, the empty one included,
 * sorted by name. SetObjectStyle is expected to write the projection weight and colour onto the
 * import category's subcategory for the named layer. It must refuse weights outside 0 to 16 and
 * leave the layer as it was.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Xunit;
using static Model;

public class CadLayerStyleTests
{
    private static ImportInstance Drawing(Document document) => Import(document, @"C:\drawings\site.dwg",
        new Dictionary<string, IList<GeometryObject>>
        {
            { "WALLS", new List<GeometryObject> { Line.CreateBound(XYZ.Zero, new XYZ(10, 0, 0)) } },
            { "EMPTY", new List<GeometryObject>() },
            { "DOORS", new List<GeometryObject> { Line.CreateBound(XYZ.Zero, new XYZ(0, 3, 0)) } },
        });

    [Fact]
    public void LayerNamesListsEveryLayerOfTheImport()
    {
        var document = Project();
        var import = Drawing(document);

        var names = CAD.LayerNames(Revit.Elements.ElementWrapper.ToDSType(import, true));

        // Names come back in alphabetical order, not in the order the layers were given.
        Assert.Equal(new[] { "DOORS", "EMPTY", "WALLS" }, names);
    }

    [Fact]
    public void SetObjectStyleSetsTheLayersColourAndProjectionWeight()
    {
        var document = Project();
        // A floor plan is made the active view so the import's hidden state can be checked after
        // the change.
        document.ActiveView = FloorPlan(document);
        var import = Drawing(document);

        var message = CAD.SetObjectStyle(Revit.Elements.ElementWrapper.ToDSType(import, true), "WALLS", 11, DSCore.Color.ByARGB(255, 0, 128, 255));

        var layer = import.Category.SubCategories["WALLS"];
        Assert.Equal(11, layer.GetLineWeight(GraphicsStyleType.Projection));
        // Only red, green and blue are compared because a Revit Color stores no alpha.
        Assert.Equal(new byte[] { 0, 128, 255 }, new[] { layer.LineColor.Red, layer.LineColor.Green, layer.LineColor.Blue });
        Assert.Contains("'WALLS'", message);
        Assert.False(document.ActiveView.IsElementHidden(import.Id));
    }

    [Theory]
    [InlineData(-1)]
    [InlineData(17)]
    public void SetObjectStyleRefusesAWeightOutsideZeroToSixteen(int weight)
    {
        var document = Project();
        var import = Drawing(document);

        Assert.Throws<InvalidOperationException>(() =>
            CAD.SetObjectStyle(Revit.Elements.ElementWrapper.ToDSType(import, true), "WALLS", weight, DSCore.Color.ByARGB(255, 0, 0, 0)));

        // After the refusal, the layer still has projection weight 1.
        Assert.Equal(1, import.Category.SubCategories["WALLS"].GetLineWeight(GraphicsStyleType.Projection));
    }
}
