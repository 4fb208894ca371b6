/*
 * Converts a pressure network for Quadri by handing its children to other converters. It fetches
 * the pipe, fitting and appurtenance id collections. For each child it gets a converter keyed by
 * the child's runtime type, passes on this converter's solid-import flag and entity index, and
 * runs that converter's ConvertToQuadri. Returned features are only counted for one info log line
 * per collection; the network contributes none itself. Per-child failures are logged and turned
 * into one thrown exception after all three collections are processed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Brimeto.Quadri.ConnectorCommon.Logging;
using Brimeto.Quadri.ConnectorCommon.Quadri;
using Novapoint.Service.TaskConnector;
using Civil3DConnect.Proxies;


namespace Civil3DConnect.Converters
{
    [ExcludeFromCodeCoverage]
    class PressureNetworkConverter : ObjectConverter
    {
        public const string TAG = "Pressure network";

        private readonly ILogger _logger;
        private readonly IConverterFactory<Type, ObjectConverter> _objectConverterFactory;
        
        public PressureNetworkConverter(
            ILogger logger,
            IConverterFactory<Type, ObjectConverter> objectConverterFactory,
            IDrawingExternalIDCache drawingExternalIdCache)
        {
            _logger = logger;
            _objectConverterFactory = objectConverterFactory;
            // _drawingExternalIdCache is not declared in this class, so this sets a member
            // inherited from ObjectConverter.
            _drawingExternalIdCache = drawingExternalIdCache;
        }

        public override string DisplayTag
        {
            get { return TAG; }
        }

        /// <summary>
        /// The body is empty, so import into Civil 3D does nothing for pressure networks.
        /// </summary>
        public override void ConvertToC3D(ITransactionProxy ts, Feature feature, IDocumentProxy doc, double scale, string taskGuid)
        {

        }

        public override List<Feature> ConvertToQuadri(ITransactionProxy ts, IDBObjectProxy c3dObject, double scale,
            IQuadriSession session, IQuadriTask task)
        {
            // Any object that is not a pressure network skips conversion and gets an empty list,
            // because allConvOK is still true.
            var obj = c3dObject as IPressureNetworkProxy;
            var allConverted = new List<Feature>();
            bool allConvOK = true;
            if (obj != null)
            {
                try
                {
                    
                    var pipeIdCollection = obj.GetPipeIds();
                    var fittingIdCollection = obj.GetFittingIds();
                    var appurtenanceIdCollection = obj.GetAppurtenanceIds();

                    // &= evaluates both sides, so all three collections are processed even after
                    // an earlier one fails. The flag is true only if every call returns true.
                    allConvOK &= ConvertChildrenObject(ts, pipeIdCollection, scale, session, task);
                    allConvOK &= ConvertChildrenObject(ts, fittingIdCollection, scale, session, task);
                    allConvOK &= ConvertChildrenObject(ts, appurtenanceIdCollection, scale, session, task);

                }
                catch (Exception e)
                {
                    // This runs when reading the id collections throws, or when a child read in
                    // ConvertChildrenObject throws. The error is logged, the remaining children
                    // are skipped, and an empty list is returned instead of the exception below.
                    _logger.Log("Exception in import network", LogEntryType.Error, e);
                    return allConverted;
                }
            }

            if (allConvOK)
            {
                // This method never adds to the list, so success always returns an empty list.
                return allConverted;
            }
            else 
            { 
                // The exception has no message; each failed child was already logged with its
                // object id.
                throw new Exception();
            }

            
        }

        /// <summary>
        /// Returns false as soon as any child converter has thrown, but keeps looping over the
        /// remaining ids. The count adds up returned features, and a null from the fitting or
        /// appurtenance converters adds 0. For example, two fittings converted plus one non-civil
        /// object log 2.
        /// </summary>
        private bool ConvertChildrenObject(
            ITransactionProxy ts,
            IObjectIdCollectionProxy idCollection,
            double scale,
            IQuadriSession session,
            IQuadriTask task)
        {
            int countConvertedObject = 0;
            string convertedObjectTag = "";
            bool convSucceed = true;           
            foreach (var id in idCollection.ObjectIds)
            {
                // This read sits outside the try, so an exception here escapes the loop and lands
                // in ConvertToQuadri's catch.
                var obj = ts.GetObjectForRead(id);
                try
                {
                    var c3DObjectConverter = _objectConverterFactory.Create(obj.GetType());
                    // This is reassigned for each child, so the log line uses the last converter's
                    // tag.
                    convertedObjectTag = c3DObjectConverter.DisplayTag;
                    // The child converter receives the same solid-import option and entity index
                    // as this network converter.
                    c3DObjectConverter.ImportAllPipeAndStructureAsSolid = this.ImportAllPipeAndStructureAsSolid;
                    c3DObjectConverter.SetEntIndex(this.m_EntIndex);

                    var features = c3DObjectConverter.ConvertToQuadri(ts, obj, scale, session, task);
                    if (features != null)
                    {
                        countConvertedObject += features.Count;
                    }
                }
                catch (Exception e)
                {
                    _logger.Log($"Failed to read data from object with id {id}", LogEntryType.Error, e);
                    convSucceed = false;
                }

            }
            if (countConvertedObject > 0)
            {
                _logger.Log("Import: " + countConvertedObject + " " + convertedObjectTag + "(s)", LogEntryType.Info, null);
            }
            return convSucceed;
        }
    }
}
