// Stand-in for Dynamo's RevitNodes (Revit.Elements, Revit.Elements.Views,
// Revit.GeometryConversion) and Revit's UI API (Autodesk.Revit.UI), which can't be had here:
// element wrappers and the conversions between Dynamo and Revit geometry. With unit conversion
// on, lengths go between the current document's display length unit (Dynamo's) and feet.
using System;
using System.Collections.Generic;
using System.Linq;
using RevitServices.Persistence;
using DB = Autodesk.Revit.DB;
using DS = Autodesk.DesignScript.Geometry;

namespace Revit.Elements
{
    /// <summary>A Dynamo wrapper of a Revit element.</summary>
    public abstract class Element
    {
        public abstract DB.Element InternalElement { get; }
        public DB.ElementId InternalElementId { get; protected set; }
        public string InternalUniqueId { get; protected set; }
        public int Id => InternalElement.Id.IntegerValue;
        public override string ToString() => InternalElement.GetType().Name + "(Id = " + Id + ")";
    }

    /// <summary>The plain wrapper of an element with no wrapper of its own.</summary>
    public class WrappedElement : Element
    {
        private readonly DB.Element element;
        internal WrappedElement(DB.Element element)
        {
            this.element = element;
            InternalElementId = element.Id;
            InternalUniqueId = element.UniqueId;
        }
        public override DB.Element InternalElement => element;
    }

    public class Category
    {
        private Category(DB.Category category) { InternalCategory = category; }
        internal DB.Category InternalCategory { get; }
        public int Id => InternalCategory.Id.IntegerValue;
        public string Name => InternalCategory.Name;
        /// <summary>The category of the current document with that id.</summary>
        public static Category ById(int id)
        {
            var category = DB.Category.GetCategory(DocumentManager.Instance.CurrentDBDocument, new DB.ElementId(id));
            if (category == null) throw new ArgumentException("No category has the id " + id + ".");
            return new Category(category);
        }
        public override string ToString() => Name;
    }

    public static class ElementWrapper
    {
        /// <summary>A sheet becomes a Sheet, another view a View, anything else a plain wrapper.</summary>
        public static Element ToDSType(this DB.Element element, bool isRevitOwned)
        {
            // isRevitOwned is ignored here. Only sheets and other views get their own wrappers,
            // where RevitNodes maps many more element classes to wrappers of their own.
            switch (element)
            {
                case null: return null;
                case DB.ViewSheet sheet: return new Views.Sheet(sheet);
                case DB.View view: return new Views.View(view);
                default: return new WrappedElement(element);
            }
        }
    }
}

namespace Revit.Elements.Views
{
    public class View : WrappedElement
    {
        internal View(DB.View view) : base(view) { }
    }

    public class Sheet : WrappedElement
    {
        internal Sheet(DB.ViewSheet sheet) : base(sheet) { }
        public string SheetNumber => ((DB.ViewSheet)InternalElement).SheetNumber;
    }
}

namespace Revit.GeometryConversion
{
    public static class GeometryPrimitiveConverter
    {
        /// <summary>Display units per foot in the current document.</summary>
        internal static double Factor(bool convertUnits)
        {
            var document = DocumentManager.Instance.CurrentDBDocument;
            if (!convertUnits || document == null) return 1.0;
            return DB.UnitUtils.ConvertFromInternalUnits(1.0, document.GetUnits().GetFormatOptions(DB.UnitType.UT_Length).DisplayUnits);
        }

        public static DB.XYZ ToXyz(this DS.Point point, bool convertUnits = true) =>
            new DB.XYZ(point.X, point.Y, point.Z).Divide(Factor(convertUnits));

        public static DB.XYZ ToXyz(this DS.Vector vector, bool convertUnits = true) =>
            new DB.XYZ(vector.X, vector.Y, vector.Z).Divide(Factor(convertUnits));

        public static DS.Point ToPoint(this DB.XYZ xyz, bool convertUnits = true)
        {
            var f = Factor(convertUnits);
            return DS.Point.ByCoordinates(xyz.X * f, xyz.Y * f, xyz.Z * f);
        }

        public static DS.Vector ToVector(this DB.XYZ xyz, bool convertUnits = false)
        {
            var f = Factor(convertUnits);
            return DS.Vector.ByCoordinates(xyz.X * f, xyz.Y * f, xyz.Z * f);
        }

        public static DS.CoordinateSystem ToCoordinateSystem(this DB.Transform transform, bool convertUnits = true) =>
            DS.CoordinateSystem.ByOriginVectors(transform.Origin.ToPoint(convertUnits), transform.BasisX.ToVector(),
                transform.BasisY.ToVector(), transform.BasisZ.ToVector());

        internal static DB.Transform ToTransform(this DS.CoordinateSystem cs, bool convertUnits = true)
        {
            var transform = DB.Transform.Identity;
            transform.Origin = cs.Origin.ToXyz(convertUnits);
            transform.BasisX = cs.XAxis.ToXyz(false);
            transform.BasisY = cs.YAxis.ToXyz(false);
            transform.BasisZ = cs.ZAxis.ToXyz(false);
            return transform;
        }
    }

    public static class ProtoToRevitCurve
    {
        public static DB.Curve ToRevitType(this DS.Curve curve, bool performHostUnitConversion = true)
        {
            var f = GeometryPrimitiveConverter.Factor(performHostUnitConversion);
            switch (curve)
            {
                case DS.Line line:
                    return DB.Line.CreateBound(line.StartPoint.ToXyz(performHostUnitConversion), line.EndPoint.ToXyz(performHostUnitConversion));
                case DS.Arc arc:
                    var normal = arc.Normal.ToXyz(false).Normalize();
                    var x = arc.XAxis.ToXyz(false).Normalize();
                    var start = arc.StartAngle * Math.PI / 180.0;
                    return DB.Arc.Create(arc.CenterPoint.ToXyz(performHostUnitConversion), arc.Radius / f, start,
                        start + arc.SweepAngle * Math.PI / 180.0, x, normal.CrossProduct(x));
                case DS.EllipseArc ellipse:
                    var major = ellipse.MajorAxis.ToXyz(false);
                    var minor = ellipse.MinorAxis.ToXyz(false);
                    var from = ellipse.StartAngle * Math.PI / 180.0;
                    return DB.Ellipse.CreateCurve(ellipse.CenterPoint.ToXyz(performHostUnitConversion), major.GetLength() / f,
                        minor.GetLength() / f, major.Normalize(), minor.Normalize(), from, from + ellipse.SweepAngle * Math.PI / 180.0);
                case DS.NurbsCurve nurbs:
                    return DB.NurbSpline.CreateCurve(nurbs.Degree, null,
                        nurbs.ControlPoints().Select(p => p.ToXyz(performHostUnitConversion)).ToList());
                default:
                    throw new NotSupportedException("The curve can't be converted.");
            }
        }
    }

    public static class RevitToProtoCurve
    {
        public static DS.Curve ToProtoType(this DB.Curve curve, bool performHostUnitConversion = true, DB.Reference referenceOverride = null)
        {
            var f = GeometryPrimitiveConverter.Factor(performHostUnitConversion);
            switch (curve)
            {
                case DB.Line line:
                    return DS.Line.ByStartPointEndPoint(line.Evaluate(0, true).ToPoint(performHostUnitConversion),
                        line.Evaluate(1, true).ToPoint(performHostUnitConversion));
                case DB.Arc arc:
                    // Dynamo measures the angles from its own X direction for the normal.
                    var dsArc = DS.Arc.ByCenterPointRadiusAngle(arc.Center.ToPoint(performHostUnitConversion), arc.Radius * f, 0, 1,
                        arc.Normal.ToVector());
                    var x = dsArc.XAxis.ToXyz(false);
                    var y = arc.Normal.CrossProduct(x);
                    var v = arc.Evaluate(0, true).Subtract(arc.Center);
                    var start = Math.Atan2(v.DotProduct(y), v.DotProduct(x)) * 180.0 / Math.PI;
                    var sweep = (arc.GetEndParameter(1) - arc.GetEndParameter(0)) * 180.0 / Math.PI;
                    return DS.Arc.ByCenterPointRadiusAngle(dsArc.CenterPoint, dsArc.Radius, start, start + sweep, dsArc.Normal);
                case DB.Ellipse ellipse:
                    var plane = DS.Plane.ByOriginXAxisYAxis(ellipse.Center.ToPoint(performHostUnitConversion),
                        ellipse.XDirection.ToVector(), ellipse.YDirection.ToVector());
                    return DS.EllipseArc.ByPlaneRadiiAngles(plane, ellipse.RadiusX * f, ellipse.RadiusY * f,
                        ellipse.GetEndParameter(0) * 180.0 / Math.PI, (ellipse.GetEndParameter(1) - ellipse.GetEndParameter(0)) * 180.0 / Math.PI);
                case DB.NurbSpline nurbs:
                    return DS.NurbsCurve.ByControlPoints(nurbs.CtrlPoints.Select(p => p.ToPoint(performHostUnitConversion)), nurbs.Degree);
                // Gives a degree-1 polyline through the tessellated points, so it only
                // approximates the spline. RevitNodes converts a Hermite spline into a smooth
                // NURBS curve.
                case DB.HermiteSpline hermite:
                    return DS.NurbsCurve.ByControlPoints(hermite.Tessellate().Select(p => p.ToPoint(performHostUnitConversion)), 1);
                default:
                    throw new NotSupportedException("The curve can't be converted.");
            }
        }
    }

    public static class ProtoToRevitMesh
    {
        /// <summary>The Revit solid of a Dynamo box solid, in a list.</summary>
        public static IList<DB.GeometryObject> ToRevitType(DS.Solid solid, DB.TessellatedShapeBuilderTarget target,
            DB.TessellatedShapeBuilderFallback fallback, DB.ElementId materialId = null, bool performHostUnitConversion = true)
        {
            // target, fallback and materialId are ignored here, and only the solid's local box is
            // kept. RevitNodes tessellates the actual solid according to the target and fallback.
            var f = GeometryPrimitiveConverter.Factor(performHostUnitConversion);
            var min = solid.LocalMin;
            var max = solid.LocalMax;
            return new List<DB.GeometryObject>
            {
                DB.Solid.CreateBox(solid.ContextCoordinateSystem.ToTransform(performHostUnitConversion),
                    new DB.XYZ(min[0], min[1], min[2]).Divide(f), new DB.XYZ(max[0], max[1], max[2]).Divide(f)),
            };
        }
    }

    public static class RevitToProtoSolid
    {
        public static DS.Solid ToProtoType(this DB.Solid solid, bool performHostUnitConversion = true)
        {
            var f = GeometryPrimitiveConverter.Factor(performHostUnitConversion);
            return DS.Solid.ByCoordinateSystemExtents(solid.Frame.ToCoordinateSystem(performHostUnitConversion),
                new[] { solid.Min.X * f, solid.Min.Y * f, solid.Min.Z * f }, new[] { solid.Max.X * f, solid.Max.Y * f, solid.Max.Z * f });
        }
    }

    public static class RevitToProtoFace
    {
        public static IEnumerable<DS.Surface> ToProtoType(this DB.Face face, bool performHostUnitConversion = true,
            DB.Reference referenceOverride = null)
        {
            // Only a planar face converts here, and any other face makes the cast throw. Its
            // surface is rebuilt from the face's corner points. RevitNodes converts faces of any
            // kind.
            var planar = (DB.PlanarFace)face;
            return new List<DS.Surface> { DS.Surface.ByPerimeterPoints(planar.Corners.Select(p => p.ToPoint(performHostUnitConversion))) };
        }
    }

    public static class CurveUtils
    {
        /// <summary>The plane a curve lies in; a line gets one through it, vertical when the line is not horizontal.</summary>
        public static DB.Plane GetPlaneFromCurve(DB.Curve curve, bool planarOnly)
        {
            switch (curve)
            {
                case DB.Arc arc: return DB.Plane.CreateByOriginAndBasis(arc.Center, arc.XDirection, arc.YDirection);
                case DB.Ellipse ellipse: return DB.Plane.CreateByOriginAndBasis(ellipse.Center, ellipse.XDirection, ellipse.YDirection);
            }
            var points = curve.Tessellate();
            var origin = points[0];
            var direction = points[points.Count - 1].Subtract(origin).Normalize();
            var normal = points.Select(p => direction.CrossProduct(p.Subtract(origin))).OrderByDescending(n => n.GetLength()).First();
            if (normal.GetLength() > 1e-6)
            {
                if (planarOnly && points.Any(p => Math.Abs(p.Subtract(origin).DotProduct(normal.Normalize())) > 1e-6))
                    throw new ArgumentException("The curve is not planar.");
                return DB.Plane.CreateByNormalAndOrigin(normal, origin);
            }
            if (Math.Abs(direction.Z) < 1e-9) return DB.Plane.CreateByNormalAndOrigin(DB.XYZ.BasisZ, origin);
            var side = direction.CrossProduct(DB.XYZ.BasisZ);
            if (side.GetLength() < 1e-9) side = DB.XYZ.BasisX;
            return DB.Plane.CreateByNormalAndOrigin(side, origin);
        }
    }
}

namespace Autodesk.Revit.UI
{
    [Flags]
    public enum TaskDialogCommonButtons { None = 0, Ok = 1, Yes = 2, No = 4, Cancel = 8, Retry = 16, Close = 32 }
    public enum TaskDialogResult { None = 0, Ok = 1, Cancel = 2, Retry = 4, Yes = 6, No = 7, Close = 8 }

    /// <summary>No one is there to click: Show answers None.</summary>
    public class TaskDialog
    {
        public TaskDialog(string title) { Title = title; }
        public string Title { get; set; }
        public string MainInstruction { get; set; }
        public TaskDialogCommonButtons CommonButtons { get; set; }
        public bool AllowCancellation { get; set; }
        public TaskDialogResult Show() => TaskDialogResult.None;
    }

    public class UIDocument
    {
        public UIDocument(Autodesk.Revit.DB.Document document) { Document = document; }
        public Autodesk.Revit.DB.Document Document { get; }
        /// <summary>
        /// Does nothing here. In Revit, this redraws the active view.
        /// </summary>
        public void RefreshActiveView() { }
    }
}
