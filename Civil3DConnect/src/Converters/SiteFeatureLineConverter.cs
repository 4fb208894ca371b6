using System.Collections.Generic;

using AeccPEInterop;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;

using Civil3DConnect.Entities;
using Civil3DConnect.Proxies;


using Novapoint.Service;
using Novapoint.Service.TaskConnector;

using Brimeto.Quadri.ConnectorCommon.Logging;
using Brimeto.Quadri.ConnectorCommon.Quadri;

using Cyvovo.Novapoint.Service;
using Cyvovo.Novapoint.Service.Geometry;

namespace Civil3DConnect.Converters
{
    /// <summary>
    /// Convert Site Featurelines   
    /// </summary>
    class SiteFeatureLineConverter : ObjectConverter
    {
        public const string TAG = "FeatureLine";

        /// <summary>
        /// Logger
        /// </summary>
        readonly ILogger _logger;

        /// <summary>
        /// Attribute provider
        /// </summary>
        readonly IEntityAttributesProvider _attributesProvider;

        /// <summary>
        /// External Id provider
        /// </summary>
        readonly IExternalIDProvider _externalIdProvider;

        /// <summary>
        /// SiteProvider
        /// </summary>
        readonly ISiteProvider _siteProvider;

        /// <summary>
        /// Name of the selected style
        /// </summary>
        string m_styleName = string.Empty;

        /// <summary>
        /// Site Id for the matching Site on which the Featureline shall be created.
        /// </summary>
        string m_parentSiteId;

        /// <summary>
        /// Construct a FeatureLine Converter with support of sites.
        /// </summary>
        public SiteFeatureLineConverter(ILogger logger, IEntityAttributesProvider attributesProvider, IExternalIDProvider externalIdProvider, IDrawingExternalIDCache drawingExternalIdCache, ISiteProvider siteProvider)
        {
            _logger = logger;
            _attributesProvider = attributesProvider;
            _externalIdProvider = externalIdProvider;
            _siteProvider = siteProvider;
            _drawingExternalIdCache = drawingExternalIdCache;
        }

        /// <summary>
        /// Tag which is used in the XML packages to define the object
        /// </summary>
        public override string DisplayTag => TAG;

        /// <summary>
        /// Convert a Featureline from Site, scale is Planned to Task
        /// </summary>
        /// <param name="ts"></param>
        /// <param name="feature"></param>
        /// <param name="doc"></param>
        /// <param name="scale"></param>
        /// <param name="taskGuid"></param>
        public override void ConvertToC3D(ITransactionProxy ts, Feature feature, IDocumentProxy doc, double scale, string taskGuid)
        {
            // The backing AutoCAD transaction is needed because site lookup, polyline creation and
            // feature line creation all work on the native Transaction type.
            var cTs = ((TransactionProxy)ts).BackingTransaction;


            if (feature == null)
                return;

            ExternalID externalId = _externalIdProvider.GetID(feature);

            string featurelineNameStr = GetFeatureAttributeValue(feature, "OBJ_NAME");
            string featurelineGuid = GetFeatureAttributeValue(feature, "OBJ_GUID");
            string typeStr = GetFeatureAttributeValue(feature, "ObjectType");
            m_styleName = GetFeatureAttributeValue(feature, StyleAttName);
            // The name is made unique among existing feature lines before creation; when it is
            // taken, a variant with a "-" suffix is generated so that FeatureLine.Create does not
            // clash.
            string requestedNameStr = featurelineNameStr;
            featurelineNameStr = DbUtils.GetUniqueName(RXObject.GetClass(typeof(FeatureLine)), featurelineNameStr, $"{featurelineNameStr}-");

            bool hierarchyParentSiteIsValid = true;

            // A siteless feature line must never be attached to a hierarchy parent site, so parent
            // site lookup is disabled for that type.
            if (!string.IsNullOrEmpty(typeStr))
            {
                if (typeStr.ToUpper() == FeatureTypeId.SITELESSFEATURELINE.ToString())
                {
                    //This should not exist. If the featureline on the site had the same name as the siteless featureline
                    hierarchyParentSiteIsValid = false;
                }
            }

            string parentSiteExtId = GetFeatureAttributeValue(feature, "SiteHandleId");
            // The parent site is looked up by its handle id within the current task, so the same
            // handle from another task does not match.
            ExternalID extIdPointParentSite = new ExternalID(parentSiteExtId, taskGuid);

            ObjectId featureSiteId = ObjectId.Null;

            // A feature that Quadri types by its feature type alone has no ObjectType attribute.
            if (typeStr?.ToUpper() == FeatureTypeId.SITEFEATURELINE.ToString())
            {
                featureSiteId = ((ObjectIdProxy)_drawingExternalIdCache.FindC3DObject(extIdPointParentSite)).BackingId;

                // When the site from the package is not in this drawing, the site handle
                // remembered from the previous feature line converted by this instance is used
                // instead.
                if (featureSiteId == ObjectId.Null)
                {
                    //The component exist but is not part of the site, in the work file. Then it is added to the site in the next else
                    parentSiteExtId = m_parentSiteId;
                }
            }


            // Falls back to a site found or created by name, so a feature line normally gets a
            // site even without a matching handle.
            if (featureSiteId.IsNull)
            {
                string siteNameStr = GetFeatureAttributeValue(feature, "Site");
                featureSiteId = SiteProvider.GetOrCreateSite(cTs, siteNameStr);
            }

            //Create polyline
            Polyline3d pl = CreatePolylineFromFeature(cTs, feature, scale);

            if (pl != null)
            {
                Site hierarchyParentSite = null;


                // With no stored external id the feature is treated as new and is created with the
                // OBJ_GUID attribute as its id.
                if (externalId == null)
                {
                    if (featureSiteId == ObjectId.Null && hierarchyParentSiteIsValid)
                    {
                        featureSiteId = ((ObjectIdProxy)_siteProvider.FindParentSite(parentSiteExtId)).BackingId;
                        hierarchyParentSite = cTs.GetObject(featureSiteId, OpenMode.ForWrite) as Site;
                    }

                    if (pl != null)
                        CreateFeatureline(cTs, pl, featureSiteId, featurelineGuid, featurelineNameStr, taskGuid, scale, feature);
                }
                else
                {
                    //featurelines from SC fields existing only in next stage, due to returned guids will differ from current ones,
                    //in SC fields component always has to has options: include meaning it's always existed
                    externalId.TaskGuid = taskGuid;
                    // The existing external id replaces OBJ_GUID so the recreated feature line
                    // keeps the id the drawing already knows.
                    featurelineGuid = externalId.ID;

                    ObjectId pointObjectId = ((ObjectIdProxy)_drawingExternalIdCache.FindC3DObject(externalId)).BackingId;

                    if (pointObjectId != ObjectId.Null)
                    {
                        // An existing feature line is replaced rather than updated: its site is
                        // kept, the old entity is erased, and a new one is built from the incoming
                        // geometry.
                        var featureLine = cTs.GetObject(pointObjectId, OpenMode.ForWrite) as FeatureLine;
                        featureSiteId = featureLine.SiteId;

                        if (!featureSiteId.IsNull)
                        {
                            hierarchyParentSite = cTs.GetObject(featureSiteId, OpenMode.ForRead) as Site;
                        }

                        // Erasing before creation frees the name and external id so the new
                        // feature line can take them.
                        featureLine.Erase();
                        featurelineNameStr = DbUtils.GetUniqueName(RXObject.GetClass(typeof(FeatureLine)), requestedNameStr, $"{requestedNameStr}-");

                        CreateFeatureline(cTs, pl, featureSiteId, externalId.ID, featurelineNameStr, taskGuid, scale, feature);
                    }
                    else
                    {
                        if (featureSiteId == ObjectId.Null && hierarchyParentSiteIsValid)
                        {
                            featureSiteId = ((ObjectIdProxy)_siteProvider.FindParentSite(parentSiteExtId)).BackingId;
                            hierarchyParentSite = cTs.GetObject(featureSiteId, OpenMode.ForWrite) as Site;
                        }


                        if (pl != null)
                            CreateFeatureline(cTs, pl, featureSiteId, featurelineGuid, featurelineNameStr, taskGuid, scale, feature);
                    }
                }

                //Update featureline hierarky if necessary
                if (hierarchyParentSite != null)
                {
                    // The handle of the parent site is kept for the next converted feature whose
                    // site handle cannot be resolved.
                    m_parentSiteId = hierarchyParentSite.Handle.Value.ToString();
                }

                // The helper polyline is erased only on this path; when no polyline was built,
                // nothing was added to the drawing.
                pl.Erase();
            }
        }

        /// <summary>
        /// Convert a Featureline from Scale 1:1 to Site
        /// </summary>
        /// <param name="ts"></param>
        /// <param name="c3dObject"></param>
        /// <param name="scale"></param>
        /// <param name="session"></param>
        /// <param name="task"></param>
        /// <returns></returns>
        public override List<Feature> ConvertToQuadri(ITransactionProxy ts, IDBObjectProxy c3dObject, double scale, IQuadriSession session, IQuadriTask task)
        {
            var c3dO = ((DBObjectProxy)c3dObject).BackingDBObject;
            var lstFeature = new List<Feature>();
            var fl = c3dO as FeatureLine;
            // fl is dereferenced without a null check, so this converter must only receive
            // FeatureLine objects.
            var styleName = fl.StyleName;

            // The base curve is used directly when it is a 2D polyline; otherwise the COM object
            // is queried through reflection.
            var pl = fl.BaseCurve as Polyline;

            C3DObject item = null;

            //Polyline feature
            if (pl != null)
            {
                NDAPI_Polyline polyline = new NDAPI_Polyline();

                // Each vertex is scaled about the origin, for example (10, 20, 5) with scale 0.5
                // gives (5, 10, 2.5); the bulge is copied unchanged.
                for (int i = 0, j = pl.NumberOfVertices; i < j; i++)
                {
                    Point3d pt = pl.GetPoint3dAt(i).ScaleBy(scale, Point3d.Origin);
                    polyline.AppendVertex(pt.X, pt.Y, pt.Z, pl.GetBulgeAt(i));
                }

                item = new C3DObject(EntityProxy.ToProxy(fl)
                    , polyline
                    , fl.Name
                    , fl.GetType().Name
                    , fl.Layer
                );
            }
            else
            {
                //This is a fallback if C3D TypeLibrary cannot be found as expected.
                object dS = fl.AcadObject;
                // The single argument array is reused: it first holds the deflection mode for
                // GetPoints, then each point for GetBulgeAtPoint.
                object[] param = {
                    1
                };

                //GetPoints method has 2 arguments of which the 2nd  is 
                //the deflection mode. In AutoCAD the default value for this argument is zero (0)
                var pts = (double[])dS.GetType().InvokeMember("GetPoints",
                    System.Reflection.BindingFlags.InvokeMethod, null, dS, param);

                if (pts != null)
                {
                    NDAPI_Polyline polyline = new NDAPI_Polyline();

                    // GetPoints returns a flat array of x, y, z triples, so a length of 9 gives
                    // three vertices.
                    for (var i = 0; i < pts.Length / 3; i++)
                    {
                        Point3d pt = new Autodesk.AutoCAD.Geometry.Point3d(pts[(i * 3)], pts[(i * 3) + 1], pts[(i * 3) + 2]);

                        Point3d ptScaled = pt.ScaleBy(scale, Point3d.Origin);

                        // The bulge is read at the drawing point, before scaling.
                        param[0] = pt.ToArray();
                        double bulge = (double)dS.GetType().InvokeMember("GetBulgeAtPoint",
                            System.Reflection.BindingFlags.InvokeMethod, null, dS, param);
                        polyline.AppendVertex(ptScaled.X, ptScaled.Y, ptScaled.Z, bulge);
                    }

                    item = new C3DObject(EntityProxy.ToProxy(fl)
                        , polyline
                        , fl.Name
                        , fl.GetType().Name
                        , fl.Layer
                    );
                }
            }

            var doc = Application.DocumentManager.MdiActiveDocument;

            // item is null when neither path produced geometry, so the lines below need one of the
            // two branches to have succeeded.
            item.FeatureId = _externalIdProvider.GetHandleID(DBObjectProxy.ToProxy(fl));
            // The namespace is null when no task is given.
            item.NameSpace = task?.GUID.ToString();

            //Get properties
            List<KeyValuePair<string, string>> attributes = _attributesProvider.GetAttributes(item, new DocumentProxy(doc), scale, IsPlanned);

            //Site attribute
            if (!string.IsNullOrEmpty(m_parentHandleId))
            {
                // The parent site handle is sent so the site relationship can be restored on
                // import through SiteHandleId.
                attributes.Add(new KeyValuePair<string, string>("SiteHandleId", m_parentHandleId));
            }

            var feature = CreateFeature(session, task, item.Data, attributes);
            lstFeature.Add(feature);

            return lstFeature;
        }

        /// <summary>
        /// Create a new C3D featureline from Quadri feature, adds the featureline style if it does not exist.
        /// </summary>
        /// <param name="ts"></param>
        /// <param name="pl"></param>
        /// <param name="siteId"></param>
        /// <param name="flineGuiId"></param>
        /// <param name="name"></param>
        /// <param name="scale"></param>
        /// <param name="taskGuid"></param>
        /// <param name="feature"></param>
        void CreateFeatureline(Transaction ts, Polyline3d pl, ObjectId siteId, string flineGuiId, string name, string taskGuid, double scale, Feature feature)
        {
            //Create id manager
            ExternalIDManager idMgr = new ExternalIDManager();
            Document doc = Application.DocumentManager.MdiActiveDocument;
            ObjectId flineId = ObjectId.Null;


            if (siteId != ObjectId.Null)
            {
                // With a site the feature line is created on it; otherwise it is created as a
                // siteless feature line.
                flineId = FeatureLine.Create(name, pl.ObjectId, siteId);
            }
            else
            {
                flineId = FeatureLine.Create(name, pl.ObjectId);
            }

            //Get actual feature line           
            if (flineId != ObjectId.Null)
            {
                var fline = ts.GetObject(flineId, OpenMode.ForWrite) as FeatureLine;

                if (fline != null)
                {
                    FeatureLineStyleCollection featureLineStyles = CivilApplication.ActiveDocument.Styles.FeatureLineStyles;
                    if (featureLineStyles != null)
                    {
                        // An empty style name falls back to the default style, and a missing style
                        // is added by name so the assignment never refers to an absent style.
                        if (string.IsNullOrEmpty(m_styleName))
                            m_styleName = DEFAULT_STYLE;

                        // m_styleName is per instance state set from the current feature before
                        // each creation, so it must be assigned before this method runs.
                        ObjectId featureLineStyleId = featureLineStyles.Contains(m_styleName) ?
                            featureLineStyles[m_styleName] : featureLineStyles.Add(m_styleName);

                        fline.StyleId = featureLineStyleId;
                    }

                    //Set layer                
                    SetC3dObjectLayer(new TransactionProxy(ts), EntityProxy.ToProxy(fline), new DocumentProxy(doc));

                    // apply attributes if any, each feature line has it's own unique settings
                    _attributesProvider.SetAttribute2C3dObject(DisplayTag, feature, EntityProxy.ToProxy(fline), new DocumentProxy(doc)
                        , new TransactionProxy(ts), scale, IsPlanned);

                    //Create external Id
                    ExternalID externalId = new ExternalID(flineGuiId, taskGuid);

                    //Store external id        
                    idMgr.StoreExternalID(DBObjectProxy.ToProxy(fline), externalId);
                }
            }

            _logger.Log($"Create: FeatureLine {name}(s)", LogEntryType.TRACE);

        }

        /// <summary>
        /// Intitialize a polyline from read feature
        /// </summary>
        /// <param name="ts"></param>
        /// <param name="feature"></param>
        /// <param name="scale"></param>
        /// <returns></returns>
        private Polyline3d CreatePolylineFromFeature(Transaction ts, Feature feature, double scale)
        {
            // Only multi-geometry features are handled; any other geometry yields null and no
            // feature line is created.
            NDAPI_MultiGeometry multiGeom = feature.Geometry as NDAPI_MultiGeometry;

            if (multiGeom != null)
            {
                Document doc = Application.DocumentManager.MdiActiveDocument;
                Point3dCollection verts = new Point3dCollection();

                foreach (Cyvovo.Novapoint.Service.Geometry.Geometry geom in multiGeom.Geometries)
                {
                    NDAPI_Polyline polyLine = null;
                    // A design curve contributes its computed curve; a plain polyline is used as
                    // is.
                    if (geom is NDAPI_Polyline)
                    {
                        polyLine = geom as NDAPI_Polyline;
                    }

                    NDAPI_DesignCurve dc = geom as NDAPI_DesignCurve;

                    if (dc != null)
                        polyLine = dc.ComputedCurve;

                    // Only the first geometry that gives a polyline is used; later parts of the
                    // multi-geometry are ignored.
                    if (polyLine != null)
                    {
                        foreach (PolylineVertex vert in polyLine.Vertices)
                        {
                            // Incoming coordinates are multiplied by scale, for example x = 100
                            // with scale 2 gives 200.
                            verts.Add(new Point3d(vert.X * scale, vert.Y * scale, vert.Z * scale));
                        }

                        //Polyline
                        var rec = (BlockTableRecord)ts.GetObject(doc.Database.CurrentSpaceId, OpenMode.ForWrite);
                        // The polyline is open and added to the current space in this transaction,
                        // because FeatureLine.Create needs an existing database entity.
                        Polyline3d pl = new Polyline3d(Poly3dType.SimplePoly, verts, false);
                        rec.AppendEntity(pl);
                        ts.AddNewlyCreatedDBObject(pl, true);

                        return pl;
                    }
                }
            }

            return null;
        }
    }
}
