/*
 * Answers intersection queries in two stages. IntersectsElement and IntersectsSolid first narrow
 * the candidates through FilteredElements by a bounding outline. They then test each remaining
 * candidate precisely. A candidate whose result carries a transformed flag goes through an
 * IntersectsFilterFactory helper that receives a per-source cache; any other candidate is tested
 * with PassesFilter directly. Both methods add one list per source element or solid, in input
 * order, so each output lines up by index with its input. The two support checks return false for
 * linked elements without asking Revit.
 */
using System.Collections.Generic;
using Autodesk.DesignScript.Runtime;
using RevitServices.Persistence;
using RDB = Autodesk.Revit.DB;
using RE = Revit.Elements;

namespace Revit
{
    /// <summary>Element intersection filters.</summary>
    public class Element
    {
        /// <summary>
        /// The private constructor prevents instances; only the static methods are used.
        /// </summary>
        private Element() { }

        /// <summary>Intersect each element of a set with the elements of a second set.</summary>
        /// <param name="elementSetA">Elements to filter against.</param>
        /// <param name="elementSetB">Elements to filter.</param>
        public static List<List<RE.Element>> IntersectsElement(
            List<RE.Element> elementSetA,
            List<RE.Element> elementSetB
        )
        {
            // Both sets are validated before any work is done. The two calls share the first
            // message and differ in the second.
            InputValidator.ValidateNotLinked(elementSetA, ResourceStrings.ResolveString(530474182),
                ResourceStrings.ResolveString(530474214));
            InputValidator.ValidateNotLinked(elementSetB, ResourceStrings.ResolveString(530474182),
                ResourceStrings.ResolveString(530474224));

            // The version flag is computed once and reused for every filtering call in the loop.
            var isLegacyVersion =
                ElementConversions.IsRevitVersionBefore2017(DocumentManager.Instance.CurrentDBDocument);

            // The working variables are declared outside the loop and reused. Every branch assigns
            // passes before it is read.
            var results = new List<List<RE.Element>>();
            LinkElement linkElement;
            RE.Element dsElement;
            RDB.Element candidate;
            bool passes;
            int i, j;

            foreach (var element in elementSetA)
            {
                var revitElement = element.InternalElement;
                var elementID = revitElement.Id;
                // An element of set A whose element or category is unsupported by
                // ElementIntersectsFilter still gets an empty list. This keeps results aligned
                // with set A. The & operator evaluates both checks.
                var elementSupported = RDB.ElementIntersectsFilter.IsElementSupported(revitElement);
                var categorySupported = RDB.ElementIntersectsFilter.IsCategorySupported(revitElement);
                if (!(elementSupported & categorySupported))
                {
                    results.Add(new List<RE.Element>());
                    continue;
                }
                // The cache is created again for each element of set A. Cached filters are
                // therefore shared only among the candidates of one source element.
                var filterCache = new Dictionary<string,
                    List<RDB.ElementIntersectsFilter>>();
                var passed = new List<RE.Element>();
                // The exact type comparison sends only instances of LinkElement itself down this
                // branch; any other type takes the else branch.
                if (element.GetType() == typeof(LinkElement))
                {
                    linkElement = (LinkElement)element;
                    // GetBounds is the link element's outline, already transformed into host
                    // coordinates when the link is transformed. When it is null, no candidates are
                    // searched and the source gets an empty list.
                    if (linkElement.GetBounds() != null)
                    {
                        // The filters are built from the link element and its linked Revit element
                        // before the candidate loop. The outline search uses a tolerance of 0.
                        var filters = IntersectsFilterFactory.CreateFilters(linkElement, revitElement);
                        var result = FilteredElements.FilterByIntersection(linkElement.GetBounds(),
                            elementSetB, 0d, isLegacyVersion);
                        // The elements, link keys and transformed flags are read as parallel lists
                        // and indexed together by i.
                        var passedElements = result.GetElements();
                        var elementKeys = result.GetLinkKeys();
                        var passTransformed = result.GetTransformedFlags();
                        for (i = 0; i < passedElements.Count; i++)
                        {
                            dsElement = passedElements[i];
                            candidate = dsElement.InternalElement;
                            // A candidate is skipped when LinkedElementChecker.MatchesLink, given
                            // the link element, the candidate's Id and its key, returns true.
                            if (LinkedElementChecker.MatchesLink(linkElement, dsElement.Id,
                                elementKeys[i])) continue;
                            // Transformed candidates are tested through PassesCachedFilter, which
                            // receives filterCache. That cache is shared by every candidate of
                            // this source element.
                            if (passTransformed[i])
                            {
                                IntersectsFilterFactory.PassesCachedFilter(filterCache, linkElement,
                                    revitElement, dsElement, candidate, elementKeys[i], out passes);
                            }
                            else
                            {
                                // If AnyFilterPasses throws, the filters are rebuilt and the test
                                // is run once more. The rebuilt filters replace the old ones for
                                // the remaining candidates. A second exception is not caught and
                                // leaves the method.
                                try
                                {
                                    passes = IntersectsFilterFactory.AnyFilterPasses(filters, candidate);
                                }
                                catch
                                {
                                    filters = IntersectsFilterFactory.CreateFilters(linkElement, revitElement);
                                    passes = IntersectsFilterFactory.AnyFilterPasses(filters, candidate);
                                }
                            }
                            if (passes) passed.Add(dsElement);
                        }
                    }
                }
                else
                {
                    // For an ordinary element, the precise test is an
                    // ElementIntersectsElementFilter on the element itself. The coarse outline
                    // comes from its model bounding box, read with a null view.
                    var filter = new RDB.ElementIntersectsElementFilter(revitElement);
                    var boundingBox = revitElement.get_BoundingBox(null);
                    // An element without a bounding box gets an empty list, and nothing is
                    // disposed.
                    if (boundingBox != null)
                    {
                        var outline = OutlineUtils.ToOutline(boundingBox);
                        var result = FilteredElements.FilterByIntersection(outline, elementSetB, 0d,
                            isLegacyVersion);
                        var passedElements = result.GetElements();
                        var elementKeys = result.GetLinkKeys();
                        // Link flags are read here as well, alongside the elements, keys and
                        // transformed flags, all indexed by j.
                        var linkFlags = result.GetLinkFlags();
                        var passTransformed = result.GetTransformedFlags();
                        for (j = 0; j < passedElements.Count; j++)
                        {
                            dsElement = passedElements[j];
                            candidate = dsElement.InternalElement;
                            if (passTransformed[j])
                            {
                                IntersectsFilterFactory.PassesElementFilter(filterCache, revitElement,
                                    dsElement, candidate, elementKeys[j], out passes);
                            }
                            else
                            {
                                // This excludes the source itself. For example, a non-linked
                                // candidate with the same Id gives !(true && true), which is
                                // false, so it fails. A linked candidate with that Id value gives
                                // !(false), which is true, so it still reaches PassesFilter.
                                passes = !(!linkFlags[j] && elementID == candidate.Id)
                                         && filter.PassesFilter(candidate);
                            }
                            if (passes) passed.Add(dsElement);
                        }
                        // The outline and bounding box are disposed only after every candidate has
                        // been tested against them.
                        outline.Dispose();
                        boundingBox.Dispose();
                    }
                }
                results.Add(passed);
            }
            return results;
        }

        /// <summary>Intersect elements in a selection with a solid in the default document.</summary>
        /// <param name="solids">Solids to filter against.</param>
        /// <param name="elements">Elements to filter.</param>
        [MultiReturn(new[] { "element", "exceptions" })]
        public static Dictionary<string, object> IntersectsSolid(
            List<Autodesk.DesignScript.Geometry.Solid> solids,
            List<RE.Element> elements
        )
        {
            // Only the element list is validated here; the solids are not.
            InputValidator.ValidateNotLinked(elements, ResourceStrings.ResolveString(530473986),
                ResourceStrings.ResolveString(530474120));

            var modelDocument = DocumentManager.Instance.CurrentDBDocument;
            var isLegacyVersion = ElementConversions.IsRevitVersionBefore2017(modelDocument);

            var results = new List<List<RE.Element>>();
            var exceptions = new List<int>();
            // The try covers conversion and filtering for one solid. On any exception, the solid's
            // index goes into exceptions, and the partly filled passed list is still added. This
            // keeps results aligned with solids.
            for (var index = 0; index < solids.Count; index++)
            {
                var passed = new List<RE.Element>();
                try
                {
                    var geometryObjects = GeometryExtractor.ConvertSolidToGeometry(solids[index],
                        RDB.TessellatedShapeBuilderFallback.Abort);
                    // Each converted object is cast to Solid. An object of another type throws
                    // InvalidCastException, which the catch records as an exception for this
                    // solid.
                    foreach (RDB.GeometryObject geometryObject in geometryObjects)
                    {
                        var solid = (RDB.Solid)geometryObject;
                        var filter = new RDB.ElementIntersectsSolidFilter(solid);
                        // The coarse outline is made from the solid's bounding box together with
                        // its centroid. Its search tolerance comes from
                        // OutlineUtils.GetToleranceFor with the current document.
                        var outline = OutlineUtils.ToOutlineOffset(solid.GetBoundingBox(),
                            solid.ComputeCentroid());
                        var tolerance = OutlineUtils.GetToleranceFor(outline, modelDocument);
                        var result = FilteredElements.FilterByIntersection(outline, elements,
                            tolerance, isLegacyVersion);
                        var dsElements = result.GetElements();
                        var passTransformed = result.GetTransformedFlags();
                        var elementKeys = result.GetLinkKeys();
                        // A fresh cache is used for each converted solid, so cached filters are
                        // never reused across different solids.
                        var filterCache = new Dictionary<string,
                            RDB.ElementIntersectsSolidFilter>();
                        for (var j = 0; j < dsElements.Count; j++)
                        {
                            RDB.Element revitElement = dsElements[j].InternalElement;
                            var elementSupported =
                                RDB.ElementIntersectsFilter.IsElementSupported(revitElement);
                            var categorySupported =
                                RDB.ElementIntersectsFilter.IsCategorySupported(revitElement);
                            // Support is checked on each candidate here, unlike IntersectsElement,
                            // which checks the source element. Unsupported candidates are silently
                            // left out.
                            if (!elementSupported || !categorySupported) continue;
                            RE.Element transformedElement = dsElements[j];
                            bool passes;
                            if (passTransformed[j])
                            {
                                // Transformed candidates go through PassesSolidFilter, which
                                // receives the solid, the prebuilt filter, the cache and the
                                // candidate's link key.
                                IntersectsFilterFactory.PassesSolidFilter(filterCache, solid,
                                    transformedElement, filter, elementKeys[j], out passes);
                            }
                            else
                            {
                                passes = filter.PassesFilter(revitElement);
                            }
                            if (passes) passed.Add(transformedElement);
                        }
                    }
                }
                catch
                {
                    // The index recorded refers to the position in solids, matching the position
                    // of the list added just below.
                    exceptions.Add(index);
                }
                results.Add(passed);
            }
            return new Dictionary<string, object>
            {
                { "element", results },
                { "exceptions", exceptions },
            };
        }

        /// <summary>Checks if an element is supported by ElementIntersectsFilters.</summary>
        /// <param name="element">Element to check.</param>
        public static bool IsElementSupported(RE.Element element)
        {
            // Linked elements return false before Revit is asked about support.
            if (LinkedElementChecker.IsLinkedElement(element.InternalElement))
                return false;
            // The element must pass both the element check and the category check; & evaluates
            // both.
            return RDB.ElementIntersectsFilter.IsElementSupported(element.InternalElement)
                   & RDB.ElementIntersectsFilter.IsCategorySupported(element.InternalElement);
        }

        /// <summary>Checks if an element is supported by ElementIntersectsFilters, as determined by its category.</summary>
        /// <inheritdoc cref="IsElementSupported" select="param"/>
        [IsVisibleInDynamoLibrary(false)]
        public static bool IsCategorySupported(RE.Element element)
        {
            // Like IsElementSupported, but only the category is checked. The node is hidden from
            // the Dynamo library.
            if (LinkedElementChecker.IsLinkedElement(element.InternalElement))
                return false;
            return RDB.ElementIntersectsFilter.IsCategorySupported(element.InternalElement);
        }
    }
}
