/*
 * Converts a Civil 3D pressure pipe into a Quadri feature and provides helpers for pushing a
 * feature's geometry back onto a pipe. ConvertToQuadri reads the pipe's data through the injected
 * reader, stamps it with a handle-based id and the task namespace, and asks the attributes
 * provider for the attribute list. It then appends the drawing style name and creates the feature.
 * The other direction has two steps: CreateLineSegment reduces a feature's geometry to one scaled
 * straight segment, and UpdatePipeGeometry writes that segment's endpoints onto a pipe. All the
 * services these methods use are injected once through the constructor.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Civil3DConnect.Proxies;
using Novapoint.Service.TaskConnector;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Quadri.ConnectorCommon.Logging;
using Brimeto.Quadri.ConnectorCommon.Quadri;
using Brimeto.Quadri.ConnectorCommon;
using Cyvovo.Novapoint.Service.Geometry;
using IC3DReader = Civil3DConnect.Entities.IC3DReader;
using AutoCADApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Civil3DConnect.Entities;
using System;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using System.Diagnostics.CodeAnalysis;



using ProxyExtension = Civil3DConnect.Proxies.Extensions;
using Color = Autodesk.AutoCAD.Colors.Color;
using Document = Autodesk.AutoCAD.ApplicationServices.Document;
using Feature = Novapoint.Service.TaskConnector.Feature;
using Pipe = Autodesk.Civil.DatabaseServices.Pipe;


namespace Civil3DConnect.Converters
{
    [ExcludeFromCodeCoverage]
    public class PressurePipeConverter : ObjectConverter
    {
        private const string SanitariSewerNetwork = "Sanitary Sewer";
        private const string StandardNetwork = "Standard";
        private const string StormSewerNetwork = "Storm Sewer";

        private const string m_SegmentDiameterGPN = "Storm Water Segment\\Diameter";
        private const string m_ElementDiameterGPN = @"Conduit Element Manager\Diameter";
        private const string m_InnerDiameterGPN = "Inner Pipe Diameter";
        private const string m_WallthicknessGPN = "Conduit Element Manager\\Wall Thickness";
        private const string m_c3dWallthicknessGPN = "Wall Thickness";
        private const string m_c3dMaterialGPN = "Material";
        private const string m_MaterialGPN = "Conduit Element Manager\\Material";
        private const string m_pipeStartEasting = "Pipe Start Easting";
        private const string m_pipeStartNorthing = "Pipe Start Northing";
        private const string m_pipeEndEasting = "Pipe End Easting";
        private const string m_pipeEndNorthing = "Pipe End Northing";
        private const string m_pipeStartElevation = "Start Centerline Elevation";
        private const string m_pipeEndElevation = "End Centerline Elevation";
        private const string m_pipeStartInvertElevation = "Start Invert Elevation";
        private const string m_pipeEndInvertElevation = "End Invert Elevation";
        private const string m_pipeStartCrownElevation = "Start Crown Elevation";
        private const string m_pipeEndCrownElevation = "End Crown Elevation";


        /// <summary>
        /// These readonly services are assigned only in the constructor and are shared by every
        /// conversion this instance performs.
        /// </summary>
        private readonly ILogger _logger;
        private readonly IEntityAttributesProvider _attributesProvider;
        private readonly IExternalIDProvider _externalIdProvider;
        private readonly IPipeNetworkProvider _pipeNetworkProvider;
        private readonly Entities.IC3DReader _c3dReader;

        public const string TAG = "PressurePipe";

        // Family & Family Size parameters
        private ObjectId m_FamilyId = ObjectId.Null;
        private string m_partFamilyDes = string.Empty;
        private ObjectId m_SizeId = ObjectId.Null;

        /// <summary>
        /// Each dependency is stored without a null check, so a null argument only fails when a
        /// method that uses that service runs.
        /// </summary>
        public PressurePipeConverter(ILogger logger, IEntityAttributesProvider attributesProvider,
            IExternalIDProvider externalIdProvider, IDrawingExternalIDCache drawingExternalIdCache, IPipeNetworkProvider pipeNetworkProvider, Entities.IC3DReader c3dReader)
        {
            _logger = logger;
            _attributesProvider = attributesProvider;
            _externalIdProvider = externalIdProvider;
            _drawingExternalIdCache = drawingExternalIdCache;
            _pipeNetworkProvider = pipeNetworkProvider;
            _c3dReader = c3dReader;
        }

        /// <summary>
        /// The label reported for this converter is the TAG constant.
        /// </summary>
        public override string DisplayTag => TAG;

        public override void ConvertToC3D(ITransactionProxy ts, Feature feature, IDocumentProxy doc, double scale, string taskGuid)
        {
        }

        /// <summary>
        /// Convert Civil 3D pressure pipe to Quadri feature format.
        /// Extracts geometry and properties from Civil 3D pressure pipe and creates a Quadri feature.
        /// </summary>
        /// <param name="ts">Transaction proxy for Civil 3D operations</param>
        /// <param name="c3dObject">Civil 3D pressure pipe object to convert</param>
        /// <param name="scale">Scale factor for coordinate transformation</param>
        /// <param name="session">Quadri session for feature creation</param>
        /// <param name="task">Quadri task context</param>
        /// <returns>List of Quadri features created from the pressure pipe</returns>
        public override List<Feature> ConvertToQuadri(ITransactionProxy ts, IDBObjectProxy c3dObject, double scale, IQuadriSession session, IQuadriTask task)
        {
            // This list is returned even when nothing converts, so a non-pressure-pipe object or
            // missing reader data yields an empty list rather than null.
            var lstPipeFeatures = new List<Feature>();
            // The as cast gives null for any other proxy type, which skips the whole conversion.
            var pressurepipe = c3dObject as IPressurePipeProxy;

            if (pressurepipe != null)
            {
                // The reader extracts the pipe's data at the given scale; a null result means no
                // feature is produced.
                var data = _c3dReader.GetPressurePipeData(pressurepipe, scale);
                if (data != null)
                {
                    var transaction = ((TransactionProxy)ts).BackingTransaction;

                    // The style name added below is read from the Civil 3D PressurePipe behind the
                    // proxy, not from the proxy itself.
                    var objectPipe = ((DBObjectProxy)c3dObject).BackingDBObject as PressurePipe;

                    var activeDocument = AutoCADApp.DocumentManager.MdiActiveDocument;
                    // FeatureId and NameSpace are set on data before it is passed to
                    // GetAttributes; NameSpace is the task GUID as text, or null when task is null
                    // because of the null-conditional access.
                    data.FeatureId = _externalIdProvider.GetHandleID(c3dObject);
                    data.NameSpace = task?.GUID.ToString();
                    // The attribute list is built from the filled data, a proxy over the active
                    // MDI document, the scale and the IsPlanned flag.
                    var attributes = _attributesProvider.GetAttributes(data, new Civil3DConnect.Proxies.DocumentProxy(activeDocument), scale, IsPlanned);                  

                    // Add Drawing Style information
                    var tp = objectPipe.GetType();
                    // Two style entries are appended after the provider's attributes: the style
                    // name alone, and the runtime type name joined to it with a hyphen, so a
                    // PressurePipe with style "Standard" gives "PressurePipe-Standard".
                    string s = objectPipe.StyleName;
                    attributes.Add(new KeyValuePair<string, string>("Civil3dObjectStyleName", s));
                    attributes.Add(new KeyValuePair<string, string>("Civil3dObjectTypeNameAndStyleName", tp.Name + "-" + s));

                    // CreateFeature may return null, and only a non-null feature is kept, so the
                    // result holds zero or one feature.
                    var pipeFeature = CreateFeature(session, task, data.Data, attributes);

                    if (pipeFeature != null)
                        lstPipeFeatures.Add(pipeFeature);
                }
            }

            return lstPipeFeatures;
        }

        /// <summary>
        /// Two geometry shapes are accepted inside a top-level multi-geometry: nested
        /// multi-geometries whose extrusion solids have a polyline extrusion curve, and plain
        /// polylines. Each qualifying polyline overwrites lineSegment, so the last one found wins.
        /// Intermediate vertices are dropped because only the first and last are used. The result
        /// is null for a null feature, a non-multi geometry, or when no polyline has at least two
        /// vertices.
        /// </summary>
        private LineSegment3d CreateLineSegment(Transaction ts, Feature feature, double scale)
        {
            if (feature == null)
                return null;

            LineSegment3d lineSegment = null;

            if (feature.Geometry is NDAPI_MultiGeometry featureGeometryMulti)
            {
                foreach (var featureGeometry in featureGeometryMulti.Geometries)
                {
                    if (featureGeometry is NDAPI_MultiGeometry featureGeometryMultiInside)
                    {
                        foreach (var featureGeometryInside in featureGeometryMultiInside.Geometries)
                        {
                            if (featureGeometryInside is NDAPI_ExtrusionSolid featureGeometryInsideSolid)
                            {
                                // The as cast gives null for any other curve type, so non-polyline
                                // extrusion curves are skipped.
                                var ndapiPolyline = featureGeometryInsideSolid.ExtrusionCurve as NDAPI_Polyline;
                                if (ndapiPolyline != null)
                                {
                                    var featurePointCount = ndapiPolyline.Vertices.Count;
                                    // A polyline with fewer than two vertices is skipped and
                                    // leaves any earlier segment unchanged.
                                    if (featurePointCount >= 2) // At least need 2 points to create a line
                                    {
                                        // Use first and last points to create a single line segment
                                        var firstPoint = ndapiPolyline.Vertices[0];
                                        var lastPoint = ndapiPolyline.Vertices[featurePointCount - 1];

                                        // Every coordinate, Z included, is multiplied by scale; a
                                        // vertex (10, 20, 5) with scale 0.001 becomes (0.01, 0.02,
                                        // 0.005).
                                        var start = new Point3d(firstPoint.X * scale, firstPoint.Y * scale, firstPoint.Z * scale);
                                        var end = new Point3d(lastPoint.X * scale, lastPoint.Y * scale, lastPoint.Z * scale);

                                        lineSegment = new LineSegment3d(start, end);
                                    }
                                }
                            }
                        }
                    }
                    else if (featureGeometry is NDAPI_Polyline featureVertices)
                    {
                        var featurePointCount = featureVertices.Vertices.Count;
                        if (featurePointCount >= 2) // At least need 2 points to create a line
                        {
                            // Use first and last points to create a single line segment
                            var firstPoint = featureVertices.Vertices[0];
                            var lastPoint = featureVertices.Vertices[featurePointCount - 1];

                            var start = new Point3d(firstPoint.X * scale, firstPoint.Y * scale, firstPoint.Z * scale);
                            var end = new Point3d(lastPoint.X * scale, lastPoint.Y * scale, lastPoint.Z * scale);

                            lineSegment = new LineSegment3d(start, end);
                        }
                    }
                }
            }

            return lineSegment;
        }

        private void ImportGeneralPropertyToFeature(Transaction ts, PressurePipe oPipe, ref List<KeyValuePair<string, string>> in_out_attributes)
        {
        }

        private void ImportGeometryPropertyToFeature(Transaction ts, PressurePipe oPipe, ref List<KeyValuePair<string, string>> in_out_attributes)
        {
        }

        private void ImportHydraulicPropertyToFeature(Transaction ts, Pipe oPipe, ref List<KeyValuePair<string, string>> in_out_attributes)
        {
        }

        private void ImportPartDataPropertyToFeature(Transaction ts, Pipe oPipe, ref List<KeyValuePair<string, string>> in_out_attributes)
        {
        }

        /// <summary>
        /// Update the pressure pipe's geometry properties.
        /// </summary>
        /// <param name="pipe">The pressure pipe to update</param>
        /// <param name="line">Line segment representing new pipe geometry</param>
        private void UpdatePipeGeometry(Pipe pipe, LineSegment3d line)
        {
            // The method returns silently when either argument is null, for example when
            // CreateLineSegment found no usable polyline.
            if (pipe == null || line == null)
                return;

            // Update pipe position
            pipe.StartPoint = line.StartPoint;
            pipe.EndPoint = line.EndPoint;

            var activeDocument = AutoCADApp.DocumentManager.MdiActiveDocument;
            // One information entry naming the pipe is logged after the endpoints are set.
            _logger.Log("Update: PressurePipe " + pipe.Name + "(s)", LogEntryType.Information, null);
        }
    }
}
