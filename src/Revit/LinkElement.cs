using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using RDB = Autodesk.Revit.DB;
using RE = Revit.Elements;
using RevitServices.Persistence;
using static Revit.Elements.ElementWrapper;
using static Revit.GeometryConversion.GeometryPrimitiveConverter;

namespace Revit
{
    /// <summary>An element of a linked document, with the transform and bounds of its link instance.</summary>
    [ComVisible(false)]
    public class LinkElement : RE.Element
    {
        private readonly bool _isTransformed;
        private readonly RDB.Transform _totalTransform;
        private readonly RDB.Outline _outline;
        private readonly string _linkName;
        private readonly RDB.Element _element;
        private readonly int _linkInstanceId;
        private readonly RE.Element _dsElement;

        private LinkElement(
            RDB.Transform totalTransform,
            RDB.Element element,
            RDB.BoundingBoxXYZ linkBounds,
            int linkInstanceId,
            string linkName,
            bool isTransformed,
            bool isLegacyVersion
        )
        {
            _element = element;
            // Reads InternalElement, which returns _element, so this must come after _element is
            // assigned.
            InternalElementId = InternalElement.Id;
            InternalUniqueId = InternalElement.UniqueId;
            _linkName = linkName;
            _dsElement = element.ToDSType(true);
            _linkInstanceId = linkInstanceId;
            _totalTransform = totalTransform;
            _isTransformed = isTransformed;
            var outline = OutlineUtils.ToOutline(linkBounds);
            // Bounds are moved into host coordinates only for a non-identity transform. A null
            // outline passes through as null.
            _outline = isTransformed && !(outline is null)
                ? GeometryMath.TransformOutline(totalTransform, outline, 0, isLegacyVersion)
                : outline;
        }

        internal bool IsTransformed()
        {
            return _isTransformed;
        }

        internal RDB.Transform GetTransform() => _totalTransform;

        internal RDB.Outline GetBounds() => _outline;

        internal string GetLinkName() => _linkName;

        /// <summary>The element in the linked document.</summary>
        public sealed override RDB.Element InternalElement => _element;

        /// <summary>Id of the link instance holding the element.</summary>
        public int LinkInstanceId => _linkInstanceId;

        /// <summary>The element in the linked document as a Dynamo element.</summary>
        public RE.Element Element => _dsElement;

        /// <summary>Total transform of the link instance.</summary>
        public Autodesk.DesignScript.Geometry.CoordinateSystem TotalTransform =>
            GetTransform().ToCoordinateSystem(true);

        /// <summary>Bounding box of the element in the host document.</summary>
        public Autodesk.DesignScript.Geometry.BoundingBox BoundingBox
        {
            get
            {
                // An element that had no bounding box has none in the host either.
                if (GetBounds() is null) return null;
                using (var min = GetBounds().MinimumPoint.ToPoint(true))
                using (var max = GetBounds().MaximumPoint.ToPoint(true))
                    return Autodesk.DesignScript.Geometry.BoundingBox.ByCorners(min, max);
            }
        }

        /// <summary>Solids of the element, transformed into the host document.</summary>
        public List<Autodesk.DesignScript.Geometry.Solid> Solids =>
            GeometryExtractor.GetTransformedSolids(InternalElement, GetTransform());

        /// <summary>Faces of the element, transformed into the host document.</summary>
        public List<Autodesk.DesignScript.Geometry.Surface> Faces =>
            GeometryExtractor.GetLinkedSurfaces(
                (RDB.RevitLinkInstance)DocumentManager.Instance.CurrentDBDocument.GetElement(
                    new RDB.ElementId(LinkInstanceId)), InternalElement, GetTransform());

        /// <summary>Location of the element in the host document.</summary>
        public Autodesk.DesignScript.Geometry.Geometry Location =>
            ElementConversions.GetLinkGeometry(this, ResourceStrings.ResolveString(530474268));

        /// <summary>Elements of a category in the document of a link instance.</summary>
        /// <param name="linkInstance">Link instance to search.</param>
        /// <param name="Category">Category of the elements.</param>
        public static List<LinkElement> OfCategory(RE.Element linkInstance, RE.Category Category)
        {
            var isLegacyVersion =
                ElementConversions.IsRevitVersionBefore2017(DocumentManager.Instance.CurrentDBDocument);

            var instance = (RDB.RevitLinkInstance)linkInstance.InternalElement;
            var totalTransform = instance.GetTotalTransform();
            var linkName = instance.Name;
            var linkInstanceId = instance.Id.IntegerValue;
            // Identity transforms skip outline transformation and the transformed-filter path.
            var transformed = !totalTransform.IsIdentity;

            var linkedElements = new RDB.FilteredElementCollector(instance.GetLinkDocument())
                .OfCategoryId(new RDB.ElementId(Category.Id))
                .WhereElementIsNotElementType()
                .ToElements().ToList();
            var categoryElements = new List<LinkElement>();
            foreach (var element in linkedElements)
            {
                var bounds = element.get_BoundingBox(null);
                try
                {
                    var dsElement = new LinkElement(totalTransform, element,
                        bounds, linkInstanceId, linkName, transformed, isLegacyVersion);
                    categoryElements.Add(dsElement);
                }
                finally
                {
                    // The linked bounding box is disposed even if construction throws. The
                    // constructor has already copied it into an outline.
                    bounds?.Dispose();
                }
            }
            return categoryElements;
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            if (Element == null) return ResourceStrings.ResolveString(530474290);
            return string.Format(ResourceStrings.ResolveString(530474314), Element.ToString());
        }
    }
}
