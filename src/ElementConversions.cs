/*
 * Extension and helper methods that move data between Dynamo wrapper elements and Revit API
 * objects. They unwrap wrapped elements, convert Dynamo curves into Revit curves, convert lengths
 * using the document's display unit, and read or set sheet parameters. They also pick a schedule
 * or panel schedule view for a schedule object, asking the user when both kinds match, and return
 * the location geometry of a link element. Apart from the schedule dialog, they keep no shared
 * state, and each method works only on the arguments it is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Element = Revit.Elements.Element;

using Autodesk.DesignScript.Geometry;
using Autodesk.Revit.DB;

using DS = Autodesk.Revit.DB;

using dsE = Revit.Elements;
using DSG = Autodesk.DesignScript.Geometry;
using DU = RevitServices.Persistence.DocumentManager;
using EL = Revit.Elements;
using G = Autodesk.DesignScript.Geometry;

using RD = Autodesk.Revit.DB;
using System.Collections;
using Autodesk.Revit.UI;
using Revit.GeometryConversion;

    /// <summary>
    /// Helper functions for RalraVel
    /// </summary>
    internal static class ElementConversions
    {
        internal static RD.Element ToRevitElement(this Element toConvert)
            => toConvert.InternalElement;
        internal static List<RD.Element> ToRDelements(this List<Element> toConvert)           
        {
            var revitElements = new List<RD.Element>();

            for (int i = 0; i < toConvert .Count; i++)
            {
                revitElements.Add(toConvert[i].InternalElement);
            }
            return revitElements;
        }       
         /// <summary>
         /// An input that is already a T is wrapped in a one-item list. Anything else is cast to
         /// IList&lt;T&gt;, so a null input returns null because the type test fails on null. A
         /// non-null value that is not an IList&lt;T&gt; throws InvalidCastException.
         /// </summary>
         internal static IList<T> AsListOf<T>( object input)
        {
            if(input is T)
            {
                return new List<T> { (T)input };
            }
            return (IList<T>)input;
        }
   
        /// <summary>
        /// Pairs items by index, so Zip stops at the shorter list. It then orders the pairs by the
        /// A value and returns the matching B values. For example, A=[3,1,2] and B=["c","a","b"]
        /// give ["a","b","c"]. The result is a deferred query, so the ordering runs, and any
        /// failure to compare A values is raised, only when the result is enumerated.
        /// </summary>
        internal static object SortedZipValues<T,V>(this List<T> A, List<V> B)
        {
            var zip =  Enumerable.Zip(A, B, (a, b) => new { A= a, B= b });
            return zip.OrderBy(x => x.A).Select(x => x.B);            
        }
        internal static Stack<RD.Curve> ToRevitCurves(this Stack<G.Curve> curves)            
        {
            var revitCurves = new Stack<RD.Curve>();

            foreach(G.Curve c in curves)
            {
                // The exact type check means only curves whose runtime type is NurbsCurve itself
                // take the segment path; every other curve goes through the general conversion.
                if (c.GetType() == typeof(G.NurbsCurve))
                {
                    var nc = (G.NurbsCurve)c;
                    // A degree-1 NURBS curve is a polyline, so it becomes one bound line per pair
                    // of neighbouring control points. For example, 4 control points give 3 lines.
                    if (nc.Degree == 1)
                    {
                        var cp = nc.ControlPoints();
                        for (int i = 0; i < cp.Count() - 1; i++)
                        {
                            revitCurves.Push(
                                RD.Line.CreateBound(
                                cp[i].ToXyz(true),
                                cp[i + 1].ToXyz(true)));
                        }
                        // Skips the general conversion below so the polyline is not added a second
                        // time as one curve.
                        continue;
                    }
                }
                revitCurves.Push(c.ToRevitType(true));
                
                

            }
            // Curves are pushed while the input stack is enumerated from the top, so enumerating
            // the returned stack yields them in the reverse of the input stack's enumeration
            // order.
            return revitCurves;
        }

        internal static double ConvertToDisplayUnits(this Document doc,double val)
        {
            // The factor is how many display units make up one internal length unit, and the value
            // is divided by it. With millimetres as the display unit the factor is 304.8, so 609.6
            // returns 2.
            var currUnit = doc.GetUnits().GetFormatOptions(UnitType.UT_Length).DisplayUnits;
            var fact = UnitUtils.ConvertFromInternalUnits(1, currUnit);
            return val / fact;
        }
        internal static bool IsRevitVersionBefore2017(this Document doc)            
            {return Convert.ToInt16(doc.Application.VersionNumber) < 2017;}
        private static TaskDialogResult ViewConflictDialog()
        {
            // A modal Yes/No dialog that cannot be cancelled, so Show returns only Yes or No.
            var dialog = new TaskDialog(Resources.SCHEDAVIEW)
            {
                Title = Resources.SCHEDAVIEW_CONFLICT,
                MainInstruction = Resources.SCHEDA_VIEWS_WARN,            
                CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No,
                AllowCancellation = false
            };
            return dialog.Show();

        }
        /// <summary>
        /// A string input is matched against the description parameter of schedule and panel schedule
        /// views. Any other
        /// input is treated as a wrapped element and only schedule or panel schedule views are
        /// accepted.
        /// </summary>
        internal static void AssignViewsToSchedule(this Revit.Schedule schedule, object input, Document doc)
        {

            var viewDictionary = new Dictionary<ViewType, View>();

            var scheduleViews = new FilteredElementCollector(doc)
                .OfClass(typeof(View))
                .Cast<View>()
                .Where(x => x.ViewType == ViewType.Schedule || x.ViewType == ViewType.PanelSchedule)
                .ToList();

            // Only an exact string input takes the description-matching path.
            if (input.GetType() == typeof(string))
            {
                var val = input.ToString();
                 
                

                foreach (View scheduleView in scheduleViews)
                {
                    if (scheduleView.get_Parameter(BuiltInParameter.VIEW_DESCRIPTION).AsString() == val)
                    {                     
                        var type = scheduleView.ViewType;
                        // Keyed by view type, so when several views of one type share the description
                        // the last one found replaces the earlier ones.
                        viewDictionary[type] = scheduleView;                       
                    }                   
                }

                if (viewDictionary.Keys.Count == 0)
                {
                    // When no schedule or panel schedule view has a matching description, a
                    // not-found note goes into the schedule footings.
                    schedule.GetFootings().Add(Resources.SCHEDA_VIEW_NOTFOUND);

                }
            }
            else
            {
                try
                {
                    // A non-element input, or an element that is not a view, leaves a null
                    // reference here. The exception lands in the empty catch, so no view is
                    // assigned and no message is added.
                    var el = (input as dsE.Element).InternalElement;

                    var view = el as View;
                    var type = view.ViewType;
                    if (type == ViewType.Schedule  || type == ViewType.PanelSchedule)
                    {
                        viewDictionary[type] = view;
                        
                    }
                    else
                    {
                        schedule.GetHeadings().Add(Resources.SCHEDA_VIEWERR + type + Resources.SCHEDA_VIEWERR1);
                    }
                }
                catch
                {

                }
            }

            // Only the Schedule and PanelSchedule types can be keys, so more than one key means
            // both are present. Yes picks the schedule view, and No picks the panel schedule view.
            if (viewDictionary.Keys.Count > 1)
            {
                var dlg = ViewConflictDialog();

                if (dlg == TaskDialogResult.Yes)
                {
                    schedule.SetView(viewDictionary[ViewType.Schedule]);
                }
                else
                {
                    schedule.SetView(viewDictionary[ViewType.PanelSchedule]);
                }
            }
            else if(viewDictionary.Keys.Count == 1)
            {
                schedule.SetView(viewDictionary.Values.ToList()[0]);
            }
        }
        internal static List<string> GetSheetNumbers(List<ViewSheet> sheets)
        {
                                 
            var sheetNumbers = new List<string>();
            for (int i = 0; i < sheets.Count(); i++)
            {
                sheetNumbers.Add(sheets[i].SheetNumber);
            }
            return sheetNumbers;        
        }

        /// <summary>
        /// values is indexed in step with sheets and must hold at least as many items, otherwise
        /// the loop throws at the first missing index.
        /// </summary>
        internal static void SetSheetParameterValues(List<ViewSheet> sheets, List<string> values, BuiltInParameter parameterToModify)
        {
           
               
            
            for (int i = 0; i < sheets.Count; i++)
            {
                sheets[i].get_Parameter(parameterToModify).Set(values[i]);
            }
            
        }

        /// <summary>
        /// Pads the list in place by repeating its last item until it reaches listCount, then
        /// returns that same list. For example, a count of 2 with listCount 5 adds three copies of
        /// the second item. A list that is already long enough is returned unchanged. An empty list
        /// with a positive listCount throws, because index -1 is read.
        /// </summary>
        internal static List<string> PadListToLength(int listCount, List<string> targetList)
        {
          int count = targetList.Count;
                 
            if ( count < listCount)
            {
                int repeat = listCount - count ;
                
                targetList.AddRange(Enumerable.Repeat(targetList[count - 1], repeat));
                
            }
            return targetList;
        }
        internal static List<ElementId> GetElementIds(this List<Element> elements)
        {
            var ids = new List<ElementId>();
            for (int i = 0; i < elements.Count; i++)
            {
                ids.Add(elements[i].InternalElement.Id);
            }
            return ids;
        }

        /// <summary>
        /// Finds out if two LinkElements are the same.
        /// </summary>
        internal static bool AreSameLinkElement(this Revit.LinkElement first, Revit.LinkElement second)
        {
            // Both the link name and the Id must match for the two links to count as the same.
            return first.GetLinkName() == second.GetLinkName() && first.Id == second.Id;
        }

        /// <summary>
        /// Gets the Protogeometry location of the provided LinkElement.
        /// </summary>
        internal static DSG.Geometry GetLinkGeometry(this Revit.LinkElement linkElement, string nodeName)
        {
            // A point location is mapped through the link's transform before it is converted to a
            // Dynamo point.
            if (linkElement.InternalElement.Location is LocationPoint)
            {
                var point = linkElement.InternalElement.Location as LocationPoint;
                
                return linkElement.GetTransform().OfPoint(point.Point).ToPoint(true);
            }
            if (linkElement.InternalElement.Location is LocationCurve)
            {
                return (linkElement.InternalElement.Location as LocationCurve).Curve
                    .CreateTransformed(linkElement.GetTransform())
                    .ToProtoType(true);
            }
          
            // Reached when the location is neither a point nor a curve, for example when an
            // element has no placement location.
            InputValidator.ThrowInvalidState(nodeName);
            return null;
        }

    }//end extension helper class
