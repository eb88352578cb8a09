using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;

internal sealed class ImportGeometryHelpers
{
    /// <summary>
    /// All members are static, and the private constructor keeps the class from being instantiated.
    /// </summary>
    private ImportGeometryHelpers()
    {
    }

    /// <summary>
    /// Adds a created result to the results list, or to the failures list when nothing was created.
    /// </summary>
    /// <param name="result">The created result.</param>
    /// <param name="results">The list of created results.</param>
    /// <param name="failures">The list of failures.</param>
    private static void SortResult(object result, List<object> results, List<object> failures)
    {
        // Only a non-null result counts as created. The failures list receives the null itself.
        if (result != null)
        {
            results.Add(result);
            return;
        }

        failures.Add(result);
    }

    /// <summary>
    /// Converts a HermiteSpline to a NurbSpline.
    /// </summary>
    /// <param name="hspline">The HermiteSpline to convert.</param>
    /// <returns>A NurbSpline.</returns>
    internal static Autodesk.Revit.DB.NurbSpline ToNurbSpline(Autodesk.Revit.DB.HermiteSpline hspline)
    {
        return Autodesk.Revit.DB.NurbSpline.Create(hspline);
    }

    /// <summary>
    /// Returns the category in which imported curves are created.
    /// </summary>
    /// <param name="doc">The document.</param>
    /// <param name="inFamily">True when the document is a family document.</param>
    /// <returns>The Lines category, or the family category in a family document.</returns>
    internal static Autodesk.Revit.DB.Category GetCategory(Document doc, bool inFamily)
    {
        // Outside a family, curves go to the Lines category. In a family they take the family's
        // own category.
        if (!inFamily)
        {
            return doc.Settings.Categories[BuiltInCategory.OST_Lines];
        }

        return doc.OwnerFamily.FamilyCategory;
    }

    /// <summary>
    /// Returns the projection graphics style to use for a category.
    /// </summary>
    /// <param name="category">The category.</param>
    /// <param name="inFamily">True when the document is a family document.</param>
    /// <returns>A GraphicsStyle.</returns>
    internal static Autodesk.Revit.DB.GraphicsStyle GetStyleForCategory(Autodesk.Revit.DB.Category category, bool inFamily)
    {
        if (!inFamily)
        {
            // Outside a family the style comes from a named subcategory. In a family the
            // category's own projection style is used.
            return category.SubCategories[ResourceStrings.ResolveString(530478264)].GetGraphicsStyle(GraphicsStyleType.Projection);
        }

        return category.GetGraphicsStyle(GraphicsStyleType.Projection);
    }

    /// <summary>
    /// Helper functionality for hashifying key-value structures.
    /// </summary>
    /// <param name="hash">The "to be" hashified data structure.</param>
    /// <param name="key">The key.</param>
    /// <param name="value">The value.</param>
    /// <returns></returns>
    internal static Dictionary<string, List<object>> Hashify(Dictionary<string, List<object>> hash, string key, GeometryObject value)
    {
        // Mutates and returns the same dictionary. Values for a key keep their insertion order.
        if (hash.ContainsKey(key))
        {
            hash[key].Add(value);
        }
        else
        {
            hash.Add(key, new List<object>() { value });
        }

        return hash;
    }

    /// <summary>
    /// Moves a curve vertically to the elevation of a sketch plane.
    /// </summary>
    /// <param name="crv">The curve to move.</param>
    /// <param name="sketchPlane">The target sketch plane.</param>
    /// <returns>The transformed curve.</returns>
    internal static Autodesk.Revit.DB.Curve TranslateToPlane(Autodesk.Revit.DB.Curve crv, Autodesk.Revit.DB.SketchPlane sketchPlane)
    {
        // Only Z changes, and by the plane origin's Z, so the move is relative. A curve at Z=2
        // with the plane at Z=10 ends at Z=12.
        XYZ originP = sketchPlane.GetPlane().Origin;

        Transform transform = Transform.CreateTranslation(new XYZ(0, 0, originP.Z));

        return crv.CreateTransformed(transform);
    }

    /// <summary>
    /// Retrieves the sketch plane of an instance of ImportInstance
    /// </summary>
    /// <param name="doc"></param>
    /// <param name="importIns"></param>
    /// <returns>A SketchPlane.</returns>
    internal static Autodesk.Revit.DB.SketchPlane GetSketchPlane(Document doc, ImportInstance importIns)
    {
        BuiltInParameter builtInParam = BuiltInParameter.SKETCH_PLANE_PARAM;

        Parameter sketchPlaneParam = importIns.get_Parameter(builtInParam);

        ElementId sketchPlaneParameterId = sketchPlaneParam.AsElementId();

        // Returns null when the parameter holds no element. It also returns null when the
        // referenced element is not a SketchPlane.
        if (sketchPlaneParameterId == null || sketchPlaneParameterId == ElementId.InvalidElementId)
        {
            return null;
        }

        Autodesk.Revit.DB.SketchPlane sketchPlane = doc.GetElement(sketchPlaneParameterId) as SketchPlane;

        return sketchPlane;
    }

    /// <summary>
    /// Checks whether a view-specific imported instance sits in a plan view that allows importing into it.
    /// </summary>
    /// <param name="importInstance">The imported instance.</param>
    /// <param name="view">The view to check.</param>
    /// <returns>True when the view is allowed.</returns>
    internal static bool IsViewAllowed(ImportInstance importInstance, Autodesk.Revit.DB.View view)
    {
        List<ViewType> allowedViewTypes = new List<ViewType>() { ViewType.AreaPlan, ViewType.EngineeringPlan, ViewType.FloorPlan };

        // Needs a view-specific import and a non-null area, engineering or floor plan view. Any
        // other view type returns false.
        return importInstance.ViewSpecific && view != null && allowedViewTypes.Contains(view.ViewType);
    }

    /// <summary>
    /// Returns a collection of geometry from ImportInstance corresponding to the layer names provided by the user
    /// </summary>
    /// <param name="doc">The document.</param>
    /// <param name="importInstance">Imported geometry from an instance of ImportInstance class.</param>
    /// <param name="layerNames">The subcategory names of the imported instance (as GraphicStyleCategory.Name).</param>
    /// <param name="replacedLayerNames">The replaced layer names.</param>
    /// <returns></returns>
    internal static Dictionary<string, List<object>> CollectGeometryByStyle(Document doc, ImportInstance importInstance, List<string> layerNames, List<string> replacedLayerNames)
    {
        Options geomOptions = new Options();
        GeometryElement instGeom = importInstance.get_Geometry(geomOptions);

        Dictionary<string, List<object>> curvesDict = new Dictionary<string, List<object>>();

        // The typed foreach casts every top-level object to GeometryInstance, so anything else
        // throws here.
        foreach (GeometryInstance geomInst in instGeom)
        {
            foreach (Autodesk.Revit.DB.GeometryObject geomObj in geomInst.GetInstanceGeometry())
            {
                ElementId styleId = geomObj.GraphicsStyleId;

                // Objects without a graphics style are used only if they are solids whose volume
                // rounds to zero at one decimal (0.04 becomes 0.0). Their edges are then collected
                // under each edge's own style. Solids with volume and other unstyled objects are
                // skipped.
                if (styleId == null | styleId.IntegerValue == ElementId.InvalidElementId.IntegerValue)
                {
                    if (geomObj.GetType() == typeof(Autodesk.Revit.DB.Solid))
                    {
                        Autodesk.Revit.DB.Solid solid = (Autodesk.Revit.DB.Solid)geomObj;

                        if (Math.Round(solid.Volume, 1) <= 0)
                        {
                            foreach (Autodesk.Revit.DB.Edge edge in solid.Edges)
                            {
                                string styleName = (doc.GetElement(edge.GraphicsStyleId) as Autodesk.Revit.DB.GraphicsStyle).GraphicsStyleCategory.Name;

                                if (layerNames.Contains(styleName))
                                {
                                    curvesDict = Hashify(curvesDict, styleName, edge.AsCurve());
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The style element must be a GraphicsStyle, or the dereference after the "as"
                    // cast throws.
                    string styleName = (doc.GetElement(styleId) as Autodesk.Revit.DB.GraphicsStyle).GraphicsStyleCategory.Name;

                    if (layerNames.Contains(styleName))
                    {
                        // Only layers that actually carry geometry get a key, so requested layers
                        // with nothing on them are absent from the result.
                        curvesDict = Hashify(curvesDict, styleName, geomObj);
                    }
                }
            }
        }

        return curvesDict;
    }

    /// <summary>
    /// Converts the curves of an imported instance, splitting polylines into segments longer than the threshold.
    /// </summary>
    /// <param name="doc">The document.</param>
    /// <param name="importInstance">Imported geometry from an instance of ImportInstance class.</param>
    /// <param name="curvesGeometry">Curve objects from imported instance.</param>
    /// <param name="subCategories">The graphics styles keyed by layer name.</param>
    /// <param name="layerNames">The subcategory name of the imported instance (as list of GraphicStyleCategory.Name).</param>
    /// <param name="viewToImportTo">A Revit View to which to import the curves into.</param>
    /// <param name="threshold">Polyline segments longer than the threshold are converted to lines.</param>
    /// <param name="viewSpecific">When true, curves are moved to the sketch plane of the view.</param>
    /// <param name="inFamily">When true, curves are created in a family document.</param>
    /// <param name="createModelCurves">When true, imports curves as ModelCurve elements.</param>
    /// <param name="createDetailCurves">When true, imports curves as DetailCurve elements.</param>
    /// <param name="createSymbolicCurves">When true, imports curves as SymbolicCurve elements.</param>
    /// <returns></returns>
    internal static List<List<object>> ConvertGeometry(Document doc, ImportInstance importInstance, List<List<object>> curvesGeometry, Dictionary<string, Autodesk.Revit.DB.GraphicsStyle> subCategories, List<string> layerNames, Autodesk.Revit.DB.View viewToImportTo, double threshold, bool viewSpecific, bool inFamily, bool createModelCurves, bool createDetailCurves, bool createSymbolicCurves)
    {
        bool beforeRevit2017 = ElementConversions.IsRevitVersionBefore2017(doc);

        List<object> outputList = new List<object>();

        List<List<object>> returnList = new List<List<object>>();

        // curvesGeometry[i] is paired with layerNames[i] by position, so layerNames needs at least
        // as many entries.
        for (int i = 0; i < curvesGeometry.Count; i++)
        {
            string layerName = layerNames[i];

            List<object> outputCurves = new List<object>();

            for (int j = 0; j < curvesGeometry[i].Count; j++)
            {
                Autodesk.Revit.DB.GeometryObject currentGeometry = (Autodesk.Revit.DB.GeometryObject)curvesGeometry[i][j];

                if (currentGeometry.GetType() == typeof(Autodesk.Revit.DB.PolyLine))
                {
                    PolyLine plLine = (Autodesk.Revit.DB.PolyLine)curvesGeometry[i][j];

                    List<XYZ> plLineCoords = plLine.GetCoordinates().ToList();

                    int pntCount = plLine.NumberOfCoordinates;

                    // Each polyline segment longer than the threshold becomes its own line.
                    // Shorter segments produce no curve. With points (0,0,0), (1,0,0), (1,5,0) and
                    // a threshold of 2, only the 5-unit segment is created.
                    for (int k = 0; k < pntCount - 1; k++)
                    {
                        if (plLineCoords[k].DistanceTo(plLineCoords[k + 1]) > threshold)
                        {

                            Autodesk.Revit.DB.Line line = Autodesk.Revit.DB.Line.CreateBound(plLineCoords[k], plLineCoords[k + 1]);

                            var result = CreateCurve(doc, importInstance, line, subCategories, viewToImportTo, viewSpecific, inFamily, createModelCurves, createDetailCurves, createSymbolicCurves, layerName);

                            SortResult(result, outputCurves, outputList);
                        }
                        else
                        {
                            // The whole polyline is added to this list once for every short
                            // segment, not once per polyline.
                            outputList.Add(curvesGeometry[i][j]);
                        }
                    }
                }
                else
                {
                    // Hermite splines are converted to NURBS only when detail curves are
                    // requested. Otherwise they are passed on unchanged.
                    if (currentGeometry.GetType() == typeof(Autodesk.Revit.DB.HermiteSpline) & createDetailCurves)
                    {
                        Autodesk.Revit.DB.HermiteSpline hspline = (Autodesk.Revit.DB.HermiteSpline)curvesGeometry[i][j];

                        // Documents older than 2017 go through the reflection factory. Newer ones
                        // call NurbSpline.Create directly.
                        NurbSpline nSpline = beforeRevit2017 ? ReflectionFactory.CreateNurbSpline(hspline) : ToNurbSpline(hspline);

                        var result = CreateCurve(doc, importInstance, nSpline, subCategories, viewToImportTo, viewSpecific, inFamily, createModelCurves, createDetailCurves, createSymbolicCurves, layerName);

                        SortResult(result, outputCurves, outputList);
                    }
                    else
                    {
                        var result = CreateCurve(doc, importInstance, curvesGeometry[i][j], subCategories, viewToImportTo, viewSpecific, inFamily, createModelCurves, createDetailCurves, createSymbolicCurves, layerName);

                        SortResult(result, outputCurves, outputList);
                    }

                }
            }

            // Every layer gets an output list, even an empty one, so results stay aligned with
            // layerNames.
            returnList.Add(outputCurves);
        }

        return returnList;
    }

    /// <summary>
    /// Creates a single curve element from a curve, or returns it as Dynamo geometry.
    /// </summary>
    /// <param name="doc">The document.</param>
    /// <param name="importInstance">The imported instance the curve comes from.</param>
    /// <param name="geometry">The curve.</param>
    /// <param name="subCategories">The graphics styles keyed by layer name.</param>
    /// <param name="viewToImportTo">The view to import into.</param>
    /// <param name="viewSpecific">When true, the curve is moved to the sketch plane of the view.</param>
    /// <param name="inFamily">When true, the curve is created in a family document.</param>
    /// <param name="createModelCurve">When true, creates a ModelCurve.</param>
    /// <param name="createDetailCurve">When true, creates a DetailCurve.</param>
    /// <param name="createSymbolicCurve">When true, creates a SymbolicCurve.</param>
    /// <param name="layerName">The layer name of the curve.</param>
    /// <returns>The created element or curve, or null when creation fails.</returns>
    internal static object CreateCurve(Document doc, ImportInstance importInstance, object geometry, Dictionary<string, Autodesk.Revit.DB.GraphicsStyle> subCategories, Autodesk.Revit.DB.View viewToImportTo, bool viewSpecific, bool inFamily, bool createModelCurve, bool createDetailCurve, bool createSymbolicCurve, string layerName)
    {
        // Only the first requested kind acts, in this order: model, then detail, then symbolic,
        // then Dynamo geometry. Any exception yields null, which the caller files as a failure.
        try
        {
            Autodesk.Revit.DB.Curve crv = (Autodesk.Revit.DB.Curve)geometry;

            Autodesk.Revit.DB.SketchPlane sketchPlane = null;

            Autodesk.Revit.DB.Plane plane;

            if (createModelCurve)
            {
                if (viewSpecific)
                {
                    sketchPlane = viewToImportTo.SketchPlane;

                    crv = TranslateToPlane(crv, sketchPlane);
                }

                // When the view gives no sketch plane, one is built from the curve's own plane. If
                // that fails, the import instance's sketch plane is used.
                if (sketchPlane == null)
                {
                    plane = Revit.GeometryConversion.CurveUtils.GetPlaneFromCurve(crv, false);

                    sketchPlane = SketchPlane.Create(doc, plane);
                    plane.Dispose();

                    if (sketchPlane == null)
                    {
                        sketchPlane = GetSketchPlane(doc, importInstance);
                    }
                }

                ModelCurve modelCurve = inFamily ? doc.FamilyCreate.NewModelCurve(crv, sketchPlane) : doc.Create.NewModelCurve(crv, sketchPlane);

                // layerName must be a key of subCategories. BuildStyleMap gives every layer one. A
                // missing key throws and is caught, returning null.
                modelCurve.LineStyle = subCategories[layerName];

                sketchPlane.Dispose();

                return Revit.Elements.ElementWrapper.ToDSType(modelCurve, false);
            }

            if (createDetailCurve)
            {
                if (!crv.IsBound)
                {
                    CurveHelpers.EnsureBound(crv);
                }

                DetailCurve detailCurve = inFamily ? doc.FamilyCreate.NewDetailCurve(viewToImportTo, crv) : doc.Create.NewDetailCurve(viewToImportTo, crv);

                detailCurve.LineStyle = subCategories[layerName];

                return Revit.Elements.ElementWrapper.ToDSType(detailCurve, false);
            }

            if (createSymbolicCurve)
            {
                plane = Revit.GeometryConversion.CurveUtils.GetPlaneFromCurve(crv, false);

                sketchPlane = SketchPlane.Create(doc, plane);
                plane.Dispose();

                // Symbolic curves always go through FamilyCreate, whatever inFamily says.
                SymbolicCurve symbolicCurve = doc.FamilyCreate.NewSymbolicCurve(crv, sketchPlane);

                symbolicCurve.LineStyle = subCategories[layerName];

                sketchPlane.Dispose();

                return Revit.Elements.ElementWrapper.ToDSType(symbolicCurve, false);
            }

            // With no element requested, the curve is still lifted to the view's sketch plane
            // before it is converted to Dynamo geometry.
            if (viewSpecific)
            {
                sketchPlane = viewToImportTo.SketchPlane;

                crv = TranslateToPlane(crv, sketchPlane);
            }

            return Revit.GeometryConversion.RevitToProtoCurve.ToProtoType(crv, true, null);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// A helper function that populates a list of names with those that were extracted from an imported instance
    /// </summary>
    /// <param name="importInstance"></param>
    /// <param name="replacedLayerNames"></param>
    /// <returns></returns>
    internal static List<string> GetLayerNames(ImportInstance importInstance, List<string> replacedLayerNames)
    {
        // A non-empty replacement list is returned as the same list, not a copy. Null or empty
        // yields every subcategory name of the import's category, in enumeration order.
        if (replacedLayerNames == null || replacedLayerNames.Count == 0)
        {
            System.Collections.IEnumerator allCategories = importInstance.Category.SubCategories.GetEnumerator();

            List<string> layerNames = new List<string>();

            // Populate the layerNames list if the replacedLayerNames list is empty
            while (allCategories.MoveNext())
            {
                Autodesk.Revit.DB.Category ctg = allCategories.Current as Autodesk.Revit.DB.Category;

                layerNames.Add(ctg.Name);
            }

            return layerNames;
        }
        else
        {
            return replacedLayerNames;
        }
    }

    /// <summary>
    /// Finds and retrieves a graphic style from a collection given the name of a subcategory.
    /// </summary>
    /// <param name="layerNames">The layer names.</param>
    /// <param name="replacedLayerNames">The replaced layer names.</param>
    /// <param name="category">The category of a Revit.ImportInstance.</param>
    ///<param name="defaultStyle">The GraphicStyle of the imported instance.</param>
    /// <returns></returns>
    internal static Dictionary<string, Autodesk.Revit.DB.GraphicsStyle> BuildStyleMap(List<string> layerNames, List<string> replacedLayerNames, Autodesk.Revit.DB.Category category, Autodesk.Revit.DB.GraphicsStyle defaultStyle)
    {
        int i;
        int layerNameCount;
        int replacedNameCount;

        CategoryNameMap subCategories = category.SubCategories;

        layerNameCount = layerNames.Count;
        // replacedLayerNames must not be null here, unlike in GetLayerNames.
        replacedNameCount = replacedLayerNames.Count;

        bool hasReplacedNames = replacedNameCount > 0;

        // Pads the replacement names with their last entry so that every layer index has one. With
        // three layers and replacements ["A"], the list becomes ["A","A","A"]. This changes the
        // caller's list. Surplus replacements beyond the layer count are never read.
        if (hasReplacedNames && replacedNameCount < layerNameCount)
        {
            int missing = layerNameCount - replacedNameCount;

            List<string> filler = Enumerable.Repeat(replacedLayerNames[replacedLayerNames.Count - 1], missing).ToList();

            replacedLayerNames.AddRange(filler);
        }

        var subCategoryHash = new Dictionary<string, GraphicsStyle>();

        for (i = 0; i < layerNameCount; i++)
        {
            // A replacement name that is not a subcategory of the category, or having no
            // replacements at all, falls back to defaultStyle.
            if (hasReplacedNames && subCategories.Contains(replacedLayerNames[i]))
            {
                // Dictionary.Add throws on a repeated key, so layerNames must not contain
                // duplicates.
                subCategoryHash.Add(layerNames[i], subCategories[replacedLayerNames[i]].GetGraphicsStyle(GraphicsStyleType.Projection));
            }
            else
            {
                subCategoryHash.Add(layerNames[i], defaultStyle);
            }
        }

        return subCategoryHash;
    }
}
