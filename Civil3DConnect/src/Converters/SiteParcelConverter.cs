using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Civil3DConnect.Entities;
using Civil3DConnect.Proxies;
using Novapoint.Service.TaskConnector;
using Brimeto.Quadri.ConnectorCommon.Logging;
using Brimeto.Quadri.ConnectorCommon.Quadri;
using Cyvovo.Novapoint.Service.Geometry;
using Transaction = Autodesk.AutoCAD.DatabaseServices.Transaction;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Civil3DConnect.Converters;

/// <summary>
/// Managing the translation of a site parcel from ND to C3D and vice versa
/// </summary>
class SiteParcelConverter : ObjectConverter
{
    // The tag will be the display in the mapping panel from ND to C3D. and vice versa
    public const string TAG = "Site parcel";
    private readonly ILogger _logger;
    private readonly IEntityAttributesProvider _attributesProvider;
    private readonly IExternalIDProvider _externalIdProvider;
    private readonly ISiteProvider _siteProvider;
    private readonly IC3DReader _c3dReader;
    private string m_parentSiteId;
    /// <summary>
    /// Instance a site parcel converter with:
    /// </summary>
    /// <param name="logger">a logger instance</param>
    /// <param name="attributesProvider">an attribute provider</param>
    /// <param name="externalIdProvider">an external id provider</param>
    /// <param name="drawingExternalIdCache">an instance of the lookup handler of the cach existing external ids</param>
    /// <param name="siteProvider">an instance to locate sites</param>
    /// <param name="c3dReader">an ndi object of the Civil access provider for C3D.</param>
    public SiteParcelConverter(ILogger logger, IEntityAttributesProvider attributesProvider,
        IExternalIDProvider externalIdProvider, IDrawingExternalIDCache drawingExternalIdCache,
        ISiteProvider siteProvider, IC3DReader c3dReader)
    {
        _logger = logger;
        _attributesProvider = attributesProvider;
        _externalIdProvider = externalIdProvider;
        _drawingExternalIdCache = drawingExternalIdCache;
        _siteProvider = siteProvider;
        _c3dReader = c3dReader;
    }

    /// <summary>
    /// this is the displayed tag in mapping panel, as we search for an exact match, do not modify it without
    /// testing it.
    /// </summary>
    public override string DisplayTag => TAG;

    /// <summary>
    /// Convert the feature to Civil 3D
    /// </summary>
    /// <param name="ts">the transaction</param>
    /// <param name="feature">the feature</param>
    /// <param name="doc">the civil document</param>
    /// <param name="scale">the scale</param>
    /// <param name="taskGuid">the task guid</param>
    public override void ConvertToC3D(ITransactionProxy ts, Feature feature, IDocumentProxy doc, double scale,
        string taskGuid)
    {
        var transaction = ((TransactionProxy)ts).BackingTransaction;
        // the feature should not be null at this state
        if (feature == null)
            return;
        //We must know the guid to create the parcels.
        var externalID = _externalIdProvider.GetID(feature);
        var flGuid = GetFeatureAttributeValue(feature, "OBJ_GUID");
        var parentId =
            GetFeatureAttributeValue(feature,
                "SiteHandleId");
        // The site is matched by its handle with no task GUID, unlike parcels, which carry one.
        var siteExtMatch = new ExternalID(parentId, "");
        var siteid = ((ObjectIdProxy)_drawingExternalIdCache.FindC3DObject(siteExtMatch)).BackingId;
        // if the parent id was not found, then use the previous one.
        if (siteid == ObjectId.Null)
        {
            // Features after the first can omit or mismatch SiteHandleId and still reach the site
            // used by the last converted feature.
            parentId = m_parentSiteId;
        }

        Site site = null;
        // Built before the site is looked up; the geometry goes into the current space even when
        // no site is found and no parcel is made.
        var pl = CreatePolylineFromFeature(transaction, feature, scale, out var p3ds);
        // first check the external id
        if (externalID == null)
        {
            // we need to find the parent site base on the hande id given in the attribute
            if (siteid == ObjectId.Null)
            {
                // When no site matches by external ID, the site provider resolves the handle text.
                siteid = ((ObjectIdProxy)_siteProvider.FindParentSite(parentId)).BackingId;
            }

            site = transaction.GetObject(siteid, OpenMode.ForWrite) as Site;
            if (site != null && pl != null)
            {
                CreateParcel(transaction, feature, pl, site, flGuid, p3ds, scale, taskGuid);
            }
        }
        else
        {
            externalID.TaskGuid = taskGuid;
            // The stored parcel is keyed by the external ID, not by OBJ_GUID.
            flGuid = externalID.ID;
            // look for an existing parcel with the given guid .
            var id = ((ObjectIdProxy)_drawingExternalIdCache.FindC3DObject(externalID)).BackingId;
            if (id != ObjectId.Null)
            {
                //we must find the site where the parcel is attached
                // the site id is an extended data element
                var parcelInDwg = transaction.GetObject(id, OpenMode.ForRead);
                // An existing parcel is rebuilt only when the feature names its site; with no
                // SiteHandleId nothing is created.
                if (!string.IsNullOrEmpty(parentId))
                {
                    var siteExtId2 = new ExternalID(parentId, "");
                    siteid = ((ObjectIdProxy)_drawingExternalIdCache.FindC3DObject(siteExtId2)).BackingId;
                    site = transaction.GetObject(siteid, OpenMode.ForWrite) as Site;
                    if (site != null)
                    {
                        // The existing parcel is left in place and a new one is made from the same
                        // outline.
                        CreateParcel(transaction, feature, pl, site, externalID.ID, p3ds, scale, taskGuid);
                    }
                }
            }
            else
            {
                //Create a new
                if (siteid == ObjectId.Null)
                {
                    siteid = ((ObjectIdProxy)_siteProvider.FindParentSite(parentId)).BackingId;
                }

                site = transaction.GetObject(siteid, OpenMode.ForWrite) as Site;
                if (site != null)
                {
                    CreateParcel(transaction, feature, pl, site, flGuid, p3ds, scale, taskGuid);
                }
            }
        }

        // The handle is stored as decimal text for the next feature.
        if (site != null)
            m_parentSiteId = site.Handle.Value.ToString();
    }

    /// <summary>
    /// Convert the instance to Quadri :
    /// </summary>
    /// <param name="ts">the transaction proxy</param>
    /// <param name="c3dObject">the C3D object as an instance of the IDBObjectProxy</param>
    /// <param name="scale">the scale used during the export</param>
    /// <param name="session">the quadri session</param>
    /// <param name="task">the quadri task</param>
    /// <returns>a list of features</returns>
    public override List<Feature> ConvertToQuadri(ITransactionProxy ts, IDBObjectProxy c3dObject, double scale,
        IQuadriSession session, IQuadriTask task)
    {
        var poxy = (DBObjectProxy)c3dObject;

        var dbObject = poxy.BackingDBObject;
        var features = new List<Feature>();
        // the input object should be a parcel:
        if (dbObject is Parcel p)
        {
            var pl = _c3dReader.BaseCurve2d(p);
            if (pl != null)
            {
                var geometry = new NDAPI_BoundedSurface();
                var ringOuter = new NDAPI_Polyline(); // outter boundaries
                geometry.OuterRing = ringOuter;
                ringOuter.IsClosed = true;

                var centroid = p.Centroid;
                //Exporting the geometry of the parcel
                for (var index = 0; index < pl.NumberOfVertices; index++)
                {
                    // The vertex is scaled about the origin, so with scale 0.5 a vertex at (100,
                    // 40) is exported as (50, 20).
                    var po = pl.GetPoint3dAt(index).ScaleBy(scale, Point3d.Origin);
                    var bulge = pl.GetBulgeAt(index);
                    // Every vertex takes the centroid's elevation, scaled like X and Y, so the
                    // exported ring is flat at a single Z.
                    ringOuter.AppendVertex(po.X, po.Y, centroid.Z * scale, bulge);
                }

                // A civil 3d Entity
                var c3Dobject = new C3DObject(EntityProxy.ToProxy(p), geometry, p.Name, p.GetType().Name,
                    p.Layer);
                // fill the list of attributes
                c3Dobject.ListAttribute.Add(new KeyValuePair<string, string>("landNumber", p.Number.ToString()));
                // we use the active document as we do not need the document where the C3D object lives.
                var doc = Application.DocumentManager.MdiActiveDocument;
                c3Dobject.FeatureId = _externalIdProvider.GetHandleID(DBObjectProxy.ToProxy(p));
                // With no task the namespace stays null.
                c3Dobject.NameSpace = task?.GUID.ToString();
                var attributes =
                    _attributesProvider.GetAttributes(c3Dobject, new DocumentProxy(doc), scale, IsPlanned);
                attributes.AddRange(c3Dobject.ListAttribute);
                // SiteHandleId is only added once m_parentHandleId is set, and nothing in this
                // class sets it.
                if (!string.IsNullOrEmpty(m_parentHandleId))
                {
                    attributes.Add(
                        new KeyValuePair<string, string>("SiteHandleId", m_parentHandleId));
                }

                var feature = CreateFeature(session, task, c3Dobject.Data, attributes);
                features.Add(feature);
            }
        }

        return features;
    }

    private void CreateParcel(Transaction ts, Feature feature, Polyline3d pl, Site site, string flGuid,
        Point3dCollection p3dCollection, double scale, string taskGuid)
    {
        var extManager = new ExternalIDManager();
        dynamic aesite = site.AcadObject;
        dynamic aeobjects = aesite.ParcelSegments;
        var doc = Application.DocumentManager.MdiActiveDocument;
        if (pl != null)
        {
            // Adding the polyline as a segment makes the site form the parcel from it, and the new
            // parcel is found afterwards by its vertices.
            aeobjects.AddFromEntity(pl.AcadObject, true);
            var parcelCr = FindParcelCreated(ts, site, p3dCollection, scale);
            if (parcelCr != null)
            {
                // FindParcelCreated opened the parcel for read, so it must be upgraded before its
                // number and style are set.
                if (!parcelCr.IsWriteEnabled)
                    parcelCr.UpgradeOpen();
                // A landNumber that is missing or not an integer leaves the number chosen by Civil
                // 3D.
                if (int.TryParse(GetFeatureAttributeValue(feature, "landNumber"), out var number))
                {
                    parcelCr.Number = number;
                }

                // Manage the style
                var parcelStyles = CivilApplication.ActiveDocument.Styles.ParcelStyles;
                if (parcelStyles != null)
                {
                    var styleName = GetFeatureAttributeValue(feature, StyleAttName);
                    styleName = string.IsNullOrEmpty(styleName) ? DEFAULT_STYLE : styleName;
                    // A missing style name is created here, so an unknown name never makes the
                    // import fail.
                    var id = parcelStyles.Contains(styleName) ? parcelStyles[styleName] : parcelStyles.Add(styleName);

                    parcelCr.StyleId = id;
                }

                // Update the layer
                SetC3dObjectLayer(new TransactionProxy(ts), EntityProxy.ToProxy(parcelCr), new DocumentProxy(doc));
                // Update the attributes
                _attributesProvider.SetAttribute2C3dObject(DisplayTag, feature, EntityProxy.ToProxy(parcelCr),
                    new DocumentProxy(doc),
                    new TransactionProxy(ts), scale,
                    IsPlanned);
                //Save the external id
                var extId = new ExternalID(flGuid, taskGuid);
                // The ID is stored last so that only a parcel whose number, style, layer and
                // attributes are set carries it.
                extManager.StoreExternalID(DBObjectProxy.ToProxy(parcelCr), extId);
            }

            // Logged even when no matching parcel was found, and the name is then empty.
            _logger.Log($"Create: Site parcel {parcelCr?.Name}(s)");
        }
    }

    private Polyline3d CreatePolylineFromFeature(Transaction ts, Feature feature, double scale,
        out Point3dCollection p3ds)
    {
        var geo = feature.Geometry as NDAPI_MultiGeometry;
        p3ds = new Point3dCollection();
        if (geo != null)
        {
            var pointsCollection = new Point3dCollection();
            var doc = Application.DocumentManager.MdiActiveDocument;
            foreach (var g in geo.Geometries)
            {
                var boundOfSurface = g as NDAPI_BoundedSurface;
                if (boundOfSurface?.OuterRing is NDAPI_Polyline pl)
                {
                    foreach (var vertice in pl.Vertices)
                    {
                        // Each vertex is scaled, Z included; scale 2 turns a vertex at (10, 5, 1)
                        // into (20, 10, 2).
                        pointsCollection.Add(new Point3d(vertice.X * scale, vertice.Y * scale, vertice.Z * scale));
                        // Kept flat at Z 0 so FindParcelCreated can compare it with the parcel's
                        // 2D base curve; the Z-valued points build the polyline.
                        p3ds.Add(new Point3d(vertice.X * scale, vertice.Y * scale, 0d));
                    }
                }
            }
            var btr = (BlockTableRecord)ts.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
            var polyline = new Polyline3d(Poly3dType.SimplePoly, pointsCollection, true);
            btr.AppendEntity(polyline);
            ts.AddNewlyCreatedDBObject(polyline, true);
            return polyline;
        }

        return null;
    }

    private Parcel FindParcelCreated(Transaction ts, Site site, Point3dCollection p3ds, double scale)
    {
        Parcel found = null;
        var parcelIds = site.GetParcelIds();
        foreach (ObjectId parcelId in parcelIds)
        {
            var match = true;
            var parcel = ts.GetObject(parcelId, OpenMode.ForRead) as Parcel;

            // A null parcel leaves match true, so the loop returns null at this point.
            if (parcel != null)
            {
                var pl = _c3dReader.BaseCurve2d(parcel);
                // A parcel counts as created when every vertex of its base curve is in p3ds, so
                // the first parcel of the site whose vertices all match is taken.
                for (var index = 0; index < pl.NumberOfVertices; index++)
                {
                    var po = pl.GetPoint3dAt(index).ScaleBy(scale, Point3d.Origin);
                    // Contains compares points with the library's default tolerance, so a vertex
                    // that moved slightly in the site topology fails the match.
                    if (p3ds.Contains(po) == false)
                    {
                        match = false;
                        break;
                    }
                }
            }

            // If the site has no parcels, the loop never runs and the result is null.
            if (match)
                return parcel;
        }

        return found;
    }
}
