// Stand-in for Revit's API (Autodesk.Revit.DB and Autodesk.Revit.ApplicationServices), which
// can't be had here: documents, elements, ids, parameters, categories and units. Plain: no
// transactions, no undo, no file formats; lengths in feet. Written from the library's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
    public class Application
    {
        private static readonly Dictionary<string, Document> savedDocuments = new Dictionary<string, Document>();

        /// <summary>
        /// Revit's Application has no public constructor and comes from the running host; this stub
        /// makes one with a fixed version number unless one is passed.
        /// </summary>
        public Application(string versionNumber = "2020") { VersionNumber = versionNumber; }
        public string VersionNumber { get; }
        public double ShortCurveTolerance => 1.0 / 256.0;
        /// <summary>
        /// The template name is ignored in this stub, while Revit loads the template file and
        /// throws when it can't be found.
        /// </summary>
        public Document NewProjectDocument(string templateFileName) => new Document(this, false);
        public Document NewFamilyDocument(string templateFileName) => new Document(this, true);

        internal void Save(string path, Document document) => savedDocuments[path] = document;

        /// <summary>Opens a document saved earlier under that path; any other path throws.</summary>
        public Document OpenDocumentFile(ModelPath modelPath, OpenOptions openOptions)
        {
            // Only documents saved earlier in this process by SaveAs can be opened here, and the
            // same object is given back, while Revit reads the file from disk.
            if (!savedDocuments.TryGetValue(modelPath.Path, out var document))
                throw new InvalidOperationException("The file " + modelPath.Path + " can't be opened.");
            document.IsOpen = true;
            return document;
        }
    }
}

namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory
    {
        INVALID = -1, OST_Lines = -2000051, OST_Sheets = -2003100, OST_Views = -2000279,
        OST_TitleBlocks = -2000280, OST_Viewports = -2000510, OST_IOSDetailGroups = -2000095,
        OST_Dimensions = -2000260, OST_GenericAnnotation = -2000150, OST_TextNotes = -2000300,
        OST_Schedules = -2000573, OST_ScheduleGraphics = -2000570, OST_PanelScheduleGraphics = -2151025,
        OST_GenericModel = -2000151, OST_Furniture = -2000080,
        OST_Levels = -2000240, OST_GraphicsStyles = -2000600,
        OST_RvtLinks = -2001352, OST_DetailComponents = -2002000,
    }

    public enum BuiltInParameter
    {
        INVALID = -1, IMPORT_SYMBOL_NAME, SKETCH_PLANE_PARAM, VIEW_NAME, VIEW_DESCRIPTION, VIEW_DEPENDENCY,
        VIEW_TYPE_SCHEDULES, SHEET_NUMBER, SHEET_NAME, VIEWPORT_ATTR_SHOW_LABEL,
        VIEWPORT_ATTR_SHOW_EXTENSION_LINE, VIEWPORT_ATTR_ORIENTATION_ON_SHEET, ELEM_FAMILY_AND_TYPE_PARAM,
    }

    public enum CategoryType { Invalid, Model, Annotation }
    public enum GraphicsStyleType { Projection, Cut }
    public enum FamilyPlacementType { Invalid, OneLevelBased, ViewBased, WorkPlaneBased, Adaptive }
    public enum LinkedFileStatus { Invalid, Loaded, NotFound }
    public enum UnitType { UT_Length }
    public enum DisplayUnitType { DUT_DECIMAL_FEET, DUT_DECIMAL_INCHES, DUT_METERS, DUT_CENTIMETERS, DUT_MILLIMETERS }

    public class ElementId : IEquatable<ElementId>
    {
        public ElementId(int id) { IntegerValue = id; }
        public ElementId(BuiltInCategory category) { IntegerValue = (int)category; }
        public ElementId(BuiltInParameter parameter) { IntegerValue = (int)parameter; }
        public int IntegerValue { get; }
        public static ElementId InvalidElementId { get; } = new ElementId(-1);
        public bool Equals(ElementId other) => !(other is null) && other.IntegerValue == IntegerValue;
        public override bool Equals(object obj) => Equals(obj as ElementId);
        public override int GetHashCode() => IntegerValue;
        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
        public override string ToString() => IntegerValue.ToString();
    }

    public class WorksetId : IEquatable<WorksetId>
    {
        public WorksetId(int id) { IntegerValue = id; }
        public int IntegerValue { get; }
        public static WorksetId InvalidWorksetId { get; } = new WorksetId(-1);
        public bool Equals(WorksetId other) => !(other is null) && other.IntegerValue == IntegerValue;
        public override bool Equals(object obj) => Equals(obj as WorksetId);
        public override int GetHashCode() => IntegerValue;
        public static bool operator ==(WorksetId a, WorksetId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(WorksetId a, WorksetId b) => !(a == b);
    }

    public class Workset
    {
        internal Workset(WorksetId id, string name) { Id = id; Name = name; }
        public WorksetId Id { get; }
        public string Name { get; }
    }

    /// <summary>The document's worksets; none without worksharing.</summary>
    public class FilteredWorksetCollector : IEnumerable<Workset>
    {
        private readonly Document document;
        public FilteredWorksetCollector(Document document) { this.document = document; }
        /// <summary>
        /// Only the worksets added by EnableWorksharing are listed, while Revit's collector also
        /// lists its own system worksets unless a filter narrows it.
        /// </summary>
        public IEnumerator<Workset> GetEnumerator() => document.Worksets.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Color
    {
        public Color(byte red, byte green, byte blue) { Red = red; Green = green; Blue = blue; }
        public byte Red { get; }
        public byte Green { get; }
        public byte Blue { get; }
    }

    public class Parameter
    {
        private readonly Element owner;
        private readonly BuiltInParameter id;
        internal Parameter(Element owner, BuiltInParameter id) { this.owner = owner; this.id = id; }
        /// <summary>
        /// A value that is not a string comes back as its ToString text here, while Revit's
        /// AsString gives null for a parameter that doesn't hold text.
        /// </summary>
        public string AsString() => owner.Values[id] as string ?? owner.Values[id]?.ToString();
        public int AsInteger() => owner.Values[id] is int i ? i : 0;
        public ElementId AsElementId() => owner.Values[id] as ElementId ?? ElementId.InvalidElementId;
        /// <summary>
        /// Always reports success here, even when an element's SetValue refuses the value, while
        /// Revit returns false when a value can't be set and throws for a read-only parameter.
        /// </summary>
        public bool Set(string value) { owner.SetValue(id, value); return true; }
        public bool Set(int value) { owner.SetValue(id, value); return true; }
        public bool Set(ElementId value) { owner.SetValue(id, value); return true; }
    }

    public class Options
    {
        public bool ComputeReferences { get; set; }
    }

    public abstract class Location { }

    public class LocationPoint : Location
    {
        public LocationPoint(XYZ point) { Point = point; }
        public XYZ Point { get; }
    }

    public class LocationCurve : Location
    {
        private readonly Func<Curve> curve;
        internal LocationCurve(Func<Curve> curve) { this.curve = curve; }
        public Curve Curve => curve();
    }

    public class Element : IDisposable
    {
        internal Dictionary<BuiltInParameter, object> Values = new Dictionary<BuiltInParameter, object>();
        internal List<GeometryObject> Shape = new List<GeometryObject>();
        private ElementId typeId = ElementId.InvalidElementId;

        internal Element(Document document, Category category)
        {
            Document = document;
            Category = category;
            document.Add(this);
        }

        public Document Document { get; }
        public ElementId Id { get; internal set; }
        public string UniqueId => Document.Guid + "-" + Id.IntegerValue.ToString("x8");
        public Category Category { get; internal set; }
        public virtual string Name { get; set; } = string.Empty;
        public ElementId LevelId { get; internal set; } = ElementId.InvalidElementId;
        public ElementId OwnerViewId { get; internal set; } = ElementId.InvalidElementId;
        public bool ViewSpecific => OwnerViewId != ElementId.InvalidElementId;
        public WorksetId WorksetId { get; internal set; } = WorksetId.InvalidWorksetId;
        public virtual Location Location { get; internal set; }
        public ElementId GetTypeId() => typeId;
        internal void SetTypeId(ElementId id) => typeId = id;

        public Parameter get_Parameter(BuiltInParameter parameter) =>
            Values.ContainsKey(parameter) ? new Parameter(this, parameter) : null;

        /// <summary>Sets a parameter's value; an element may refuse a value, as Revit does.</summary>
        internal virtual void SetValue(BuiltInParameter parameter, object value) => Values[parameter] = value;

        public virtual GeometryElement get_Geometry(Options options) =>
            Shape.Count == 0 ? null : new GeometryElement(Shape);

        /// <summary>The axis-aligned box of the element's geometry; null without any.</summary>
        public BoundingBoxXYZ get_BoundingBox(View view)
        {
            // The view argument is ignored in this stub, while Revit gives the element's box as
            // seen in that view when one is passed.
            var points = get_Geometry(new Options())?.SelectMany(GeometryObject.PointsOf).ToList();
            if (points == null || points.Count == 0) return null;
            return new BoundingBoxXYZ
            {
                Min = new XYZ(points.Min(p => p.X), points.Min(p => p.Y), points.Min(p => p.Z)),
                Max = new XYZ(points.Max(p => p.X), points.Max(p => p.Y), points.Max(p => p.Z)),
            };
        }

        public virtual ExternalFileReference GetExternalFileReference() =>
            throw new InvalidOperationException("The element is not an external file's type.");

        /// <summary>A copy of the element under a new id.</summary>
        internal Element CopyAsNew()
        {
            var copy = (Element)MemberwiseClone();
            copy.Values = new Dictionary<BuiltInParameter, object>(Values);
            copy.Shape = new List<GeometryObject>(Shape);
            Document.Add(copy);
            return copy;
        }

        public void Dispose() { }
    }

    public class ElementType : Element
    {
        internal ElementType(Document document, Category category, string name) : base(document, category) { Name = name; }
    }

    public class GraphicsStyle : Element
    {
        internal GraphicsStyle(Document document, Category category, GraphicsStyleType type)
            : base(document, document.Settings.Categories[BuiltInCategory.OST_GraphicsStyles])
        {
            GraphicsStyleCategory = category;
            GraphicsStyleType = type;
        }
        public Category GraphicsStyleCategory { get; }
        public GraphicsStyleType GraphicsStyleType { get; }
        public override string Name { get => GraphicsStyleCategory.Name; set { } }
    }

    public class Category
    {
        private readonly Dictionary<GraphicsStyleType, GraphicsStyle> styles = new Dictionary<GraphicsStyleType, GraphicsStyle>();
        private readonly Dictionary<GraphicsStyleType, int> weights = new Dictionary<GraphicsStyleType, int>
            { { GraphicsStyleType.Projection, 1 }, { GraphicsStyleType.Cut, 1 } };
        private readonly Document document;

        internal Category(Document document, ElementId id, string name, CategoryType type, Category parent)
        {
            this.document = document;
            Id = id;
            Name = name;
            CategoryType = type;
            Parent = parent;
            SubCategories = new CategoryNameMap();
        }

        public ElementId Id { get; }
        public string Name { get; }
        public CategoryType CategoryType { get; }
        public Category Parent { get; }
        public CategoryNameMap SubCategories { get; }
        public Color LineColor { get; set; } = new Color(0, 0, 0);
        public int? GetLineWeight(GraphicsStyleType type) => weights[type];

        public void SetLineWeight(int weight, GraphicsStyleType type)
        {
            // Accepts 0 here, while Revit's line weights run from 1 to 16.
            if (weight < 0 || weight > 16) throw new ArgumentOutOfRangeException(nameof(weight), "Line weights run from 0 to 16.");
            weights[type] = weight;
        }

        public GraphicsStyle GetGraphicsStyle(GraphicsStyleType type)
        {
            if (!styles.TryGetValue(type, out var style))
                styles[type] = style = new GraphicsStyle(document, this, type);
            return style;
        }

        public static Category GetCategory(Document document, ElementId categoryId) => document.Settings.Categories.Find(categoryId);
    }

    public class CategoryNameMap : IEnumerable
    {
        private readonly SortedDictionary<string, Category> map = new SortedDictionary<string, Category>(StringComparer.Ordinal);
        public Category this[string name] => map.TryGetValue(name, out var category) ? category : null;
        public bool Contains(string name) => map.ContainsKey(name);
        public int Size => map.Count;
        internal void Add(Category category) => map.Add(category.Name, category);
        internal IEnumerable<Category> All => map.Values;
        public IEnumerator GetEnumerator() => map.Values.GetEnumerator();
    }

    /// <summary>The document's categories: the built-in ones and those made for its content.</summary>
    public class Categories : IEnumerable
    {
        private readonly Document document;
        private readonly Dictionary<BuiltInCategory, Category> builtIn = new Dictionary<BuiltInCategory, Category>();
        private readonly List<Category> others = new List<Category>();

        internal Categories(Document document)
        {
            this.document = document;
            foreach (BuiltInCategory bic in Enum.GetValues(typeof(BuiltInCategory)))
            {
                if (bic == BuiltInCategory.INVALID) continue;
                var annotation = new[] { BuiltInCategory.OST_Lines, BuiltInCategory.OST_Dimensions, BuiltInCategory.OST_GenericAnnotation,
                    BuiltInCategory.OST_TextNotes, BuiltInCategory.OST_TitleBlocks, BuiltInCategory.OST_Viewports,
                    BuiltInCategory.OST_Sheets, BuiltInCategory.OST_Views, BuiltInCategory.OST_ScheduleGraphics,
                    BuiltInCategory.OST_PanelScheduleGraphics, BuiltInCategory.OST_Schedules, BuiltInCategory.OST_IOSDetailGroups }.Contains(bic);
                // Names are the enum names without their four-letter prefix, so OST_TitleBlocks
                // gives "TitleBlocks", while Revit gives display names such as "Title Blocks".
                var name = bic.ToString().Substring(4);
                builtIn[bic] = new Category(document, new ElementId(bic), name,
                    annotation ? CategoryType.Annotation : CategoryType.Model, null);
            }
            // A new project's own line styles.
            var weight = -1;
            foreach (var name in new[] { "Thin Lines", "Medium Lines", "Wide Lines" })
                NewSubcategory(builtIn[BuiltInCategory.OST_Lines], name).SetLineWeight(weight += 2, GraphicsStyleType.Projection);
        }

        public Category this[BuiltInCategory category] => builtIn[category];

        /// <summary>Adds a subcategory; a name already under the parent throws.</summary>
        public Category NewSubcategory(Category parentCategory, string name)
        {
            if (parentCategory.SubCategories.Contains(name))
                throw new ArgumentException("The name " + name + " is already in use.");
            var category = new Category(document, document.NextId(), name, parentCategory.CategoryType, parentCategory);
            parentCategory.SubCategories.Add(category);
            return category;
        }

        /// <summary>A category of the document's own content, such as an import's, named after its file.</summary>
        internal Category NewCategory(string name, CategoryType type)
        {
            var category = new Category(document, document.NextId(), name, type, null);
            others.Add(category);
            return category;
        }

        internal Category Find(ElementId id)
        {
            var all = builtIn.Values.Concat(others).ToList();
            return all.Concat(all.SelectMany(c => c.SubCategories.All)).FirstOrDefault(c => c.Id == id);
        }

        public IEnumerator GetEnumerator() => builtIn.Values.Concat(others).GetEnumerator();
    }

    public class Settings
    {
        internal Settings(Document document) { Categories = new Categories(document); }
        public Categories Categories { get; }
    }

    public class FormatOptions
    {
        public DisplayUnitType DisplayUnits { get; set; } = DisplayUnitType.DUT_DECIMAL_FEET;
    }

    public class Units
    {
        private readonly FormatOptions length = new FormatOptions();
        /// <summary>
        /// The unit type is ignored, so every type gets the one length options object, while Revit
        /// keeps separate format options for each unit type.
        /// </summary>
        public FormatOptions GetFormatOptions(UnitType unitType) => length;
    }

    public static class UnitUtils
    {
        public static double ConvertFromInternalUnits(double value, DisplayUnitType displayUnit)
        {
            switch (displayUnit)
            {
                case DisplayUnitType.DUT_DECIMAL_INCHES: return value * 12.0;
                case DisplayUnitType.DUT_METERS: return value * 0.3048;
                case DisplayUnitType.DUT_CENTIMETERS: return value * 30.48;
                case DisplayUnitType.DUT_MILLIMETERS: return value * 304.8;
                default: return value;
            }
        }
    }

    public class Family : Element
    {
        internal Family(Document document, Category category) : base(document, category) { }
        /// <summary>The family's category, settable in its family document.</summary>
        public Category FamilyCategory { get; set; }
        /// <summary>Revit sets this from the family's template; the stand-in lets the caller set it.</summary>
        public FamilyPlacementType FamilyPlacementType { get; set; } = FamilyPlacementType.OneLevelBased;
        public ISet<ElementId> GetFamilySymbolIds() =>
            new HashSet<ElementId>(Document.Elements.OfType<FamilySymbol>().Where(s => s.Family == this).Select(s => s.Id));
    }

    public class FamilySymbol : ElementType
    {
        internal FamilySymbol(Document document, Family family, string name) : base(document, family.FamilyCategory, name) { Family = family; }
        public Family Family { get; }
    }

    public class FamilyInstance : Element
    {
        internal FamilyInstance(Document document, FamilySymbol symbol) : base(document, symbol.Category)
        {
            Symbol = symbol;
            SetTypeId(symbol.Id);
        }
        public FamilySymbol Symbol { get; }
    }

    public class Level : Element
    {
        private Level(Document document, double elevation) : base(document, document.Settings.Categories[BuiltInCategory.OST_Levels])
        {
            Elevation = elevation;
            Name = "Level " + document.Elements.OfType<Level>().Count();
        }
        public double Elevation { get; }
        public static Level Create(Document document, double elevation) => new Level(document, elevation);
    }

    public class ModelPath
    {
        internal ModelPath(string path) { Path = path; }
        internal string Path { get; }
    }

    public class FilePath : ModelPath
    {
        public FilePath(string path) : base(path) { }
    }

    public static class ModelPathUtils
    {
        public static string ConvertModelPathToUserVisiblePath(ModelPath path) => path.Path;
    }

    public class OpenOptions { }

    public class ExternalFileReference
    {
        private readonly ModelPath path;
        private readonly LinkedFileStatus status;
        internal ExternalFileReference(string path, LinkedFileStatus status) { this.path = new ModelPath(path); this.status = status; }
        public ModelPath GetAbsolutePath() => path;
        public LinkedFileStatus GetLinkedFileStatus() => status;
    }

    public class Document
    {
        private readonly SortedDictionary<int, Element> elements = new SortedDictionary<int, Element>();
        private int nextId = 1;
        private readonly Units units = new Units();

        internal Document(ApplicationServices.Application application, bool isFamily)
        {
            Application = application;
            IsFamilyDocument = isFamily;
            Guid = System.Guid.NewGuid().ToString();
            Settings = new Settings(this);
            Create = new Creation.Document(this);
            if (isFamily)
            {
                OwnerFamily = new Family(this, null) { FamilyCategory = Settings.Categories[BuiltInCategory.OST_GenericModel] };
                FamilyCreate = new Creation.FamilyItemFactory(this);
            }
            foreach (ViewFamily family in Enum.GetValues(typeof(ViewFamily))) new ViewFamilyType(this, family);
            IsOpen = true;
        }

        internal string Guid { get; }
        internal IEnumerable<Element> Elements => elements.Values;
        internal List<Workset> Worksets { get; } = new List<Workset>();
        internal bool IsOpen { get; set; }
        internal ElementId NextId() => new ElementId(nextId++);

        internal void Add(Element element)
        {
            element.Id = NextId();
            if (Worksets.Count > 0) element.WorksetId = Worksets[Worksets.Count - 1].Id;
            elements[element.Id.IntegerValue] = element;
        }

        /// <summary>
        /// Never fails here, whatever the file, while Revit reads the CAD file and returns false
        /// when the import doesn't succeed.
        /// </summary>
        public bool Import(string file, DWGImportOptions options, View pDBView, out ElementId elementId)
        {
            elementId = new ImportInstance(this, file, options, pDBView, false).Id;
            return true;
        }

        public bool Link(string file, DWGImportOptions options, View pDBView, out ElementId elementId)
        {
            elementId = new ImportInstance(this, file, options, pDBView, true).Id;
            return true;
        }

        public ApplicationServices.Application Application { get; }
        public bool IsFamilyDocument { get; }
        public Family OwnerFamily { get; }
        public Settings Settings { get; }
        public Creation.Document Create { get; }
        public Creation.FamilyItemFactory FamilyCreate { get; }
        public bool IsLinked { get; internal set; }
        public string PathName { get; private set; } = string.Empty;
        /// <summary>
        /// An unsaved document has an empty title here, while Revit gives it a generated name such
        /// as "Project1".
        /// </summary>
        public string Title => System.IO.Path.GetFileNameWithoutExtension(PathName);
        public View ActiveView { get; set; }
        public Units GetUnits() => units;

        public Element GetElement(ElementId id) =>
            id != null && elements.TryGetValue(id.IntegerValue, out var element) ? element : null;

        /// <summary>
        /// Only the given ids are removed here, and unknown ids are skipped, while Revit also
        /// deletes elements that depend on them and lists those among the returned ids.
        /// </summary>
        public ICollection<ElementId> Delete(ICollection<ElementId> elementIds)
        {
            var deleted = new List<ElementId>();
            foreach (var id in elementIds)
                if (elements.Remove(id.IntegerValue)) deleted.Add(id);
            return deleted;
        }

        /// <summary>
        /// Does nothing in this stub, while Revit brings the model's derived data up to date.
        /// </summary>
        public void Regenerate() { }

        public void SaveAs(string filepath)
        {
            // No file is written in this stub: the document is kept in memory under the path, so
            // that OpenDocumentFile can find it.
            PathName = filepath;
            Application.Save(filepath, this);
        }

        public bool Close() { IsOpen = false; return true; }

        /// <summary>Loads this family document's family into a project: a family with one type.</summary>
        public Family LoadFamily(Document targetDocument)
        {
            var family = new Family(targetDocument, null)
            {
                FamilyCategory = targetDocument.Settings.Categories.Find(OwnerFamily.FamilyCategory.Id),
                FamilyPlacementType = OwnerFamily.FamilyPlacementType,
                Name = Title,
            };
            new FamilySymbol(targetDocument, family, Title);
            return family;
        }

        /// <summary>Turns worksharing on with these worksets.</summary>
        public void EnableWorksharing(string worksetNameGridLevel, string worksetName)
        {
            // Calling this again adds the two worksets a second time, with the same ids, while
            // Revit throws for a document that is already workshared.
            Worksets.Add(new Workset(new WorksetId(0), worksetNameGridLevel));
            Worksets.Add(new Workset(new WorksetId(1), worksetName));
        }
    }
}
