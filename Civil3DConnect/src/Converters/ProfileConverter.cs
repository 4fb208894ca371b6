/*
 * Exports Civil 3D finished-ground and corridor-feature profiles as design-curve features, and
 * imports such features back as layout profiles under a given alignment. Export pairs the
 * horizontal segments of MainAlignDesignCurve, which a caller must set first, with one vertical
 * element per PVI, then tags the feature as an alignment. UpdateProfile finds the target profile
 * by the feature's external ID, then by its OBJ_GUID, and creates a profile only when both fail;
 * each path ends in UpdateProfileGeometry. UpdateProfile also stores the parent alignment in
 * m_parentAlignment, which CreateProfilePVI reads to clamp end stations.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using Civil3DConnect.Entities;
using Civil3DConnect.Proxies;
using Microsoft.CSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Quadri.ConnectorCommon.Logging;
using Brimeto.Quadri.ConnectorCommon.Quadri;
using Cyvovo.Novapoint.Service;
using Cyvovo.Novapoint.Service.Geometry;
using Novapoint.Service.TaskConnector;
using Alignment = Autodesk.Civil.DatabaseServices.Alignment;

namespace Civil3DConnect.Converters
{
    internal class ProfileConverter : ObjectConverter
    {
        public const string TAG = "Profile";

        private readonly ILogger _logger;
        private readonly IEntityAttributesProvider _attributesProvider;
        private readonly IExternalIDProvider _externalIdProvider;
        /// <summary>
        /// Parent alignment of the profile being imported. UpdateProfile sets it and
        /// CreateProfilePVI reads it to clamp start and end stations, so it must be set before any
        /// PVI is added.
        /// </summary>
        private Alignment m_parentAlignment;

        public ProfileConverter(ILogger logger, IEntityAttributesProvider attributesProvider, IExternalIDProvider externalIdProvider, IDrawingExternalIDCache drawingExternalIdCache)
        {
            _logger = logger;
            _attributesProvider = attributesProvider;
            _externalIdProvider = externalIdProvider;
            _drawingExternalIdCache = drawingExternalIdCache;
        }

        /// <summary>
        /// Set to true once ConvertToQuadri produces at least one feature; the code here only ever
        /// sets it to true.
        /// </summary>
        public bool IsAlignmentCreated { get; set; }

        /// <summary>
        /// Horizontal geometry of the main alignment. ConvertToQuadri exports nothing while this is
        /// null, and each exported profile reuses its HorizontalSegments.
        /// </summary>
        public NDAPI_DesignCurve MainAlignDesignCurve { get; set; }

        public override string DisplayTag => TAG;

        /// <summary>
        /// Does nothing for profiles; import goes through UpdateProfile.
        /// </summary>
        public override void ConvertToC3D(ITransactionProxy ts, Feature feature, IDocumentProxy doc, double scale, string taskGuid)
        {
        }

        public override List<Feature> ConvertToQuadri(ITransactionProxy ts, IDBObjectProxy c3dObject, double scale, IQuadriSession session, IQuadriTask task)
        {
            Transaction backTransAction = ((TransactionProxy)ts).BackingTransaction;
            var backingDBObject = ((DBObjectProxy)c3dObject).BackingDBObject;
            try
            {
                var result = new List<Feature>();
                var profile = backingDBObject as Profile;
                if (profile != null)
                {
                    // Only finished-ground and corridor-feature profiles are exported; every other
                    // profile type yields an empty list.
                    if ((profile.ProfileType == ProfileType.FG) || (profile.ProfileType == ProfileType.CorridorFeature))
                    {
                        var designCurveGeometry = new NDAPI_DesignCurve();
                        if (MainAlignDesignCurve != null)
                        {
                            designCurveGeometry.HorizontalSegments = MainAlignDesignCurve.HorizontalSegments;
                            designCurveGeometry.VerticalSegments = new List<VerticalAlignmentPIElement>();
                            // Iterate through profile PVIs and extract data
                            foreach (ProfilePVI pvi in profile.PVIs)
                            {
                                var verticalSegment = new VerticalAlignmentPIElement();
                                designCurveGeometry.VerticalSegments.Add(verticalSegment);
                                // Station and elevation are both multiplied by scale, and the
                                // elements are added in the profile's PVI order.
                                verticalSegment.Height = pvi.Elevation * scale;
                                verticalSegment.Station = pvi.Station * scale;
                                switch (pvi.PVIType)
                                {
                                    case ProfileEntityType.Circular:
                                        var arc = (ProfileCircular)pvi.VerticalCurve;
                                        verticalSegment.Radius = arc.Radius * scale;
                                        break;

                                    case ProfileEntityType.ParabolaAsymmetric:
                                        var asymmParabola = (ProfileParabolaAsymmetric)pvi.VerticalCurve;
                                        // Asymmetric parabolas carry a K value, which is stored as
                                        // K × 100 in Radius. For example, K = 30 at scale 1 gives
                                        // Radius 3000; SetRadiusForProfileCurve divides by 100 on
                                        // the way back.
                                        verticalSegment.Radius = asymmParabola.K * 100 * scale;
                                        break;

                                    case ProfileEntityType.ParabolaSymmetric:
                                        var symmParabola = (ProfileParabolaSymmetric)pvi.VerticalCurve;
                                        verticalSegment.Radius = symmParabola.Radius * scale;
                                        break;

                                    // Tangent PVIs leave Radius unset.
                                    case ProfileEntityType.Tangent:
                                        var tangent = (ProfileTangent)pvi.VerticalCurve;
                                        break;

                                    default:
                                        break;
                                }
                            }
                            // The alignment supplies the feature's proxy, name prefix, type name,
                            // layer and start station. A profile whose alignment does not open as
                            // an Alignment yields no feature.
                            var alignment = backTransAction.GetObject(profile.AlignmentId, OpenMode.ForRead) as Alignment;
                            if (alignment != null)
                            {
                                // Name joins the two names with a hyphen, e.g. alignment "Main"
                                // and profile "FG1" give "Main-FG1".
                                var profileObject = new C3DObject(
                                    alignment.ToProxy(),
                                    designCurveGeometry,
                                    alignment.Name + "-" + profile.Name,
                                    alignment.GetType().Name,
                                    alignment.Layer
                                );
                                var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                                // FeatureId comes from the profile's handle, not the alignment's,
                                // and is also written below as the __ALIGNMENTMAPPING__ tag.
                                profileObject.FeatureId = _externalIdProvider.GetHandleID(DBObjectProxy.ToProxy(profile));
                                var alignmentType = (int)alignment.AlignmentType;
                                profileObject.NameSpace = task?.GUID.ToString();
                                // The start station is scaled here and formatted below in the
                                // document's station units.
                                var startStation = alignment.StartingStation * scale;
                                var docProxy = new DocumentProxy(doc);
                                var tags = _attributesProvider.GetAttributes(profileObject, docProxy, scale, IsPlanned);
                                // Fixed tags mark the feature as an alignment design type and
                                // carry the numeric alignment type, the combined name and the
                                // profile's handle ID.
                                tags.Add(new KeyValuePair<string, string>("__DESIGNTYPE__", "__ALIGNMENT__"));
                                tags.Add(new KeyValuePair<string, string>("AlignmentType", alignmentType.ToString()));
                                tags.Add(new KeyValuePair<string, string>("__ALIGNMENTNAME__", profileObject.Name));
                                tags.Add(new KeyValuePair<string, string>("__ALIGNMENTMAPPING__", profileObject.FeatureId));
                                tags.Add(new KeyValuePair<string, string>("StartStation", NameValueUtils.ToString(startStation, docProxy, CivilUnitType.Station)));
                                var feat = CreateFeature(session, task, profileObject.Data, tags);
                                result.Add(feat);
                            }
                        }
                    }
                }
                if (result.Count > 0)
                    IsAlignmentCreated = true;
                return result;
            }
            catch
            {
                // Any exception returns null rather than a partial list; SiteConverter's child
                // loop skips null results.
                return null;
            }
        }

        /// <summary>
        /// Imports one feature into a profile under alignment and returns without effect when
        /// either is null.
        /// </summary>
        public void UpdateProfile(Transaction ts, Feature feature, Alignment alignment, Document doc, double scale, String taskGuid)
        {
            if (feature == null) return;
            if (alignment == null) return;
            ExternalID id = _externalIdProvider.GetID(feature);
            var guiId = GetFeatureAttributeValue(feature, "OBJ_GUID");
            // Must be set before any path below reaches CreateProfilePVI.
            m_parentAlignment = alignment;

            IObjectIdProxy objectId = null;

            // Without an external ID, the feature is matched through its OBJ_GUID attribute, and a
            // profile is created only when no existing profile matches.
            if (id == null)
            {
                if (!FindAndUpdateObjectByFeatureGuid(ts, feature, doc, scale, guiId, alignment, taskGuid))
                    objectId = CreateProfile(ts, feature, doc, scale, guiId, alignment, taskGuid);
            }
            else
            {
                // The stored ID is retagged with the current task, and its ID replaces the
                // OBJ_GUID value for the GUID fallback further down.
                id.TaskGuid = taskGuid;
                guiId = id.ID;
                objectId = _drawingExternalIdCache.FindC3DObject(id);
                var ObjID = ((ObjectIdProxy)_drawingExternalIdCache.FindC3DObject((id))).BackingId;
                // A profile the cache resolves is updated in place; otherwise the same GUID
                // lookup, then creation, applies as in the branch above.
                if (ObjID != ObjectId.Null)
                {
                    var profile = ts.GetObject(ObjID, OpenMode.ForWrite) as Profile;
                    if (profile != null)
                    {
                        UpdateProfileGeometry(ts, feature, doc, scale, profile, alignment);
                        _logger.Log("Update: Profile " + profile.Name + "(s)", LogEntryType.Information);
                    }
                }
                else if (!FindAndUpdateObjectByFeatureGuid(ts, feature, doc, scale, guiId, alignment, taskGuid))
                {
                    objectId = CreateProfile(ts, feature, doc, scale, guiId, alignment, taskGuid);
                }
            }

            //attributes:
            if (!objectId.IsNull())
            {
                // Copies the feature's attributes onto the drawing object whose ID was created or
                // resolved above.
                var objectForWrite = objectId.GetObjectForWrite();
                _attributesProvider.SetAttribute2C3dObject(DisplayTag, feature, objectForWrite, new DocumentProxy(doc), new TransactionProxy(ts), scale, IsPlanned);
            }
        }

        /// <summary>
        /// Writes the feature's vertical segments, sorted by station, into the profile's PVI
        /// collection. Only design curves inside a multi-geometry are read; any other geometry
        /// leaves the profile unchanged.
        /// </summary>
        public void UpdateProfileGeometry(Transaction ts, Feature feature, Document doc, double scale, Profile profile, Alignment alignment)
        {
            if (profile == null) return;
            var count = profile.PVIs.Count;
            var pviCollection = profile.PVIs;
            var multiGeometry = feature.Geometry as NDAPI_MultiGeometry;
            if (multiGeometry != null)
            {
                foreach (var g in multiGeometry.Geometries)
                {
                    var designcurveGeometry = g as NDAPI_DesignCurve;
                    if (designcurveGeometry != null)
                    {
                        // Sorting by station gives the first and last elements the start and end
                        // roles used below.
                        var verSegments = designcurveGeometry.VerticalSegments.OrderBy(x => x.Station).ToList();
                        if (count == 0)
                        {
                            // An empty profile gets its start and end PVIs first, so that both can
                            // be clamped to the alignment's range, and then the interior ones in
                            // station order.
                            CreateProfilePVI(pviCollection, verSegments[0], scale, PVIPosition.Start);
                            CreateProfilePVI(pviCollection, verSegments[verSegments.Count - 1], scale, PVIPosition.End);
                            for (int i = 1; i < verSegments.Count - 1; i++)
                            {
                                var segment = verSegments[i];
                                CreateProfilePVI(pviCollection, segment, scale);
                            }
                        }
                        else
                        {
                            // With equal counts, PVIs are matched by index and edited in place. A
                            // scaled station past the alignment's end is clamped, e.g. 1250 on an
                            // alignment ending at 1200 becomes 1200.
                            if (verSegments.Count == count)
                            {
                                for (int i = 0; i < count; i++)
                                {
                                    var pvi = pviCollection[i];
                                    var seg = verSegments[i];
                                    if (seg.Station * scale > alignment.EndingStation)
                                    {
                                        pvi.Station = alignment.EndingStation;
                                    }
                                    else
                                    {
                                        pvi.Station = seg.Station * scale;
                                    }
                                    pvi.Elevation = seg.Height * scale;
                                    SetRadiusForProfileCurve(seg, pvi, scale);
                                }
                            }
                            else
                            {
                                // Otherwise the interior PVIs are removed from the back so that
                                // lower indices stay valid. For count = 5 this removes indices 3,
                                // 2 and 1, leaving the two end PVIs, which are then updated before
                                // the new interior PVIs are added.
                                for (int i = count - 2; i >= 1; i--)
                                {
                                    pviCollection.RemoveAt(i);
                                }
                                // With a single existing PVI, lastIndex is 0, so the last
                                // segment's values are written over the first's.
                                var lastIndex = pviCollection.Count - 1;
                                pviCollection[0].Station = verSegments[0].Station * scale;
                                pviCollection[0].Elevation = verSegments[0].Height * scale;
                                SetRadiusForProfileCurve(verSegments[0], pviCollection[0], scale);
                                pviCollection[lastIndex].Station = verSegments[verSegments.Count - 1].Station * scale;
                                pviCollection[lastIndex].Elevation = verSegments[verSegments.Count - 1].Height * scale;
                                SetRadiusForProfileCurve(verSegments[verSegments.Count - 1], pviCollection[lastIndex], scale);
                                for (int i = 1; i < verSegments.Count - 1; i++)
                                {
                                    var segment = verSegments[i];
                                    CreateProfilePVI(pviCollection, segment, scale);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates a layout profile on the alignment's layer under a unique name built from the
        /// alignment name. It records guid and taskGuid as the profile's external ID, then fills in
        /// the geometry.
        /// </summary>
        private IObjectIdProxy CreateProfile(Transaction ts, Feature feature, Document doc, double scale, string guid, Alignment parentAlignment, String taskGuid)
        {
            var civilDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;
            string name = parentAlignment.Name + " - Profile";
            var uniqueName = DbUtils.GetUniqueName(Autodesk.AutoCAD.Runtime.RXObject.GetClass(typeof(Profile)), name, "");
            var layerId = parentAlignment.LayerId;
            // Falls back to the first profile style when "Design Profile" is absent; the label set
            // follows the same rule with "Complete Label Set".
            ObjectId styleId = ((TreeNodeCollectionBase)civilDoc.Styles.ProfileStyles).Contains("Design Profile") ? civilDoc.Styles.ProfileStyles["Design Profile"] : civilDoc.Styles.ProfileStyles[0];
            ObjectId labelStyleId = ((TreeNodeCollectionBase)civilDoc.Styles.LabelSetStyles.ProfileLabelSetStyles).Contains("Complete Label Set") ? civilDoc.Styles.LabelSetStyles.ProfileLabelSetStyles["Complete Label Set"] : civilDoc.Styles.LabelSetStyles.ProfileLabelSetStyles[0];
            var CreatededCosted = new ExternalIDManager();
            var profileId = Profile.CreateByLayout(uniqueName, parentAlignment.Id, layerId, styleId, labelStyleId);
            Profile profile = ts.GetObject(profileId, OpenMode.ForWrite) as Profile;
            ExternalID exID = new ExternalID(guid, taskGuid);
            // The external ID is attached to the new profile before its geometry is written.
            CreatededCosted.StoreExternalID(DBObjectProxy.ToProxy(profile), exID);
            UpdateProfileGeometry(ts, feature, doc, scale, profile, parentAlignment);
            _logger.Log("Create: Profile " + profile.Name + "(s)", LogEntryType.Information);
            return new ObjectIdProxy(profileId);
        }

        /// <summary>
        /// Adds one PVI. A non-zero scaled radius adds a curved PVI at the given station without
        /// clamping. A plain PVI marked Start or End is moved onto the alignment's StartingStation
        /// or EndingStation when it lies outside that range.
        /// </summary>
        private void CreateProfilePVI(ProfilePVICollection pvis, VerticalAlignmentPIElement segment, double scale, PVIPosition position = PVIPosition.None)
        {
            if (pvis == null || segment == null) return;
            var station = segment.Station * scale;
            var elevation = segment.Height * scale;
            var curveRadius = segment.Radius * scale;
            if (curveRadius != 0)
            { pvis.AddPVIArc(station, elevation, curveRadius); }
            else
            {
                // e.g. an End PVI at 1210 on an alignment ending at 1200 is added at 1200.
                if (position == PVIPosition.End && station > m_parentAlignment.EndingStation)
                {
                    pvis.AddPVI(m_parentAlignment.EndingStation, elevation);
                    return;
                }
                if (position == PVIPosition.Start && station < m_parentAlignment.StartingStation)
                {
                    pvis.AddPVI(m_parentAlignment.StartingStation, elevation);
                    return;
                }
                pvis.AddPVI(station, elevation);
            }
        }

        /// <summary>
        /// Looks up the drawing objects linked to guiId and the task, and updates the first one
        /// that is a Profile. Returns false when none of them is.
        /// </summary>
        private bool FindAndUpdateObjectByFeatureGuid(Transaction ts, Feature feature, Document doc, double scale, string guiId, Alignment alignment, String taskGuid)
        {
            ExternalID exID = new ExternalID(guiId, taskGuid);
            var objectids = ((ObjectIdCollectionProxy)(_drawingExternalIdCache.FindLinearElementObj(exID))).BackingCollection;
            if (objectids != null)
            {
                foreach (ObjectId obj_id in objectids)
                {
                    var profile = ts.GetObject(obj_id, OpenMode.ForWrite) as Profile;
                    if (profile != null)
                    {
                        UpdateProfileGeometry(ts, feature, doc, scale, profile, alignment);
                        _logger.Log("Update: Profile " + profile.Name + "(s)", LogEntryType.Information);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Writes the element's radius back onto an existing PVI's curve; tangent PVIs have no
        /// curve and are left alone. For an asymmetric parabola, Radius 3000 at scale 1 gives K =
        /// 30, the inverse of the export step.
        /// </summary>
        private void SetRadiusForProfileCurve(VerticalAlignmentPIElement verPI, ProfilePVI pvi, double scale)
        {
            switch (pvi.PVIType)
            {
                case ProfileEntityType.Circular:
                    ((ProfileCircular)pvi.VerticalCurve).Radius = verPI.Radius * scale;
                    break;

                case ProfileEntityType.ParabolaAsymmetric:
                    ((ProfileParabolaAsymmetric)pvi.VerticalCurve).K = (verPI.Radius / 100) * scale;
                    break;

                case ProfileEntityType.ParabolaSymmetric:
                    ((ProfileParabolaSymmetric)pvi.VerticalCurve).Radius = verPI.Radius * scale;
                    break;
            }
        }
    }
}
