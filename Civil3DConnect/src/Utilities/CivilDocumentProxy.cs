/*
 * Wraps a CivilDocument and exposes its object collections as sequences of ObjectIdProxy, so
 * callers work with proxies rather than raw ObjectIds. Most id methods project the document's id
 * collection through Cast and Select, which run lazily, so each id is wrapped only when the caller
 * enumerates. GetObjectIdsByType works differently. It builds a DXF type filter from a node name
 * and runs a drawing-wide selection through the active document's editor rather than through the
 * wrapped document.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Civil.DatabaseServices;
using Civil3DConnect.Proxies;

namespace Civil3DConnect.Utilities;

[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
internal class CivilDocumentProxy : ICivilDocumentProxy
{
    public CivilDocument BackingDocument { get; }

    public CivilDocumentProxy(CivilDocument document)
    {
        BackingDocument = document;
    }

    public IEnumerable<IObjectIdProxy> GetAlignmentIds()
    {
        return BackingDocument.GetAlignmentIds().Cast<ObjectId>().Select(alignmentId => new ObjectIdProxy(alignmentId));
    }

    public IEnumerable<IObjectIdProxy> GetSurfaceIds()
    {
        return BackingDocument.GetSurfaceIds().Cast<ObjectId>().Select(alignmentId => new ObjectIdProxy(alignmentId));
    }

    public IEnumerable<IObjectIdProxy> GetCorridorIds()
    {
        return BackingDocument.CorridorCollection.Cast<ObjectId>().Select(corridorId => new ObjectIdProxy(corridorId));
    }

    public ICogoPointCollectionProxy GetCogoPointIds()
    {
        return new CogoPointCollectionProxy(BackingDocument.CogoPoints);
    }

    public IEnumerable<IObjectIdProxy> GetSiteIds()
    {
        return BackingDocument.GetSiteIds().Cast<ObjectId>().Select(corridorId => new ObjectIdProxy(corridorId));
    }

    public IEnumerable<IObjectIdProxy> GetSitelessFeatureLineIds()
    {
        // Resolved through reflection, since the method is not available in every version
        return GetSitelessFeatureLineIds(BackingDocument).Cast<ObjectId>().Select(corridorId => new ObjectIdProxy(corridorId));
    }

    private static ObjectIdCollection GetSitelessFeatureLineIds(CivilDocument doc)
    {
        // The method is looked up by name at runtime. When this CivilDocument lacks it, an empty
        // collection is returned instead of failing, so the caller simply sees no siteless feature
        // lines.
        var methodInfo = doc.GetType().GetMethod("GetSitelessFeatureLineIds");
        if (methodInfo == null)
        {
            return new ObjectIdCollection();
        }

        // The method is called with no arguments, and the result is taken with as, so a return
        // value of another type becomes null.
        return methodInfo.Invoke(doc, Array.Empty<object>()) as ObjectIdCollection;
    }
    public IPointStyleCollectionProxy GetPointStyles()
    {
        return new PointStyleCollectionProxy(BackingDocument.Styles.PointStyles);
    }

    public IEnumerable<IObjectIdProxy> GetPipeNetworksIds()
    {
        return BackingDocument.GetPipeNetworkIds().Cast<ObjectId>().Select(networkId => new ObjectIdProxy(networkId));
    }

    public IEnumerable<IObjectIdProxy> GetObjectIdsByType(string nodeName)
    {
        // This uses the MDI active document's editor, so the selection covers whichever drawing is
        // active, not necessarily BackingDocument.
        Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
        ObjectIdCollection acSSObjIds = null;

        // Create a Type Filter
        string type = nodeName.ToUpper();
        // Names are compared uppercased, so matching ignores case. Both polyline names widen to a
        // comma list, which DxfCode.Start treats as alternatives: "Polyline3D" becomes
        // "POLYLINE3D,POLYLINE,LWPOLYLINE", catching heavyweight and lightweight polylines alike.
        if (type == "Polyline2D".ToUpper() || type == "Polyline3D".ToUpper())
        {
            type += ",POLYLINE,LWPOLYLINE";
        }
        else if (type == "Solid".ToUpper())
        {
            // "Solid" selects three entity kinds at once by joining the DXF names of Solid3d, Body
            // and Region.
            type = Autodesk.AutoCAD.Runtime.RXObject.GetClass(typeof(Solid3d)).DxfName
                + ","
                + Autodesk.AutoCAD.Runtime.RXObject.GetClass(typeof(Body)).DxfName
                + ","
                + Autodesk.AutoCAD.Runtime.RXObject.GetClass(typeof(Autodesk.AutoCAD.DatabaseServices.Region)).DxfName;
        }
        else if (type == "BlockReference".ToUpper())
        {
            type = Autodesk.AutoCAD.Runtime.RXObject.GetClass(typeof(BlockReference)).DxfName;
        }
        else if (type == "MultiViewBlockReference".ToUpper())
        {
            type = Autodesk.AutoCAD.Runtime.RXObject.GetClass(typeof(Autodesk.Aec.DatabaseServices.MultiViewBlockReference)).DxfName;
        }
        else if (type == "Face".ToUpper())
        {
            type = Autodesk.AutoCAD.Runtime.RXObject.GetClass(typeof(Face)).DxfName;
        }
        else if(type == "Mesh".ToUpper())
        {
            type = Autodesk.AutoCAD.Runtime.RXObject.GetClass(typeof(SubDMesh)).DxfName;            
        }
        else if(type == "PolyFaceMesh".ToUpper())
        {
            type = Autodesk.AutoCAD.Runtime.RXObject.GetClass(typeof(PolyFaceMesh)).DxfName;
        }
        // Any name not handled above is passed through uppercased as the DXF name itself, e.g.
        // "Line" becomes "LINE".
        TypedValue typeVal = new TypedValue((int)DxfCode.Start, type);
        SelectionFilter filter = new SelectionFilter(new TypedValue[] { typeVal });
            
        // SelectAll scans the whole drawing without prompting the user.
        PromptSelectionResult objSSPrompt = ed.SelectAll(filter);
        if (objSSPrompt.Status == PromptStatus.OK)
        {
            acSSObjIds = new ObjectIdCollection(objSSPrompt.Value.GetObjectIds());
            if(acSSObjIds != null)
            {
                return acSSObjIds.Cast<ObjectId>().Select(objId => new ObjectIdProxy(objId));
            }
        }
        // Any non-OK selection status returns null rather than an empty sequence, so callers must
        // null-check.
        return null;
    }

    public IEnumerable<IObjectIdProxy> GetPressureNetworksIds()
    {
        return BackingDocument.GetPressurePipeNetworkIds().Cast<ObjectId>().Select(networkId => new ObjectIdProxy(networkId));
    }
}
