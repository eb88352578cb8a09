using System;
using System.Linq;
using System.Reflection;
using System.Diagnostics;
using System.Runtime.CompilerServices;

internal sealed class Pair<T0, T1>
{
   [DebuggerBrowsable(DebuggerBrowsableState.Never)]
   private readonly T0 first;
   [DebuggerBrowsable(DebuggerBrowsableState.Never)]
   private readonly T1 second;
   [DebuggerHidden]
   public Pair(T0 first, T1 second)
   {
      this.first = first;
      this.second = second;
   }

   public T0 GetFirst()
   {
      return this.first;
   }

   public T1 GetSecond()
   {
      return this.second;
   }

   [DebuggerHidden]
   public override bool Equals(object obj)
   {
      return obj is Pair<T0, T1> other
         && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(first, other.first)
         && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(second, other.second);
   }

   [DebuggerHidden]
   public override int GetHashCode()
   {
      return (
        -906609577 + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(first)
      ) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(second);
   }

   [DebuggerHidden]
   public override string ToString()
   {
      return string.Format(null, ResourceStrings.ResolveString(530478208), new object[]{
            this.first?.ToString(),
            this.second?.ToString()
        });
   }
}

internal sealed class OutlineUtils
{
   internal static double GetToleranceFor(
      Autodesk.Revit.DB.Outline outline, Autodesk.Revit.DB.Document document)
   {
      double diagonal = outline.GetDiagonalLength();
      double margin = diagonal * 1.1 - diagonal; // margin is 10% of the diagonal
      return ElementConversions.ConvertToDisplayUnits(document, margin);
   }

   internal static Autodesk.Revit.DB.Outline ToOutline(Autodesk.Revit.DB.BoundingBoxXYZ box)
   {
      return box == null ? null : new Autodesk.Revit.DB.Outline(box.Min, box.Max);
   }

   internal static Autodesk.Revit.DB.XYZ[]
   GetCorners(Autodesk.Revit.DB.BoundingBoxXYZ box)
   {
      return new Autodesk.Revit.DB.XYZ[] {
            box.Min,
            box.Max
        };
   }

   internal static Autodesk.Revit.DB.Outline ToOutlineOffset(Autodesk.Revit.DB.BoundingBoxXYZ box, Autodesk.Revit.DB.XYZ offset)
   {
      return new Autodesk.Revit.DB.Outline(box.Min.Add(offset), box.Max.Add(offset));
   }
}

internal sealed class GeometryMath
{
   private static readonly Autodesk.Revit.DB.XYZ UnitX = Autodesk.Revit.DB.XYZ.BasisX;
   private static readonly Autodesk.Revit.DB.XYZ UnitY = Autodesk.Revit.DB.XYZ.BasisY;
   private static readonly Autodesk.Revit.DB.XYZ UnitZ = Autodesk.Revit.DB.XYZ.BasisZ;
   private static readonly Autodesk.Revit.DB.XYZ ZeroPoint = Autodesk.Revit.DB.XYZ.Zero;

   internal static Autodesk.Revit.DB.XYZ[] GetBoundsCorners(
      Autodesk.Revit.DB.XYZ offset,
      Autodesk.Revit.DB.XYZ cornerA,
      Autodesk.Revit.DB.XYZ cornerB,
      Autodesk.Revit.DB.XYZ cornerC,
      Autodesk.Revit.DB.XYZ cornerD,
      double roundedX,
      double roundedY,
      int direction,
      bool hasReflection)
   {
      double[] xValues; double[] yValues;
      bool sameSign = !hasReflection
          ? (roundedX >= 0.0 && roundedY >= 0.0) || (roundedX <= 0.0 && roundedY <= 0.0)
          : (roundedX <= 0.0 && roundedY >= 0.0) || (roundedX >= 0.0 && roundedY <= 0.0);
      if (direction == 1 && !hasReflection ? !sameSign : sameSign)
      {
         xValues = new double[] { cornerC.X, cornerD.X };
         yValues = new double[] { cornerA.Y, cornerB.Y };
      }
      else
      {
         xValues = new double[] { cornerA.X, cornerB.X };
         yValues = new double[] { cornerC.Y, cornerD.Y };
      }
      Array.Sort(xValues); Array.Sort(yValues);
      Autodesk.Revit.DB.XYZ minPoint = new Autodesk.Revit.DB.XYZ(xValues[0], yValues[0], cornerA.Z);
      Autodesk.Revit.DB.XYZ maxPoint = new Autodesk.Revit.DB.XYZ(xValues[1], yValues[1], cornerB.Z);
      return new Autodesk.Revit.DB.XYZ[] {
            minPoint.Add(offset),
            maxPoint.Add(offset)
        };
   }

   internal static double GetSignFactor(double roundedX, double roundedY, bool hasReflection, int factor)
   {
      double sign = (!hasReflection && roundedX <= 0.0 && roundedY <= 0.0)
          || (roundedX >= 0.0 && roundedY <= 0.0)
          || (hasReflection && roundedX >= 0.0 && roundedY <= 0.0) ? -1.0 : 1.0;
      return sign * factor;
   }

   internal static Autodesk.Revit.DB.Plane CreatePlaneForSide(
      Autodesk.Revit.DB.XYZ origin, Autodesk.Revit.DB.XYZ[] axes, Autodesk.Revit.DB.XYZ basisY, double roundedX, double roundedY)
   {
      return roundedX < 0.0 && roundedY <= 0.0
                ? Autodesk.Revit.DB.Plane.CreateByOriginAndBasis(origin, axes[0], basisY)
                : Autodesk.Revit.DB.Plane.CreateByOriginAndBasis(origin, axes[1], basisY);
   }

   internal static Autodesk.Revit.DB.Plane CreatePlaneFromMath(
      Autodesk.Revit.DB.XYZ origin, Autodesk.Revit.DB.XYZ[] axes, Autodesk.Revit.DB.XYZ basisY, double roundedX, double roundedY)
   {
      return roundedX < 0.0 && roundedY <= 0.0
                ? ReflectionFactory.CreatePlane(axes[0], basisY, origin)
                : ReflectionFactory.CreatePlane(axes[1], basisY, origin);
   }

   internal static Autodesk.Revit.DB.Transform CreateReflectionTransform(
      Autodesk.Revit.DB.XYZ origin, Autodesk.Revit.DB.XYZ[] axes, Autodesk.Revit.DB.XYZ basisY, double roundedX, double roundedY, bool useLegacyApi)
   {
      return Autodesk.Revit.DB.Transform.CreateReflection(
          useLegacyApi
              ? CreatePlaneFromMath(origin, axes, basisY, roundedX, roundedY)
              : CreatePlaneForSide(origin, axes, basisY, roundedX, roundedY)
          );
   }

   internal static Autodesk.Revit.DB.Outline TransformOutline(
      Autodesk.Revit.DB.Transform transform, Autodesk.Revit.DB.Outline outline, int direction, bool useLegacyApi)
   {
      Autodesk.Revit.DB.XYZ[] corners;
      int index;
      Autodesk.Revit.DB.XYZ origin = transform.Origin;
      bool hasReflection = transform.HasReflection;

      Autodesk.Revit.DB.XYZ basisX = transform.BasisX;
      Autodesk.Revit.DB.XYZ basisY = transform.BasisY;
      double roundedX = Math.Round(basisX.X, 2);
      double roundedY = Math.Round(basisX.Y, 2);


      Autodesk.Revit.DB.XYZ min = outline.MinimumPoint;
      Autodesk.Revit.DB.XYZ max = outline.MaximumPoint;
      Autodesk.Revit.DB.XYZ minMax = new Autodesk.Revit.DB.XYZ(min.X, max.Y, 0.0);
      Autodesk.Revit.DB.XYZ maxMin = new Autodesk.Revit.DB.XYZ(max.X, min.Y, 0.0);

      double flipAngle = hasReflection ? 180.0 : 0.0;

      double angle = UnitX.AngleTo(basisX) - Math.PI / 180.0 * flipAngle;
      double sign = GetSignFactor(roundedX, roundedY, hasReflection, direction * -2 + 1);

      Autodesk.Revit.DB.Transform rotation = Autodesk.Revit.DB.Transform.CreateRotation(UnitZ, sign * angle);

      Autodesk.Revit.DB.XYZ[] origins = new Autodesk.Revit.DB.XYZ[] { ZeroPoint, origin };
      Autodesk.Revit.DB.XYZ offset = origins[direction];

      corners = new Autodesk.Revit.DB.XYZ[] {
            min.Subtract(offset), max.Subtract(offset), minMax.Subtract(offset), maxMin.Subtract(offset)
        };

      for (index = 0; index < corners.Length; index++)
      {
         corners[index] = rotation.OfPoint(corners[index]);

         if (hasReflection)
         {
            Autodesk.Revit.DB.XYZ[] axes;
            axes = direction == 0 ? new Autodesk.Revit.DB.XYZ[] { UnitY, basisY } : new Autodesk.Revit.DB.XYZ[] { basisY, UnitY };
            Autodesk.Revit.DB.Transform reflection = CreateReflectionTransform(ZeroPoint, axes, UnitZ, roundedX, roundedY, useLegacyApi);
            corners[index] = reflection.OfPoint(corners[index]);
         }
      }

      Autodesk.Revit.DB.XYZ[] bounds;

      bounds = GetBoundsCorners(
          origins[1 - direction],
          corners[0], corners[1], corners[2], corners[3],
          roundedX, roundedY, direction, hasReflection);

      return new Autodesk.Revit.DB.Outline(bounds[0], bounds[1]);

   }
}

internal sealed class FilteredElements
{
   private System.Collections.Generic.List<Revit.Elements.Element> elements;
   private System.Collections.Generic.List<string> linkKeys;
   private System.Collections.Generic.List<bool> transformedFlags;
   private System.Collections.Generic.List<bool> linkFlags;

   private FilteredElements(System.Collections.Generic.List<Revit.Elements.Element> elements, System.Collections.Generic.List<string> linkKeys, System.Collections.Generic.List<bool> transformedFlags, System.Collections.Generic.List<bool> linkFlags)
   {
      this.elements = elements; this.linkKeys = linkKeys; this.transformedFlags = transformedFlags; this.linkFlags = linkFlags;
   }

   internal System.Collections.Generic.List<Revit.Elements.Element> GetElements()
   {
      return this.elements;
   }

   internal System.Collections.Generic.List<string> GetLinkKeys()
   {
      return this.linkKeys;
   }

   internal System.Collections.Generic.List<bool> GetTransformedFlags()
   {
      return this.transformedFlags;
   }

   internal System.Collections.Generic.List<bool> GetLinkFlags()
   {
      return this.linkFlags;
   }

   internal static FilteredElements
   FilterByInside(Autodesk.Revit.DB.Outline outline, System.Collections.Generic.List<Revit.Elements.Element> elements, double tolerance, bool useLegacyApi)
   {
      Autodesk.Revit.DB.BoundingBoxIsInsideFilter filter = new Autodesk.Revit.DB.BoundingBoxIsInsideFilter(outline, tolerance);
      System.Collections.Generic.Dictionary<string, Autodesk.Revit.DB.BoundingBoxIsInsideFilter> linkFilters = new System.Collections.Generic.Dictionary<string, Autodesk.Revit.DB.BoundingBoxIsInsideFilter>();
      System.Collections.Generic.List<string> linkNames = new System.Collections.Generic.List<string>();
      System.Collections.Generic.List<bool> isLinkFlags = new System.Collections.Generic.List<bool>();
      System.Collections.Generic.List<bool> isTransformedFlags = new System.Collections.Generic.List<bool>();
      System.Collections.Generic.List<Revit.Elements.Element> result = new System.Collections.Generic.List<Revit.Elements.Element>();
      bool passes; string linkName;
      foreach (Revit.Elements.Element element in elements)
      {
         linkName = string.Empty;
         bool isTransformed = false;
         bool isLink = element.GetType() == typeof(Revit.LinkElement);
         if (isLink)
         {
            Revit.LinkElement link = (Revit.LinkElement)element;
            linkName = link.GetLinkName();
            isTransformed = link.IsTransformed();
            if (!linkFilters.ContainsKey(linkName))
            {
               if (link.IsTransformed())
               {
                  Autodesk.Revit.DB.Outline linkOutline = GeometryMath.TransformOutline(link.GetTransform(), outline, 1, useLegacyApi);
                  linkFilters[linkName] = new Autodesk.Revit.DB.BoundingBoxIsInsideFilter(linkOutline, tolerance);
               }
               else
               {
                  linkFilters[linkName] = filter;
               }
            }
            passes = linkFilters[linkName].PassesFilter(element.InternalElement);
         }
         else
         {
            passes = filter.PassesFilter(element.InternalElement);
         }
         if (passes)
         {
            result.Add(element);
            linkNames.Add(linkName);
            isTransformedFlags.Add(isTransformed);
            isLinkFlags.Add(isLink);
         }
      }
      return new FilteredElements(result, linkNames, isTransformedFlags, isLinkFlags);
   }

   internal static FilteredElements
   FilterByIntersection(Autodesk.Revit.DB.Outline outline, System.Collections.Generic.List<Revit.Elements.Element> elements, double tolerance, bool useLegacyApi)
   {
      Autodesk.Revit.DB.BoundingBoxIntersectsFilter filter = new Autodesk.Revit.DB.BoundingBoxIntersectsFilter(outline, tolerance);
      System.Collections.Generic.Dictionary<string, Autodesk.Revit.DB.BoundingBoxIntersectsFilter> linkFilters = new System.Collections.Generic.Dictionary<string, Autodesk.Revit.DB.BoundingBoxIntersectsFilter>();
      System.Collections.Generic.List<string> linkNames = new System.Collections.Generic.List<string>();
      System.Collections.Generic.List<bool> isLinkFlags = new System.Collections.Generic.List<bool>();
      System.Collections.Generic.List<bool> isTransformedFlags = new System.Collections.Generic.List<bool>();
      System.Collections.Generic.List<Revit.Elements.Element> result = new System.Collections.Generic.List<Revit.Elements.Element>();
      bool passes; string linkName;
      foreach (Revit.Elements.Element element in elements)
      {
         linkName = string.Empty;
         bool isTransformed = false;
         bool isLink = element.GetType() == typeof(Revit.LinkElement);
         if (isLink)
         {
            Revit.LinkElement link = (Revit.LinkElement)element;
            linkName = link.GetLinkName();
            isTransformed = link.IsTransformed();
            if (!linkFilters.ContainsKey(linkName))
            {
               if (link.IsTransformed())
               {
                  Autodesk.Revit.DB.Outline linkOutline = GeometryMath.TransformOutline(link.GetTransform(), outline, 1, useLegacyApi);
                  linkFilters[linkName] = new Autodesk.Revit.DB.BoundingBoxIntersectsFilter(linkOutline, tolerance);
               }
               else
               {
                  linkFilters[linkName] = filter;
               }
            }
            passes = linkFilters[linkName].PassesFilter(element.InternalElement);
         }
         else
         {
            passes = filter.PassesFilter(element.InternalElement);
         }
         if (passes)
         {
            result.Add(element);
            linkNames.Add(linkName);
            isTransformedFlags.Add(isTransformed);
            isLinkFlags.Add(isLink);
         }
      }
      return new FilteredElements(result, linkNames, isTransformedFlags, isLinkFlags);
   }
}

[System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
[DebuggerNonUserCode]
internal sealed class
Resources
{
   private static System.Resources.ResourceManager
resourceManager = null;

   private static System.Globalization.CultureInfo
resourceCulture = null;

   internal Resources()
   {
   }

   internal static System.Resources.ResourceManager
GetResourceManager()
   {
      if (Resources.resourceManager == null)
      {
         Resources.resourceManager = new System.Resources.ResourceManager(ResourceStrings.ResolveString(530480418), typeof(Resources).Assembly);
      }
      return Resources.resourceManager;
   }

   internal static System.Globalization.CultureInfo
GetResourceCulture()
   {
      return Resources.resourceCulture;
   }

   internal static void
SetResourceCulture(System.Globalization.CultureInfo culture)
   {
      Resources.resourceCulture = culture;
   }

   internal static string SCHEDAVIEW
   {
      get
      {
         return GetResourceManager().GetString("SCHEDAVIEW", resourceCulture);
      }
   }

   internal static string SCHEDAVIEW_CONFLICT
   {
      get
      {
         return GetResourceManager().GetString("SCHEDAVIEW_CONFLICT", resourceCulture);
      }
   }

   internal static string SCHEDA_VIEWS_WARN
   {
      get
      {
         return GetResourceManager().GetString("SCHEDA_VIEWS_WARN", resourceCulture);
      }
   }

   internal static string SCHEDA_VIEW_NOTFOUND
   {
      get
      {
         return GetResourceManager().GetString("SCHEDA_VIEW_NOTFOUND", resourceCulture);
      }
   }

   internal static string SCHEDA_VIEWERR
   {
      get
      {
         return GetResourceManager().GetString("SCHEDA_VIEWERR", resourceCulture);
      }
   }

   internal static string SCHEDA_VIEWERR1
   {
      get
      {
         return GetResourceManager().GetString("SCHEDA_VIEWERR1", resourceCulture);
      }
   }
}

internal sealed class
CurveHelpers
{
   private CurveHelpers()
   {
   }

   internal static Autodesk.Revit.DB.XYZ[]
SampleCurvePoints(Autodesk.Revit.DB.Curve curve)
   {
      return new Autodesk.Revit.DB.XYZ[] {
            curve.Evaluate(0.0, true),
            curve.Evaluate(0.5, true),
            curve.Evaluate(1.0, true)
        };
   }

   internal static System.Collections.Generic.List<object>
ToDsElementLists(System.Collections.Generic.List<object> elements)
   {
      System.Collections.Generic.List<object> result =
          new System.Collections.Generic.List<object>();
      int index;
      Autodesk.Revit.DB.Element element;
      for (index = 0; index < elements.Count; index++)
      {
         element = (Autodesk.Revit.DB.Element)elements[index];
         result.Add(Revit.Elements.ElementWrapper.ToDSType(element, true));
      }
      return result;
   }

   internal static System.Collections.Generic.List<System.Collections.Generic.List<object>>
ToDsElementLists(System.Collections.Generic.List<System.Collections.Generic.List<object>> elementLists)
   {
      int listIndex, itemIndex;
      System.Collections.Generic.List<System.Collections.Generic.List<object>> result =
          new System.Collections.Generic.List<System.Collections.Generic.List<object>>();
      System.Collections.Generic.List<object> sourceList;
      Autodesk.Revit.DB.Element element;
      for (listIndex = 0; listIndex < elementLists.Count; listIndex++)
      {
         System.Collections.Generic.List<object> wrapped =
             new System.Collections.Generic.List<object>();
         sourceList = elementLists[listIndex];
         for (itemIndex = 0; itemIndex < sourceList.Count; itemIndex++)
         {
            element = (Autodesk.Revit.DB.Element)sourceList[itemIndex];
            wrapped.Add(Revit.Elements.ElementWrapper.ToDSType(element, true));
         }
         result.Add(wrapped);
      }
      return result;
   }

   internal static void
EnsureBound(Autodesk.Revit.DB.Curve curve)
   {
      if (!curve.IsBound)
      {
         double end;
         try
         {
            end = curve.Period;
         }
         catch
         {
            end = curve.Length;
         }
         curve.MakeBound(0.0, end);
      }
   }

   private static Autodesk.Revit.DB.Curve
CreateEllipseCurve(Autodesk.Revit.DB.XYZ center, double majorRadius, double minorRadius, Autodesk.Revit.DB.XYZ majorAxis, Autodesk.Revit.DB.XYZ minorAxis, double startAngle, double endAngle)
   {
      return Autodesk.Revit.DB.Ellipse.CreateCurve(
          center, majorRadius, minorRadius, majorAxis, minorAxis, startAngle, endAngle);
   }

   internal static Autodesk.Revit.DB.Curve
ToRevitCurve(object source, double scale, bool isCurveElement, bool useLegacyApi)
   {
      Autodesk.Revit.DB.Curve curve;
      if (isCurveElement)
      {
         curve = ((Autodesk.Revit.DB.CurveElement)source).GeometryCurve;
      }
      else
      {
         Autodesk.DesignScript.Geometry.Curve dsCurve =
             (Autodesk.DesignScript.Geometry.Curve)source;
         if (dsCurve.GetType() == typeof(Autodesk.DesignScript.Geometry.EllipseArc))
         {
            Autodesk.DesignScript.Geometry.EllipseArc ellipseArc =
                (Autodesk.DesignScript.Geometry.EllipseArc)dsCurve;
            Autodesk.Revit.DB.XYZ center = Revit.GeometryConversion.GeometryPrimitiveConverter.ToXyz(
                ellipseArc.CenterPoint, true); // Center
            Autodesk.Revit.DB.XYZ majorAxis = Revit.GeometryConversion.GeometryPrimitiveConverter.ToXyz(
                ellipseArc.MajorAxis, false); // Major Axis Vector
            Autodesk.Revit.DB.XYZ minorAxis = Revit.GeometryConversion.GeometryPrimitiveConverter.ToXyz(
                ellipseArc.MinorAxis, false); // Minor Axis Vector
            Autodesk.Revit.DB.XYZ zero = new Autodesk.Revit.DB.XYZ();
            double majorRadius = zero.DistanceTo(majorAxis) * scale; // Major Radius
            double minorRadius = zero.DistanceTo(minorAxis) * scale; // Minor Radius
            double degToRad = Math.PI / 180.0; // Deg to Rad value
            double startAngle = ellipseArc.StartAngle * degToRad; // Angle Start
            double endAngle = ellipseArc.SweepAngle * degToRad + startAngle; // Angle End
            if (useLegacyApi)
            {
               curve = ReflectionFactory.CreateEllipse(
                    center, majorRadius, minorRadius, majorAxis.Normalize(), minorAxis.Normalize(), startAngle, endAngle);
            }
            else
            {
               curve = CreateEllipseCurve(center, majorRadius, minorRadius, majorAxis.Normalize(), minorAxis.Normalize(), startAngle, endAngle);
            }
         }
         else
         {
            curve = Revit.GeometryConversion.ProtoToRevitCurve.ToRevitType(dsCurve, true);
         }
      }
      EnsureBound(curve);
      return curve;
   }

   internal static System.Collections.Generic.List<object>
CollectCurveElements(Autodesk.Revit.DB.Document document, System.Collections.Generic.List<object> elements, out bool succeeded)
   {
      try
      {
         succeeded = true;
         System.Collections.Generic.List<Autodesk.Revit.DB.ElementId> ids
            = new System.Collections.Generic.List<Autodesk.Revit.DB.ElementId>();
         for (int index = 0; index < elements.Count; index++)
         {
            Revit.Elements.Element element = (Revit.Elements.Element)elements[index];
            ids.Add(new Autodesk.Revit.DB.ElementId(element.Id));
         }
         return new Autodesk.Revit.DB.FilteredElementCollector(
             document, ids).OfClass(
                  typeof(Autodesk.Revit.DB.CurveElement)
              ).Cast<object>().ToList();
      }
      catch
      {
         succeeded = false;
         return elements;
      }
   }

   internal static bool
AreMidpointsEqual(Autodesk.Revit.DB.Curve first, Autodesk.Revit.DB.Curve second)
   {
      Autodesk.Revit.DB.XYZ firstMid = first.Evaluate(0.5, true);
      Autodesk.Revit.DB.XYZ secondMid = second.Evaluate(0.5, true);
      return firstMid.IsAlmostEqualTo(secondMid, 0.0001);
   }

   internal static bool
ContainsPoint(Autodesk.Revit.DB.XYZ point, Autodesk.Revit.DB.XYZ[] points)
   {
      System.Collections.Generic.List<bool> matches =
          new System.Collections.Generic.List<bool>();
      for (int index = 0; index < points.Length; index++)
      {
         matches.Add(point.IsAlmostEqualTo(points[index]));
      }
      return matches.Contains(true);
   }

   internal static bool
AreDerivativesAligned(Autodesk.Revit.DB.Curve first, Autodesk.Revit.DB.Curve second, int digits)
   {
      int index;
      bool aligned;
      Autodesk.Revit.DB.XYZ firstStart, secondStart;
      double dot;
      System.Collections.Generic.List<double> firstParams
          = new System.Collections.Generic.List<double> { 0.0, 0.5, 1.0 };
      firstStart = first.Evaluate(0, true);
      secondStart = second.Evaluate(0, true);
      System.Collections.Generic.List<double> secondParams
          = new System.Collections.Generic.List<double> { 0.0, 0.5, 1.0 };
      if (!(Math.Round(firstStart.X, digits) == Math.Round(secondStart.X, digits)
          && Math.Round(firstStart.Y, digits) == Math.Round(secondStart.Y, digits)
          && Math.Round(firstStart.Z, digits) == Math.Round(secondStart.Z, digits)))
      {
         secondParams.Reverse();
      }
      aligned = true;
      for (index = 0; index < firstParams.Count; index++)
      {
         Autodesk.Revit.DB.XYZ firstTangent =
             first.ComputeDerivatives(firstParams[index], true).BasisX;
         Autodesk.Revit.DB.XYZ secondTangent =
             second.ComputeDerivatives(secondParams[index], true).BasisX;
         dot = firstTangent.DotProduct(secondTangent);
         if (Math.Abs(dot) < 0.999999)
         {
            aligned = false;
            break;
         }
      }
      return aligned;
   }

   internal static bool
AreCurvesMatching(
       Autodesk.Revit.DB.Curve first,
       Autodesk.Revit.DB.Curve second,
       Autodesk.Revit.DB.XYZ[] firstPoints,
       Autodesk.Revit.DB.XYZ[] secondPoints,
       int digits)
   {
      System.Collections.Generic.List<bool> matches
          = new System.Collections.Generic.List<bool>();
      bool sameLength = false;
      bool aligned = false;
      for (int index = 0; index < firstPoints.Length; index++)
      {
         matches.Add(CurveHelpers.ContainsPoint(firstPoints[index], secondPoints));
      }
      bool allMatch = matches.All(match => match);
      sameLength = allMatch ? Math.Round(first.Length, digits) == Math.Round(second.Length, digits) : false;
      aligned = allMatch ? CurveHelpers.AreDerivativesAligned(first, second, digits) : false;
      return allMatch && aligned && sameLength;
   }
}

internal sealed class
ReflectionFactory
{
   internal static System.Reflection.Assembly
LoadCoreAssembly()
   {
      string directory = new System.IO.FileInfo(
          Assembly.GetAssembly(typeof(CAD)).Location).Directory.FullName;
      return Assembly.LoadFrom(
          directory.Substring(0, directory.Length - 3) + ResourceStrings.ResolveString(530478918));
   }

   internal static System.Reflection.Assembly
LoadSupportAssembly()
   {
      string directory = new System.IO.FileInfo(
          Assembly.GetAssembly(typeof(CAD)).Location).Directory.FullName;
      return Assembly.LoadFrom(
          directory.Substring(0, directory.Length - 3) + ResourceStrings.ResolveString(530478951));
   }

   internal static Autodesk.Revit.DB.NurbSpline
CreateNurbSpline(Autodesk.Revit.DB.HermiteSpline spline)
   {
      Type type = LoadCoreAssembly().GetType(ResourceStrings.ResolveString(530477184));
      object instance = Activator.CreateInstance(type, new object[] { spline });
      return (Autodesk.Revit.DB.NurbSpline)type.GetProperty(
          ResourceStrings.ResolveString(530477225)).GetValue(instance);
   }

   internal static Autodesk.Revit.DB.Plane
CreatePlane(Autodesk.Revit.DB.XYZ first, Autodesk.Revit.DB.XYZ second, Autodesk.Revit.DB.XYZ third)
   {
      Type type = LoadCoreAssembly().GetType(ResourceStrings.ResolveString(530477242));
      object instance =
          Activator.CreateInstance(type, first, second, third);
      return (Autodesk.Revit.DB.Plane)type.GetProperty(ResourceStrings.ResolveString(530477286)).GetValue(instance);
   }

   internal static Autodesk.Revit.DB.Ellipse
CreateEllipse(Autodesk.Revit.DB.XYZ center, double majorRadius, double minorRadius, Autodesk.Revit.DB.XYZ majorAxis, Autodesk.Revit.DB.XYZ minorAxis, double startAngle, double endAngle)
   {
      Type type = LoadCoreAssembly().GetType(ResourceStrings.ResolveString(530477290));
      object instance =
          Activator.CreateInstance(type, center, majorRadius, minorRadius, majorAxis, minorAxis, startAngle, endAngle);
      return (Autodesk.Revit.DB.Ellipse)type.GetProperty(
          ResourceStrings.ResolveString(530477072)).GetValue(instance);
   }

   internal static void
SetLinePattern(Autodesk.Revit.DB.Category category, Revit.Elements.Element linePattern)
   {
      LoadSupportAssembly().GetType(
          ResourceStrings.ResolveString(530477094))
          .GetMethod(ResourceStrings.ResolveString(530477128)).Invoke(category, new object[] { category, linePattern.InternalElement.Id });
   }
}
