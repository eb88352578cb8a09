/*
 * Extracts Revit solids from an element's geometry and converts them into DesignScript solids or
 * surfaces, moved by a given transform. GetSolids is the shared entry point. GetTransformedSolids
 * and GetLinkedSurfaces copy each solid found with SolidUtils.CreateTransformed, convert the copy,
 * then dispose it. GetLinkedSurfaces also tags each surface with a link reference to its source
 * face.
 */
using System;

using System.Collections.Generic;



using Autodesk.Revit.DB;

using Autodesk.Revit.UI;


internal static class GeometryExtractor
{
	internal static System.Collections.Generic.IList<Autodesk.Revit.DB.GeometryObject> ConvertSolidToGeometry(Autodesk.DesignScript.Geometry.Solid solid, TessellatedShapeBuilderFallback fallback) {
		return Revit.GeometryConversion.ProtoToRevitMesh.ToRevitType(solid, TessellatedShapeBuilderTarget.AnyGeometry, fallback);
	}
	/// <summary>
	/// Types are compared exactly, so only objects whose runtime type is Solid are kept. These come
	/// from the top level or from one level inside a GeometryInstance; nested instances are not
	/// searched. A null geometry element yields an empty list.
	/// </summary>
	internal static System.Collections.Generic.List<Solid> GetSolids(Element element, Options options) {
		var geometryElement = element.get_Geometry(options);
		var solids = new List<Solid>();
		if (geometryElement == null) return solids;
		foreach (GeometryObject geo in geometryElement)
		{
			if (geo.GetType() == typeof(GeometryInstance))
			{
				var instance = (GeometryInstance)geo;
				foreach (GeometryObject instObj in instance.GetInstanceGeometry())
				{
					if (instObj.GetType() == typeof(Solid))
					{
						solids.Add((Solid)instObj);
					}
				}
			}
			else if (geo.GetType() == typeof(Solid))
			{
				solids.Add((Solid)geo);
			}
		}
		return solids;
	}
	/// <summary>
	/// Returns null for a null element. A solid whose conversion throws or returns null is skipped,
	/// so the result can hold fewer items than there are solids.
	/// </summary>
	internal static System.Collections.Generic.List<Autodesk.DesignScript.Geometry.Solid> GetTransformedSolids(Element element, Transform transform) {
		if (element != null)
		{
			System.Collections.Generic.List<Solid> revitSolids = GeometryExtractor.GetSolids(element, new Options());
			System.Collections.Generic.List<Autodesk.DesignScript.Geometry.Solid> protoSolids = new System.Collections.Generic.List<Autodesk.DesignScript.Geometry.Solid>();
			for (int i = 0; i < revitSolids.Count; i++)
			{
				var solid = SolidUtils.CreateTransformed(revitSolids[i], transform);
				try
				{
					var protoSolid = Revit.GeometryConversion.RevitToProtoSolid.ToProtoType(solid);
					if (protoSolid != null)
					{
						protoSolids.Add(protoSolid);
					}
				}
				catch (Exception)
				{ }
				// Because the catch swallows errors, this line runs on every path and releases
				// each transformed copy.
				solid.Dispose();
			}
			return protoSolids;
		}
		return null;
	}
	static void TagSurfaces(Autodesk.Revit.DB.RevitLinkInstance linkInstance, System.Collections.Generic.IEnumerable<Autodesk.DesignScript.Geometry.Surface> surfaces, Autodesk.Revit.DB.Face face) {
		Reference linkReference = face.Reference.CreateLinkReference(linkInstance);
		foreach (var surface in surfaces)
		{
			surface.Tags.AddTag(ResourceStrings.ResolveString(530478247), linkReference);
		}
	}
	internal static System.Collections.Generic.List<Autodesk.DesignScript.Geometry.Surface> GetLinkedSurfaces(Autodesk.Revit.DB.RevitLinkInstance linkInstance, Element element, Transform transform) {
		var options = new Options();
		// References are computed so the original faces carry a Reference that TagSurfaces can
		// turn into a link reference.
		options.ComputeReferences = true;
		List<Solid> solids = GeometryExtractor.GetSolids(element, options);
		var surfaces = new System.Collections.Generic.List<Autodesk.DesignScript.Geometry.Surface>();
		for (int i = 0; i < solids.Count; i++)
		{
			var solid = SolidUtils.CreateTransformed(solids[i], transform);
			var faceArray = solid.Faces;
			var originalFaces = solids[i].Faces;
			// A failure on one face ends the loop for that solid. Surfaces already added stay in
			// the result, and the finally still releases the face array and the copy.
			try
			{
				for (int j = 0; j < faceArray.Size; j++)
				{
					var surfs = Revit.GeometryConversion.RevitToProtoFace.ToProtoType(faceArray.get_Item(j), true);
					// The tag uses the original face at the same index j, so this pairing relies
					// on the transformed copy keeping its face order.
					TagSurfaces(linkInstance, surfs, originalFaces.get_Item(j));
					surfaces.AddRange(surfs);
				}
			}
			catch (Exception)
			{ }
			finally
			{
				faceArray.Dispose();
				solid.Dispose();
			}
		}
		return surfaces;
	}
}
