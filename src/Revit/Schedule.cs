/*
 * Reads the cell text of a Revit schedule or electrical panel schedule view into a list of rows,
 * where each row is a list of strings. Each public method builds a fresh Schedule, calls Load, and
 * then returns all rows, selected columns or selected rows. Load resolves and validates the view,
 * then picks a loader by ViewType: ordinary schedules read only the Body section, while panel
 * schedules join Header, Body and Footer. The panel loader also records the widest
 * LastColumnNumber, which GetDataColumns later uses to pad short rows.
 */
using System;
using System.Collections.Generic;
using Autodesk.DesignScript.Runtime;
using Autodesk.Revit.DB;
using Revit.Elements;
using RevitServices.Persistence;
using RevitServices.Transactions;
using Element = Revit.Elements.Element;
using ElementWrapper = Revit.Elements.ElementWrapper;

namespace Revit
{
  public class Schedule
  {
    /// <summary>
    /// Rows of cell text in reading order; for panel schedules the header, body and footer rows are
    /// appended one after another into this single list.
    /// </summary>
    private System.Collections.Generic.List<System.Collections.Generic.List<string>> rows;
    private System.Collections.Generic.List<string> headings;
    private System.Collections.Generic.List<string> footings;
    /// <summary>
    /// Holds either a ViewSchedule or a PanelScheduleView; the loaders cast it according to the
    /// ViewType it reports.
    /// </summary>
    private Autodesk.Revit.DB.View view;
    /// <summary>
    /// Largest LastColumnNumber seen across panel schedule sections; only the panel loader raises
    /// it, so it stays 0 for ordinary schedules.
    /// </summary>
    private int lastColumn;

    internal Schedule()
    {
      rows = new
        System.Collections.Generic.List<System.Collections.Generic.List<string>>();

      headings = new System.Collections.Generic.List<string>();

      footings = new System.Collections.Generic.List<string>();

      lastColumn = 0;
    }

    internal System.Collections.Generic.List<string> GetHeadings()
    {
      return headings;
    }

    internal System.Collections.Generic.List<string> GetFootings()
    {
      return footings;
    }

    internal System.Collections.Generic.List<System.Collections.Generic.List<string>> GetRows()
    {
      return rows;
    }

    internal Autodesk.Revit.DB.View GetView()
    {
      return view;
    }

    internal void SetView(Autodesk.Revit.DB.View
      newView)
    {
      view = newView;
    }

    internal int GetLastColumn()
    {
      return lastColumn;
    }

    internal void SetLastColumn(int column)
    {
      lastColumn = column;
    }

    private static void LoadPanelScheduleData(Schedule schedule)
    {
      System.Collections.Generic.List<Autodesk.Revit.DB.SectionType>
        sectionTypes =
          new System.Collections.Generic.List<Autodesk.Revit.DB.SectionType>();

      sectionTypes.Add
        (Autodesk.Revit.DB.SectionType.Header);

      sectionTypes.Add
        (Autodesk.Revit.DB.SectionType.Body);

      sectionTypes.Add
        (Autodesk.Revit.DB.SectionType.Footer);

      int row, column;

      System.Collections.Generic.List<string> rowData;
      Autodesk.Revit.DB.Electrical.PanelScheduleView
        panelView = (Autodesk.Revit.DB.Electrical.
          PanelScheduleView)schedule.GetView();

      int sectionLastColumn;

      System.Collections.Generic.List<System.Collections.Generic.List<string>>
        sectionRows;

      int rowCount, columnCount;

      // Sections are read in the fixed order Header, Body, Footer, so body rows always follow
      // header rows in the combined list.
      foreach (Autodesk.Revit.DB.SectionType
        sectionType in sectionTypes)
      {
        Autodesk.Revit.DB.TableSectionData sectionData =
          panelView.GetSectionData
            (sectionType);

        rowCount = sectionData.
          NumberOfRows;

        columnCount = sectionData.
          NumberOfColumns;

        sectionLastColumn = sectionData.
          LastColumnNumber;

        // Keeps a running maximum, e.g. sections with last columns 3, 5 and 4 leave lastColumn at
        // 5.
        if (sectionLastColumn >
          schedule.GetLastColumn())
        {
          schedule.SetLastColumn
            (sectionLastColumn);
        }

        sectionRows = new
          System.Collections.Generic.List<System.Collections.Generic.
          List<string>>();

        for (row = 0;
          row < rowCount;
          row++)
        {
          rowData = new
            System.Collections.Generic.List<string>();

          for (column = 0;
            column < columnCount;
            column++)
          {
            // A cell whose text cannot be read is skipped rather than stored, so later cells in
            // that row shift left; if column 1 of a three-column row fails, the row becomes [col0,
            // col2].
            try
            {
              rowData.Add
                (panelView.GetCellText
                    (sectionType,
                      row,
                      column));
            }
            catch { }
          }

          // Rows in which every cell failed are dropped, so positions in the result need not match
          // section row numbers.
          if (rowData.Count > 0)
            sectionRows.Add
              (rowData);
        }

        schedule.GetRows().AddRange
          (sectionRows);
      }
    }

    /// <summary>
    /// Reads every body row of an ordinary schedule, keeping empty rows; unlike the panel loader,
    /// cell reads are not wrapped in try, so a failing read ends the load.
    /// </summary>
    private static void LoadScheduleData(Schedule schedule, bool
      removeHeading)
    {
      int row, column;
      Autodesk.Revit.DB.ViewSchedule viewSchedule =
        (Autodesk.Revit.DB.ViewSchedule)schedule.GetView();

      Autodesk.Revit.DB.TableSectionData bodyData =
        viewSchedule.GetTableData().GetSectionData
          (Autodesk.Revit.DB.SectionType.Body);

      System.Collections.Generic.List<string> rowData;

      int rowCount = bodyData.
        NumberOfRows;

      int columnCount = bodyData.
        NumberOfColumns;

      for (row = 0; row <
        rowCount; row++)
      {
        rowData = new
          System.Collections.Generic.List<string>();

        for (column = 0; column <
          columnCount; column++)
        {
          rowData.Add
            (viewSchedule.GetCellText
                (Autodesk.Revit.DB.SectionType.Body,
                  row, column));
        }

        schedule.GetRows().Add
          (rowData);
      }

      // With headers shown and removeHeading true, the first two body rows are removed; for
      // example, 5 body rows become 3.
      if (viewSchedule.Definition.ShowHeaders &
        removeHeading)
      {
        schedule.GetRows().RemoveRange(0, 2);
      }
    }

    /// <summary>
    /// Fills the given schedule. The view is assigned and validated before ViewType is read, and
    /// that ViewType then selects the loader.
    /// </summary>
    internal void Load(Schedule schedule, object
      scheduleView, bool removeHeading, bool
      refresh, string paramName)
    {
      Autodesk.Revit.DB.Document document =
        DocumentManager.Instance.CurrentDBDocument;

      ElementConversions.AssignViewsToSchedule(schedule,
        scheduleView, document);

      InputValidator.ValidateSchedule(schedule,
        scheduleView, paramName);

      // Every ViewType other than Schedule goes to the panel loader, which casts the view to
      // PanelScheduleView.
      if (schedule.GetView().ViewType ==
        Autodesk.Revit.DB.ViewType.Schedule)
      {
        Revit.Schedule.LoadScheduleData(schedule,
          removeHeading);
      }
      else
      {
        Revit.Schedule.LoadPanelScheduleData(schedule);
      }
    }

    [CanUpdatePeriodically(true)]
    public static System.Collections.Generic.List<System.Collections.
      Generic.List<string>>
      GetData(object scheduleView, [DefaultArgument("false")] bool
        removeHeading, [DefaultArgument("true")] bool refresh)
    {
      // Each call builds a new Schedule, so no rows or lastColumn value carry over between calls;
      // the returned list is the schedule's own rows list.
      Revit.Schedule schedule =
        new Revit.Schedule();

      schedule.Load(schedule,
        scheduleView, removeHeading, refresh, ResourceStrings.ResolveString
          (530474337));

      return schedule.GetRows();
    }

    [CanUpdatePeriodically(true)]
    public static System.Collections.Generic.List<System.Collections.
      Generic.List<string>>
      GetDataColumns(object scheduleView, System.Collections.Generic.
        List<int> columnIndex, [DefaultArgument("false")] bool
        removeHeading, [DefaultArgument("true")] bool refresh)
    {
      Revit.Schedule schedule =
        new Revit.Schedule();

      schedule.Load(schedule,
        scheduleView, removeHeading, refresh, ResourceStrings.ResolveString
          (530474360));

      System.Collections.Generic.List<string> columnData;
      System.Collections.Generic.List<System.Collections.Generic.List<string>>
        result;

      // Padding of short rows applies only to panel schedules, whose rows can differ in length
      // because failed cells are skipped.
      bool isPanelSchedule = schedule.GetView().
        ViewType == Autodesk.Revit.DB.ViewType.PanelSchedule;

      result = new
        System.Collections.Generic.List<System.Collections.Generic.
        List<string>>();

      int rowLength;
      // Example: rows [[a,b,c],[d],[e,f,g]] with index 2 give ["c"] for an ordinary schedule, and
      // ["c","","g"] for a panel schedule whose lastColumn is 3.
      foreach (int index in columnIndex)
      {
        columnData = new
          System.Collections.Generic.List<string>();

        foreach (System.Collections.Generic.List<string> row in schedule.GetRows())
        {
          rowLength = row.Count;

          if (index < rowLength)
          {
            columnData.Add
              (row[index]);
          }
          else
          {
            // Only panel schedules pad a missing cell with an empty string, and only while the
            // index is at most the widest last column seen. Otherwise the column stops at the
            // first row too short for it.
            if (isPanelSchedule & index
              <= schedule.GetLastColumn())
            {
              columnData.Add
                (System.String.Empty);
            }
            else
            {
              break;
            }
          }
        }

        // A column that collected nothing is left out, so the result can hold fewer lists than
        // columnIndex, and its positions no longer line up with the requested indices.
        if (columnData.Count > 0)
          result.Add
            (columnData);
      }

      return result;
    }

    [CanUpdatePeriodically(true)]
    public static System.Collections.Generic.List<System.Collections.Generic.List<string>>
      GetDataRows(object scheduleView, System.Collections.Generic.List<
        int> rowIndex, [DefaultArgument("true")] bool refresh)
    {
      Revit.Schedule schedule =
        new Revit.Schedule();

      // Header rows are never removed here; removeHeading is always passed as false.
      schedule.Load(schedule,
        scheduleView, false, refresh, ResourceStrings.ResolveString
          (530474654));

      System.Collections.Generic.List<System.Collections.Generic.List<string>>
        result;

      int rowCount = schedule.GetRows().
        Count;

      result = new
        System.Collections.Generic.List<System.Collections.Generic.
        List<string>>();

      // Rows come back in the order of rowIndex, and duplicate indices repeat a row; an index at
      // or above the row count is skipped. Each added row is the same list object held by the
      // schedule, not a copy.
      foreach (int index in rowIndex)
      {
        if (index < rowCount)
        {
          result.Add
            (schedule.GetRows()[index]);
        }
      }

      return result;
    }
  }
}
