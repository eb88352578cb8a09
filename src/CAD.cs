using System;
using System.Collections.Generic;
using System.Linq;

using DA = Autodesk.DesignScript.Geometry;
using DB = Autodesk.Revit.DB;
using DM = RevitServices.Persistence.DocumentManager;
using TSM = RevitServices.Transactions.TransactionManager;
using RE = Revit.Elements;
using DSC = DSCore;
using DSCV = DSCore.Color;
using DSG = Autodesk.DesignScript.Geometry;
using Autodesk.DesignScript.Geometry;
using Autodesk.DesignScript.Runtime;
using Autodesk.Revit.DB;
using Revit.Elements;
using RevitServices.Persistence;
using RevitServices.Transactions;
using Autodesk.Revit.UI;

    public partial class CAD
    {
        #region private_constructor_members

        /// <summary>
        /// One inner list per entry of _layerKeys, kept in the same order so that index i of each
        /// list refers to the same layer.
        /// </summary>
        private List<List<object>> _cadCurves;
        private List<string> _layerKeys;


        private CAD(
                          DB.Document doc,
                          DB.ImportInstance importInstance,
                          List<string> layerNames,
                          List<string> lineStyleMap,
                          DB.View view,
                          DB.Category imCategory,
                          DB.GraphicsStyle dwgGS,
                          bool isViewSpecific,
                          bool isFamilyDoc,
                          bool createModelCurves,
                          bool createDetailCurves,
                          bool createSymbolicCurves)
        {
            // Curves shorter than this tolerance cannot be created in Revit, so the value is
            // passed on to the conversion step.
            double shortCurveTol = doc.Application.ShortCurveTolerance;
            List<string> allLayerNames = ImportGeometryHelpers.GetLayerNames(importInstance, layerNames);
            Dictionary<string, DB.GraphicsStyle> gsDict = ImportGeometryHelpers.BuildStyleMap(allLayerNames, lineStyleMap, imCategory, dwgGS);
            Dictionary<string, List<object>> cadDict = ImportGeometryHelpers.CollectGeometryByStyle(doc, importInstance, allLayerNames, lineStyleMap);
            // Values and Keys are read from the same dictionary with no change in between, so
            // their orders match and the two lists stay index-aligned.
            List<List<object>> allCurves = cadDict.Values.ToList();
            _layerKeys = cadDict.Keys.ToList();
            _cadCurves = ImportGeometryHelpers.ConvertGeometry(
                                                         doc,
                                                         importInstance,
                                                         allCurves,
                                                         gsDict,
                                                         _layerKeys,
                                                         view,
                                                         shortCurveTol,
                                                         isViewSpecific,
                                                         isFamilyDoc,
                                                         createModelCurves,
                                                         createDetailCurves,
                                                         createSymbolicCurves);
        }
        #endregion

        internal List<List<object>> GetCurveData() => this._cadCurves;
        internal List<string> GetLayerKeys() => _layerKeys;


        #region public_static_methods




        /// <summary>Creates native Revit model curves from the import instance
        /// only if it is marked as an Imported Instance.</summary>
        /// <param name="importInstance">A CAD import instance that is "imported" and not linked.</param>
        /// <param name="layerNames">An array of layer names to draw. Use LayerNames() to query the available names.</param>
        /// <param name="createModelCurves">Create native Revit Model lines.</param>
        /// <param name="lineStyleMap">List of strings to map 0-16 weights to a linestyle.  The list must have 16 values.</param>
        /// 
        /// <returns name="Curves"></returns>
        /// <returns name="layerKeys"></returns>
        [MultiReturn(new[] { "Curves", "layerKeys" })]
        public static Dictionary<string,object> CurvesFromCADLayers(
                                                        Revit.Elements.Element importInstance,
                                                        [DefaultArgument("{}")] List<string> layerNames,
                                                        [DefaultArgument("false")] bool createModelCurves,
                                                        [DefaultArgument("{}")] List<string> lineStyleMap)
        {
            #region checks
            var doc = DM.Instance.CurrentDBDocument;
            var importDwgInstance = (DB.ImportInstance)importInstance.InternalElement;

            var familyDoc = doc.IsFamilyDocument;
            var imCategory = ImportGeometryHelpers.GetCategory(doc, familyDoc);
            var dwgGraphicsStyle = ImportGeometryHelpers.GetStyleForCategory(imCategory, familyDoc);

            var owner = doc.GetElement(importDwgInstance.OwnerViewId) as View;
            bool isViewSpecific = ImportGeometryHelpers.IsViewAllowed(importDwgInstance, owner);
                        

            // Model curves need the model transform, so imports owned by a drafting view,
            // annotation families and the listed detail family categories are rejected before any
            // transaction opens.
            if (createModelCurves)
            {
                // if createModelLines switch, only allow curves usint the model transform.

                bool isViewCurve = isViewSpecific && (owner.ViewType == ViewType.DraftingView);
                bool isViewFamilyCurve = familyDoc && (imCategory.CategoryType == CategoryType.Annotation);
                var familyCategoryTypes = new string[] { "OST_DetailComponents", "OST_FabricationDetailCurves" };
                bool inTypeCategory = familyDoc && familyCategoryTypes.Any(x => x == ((BuiltInCategory)imCategory.Id.IntegerValue).ToString());

                if (isViewCurve || isViewFamilyCurve || inTypeCategory)
                {
                    
                    string curveString = isViewCurve? "view specific imports" :
                                          isViewFamilyCurve ? "annotation family" :
                                            "imports in the category '" + imCategory.Name + "'";

                        throw new InvalidOperationException("Model curves have were specified," +
                        " but sub-category cannot be created from,"
                      + curveString + ".");
                }
                
                
            }
            #endregion
            // The constructor creates elements, so it must run inside the transaction opened here
            // and closed straight after.
            TSM.Instance.EnsureInTransaction(doc);
            var cadCurves = new CAD(
                                        doc,
                                        importDwgInstance,
                                        layerNames,
                                        lineStyleMap,
                                        owner,
                                        imCategory,
                                        dwgGraphicsStyle,
                                        isViewSpecific,
                                        familyDoc,
                                        createModelCurves,
                                        false, false);
            TSM.Instance.TransactionTaskDone();

            return new Dictionary<string, object>
            {
                { "Curves", cadCurves._cadCurves},
                { "layerKeys",cadCurves._layerKeys}
            };
        
        
        }



        /// <summary>Creates native Revit detail Curves from the import instance,
        /// if it is NOT specified as "linked" in the Revit model. 
        /// The Origin is the bottom left corner of the excel, .dwg, or .dxf file.</summary>
        /// <param name="importInstance">A CAD import instance that is "imported" and not linked.</param>
        /// <param name="view">A view that is specific to the view of the import.</param>
        /// <param name="layerNames">An array of layer names to draw. Use LayerNames() to query the available names.</param>
        /// <param name="lineStyleMap">List of strings to map 0-16 weights to a linestyle.  The list must have 16 values.</param>
        /// 
        /// <returns name="DetailCurves"></returns>
        /// <returns name="layerKeys"></returns>
        [MultiReturn(new[] { "DetailCurves", "layerKeys" })]
        public static Dictionary<string, object> DetailCurvesFromCADLayers(
                                                        Revit.Elements.Element importInstance,
                                                        Revit.Elements.Element view,
                                                        [DefaultArgument("{}")] List<string> layerNames,
                                                        [DefaultArgument("{}")] List<string> lineStyleMap)
        {
            #region checks
            var doc = DM.Instance.CurrentDBDocument;


            // The view input may be either a plain view or a sheet. If it is neither, the second
            // cast also fails and throws.
            View revitView;
            try { revitView = (View)(view as RE.Views.View).InternalElement; }
            catch { revitView = (View)(view as RE.Views.Sheet).InternalElement; }

            var viewType = revitView.ViewType;

            var typeCheck = new List<ViewType>();

            typeCheck.Add(ViewType.AreaPlan);
            typeCheck.Add(ViewType.CeilingPlan);
            typeCheck.Add(ViewType.Detail);
            typeCheck.Add(ViewType.Elevation);
            typeCheck.Add(ViewType.EngineeringPlan);
            typeCheck.Add(ViewType.FloorPlan);
            typeCheck.Add(ViewType.Section);
            typeCheck.Add(ViewType.DraftingView);
            typeCheck.Add(ViewType.DrawingSheet);

            
            var familyDoc = doc.IsFamilyDocument;
            var imCategory = ImportGeometryHelpers.GetCategory(doc, familyDoc);

            var dwgGraphicsStyle = ImportGeometryHelpers.GetStyleForCategory(imCategory, familyDoc);

            // Only the view types listed above can host detail curves, and the check runs before
            // any transaction is opened.
            if (!typeCheck.Contains( viewType))
            {
                throw new InvalidOperationException("Detail curves can not be created from a " + viewType.ToString() + "View.");
            }
            var familyCategoryTypes = new string[] { "OST_DetailComponents", "OST_FabricationDetailCurves" };
            bool inFamilyCategory = familyDoc && familyCategoryTypes.Any(x => x == ((BuiltInCategory)imCategory.Id.IntegerValue).ToString());
            
            // Inside a family document, detail curves are allowed only in annotation families or
            // the listed detail categories.
            if (familyDoc && !((imCategory.CategoryType == CategoryType.Annotation) | inFamilyCategory))
            {
                throw new InvalidOperationException("Detail curves can not be created from a " + imCategory.Name + "Family.");
            }
            #endregion


            TSM.Instance.EnsureInTransaction(doc);
            var importDwgInstance = (DB.ImportInstance)importInstance.InternalElement;
            var cadCurves = new CAD(
                                        doc,
                                        importDwgInstance,
                                        layerNames,
                                        lineStyleMap,
                                        revitView,
                                        imCategory,
                                        dwgGraphicsStyle,
                                        false,
                                        familyDoc,
                                        false,
                                        true,false);
            TSM.Instance.TransactionTaskDone();

            return new Dictionary<string, object>
            {
                { "DetailCurves", cadCurves._cadCurves},
                { "layerKeys", cadCurves._layerKeys}
            };
        }
        
        
        /// <summary>Creates native Revit Symbolic Curves in an annotation family or component type.</summary>
        /// <param name="importInstance">A CAD import instance that is "imported" and not linked.</param>
        /// <param name="layerNames">An array of layer names to draw. Use LayerNames() to query the available names.</param>
        /// <param name="lineStyleMap">List of strings to map 0-16 weights to a linestyle.  The list must have 16 values.</param>
        /// 
        /// <returns name="SymbolicCurves"></returns>
        /// <returns name="layerKeys"></returns>
        [MultiReturn(new[] { "SymbolicCurves", "layerKeys" })]
        public static Dictionary<string, object> SymbolicCurvesFromCADLayers(
                                                    Revit.Elements.Element importInstance,
                                                    [DefaultArgument("{}")] List<string> layerNames,
                                                    [DefaultArgument("{}")] List<string> lineStyleMap)
        {

            #region checks
            var doc = DM.Instance.CurrentDBDocument;


            var familyDoc = doc.IsFamilyDocument;
            var imCategory = ImportGeometryHelpers.GetCategory(doc, familyDoc);

            var isAnnotation =  imCategory.CategoryType == CategoryType.Annotation;
            var inAnnotationCategory = new string[] {
                "OST_DetailComponents",
                "OST_GenericAnnotation",
                "OST_SpecialityEquipment"
            }.Any(x => x == ((BuiltInCategory)imCategory.Id.IntegerValue).ToString());

            var isAdaptive = familyDoc && doc.OwnerFamily.FamilyPlacementType == FamilyPlacementType.Adaptive;
            var dwgGraphicsStyle = ImportGeometryHelpers.GetStyleForCategory(imCategory, familyDoc);
            // Symbolic curves require a family document that is not an annotation family, not in
            // one of the listed categories and not adaptive. The message is built to name
            // whichever condition failed first.
            if (!familyDoc  | isAnnotation | inAnnotationCategory | isAdaptive)
            {
                string warn = !familyDoc ? "can be created in a family document." :
                                isAnnotation ? "in an annotation family. Use DetailCurvesFromCADLayers." :
                                "from a family placed 'Face Based' when the sketch plane is 'Workplane'.  Use ModelCurves" + imCategory.Name + "or Pick2d.CADLayer"
                                + (inAnnotationCategory ? " (unsupported category)." : " (adaptive family).");

                throw new InvalidOperationException("SymbolicCurves can only be created from a family document " + warn);
            }
            #endregion
            TSM.Instance.EnsureInTransaction(doc);
            var importDwgInstance = (DB.ImportInstance)importInstance.InternalElement;
            var owner = doc.GetElement(importDwgInstance.OwnerViewId) as View;
            
            var cadCurves = new CAD(
                                        doc,
                                        importDwgInstance,
                                        layerNames,
                                        lineStyleMap,
                                        owner,
                                        imCategory,
                                        dwgGraphicsStyle,
                                        false,
                                        familyDoc,
                                        false,false,true);
            TSM.Instance.TransactionTaskDone();

            return new Dictionary<string, object>
            {
                { "SymbolicCurves", cadCurves._cadCurves},
                { "layerKeys", cadCurves._layerKeys}
            };

        }

        /// <summary>Gets the layer names of the available imports.
        /// The specified layers will be used when curves are created.</summary>
        /// <param name="importInstance">A CAD import instance that is "imported".</param>
        /// 
        /// <returns name="Layer_Names">Returns the available layer names in the import.</returns>
        public static List<string> LayerNames(Revit.Elements.Element importInstance)
        {
            var layerNames = new List<string>();

            var importDwgInstance = importInstance.ToRevitElement()
                as DB.ImportInstance;


            // Every subcategory of the import's category is listed, even layers that hold no
            // geometry. LayerNamesInUse filters out the empty ones.
            foreach (DB.Category sC in importDwgInstance.Category.SubCategories)

            {                
                var catName = sC.Name;

                layerNames.Add(catName);
            }

            return layerNames;
        }
        /// <summary>Get a list of available layers that contain geometry in the CAD import.
        /// Note: This node can be slow because it checks the geometry of each layer.</summary>
        /// <param name="importInstance">(ImportInstance) An CAD import instance that is "imported" and not nested.</param>
        /// <returns name="Layer_Names_In_Use">All CAD layers with drawing geometry.</returns>
        public static List<string> LayerNamesInUse(Revit.Elements.Element importInstance)

        {
            var doc = DM.Instance.CurrentDBDocument;
            var importDwgInstance = importInstance.ToRevitElement()
                                    as DB.ImportInstance;

            // An empty name list is passed so that every layer is considered. Only the layers that
            // come back from geometry collection are returned, which is why this node is slow.
            List<string> nonEmptyCategories = ImportGeometryHelpers.GetLayerNames(importDwgInstance, new List<string>());

            return ImportGeometryHelpers.CollectGeometryByStyle(doc, importDwgInstance, nonEmptyCategories, new List<string>()).Keys.ToList();
        }
        /// <summary>
        /// Takes a file path to a Revit document and returns a report on the CAD imports and links in the specified document.
        /// If whitespace "" or null is specified (default) the report is run on the current document.
        /// Another document is opened using the Revit API.
        /// If you want close the document when the node is completed set the close boolean to true.
        /// </summary>
        /// <param name="filePath">The document file path to report CAD instances from.</param>
        /// <param name="refresh">(Default True) Not used by the report.</param>
        /// <param name="close">(Default False) Closes the opened document instead of reporting on it.
        /// Has no effect on the current document.</param>
        /// <returns name="report">The report has 9 Columns,-1 Instance, -2 Name, -3 Is Linked, -4 Import Status, -5 Is View Specific, -6 Owner View, -7 Workset, -8 Path, -9 Level</returns>
        /// <returns name="CADLinks">Returns a list of the linked CAD instances</returns>
        /// <returns name="CADImports">Returns a list of the imported CAD instances</returns>
        [MultiReturn(new[] { "report", "CADLinks", "CADImports" })]
        [CanUpdatePeriodically(true)]
        public static Dictionary<string, object> ReportInstances(
            [DefaultArgument("null")]string filePath,
            [DefaultArgument("true")]bool refresh,
            [DefaultArgument("false")]bool close)
        {
            var currentDoc = DM.Instance.CurrentDBDocument;

            // define the document to query
            Document doc;            
            bool selfCheck = false;
            // Both null and an empty string mean the current document. The default argument passes
            // null.
            if (filePath == null | filePath == string.Empty)
            {
                doc = DM.Instance.CurrentDBDocument;
                selfCheck = true;
            }
            else
            {
                // A path opens a second document. The caller closes it later by running again with
                // close set to true.
                doc = currentDoc.Application.OpenDocumentFile(new FilePath(filePath), new OpenOptions() );
            }

            var linkKeys = new List<RE.Element>();
            var importKeys = new List<RE.Element>();
            var reportList = new List<List<object>>();
           
            // close if it is not the current doc
            if (close & !selfCheck)
            {
                    linkKeys.ForEach(x => x.InternalElement.Dispose());
                    importKeys.ForEach(x => x.InternalElement.Dispose());
                    doc.Close();
            }
            else
            {
                var instances = new FilteredElementCollector(doc)
                    .OfClass(typeof(DB.ImportInstance))
                    .Cast<DB.ImportInstance>()
                    .ToList();

                foreach (DB.ImportInstance instance in instances)
                {
                    string name = instance.get_Parameter(BuiltInParameter.IMPORT_SYMBOL_NAME).AsString();
                    bool isLinked = instance.IsLinked;
                    bool isViewSpecific = instance.ViewSpecific;

                    RE.Element level;
                    // The level lookup may fail for a view-specific import, so a failure is
                    // reported as a null level instead of stopping the whole report.
                    try
                    {
                        level = doc.GetElement(instance.LevelId).ToDSType(true);
                    }
                    catch
                    {
                        level = null;
                    }

                    View ownerView = null;
                    if (isViewSpecific)
                    {
                        ownerView = (View)doc.GetElement(instance.OwnerViewId);
                    }

                    var worksetId = instance.WorksetId;
                    string worksetName = null;
                    // The last workset whose id matches sets the name. Without worksharing no
                    // workset matches and the name stays null.
                    foreach (Workset workset in new FilteredWorksetCollector(doc))
                    {
                        if (workset.Id == worksetId)
                        {
                            worksetName = "Workset: " + workset.Name;
                        }
                    }

                    string path;
                    string status;
                    // Imports that are not linked have no external file reference, so a failure
                    // falls back to placeholder text.
                    try
                    {
                        var externalRef = doc.GetElement(instance.GetTypeId()).GetExternalFileReference();
                        path = ModelPathUtils.ConvertModelPathToUserVisiblePath(externalRef.GetAbsolutePath());
                        status = externalRef.GetLinkedFileStatus().ToString();
                    }
                    catch
                    {
                        path = "No file path";
                        status = "No link status";
                    }

                    if (isLinked)
                    {
                        linkKeys.Add(instance.ToDSType(true));
                    }
                    else
                    {
                        importKeys.Add(instance.ToDSType(true));
                    }

                    // The column order must match the nine columns described in the documentation
                    // of the report output.
                    reportList.Add(new List<object>
                    {
                        instance.ToDSType(true),
                        name,
                        "Is Linked: " + isLinked.ToString(),
                        "Status: " + status,
                        "Is View Specific: " + isViewSpecific.ToString(),
                        ownerView,
                        worksetName,
                        path,
                        level
                    });
                }
            }

            var emptyReport = new List<object>();
            // The message depends only on whether another document was closed. It is shown only
            // when no rows were collected.
            if (!(!selfCheck & close))
            {
                emptyReport.Add("No CAD imports or links were found.");
            }
            else
            {
                emptyReport.Add("The document was closed.");
            }

            return new Dictionary<string, object>
            {

                { "report",  reportList.Count != 0 ? reportList : new List<List<object>> { emptyReport } },
                { "CADLinks",linkKeys },
                { "CADImports",importKeys }
            };


        }// end report cad instances


        /// <summary>
        /// Changes a line style or line color and pattern of all geometry on the specified layer in a CAD import.
        /// Similar to object styles, in Revit, this node will change every instance of the specified layer.
        /// Select a layer in Revit and review the Graphic Styles dialogue to access the Object Styles of a CAD import. </summary>
        /// <param name="importInstance">An import instance containing the layer you want to set.</param>
        /// <param name="layerName">(String) The CAD layer to set.</param>
        /// <param name="projectionWeight">(int) Line weight '1' (light) through '16' (heavy).</param>
        /// <param name="color">(Color) Line color for the specified Line weight in the object style.</param>       
        /// <search>
        /// CADLayer.ObjectStyle, CADLayer.Weight, CADLayer.Color, weight, Object Style, Graphic Style, Line Color, Line Weight
        /// </search>
        public static string SetObjectStyle(
                                            RE.Element importInstance,
                                            string layerName,
                                            int projectionWeight,
                                            DSCV color)
        {
            var doc = DM.Instance.CurrentDBDocument;

            // Weights 0 through 16 are accepted, and anything outside that range throws before a
            // transaction is opened.
            if (projectionWeight < 0 | projectionWeight > 16)
            {
                throw new InvalidOperationException("Object Styles are enumerated from '0' (default) to '16'." +
                    " Weights are defined as '1'-'13'. "  
                    );
            }

            TSM.Instance.EnsureInTransaction(doc);


            var importSubCategories = importInstance.InternalElement.Category.SubCategories;

            // Indexing by layer name gives null for an unknown layer, so the next line throws.
            var cat = importSubCategories[layerName];
            // Each color channel must fit in a byte, otherwise Convert.ToByte throws.
            cat.LineColor = new DB.Color(Convert.ToByte(color.Red), Convert.ToByte(color.Green), Convert.ToByte(color.Blue));
            cat.SetLineWeight(projectionWeight, GraphicsStyleType.Projection);

            
            TSM.Instance.TransactionTaskDone();

            var uiDoc = new UIDocument(doc);
            uiDoc.RefreshActiveView();
            var elementIdList = new List<ElementId>();
            elementIdList.Add(importInstance.InternalElement.Id);

            var currentView = doc.ActiveView;

            // Hiding and then showing the import in the active view makes the new style redraw.
            // This happens after the transaction is closed.
            currentView.HideElements(elementIdList);
            currentView.UnhideElements(elementIdList);
            return "The "+ "'"+ layerName +"'" +
                " Object Style (user defined weight [0-16]) has been set. Graphic and symbolic overrides have been cleared.";
        }
        #endregion
    }//end class
