/*
 * Exports an alignment's station equations as Quadri point features and has no import direction,
 * because ConvertToC3D does nothing. For an alignment, ConvertToQuadri first adds equations at the
 * start and end stations when matching ones are not already present. It then turns every equation
 * into a feature located at its raw back station. Each feature's attributes link it to the
 * alignment's FG profile, or to the alignment itself when it has no profiles. The temporarily
 * added equations are removed again afterwards. Objects other than alignments yield an empty list.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using Civil3DConnect.Entities;
using Novapoint.Service.TaskConnector;
using Brimeto.Quadri.ConnectorCommon.Logging;
using Brimeto.Quadri.ConnectorCommon.Quadri;
using Cyvovo.Novapoint.Service.Geometry;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using ILogger = Brimeto.Quadri.ConnectorCommon.Logging.ILogger;
using ObjectId = Autodesk.AutoCAD.DatabaseServices.ObjectId;
using Profile = Autodesk.Civil.DatabaseServices.Profile;
using Alignment = Autodesk.Civil.DatabaseServices.Alignment;

namespace Civil3DConnect.Converters
{
    internal class StationEquationConverter : ObjectConverter
    {
        private readonly ILogger _logger;
        private readonly IEntityAttributesProvider _attributesProvider;
        private readonly IExternalIDProvider _externalIdProvider;
        private readonly IC3DReader _c3DReader;
        public new const string TAG = "StationEquation";

        public StationEquationConverter(ILogger logger, IEntityAttributesProvider attributesProvider,
                                        IExternalIDProvider externalIdProvider,
                                        IDrawingExternalIDCache drawingExternalIdCache, IC3DReader c3dReader)
        {
            _logger = logger;
            _attributesProvider = attributesProvider;
            _externalIdProvider = externalIdProvider;
            _drawingExternalIdCache = drawingExternalIdCache;
            _c3DReader = c3dReader;
        }

        public override string DisplayTag => TAG;

        /// <summary>
        /// Intentionally empty: station equations are not recreated in the drawing from Quadri
        /// features.
        /// </summary>
        public override void ConvertToC3D(Civil3DConnect.Proxies.ITransactionProxy ts, Feature feature,
                                          Civil3DConnect.Proxies.IDocumentProxy doc, double scale, string taskGuid)
        {
        }

        public override List<Feature> ConvertToQuadri(Civil3DConnect.Proxies.ITransactionProxy ts,
                                                      Civil3DConnect.Proxies.IDBObjectProxy c3dObject, double scale,
                                                      IQuadriSession session, IQuadriTask task)
        {
            var dBObject = ((Civil3DConnect.Proxies.DBObjectProxy)c3dObject).BackingDBObject;

            var listFeatures = new List<Feature>();

            if (dBObject is Alignment align)
            {
                var listStationEquations = align.StationEquations;
                var doc = Application.DocumentManager.MdiActiveDocument;

                var count = 0;
                var isStartingStationAdded = false;
                var isEndingStationAdded = false;

                if (listStationEquations != null)
                {
                    // if the beginning of the alignment station is not station 0, there is a need to add first station equation manually

                    isStartingStationAdded = AddStationEquationToAlignment(align, align.StartingStation, align.StartingStation);
                    isEndingStationAdded = AddStationEquationToAlignment(align, align.EndingStation, align.EndingStationWithEquations);

                    double eastingBack = 0, northingBack = 0;

                    foreach (StationEquation sEq in listStationEquations)
                    {
                        Cyvovo.Novapoint.Service.Geometry.Geometry poi;

                        eastingBack = 0.0;
                        northingBack = 0.0;

                        var isStationEqIncreasing = sEq.EquationType == StationEquationType.Increasing;
                        // The "station" attribute receives the equation's ahead value and
                        // "incomingStation" its back value, both multiplied by scale.
                        var stationBack = sEq.StationAhead * scale;
                        var stationAhead = sEq.StationBack * scale;

                        var id = $"{align.Name}_{sEq.StationBack}";

                        // Resolved once per equation, but it depends only on the alignment, so
                        // every equation of an alignment gets the same link id.
                        var connectedId = GetConnectedLinkId(ts, align);

                        // Relative position along the alignment, e.g. reference station 100, raw
                        // back station 350 and length 1000 give 0.25.
                        var alignAtStation = (sEq.RawStationBack - align.ReferencePointStation) / align.Length;

                        // Location at the raw back station with zero offset, so the point lies on
                        // the alignment centreline.
                        align.PointLocation(sEq.RawStationBack, 0, ref eastingBack, ref northingBack);
                        poi = new NDAPI_Point(eastingBack * scale, northingBack * scale);

                        var c3d = new C3DObject(new Civil3DConnect.Proxies.StationEquationProxy(sEq), poi, id, align.Layer)
                            { Code = sEq.GetType().Name };
                        // Ids are "<alignment handle>-station-equation-<n>", with n counting every
                        // exported equation, the synthetic ones included.
                        c3d.FeatureId = $"{align.Handle.Value}-station-equation-{Convert.ToString(count++)}";
                        c3d.NameSpace = task != null ? task.GUID.ToString() : null;
                        var obj = c3d.Data;
                        var attributes = _attributesProvider.GetAttributes(c3d, new Civil3DConnect.Proxies.DocumentProxy(doc), scale, IsPlanned);
                        attributes.Add(new KeyValuePair<string, string>("increasing",
                                                                        isStationEqIncreasing.ToString()));
                        attributes.Add(new KeyValuePair<string, string>("station",
                                                                        stationBack.ToString()));
                        attributes.Add(new KeyValuePair<string, string>("incomingStation",
                                                                        stationAhead.ToString()));
                        attributes.Add(new KeyValuePair<string, string>("__ALIGNMENTMAPPING__",
                                                                        connectedId.ToString()));
                        attributes.Add(new KeyValuePair<string, string>("__ALIGNMENTMAPPING_ATPOS__",
                                                                        alignAtStation.ToString()));
                        var feature = CreateFeature(session, task, obj, attributes);
                        listFeatures.Add(feature);
                    }
                }

                // remove manually added station equation
                if (isStartingStationAdded)
                {
                    listStationEquations.Remove(align.StartingStation);
                }
                if (isEndingStationAdded)
                {
                    listStationEquations.Remove(align.EndingStation);
                }
            }

            return listFeatures;
        }

        /// <summary>
        /// Returns true only when it added an equation. It returns false when the collection is
        /// null or an equation with exactly equal raw back and ahead values already exists, which
        /// avoids adding a duplicate.
        /// </summary>
        private bool AddStationEquationToAlignment(Alignment align, double rawStationBack, double stationAhead)
        {
            var equations = align.StationEquations;
            if (equations != null)
            {
                foreach (StationEquation stEq in equations)
                {
                    if (stEq.RawStationBack == rawStationBack &&
                        stEq.StationAhead == stationAhead)
                    {
                        return false;
                    }
                }
                equations.Add(rawStationBack, stationAhead, StationEquationType.Increasing);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the handle id of the first profile of type FG. With no profiles, it returns the
        /// alignment's own handle id. With profiles but none of type FG, it returns an empty
        /// string.
        /// </summary>
        private string GetConnectedLinkId(Civil3DConnect.Proxies.ITransactionProxy ts, Alignment align)
        {
            if (align is null)
            {
                return string.Empty;
            }

            var ids = align.GetProfileIds();
            if (ids != null && ids.Count > 0)
            {
                var transaction = ((Civil3DConnect.Proxies.TransactionProxy)ts).BackingTransaction;

                foreach (ObjectId id in ids)
                {
                    var profile = transaction.GetObject(id, OpenMode.ForRead) as Profile;
                    if (profile.ProfileType == ProfileType.FG)
                    {
                        return _externalIdProvider.GetHandleID(Civil3DConnect.Proxies.DBObjectProxy.ToProxy(profile));
                    }
                }
            }
            else
            {
                return _externalIdProvider.GetHandleID(Civil3DConnect.Proxies.DBObjectProxy.ToProxy(align));
            }

            return string.Empty;
        }
    }
}
