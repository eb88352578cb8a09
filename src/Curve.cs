using System.Collections.Generic;
using Autodesk.DesignScript.Geometry;
using Autodesk.DesignScript.Runtime;
using DSCurve = Autodesk.DesignScript.Geometry.Curve;
using RDB = Autodesk.Revit.DB;
using ProtoToRevitCurve = Revit.GeometryConversion.ProtoToRevitCurve;
using RevitToProtoCurve = Revit.GeometryConversion.RevitToProtoCurve;
using RevitServices.Persistence;
using RevitServices.Transactions;
using static Revit.GeometryConversion.GeometryPrimitiveConverter;

/// <summary>Curve manipulation tools.</summary>
public class Curve
{
    private Curve() { }

    /// <summary>
    /// Checks a selection of curves for duplicates and non-coincident collinear overlaps, and removes the non-unique Autodesk.DesignScript.Geometry.Curves.
    /// If overlaps are found and the "deleteRevitCurves" input parameter is set to True, this component will also delete the original Revit lines and detail lines processed as input.
    /// </summary>
    /// <param name="curves">Geometry curves to process. \nOnly elements with LocationCurve properties and Autodesk.DesignScript.Geometry.Curves are supported.</param>
    /// <param name="retainByLineStyles">Names of line styles ordered by priority to retain.</param>
    /// <param name="deleteRevitCurves">When deleting overlaps, set whether to modify the Revit document by deleting the original Autodesk.Revit.DB.Curves. By default, this is set to False, and the curves are not deleted.</param>
    /// <returns name="cleanedCurves">Curves with no overlaps or duplicates.</returns>
    /// <returns name="duplicateCurves">Groups of duplicate curves not returned as cleanedCurves.</returns>
    /// <returns name="report">Reports if curves were processed successfully.</returns>
    [MultiReturn(new[] { "cleanedCurves", "duplicateCurves", "report" })]
    public static Dictionary<string, object> RemoveDuplicates(
        List<object> curves,
        [DefaultArgument("{}")]List<string> retainByLineStyles,
        bool deleteRevitCurves = false
    )
    {
        var document = DocumentManager.Instance.CurrentDBDocument;
        var isLegacyVersion = ElementConversions.IsRevitVersionBefore2017(document);
        var dynamoTolerance = ElementConversions.ConvertToDisplayUnits(document, 1d);
        // The flag reports whether the inputs were Revit elements rather than geometry curves; it
        // decides both how each item converts and which sort and report path runs later.
        var consideredCurves = CurveHelpers.CollectCurveElements(document, curves,
            out var priorityInputIsElements);

        // Digits that start points and lengths are rounded to when two NurbSplines overlap.
        const int roundingDigits = 3;

        // The transaction opens before the scan because a deletion may follow; it is closed after
        // sorting, whether or not anything was deleted.
        TransactionManager.Instance.EnsureInTransaction(document);
        var uniqueCurves = new List<object>();
        var groupedCurves = new List<List<object>>();
        // Each pass takes the head item as a reference and compares it against everything still
        // queued. Matches leave the queue for good, so an item lands in at most one group and the
        // loop ends once the queue is empty.
        while (consideredCurves.Count > 0)
        {
            var uniqueToConsider = consideredCurves[0];
            consideredCurves.RemoveAt(0);

            // Curves are converted anew for every comparison and disposed right after it. For n
            // curves this costs up to about n²/2 conversions.
            var uniqueCurve = CurveHelpers.ToRevitCurve(uniqueToConsider, dynamoTolerance,
                priorityInputIsElements, isLegacyVersion);

            var checkedCurves = new List<object>();
            var groupedCurve = new List<object>();
            var isUnique = true;
            while (consideredCurves.Count > 0)
            {
                var toCheck = consideredCurves[0];
                consideredCurves.RemoveAt(0);

                var checkingCurve = CurveHelpers.ToRevitCurve(toCheck, dynamoTolerance,
                    priorityInputIsElements, isLegacyVersion);

                var comparison = uniqueCurve.Intersect(checkingCurve);
                switch (comparison)
                {
                    case RDB.SetComparisonResult.Equal:
                        // Arcs and ellipses can report Equal while covering different spans of the
                        // same circle or ellipse. They count as duplicates only when their
                        // midpoints match too; otherwise the candidate is kept for a later pass.
                        if ((uniqueCurve.GetType() == typeof(RDB.Ellipse)
                             | uniqueCurve.GetType() == typeof(RDB.Arc))
                            && !CurveHelpers.AreMidpointsEqual(uniqueCurve, checkingCurve))
                        {
                            checkedCurves.Add(toCheck);
                        }
                        else
                        {
                            isUnique = false;
                            groupedCurve.Add(toCheck);
                        }

                        break;
                    // An overlap between two splines counts as a duplicate only if their sampled
                    // points match. Any other overlap, such as collinear lines that only partly
                    // coincide, is left in the queue.
                    case RDB.SetComparisonResult.Overlap
                        when uniqueCurve.GetType() == typeof(RDB.NurbSpline)
                             && checkingCurve.GetType() == typeof(RDB.NurbSpline):
                    {
                        var pointsToCheck = CurveHelpers.SampleCurvePoints(checkingCurve);
                        var pointsToConsider = CurveHelpers.SampleCurvePoints(uniqueCurve);
                        if (CurveHelpers.AreCurvesMatching(uniqueCurve, checkingCurve,
                            pointsToConsider, pointsToCheck, roundingDigits))
                        {
                            isUnique = false;
                            groupedCurve.Add(toCheck);
                        }
                        else
                        {
                            checkedCurves.Add(toCheck);
                        }

                        break;
                    }
                    default:
                    {
                        checkedCurves.Add(toCheck);
                        break;
                    }
                }
                checkingCurve.Dispose();
            }
            uniqueCurve.Dispose();

            // Curves that did not match go back into the queue in their original order, so the
            // next pass starts from the earliest one left.
            consideredCurves.AddRange(checkedCurves);
            if (isUnique)
            {
                uniqueCurves.Add(uniqueToConsider);
                continue;
            }

            // The reference curve joins its own group as the last entry, after the curves that
            // matched it.
            groupedCurve.Add(uniqueToConsider);
            groupedCurves.Add(groupedCurve);
        }

        var duplicatesFound = string.Empty;
        // True when no group was found: there is nothing to report or delete.
        var noDuplicates = groupedCurves.Count == 0;
        CurveSortResult result;
        string searchType;
        if (priorityInputIsElements)
        {
            result = CurveSortResult.SortByLineStyle(uniqueCurves, groupedCurves,
                retainByLineStyles);
            searchType = ResourceStrings.ResolveString(530479726);
            // Only element input can be deleted, because each grouped item is cast to a Revit
            // element. Emptying the groups afterwards means the deleted elements are not also
            // returned as duplicates.
            if (deleteRevitCurves & !noDuplicates)
            {
                var elementsToDelete = new List<RDB.ElementId>();
                foreach (List<object> grouping in result.GetRemainingGroups())
                {
                    for (var j = 0; j < grouping.Count; j++)
                    {
                        var element = (Revit.Elements.Element)grouping[j];
                        elementsToDelete.Add(new RDB.ElementId(element.Id));
                    }
                }
                document.Delete(elementsToDelete);
                result.GetRemainingGroups().Clear();
                duplicatesFound = $"{elementsToDelete.Count}{ResourceStrings.ResolveString(530479730)}";
            }
        }
        else
        {
            result = CurveSortResult.SortRoundRobin(uniqueCurves, groupedCurves);
            searchType = ResourceStrings.ResolveString(530480068);
        }
        TransactionManager.Instance.TransactionTaskDone();
        // A deletion message takes priority. Otherwise the report gives the count of remaining
        // duplicates and adds a plural suffix unless that count is exactly 1.
        duplicatesFound = duplicatesFound != string.Empty
            ? duplicatesFound
            : !noDuplicates
                ? $"{result.GetRemainingCount()}{ResourceStrings.ResolveString(530480073)}{searchType}"
                  + $"{ResourceStrings.ResolveString(530480091)}{(result.GetRemainingCount() == 1 ? string.Empty : ResourceStrings.ResolveString(530478339))}{ResourceStrings.ResolveString(530480104)}"
                : ResourceStrings.ResolveString(530480125);
        return new Dictionary<string, object>
        {
            { "cleanedCurves", result.GetSortedItems() },
            { "duplicateCurves", result.GetRemainingGroups() },
            { "report", duplicatesFound },
        };
    }

    /// <summary>Determines points of intersection between any pair of curves in a supplied stack.</summary>
    /// <param name="curves">Curves for checking intersections. Multiple intersections between a single curve and any of the others may be recorded.</param>
    /// <returns name="points">Points of intersection between the curves.</returns>
    public static List<Point> IntersectAll(Stack<DSCurve> curves)
    {
        var revitCurves = ElementConversions.ToRevitCurves(curves);
        var results = new RDB.IntersectionResultArray();
        List<Point> points = new List<Point>();
        // Each curve is popped once and tested only against the curves still on the stack, so
        // every pair is tested exactly once. A single curve, or none, gives an empty result.
        while (revitCurves.Count > 1)
        {
            var seeker = revitCurves.Pop();
            foreach (var curve in revitCurves)
            {
                // Only Overlap results carry intersection points here; curves that are disjoint or
                // equal add nothing.
                if (seeker.Intersect(curve, out results) != RDB.SetComparisonResult.Overlap) continue;
                var size = results.Size;
                for (var n = 0; n < size; n++)
                {
                    var point = results[n].XYZPoint.ToPoint(true);
                    points.Add(point);
                }
            }
        }
        return points;
    }

    /// <summary>Intersects DesignScript curves to solid geometry.</summary>
    /// <param name="solid">Solid or polysurface for intersection.</param>
    /// <param name="curves">Curves to trim to intersection with solid.</param>
    /// <param name="invert">False trims precisely to the surfaces of the solid. True generates curves on either side of the solid (no curves are created for sections of infinite curves passing through the void). Default is basic intersection.</param>
    /// <returns name="Curve">Curves trimmed to intersection.</returns>
    /// <returns name="exceptions">Exceptions (curves passed through solid with no intersections).</returns>
    [MultiReturn(new[] { "Curve", "exceptions" })]
    public static Dictionary<string, object> SolidIntersection(
        Solid solid,
        List<DSCurve> curves,
        bool invert = false
    )
    {
        var options = new RDB.SolidCurveIntersectionOptions
        {
            ResultType = invert
                ? RDB.SolidCurveIntersectionMode.CurveSegmentsOutside
                : RDB.SolidCurveIntersectionMode.CurveSegmentsInside,
        };
        // Only the first geometry object from the conversion is used. The Abort fallback means a
        // solid that cannot be built exactly throws instead of being approximated.
        var revitSolid = (RDB.Solid)GeometryExtractor.ConvertSolidToGeometry(solid,
            RDB.TessellatedShapeBuilderFallback.Abort)[0];

        List<int> exceptions = new List<int>();
        List<DSCurve> geometryCurves = new List<DSCurve>();

        for(var i = 0; i < curves.Count; i++)
        {
            var dsCurve = curves[i];
            var revitCurve = ProtoToRevitCurve.ToRevitType(dsCurve, true);
            // Unbound curves are made bound before the intersection call.
            CurveHelpers.EnsureBound(revitCurve);
            try
            {
                var result = revitSolid.IntersectWithCurve(revitCurve, options);
                var segmentCount = result.SegmentCount;
                for (var j = 0; j < segmentCount; j++)
                {
                    geometryCurves.Add(RevitToProtoCurve.ToProtoType(result.GetCurveSegment(j), true, null));
                }
            }
            catch
            {
                // A curve whose intersection throws is skipped, and its index in the input list is
                // recorded, so outputs still line up with the inputs that succeeded.
                exceptions.Add(i);
            }
        }

        return new Dictionary<string, object>
        {
            { "Curve", geometryCurves },
            { "exceptions", exceptions },
        };
    }
}
