/*
 * Converts a Civil 3D pressure fitting into a Quadri feature along the same path as the
 * appurtenance converter. The reader turns the backing fitting and the scale into a C3DObject.
 * That object gets a handle-based feature id and the task GUID as namespace, its attributes come
 * from the provider, and style name attributes are appended. The inherited CreateFeature then
 * builds the feature. Objects that are not civil entity proxies give null, while a null reader
 * result or a null feature gives an empty list.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using Brimeto.Quadri.ConnectorCommon.Logging;
using Novapoint.Service.TaskConnector;
using Civil3DConnect.Entities;
using Autodesk.Civil;
using Brimeto.Quadri.ConnectorCommon.Quadri;
using Civil3DConnect.Proxies;
using Autodesk.AutoCAD.ApplicationServices;
using Entity = Autodesk.Civil.DatabaseServices.Entity;

namespace Civil3DConnect.Converters
{
    [ExcludeFromCodeCoverage]
    class PressureFittingConverter : ObjectConverter
    {
        private readonly ILogger _logger;
        private readonly IEntityAttributesProvider _attributesProvider;
        private readonly IExternalIDProvider _externalIdProvider;
        private readonly IPipeNetworkProvider _pipeNetworkProvider;
        private readonly IC3DReader _c3dReader;
        public const string TAG = "PressureFitting";

        public PressureFittingConverter(
            ILogger logger,
            IEntityAttributesProvider attributesProvider,
            IExternalIDProvider externalIdProvider,
            IDrawingExternalIDCache drawingExternalIdCache,
            IPipeNetworkProvider pipeNetworkProvider,
            IC3DReader c3dReader)
        {
            _logger = logger;
            _attributesProvider = attributesProvider;
            _externalIdProvider = externalIdProvider;
            // This field is not declared in this class, so the cache is stored in a member
            // inherited from ObjectConverter.
            _drawingExternalIdCache = drawingExternalIdCache;
            _pipeNetworkProvider = pipeNetworkProvider;
            _c3dReader = c3dReader;
        }

        public override string DisplayTag
        {
            get { return TAG; }
        }

        public override void ConvertToC3D(ITransactionProxy ts, Feature feature, IDocumentProxy doc, double scale, string taskGuid)
        {
        }

        public override List<Feature> ConvertToQuadri(ITransactionProxy ts, IDBObjectProxy c3dObject, double scale,
            IQuadriSession session, IQuadriTask task)
        {
            var civilObject = c3dObject as CivilEntityProxy;
            if (civilObject == null)
            {
                // This returns null rather than an empty list. PressureNetworkConverter counts a
                // null result as zero features.
                return null;
            }

            // For any civil entity that is not a PressureFitting this is null, and it reaches the
            // reader unchanged.
            var d = civilObject.BackingEntity as PressureFitting;
            var features = new List<Feature>();

            var theObject = _c3dReader.GetPressureFittingData(d, scale);

            // If the reader returns null, no feature is made and an empty list comes back with no
            // log entry.
            if (theObject != null)
            {
                var mdt = ((TransactionProxy)ts).BackingTransaction;
                var blockDefTable = ((DBObjectProxy)c3dObject).BackingDBObject as PressureFitting;
                // The document comes from the static AutoCAD application and is wrapped in a
                // DocumentProxy for the attribute provider.
                var activeDocument = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                
                theObject.FeatureId = _externalIdProvider.GetHandleID(DBObjectProxy.ToProxy(d));
                // With no task, NameSpace is null.
                theObject.NameSpace = task?.GUID.ToString();
                var attributes = _attributesProvider.GetAttributes(theObject, new DocumentProxy(activeDocument), scale, IsPlanned);
                
                // Create Civil3dTypeNameAndCivil3dObjectStyleName attribute and assigning typename along with object style name               
                var type = d.GetType();
                // StyleName is read through the Civil Entity base. Combined with the runtime class
                // name, style Tee on a PressureFitting gives PressureFitting-Tee.
                var styleName = ((Entity)d).StyleName;
                attributes.Add(new KeyValuePair<string, string>("Civil3dObjectStyleName", styleName));
                attributes.Add(new KeyValuePair<string, string>("Civil3dObjectTypeNameAndStyleName", type.Name + "-" + styleName));

                // The inherited CreateFeature receives the reader's geometry data plus the
                // extended attributes. A null return is not added.
                var feature = CreateFeature(session, task, theObject.Data, attributes);

                if (feature != null)
                {
                    features.Add(feature);
                }
            }

            return features;
        }
    }
}
