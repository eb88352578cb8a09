/*
 * Helpers for nodes that work across Revit links: telling linked elements apart, taking one curve
 * out of each group, building intersection filters with caches, and validating node inputs by
 * throwing InvalidOperationException. The filter caches are dictionaries passed in by the caller.
 * An entry is built the first time its key appears and is reused on later calls, so each key must
 * stand for one pairing of source geometry and link.
 */
using System;


using System.Collections.Generic;

using System.Linq;


using Autodesk.Revit.DB;

using RevitServices.Transactions;

internal sealed class LinkedElementChecker
{
	/// <summary>
	/// True only when the element comes from a linked document and its runtime type is not exactly
	/// Revit.LinkElement.
	/// </summary>
	internal static bool IsLinkedElement(Autodesk.Revit.DB.Element element) {
		bool isNotLinkElement = element.GetType() != typeof(Revit.LinkElement);
		bool isLinked = element.Document.IsLinked;
		return isNotLinkElement && isLinked;
	}
	/// <summary>
	/// Both the link name and the id must match; a match on just one of them returns false.
	/// </summary>
	internal static bool MatchesLink(Revit.LinkElement linkElement, int id, string linkName) {
		bool nameMatches = linkElement.GetLinkName() == linkName;
		bool idMatches = linkElement.Id == id;
		return nameMatches && idMatches;
	}
}
internal sealed class CurveSortResult
{
	/// <summary>
	/// Total number of items left in all groups after one item has been taken from each group.
	/// </summary>
	int remainingCount;
	System.Collections.Generic.List<object> sortedItems;
	System.Collections.Generic.List<System.Collections.Generic.List<object>> remainingGroups;
	CurveSortResult(List<object> sortedItems, List<List<object>> remainingGroups, int remainingCount) {
		this.sortedItems = sortedItems;
		this.remainingGroups = remainingGroups;
		this.remainingCount = remainingCount;
	}
	internal List<object> GetSortedItems() {
		return sortedItems;
	}
	internal System.Collections.Generic.List<System.Collections.Generic.List<object>> GetRemainingGroups() {
		return remainingGroups;
	}
	internal int GetRemainingCount() {
		return remainingCount;
	}
	/// <summary>
	/// For each group, the lineStyles list is searched in order, and the first style that any curve
	/// in the group carries wins. Within that style, the first curve in group order is taken.
	/// Example: styles ["A","B"], group [x:B, y:A] takes y, leaving one item. A group with no match
	/// gives up its first item. The groups list is modified in place.
	/// </summary>
	internal static CurveSortResult SortByLineStyle(System.Collections.Generic.List<object> sorted, System.Collections.Generic.List<System.Collections.Generic.List<object>> groups, System.Collections.Generic.List<string> lineStyles) {
		var remainingCount = 0;
		foreach (var group in groups)
		{
			bool elementFound = false;
			for (int i = 0; i < lineStyles.Count; i++)
			{
				for (int j = 0; j < group.Count; j++)
				{
					// Find the matching element by comparing the lineStyle of the curve.
					if (((CurveElement)group[j]).LineStyle.Name == lineStyles[i])
					{
						sorted.Add(group[j]);
						// Remove the old element.
						group.RemoveAt(j);
						// The count is added after the removal, so it measures only the items left
						// in this group.
						remainingCount += group.Count;
						elementFound = true;
						break;
					}
				}
				if (elementFound)
					break;
			}
			if (!elementFound)
			{
				sorted.Add(group[0]);
				group.RemoveAt(0);
				remainingCount += group.Count;
			}
		}
		return new CurveSortResult(CurveHelpers.ToDsElementLists(sorted), CurveHelpers.ToDsElementLists(groups), remainingCount);
	}
	/// <summary>
	/// Takes the first item of each group in order, removing it from the group. The remaining
	/// counts are summed, so groups of sizes 3 and 2 leave a remainingCount of 3.
	/// </summary>
	internal static CurveSortResult SortRoundRobin(System.Collections.Generic.List<object> sorted, System.Collections.Generic.List<System.Collections.Generic.List<object>> groups) {
		int remainingCount = 0;
		for (int i = 0; i < groups.Count; i++)
		{
			sorted.Add(groups[i][0]);
			groups[i].RemoveAt(0);
			remainingCount += groups[i].Count;
		}
		return new CurveSortResult(sorted, groups, remainingCount);
	}
}
internal sealed class IntersectsFilterFactory
{
	internal static System.Collections.Generic.List<Autodesk.Revit.DB.ElementIntersectsFilter> CreateFilters(Revit.LinkElement linkElement, Autodesk.Revit.DB.Element element) {
		var filters = new System.Collections.Generic.List<Autodesk.Revit.DB.ElementIntersectsFilter>();

		// A transformed link needs one solid filter per solid, moved by the link transform.
		// Otherwise the element itself serves as a single element filter.
		if (linkElement.IsTransformed())
		{
			var linkSolids = GeometryExtractor.GetSolids(element, new Options());

			for (int i = 0; i < linkSolids.Count; i++)
			{
				var transformedSolid = SolidUtils.CreateTransformed(linkSolids[i], linkElement.GetTransform());
				filters.Add(new ElementIntersectsSolidFilter(transformedSolid));
			}
		}
		else
		{
			filters.Add(new ElementIntersectsElementFilter(element));
		}
		return filters;
	}

	/// <summary>
	/// Acts as an OR over the filters: it stops at the first one that passes and returns false for
	/// an empty list.
	/// </summary>
	internal static bool AnyFilterPasses(System.Collections.Generic.List<Autodesk.Revit.DB.ElementIntersectsFilter> filters, Element element) {
		for (int i = 0; i < filters.Count; i++)
		{
			if (filters[i].PassesFilter(element))
				return true;
		}
		return false;
	}

	internal static void PassesCachedFilter(System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<Autodesk.Revit.DB.ElementIntersectsFilter>> filterCache, Revit.LinkElement linkElement, Autodesk.Revit.DB.Element linkedElement, Revit.Elements.Element targetLink, Autodesk.Revit.DB.Element element, string key, out bool passes) {
		if (!filterCache.ContainsKey(key))
		{
			// Composes the inverse of the target link's transform with the source link's
			// transform. This maps geometry from the source link's coordinates into the target
			// link's coordinates.
			var tr = ((Revit.LinkElement)targetLink).GetTransform().Inverse.Multiply(linkElement.GetTransform());

			// The list is stored before any solids are added, so an element without solids caches
			// an empty list and always gets false.
			filterCache[key] = new System.Collections.Generic.List<Autodesk.Revit.DB.ElementIntersectsFilter>();

			var linkSolids = GeometryExtractor.GetSolids(linkedElement, new Options());

			for (int i = 0; i < linkSolids.Count; i++)
			{
				var transformedSolid = SolidUtils.CreateTransformed(linkSolids[i], tr);
				
				filterCache[key].Add(new ElementIntersectsSolidFilter(transformedSolid));
			}
		}
		passes = AnyFilterPasses(filterCache[key], element);
	}

	internal static void PassesSolidFilter(System.Collections.Generic.Dictionary<string, Autodesk.Revit.DB.ElementIntersectsSolidFilter> filterCache, Autodesk.Revit.DB.Solid solid, Revit.Elements.Element element, Autodesk.Revit.DB.ElementIntersectsSolidFilter filter, string key, out bool passes) {
		if (!filterCache.ContainsKey(key))
		{
			Revit.LinkElement le = (Revit.LinkElement)element;
			// The solid is moved by the inverse link transform into the link's own coordinates
			// before being tested against the link's internal element.
			var invTransSolid = SolidUtils.CreateTransformed(solid, le.GetTransform().Inverse);
			filterCache[key] = new ElementIntersectsSolidFilter(invTransSolid);
		}
		passes = filterCache[key].PassesFilter(element.InternalElement);
	}
	internal static void PassesElementFilter(System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<Autodesk.Revit.DB.ElementIntersectsFilter>> filterCache, Autodesk.Revit.DB.Element sourceElement, Revit.Elements.Element link, Autodesk.Revit.DB.Element element, string key, out bool passes) {
		if (!filterCache.ContainsKey(key))
		{
			filterCache[key] = new System.Collections.Generic.List<Autodesk.Revit.DB.ElementIntersectsFilter>();
			Revit.LinkElement le = (Revit.LinkElement)link;
			var linkSolids = GeometryExtractor.GetSolids(sourceElement, new Options());
			for (int i = 0; i < linkSolids.Count; i++)
			{
				// Each source solid is moved by the inverse of the link transform, so the test
				// runs in the link's coordinates.
				var transformedSolid = SolidUtils.CreateTransformed(linkSolids[i], le.GetTransform().Inverse);
				
				filterCache[key].Add(new ElementIntersectsSolidFilter(transformedSolid));
			}
		}
		passes = AnyFilterPasses(filterCache[key], element);
	}
}
internal sealed class InputValidator
{
	/// <summary>
	/// Shared prefix placed between the node name and the detail text in most thrown messages.
	/// </summary>
	static string message = ResourceStrings.ResolveString(530478284);
	/// <summary>
	/// When the schedule has no view, the detail text is the first footing if one exists, otherwise
	/// the first heading. Failing both, it is a text built from the node name and the input's type
	/// name.
	/// </summary>
	internal static void ValidateSchedule(Revit.Schedule schedule, object input, string nodeName) {
		if (schedule.GetView() == null)
		{
			string convey;
			if (schedule.GetFootings().Count > 0)
			{
				convey = schedule.GetFootings()[0];
			}
			else if (schedule.GetHeadings().Count > 0)
			{
				convey = schedule.GetHeadings()[0];
			}
			else
			{
				convey = ResourceStrings.ResolveString(530478310) + nodeName + ResourceStrings.ResolveString(530478130) + input.GetType().Name + ResourceStrings.ResolveString(530478188);
			}
			throw new InvalidOperationException(nodeName + message + convey);
		}
	}
	internal static void ValidateElementNames(System.Collections.Generic.List<Revit.Elements.Element> elements, System.Collections.Generic.List<string> names, System.Collections.Generic.List<string> otherNames, string nodeName, bool hasFailed) {
		int elementCount = elements.Count;
		int nameCount = names.Count;
		string convey;
		// Any duplicate name is rejected before the count checks run.
		if (names.Distinct().ToList().Count != nameCount)
		{
			convey = ResourceStrings.ResolveString(530478197);
			throw new InvalidOperationException(nodeName + message + convey);
		}
		// Having fewer names than elements is an error, except for a single empty name, which
		// returns without checking hasFailed. An empty names list skips this check.
		if (nameCount != 0 && nameCount < elementCount)
		{
			if (nameCount == 1 & names[0] == string.Empty) return;
			convey = ResourceStrings.ResolveString(530478513)
			+ elementCount.ToString()
			+ ResourceStrings.ResolveString(530478590)
			+ (elementCount > 1 ? ResourceStrings.ResolveString(530478339) : string.Empty)
			+ ResourceStrings.ResolveString(530478347)
			+ names.Count.ToString()
			+ ResourceStrings.ResolveString(530478374)
			+ (nameCount > 1 ? ResourceStrings.ResolveString(530478396) : ResourceStrings.ResolveString(530478388));

			throw new InvalidOperationException(nodeName + message + convey);
		}
		if (hasFailed)
		{
			// The transaction task is marked done before throwing.
			TransactionManager.Instance.TransactionTaskDone();
			convey = ResourceStrings.ResolveString(530478405);
			throw new InvalidOperationException(nodeName + message + convey);
		}
	}
	/// <summary>
	/// Unlike the other throws, this message omits the shared prefix.
	/// </summary>
	internal static void ThrowValidationError(string nodeName) {
		throw new InvalidOperationException(nodeName + ResourceStrings.ResolveString(530478722));
	}
	internal static void ValidateNotLinked(System.Collections.Generic.List<Revit.Elements.Element> elements, string nodeName, string inputName) {
		if (elements.Count == 0)
		{
			throw new InvalidOperationException(nodeName + message + string.Format(ResourceStrings.ResolveString(530478658), inputName));
		}
		int count = elements.Count;
		// Checks a sample instead of every element: up to five items plus one per hundred, evenly
		// spaced. Example: 1000 elements give 15 samples with a step of 66, covering indices 0 to
		// 924. With five or fewer elements, every element is checked.
		int many = count > 5 ? 5 : count;
		int samples = (int)(0.01 * count) + many;
		int step = count / samples;
		for (int i = 0; i < samples; i++)
		{
			// LinkElement wrappers are skipped, so only elements taken from a linked document
			// cause the throw.
			if (elements[i * step].GetType() != typeof(Revit.LinkElement))
			{
				var e = elements[i * step].InternalElement;
				var d = e.Document;
				if (d.IsLinked)
				{
					throw new InvalidOperationException(ResourceStrings.ResolveString(530478699));
				}
			}
		}
	}
	internal static void ThrowInvalidState(string nodeName) {
		throw new InvalidOperationException(nodeName + message + ResourceStrings.ResolveString(530479091));
	}
}
