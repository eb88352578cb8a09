/*
 * Reads and creates line styles, which Revit stores as subcategories of the Lines category.
 * AllAttributes walks every subcategory and gathers its name, projection weight, opaque color and
 * projection graphics style into four parallel lists. Each list is then ordered through
 * SortedZipValues with the names as keys. Create first checks the weight range. Inside a
 * transaction it then either finds a subcategory with the same name and returns its graphics
 * style, or creates a new one and sets its color, weight and optionally its line pattern.
 */
using System;
using System.Collections.Generic;
using Autodesk.DesignScript.Runtime;
using DSColor = DSCore.Color;
using DSElement = Revit.Elements.Element;
using RevitServices.Persistence;
using RevitServices.Transactions;
using static Revit.Elements.ElementWrapper;

namespace Revit
{
    /// <summary>Line styles in a Revit document.</summary>
    public class LineStyle
    {
        /// <summary>
        /// The private constructor prevents instances; only the static methods are used.
        /// </summary>
        private LineStyle() { }

        /// <summary>All line styles.</summary>
        /// <param name="refresh">Refreshes the node contents. No effect on the outcome.</param>
        [MultiReturn(new[] { "name", "weight", "color", "GraphicStyle" })]
        public static Dictionary<string, object> AllAttributes(
            [DefaultArgument("true")] bool refresh)
        {
            // Line styles are the subcategories of the built-in Lines category in the current
            // document.
            var subCategories = DocumentManager.Instance.CurrentDBDocument.Settings.Categories[
                Autodesk.Revit.DB.BuiltInCategory.OST_Lines].SubCategories;
            List<string> names = new List<string>();
            Autodesk.Revit.DB.Color revitColor;
            List<DSColor> colors = new List<DSColor>();
            List<int> weights = new List<int>();
            List<DSElement> graphicStyles = new List<DSElement>();
            foreach (Autodesk.Revit.DB.Category subCategory in subCategories)
            {
                revitColor = subCategory.LineColor;
                // Weight and graphics style are both read for the projection style type, not the
                // cut type.
                int weight = (int)subCategory.GetLineWeight(
                    Autodesk.Revit.DB.GraphicsStyleType.Projection);
                Autodesk.Revit.DB.GraphicsStyle graphicsStyle =
                    subCategory.GetGraphicsStyle(Autodesk.Revit.DB.GraphicsStyleType.Projection);
                names.Add(subCategory.Name);
                weights.Add(weight);
                // Alpha is fixed at 255, so every returned color is opaque whatever the Revit
                // color holds.
                colors.Add(DSColor.ByARGB(255, revitColor.Red, revitColor.Green, revitColor.Blue));
                graphicStyles.Add(graphicsStyle.ToDSType(true));
            }
            // All four calls use names as keys, and names is also passed as its own values. The
            // four outputs are therefore ordered alike and stay aligned.
            return new Dictionary<string, object>
            {
                { "name", ElementConversions.SortedZipValues(names, names) },
                { "weight", ElementConversions.SortedZipValues(names, weights) },
                { "color", ElementConversions.SortedZipValues(names, colors) },
                { "GraphicStyle", ElementConversions.SortedZipValues(names, graphicStyles) },
            };
        }

        /// <summary>Creates a new line style in curent Revit document if the name is unused.</summary>
        /// <param name="name">The name of the new line style to create.</param>
        /// <param name="weight">Weight of component lines. Valid values are 0–16.</param>
        /// <param name="linePattern">Line pattern of component lines.</param>
        /// <param name="color">Color of component lines.</param>
        [MultiReturn(new[] { "report", "GraphicStyle" })]
        public static Dictionary<string, object> Create(
            string name,
            int weight,
            [DefaultArgument("null")] DSElement linePattern,
            DSColor color
            )
        {
            var document = DocumentManager.Instance.CurrentDBDocument;
            var isLegacyVersion = ElementConversions.IsRevitVersionBefore2017(document);

            // Both bounds are inclusive. For example, a weight of 16 passes, while 17 or -1 throws
            // before any transaction is opened. The | operator evaluates both comparisons.
            if (weight < 0 | weight > 16)
            {
                throw new InvalidOperationException(ResourceStrings.ResolveString(530474093));
            }

            TransactionManager.Instance.EnsureInTransaction(document);
            // The document is regenerated inside the transaction before its categories are read.
            document.Regenerate();
            var categories = document.Settings.Categories;
            var parentCategory = document.Settings.Categories[
                Autodesk.Revit.DB.BuiltInCategory.OST_Lines];
            var nameMap = parentCategory.SubCategories;
            DSElement graphicStyleDSType = null;
            var styleType = Autodesk.Revit.DB.GraphicsStyleType.Projection;
            string report = string.Empty;
            var create = true;
            foreach (Autodesk.Revit.DB.Category subCategory in nameMap)
            {
                // The match uses ordinal, case-sensitive comparison, so "Dash" and "dash" are
                // treated as different names.
                if (subCategory.Name != name)
                    continue;
                // The loop stops at the first match. An existing style is never modified; only its
                // projection graphics style is returned.
                create = false;
                report = ResourceStrings.ResolveString(530474408) + name + ResourceStrings.ResolveString(530474426);
                graphicStyleDSType =
                    subCategory.GetGraphicsStyle(styleType).ToDSType(true);
                break;
            }
            if (create)
            {
                Autodesk.Revit.DB.Category subCategory =
                    categories.NewSubcategory(parentCategory, name);
                // Each channel is formatted to text and parsed back as a byte. For example, a Red
                // of 200 becomes "200" and then the byte 200.
                subCategory.LineColor = new Autodesk.Revit.DB.Color(byte.Parse($"{color.Red}"),
                    byte.Parse($"{color.Green}"), byte.Parse($"{color.Blue}"));
                subCategory.SetLineWeight(weight, styleType);
                // A line pattern is applied only outside legacy versions and only when one was
                // given. Otherwise the new style keeps Revit's default pattern.
                if (!isLegacyVersion & linePattern != null)
                {
                    ReflectionFactory.SetLinePattern(subCategory, linePattern);
                }
                graphicStyleDSType =
                    subCategory.GetGraphicsStyle(styleType).ToDSType(false);
            }
            // Both paths close the transaction here. An out-of-range weight threw before the
            // transaction began.
            TransactionManager.Instance.TransactionTaskDone();
            // An empty report means the style was newly created. In that case the report is built
            // from the name placed between two resource strings.
            return new Dictionary<string, object>
            {
                { "report", report != string.Empty ? report : ResourceStrings.ResolveString(530474408) + name + ResourceStrings.ResolveString(530474495) },
                { "GraphicStyle", graphicStyleDSType },
            };
        }
    }
}
