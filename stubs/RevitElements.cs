// Stand-in for Revit's API (Autodesk.Revit.DB, .Creation), which can't be had here: the model's
// elements (curve elements, sketch planes, direct shapes, CAD imports and links, Revit links) and
// the factories that make curve elements and family instances.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class SketchPlane : Element
    {
        private readonly Plane plane;
        private SketchPlane(Document document, Plane plane) : base(document, null) { this.plane = plane; }
        public static SketchPlane Create(Document document, Plane plane) => new SketchPlane(document, plane);
        public Plane GetPlane() => plane;
    }

    public abstract class CurveElement : Element
    {
        private Curve curve;
        private Element lineStyle;

        internal CurveElement(Document document, Curve curve, Category category) : base(document, category)
        {
            this.curve = curve.Clone();
            lineStyle = category.GetGraphicsStyle(GraphicsStyleType.Projection);
        }

        public override Location Location { get => new LocationCurve(() => GeometryCurve); internal set { } }

        public Curve GeometryCurve { get => curve.Clone(); set => curve = value.Clone(); }
        public SketchPlane SketchPlane { get; internal set; }

        /// <summary>The curve's line style: a GraphicsStyle of the curve's category or one of its subcategories.</summary>
        public Element LineStyle
        {
            get => lineStyle;
            set
            {
                if (!(value is GraphicsStyle)) throw new ArgumentException("A line style must be a graphics style.");
                lineStyle = value;
            }
        }

        public override GeometryElement get_Geometry(Options options)
        {
            var c = curve.Clone();
            c.GraphicsStyleId = lineStyle.Id;
            return new GeometryElement(new GeometryObject[] { c });
        }
    }

    public class ModelCurve : CurveElement
    {
        internal ModelCurve(Document document, Curve curve, SketchPlane plane, Category category) : base(document, curve, category) { SketchPlane = plane; }
    }

    public class DetailCurve : CurveElement
    {
        internal DetailCurve(Document document, View view, Curve curve, Category category) : base(document, curve, category) { OwnerViewId = view.Id; }
    }

    public class SymbolicCurve : CurveElement
    {
        internal SymbolicCurve(Document document, Curve curve, SketchPlane plane, Category category) : base(document, curve, category) { SketchPlane = plane; }
    }

    /// <summary>A model-category element whose shape is given directly.</summary>
    public class DirectShape : Element
    {
        private DirectShape(Document document, Category category) : base(document, category) { }

        /// <summary>
        /// Any category id is accepted here, and no check is made that it names a category. Revit
        /// throws for a category that DirectShape does not support.
        /// </summary>
        public static DirectShape CreateElement(Document document, ElementId categoryId) =>
            new DirectShape(document, Category.GetCategory(document, categoryId));

        public void SetShape(IList<GeometryObject> shape)
        {
            Shape.Clear();
            foreach (var geometry in shape)
            {
                if (geometry is Solid solid) solid.OwnerId = Id;
                Shape.Add(geometry);
            }
        }
    }

    public class Instance : Element
    {
        internal Instance(Document document, Category category) : base(document, category) { }
        /// <summary>
        /// Returns a fixed identity here, and ImportInstance does not override it, so an import
        /// always reports the origin. In Revit, each instance gives its actual placement.
        /// </summary>
        public virtual Transform GetTotalTransform() => Transform.Identity;
    }

    /// <summary>What Revit's DWG import options hold; there is no DWG reader, so they carry the drawing's layers too.</summary>
    public class DWGImportOptions
    {
        public bool ThisViewOnly { get; set; }
        /// <summary>The drawing's content: each layer's name and its curves, polylines and flat solids.</summary>
        public IDictionary<string, IList<GeometryObject>> Layers { get; set; } = new Dictionary<string, IList<GeometryObject>>();
    }

    public class CADLinkType : ElementType
    {
        private readonly string path;
        internal CADLinkType(Document document, Category category, string name, string path) : base(document, category, name) { this.path = path; }
        /// <summary>A link's type gives its file; an import's type has none.</summary>
        public override ExternalFileReference GetExternalFileReference() => path == null
            ? base.GetExternalFileReference()
            : new ExternalFileReference(path, System.IO.File.Exists(path) ? LinkedFileStatus.Loaded : LinkedFileStatus.NotFound);
    }

    /// <summary>A CAD import or link: its category is named after the file, with a subcategory per layer.</summary>
    public class ImportInstance : Instance
    {
        private readonly List<GeometryObject> layers = new List<GeometryObject>();

        internal ImportInstance(Document document, string file, DWGImportOptions options, View view, bool link)
            : base(document, document.Settings.Categories.NewCategory(System.IO.Path.GetFileName(file), CategoryType.Model))
        {
            IsLinked = link;
            var name = System.IO.Path.GetFileName(file);
            SetTypeId(new CADLinkType(document, Category, name, link ? file : null).Id);
            Values[BuiltInParameter.IMPORT_SYMBOL_NAME] = name;
            if (options.ThisViewOnly && view != null) OwnerViewId = view.Id;
            LevelId = (view as ViewPlan)?.GenLevel?.Id ?? ElementId.InvalidElementId;
            foreach (var layer in options.Layers)
            {
                var style = document.Settings.Categories.NewSubcategory(Category, layer.Key).GetGraphicsStyle(GraphicsStyleType.Projection);
                foreach (var geometry in layer.Value)
                {
                    if (geometry is Solid solid)
                    {
                        layers.Add(Solid.CreateBox(solid.Frame, solid.Min, solid.Max, style.Id));
                        continue;
                    }
                    var copy = geometry.Transformed(Transform.Identity);
                    copy.GraphicsStyleId = style.Id;
                    layers.Add(copy);
                }
            }
        }

        public bool IsLinked { get; }

        public override GeometryElement get_Geometry(Options options) =>
            new GeometryElement(new GeometryObject[] { new GeometryInstance(layers, Transform.Identity) });
    }

    public class RevitLinkOptions
    {
        /// <summary>
        /// The flag is ignored here. In Revit, it sets whether the link's path is stored as
        /// relative or absolute.
        /// </summary>
        public RevitLinkOptions(bool relative) { }
    }

    public class LinkLoadResult
    {
        internal LinkLoadResult(ElementId id) { ElementId = id; }
        public ElementId ElementId { get; }
    }

    /// <summary>The type of a Revit link: the model saved under its path, opened as a linked document.</summary>
    public class RevitLinkType : ElementType
    {
        private RevitLinkType(Document document, Document linkDocument)
            : base(document, document.Settings.Categories[BuiltInCategory.OST_RvtLinks], linkDocument.Title + ".rvt")
        {
            LinkDocument = linkDocument;
            linkDocument.IsLinked = true;
        }

        internal Document LinkDocument { get; }

        public static LinkLoadResult Create(Document document, ModelPath path, RevitLinkOptions options) =>
            new LinkLoadResult(new RevitLinkType(document, document.Application.OpenDocumentFile(path, new OpenOptions())).Id);
    }

    /// <summary>An instance of a linked Revit model, placed by its total transform.</summary>
    public class RevitLinkInstance : Instance
    {
        private readonly RevitLinkType type;

        private RevitLinkInstance(Document document, RevitLinkType type)
            : base(document, document.Settings.Categories[BuiltInCategory.OST_RvtLinks])
        {
            this.type = type;
            SetTypeId(type.Id);
            Name = type.Name + " : " + Id.IntegerValue;
        }

        internal Transform Placement { get; set; } = Transform.Identity;

        /// <summary>Places the link at the host's origin; ElementTransformUtils moves and rotates it.</summary>
        public static RevitLinkInstance Create(Document document, ElementId revitLinkTypeId) =>
            new RevitLinkInstance(document, (RevitLinkType)document.GetElement(revitLinkTypeId));

        public Document GetLinkDocument() => type.LinkDocument;
        public override Transform GetTotalTransform() => new Transform(Placement);
    }

}

namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralType { NonStructural }
}

namespace Autodesk.Revit.Creation
{
    using Autodesk.Revit.DB;

    public class ItemFactoryBase
    {
        internal ItemFactoryBase(DB.Document document) { Document = document; }
        internal DB.Document Document { get; }

        private Category LinesCategory => Document.IsFamilyDocument
            ? Document.OwnerFamily.FamilyCategory
            : Document.Settings.Categories[BuiltInCategory.OST_Lines];

        public ModelCurve NewModelCurve(Curve curve, SketchPlane sketchPlane)
        {
            if (!curve.IsBound) throw new ArgumentException("A model curve must be bound.");
            var plane = sketchPlane.GetPlane();
            if (curve.Tessellate().Any(p => Math.Abs(p.Subtract(plane.Origin).DotProduct(plane.Normal)) > 1e-6))
                throw new ArgumentException("The curve is not in the sketch plane.");
            return new ModelCurve(Document, curve, sketchPlane, LinesCategory);
        }

        /// <summary>
        /// Any view is accepted here. Revit refuses a view that cannot hold detail curves, such as
        /// a 3D view.
        /// </summary>
        public DetailCurve NewDetailCurve(View view, Curve geometryCurve)
        {
            if (!geometryCurve.IsBound) throw new ArgumentException("A detail curve must be bound.");
            return new DetailCurve(Document, view, geometryCurve, LinesCategory);
        }

        /// <summary>
        /// The structural type is ignored here. Revit uses it to decide whether the new instance is
        /// a structural element.
        /// </summary>
        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, DB.Structure.StructuralType structuralType) =>
            new FamilyInstance(Document, symbol) { Location = new LocationPoint(location) };
    }

    public class Document : ItemFactoryBase
    {
        internal Document(DB.Document document) : base(document) { }
    }

    public class FamilyItemFactory : ItemFactoryBase
    {
        internal FamilyItemFactory(DB.Document document) : base(document) { }

        public SymbolicCurve NewSymbolicCurve(Curve curve, SketchPlane sketchPlane) =>
            new SymbolicCurve(Document, curve, sketchPlane, Document.OwnerFamily.FamilyCategory);
    }
}
