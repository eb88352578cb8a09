// Stand-in for Revit's API (Autodesk.Revit.DB, .DB.Electrical), which can't be had here: views,
// sheets, viewports, schedules worked out from the document, and panel schedules.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Electrical;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Keeps views and sheets as document elements whose names, numbers and dependency text live in
    /// the Values parameter table. View keeps names unique among views of one type on creation,
    /// rename and Duplicate, and ViewSheet keeps sheet numbers unique across the document.
    /// Viewports and schedule instances tie a view to a sheet through OwnerViewId. A schedule
    /// stores no cells: each read of a section through Section builds its rows anew from the
    /// elements of its category, while a panel schedule serves the rows it was created with.
    /// </summary>
    public enum ViewType
    {
        Undefined, FloorPlan, CeilingPlan, Elevation, ThreeD, Schedule, DrawingSheet, DraftingView, Legend,
        EngineeringPlan, AreaPlan, Section, Detail, PanelSchedule, Rendering,
    }

    public enum ViewFamily { FloorPlan, CeilingPlan, AreaPlan, StructuralPlan, Drafting, Legend, Section, Elevation, Detail, ThreeDimensional }
    public enum ViewDuplicateOption { Duplicate, AsDependent, WithDetailing }
    public enum SectionType { Header, Body, Footer }
    public enum ScheduleFieldType { Instance, ElementType }

    public class ViewFamilyType : ElementType
    {
        internal ViewFamilyType(Document document, ViewFamily family) : base(document, null, family.ToString()) { ViewFamily = family; }
        public ViewFamily ViewFamily { get; }
    }

    public class View : Element
    {
        internal const string Independent = "Independent", Primary = "Primary", DependentOn = "Dependent on ";
        private HashSet<ElementId> hidden = new HashSet<ElementId>();
        private ElementId primaryViewId = ElementId.InvalidElementId;

        internal View(Document document, ViewType viewType, string name, BuiltInCategory category = BuiltInCategory.OST_Views)
            : base(document, document.Settings.Categories[category])
        {
            ViewType = viewType;
            Values[BuiltInParameter.VIEW_DESCRIPTION] = string.Empty;
            Values[BuiltInParameter.VIEW_DEPENDENCY] = Independent;
            Values[BuiltInParameter.VIEW_TYPE_SCHEDULES] = string.Empty;
            Values[BuiltInParameter.VIEW_NAME] = UniqueName(name);
        }

        public ViewType ViewType { get; }
        public string ViewName => (string)Values[BuiltInParameter.VIEW_NAME];
        public override string Name { get => ViewName; set => SetValue(BuiltInParameter.VIEW_NAME, value); }
        public SketchPlane SketchPlane { get; set; }
        public ElementId AssociatedAssemblyInstanceId { get; internal set; } = ElementId.InvalidElementId;
        public ElementId GetPrimaryViewId() => primaryViewId;
        /// <summary>
        /// Any id is accepted in this stub, even one of no element; Revit throws for elements that
        /// can't be hidden in the view.
        /// </summary>
        public void HideElements(ICollection<ElementId> ids) { foreach (var id in ids) hidden.Add(id); }
        public void UnhideElements(ICollection<ElementId> ids) { foreach (var id in ids) hidden.Remove(id); }
        public bool IsElementHidden(ElementId id) => hidden.Contains(id);

        private IEnumerable<View> OtherViews => Document.Elements.OfType<View>().Where(v => v != this && v.ViewType == ViewType);

        private string UniqueName(string name)
        {
            var names = new HashSet<string>(OtherViews.Select(v => v.ViewName));
            if (!names.Contains(name)) return name;
            var i = 1;
            while (names.Contains(name + " " + i)) i++;
            return name + " " + i;
        }

        /// <summary>A view's name is unique among the views of its type.</summary>
        internal override void SetValue(BuiltInParameter parameter, object value)
        {
            if (parameter == BuiltInParameter.VIEW_NAME)
            {
                if (OtherViews.Any(v => v.ViewName == (string)value)) throw new ArgumentException("The name " + value + " is already in use.");
                foreach (var dependent in Document.Elements.OfType<View>().Where(v => v.primaryViewId == Id))
                    dependent.Values[BuiltInParameter.VIEW_DEPENDENCY] = DependentOn + value;
            }
            base.SetValue(parameter, value);
        }

        internal virtual bool CanBeDependent => ViewType == ViewType.FloorPlan || ViewType == ViewType.CeilingPlan || ViewType == ViewType.AreaPlan
            || ViewType == ViewType.EngineeringPlan || ViewType == ViewType.Section || ViewType == ViewType.Elevation || ViewType == ViewType.Detail;

        /// <summary>A copy named "&lt;name&gt; Copy 1"; as a dependent, this view becomes its primary; with detailing, its view-owned elements come along.</summary>
        public ElementId Duplicate(ViewDuplicateOption option)
        {
            if (option == ViewDuplicateOption.AsDependent && (!CanBeDependent || primaryViewId != ElementId.InvalidElementId))
                throw new InvalidOperationException("The view can't be duplicated as a dependent.");
            var copy = (View)CopyAsNew();
            copy.Values[BuiltInParameter.VIEW_DEPENDENCY] = Independent;
            copy.primaryViewId = ElementId.InvalidElementId;
            copy.hidden = new HashSet<ElementId>();
            var i = 1;
            while (OtherViews.Any(v => v.ViewName == ViewName + " Copy " + i)) i++;
            copy.Values[BuiltInParameter.VIEW_NAME] = ViewName + " Copy " + i;
            if (option == ViewDuplicateOption.AsDependent)
            {
                Values[BuiltInParameter.VIEW_DEPENDENCY] = Primary;
                copy.Values[BuiltInParameter.VIEW_DEPENDENCY] = DependentOn + ViewName;
                copy.primaryViewId = Id;
            }
            if (option == ViewDuplicateOption.WithDetailing)
                ElementTransformUtils.CopyElements(this, Document.Elements.Where(e => e.OwnerViewId == Id && !(e is Viewport)).Select(e => e.Id).ToList(), copy, null, null);
            return copy.Id;
        }
    }

    public class ViewPlan : View
    {
        private ViewPlan(Document document, ViewType type, Level level) : base(document, type, level.Name)
        {
            GenLevel = level;
            LevelId = level.Id;
            SketchPlane = SketchPlane.Create(document, Plane.CreateByNormalAndOrigin(XYZ.BasisZ, new XYZ(0, 0, level.Elevation)));
        }

        public Level GenLevel { get; }

        public static ViewPlan Create(Document document, ElementId viewFamilyTypeId, ElementId levelId)
        {
            var family = ((ViewFamilyType)document.GetElement(viewFamilyTypeId)).ViewFamily;
            var type = family == ViewFamily.CeilingPlan ? ViewType.CeilingPlan : family == ViewFamily.AreaPlan ? ViewType.AreaPlan
                : family == ViewFamily.StructuralPlan ? ViewType.EngineeringPlan : ViewType.FloorPlan;
            return new ViewPlan(document, type, (Level)document.GetElement(levelId));
        }
    }

    public class ViewDrafting : View
    {
        private ViewDrafting(Document document, ViewType type) : base(document, type, type == ViewType.Legend ? "Legend" : "Drafting View")
        {
            SketchPlane = SketchPlane.Create(document, Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero));
        }

        /// <summary>A drafting view; with a Legend view family type, the stand-in makes a legend (Revit's API can only copy one).</summary>
        public static ViewDrafting Create(Document document, ElementId viewFamilyTypeId) =>
            new ViewDrafting(document, ((ViewFamilyType)document.GetElement(viewFamilyTypeId)).ViewFamily == ViewFamily.Legend
                ? ViewType.Legend : ViewType.DraftingView);
    }

    public class ViewSection : View
    {
        private ViewSection(Document document, ViewType type) : base(document, type, type.ToString()) { }

        /// <summary>
        /// The sectionBox argument is ignored, so the section has no placement or extent here;
        /// Revit sets the section's position and depth from that box.
        /// </summary>
        public static ViewSection CreateSection(Document document, ElementId viewFamilyTypeId, BoundingBoxXYZ sectionBox) =>
            new ViewSection(document, ((ViewFamilyType)document.GetElement(viewFamilyTypeId)).ViewFamily == ViewFamily.Detail
                ? ViewType.Detail : ViewType.Section);
    }

    public class View3D : View
    {
        private View3D(Document document) : base(document, ViewType.ThreeD, "{3D}") { }
        /// <summary>
        /// The viewFamilyTypeId argument is ignored in this stub; Revit makes the isometric view of
        /// that type.
        /// </summary>
        public static View3D CreateIsometric(Document document, ElementId viewFamilyTypeId) => new View3D(document);
    }

    public class ViewSheet : View
    {
        private ViewSheet(Document document) : base(document, ViewType.DrawingSheet, "Sheet", BuiltInCategory.OST_Sheets)
        {
            var i = 1;
            while (Others.Any(s => s.SheetNumber == i.ToString())) i++;
            Values[BuiltInParameter.SHEET_NUMBER] = i.ToString();
            Values[BuiltInParameter.SHEET_NAME] = "Unnamed";
        }

        private IEnumerable<ViewSheet> Others => Document.Elements.OfType<ViewSheet>().Where(s => s != this);

        public string SheetNumber
        {
            get => (string)Values[BuiltInParameter.SHEET_NUMBER];
            set => SetValue(BuiltInParameter.SHEET_NUMBER, value);
        }

        public override string Name { get => (string)Values[BuiltInParameter.SHEET_NAME]; set => SetValue(BuiltInParameter.SHEET_NAME, value); }

        /// <summary>A sheet number is unique in the document.</summary>
        internal override void SetValue(BuiltInParameter parameter, object value)
        {
            if (parameter == BuiltInParameter.SHEET_NUMBER && Others.Any(s => s.SheetNumber == (string)value))
                throw new ArgumentException("Sheet number " + value + " is already in use.");
            if (parameter == BuiltInParameter.VIEW_NAME) parameter = BuiltInParameter.SHEET_NAME;
            base.SetValue(parameter, value);
        }

        internal override bool CanBeDependent => false;

        /// <summary>A sheet with a title block instance of that type.</summary>
        public static ViewSheet Create(Document document, ElementId titleBlockTypeId)
        {
            var sheet = new ViewSheet(document);
            if (titleBlockTypeId != ElementId.InvalidElementId)
                new FamilyInstance(document, (FamilySymbol)document.GetElement(titleBlockTypeId)) { OwnerViewId = sheet.Id };
            return sheet;
        }
    }

    public class Viewport : Element
    {
        private XYZ boxCenter;

        private Viewport(Document document, ElementId sheetId, ElementId viewId, XYZ point)
            : base(document, document.Settings.Categories[BuiltInCategory.OST_Viewports])
        {
            OwnerViewId = sheetId;
            ViewId = viewId;
            boxCenter = point;
            Values[BuiltInParameter.VIEWPORT_ATTR_SHOW_LABEL] = 1;
            Values[BuiltInParameter.VIEWPORT_ATTR_SHOW_EXTENSION_LINE] = 0;
            Values[BuiltInParameter.VIEWPORT_ATTR_ORIENTATION_ON_SHEET] = 0;
            Values[BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM] = ElementId.InvalidElementId;
        }

        public ElementId ViewId { get; }
        public XYZ GetBoxCenter() => boxCenter;

        /// <summary>False for sheets, schedules and views already on a sheet; legends may go on many sheets.</summary>
        public static bool CanAddViewToSheet(Document document, ElementId viewSheetId, ElementId viewId)
        {
            var view = document.GetElement(viewId) as View;
            if (view == null || view is ViewSheet || view is TableView || !(document.GetElement(viewSheetId) is ViewSheet)) return false;
            return view.ViewType == ViewType.Legend || !document.Elements.OfType<Viewport>().Any(v => v.ViewId == viewId);
        }

        public static Viewport Create(Document document, ElementId viewSheetId, ElementId viewId, XYZ point)
        {
            if (!CanAddViewToSheet(document, viewSheetId, viewId)) throw new ArgumentException("The view can't be added to the sheet.");
            return new Viewport(document, viewSheetId, viewId, point);
        }
    }

    /// <summary>
    /// Empty in this stub; Revit's options can set how duplicate type names are handled during a
    /// paste.
    /// </summary>
    public class CopyPasteOptions { }

    public static partial class ElementTransformUtils
    {
        /// <summary>Copies view-owned elements into the destination view.</summary>
        public static ICollection<ElementId> CopyElements(View sourceView, ICollection<ElementId> elementsToCopy, View destinationView,
            Transform additionalTransform, CopyPasteOptions options)
        {
            // The additionalTransform and options arguments are ignored, so the copies sit where
            // the originals did; Revit applies that transform to the copies.
            var copies = new List<ElementId>();
            foreach (var id in elementsToCopy)
            {
                var copy = sourceView.Document.GetElement(id).CopyAsNew();
                copy.OwnerViewId = destinationView.Id;
                copies.Add(copy.Id);
            }
            return copies;
        }
    }

    public static partial class ElementTransformUtils
    {
        /// <summary>Moves a link instance (the stand-in moves those only).</summary>
        public static void MoveElement(Document document, ElementId elementId, XYZ translation) =>
            Place(document, elementId, Transform.CreateTranslation(translation));

        /// <summary>Rotates a link instance about the axis (the stand-in rotates those only).</summary>
        public static void RotateElement(Document document, ElementId elementId, Line axis, double angle) =>
            Place(document, elementId, Transform.CreateRotationAtPoint(axis.Direction, angle, axis.Origin));

        private static void Place(Document document, ElementId elementId, Transform motion)
        {
            if (!(document.GetElement(elementId) is RevitLinkInstance link)) throw new NotSupportedException("The stand-in moves link instances only.");
            link.Placement = motion.Multiply(link.Placement);
        }
    }

    public class TableSectionData
    {
        private readonly List<List<string>> cells;
        internal TableSectionData(List<List<string>> cells) { this.cells = cells; }
        public int NumberOfRows => cells.Count;
        public int NumberOfColumns => cells.Count == 0 ? 0 : cells.Max(r => r.Count);
        public int LastColumnNumber => NumberOfColumns - 1;

        /// <summary>A cell's text; a cell past its row's end throws.</summary>
        internal string Cell(int row, int column)
        {
            if (column >= cells[row].Count) throw new ArgumentOutOfRangeException(nameof(column), "The cell is not in the row.");
            return cells[row][column];
        }
    }

    public class TableData
    {
        private readonly Func<SectionType, TableSectionData> sections;
        internal TableData(Func<SectionType, TableSectionData> sections) { this.sections = sections; }
        public TableSectionData GetSectionData(SectionType sectionType) => sections(sectionType);
    }

    public abstract class TableView : View
    {
        internal TableView(Document document, ViewType type, string name, BuiltInCategory category) : base(document, type, name, category) { }
        internal abstract TableSectionData Section(SectionType sectionType);
        public TableData GetTableData() => new TableData(Section);
        public string GetCellText(SectionType sectionType, int row, int column) => Section(sectionType).Cell(row, column);
        internal override bool CanBeDependent => false;
    }

    public class ScheduleField
    {
        private readonly BuiltInParameter parameter;
        internal ScheduleField(BuiltInParameter parameter) { this.parameter = parameter; }
        internal BuiltInParameter Parameter => parameter;

        public string GetName()
        {
            switch (parameter)
            {
                case BuiltInParameter.SHEET_NUMBER: return "Sheet Number";
                case BuiltInParameter.SHEET_NAME: return "Sheet Name";
                case BuiltInParameter.VIEW_NAME: return "View Name";
                default: return parameter.ToString();
            }
        }
    }

    public class ScheduleDefinition
    {
        private readonly List<ScheduleField> fields = new List<ScheduleField>();
        internal ScheduleDefinition(ElementId categoryId) { CategoryId = categoryId; }
        public ElementId CategoryId { get; }
        public bool ShowHeaders { get; set; } = true;
        public int GetFieldCount() => fields.Count;
        public ScheduleField GetField(int index) => fields[index];
        internal IEnumerable<ScheduleField> Fields => fields;

        public ScheduleField AddField(ScheduleFieldType fieldType, ElementId parameterId)
        {
            // The fieldType argument is ignored and the id is read as a built-in parameter; in
            // Revit, the field type decides between instance and type parameters.
            var field = new ScheduleField((BuiltInParameter)parameterId.IntegerValue);
            fields.Add(field);
            return field;
        }
    }

    /// <summary>A schedule: its body is worked out from the document's elements of its category.</summary>
    public class ViewSchedule : TableView
    {
        private ViewSchedule(Document document, ElementId categoryId)
            : base(document, ViewType.Schedule, Category.GetCategory(document, categoryId).Name + " Schedule", BuiltInCategory.OST_Schedules)
        { Definition = new ScheduleDefinition(categoryId); }

        public ScheduleDefinition Definition { get; }

        public static ViewSchedule CreateSchedule(Document document, ElementId categoryId) => new ViewSchedule(document, categoryId);

        /// <summary>Header: the title. Body: with ShowHeaders the field names, then an empty row; then a row per element.</summary>
        internal override TableSectionData Section(SectionType sectionType)
        {
            var rows = new List<List<string>>();
            if (sectionType == SectionType.Header) rows.Add(new List<string> { ViewName });
            if (sectionType != SectionType.Body) return new TableSectionData(rows);
            var fields = Definition.Fields.ToList();
            if (Definition.ShowHeaders)
            {
                rows.Add(fields.Select(f => f.GetName()).ToList());
                rows.Add(fields.Select(f => string.Empty).ToList());
            }
            foreach (var element in new FilteredElementCollector(Document).OfCategoryId(Definition.CategoryId).WhereElementIsNotElementType())
                rows.Add(fields.Select(f => element.get_Parameter(f.Parameter)?.AsString() ?? string.Empty).ToList());
            return new TableSectionData(rows);
        }
    }

    public class ScheduleSheetInstance : Element
    {
        private ScheduleSheetInstance(Document document, ElementId sheetId, ElementId scheduleId, XYZ origin)
            : base(document, document.Settings.Categories[BuiltInCategory.OST_ScheduleGraphics])
        { OwnerViewId = sheetId; ScheduleId = scheduleId; Point = origin; }

        public ElementId ScheduleId { get; }
        public XYZ Point { get; set; }
        public bool IsTitleblockRevisionSchedule { get; internal set; }

        public static ScheduleSheetInstance Create(Document document, ElementId viewSheetId, ElementId scheduleId, XYZ origin) =>
            new ScheduleSheetInstance(document, viewSheetId, scheduleId, origin);
    }
}

namespace Autodesk.Revit.DB.Electrical
{
    /// <summary>A panel schedule; Revit fills its cells from the panel's circuits, the stand-in takes them when it is made.</summary>
    public class PanelScheduleView : TableView
    {
        private readonly Dictionary<SectionType, List<List<string>>> sections;

        private PanelScheduleView(Document document, ElementId panelId, Dictionary<SectionType, List<List<string>>> sections)
            : base(document, ViewType.PanelSchedule, "Panel Schedule", BuiltInCategory.OST_PanelScheduleGraphics)
        { PanelId = panelId; this.sections = sections; }

        public ElementId PanelId { get; }

        public static PanelScheduleView CreateInstanceView(Document document, ElementId panelId,
            IList<IList<string>> header, IList<IList<string>> body, IList<IList<string>> footer)
        {
            List<List<string>> Rows(IList<IList<string>> rows) => rows.Select(r => r.ToList()).ToList();
            return new PanelScheduleView(document, panelId, new Dictionary<SectionType, List<List<string>>>
                { { SectionType.Header, Rows(header) }, { SectionType.Body, Rows(body) }, { SectionType.Footer, Rows(footer) } });
        }

        public TableSectionData GetSectionData(SectionType sectionType) => Section(sectionType);

        internal override TableSectionData Section(SectionType sectionType) =>
            new TableSectionData(sections.TryGetValue(sectionType, out var rows) ? rows : new List<List<string>>());
    }

    public class PanelScheduleSheetInstance : Element
    {
        private PanelScheduleSheetInstance(Document document, ElementId scheduleId, View sheet)
            : base(document, document.Settings.Categories[BuiltInCategory.OST_PanelScheduleGraphics])
        { OwnerViewId = sheet.Id; ScheduleId = scheduleId; Origin = XYZ.Zero; }

        public ElementId ScheduleId { get; }
        public XYZ Origin { get; set; }

        public static PanelScheduleSheetInstance Create(Document document, ElementId scheduleId, View sheet) =>
            new PanelScheduleSheetInstance(document, scheduleId, sheet);
    }
}
