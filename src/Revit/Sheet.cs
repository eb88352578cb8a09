/*
 * Sheet-level operations on the current Revit document: finding sheets listed in a schedule,
 * renumbering and renaming sheets, and duplicating them. FromSchedule loads and checks the
 * schedule, finds the field whose name matches a resource string, and reads that column's body
 * cells. It then keeps each document sheet whose SheetNumber appears among those cells.
 * RenumberRename writes numbers in two passes inside one transaction, and Duplicate maps an
 * integer option to a ViewDuplicateOption before passing the work to SheetDuplicator.
 */
using System;
using Autodesk.DesignScript.Runtime;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Revit.Elements;
using Revit.Elements.Views;
using RevitServices.Persistence;
using System.Linq;
using System.Collections.Generic;
using RevitServices.Transactions;
using ElementWrapper = Revit.Elements.ElementWrapper;

namespace Revit
{
  public class Sheet
  {
    private Sheet() { }

    /// <summary>
    /// Returns a list of Sheets from a ScheduleView, identified by the unique sheet number.
    /// </summary>
    /// <param name="scheduleView">The Revit ScheduleView</param>
    /// <param name="refresh">Refresh the source data?</param>
    /// <returns>List of Sheet objects</returns>
    [CanUpdatePeriodically(true)]
    public static List<Revit.Elements.Element> FromSchedule(object scheduleView, [DefaultArgument("true")] bool refresh)
    {
      Autodesk.Revit.DB.Document dbDocument = DocumentManager.Instance.CurrentDBDocument;

      string paramName = ResourceStrings.ResolveString(530474673);

      var scheduleData = new Schedule();
      // Load always receives refresh as true here, whatever value the caller passed.
      scheduleData.Load(scheduleData, scheduleView, false, true, paramName);

      InputValidator.ValidateSchedule(scheduleData, scheduleView, paramName);

      // Only ordinary schedules are accepted; panel schedules are rejected with a message that
      // includes the view's runtime type name.
      if (scheduleData.GetView().ViewType !=
        Autodesk.Revit.DB.ViewType.Schedule)
      {
        throw new System.InvalidOperationException
          (ResourceStrings.ResolveString(530480602)
            + scheduleData.GetView().GetType().Name + ResourceStrings.ResolveString(530480638));
      }

      var schedule = scheduleData.GetView() as
        Autodesk.Revit.DB.ViewSchedule;

      ScheduleDefinition definition = schedule.Definition;
      Autodesk.Revit.DB.Category category = Autodesk.Revit.DB.Category.GetCategory
        (dbDocument, definition.CategoryId);

      // The schedule's category name is compared with a resource string, and on a mismatch the
      // error message includes the actual category name.
      if (category.Name != ResourceStrings.ResolveString(530474699))
      {
        throw new System.InvalidOperationException
          (ResourceStrings.ResolveString(530474712) +
            category.Name + ResourceStrings.ResolveString(530474536));
      }

      List<string> sheetNumbers;
      List<Revit.Elements.Element> sheetList;

      // The first field whose name matches the resource string wins, and its position i is then
      // used directly as the body column index; -1 means no field matched.
      int i, fieldCount = definition.GetFieldCount();
      int idxSheetNumber = -1;
      for (i = 0; i < fieldCount; i++)
      {
        if (definition.GetField(i).GetName() == ResourceStrings.ResolveString(530474559))
        {
          idxSheetNumber = i;
          break;
        }
      }

      if (idxSheetNumber > -1)
      {
        TableSectionData sectionData =
          schedule.GetTableData().GetSectionData(SectionType.Body);

        int rows = sectionData.NumberOfRows;
        bool showHeaders = definition.ShowHeaders;
        sheetNumbers = new List<string>();
        // Starts at row 2 when headers are shown, skipping the same two rows that removeHeading
        // drops; for example, 10 rows give 8 sheet numbers.
        for (i = (showHeaders ? 2 : 0); i < rows; i++)
        {
          sheetNumbers.Add(schedule.GetCellText
            (SectionType.Body, i, idxSheetNumber));
        }

        // Every sheet in the document is tested, so results follow collector order rather than
        // schedule order, and a number listed twice still yields its sheet once.
        List<ViewSheet> sheets = new FilteredElementCollector(dbDocument).OfClass(typeof(ViewSheet)).Cast<ViewSheet>().ToList();
        sheetList = new List<Revit.Elements.Element>();
        foreach (ViewSheet vs in sheets)
        {
          if (sheetNumbers.Contains(vs.SheetNumber))
          {
            sheetList.Add(vs.ToDSType(true));
          }
        }

        return sheetList;
      }
      else
      {
        throw new System.InvalidOperationException
          (ResourceStrings.ResolveString(530474570));
      }
    }

    /// <summary>
    /// Renumbers and renames a list of sheets. Lists of numbers and names must match the length of the sheets list.
    /// </summary>
    /// <param name="sheets">List of ANY Sheet or Element types to modify</param>
    /// <param name="numbers">List of Numbers, needs to match length of Sheets list</param>
    /// <param name="names">List of strings to match to the Sheet Names, needs to match length of Sheets list</param>
    public static List<Revit.Elements.Element> RenumberRename(
      List<Revit.Elements.Element> sheets,
      List<string> numbers,
      List<string> names
    )
    {
      var dbDocument = DocumentManager.Instance.CurrentDBDocument;

      string paramName = ResourceStrings.ResolveString(530474935);
      InputValidator.ValidateElementNames(sheets, numbers, names, paramName, false);

      // Numbers of all sheets in the document are gathered before any change, so conflicts are
      // judged against the state before renumbering.
      List<string> existingNumbers = ElementConversions.GetSheetNumbers(new
        FilteredElementCollector(dbDocument)
          .OfClass(typeof(ViewSheet))
          .Cast<ViewSheet>()
          .ToList
            ());

      TransactionManager.Instance.EnsureInTransaction(dbDocument);

      List<ViewSheet> viewSheets = ElementConversions.ToRDelements(sheets)
        .Cast<ViewSheet>()
        .ToList();

      // A list that is empty or holds only one empty string means "leave this property unchanged".
      bool hasNumbers = numbers.Count > 0 &&
        !(numbers == null |
          numbers.Count == 1 & numbers[0] == string.Empty);

      bool hasNames = names.Count > 0 &&
        !(names == null |
          names.Count == 1 & names[0] == string.Empty);

      List<string> sheetNumbers = ElementConversions.GetSheetNumbers(viewSheets);

      // if value provided, modify the element
      if (hasNumbers)
      {
        List<string> conflicts = new List<string>();
        // A number counts as a conflict only if another sheet outside the input set already uses
        // it; numbers currently held by the input sheets are freed by the first pass.
        foreach (string s in numbers)
        {
          if (existingNumbers.Contains(s)
            & !sheetNumbers.Contains(s)) conflicts.Add(s);
        }

        // The validator is called again, now with whether any conflict was found.
        InputValidator.ValidateElementNames(sheets, numbers, names, paramName,
            (conflicts.Count > 0));

        // First pass: each sheet gets its element Id as a temporary number. Example: swapping
        // A=101 and B=102 directly would give A the number 102 while B still holds it; setting
        // temporary numbers first frees both.
        List<string> temporaryNumbers = new List<string>();
        for (int i = 0; i < viewSheets.Count; i++)
          temporaryNumbers.Add(viewSheets[i].Id.ToString());

        ElementConversions.SetSheetParameterValues(viewSheets, temporaryNumbers, BuiltInParameter.SHEET_NUMBER);

        // change the sheet numbers last
        ElementConversions.SetSheetParameterValues(viewSheets, numbers, BuiltInParameter.SHEET_NUMBER);
      }

      // if value provided, modify the element
      if (hasNames)
      {
        // Names are passed through PadListToLength with the sheet count before they are written.
        ElementConversions.PadListToLength(sheets.Count, names);
        ElementConversions.SetSheetParameterValues(viewSheets, names, BuiltInParameter.SHEET_NAME);
      }

      TransactionManager.Instance.TransactionTaskDone();

      // Returns the input list itself; the changes live on the underlying Revit sheets.
      return sheets;
    }

    [MultiReturn(new[] { "report", "Sheet" })]
    public static
      System.Collections.Generic.Dictionary<string, object>
      Duplicate(Revit.Elements.Views.Sheet[] sheets, bool run,
      bool duplicateWithViews, int duplicateOption = 0, string
      suffix = "", string prefix = "")
    {
      Autodesk.Revit.DB.Document dbDocument =
        RevitServices.Persistence.DocumentManager.
          Instance.CurrentDBDocument;

      // Only options 0 to 2 are accepted, since the option is used as an index into
      // duplicateTypes.
      if (duplicateOption < 0 | duplicateOption > 2)
      {
        throw new System.InvalidOperationException
          (ResourceStrings.ResolveString(530474954));
      }

      // Index order matters: 0 selects Duplicate, 1 selects AsDependent and 2 selects
      // WithDetailing, so the default 0 copies views without their detailing.
      System.Collections.Generic.List<Autodesk.Revit.DB.
        ViewDuplicateOption> duplicateTypes =
            new System.Collections.Generic.List
            <Autodesk.Revit.DB.ViewDuplicateOption>
            {
              Autodesk.Revit.DB.ViewDuplicateOption.
                        Duplicate,
              Autodesk.Revit.DB.ViewDuplicateOption.
                        AsDependent,
              Autodesk.Revit.DB.ViewDuplicateOption.
                        WithDetailing
            };

      // The dictionary comes straight from SheetDuplicator, under the "report" and "Sheet" outputs
      // declared by MultiReturn.
      return SheetDuplicator.DuplicateSheetSet(dbDocument, sheets, run,
        duplicateWithViews, duplicateTypes[duplicateOption],
        suffix, prefix);
    }
  }
}
