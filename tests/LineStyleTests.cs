/*
 * Tests Revit.LineStyle.AllAttributes and Revit.LineStyle.Create on subcategories of the Lines
 * category in a new project. AllAttributes is expected to return parallel lists (name, weight,
 * color, GraphicStyle) sorted by name, so one index reads every attribute of one style. Create is
 * expected to add a subcategory with the given projection weight and colour, and to return an
 * existing style unchanged. It must reject weights outside 0 to 16 before adding anything.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using Xunit;
using static Model;

public class LineStyleTests
{
    [Fact]
    public void AllAttributesListsEveryLineStyleSortedByNameAndAligned()
    {
        var document = Project();
        var categories = document.Settings.Categories;
        var lines = categories[BuiltInCategory.OST_Lines];
        // Zeta is created before Alpha, so only the sort puts Alpha first.
        var zeta = categories.NewSubcategory(lines, "Zeta");
        zeta.LineColor = new Color(10, 20, 30);
        zeta.SetLineWeight(9, GraphicsStyleType.Projection);
        var alpha = categories.NewSubcategory(lines, "Alpha");
        alpha.LineColor = new Color(200, 100, 0);
        alpha.SetLineWeight(2, GraphicsStyleType.Projection);

        var result = Revit.LineStyle.AllAttributes(true);

        var names = Items<string>(result["name"]);
        // The names must already be in ordinal order.
        Assert.Equal(names.OrderBy(n => n, StringComparer.Ordinal), names);
        // Every Lines subcategory is listed, the built-in ones included, not only the two added
        // here.
        Assert.Equal(lines.SubCategories.Size, names.Count);
        var a = names.IndexOf("Alpha");
        var z = names.IndexOf("Zeta");
        // Each index into name is used for weight too, which holds only if the lists stay aligned.
        Assert.Equal(new[] { 2, 9 }, new[] { Items<int>(result["weight"])[a], Items<int>(result["weight"])[z] });
        var color = Items<DSCore.Color>(result["color"])[a];
        // The colour comes back with alpha 255, since the Revit colour set above has no alpha.
        Assert.Equal(new[] { 255, 200, 100, 0 }, new[] { color.Alpha, color.Red, color.Green, color.Blue });
        var style = Items<Revit.Elements.Element>(result["GraphicStyle"])[z];
        // GraphicStyle holds each style's projection graphics style.
        Assert.Equal(zeta.GetGraphicsStyle(GraphicsStyleType.Projection).Id.IntegerValue, style.Id);
    }

    [Fact]
    public void CreateAddsALinesSubcategoryWithTheColourAndWeight()
    {
        var document = Project();

        var result = Revit.LineStyle.Create("Red Dashed", 7, null, DSCore.Color.ByARGB(255, 250, 0, 5));

        var created = document.Settings.Categories[BuiltInCategory.OST_Lines].SubCategories["Red Dashed"];
        Assert.NotNull(created);
        Assert.Equal(7, created.GetLineWeight(GraphicsStyleType.Projection));
        // Only red, green and blue are stored, so alpha 255 is not checked.
        Assert.Equal(new byte[] { 250, 0, 5 }, new[] { created.LineColor.Red, created.LineColor.Green, created.LineColor.Blue });
        var style = (Revit.Elements.Element)result["GraphicStyle"];
        Assert.Equal(created.GetGraphicsStyle(GraphicsStyleType.Projection).Id.IntegerValue, style.Id);
        Assert.Contains("Red Dashed", (string)result["report"]);
    }

    [Fact]
    public void CreateReturnsAnExistingStyleUnchanged()
    {
        var document = Project();
        Revit.LineStyle.Create("Kept", 3, null, DSCore.Color.ByARGB(255, 1, 2, 3));
        var count = document.Settings.Categories[BuiltInCategory.OST_Lines].SubCategories.Size;

        // A second call with weight 12 and a new colour must add nothing and leave Kept at weight
        // 3 and red 1.
        var again = Revit.LineStyle.Create("Kept", 12, null, DSCore.Color.ByARGB(255, 9, 9, 9));

        var kept = document.Settings.Categories[BuiltInCategory.OST_Lines].SubCategories["Kept"];
        Assert.Equal(count, document.Settings.Categories[BuiltInCategory.OST_Lines].SubCategories.Size);
        Assert.Equal(3, kept.GetLineWeight(GraphicsStyleType.Projection));
        Assert.Equal(1, kept.LineColor.Red);
        Assert.Equal(kept.GetGraphicsStyle(GraphicsStyleType.Projection).Id.IntegerValue, ((Revit.Elements.Element)again["GraphicStyle"]).Id);
    }

    [Theory]
    [InlineData(-1)]
    [InlineData(17)]
    public void CreateRefusesAWeightOutsideZeroToSixteenBeforeTheDocumentChanges(int weight)
    {
        var document = Project();
        var count = document.Settings.Categories[BuiltInCategory.OST_Lines].SubCategories.Size;

        // The subcategory count is taken before and after the refused call, so any subcategory
        // added before the check would show.
        Assert.Throws<InvalidOperationException>(() => Revit.LineStyle.Create("Heavy", weight, null, DSCore.Color.ByARGB(255, 0, 0, 0)));

        Assert.Equal(count, document.Settings.Categories[BuiltInCategory.OST_Lines].SubCategories.Size);
    }
}
