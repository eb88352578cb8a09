/*
 * Exercises the sheet renumbering and duplication nodes on a project that each test fills with its
 * own sheets, all carrying the one title block type loaded in the constructor. Sheets are created
 * in the Revit document and wrapped for the nodes. They are then read back through the document or
 * through the nodes' result dictionaries, whose "Sheet" and "report" entries are unpacked with
 * Items. Refusal cases check both the exception and that no sheet changed or appeared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Xunit;
using static Model;

public class SheetTests
{
    private readonly Document document = Project();
    private readonly FamilySymbol titleBlock;

    public SheetTests()
    {
        // A title block family is made from its template, given the title block category and
        // loaded. Its single type is what every sheet from NewSheet carries and what the duplicate
        // tests compare against.
        var family = new Application().NewFamilyDocument("Title Block.rft");
        family.OwnerFamily.FamilyCategory = family.Settings.Categories[BuiltInCategory.OST_TitleBlocks];
        titleBlock = (FamilySymbol)document.GetElement(family.LoadFamily(document).GetFamilySymbolIds().Single());
    }

    private ViewSheet NewSheet(string number, string name)
    {
        var sheet = ViewSheet.Create(document, titleBlock.Id);
        sheet.SheetNumber = number;
        sheet.get_Parameter(BuiltInParameter.SHEET_NAME).Set(name);
        return sheet;
    }

    /// <summary>
    /// Lists every sheet in the project, so a test can count whether a duplicate call added one.
    /// </summary>
    private List<ViewSheet> Sheets() => new FilteredElementCollector(document).OfClass(typeof(ViewSheet)).Cast<ViewSheet>().ToList();

    private static Revit.Elements.Views.Sheet[] DsSheets(params ViewSheet[] sheets) =>
        sheets.Select(s => (Revit.Elements.Views.Sheet)Wrap(s)).ToArray();

    /// <summary>
    /// Collecting with the sheet's id as the view id gives the elements shown on that sheet, such
    /// as its title block, detail lines, viewports and schedule instances.
    /// </summary>
    private static List<Element> OnSheet(Document document, Element sheet) => new FilteredElementCollector(document, sheet.Id).ToList();

    [Fact]
    public void RenumberRenameSetsNumbersAndNamesAndSwapsWithinTheSet()
    {
        var first = NewSheet("A101", "One");
        var second = NewSheet("A102", "Two");
        var third = NewSheet("A103", "Three");

        // When the call starts, A102 and A101 are each held by the other sheet of the set, so the
        // swap checks that numbers freed within the set can be reused. The name list is one entry
        // short, and the third sheet takes the last name, Roof.
        var result = Revit.Sheet.RenumberRename(new List<Revit.Elements.Element> { Wrap(first), Wrap(second), Wrap(third) },
            new List<string> { "A102", "A101", "B1" }, new List<string> { "Plan", "Roof" });

        Assert.Equal(3, result.Count);
        Assert.Equal(new[] { "A102", "A101", "B1" }, new[] { first.SheetNumber, second.SheetNumber, third.SheetNumber });
        Assert.Equal(new[] { "Plan", "Roof", "Roof" }, new[] { first.Name, second.Name, third.Name });
    }

    [Fact]
    public void RenumberRenameLeavesAListOfOneEmptyStringUnchanged()
    {
        var first = NewSheet("A101", "One");
        var second = NewSheet("A102", "Two");

        // A single empty number leaves every number as it was, while the single name goes to both
        // sheets.
        Revit.Sheet.RenumberRename(new List<Revit.Elements.Element> { Wrap(first), Wrap(second) },
            new List<string> { string.Empty }, new List<string> { "Same" });

        Assert.Equal(new[] { "A101", "A102" }, new[] { first.SheetNumber, second.SheetNumber });
        Assert.Equal(new[] { "Same", "Same" }, new[] { first.Name, second.Name });
    }

    [Fact]
    public void RenumberRenameRefusesANumberHeldElsewhereAndARepeatedNumber()
    {
        var first = NewSheet("A101", "One");
        var second = NewSheet("A102", "Two");
        NewSheet("A900", "Other");
        var both = new List<Revit.Elements.Element> { Wrap(first), Wrap(second) };

        // A900 is held by a sheet outside the set, and B1 is given twice. The last assertion shows
        // that neither refused call left a partial renumbering.
        Assert.Throws<InvalidOperationException>(() => Revit.Sheet.RenumberRename(both, new List<string> { "A900", "A1" }, new List<string>()));
        Assert.Throws<InvalidOperationException>(() => Revit.Sheet.RenumberRename(both, new List<string> { "B1", "B1" }, new List<string>()));
        Assert.Equal(new[] { "A101", "A102" }, new[] { first.SheetNumber, second.SheetNumber });
    }

    [Fact]
    public void DuplicateCopiesEachSheetWithItsTitleBlockAndAnnotations()
    {
        var sheet = NewSheet("A101", "Plans");
        // The detail curve is an annotation drawn on the sheet, so its copy must appear on the
        // duplicate with the same length.
        var note = document.Create.NewDetailCurve(sheet, Line.CreateBound(XYZ.Zero, new XYZ(1, 0, 0)));

        // Prefix X and suffix -B wrap the old number, so A101 becomes XA101-B, while the sheet
        // name is kept.
        var result = Revit.Sheet.Duplicate(DsSheets(sheet), true, false, 0, "-B", "X");

        var copy = (ViewSheet)Items<Revit.Elements.Element>(result["Sheet"]).Single().InternalElement;
        Assert.Equal("XA101-B", copy.SheetNumber);
        Assert.Equal("Plans", copy.Name);
        var owned = OnSheet(document, copy);
        Assert.Equal(titleBlock.Id, owned.OfType<FamilyInstance>().Single().Symbol.Id);
        Assert.Equal(note.GeometryCurve.Length, owned.OfType<DetailCurve>().Single().GeometryCurve.Length);
        Assert.Single(Items<string>(result["report"]));
    }

    [Fact]
    public void DuplicateReturnsASheetWhoseNumberIsAlreadyThere()
    {
        var sheet = NewSheet("A101", "Plans");
        var existing = NewSheet("XA101", "Already");

        // XA101 already exists, so the node hands back that sheet instead of making another, and
        // the count stays at two.
        var result = Revit.Sheet.Duplicate(DsSheets(sheet), true, false, 0, "", "X");

        Assert.Equal(existing.Id.IntegerValue, Items<Revit.Elements.Element>(result["Sheet"]).Single().Id);
        Assert.Equal(2, Sheets().Count);

        // The same sheet listed twice yields the same XA101-B sheet both times. The count rises
        // only from two to three, which shows the second entry reused the sheet made by the first.
        var twice = Items<Revit.Elements.Element>(Revit.Sheet.Duplicate(DsSheets(sheet, sheet), true, false, 0, "-B", "X")["Sheet"]);
        Assert.Equal(new[] { "XA101-B", "XA101-B" }, twice.Select(s => ((ViewSheet)s.InternalElement).SheetNumber));
        Assert.Equal(3, Sheets().Count);
    }

    [Fact]
    public void DuplicateCopiesASheetWithoutTitleBlockWhenOnlyAPrefixIsGiven()
    {
        var sheet = ViewSheet.Create(document, ElementId.InvalidElementId);
        sheet.SheetNumber = "A101";

        // A null suffix acts like an empty one, and a sheet with no title block is copied to a
        // sheet with no family instance on it.
        var result = Revit.Sheet.Duplicate(DsSheets(sheet), true, false, 0, null, "X");

        var copy = (ViewSheet)Items<Revit.Elements.Element>(result["Sheet"]).Single().InternalElement;
        Assert.Equal("XA101", copy.SheetNumber);
        Assert.Empty(OnSheet(document, copy).OfType<FamilyInstance>());
    }

    [Fact]
    public void DuplicateChangesNothingUntilRunAndRefusesBadOptions()
    {
        var sheet = NewSheet("A101", "Plans");

        // With the second argument false, nothing is created, yet the report still holds one line
        // and the sheet list comes back empty.
        var result = Revit.Sheet.Duplicate(DsSheets(sheet), false, true, 0, "", "X");

        Assert.Single(Items<string>(result["report"]));
        Assert.Empty(Items<object>(result["Sheet"]));
        // An option value of 3 and an empty prefix paired with an empty suffix are both refused,
        // and the final count shows that neither call added a sheet.
        Assert.Throws<InvalidOperationException>(() => Revit.Sheet.Duplicate(DsSheets(sheet), true, true, 3, "", "X"));
        Assert.Throws<InvalidOperationException>(() => Revit.Sheet.Duplicate(DsSheets(sheet), true, true, 0, "", ""));
        Assert.Single(Sheets());
    }

    [Fact]
    public void DuplicateWithViewsPlacesDependentCopiesLegendsAndSchedules()
    {
        var sheet = NewSheet("A101", "Plans");
        var plan = FloorPlan(document);
        var types = new FilteredElementCollector(document).OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>().ToList();
        var view3D = View3D.CreateIsometric(document, types.First(t => t.ViewFamily == ViewFamily.ThreeDimensional).Id);
        var legend = ViewDrafting.Create(document, types.First(t => t.ViewFamily == ViewFamily.Legend).Id);
        // The viewports sit at x = 1, 2 and 3 so that each copy can be found by its box centre in
        // the dictionary below.
        Viewport.Create(document, sheet.Id, plan.Id, new XYZ(1, 1, 0));
        Viewport.Create(document, sheet.Id, view3D.Id, new XYZ(2, 1, 0));
        Viewport.Create(document, sheet.Id, legend.Id, new XYZ(3, 1, 0));
        var schedule = ViewSchedule.CreateSchedule(document, new ElementId(BuiltInCategory.OST_Sheets));
        ScheduleSheetInstance.Create(document, sheet.Id, schedule.Id, new XYZ(0, 2, 0));
        var panel = PanelScheduleView.CreateInstanceView(document, ElementId.InvalidElementId,
            new string[0][], new[] { new[] { "1" } }, new string[0][]);
        PanelScheduleSheetInstance.Create(document, panel.Id, sheet).Origin = new XYZ(4, 2, 0);

        // With views on and option 1, the plan copy is expected to be a dependent of the original
        // plan and the 3D view a separate 3D copy. The legend, schedule and panel schedule are
        // expected to be placed again as the very same views.
        var result = Revit.Sheet.Duplicate(DsSheets(sheet), true, true, 1, "", "X");

        var copy = (ViewSheet)Items<Revit.Elements.Element>(result["Sheet"]).Single().InternalElement;
        var owned = OnSheet(document, copy);
        var placed = owned.OfType<Viewport>().ToDictionary(v => v.GetBoxCenter().X, v => (View)document.GetElement(v.ViewId));
        // Copied views take the prefix in front of the original view name.
        Assert.Equal("XLevel 1", placed[1].ViewName);
        Assert.Equal(plan.Id, placed[1].GetPrimaryViewId());
        Assert.Equal("X{3D}", placed[2].ViewName);
        Assert.Equal(ViewType.ThreeD, placed[2].ViewType);
        Assert.Equal(legend.Id, placed[3].Id);
        Assert.Equal(schedule.Id, owned.OfType<ScheduleSheetInstance>().Single().ScheduleId);
        var panelCopy = owned.OfType<PanelScheduleSheetInstance>().Single();
        Assert.Equal(panel.Id, panelCopy.ScheduleId);
        // The panel schedule instance keeps its origin x of 4 from the source sheet.
        Assert.Equal(4, panelCopy.Origin.X);
    }
}
