/*
 * Moves road alignments in both directions between a Civil 3D drawing and service features.
 * ConvertToC3D looks for an existing alignment through the drawing's external-id cache, falls back
 * to a GUID-keyed lookup, and only then creates a new alignment in a site. UpdateAlignmentGeometry
 * then rebuilds the horizontal entities from a design curve in two passes, fixed lines and arcs
 * first and spirals second, and hands any vertical segments to ProfileConverter. ConvertToQuadri
 * does the reverse: it walks the entity chain from its head, numbers every piece, splits full
 * circles and expands compound entities into their sub-entities, and exports profiles, a
 * standalone alignment feature or both. All shared state is the set of read-only services passed
 * to the constructor, which every path uses.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DataShortcuts;
using Autodesk.Civil.DatabaseServices;
using Civil3DConnect.Entities;
using Civil3DConnect.Proxies;
using Civil3DConnect;
using Civil3DConnect.Converters;
using Novapoint.Service.TaskConnector;
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Quadri.ConnectorCommon.Logging;
using Brimeto.Quadri.ConnectorCommon.Quadri;
using Cyvovo.Novapoint.Service;
using Cyvovo.Novapoint.Service.Geometry;
using ServiceFeature = Novapoint.Service.TaskConnector.Feature;
using Alignment = Autodesk.Civil.DatabaseServices.Alignment;

namespace Civil3DConnect.Converters
{
    /// <summary>
    /// Converts alignments in both directions. Its services are stored once and never replaced, so
    /// one instance can serve several calls. A fresh ProfileConverter or StationEquationConverter
    /// is built from those same services whenever profiles or station equations are handled.
    /// </summary>
    class AlignmentConverter : ObjectConverter
    {
        /// <summary>
        /// Returned as DisplayTag, which is passed as the tag to the attributes provider when
        /// attributes are written to an imported object.
        /// </summary>
        public const string TAG = "Alignment";

        /// <summary>
        /// Receives the create and update messages written during import.
        /// </summary>
        private readonly ILogger _logger;

        /// <summary>
        /// Reads feature attributes for export and writes them onto drawing objects after import.
        /// </summary>
        private readonly IEntityAttributesProvider _attributesProvider;

        /// <summary>
        /// Gives the external id of an incoming feature, which may be null, and the handle-based id
        /// used as FeatureId on export.
        /// </summary>
        private readonly IExternalIDProvider _externalIdProvider;

        /// <summary>
        /// Turns single alignment entities and sub-entities into HorizontalAlignmentElement values
        /// during export.
        /// </summary>
        private readonly IC3DReader _c3DReader;

        /// <summary>
        /// Only stores its arguments. The cache and reader are also handed on to the
        /// ProfileConverter and StationEquationConverter instances that this class creates.
        /// </summary>
        public AlignmentConverter(ILogger logger, IEntityAttributesProvider attributesProvider,
            IExternalIDProvider externalIdProvider,
                IDrawingExternalIDCache drawingExternalIdCache,
            IC3DReader c3dReader
            )
        {
            _logger = logger;
            _attributesProvider = attributesProvider;
            _externalIdProvider = externalIdProvider;
            _drawingExternalIdCache = drawingExternalIdCache;
            _c3DReader = c3dReader;
        }

        /// <summary>
        /// This is the tag passed to SetAttribute2C3dObject, so imported alignments get attributes
        /// under the "Alignment" tag.
        /// </summary>
        public override string DisplayTag => TAG;

        /// <summary>
        /// Imports one feature into the drawing. An alignment is found by its external id, then by
        /// the feature GUID; only if both fail is a new one created in the named site. Attributes
        /// are then written to whichever object was created.
        /// </summary>
        public override void ConvertToC3D(ITransactionProxy ts,
                        ServiceFeature feature, IDocumentProxy doc, double scale, string taskGuid)
        {
            // ts and doc must be the concrete proxy types. An `as` cast on any other
            // implementation yields null, and reading its Backing member then throws.
            var transaction = (ts as Proxies.TransactionProxy).BackingTransaction;
            var document = (doc as Proxies.DocumentProxy).BackingDocument;

            // A null feature is ignored. Note that the proxies are already unwrapped above, before
            // this check.
            if (feature == null)
            {
                return;
            }

            // GetID can return null, and that null chooses the GUID-only branch below.
            var EXTERNAL_ID = _externalIdProvider.GetID(feature);
            // The name comes from the OBJ_NAME attribute and is used only if a new alignment has
            // to be created.
            string NAME = GetFeatureAttributeValue(feature, "OBJ_NAME");

            // The OBJ_GUID attribute is the lookup key for features without an external id. It is
            // also the GUID stored on a newly created alignment.
            string guiId = GetFeatureAttributeValue(feature, "OBJ_GUID");

            // The name is made unique among alignments before use. This only matters when a new
            // alignment is created.
            NAME = DbUtils.GetUniqueName(RXObject.GetClass(typeof(Alignment)), NAME);
            // Stays null unless the cache finds an object or CreateAlignment runs, and that
            // decides whether attributes are written at the end.
            IObjectIdProxy id = null;

            // A feature without an external id is matched on its OBJ_GUID attribute instead.
            if (EXTERNAL_ID == null)
            {
                // Every alignment the cache holds under this GUID and task is updated. A new
                // alignment is created only when none is updated.
                if (!FindAndUpdateObjectByFeatureGuid(transaction, feature, document, scale, guiId, taskGuid))
                {
                    // The target site is named by the feature's Site attribute and is fetched or
                    // created in this transaction.
                    string Site = GetFeatureAttributeValue(feature, "Site");
                    var siteId = SiteProvider.GetOrCreateSite(transaction, Site);
                    id = CreateAlignment(transaction, feature, document, scale, NAME, guiId, taskGuid, siteId);

                }

            }
            else
            {
                // The task GUID is set on the external id before the cache lookup, so the lookup
                // is scoped to the current task.
                EXTERNAL_ID.TaskGuid = taskGuid;
                // From here on, the external id replaces the OBJ_GUID attribute as the key,
                // including for the fallback lookup and for creation below.
                guiId = EXTERNAL_ID.ID;
                // The cache may find an alignment or one of its profiles. A null id means no
                // drawing object is linked yet.
                id = _drawingExternalIdCache.FindC3DObject(EXTERNAL_ID);

                // This relies on FindC3DObject returning an ObjectIdProxy. A proxy that wraps a
                // null id sends control to the GUID fallback further down.
                var objId = (id as Proxies.ObjectIdProxy).BackingId;

                if (!objId.IsNull)
                {
                    // The object is opened for write so its entities can be replaced. The `as`
                    // cast gives null when the cached id belongs to something other than an
                    // alignment.
                    var alignment = transaction.GetObject(objId, OpenMode.ForWrite) as Alignment;
                    if (alignment != null)
                    {

                        UpdateAlignmentGeometry(transaction, feature, document, scale, alignment, taskGuid);
                        // Only this cache-hit path and the GUID path log an update. The profile
                        // path below updates without logging.
                        _logger.Log("Update Alignment: " + alignment.Name + "(s)", LogEntryType.INFORMATION);
                    }
                    else
                    {
                        // A cached id can point at a profile. In that case the profile's parent
                        // alignment receives the new geometry, and id still holds the profile's
                        // id, so the attribute step below writes to the profile and not the
                        // alignment.
                        var prof = transaction.GetObject(objId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Profile;
                        if (prof != null)
                        {
                            var aliId = prof.AlignmentId;
                            // The parent alignment is opened for write through the profile's
                            // AlignmentId.
                            var alig = transaction.GetObject(aliId, OpenMode.ForWrite) as Alignment;
                            UpdateAlignmentGeometry(transaction, feature, document, scale, alig, taskGuid);

                        }

                    }
                }
                else
                {
                    // This is the same fallback as the GUID-only branch, but here it is keyed on
                    // the external id's ID string, which also becomes the GUID stored if creation
                    // follows.
                    if (!FindAndUpdateObjectByFeatureGuid(transaction, feature, document, scale, guiId, taskGuid))
                    {
                        string Site = GetFeatureAttributeValue(feature, "Site");
                        var siteId = SiteProvider.GetOrCreateSite(transaction, Site);
                        id = CreateAlignment(transaction, feature, document, scale, NAME, guiId, taskGuid, siteId);
                    }
                }

            }

            // Attributes are only written when a new alignment was created here or the cache
            // returned an id. An update found by GUID leaves id null, so no attributes are written
            // on that path.
            if (id?.IsNull() == false)
            {
                // The object is opened for write through the proxy transaction, which wraps the
                // same transaction used above.
                var c3dObject = ts.GetObjectForWrite(id);
                // IsPlanned comes from the base class and is passed unchanged to the attributes
                // provider.
                _attributesProvider.SetAttribute2C3dObject(DisplayTag, feature, c3dObject, doc, ts, scale, IsPlanned );

            }
        }

        /// <summary>
        /// convert from c3d to feature
        /// </summary>
        public override List<ServiceFeature> ConvertToQuadri(ITransactionProxy ts, IDBObjectProxy c3dObject,
                            double scale, IQuadriSession session, IQuadriTask task)
        {
            // The same concrete proxy types are expected as in ConvertToC3D.
            var transaction = (ts as Proxies.TransactionProxy).BackingTransaction;
            var dbObject = (c3dObject as Proxies.DBObjectProxy).BackingDBObject;
            // Set only from ProfileConverter after profiles are exported. While it stays false, a
            // standalone alignment feature is emitted further down.
            bool IsAlignmentCreated = false;
            var features = new List<ServiceFeature>();

            // Anything that is not an alignment falls through and returns an empty list.
            if (dbObject is Alignment alignment)
            {
                var name = alignment.Name;

                // This method adds only horizontal segments itself. The vertical list starts
                // empty.
                NDAPI_DesignCurve designCurve = new NDAPI_DesignCurve
                {
                    HorizontalSegments = new List<HorizontalAlignmentElement>(),
                    VerticalSegments = new List<VerticalAlignmentPIElement>(),
                };
                // Maps EntityId to entity so that each EntityAfter id can be turned back into its
                // entity while walking the chain.
                var idHashes = new Dictionary<int, AlignmentEntity>();

                AlignmentEntity first = null;
                // Collects every entity by its id and finds the head of the chain, which is the
                // one whose EntityBefore lookup throws. Collection order is not relied on for the
                // export order.
                foreach (AlignmentEntity entity in alignment.Entities)
                {
                    // Dictionary.Add throws if two entities report the same EntityId.
                    idHashes.Add(entity.EntityId, entity);

                    // Once the head is known, the remaining entities are only collected and not
                    // probed again.
                    if (first == null)
                    {
                        try
                        {
                            // Only the thrown exception matters here; the value read is discarded.
                            var prev = entity.EntityBefore;
                        }
                        catch (EntityNotFoundException)
                        {
                            first = entity;
                        }
                    }
                }
                // Element numbers start at 1 and rise by one for every exported piece,
                // sub-entities included. The importer sorts by ElementNo, so this numbering fixes
                // the rebuild order.
                int index = 1;
                // Each pass converts the current entity, then steps to its successor. If no head
                // was found, first stays null, the loop never runs and the design curve remains
                // empty.
                while (first != null)
                {
                        // Entity types without a case add nothing, but the walk still moves on to
                        // the next entity.
                        var type = first.EntityType;
                        switch (type)
                        {
                            case AlignmentEntityType.Arc:
                                var curve = (AlignmentArc)first;
                                // End and start points are compared to detect a closed circle
                                // before any scaling is applied.
                                var cp = curve.EndPoint;
                                // A closed circle comes back as an arc whose end point equals its
                                // start point, so it is exported as three equal 120-degree arcs,
                                // since a single arc cannot carry a full turn.
                                if (cp.GetDistanceTo(curve.StartPoint) < 0.00001)
                                {
                                        // Degrees to radians: 120 * π/180 ≈ 2.0944, so the three
                                        // pieces cover 0–120, 120–240 and 240–360 degrees.
                                        // The pieces turn the same way as the circle.
                                        var an = (curve.Clockwise ? -120 : 120)*0.017453292519943295;
                                        // The centre is the arc's own centre, scaled, and the first
                                        // piece starts at the angle of the start point around it.
                                        cp = curve.CenterPoint;
                                        // a0 uses the unscaled start point and centre. Angles do
                                        // not change under uniform scaling, so the unscaled values
                                        // give the same angle.
                                        double a0 = Math.Atan2(curve.StartPoint.Y - cp.Y, curve.StartPoint.X - cp.X);
                                        // Scaling about the origin matches the scaling of the
                                        // radius terms below, so every piece's end points land on
                                        // the scaled circle.
                                        cp = cp.ScaleBy(scale, Point2d.Origin);
                                        double cx = cp.X;
                                        double cy = cp.Y;
                                        // The arc's station range is split into three equal station ranges.
                                        // With stations 0 to 300 and scale 1, the pieces run 0–100,
                                        // 100–200 and 200–300.
                                        var length = (curve.EndStation - curve.StartStation) / 3 * scale;
                                        // For example, radius 10, centre (0,0), start (10,0),
                                        // counter-clockwise, scale 1: piece 0 runs from (10,0) to
                                        // about (-5,8.66), piece 1 to about (-5,-8.66), and piece
                                        // 2 back to (10,0). All three carry FromRadius -10.
                                        for (int i = 0; i < 3; i++)
                                        {
                                            // Each piece takes its own element number, so a circle
                                            // uses three consecutive numbers.
                                            var hseg = new HorizontalAlignmentElement
                                            {
                                                ElementNo = index++,
                                            };

                                            // sx and sy are the start offset from the centre at
                                            // angle a0 + an·i, and ex and ey the end offset at the
                                            // next multiple. Each is scaled like the centre.
                                            double sx = curve.Radius * Math.Cos(a0 + an * i) * scale;
                                            double sy = curve.Radius * Math.Sin(a0 + an * i) * scale;
                                            double ex = curve.Radius * Math.Cos(a0 + an * (i + 1)) * scale;
                                            double ey = curve.Radius * Math.Sin(a0 + an * (i + 1)) * scale;

                                            hseg.StartX = (cx + sx);
                                            hseg.StartY = (cy + sy);
                                            // Stations are scaled and then stepped by one third of
                                            // the scaled span, so the pieces cover the original
                                            // station range end to end.
                                            hseg.FromStation = curve.StartStation * scale + length * i;
                                            // The radius is written negative on both ends for a
                                            // counter-clockwise circle and positive for a clockwise
                                            // one, as the import side reads a positive FromRadius
                                            // as clockwise.
                                            hseg.FromRadius = (curve.Clockwise ? 1 : -1) * curve.Radius * scale;

                                            hseg.ToRadius = (curve.Clockwise ? 1 : -1) * curve.Radius * scale;
                                            hseg.EndX = (cx + ex);
                                            hseg.EndY = (cy + ey);
                                            hseg.ToStation = curve.StartStation * scale + length * (i + 1);

                                            designCurve.HorizontalSegments.Add(hseg);

                                        }
                                      
                                }
                                else
                                {
                                    // An ordinary arc is one element. index++ passes the current
                                    // number and then advances it.
                                    designCurve.HorizontalSegments.Add(_c3DReader.ConvertAlignmentEnt(first, index++, scale));
                                }
                    
                                break;
                            case AlignmentEntityType.Line:
                            case AlignmentEntityType.Spiral:
                                // Lines and simple spirals map one to one onto elements through
                                // the reader.
                                designCurve.HorizontalSegments.Add(_c3DReader.ConvertAlignmentEnt(first, index++, scale));
                                break;
                            // Compound entities are split into their parts in travel order, each
                            // with the next number. An SCS reached at index 4 with all three parts
                            // yields elements 4, 5 and 6, and the next entity starts at 7.
                            case AlignmentEntityType.SpiralCurveSpiral:
                                {
                                    // Each present part is wrapped in the proxy type that matches
                                    // its kind before it is passed to the reader. A null part is
                                    // skipped without using up a number.
                                    var scs = (AlignmentSCS)first;
                                    if (scs.SpiralIn != null)
                                    {
                                        designCurve.HorizontalSegments.Add(_c3DReader
                                            .ConvertSubAlignmentEnt(new Proxies.AlignmentSubEntitySpiralProxy((AlignmentSubEntitySpiral)scs.SpiralIn),
                                             index++, scale));
                                    }

                                    if (scs.Arc != null)
                                    {
                                        designCurve.HorizontalSegments.Add(_c3DReader
                                            .ConvertSubAlignmentEnt(new Proxies.AlignmentSubEntityArcProxy(scs.Arc), index++, scale));
                                    }

                                    if (scs.SpiralOut != null)
                                    {
                                        designCurve.HorizontalSegments.Add(_c3DReader
                                            .ConvertSubAlignmentEnt(new Proxies.AlignmentSubEntitySpiralProxy((AlignmentSubEntitySpiral)scs.SpiralOut),
                                            index++, scale));

                                    }
                                    break;
                                }
                            // Spiral, tangent, spiral: the same pattern, with the middle part
                            // converted as a line.
                            case AlignmentEntityType.SpiralLineSpiral:
                                {
                                    var sts = (AlignmentSTS)first;
                                    if (sts.SpiralIn != null)
                                    {
                                        designCurve.HorizontalSegments.Add(_c3DReader
                                            .ConvertSubAlignmentEnt(
                                            new Proxies.AlignmentSubEntitySpiralProxy((AlignmentSubEntitySpiral)sts.SpiralIn),
                                            index++, scale));
                                    }

                                    if (sts.Tangent != null)
                                    {
                                        designCurve.HorizontalSegments.Add(_c3DReader
                                            .ConvertSubAlignmentEnt(new Proxies.AlignmentSubEntityLineProxy(sts.Tangent),
                                            index++, scale));
                                    }

                                    if (sts.SpiralOut != null)
                                    {
                                        designCurve.HorizontalSegments.Add(_c3DReader
                                            .ConvertSubAlignmentEnt(
                                            new Proxies.AlignmentSubEntitySpiralProxy((AlignmentSubEntitySpiral)sts.SpiralOut),
                                            index++, scale));

                                    }
                                    break;
                                }
                            case AlignmentEntityType.SpiralLine:
                                {
                                    // A SpiralLine is read through the spiral-tangent-spiral type,
                                    // and only its incoming spiral and tangent are exported.
                                    var sts1 = (AlignmentSTS)first;
                                    if (sts1.SpiralIn != null)
                                    {
                                        designCurve.HorizontalSegments.Add(_c3DReader
                                            .ConvertSubAlignmentEnt(
                                            new Proxies.AlignmentSubEntitySpiralProxy((AlignmentSubEntitySpiral)sts1.SpiralIn),
                                            index++, scale));
                                    }

                                    if (sts1.Tangent != null)
                                    {
                                        designCurve.HorizontalSegments.Add(_c3DReader
                                            .ConvertSubAlignmentEnt(new Proxies.AlignmentSubEntityLineProxy(sts1.Tangent),
                                            index++, scale));
                                    }

                                    break;
                                }
                            case AlignmentEntityType.LineSpiral:
                                {
                                    // A LineSpiral is also read as an STS, taking the tangent and
                                    // then the outgoing spiral.
                                    var sts2 = (AlignmentSTS)first;
                                    if (sts2.Tangent != null)
                                    {
                                        designCurve.HorizontalSegments.Add(_c3DReader
                                            .ConvertSubAlignmentEnt(new Proxies.AlignmentSubEntityLineProxy(sts2.Tangent),
                                            index++, scale));
                                    }

                                    if (sts2.SpiralOut != null)
                                    {
                                        designCurve.HorizontalSegments.Add(_c3DReader
                                            .ConvertSubAlignmentEnt(
                                            new Proxies.AlignmentSubEntitySpiralProxy((AlignmentSubEntitySpiral)sts2.SpiralOut),
                                            index++, scale));

                                    }
                                    break;
                                }
                            case AlignmentEntityType.SpiralCurve:
                                {
                                    // A SpiralCurve is read through the spiral-curve-spiral type,
                                    // taking the incoming spiral and the arc.
                                    var scs1 = (AlignmentSCS)first;
                                    if (scs1.SpiralIn != null)
                                    {
                                        designCurve.HorizontalSegments.Add(_c3DReader
                                            .ConvertSubAlignmentEnt(new Proxies.AlignmentSubEntitySpiralProxy((AlignmentSubEntitySpiral)scs1.SpiralIn),
                                            index++, scale));
                                    }

                                    if (scs1.Arc != null)
                                    {
                                        designCurve.HorizontalSegments.Add(_c3DReader
                                            .ConvertSubAlignmentEnt(new Proxies.AlignmentSubEntityArcProxy(scs1.Arc), 
                                            index++, scale));
                                    }

                                    break;
                                }
                            case AlignmentEntityType.CurveSpiral:
                                {
                                    // A CurveSpiral is read as an SCS, taking the arc and then the
                                    // outgoing spiral.
                                    var scs2 = (AlignmentSCS)first;

                                    if (scs2.Arc != null)
                                    {
                                        designCurve.HorizontalSegments.Add(_c3DReader
                                            .ConvertSubAlignmentEnt(new Proxies.AlignmentSubEntityArcProxy(scs2.Arc), 
                                            index++, scale));
                                    }

                                    if (scs2.SpiralOut != null)
                                    {
                                        designCurve.HorizontalSegments.Add(_c3DReader
                                            .ConvertSubAlignmentEnt(new Proxies.AlignmentSubEntitySpiralProxy((AlignmentSubEntitySpiral)scs2.SpiralOut),
                                            index++, scale));

                                    }
                                    break;
                                }
                            case AlignmentEntityType.SpiralSpiralCurveSpiralSpiral:
                                {
                                    // The five parts go out in travel order: two spirals, the arc,
                                    // then two spirals.
                                    var sscss = (AlignmentSSCSS)first;
                                    if (sscss.Spiral1 != null)
                                    {
                                        designCurve.HorizontalSegments.Add(_c3DReader
                                            .ConvertSubAlignmentEnt(new Proxies.AlignmentSubEntitySpiralProxy((AlignmentSubEntitySpiral)sscss.Spiral1),
                                            index++, scale));
                                    }

                                    if (sscss.Spiral2 != null)
                                    {
                                        designCurve.HorizontalSegments.Add(_c3DReader
                                            .ConvertSubAlignmentEnt(new Proxies.AlignmentSubEntitySpiralProxy((AlignmentSubEntitySpiral)sscss.Spiral2),
                                            index++, scale));
                                    }
                                    if (sscss.Arc != null)
                                    {
                                        designCurve.HorizontalSegments.Add(_c3DReader
                                            .ConvertSubAlignmentEnt(new Proxies.AlignmentSubEntityArcProxy(sscss.Arc), 
                                            index++, scale));
                                    }
                                    if (sscss.Spiral3 != null)
                                    {
                                        designCurve.HorizontalSegments.Add(_c3DReader
                                            .ConvertSubAlignmentEnt(new Proxies.AlignmentSubEntitySpiralProxy((AlignmentSubEntitySpiral)sscss.Spiral3),
                                            index++, scale));
                                    }
                                    if (sscss.Spiral4 != null)
                                    {
                                        designCurve.HorizontalSegments.Add(_c3DReader
                                            .ConvertSubAlignmentEnt(new Proxies.AlignmentSubEntitySpiralProxy((AlignmentSubEntitySpiral)sscss.Spiral4),
                                            index++, scale));
                                    }
                                    break;
                                }
                            case AlignmentEntityType.SpiralCurveSpiralCurveSpiral:
                                {
                                    // Spirals and arcs alternate, starting and ending with a
                                    // spiral.
                                    var scscs = (AlignmentSCSCS)first;
                                    if (scscs.Spiral1 != null)
                                    {
                                        designCurve.HorizontalSegments.Add(_c3DReader
                                            .ConvertSubAlignmentEnt(new Proxies.AlignmentSubEntitySpiralProxy((AlignmentSubEntitySpiral)scscs.Spiral1),
                                            index++, scale));
                                    }
                                    if (scscs.Arc1 != null)
                                    {
                                        designCurve.HorizontalSegments.Add(_c3DReader
                                            .ConvertSubAlignmentEnt(new Proxies.AlignmentSubEntityArcProxy(scscs.Arc1), 
                                            index++, scale));
                                    }
                                    if (scscs.Spiral2 != null)
                                    {
                                        designCurve.HorizontalSegments.Add(_c3DReader
                                            .ConvertSubAlignmentEnt(new Proxies.AlignmentSubEntitySpiralProxy((AlignmentSubEntitySpiral)scscs.Spiral2),
                                            index++, scale));
                                    }
                                    if (scscs.Arc2 != null)
                                    {
                                        designCurve.HorizontalSegments.Add(_c3DReader
                                            .ConvertSubAlignmentEnt(new Proxies.AlignmentSubEntityArcProxy(scscs.Arc2), index++, scale));
                                    }
                                    if (scscs.Spiral3 != null)
                                    {
                                        designCurve.HorizontalSegments.Add(_c3DReader
                                            .ConvertSubAlignmentEnt(new Proxies.AlignmentSubEntitySpiralProxy((AlignmentSubEntitySpiral)scscs.Spiral3),
                                            index++, scale));
                                    }
                                    break;
                                }
                            case AlignmentEntityType.SpiralCurveSpiralSpiralCurveSpiral:
                                {
                                    // Two spiral-arc-spiral runs back to back. The two middle
                                    // spirals are both exported, in order.
                                    var scsscs = (AlignmentSCSSCS)first;
                                    if (scsscs.Spiral1 != null)
                                    {
                                        designCurve.HorizontalSegments.Add(_c3DReader
                                            .ConvertSubAlignmentEnt(new Proxies.AlignmentSubEntitySpiralProxy((AlignmentSubEntitySpiral)scsscs.Spiral1),
                                            index++, scale));
                                    }
                                    if (scsscs.Arc1 != null)
                                    {
                                        designCurve.HorizontalSegments.Add(_c3DReader
                                            .ConvertSubAlignmentEnt(new Proxies.AlignmentSubEntityArcProxy(scsscs.Arc1), 
                                            index++, scale));
                                    }
                                    if (scsscs.Spiral2 != null)
                                    {
                                        designCurve.HorizontalSegments.Add(_c3DReader
                                            .ConvertSubAlignmentEnt(new Proxies.AlignmentSubEntitySpiralProxy((AlignmentSubEntitySpiral)scsscs.Spiral2),
                                            index++, scale));
                                    }
                                    if (scsscs.Spiral3 != null)
                                    {
                                        designCurve.HorizontalSegments.Add(_c3DReader
                                            .ConvertSubAlignmentEnt(new Proxies.AlignmentSubEntitySpiralProxy((AlignmentSubEntitySpiral)scsscs.Spiral3),
                                            index++, scale));
                                    }
                                    if (scsscs.Arc2 != null)
                                    {
                                        designCurve.HorizontalSegments.Add(_c3DReader
                                            .ConvertSubAlignmentEnt(new Proxies.AlignmentSubEntityArcProxy(scsscs.Arc2), 
                                            index++, scale));
                                    }
                                    if (scsscs.Spiral4 != null)
                                    {
                                        designCurve.HorizontalSegments.Add(_c3DReader
                                            .ConvertSubAlignmentEnt(new Proxies.AlignmentSubEntitySpiralProxy((AlignmentSubEntitySpiral)scsscs.Spiral4),
                                            index++, scale));
                                    }
                                    break;
                                }
                            // A SpiralSpiral entity is first read as an SSCSS. If that cast or its
                            // members fail, it is read as an STS and its in and out spirals are
                            // used instead.
                            case AlignmentEntityType.SpiralSpiral:
                                {
                                    try
                                    {
                                        var sss = (AlignmentSSCSS)first;
                                        if (sss.Spiral1 != null)
                                        {
                                            designCurve.HorizontalSegments.Add(_c3DReader
                                                .ConvertSubAlignmentEnt(new Proxies.AlignmentSubEntitySpiralProxy((AlignmentSubEntitySpiral)sss.Spiral1),
                                                index++, scale));
                                        }

                                        if (sss.Spiral2 != null)
                                        {
                                            designCurve.HorizontalSegments.Add(_c3DReader
                                                .ConvertSubAlignmentEnt(new Proxies.AlignmentSubEntitySpiralProxy((AlignmentSubEntitySpiral)sss.Spiral2),
                                                index++, scale));
                                        }
                                    }
                                    catch
                                    {
                                            var sss = (AlignmentSTS)first;
                                            if (sss.SpiralIn != null)
                                            {
                                                designCurve.HorizontalSegments.Add(_c3DReader
                                                    .ConvertSubAlignmentEnt(new Proxies.AlignmentSubEntitySpiralProxy((AlignmentSubEntitySpiral)sss.SpiralIn),
                                                    index++, scale));
                                            }

                                            if (sss.SpiralOut != null)
                                            {
                                                designCurve.HorizontalSegments.Add(_c3DReader
                                                    .ConvertSubAlignmentEnt(new Proxies.AlignmentSubEntitySpiralProxy((AlignmentSubEntitySpiral)sss.SpiralOut),
                                                    index++, scale));
                                            }

                                    }
                                    break;
                                }
                            case AlignmentEntityType.SpiralSpiralCurve:
                                {
                                    // A SpiralSpiralCurve is read through the SSCSS type and uses
                                    // its leading pair of spirals and the arc.
                                    var sss1 = (AlignmentSSCSS)first;
                                    if (sss1.Spiral1 != null)
                                    {
                                        designCurve.HorizontalSegments.Add(_c3DReader
                                            .ConvertSubAlignmentEnt(new Proxies.AlignmentSubEntitySpiralProxy((AlignmentSubEntitySpiral)sss1.Spiral1),
                                            index++, scale));
                                    }

                                    if (sss1.Spiral2 != null)
                                    {
                                        designCurve.HorizontalSegments.Add(_c3DReader
                                            .ConvertSubAlignmentEnt(new Proxies.AlignmentSubEntitySpiralProxy((AlignmentSubEntitySpiral)sss1.Spiral2),
                                            index++, scale));
                                    }
                                    if (sss1.Arc != null)
                                    {
                                        designCurve.HorizontalSegments.Add(_c3DReader
                                            .ConvertSubAlignmentEnt(new Proxies.AlignmentSubEntityArcProxy(sss1.Arc),
                                            index++, scale));
                                    }
                                    break;
                                }
                            case AlignmentEntityType.CurveSpiralSpiral:
                                {
                                    // A CurveSpiralSpiral is also read as an SSCSS but uses the
                                    // arc and the trailing pair, Spiral3 and Spiral4.
                                    var sss2 = (AlignmentSSCSS)first;
                                    if (sss2.Arc != null)
                                    {
                                        designCurve.HorizontalSegments.Add(_c3DReader
                                            .ConvertSubAlignmentEnt(new Proxies.AlignmentSubEntityArcProxy(sss2.Arc),
                                            index++, scale));
                                    }
                                    if (sss2.Spiral3 != null)
                                    {
                                        designCurve.HorizontalSegments.Add(_c3DReader
                                            .ConvertSubAlignmentEnt(new Proxies.AlignmentSubEntitySpiralProxy((AlignmentSubEntitySpiral)sss2.Spiral3),
                                            index++, scale));
                                    }

                                    if (sss2.Spiral4 != null)
                                    {
                                        designCurve.HorizontalSegments.Add(_c3DReader
                                            .ConvertSubAlignmentEnt(new Proxies.AlignmentSubEntitySpiralProxy((AlignmentSubEntitySpiral)sss2.Spiral4),
                                            index++, scale));
                                    }

                                    break;
                                }
                            case AlignmentEntityType.CurveLineCurve:
                                {
                                    // Arc, tangent, arc in travel order.
                                    var ctc = (AlignmentCTC)first;
                                    if (ctc.Arc1 != null)
                                    {
                                        designCurve.HorizontalSegments.Add(_c3DReader
                                            .ConvertSubAlignmentEnt(new Proxies.AlignmentSubEntityArcProxy(ctc.Arc1), 
                                            index++, scale));
                                    }
                                    if (ctc.Tangent != null)
                                    {
                                        designCurve.HorizontalSegments.Add(_c3DReader
                                            .ConvertSubAlignmentEnt(new Proxies.AlignmentSubEntityLineProxy(ctc.Tangent), 
                                            index++, scale));
                                    }
                                    if (ctc.Arc2 != null)
                                    {
                                        designCurve.HorizontalSegments.Add(_c3DReader
                                            .ConvertSubAlignmentEnt(new Proxies.AlignmentSubEntityArcProxy(ctc.Arc2), 
                                            index++, scale));
                                    }
                                    break;
                                }
                            case AlignmentEntityType.CurveReverseCurve:
                                {
                                    // Two arcs, which the reader converts with their own radii and
                                    // directions.
                                    var crc = (AlignmentCRC)first;
                                    if (crc.Arc1 != null)
                                    {
                                        designCurve.HorizontalSegments.Add(_c3DReader
                                            .ConvertSubAlignmentEnt(new Proxies.AlignmentSubEntityArcProxy(crc.Arc1), 
                                            index++, scale));
                                    }

                                    if (crc.Arc2 != null)
                                    {
                                        designCurve.HorizontalSegments.Add(_c3DReader
                                            .ConvertSubAlignmentEnt(new Proxies.AlignmentSubEntityArcProxy(crc.Arc2), 
                                            index++, scale));
                                    }
                                    break;
                                }
                            case AlignmentEntityType.CurveCurveReverseCurve:
                                {
                                    // Three consecutive arcs in travel order.
                                    var cCrc = (AlignmentCCRC)first;
                                    if (cCrc.Arc1 != null)
                                    {
                                        designCurve.HorizontalSegments.Add(_c3DReader
                                            .ConvertSubAlignmentEnt(new Proxies.AlignmentSubEntityArcProxy(cCrc.Arc1), 
                                            index++, scale));
                                    }

                                    if (cCrc.Arc2 != null)
                                    {
                                        designCurve.HorizontalSegments.Add(_c3DReader
                                            .ConvertSubAlignmentEnt(new Proxies.AlignmentSubEntityArcProxy(cCrc.Arc2), 
                                            index++, scale));
                                    }

                                    if (cCrc.Arc3 != null)
                                    {
                                        designCurve.HorizontalSegments.Add(_c3DReader
                                            .ConvertSubAlignmentEnt(new Proxies.AlignmentSubEntityArcProxy(cCrc.Arc3), 
                                            index++, scale));
                                    }
                                    break;
                                }
                        }

                        // Walks the chain forward. The last entity has no successor, so
                        // EntityAfter throws and ends the loop.
                        try
                        {
                            // EntityAfter gives an id, and idHashes turns it back into the entity
                            // collected above.
                            first = idHashes[first.EntityAfter];

                        }
                        catch (EntityNotFoundException)
                        {
                            break;
                        }

                }
                // Profiles are only exported when a horizontal geometry exists, because
                // ProfileConverter attaches them to this design curve.
                if (designCurve.HorizontalSegments.Count > 0) 
                {
                    // The profile converter gets the same services and a reference to this design
                    // curve, which must be set before any profile is converted.
                    var profileCon = new ProfileConverter(_logger, _attributesProvider, _externalIdProvider, _drawingExternalIdCache);
                    profileCon.MainAlignDesignCurve = designCurve;

                    // Each profile of the alignment is exported in turn, and its features are
                    // appended to the result.
                    foreach (ObjectId dofProfileIdT in alignment.GetProfileIds())
                    {
                        // Read access is enough here, since export only reads the profile.
                        var profile = transaction.GetObject(dofProfileIdT, OpenMode.ForRead);
                        var result = profileCon.ConvertToQuadri(ts, DBObjectProxy.ToProxy(profile),
                                   scale, session, task);
                        features.AddRange(result);

                        // Only the flag from the last profile visited is kept. When it is set, the
                        // profile features already carry the alignment and no separate alignment
                        // feature is added below.
                        IsAlignmentCreated = profileCon.IsAlignmentCreated;
                    }

                }

                // This is an alignment without profiles, or one whose profiles did not create it.
                // It is exported on its own with marker parameters, so the receiving side can
                // recognise it as an alignment and map it back through the handle id.
                if (!IsAlignmentCreated)
                {
                    if (designCurve.HorizontalSegments.Count > 0)
                    {
                        // The alignment's layer and runtime type name go with the geometry into
                        // the exported object.
                        var quadriObj = new Entities.C3DObject(EntityProxy.ToProxy(alignment), designCurve, name, alignment.GetType().Name, alignment.Layer);

                        // Station formatting below uses the active document's units, not a
                        // document linked to the transaction.
                        var idoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                        // The drawing handle is used as the feature id, and it is also sent as the
                        // mapping marker so the object can be matched on return.
                        quadriObj.FeatureId = _externalIdProvider.GetHandleID(DBObjectProxy.ToProxy(alignment));
                        // The AlignmentType enum is sent as its integer value.
                        var align_type = (int)alignment.AlignmentType;
                        // With no task, NameSpace is null.
                        quadriObj.NameSpace = task?.GUID.ToString();
                        // The station is scaled like the geometry and then formatted with the
                        // drawing's station units.
                        var start_Station = alignment.StartingStation * scale;
                        var dp = new Proxies.DocumentProxy(idoc);
                        // The provider's attributes come first. The marker pairs are appended
                        // after them, so they stay in the list alongside any provider attributes.
                        var parameters = _attributesProvider.GetAttributes(quadriObj, dp, scale, IsPlanned);

                        parameters.Add(new KeyValuePair<string, string>("__DESIGNTYPE__", "__ALIGNMENT__"));
                        parameters.Add(new KeyValuePair<string, string>("AlignmentType", align_type.ToString()));
                        parameters.Add(new KeyValuePair<string, string>("__ALIGNMENTNAME__", quadriObj.Name));
                        parameters.Add(new KeyValuePair<string, string>("__ALIGNMENTMAPPING__", quadriObj.FeatureId));
                        parameters.Add(new KeyValuePair<string, string>("StartStation", NameValueUtils.ToString(start_Station, dp, CivilUnitType.Station)));


                        // CreateFeature comes from the base class and builds the feature from the
                        // design-curve data and the parameter list.
                        var feature = CreateFeature(session, task, quadriObj.Data, parameters);
                        features.Add(feature);
                    }
                }


                // Station equations are sent through their own converter. Its features are not
                // added to the returned list.
                if (alignment.StationEquations is not null && alignment.StationEquations.Count > 0)
                {
                    // The station equation converter receives the same alignment proxy that was
                    // passed in.
                    var staionEquationCon = new StationEquationConverter(_logger, _attributesProvider, _externalIdProvider,
                         _drawingExternalIdCache, _c3DReader);
                    // Its result is discarded, so station equations do not appear in this method's
                    // return value.
                    staionEquationCon.ConvertToQuadri(ts, c3dObject, scale, session, task);
                }

            }

            // Profile features come first, followed by the alignment feature if one was built. For
            // anything that is not an alignment, the list is empty.
            return features;
        }

        /// <summary>
        /// Creates the alignment using the drawing's alignment layer setting. The style is
        /// "Proposed", then "Standard", then the first style found; the label set is "All Label",
        /// then the first one. The source GUID and task are stored on the new alignment before its
        /// geometry is built.
        /// </summary>
        private IObjectIdProxy CreateAlignment(Transaction ts, ServiceFeature feature, Document doc, double scale,string name,
                                string alignmentGuid, string taskGuid, ObjectId siteId)
        {

            // A new manager is made for each call and used only to tag the new alignment with its
            // external id.
            var eidm = new ExternalIDManager();
            // The style, layer and Create calls below go through the active Civil document, not
            // the doc parameter.
            CivilDocument civilDoc = CivilApplication.ActiveDocument;
            // The layer comes from the drawing's alignment object-layer setting, not from the
            // feature.
            var id = civilDoc.Settings.DrawingSettings.ObjectLayerSettings.GetObjectLayerSetting(Autodesk.Civil.Settings.SettingsObjectLayerType.Alignment).LayerId;
            ObjectId siteId2;
            // siteId2 actually holds the alignment style id, which Alignment.Create takes as its
            // style argument.
            if (civilDoc.Styles.AlignmentStyles.Contains("Proposed"))
            {
                siteId2 = civilDoc.Styles.AlignmentStyles["Proposed"];
            }
            else if (civilDoc.Styles.AlignmentStyles.Contains("Standard"))
            {
                siteId2 = civilDoc.Styles.AlignmentStyles["Standard"];
            }
            else
            {
                siteId2 = civilDoc.Styles.AlignmentStyles[0];
            }

            // Same fallback pattern for the label set: "All Label" if present, otherwise the first
            // one in the collection.
            ObjectId alStyleId;
            if (civilDoc.Styles.LabelSetStyles.AlignmentLabelSetStyles.Contains("All Label"))
            {
                alStyleId = civilDoc.Styles.LabelSetStyles.AlignmentLabelSetStyles["All Label"];
            }
            else
            {
                alStyleId = civilDoc.Styles.LabelSetStyles.AlignmentLabelSetStyles[0];
            }

            
            // The Alignment.Create arguments are document, name, site, layer, style and label set.
            var alObjectId = Alignment.Create(civilDoc, name, siteId, id, siteId2, alStyleId);
            
            // The new alignment is opened for write so its external id can be stored and its
            // entities built.
            var newAlignment = ts.GetObject(alObjectId, OpenMode.ForWrite) as Alignment;

            // The GUID and task are stored together, which lets a later
            // FindAndUpdateObjectByFeatureGuid call with the same pair find this alignment.
            ExternalID alignmentID = new ExternalID(alignmentGuid, taskGuid);
            eidm.StoreExternalID(new AlignmentProxy(newAlignment), alignmentID);

            // Geometry is built after the id is stored, so the alignment stays tagged even if it
            // receives no geometry.
            UpdateAlignmentGeometry(ts, feature, doc, scale, newAlignment, taskGuid);
            _logger.Log("Create: Alignment " + name + "(s)", LogEntryType.INFORMATION);

            // The returned id lets ConvertToC3D write attributes onto the new alignment.
            return new Proxies.ObjectIdProxy(alObjectId);

        }

        /// <summary>
        /// Updates every alignment cached under this GUID and task. Returns true if at least one
        /// alignment was updated, false when none is found.
        /// </summary>
        private bool FindAndUpdateObjectByFeatureGuid(Transaction ts, ServiceFeature feature, Document doc, 
                                double scale, string guiId, string taskGuid)
        {
            // The key pairs the GUID with the task GUID, so the same GUID in another task does not
            // match.
            ExternalID alignmentID = new ExternalID(guiId, taskGuid);
            // A null result means nothing is cached for this key, and the method returns false.
            var alignmentIds = _drawingExternalIdCache.FindLinearElementObj(alignmentID);
            bool _isAlignmentCreated = false;

            if (alignmentIds != null)
            {
                // Several alignments can share one key, and each gets the same geometry from this
                // feature.
                foreach (ObjectId id in (alignmentIds as Proxies.ObjectIdCollectionProxy).BackingCollection)
                {
                    // Ids that open as something other than an alignment are skipped and do not
                    // count as updated.
                    var alignment = ts.GetObject(id, OpenMode.ForWrite) as Alignment;
                    if (alignment != null)
                    {
                        UpdateAlignmentGeometry(ts, feature, doc, scale, alignment, taskGuid);
                        // This is set once any alignment is updated. Later alignments that are
                        // skipped do not reset it.
                        _isAlignmentCreated = true;

                        if (_isAlignmentCreated)
                        {
                            _logger.Log("Update Alignment: " + alignment.Name + "(s)", LogEntryType.INFORMATION);
                        }
                    }
                }
            }


            // The result is true when any alignment was updated. ConvertToC3D creates a new
            // alignment only on false.
            return _isAlignmentCreated;
        }

        /// <summary>
        /// Replaces the alignment's horizontal geometry with the first-level design curves in a
        /// multi-geometry feature. Any other geometry type leaves the alignment unchanged.
        /// </summary>
        private void UpdateAlignmentGeometry(Transaction ts, ServiceFeature feature, Document doc,
                        double scale, Alignment alignment, string taskGuid)
        {
            // A missing alignment, such as a profile without a valid parent, is ignored.
            if (alignment == null)
            {
                return;
            }

            // Geometry other than a multi geometry leaves the alignment untouched.
            if (feature.Geometry is NDAPI_MultiGeometry multi)
            {
                // Each design curve clears and rebuilds the entities. With several curves, the
                // last one sets the final geometry, and each one with vertical segments triggers
                // its own profile update.
                foreach (var g in multi.Geometries)
                {
                    if (g is NDAPI_DesignCurve curve)
                    {
                        var temp = curve.HorizontalSegments;
                        // Existing entities are cleared first, and any still present are then
                        // removed from last to first.
                        var alignmentEntityCollection = alignment.Entities;
                        alignment.Entities.Clear();
                        if (alignmentEntityCollection.Count > 0)
                        {
                            int lastIndex = alignmentEntityCollection.Count - 1;
                            // remove in reverse order
                            while (alignmentEntityCollection.Count > 0)
                            {
                                alignmentEntityCollection.RemoveAt(lastIndex);
                                lastIndex--;
                            }
                        }
                        // Elements are rebuilt in ElementNo order. Each new entity is attached to
                        // the id of the element before it, which is stored in idHashes by element
                        // index.
                        var horizontalElements = temp.OrderBy(x => x.ElementNo).ToList();
                        // Maps element index to the entity id created for it. Spirals hold -1
                        // until the second pass, and an element whose add returned null has no
                        // entry.
                        var idHashes = new Dictionary<int, int>();
                        // Spirals are queued here in element order, which is the order the second
                        // pass places them.
                        var spirals = new List<SpiralEntity>();
                        for (int i = 0; i < horizontalElements.Count(); i++)
                        {
                            HorizontalAlignmentElement item = horizontalElements[i];
                            // Both points are scaled about the origin by the same factor as the
                            // station lengths.
                            var start = new Point3d(item.StartX, item.StartY, 0).ScaleBy(scale, Point3d.Origin);
                            var end = new Point3d(item.EndX, item.EndY, 0).ScaleBy(scale, Point3d.Origin);
                            // When the collection is still empty, the first element has no
                            // predecessor and 0 is used as its placeholder id.
                            var prevId = alignmentEntityCollection.Count > 0 ? idHashes[i - 1] : 0;
                            // The length comes from the station span. For example, stations 120 to
                            // 180 at scale 1 give 60.
                            var _lngth = (item.ToStation - item.FromStation) * scale;
                            // transition : compoundTransition or reverseTransition
                            var spiralCurveType = Math.Abs(item.ToRadius) - Math.Abs(item.FromRadius) > 0 ? SpiralCurveType.AsymmetryMultiCompoundTransition : SpiralCurveType.AsymmetryMultiReverseTransition;

                            switch (item.HorizontalElementType)
                            {
                                case HorizontalAlignmentElement.ElementType.Line:

                                    // The first element must be a fixed line built from its two
                                    // points, since nothing comes before it to attach to.
                                    if (i == 0)
                                    {
                                        var fl1 = alignmentEntityCollection.AddFixedLine(start, end);
                                        if (fl1 != null)
                                        {
                                            idHashes[i] = fl1.EntityId;
                                            // A first line that does not start at station 0 moves
                                            // the alignment's reference station to match.
                                            if (item.FromStation != 0)
                                            {
                                                // The reference station is set only when the first
                                                // element is a line that was added successfully.
                                                alignment.ReferencePointStation = item.FromStation * scale;
                                            }
                                        }

                                    }
                                    else
                                    {
                                        // A later line is first attached to its predecessor with
                                        // both points. If that throws, it is attached by length
                                        // alone.
                                        try
                                        {
                                            //each entity need to have a “from” (or start) and a "To" (or end) property value.
                                            var fl2 = alignmentEntityCollection.AddFixedLine(prevId, start, end);
                                            if (fl2 != null)
                                            {
                                                idHashes[i] = fl2.EntityId;
                                            }

                                        }
                                        catch
                                        {
                                            // Fallback: a line tangent to the previous entity,
                                            // with the station-span length.
                                            var fl2 = alignmentEntityCollection.AddFixedLine(prevId, _lngth);
                                            if (fl2 != null)
                                            {
                                                idHashes[i] = fl2.EntityId;
                                            }
                                        }


                                    }
                                    break;
                                case HorizontalAlignmentElement.ElementType.Curve:
                                    {
                                        // The sign of FromRadius gives the direction: positive
                                        // means clockwise.
                                        var isClock = item.FromRadius > 0;
                                        AlignmentArc arc = null;

                                        try
                                        {
                                            // The arc is first placed by its fixed ends, radius
                                            // and direction. Any exception falls back to a
                                            // floating curve that hangs off the previous entity.
                                            arc = alignmentEntityCollection.AddFixedCurve(start, end,
                                                Math.Abs(item.FromRadius) * scale, isClock);
                                        }
                                        catch
                                        {
                                            // The floating curve uses the absolute radius and the
                                            // station-span length, measured as arc length.
                                            arc = alignmentEntityCollection.AddFloatingCurve(prevId,
                                                Math.Abs(item.FromRadius) * scale, _lngth,
                                                CurveParamType.Length, isClock);
                                        }


                                        if (arc != null)
                                        {
                                            idHashes[i] = arc.EntityId;
                                        }
                                    }

                                    break;
                                // Each spiral element type maps to one spiral family: Spiral to
                                // clothoid, Viennese to biquadratic, ClonoidSpiral to cubic
                                // parabola, and blend ends to Bloss.
                                case HorizontalAlignmentElement.ElementType.Spiral:
                                    // Spirals are not placed in this pass. They are recorded with
                                    // their index and marked -1, and are inserted later between
                                    // the fixed lines and arcs around them.
                                    spirals.Add(new SpiralEntity(i, _lngth, item.Param, spiralCurveType,
                                          SpiralType.Clothoid, item.FromRadius, item.ToRadius));
                                    idHashes[i] = -1;
                                    break;
                                case HorizontalAlignmentElement.ElementType.Viennese:
                                    spirals.Add(new SpiralEntity(i, _lngth, item.Param, spiralCurveType,
                                        SpiralType.Biquadratic, item.FromRadius, item.ToRadius));
                                    idHashes[i] = -1;
                                    break;
                                case HorizontalAlignmentElement.ElementType.ClonoidSpiral:
                                    spirals.Add(new SpiralEntity(i, _lngth, item.Param, spiralCurveType,
                                          SpiralType.CubicParabola, item.FromRadius, item.ToRadius));
                                    idHashes[i] = -1;
                                    break;
                                case HorizontalAlignmentElement.ElementType.BlendCurveBegin:
                                case HorizontalAlignmentElement.ElementType.BlendCurveEnd:

                                    // Bloss transitions pass the length as their parameter too.
                                    spirals.Add(new SpiralEntity(i, _lngth, _lngth, spiralCurveType,
                                        SpiralType.Bloss, item.FromRadius, item.ToRadius));
                                    idHashes[i] = -1;

                                    break;

                            }
                        }

                        // This second pass places each spiral against its neighbours' entity ids,
                        // which now exist.
                        for (int i = 0; i < spirals.Count; i++)
                        {
                            var spiral = spirals[i];
                            // A neighbour with no entry gives 0. A neighbour that is itself an
                            // unplaced spiral gives -1.
                            spiral.PrevId = idHashes.TryGetValue(spiral.Index - 1, out var prevEntId) ? prevEntId : 0;
                            spiral.NextId = idHashes.TryGetValue(spiral.Index + 1, out var nextEntId) ? nextEntId : 0;
                            // The spiral is clockwise only when both radii are non-negative.
                            var isClockwise = spiral.StartRadius >= 0 && spiral.EndRadius >= 0 ? true : false;
                            AlignmentEntity sltAlignEnt = null;
                            // Two spirals in a row are joined as a single spiral-spiral group
                            // between the curves on either side, using the ratio of their
                            // parameters. The second spiral is then skipped.
                            if (spiral.ID == -1 && spiral.NextId == -1)
                            {
                                var nextSpiral = spirals[i + 1];
                                // The second spiral's own successor becomes the far curve of the
                                // spiral-spiral group.
                                nextSpiral.NextId = idHashes[nextSpiral.Index + 1];
                                // The ratio of the two spiral parameters; for example, parameters
                                // 100 and 50 give 2.
                                var par = (spiral.Param / nextSpiral.Param);
                                // The group is built from the two outer curve ids and that ratio.
                                // Its entity id is not written back into idHashes.
                                alignmentEntityCollection.AddFreeSSBetweenCurves(spiral.PrevId, nextSpiral.NextId, par,
                                   SpiralParamType.LengthSetAB, SpiralType.Clothoid);

                                // Advancing i past the second spiral stops it from also being
                                // placed on its own.
                                i = i + 1;
                                continue;
                            }


                            // && binds tighter than ||. A spiral attaches backwards when nothing
                            // follows it, or when it is a compound transition with a known
                            // predecessor. Otherwise it attaches forwards to its successor.
                            if (spiral.NextId == 0 || spiral.SCType == SpiralCurveType.AsymmetryMultiCompoundTransition && spiral.PrevId != 0)
                            {
                                // Backwards attachment: it grows from the previous entity toward
                                // the end radius, as when a line is followed by an arc of radius
                                // 300.
                                sltAlignEnt = alignmentEntityCollection.AddFloatSpiral(spiral.PrevId, Math.Abs(spiral.EndRadius),
                                  spiral.Length, isClockwise, spiral.SType);
                            }
                            else
                            {
                                // Forwards attachment: it starts at the start radius and ends on
                                // the next entity, as when an arc of radius 300 runs into a line.
                                sltAlignEnt = alignmentEntityCollection.AddFloatSpiral(Math.Abs(spiral.StartRadius),
                                    spiral.Length, spiral.NextId, isClockwise, spiral.SType);
                            }

                            if (sltAlignEnt != null)
                            {
                                // The spiral's real entity id replaces its -1 marker, so a
                                // following spiral can attach to it.
                                idHashes[spiral.Index] = sltAlignEnt.EntityId;
                            }
                        }

                        // Profile errors are swallowed so that the horizontal geometry update
                        // still counts as done.
                        if (curve.VerticalSegments != null && curve.VerticalSegments.Count > 0)
                        {
                            try
                            {
                                // A new converter with the same services updates the alignment's
                                // profiles from this feature.
                                var profileCon = new ProfileConverter(_logger, _attributesProvider, _externalIdProvider,
                                                    _drawingExternalIdCache);

                                // The whole feature is passed on, so the profile side reads the
                                // vertical data from the feature itself.
                                profileCon.UpdateProfile(ts, feature, alignment, doc, scale, taskGuid);
                            }
                            catch
                            {
                                //Do Not break
                            }

                        }

                    }

                }

            }
        }


    }
}
