/*
 * Both methods narrow a given list of elements by an axis-aligned volume. Each one checks the list
 * for linked elements, converts the tolerance through the current document, builds a Revit Outline
 * from the DesignScript box's two corners, and passes it to FilteredElements. It then returns the
 * elements held by that result. GetElementsInside asks for elements inside the outline and
 * GetElementsIntersect for elements that intersect it; the rest of their steps is the same.
 */
using System.Collections.Generic;
using RevitServices.Persistence;
using static Revit.GeometryConversion.GeometryPrimitiveConverter;
using RDB = Autodesk.Revit.DB;
using RE = Revit.Elements;

namespace Revit
{
    /// <summary>Bounding box extensions.</summary>
    public class BoundingBox
    {
        /// <summary>
        /// The private constructor prevents instances, so the class is used only through its static
        /// methods.
        /// </summary>
        private BoundingBox() { }

        /// <summary>Get elements in a selection contained inside a volume.</summary>
        /// <param name="boundingBox">Volume in which to search.</param>
        /// <param name="elements">Elements to filter.</param>
        /// <param name="tolerance">Search tolerance.</param>
        public static List<RE.Element> GetElementsInside(
            Autodesk.DesignScript.Geometry.BoundingBox boundingBox,
            List<RE.Element> elements,
            double tolerance = 0d
        )
        {
            // The input list is checked first, before the document is read or any geometry is
            // created.
            InputValidator.ValidateNotLinked(elements, ResourceStrings.ResolveString(530479980),
                ResourceStrings.ResolveString(530474120));

            var modelDocument = DocumentManager.Instance.CurrentDBDocument;
            var isLegacyVersion = ElementConversions.IsRevitVersionBefore2017(modelDocument);
            // The tolerance passes through ConvertToDisplayUnits with the current document before
            // use. The default of 0 still goes through the same conversion.
            var internalTolerance = ElementConversions.ConvertToDisplayUnits(modelDocument, tolerance);

            // The corner points are held in locals so that they can be disposed once the outline
            // has been built and used.
            var minPoint = boundingBox.MinPoint;
            var maxPoint = boundingBox.MaxPoint;
            // The outline takes the minimum corner first and the maximum second, both converted
            // with ToXyz(true).
            var outline = new RDB.Outline(minPoint.ToXyz(true), maxPoint.ToXyz(true));
            var result = FilteredElements.FilterByInside(outline, elements, internalTolerance, isLegacyVersion);
            // Disposal comes after the filter call, so the outline and points stay alive while
            // FilteredElements works with them.
            outline.Dispose();
            minPoint.Dispose();
            maxPoint.Dispose();
            return result.GetElements();
        }

        /// <summary>Intersect elements in a selection with a bounding box.</summary>
        /// <inheritdoc cref="GetElementsInside" select="param"/>
        public static List<RE.Element> GetElementsIntersect(
            Autodesk.DesignScript.Geometry.BoundingBox boundingBox,
            List<RE.Element> elements,
            double tolerance = 0d
        )
        {
            // These are the same steps as GetElementsInside, except for the first validation
            // message and the FilterByIntersection call.
            InputValidator.ValidateNotLinked(elements, ResourceStrings.ResolveString(530474143),
                ResourceStrings.ResolveString(530474120));

            var modelDocument = DocumentManager.Instance.CurrentDBDocument;
            var isLegacyVersion = ElementConversions.IsRevitVersionBefore2017(modelDocument);
            var internalTolerance = ElementConversions.ConvertToDisplayUnits(modelDocument, tolerance);

            var minPoint = boundingBox.MinPoint;
            var maxPoint = boundingBox.MaxPoint;
            var outline = new RDB.Outline(minPoint.ToXyz(true), maxPoint.ToXyz(true));
            var result = FilteredElements.FilterByIntersection(outline, elements, internalTolerance, isLegacyVersion);
            outline.Dispose();
            minPoint.Dispose();
            maxPoint.Dispose();
            return result.GetElements();
        }
    }
}
