/*
 * Checks the schedule-reading nodes against a small project that is built fresh for each test. The
 * project holds two sheets without title blocks, a sheet-list schedule over their number and name,
 * and a panel schedule whose rows differ in length. Each test wraps one of these views, or passes
 * the schedule's description text, and compares the returned string rows or columns with the
 * expected cell text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Xunit;
using static Model;

public class ScheduleTests
{
    private readonly Document document = Project();
    private readonly ViewSchedule sheetList;
    private readonly PanelScheduleView panel;

    public ScheduleTests()
    {
        foreach (var (number, name) in new[] { ("A101", "Plans"), ("A201", "Sections") })
        {
            var sheet = ViewSheet.Create(document, ElementId.InvalidElementId);
            sheet.SheetNumber = number;
            sheet.get_Parameter(BuiltInParameter.SHEET_NAME).Set(name);
        }
        // The description set below is the text that the lookup-by-description test passes in
        // place of a view.
        sheetList = ViewSchedule.CreateSchedule(document, new ElementId(BuiltInCategory.OST_Sheets));
        sheetList.Definition.AddField(ScheduleFieldType.Instance, new ElementId(BuiltInParameter.SHEET_NUMBER));
        sheetList.Definition.AddField(ScheduleFieldType.Instance, new ElementId(BuiltInParameter.SHEET_NAME));
        sheetList.get_Parameter(BuiltInParameter.VIEW_DESCRIPTION).Set("Sheet list");
        // The body row "2", "Spare" is one cell shorter than the rows around it, which the column
        // test relies on to check padding.
        panel = PanelScheduleView.CreateInstanceView(document, ElementId.InvalidElementId,
            new[] { new[] { "Panel A" } },
            new[] { new[] { "1", "Lights", "20 A" }, new[] { "2", "Spare" } },
            new[] { new[] { "Total", "40 A" } });
    }

    [Fact]
    public void GetDataGivesTheCellTextOfAScheduleBody()
    {
        var rows = Revit.Schedule.GetData(Wrap(sheetList), false, true);

        // With the second argument false, the heading row and the blank row beneath it come first.
        // With true, only the two sheet rows remain, as the second assertion shows.
        Assert.Equal(new[] { new[] { "Sheet Number", "Sheet Name" }, new[] { "", "" }, new[] { "A101", "Plans" }, new[] { "A201", "Sections" } },
            rows.Select(r => r.ToArray()));
        Assert.Equal(new[] { "A101", "A201" }, Revit.Schedule.GetData(Wrap(sheetList), true, true).Select(r => r[0]));
    }

    [Fact]
    public void GetDataFindsAScheduleByItsDescription()
    {
        // Index 1 of the rows without headings is the A201 sheet, reached through the schedule's
        // description alone.
        Assert.Equal(new[] { "A201", "Sections" }, Revit.Schedule.GetData("Sheet list", true, true)[1]);
    }

    [Fact]
    public void GetDataGivesAPanelSchedulesHeaderBodyAndFooterRows()
    {
        var rows = Revit.Schedule.GetData(Wrap(panel), false, true);

        // Header, body and footer rows are joined in that order, and each keeps its own length.
        Assert.Equal(new[] { new[] { "Panel A" }, new[] { "1", "Lights", "20 A" }, new[] { "2", "Spare" }, new[] { "Total", "40 A" } },
            rows.Select(r => r.ToArray()));
    }

    [Fact]
    public void GetDataRefusesAViewThatIsNoSchedule()
    {
        Assert.Throws<InvalidOperationException>(() => Revit.Schedule.GetData(Wrap(FloorPlan(document)), false, true));
    }

    [Fact]
    public void GetDataColumnsGivesTheColumnsAndPadsShortPanelRows()
    {
        // Index 2 is past the sheet list's two columns and yields no column, so only the name
        // column comes back. In the panel, cells missing from short rows are returned as empty
        // strings; for example, the "Panel A" row has no cell 1.
        Assert.Equal(new[] { new[] { "Sheet Name", "", "Plans", "Sections" } },
            Revit.Schedule.GetDataColumns(Wrap(sheetList), new List<int> { 1, 2 }, false, true).Select(c => c.ToArray()));
        Assert.Equal(new[] { new[] { "", "Lights", "Spare", "40 A" }, new[] { "", "20 A", "", "" } },
            Revit.Schedule.GetDataColumns(Wrap(panel), new List<int> { 1, 2 }, false, true).Select(c => c.ToArray()));
    }

    [Fact]
    public void GetDataRowsGivesTheRowsAndSkipsAnIndexPastTheEnd()
    {
        // Indices count the full table including headings, so 3 and 2 are the A201 and A101 rows.
        // Index 9 is skipped, and the output follows the order of the index list.
        var rows = Revit.Schedule.GetDataRows(Wrap(sheetList), new List<int> { 3, 9, 2 }, true);

        Assert.Equal(new[] { new[] { "A201", "Sections" }, new[] { "A101", "Plans" } }, rows.Select(r => r.ToArray()));
    }
}
