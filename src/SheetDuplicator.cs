/*
 * Copies a set of sheets within the open document, giving each copy the number user + original
 * number + phase number and carrying over its sheet name, title block type, annotations and, when
 * asked, its schedules, panel schedules and viewports. DuplicateSheetSet does all the work inside
 * one transaction. It first groups every existing view by category text and name in a nested
 * dictionary, then, for each viewport, either reuses a same-named view from that dictionary or
 * duplicates the source view and renames it with BuildNewViewName. A second dictionary, shared by
 * CreateAndWriteNewDupView and CreateAndDupBaseView across all sheets, lets a view or base view
 * met again be reused instead of duplicated again. Notes for the user collect in a journal list
 * that ResultBuilder returns along with the new sheets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using RevitServices.Persistence;
using RevitServices.Transactions;
using Sheet = Revit.Elements.Views.Sheet;
using Viewport = Autodesk.Revit.DB.Viewport;

internal sealed partial class SheetDuplicator
{
    /// <summary>
    /// Shared tag pattern: BuildNewViewName strips its matches from new view names,
    /// CreateAndWriteNewDupView strips them when forming reuse keys, and DuplicateSheetSet rejects
    /// user or phase input that contains a match.
    /// </summary>
    static readonly Regex rxNumbDupTag = new Regex(ResourceStrings.ResolveString(530477176));

    /// <summary>
    /// Area plans are grouped by the text of the given category parameter; every other view is
    /// grouped by its ViewType name, so a floor plan yields "FloorPlan".
    /// </summary>
    static string GetViewCategoryText(View view, ViewType viewType, BuiltInParameter builtInParameterCategory)
    {
        var vt = viewType.ToString();
        var categoryText = view.get_Parameter(builtInParameterCategory).AsString();
        return viewType != ViewType.AreaPlan ? vt : categoryText;
    }

    /// <summary>
    /// Fills and returns the same dictionary it is given, keyed first by category text and then by
    /// view name; a later view with the same name in the same category replaces the earlier one.
    /// </summary>
    static Dictionary<string, Dictionary<string, View>> GroupViews(
        Dictionary<string, Dictionary<string, View>> views, List<View> allviews,
        BuiltInParameter builtInParameterCategory)
    {

        foreach (var view in allviews)
        {
            var vt = view.ViewType;
            var viewName = view.ViewName;

            var viewTextCategory = GetViewCategoryText(view, vt, builtInParameterCategory);
            
            // A known category gets the view added or overwritten; otherwise a new inner
            // dictionary holding just this view is created.
            if (views.Keys.Contains(viewTextCategory))
            {
                views[viewTextCategory][viewName] = view;

                continue;
            } 

            views[viewTextCategory] = new Dictionary<string, View>()
            {
               { viewName, view}
            };
        }

        return views;
    }

    /// <summary>
    /// Duplicates a view at most once per key, where the key is the view type, a separator and the
    /// view name with tags removed, so two source views whose names differ only by a tag share one
    /// duplicate. On a hit the stored view is returned and no element is created; otherwise the
    /// duplicate is renamed via BuildNewViewName and stored under the key.
    /// </summary>
    static View CreateAndWriteNewDupView(Document doc, Dictionary<string, View> duplicates, List<string> logger, ViewType viewType, 
        Regex rxNumeric, View view, string sheetName, string user, string phaseNumber, ViewDuplicateOption viewDupOption)
    {
        var key = viewType + ResourceStrings.ResolveString(530477462) + rxNumbDupTag.Replace(view.ViewName, string.Empty);
        if (duplicates.ContainsKey(key))
        {
            return duplicates[key];
        }

        var dupId = view.Duplicate(viewDupOption);
        var newName = BuildNewViewName(logger, view.ViewName, user, phaseNumber, sheetName, rxNumeric);
        var duplicate = UpdateViewName(doc, dupId, newName);

        duplicates[key] = duplicate;

        return duplicate;
    }

    /// <summary>
    /// True only when the category exists and also holds the view name; a missing category gives
    /// false instead of throwing.
    /// </summary>
    static bool ContainsKey(Dictionary<string, Dictionary<string, View>> dict, string viewName, string categoryName)
    {
        var viewCategory = dict.Keys.Contains(categoryName);
        var viewInCategory = false;
        if (viewCategory)
        {
            viewInCategory = dict[categoryName].Keys.Contains(viewName);
        }
        
        return viewInCategory;
    }

    /// <summary>
    /// Indexes dict directly, so the category and name must already be present; DuplicateSheetSet
    /// guarantees this by checking ContainsKey first. The result is true only when the API allows
    /// placing the view on the sheet and the dependency text equals one fixed resource value.
    /// </summary>
    static bool CanAddViewToSheet(Document doc, View sheetView, Dictionary<string, Dictionary<string, View>> dict, string viewName, string viewDependency, string viewCategory)
    {
        var viewToAdd = dict[viewCategory][viewName];
        return Viewport.CanAddViewToSheet(doc, sheetView.Id, viewToAdd.Id) && viewDependency == ResourceStrings.ResolveString(530477470);
    }

    /// <summary>
    /// Handles a dependent source view by finding or making a renamed copy of its primary view and
    /// returning the id of a new dependent of that copy. The base is looked up first in duplicates
    /// under category plus tag-stripped dependency text, then in views under its built name. Only
    /// when both miss is the primary view duplicated with viewDupOption, renamed and recorded in
    /// views. In every case duplicates then maps the base key to it, so later dependents of the
    /// same base reuse it.
    /// </summary>
    static ElementId CreateAndDupBaseView(Document doc, Dictionary<string, View> duplicates, Dictionary<string, Dictionary<string, View>> views,
        List<string> logger, View view, Regex rxNumericTag, ViewDuplicateOption viewDupOption, BuiltInParameter builtInCategoryGroup, 
        string viewTextCategory, string sheetName, string viewDependency, string user, string phaseNumber)
    {   var sep = ResourceStrings.ResolveString(530477462);
        var tempViewName = rxNumericTag.Replace(viewDependency, string.Empty);
        var baseKey = viewTextCategory + sep + tempViewName;

        if (duplicates.ContainsKey(baseKey))
        {
            return duplicates[baseKey].Duplicate(ViewDuplicateOption.AsDependent);
        }

        // The base copy is named with the same user + name + phase pattern as every other copy, so
        // a base already in the document under that name is found and reused.
        var oldBaseName = BuildNewViewName(logger, tempViewName, user, phaseNumber, sheetName, rxNumericTag);
        View oView;
        if (!views[viewTextCategory].Keys.Contains(oldBaseName))
        {
            var oViewId = view.GetPrimaryViewId();
            var dupViewId = ((View)doc.GetElement(oViewId)).Duplicate(viewDupOption);
            oView = UpdateViewName(doc, dupViewId, oldBaseName);
            views[viewTextCategory][oldBaseName] = oView;
        }
        else { oView = views[viewTextCategory][oldBaseName];}

        duplicates[baseKey] = oView;
        return oView.Duplicate(ViewDuplicateOption.AsDependent);
    }

    /// <summary>
    /// Returns the VIEW_DEPENDENCY text with one resource substring removed; DuplicateSheetSet
    /// compares the result against fixed resource values to choose how a view is duplicated.
    /// </summary>
    static string GetViewRootName(View view)
    {
        return view.get_Parameter(BuiltInParameter.VIEW_DEPENDENCY).AsString().Replace(ResourceStrings.ResolveString(530477484), string.Empty);
    }

    /// <summary>
    /// Creates a viewport for viewId at the given center, then copies label visibility, extension
    /// line, orientation and viewport type from the source viewport. Any exception during copying
    /// is swallowed, so copying stops at the first failing parameter and the new viewport keeps
    /// whatever was set before it.
    /// </summary>
    static void PlaceViewPort(Document doc, ViewSheet viewSheet, ElementId viewId, Viewport oViewport, XYZ boxCenter)
    {
        var newViewport = Viewport.Create(doc, viewSheet.Id, viewId, boxCenter);
        var paramIds = new List<BuiltInParameter>()
        {
            BuiltInParameter.VIEWPORT_ATTR_SHOW_LABEL,
            BuiltInParameter.VIEWPORT_ATTR_SHOW_EXTENSION_LINE,
            BuiltInParameter.VIEWPORT_ATTR_ORIENTATION_ON_SHEET
        };

        try
        {
            foreach (var paramId in paramIds)
            {
                var paraValue = oViewport.get_Parameter(paramId).AsInteger();
                newViewport.get_Parameter(paramId).Set(paraValue);
            }

            {
                var otitleId = oViewport.get_Parameter(BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM).AsElementId();
                newViewport.get_Parameter(BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM).Set(otitleId);
            }
        }
        catch (Exception)
        {
        }

    }

    /// <summary>
    /// Recreates each schedule placed on the source sheet at the same point on the new sheet,
    /// skipping revision schedules that belong to title blocks.
    /// </summary>
    static void TransferScheduleInstance(Document doc, Sheet oSheet, ViewSheet viewSheet)
    {
        // Get all ScheduleSheetInstances and place on sheet
        foreach (ScheduleSheetInstance instance in
            new FilteredElementCollector(doc, new ElementId(oSheet.Id))
                .OfClass(typeof(ScheduleSheetInstance)).ToElements().Cast<ScheduleSheetInstance>().ToList())
        {
            if (instance.IsTitleblockRevisionSchedule) continue;
            var pnt = instance.Point;
            ScheduleSheetInstance.Create(doc, viewSheet.Id, instance.ScheduleId, pnt);
        }
    }

    /// <summary>
    /// Places each panel schedule of the source sheet on the new sheet, then moves it to the source
    /// instance's origin.
    /// </summary>
    static void TransferPanelScheduleInstance(Document doc, Sheet oSheet, ViewSheet viewSheet)
    {
        // Get all PanelScheduleinstances and place on sheet
        foreach (PanelScheduleSheetInstance instance in
            new FilteredElementCollector(doc, new ElementId(oSheet.Id))
                .OfClass(typeof(PanelScheduleSheetInstance)).ToElements().Cast<PanelScheduleSheetInstance>().ToList())
        {
            var psInstance = PanelScheduleSheetInstance.Create(doc, instance.ScheduleId, viewSheet);
            psInstance.Origin = instance.Origin;
        }
    }

    /// <summary>
    /// Renames through the VIEW_NAME parameter and returns the element cast to View, so dupId must
    /// refer to a view in doc.
    /// </summary>
    static View UpdateViewName(Document doc, ElementId dupId, string viewName)
    {
        var view = (View)doc.GetElement(dupId);
        view.get_Parameter(BuiltInParameter.VIEW_NAME).Set(viewName);
        return view;
    }

    /// <summary>
    /// Collects detail groups, dimensions, generic annotations, lines and text notes owned by the
    /// source sheet and copies them into targetView with no transform, so they keep their
    /// positions.
    /// </summary>
    static void PlaceAnnotationElements(Document doc, Revit.Elements.Element oSheet, View sourceView, View targetView)
    {
        var cats = new List<BuiltInCategory>();
        cats.Add(BuiltInCategory.OST_IOSDetailGroups);
        cats.Add(BuiltInCategory.OST_Dimensions);
        cats.Add(BuiltInCategory.OST_GenericAnnotation);
        cats.Add(BuiltInCategory.OST_Lines);
        cats.Add(BuiltInCategory.OST_TextNotes);


        // get all annotation elements on the original sheet
        var sIds = new List<ElementId>();
        foreach (var cat in cats)
        {
            sIds.AddRange(new FilteredElementCollector(doc, new ElementId(oSheet.Id))
                .OfCategory(cat).ToElementIds());
        }

        // CopyElements is called only when at least one element was found.
        if (sIds.Any())
        {
            ElementTransformUtils.CopyElements(sourceView, sIds, targetView, null, null);
        }
    }

    /// <summary>
    /// A view counts as an assembly view when its associated assembly id is non-negative;
    /// InvalidElementId has the value -1.
    /// </summary>
    static bool IsAssemblyView(View view)
    {
        return view.AssociatedAssemblyInstanceId.IntegerValue > -1;
    }

    /// <summary>
    /// Concatenates user, view name and phase number, then removes every tag match. For example,
    /// user "A", name "Plan" and phase "2" give "APlan2", which is returned unchanged with nothing
    /// logged if the pattern finds no match. When removal shortens the name, a journal line records
    /// the original name, the sheet and the stripped result.
    /// </summary>
    static string BuildNewViewName(List<string> logger, string viewName, string user, string phaseNumber, 
        string sheetName, Regex rxNumTag)
    {
        var viewname = user + viewName + phaseNumber;
        var tempViewName = rxNumTag.Replace(viewname, string.Empty);
        if (tempViewName.Length < viewname.Length)
        {
            logger.Add(ResourceStrings.ResolveString(530477496) + viewname + ResourceStrings.ResolveString(530477514) +
                       sheetName + ResourceStrings.ResolveString(530477541) + tempViewName);
        }
        return tempViewName;
    }

    static bool CheckForSecondNumberRepetition(string tempViewName, string phaseNumber, Regex rxNumeric)
    {
        // True when either string contains a duplicate tag; a null one contains none.
        return new[] { tempViewName, phaseNumber }.Any(s => s != null && rxNumeric.IsMatch(s));
    }

    /// <summary>
    /// Duplicate Views to Sheets
    /// </summary>
    /// <param name="doc">Source Document.</param>
    /// <param name="oSheets">Original Sheets.</param>
    /// <param name="run">Duplicate the sheets; when false, nothing is done.</param>
    /// <param name="duplicateWithViews">Place Views and Schedules on the new Sheets.</param>
    /// <param name="viewDupOption">View duplicate option.</param>
    /// <param name="phaseNumber">Phase Number.</param>
    /// <param name="user">User.</param>
    internal static Dictionary<string, object> DuplicateSheetSet(Document doc, Sheet[] oSheets,
        bool run, bool duplicateWithViews, ViewDuplicateOption viewDupOption, string phaseNumber, string user)
    {
        var sheetsOr = ElementConversions.AsListOf<Sheet>(oSheets);
        // When run is false, a message is returned and the document is not touched.
        if (!run)
            return new ResultBuilder(ResourceStrings.ResolveString(530477340), null).ToDict();

        // At least one of phaseNumber and user must be non-empty; otherwise each new sheet number
        // would equal its source's number.
        if (string.IsNullOrEmpty(phaseNumber) && string.IsNullOrEmpty(user))
            throw new InvalidOperationException(ResourceStrings.ResolveString(530477384));

        // Input containing a tag match is refused before any transaction starts.
        if (CheckForSecondNumberRepetition(phaseNumber, user, rxNumbDupTag))
        {
            throw new InvalidOperationException(ResourceStrings.ResolveString(530477765));
        }

        // Every creation and change below happens in this transaction, which TransactionTaskDone
        // closes after the loop.
        TransactionManager.Instance.EnsureInTransaction(doc);


        // Builtin Parameter to Group by category
        var builtInCategoryGroup = BuiltInParameter.VIEW_TYPE_SCHEDULES;

        // Get all Current Sheets in Doc
        var vSheets = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Sheets).Cast<ViewSheet>().ToList();
        // This list and vSheets grow as sheets are created, so a sheet repeated in the input is
        // caught and its copy returned too.
        var checkSheets = vSheets.Select(s => s.SheetNumber).ToList();

        // Get all current views in Doc
        var aViews = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Views).Cast<View>().ToList();
        var dViews = new Dictionary<string, Dictionary<string, View>>();

        // Organize Doc Views by category into Dictionary
        dViews = GroupViews(dViews, aViews, builtInCategoryGroup);

        // Initialize string list for user alerts
        var sJournal = new List<string>();

        // Initialize Elements list for output
        var outElements = new List<Revit.Elements.Element>();
        // Outlives each sheet's iteration, so a view or base view duplicated for one sheet is
        // reused on later sheets.
        var dupViewCompare = new Dictionary<string, View>();

        foreach (var osheet in sheetsOr)
        {
            // Brings the model up to date with elements created for the previous sheet before this
            // sheet is read.
            doc.Regenerate();

            // Get Original Sheet Element 
            var oiSheet = ElementConversions.ToRevitElement(osheet);

            // Get Title Block Family Symbol
            var titleBlockType = new FilteredElementCollector(doc, new ElementId(osheet.Id))
                .OfCategory(BuiltInCategory.OST_TitleBlocks).ToElements()
                .Cast<FamilyInstance>().ToList().FirstOrDefault()?.Symbol;

            // Build New SheetNumber and compare if it isn't already in the doc
            var newSheetNumber = osheet.SheetNumber;
            var oSheetName = oiSheet.get_Parameter(BuiltInParameter.SHEET_NAME).AsString();
            // For example, user "X", number "A101" and phase "-2" give "XA101-2"; this is the new
            // sheet number and the sheet label used in journal lines.
            var sheetName = string.Concat(user, newSheetNumber, phaseNumber);

            // A sheet with this number is not created again: a journal line notes it and the
            // existing sheet is still added to the output.
            if (checkSheets.Contains(sheetName))
            {
                sJournal.Add(string.Concat(ResourceStrings.ResolveString(530477685), sheetName, ResourceStrings.ResolveString(530477690)));
                outElements.Add(Revit.Elements.ElementWrapper.ToDSType(vSheets.Find(v => v.SheetNumber == sheetName), true));
                continue;
            }
            
            // When the source sheet has no title block, InvalidElementId is passed and the new
            // sheet gets none.
            var viewSheet = ViewSheet.Create(doc, titleBlockType?.Id ?? ElementId.InvalidElementId);
            viewSheet.get_Parameter(BuiltInParameter.SHEET_NUMBER).Set(sheetName);

            checkSheets.Add(sheetName);
            vSheets.Add(viewSheet);
            viewSheet.get_Parameter(BuiltInParameter.SHEET_NAME).Set(oSheetName);

            var versionNumber = RevitServices.Persistence.DocumentManager.Instance.CurrentDBDocument.Application.VersionNumber;

            var nSheet = doc.GetElement(viewSheet.Id) as View;

            // Annotations are copied only when the application version differs from one
            // resource-given value.
            if (!versionNumber.Equals(ResourceStrings.ResolveString(530478001)))
            {
                PlaceAnnotationElements(doc, osheet, (View)oiSheet, nSheet);
            }
            outElements.Add(Revit.Elements.ElementWrapper.ToDSType(nSheet, true));
            doc.Regenerate();

            // Place Views and Schedules if Boolean true
            if (!duplicateWithViews) continue;
            {
                var ocViewPorts = 
                    new FilteredElementCollector(doc, new ElementId(osheet.Id))
                        .OfCategory(BuiltInCategory.OST_Viewports).ToElements();
                
                var oViewports = ocViewPorts.Cast<Viewport>();
                // Schedules and panel schedules are placed before the viewport loop and do not
                // depend on it.
                TransferScheduleInstance(doc, osheet, viewSheet);
                TransferPanelScheduleInstance(doc, osheet, viewSheet);

                // Iterate Original Viewports
                foreach (var oViewport in oViewports)
                {
                    var boxCenter = oViewport.GetBoxCenter();
                    var oView = (View)doc.GetElement(oViewport.ViewId);
                    var viewType = oView.ViewType;
                    // viewName is both the name the copy of this view gets and the key used to
                    // look for an existing copy in dViews.
                    var viewName = BuildNewViewName(sJournal, oView.ViewName, user, phaseNumber, sheetName, rxNumbDupTag);
                    var viewDependency = GetViewRootName(oView);
                    var viewTextCategory = GetViewCategoryText(oView, viewType, builtInCategoryGroup);
                    var viewExists = ContainsKey(dViews, viewName, viewTextCategory);
                    // The && keeps CanAddViewToSheet from running when the view is missing, since
                    // it indexes dViews directly.
                    var viewReady = viewExists && CanAddViewToSheet(doc, nSheet, dViews, viewName, viewDependency, viewTextCategory);

                    // A copy with this name exists but cannot go on the sheet, so this viewport is
                    // skipped and logged.
                    if (viewExists & !viewReady)
                    {
                        sJournal.Add(string.Concat(ResourceStrings.ResolveString(530478020), viewName, ResourceStrings.ResolveString(530477514), sheetName, ResourceStrings.ResolveString(530478025)));
                        continue;
                    }

                    // Place Legends on Sheet
                    if (viewType == ViewType.Legend)
                    {
                        // Legends are not copied; the new viewport shows the same legend view as
                        // the source.
                        PlaceViewPort(doc, viewSheet, oView.Id, oViewport, boxCenter);
                        continue;
                    }

                    var nonDependentViewTypes = new List<ViewType> { ViewType.ThreeD, ViewType.DraftingView, ViewType.Rendering };
                    var viewDuplicateOptionControl = viewDupOption;
                    var asDependent = viewDupOption == ViewDuplicateOption.AsDependent;
                    var isAssemblyView = IsAssemblyView(oView);

                    // When AsDependent was requested, assembly views and 3D, drafting and
                    // rendering views fall back to WithDetailing, and the journal records the
                    // change.
                    if ((nonDependentViewTypes.Contains(viewType) || isAssemblyView) & asDependent)
                    {
                        viewDuplicateOptionControl = ViewDuplicateOption.WithDetailing; // These views can't be duplicated as dependent
                        sJournal.Add(string.Concat(ResourceStrings.ResolveString(530478020), viewName, ResourceStrings.ResolveString(530477514), sheetName, ResourceStrings.ResolveString(530477825)));
                    }

                    ElementId dupId;
                    View av;

                    if (viewReady) // View already exists in Project
                    {
                        // The existing copy is placed as it is, without duplicating again.
                        dupId = dViews[viewTextCategory][viewName].Id;
                        av = (View)doc.GetElement(dupId);
                    }
                    else
                    {
                        // With AsDependent, or when the dependency text equals the first resource
                        // value, the source view itself is duplicated with the chosen option and
                        // renamed.
                        if (asDependent)
                        {
                            dupId = oView.Duplicate(viewDuplicateOptionControl);
                            av = UpdateViewName(doc, dupId, viewName);
                        } else if (viewDependency == ResourceStrings.ResolveString(530477921))
                        {
                            dupId = oView.Duplicate(viewDuplicateOptionControl);
                            av = UpdateViewName(doc, dupId, viewName);
                        } else if (viewDependency == ResourceStrings.ResolveString(530477470))
                        {
                            // When the dependency text equals the value CanAddViewToSheet
                            // requires, the duplicate is shared through dupViewCompare, so the
                            // same source view is copied only once.
                            av = CreateAndWriteNewDupView(doc, dupViewCompare, sJournal, viewType, rxNumbDupTag, oView, 
                                sheetName, user, phaseNumber, viewDuplicateOptionControl);
                            dupId = av.Id;
                        } else
                        {
                            // Any other dependency text leads to a new dependent of a copied base
                            // view, which is then renamed to viewName.
                            dupId = CreateAndDupBaseView(doc, dupViewCompare, dViews, sJournal, oView,
                                rxNumbDupTag, viewDuplicateOptionControl, builtInCategoryGroup, 
                                viewTextCategory, sheetName, viewDependency, user, phaseNumber);
                            av = UpdateViewName(doc, dupId, viewName);
                        }
                    }

                    // Each copied view is placed at the source viewport's center, with its
                    // settings copied by PlaceViewPort.
                    PlaceViewPort(doc, viewSheet, dupId, oViewport, boxCenter);
                    // Recording the view under its new name lets later sheets find and reuse it
                    // through ContainsKey.
                    dViews[viewTextCategory][viewName] = av;
                }
            }
        }

        TransactionManager.Instance.TransactionTaskDone();

        // When the journal has entries they are returned in place of the single success message.
        return sJournal.Any()
            ? new ResultBuilder(sJournal, outElements).ToDict()
            : new ResultBuilder(ResourceStrings.ResolveString(530477939), outElements).ToDict();
    }

    private sealed partial class ResultBuilder
    {
        private List<string> messages;
        private List<Revit.Elements.Element> elements;

        public ResultBuilder(List<Revit.Elements.Element> elements)
        {
            Add(elements);
        }

        /// <summary>
        /// Each message constructor chains to the element constructor, so elements are added before
        /// messages; elements may be null, as on the run == false path.
        /// </summary>
        public ResultBuilder(string message, List<Revit.Elements.Element> elements = null) : this(elements)
        {
            Add(new List<string>() { message });
        }

        public ResultBuilder(List<string> messages, List<Revit.Elements.Element> elements = null) : this(elements)
        {
            Add(messages);
        }
    }
}
