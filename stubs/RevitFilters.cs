// Stand-in for Revit's API (Autodesk.Revit.DB), which can't be had here: collectors walk the
// document in id order, and filters test elements' boxes and solids.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class FilteredElementCollector : IEnumerable<Element>
    {
        private IEnumerable<Element> elements;

        public FilteredElementCollector(Document document) { elements = document.Elements.ToList(); }

        /// <summary>What the view owns (for a sheet: its title block, viewports, schedule instances and annotations).</summary>
        public FilteredElementCollector(Document document, ElementId viewId)
        {
            if (!(document.GetElement(viewId) is View)) throw new ArgumentException("The id is not a view's.");
            elements = document.Elements.Where(e => e.OwnerViewId == viewId).ToList();
        }

        public FilteredElementCollector(Document document, ICollection<ElementId> elementIds)
        {
            if (elementIds == null || elementIds.Count == 0) throw new ArgumentException("The collection of ids is empty.");
            elements = document.Elements.Where(e => elementIds.Contains(e.Id)).ToList();
        }

        public FilteredElementCollector OfClass(Type type) => Where(type.IsInstanceOfType);
        public FilteredElementCollector OfCategory(BuiltInCategory category) => OfCategoryId(new ElementId(category));
        public FilteredElementCollector OfCategoryId(ElementId categoryId) => Where(e => e.Category != null && e.Category.Id == categoryId);
        public FilteredElementCollector WhereElementIsNotElementType() => Where(e => !(e is ElementType));
        public IList<Element> ToElements() => elements.ToList();
        public ICollection<ElementId> ToElementIds() => elements.Select(e => e.Id).ToList();
        public int GetElementCount() => elements.Count();
        public IEnumerator<Element> GetEnumerator() => elements.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private FilteredElementCollector Where(Func<Element, bool> test)
        {
            elements = elements.Where(test).ToList();
            return this;
        }
    }

    public abstract class ElementFilter : IDisposable
    {
        public abstract bool PassesFilter(Element element);
        public void Dispose() { }

        /// <summary>The element's solids, its instances' included.</summary>
        internal static List<Solid> SolidsOf(Element element)
        {
            var geometry = element.get_Geometry(new Options());
            if (geometry == null) return new List<Solid>();
            return geometry.SelectMany(g => g is GeometryInstance i ? i.GetInstanceGeometry() : (IEnumerable<GeometryObject>)new[] { g })
                .OfType<Solid>().ToList();
        }
    }

    public abstract class BoundingBoxFilter : ElementFilter
    {
        protected BoundingBoxFilter(Outline outline, double tolerance)
        {
            var grow = new XYZ(tolerance, tolerance, tolerance);
            Min = outline.MinimumPoint.Subtract(grow);
            Max = outline.MaximumPoint.Add(grow);
        }
        protected XYZ Min { get; }
        protected XYZ Max { get; }
    }

    /// <summary>Passes elements whose box lies inside the outline grown by the tolerance.</summary>
    public class BoundingBoxIsInsideFilter : BoundingBoxFilter
    {
        public BoundingBoxIsInsideFilter(Outline outline, double tolerance) : base(outline, tolerance) { }

        public override bool PassesFilter(Element element)
        {
            var box = element.get_BoundingBox(null);
            return box != null && Enumerable.Range(0, 3).All(i => box.Min[i] >= Min[i] && box.Max[i] <= Max[i]);
        }
    }

    /// <summary>Passes elements whose box touches the outline grown by the tolerance.</summary>
    public class BoundingBoxIntersectsFilter : BoundingBoxFilter
    {
        public BoundingBoxIntersectsFilter(Outline outline, double tolerance) : base(outline, tolerance) { }

        public override bool PassesFilter(Element element)
        {
            var box = element.get_BoundingBox(null);
            return box != null && Enumerable.Range(0, 3).All(i => box.Min[i] <= Max[i] && box.Max[i] >= Min[i]);
        }
    }

    public abstract class ElementIntersectsFilter : ElementFilter
    {
        /// <summary>Elements with solids are supported.</summary>
        public static bool IsElementSupported(Element element) => SolidsOf(element).Count > 0;

        /// <summary>Elements of a model category are supported.</summary>
        public static bool IsCategorySupported(Element element) =>
            element.Category != null && element.Category.CategoryType == CategoryType.Model;

        protected static bool Overlap(IEnumerable<Solid> solids, Element element) =>
            SolidsOf(element).Any(s => solids.Any(t => t.OverlapsWithVolume(s)));
    }

    /// <summary>Passes elements whose solids overlap the element's with positive volume.</summary>
    public class ElementIntersectsElementFilter : ElementIntersectsFilter
    {
        private readonly List<Solid> solids;
        public ElementIntersectsElementFilter(Element element) { solids = SolidsOf(element); }
        public override bool PassesFilter(Element element) => Overlap(solids, element);
    }

    /// <summary>Passes elements whose solids overlap the solid with positive volume.</summary>
    public class ElementIntersectsSolidFilter : ElementIntersectsFilter
    {
        private readonly Solid solid;
        /// <summary>A solid with no volume is not closed, and is refused.</summary>
        public ElementIntersectsSolidFilter(Solid solid)
        {
            if (solid.Volume <= 0) throw new ArgumentException("The solid is not closed.");
            this.solid = solid;
        }
        public override bool PassesFilter(Element element) => Overlap(new[] { solid }, element);
    }
}
