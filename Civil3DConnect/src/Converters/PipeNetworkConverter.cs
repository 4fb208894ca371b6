/*
 * Converts a gravity pipe network for Quadri by handing its children to other converters. It
 * fetches the network's pipe ids and structure ids. For each child it asks the factory for a
 * converter matching the child's runtime type, copies this converter's solid-import flag and
 * entity index onto it, and runs that converter's ConvertToQuadri. Child results only feed one
 * info log line per collection, and the network adds no features of its own. Child failures are
 * logged one by one and become a single thrown exception once both collections are done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Quadri.ConnectorCommon.Logging;
using Brimeto.Quadri.ConnectorCommon.Quadri;
using Novapoint.Service.TaskConnector;
using Civil3DConnect.Entities;
using Civil3DConnect.Proxies;
using Entity = Autodesk.Civil.DatabaseServices.Entity;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil;

namespace Civil3DConnect.Converters
{
    class PipeNetworkConverter : ObjectConverter
    {
        public const string TAG = "Pipe network";

        private readonly ILogger _logger;
        private readonly IConverterFactory<Type, ObjectConverter> _objectConverterFactory;

        public PipeNetworkConverter(
            ILogger logger,
            IConverterFactory<Type, ObjectConverter> objectConverterFactory,
            IDrawingExternalIDCache drawingExternalIdCache)
        {
            _logger = logger;
            _objectConverterFactory = objectConverterFactory;
            // _drawingExternalIdCache is not declared in this class, so this stores the cache in a
            // member inherited from ObjectConverter.
            _drawingExternalIdCache = drawingExternalIdCache;
        }

        public override string DisplayTag
        {
            get { return TAG; }
        }

        /// <summary>
        /// Import into Civil 3D has an empty body here, so calling it changes nothing.
        /// </summary>
        public override void ConvertToC3D(ITransactionProxy ts, Feature feature, IDocumentProxy doc, double scale, string taskGuid)
        {

        }

        public override List<Feature> ConvertToQuadri(ITransactionProxy ts, IDBObjectProxy c3dObject, double scale,
            IQuadriSession session, IQuadriTask task)
        {
            // An object that is not a pipe network skips all conversion. Because allConvOK is
            // still true, the caller gets an empty list.
            var obj = c3dObject as IPipeNetworkProxy;
            var allConverted = new List<Feature>();
            bool allConvOK = true;
            if (obj !=null)
            {
                try
                {
                    var pipeIdCollection = obj.GetPipeIds();
                    var structureIdCollection = obj.GetStructureIds();

                    // &= on bool evaluates both operands, so structures are still converted after
                    // a pipe failure. allConvOK stays true only if both calls return true.
                    allConvOK &= ConvertChildrenObject(ts, pipeIdCollection, scale, session, task);
                    allConvOK &= ConvertChildrenObject(ts, structureIdCollection, scale, session, task);

                }
                catch (Exception e)
                {
                    // This catch runs when fetching the id collections fails, or when reading a
                    // child inside ConvertChildrenObject throws. The error is logged and an empty
                    // list is returned in place of the exception below, and any remaining children
                    // are skipped.
                    _logger.Log("Exception in import network", LogEntryType.Error, e);
                    return allConverted;
                }
            }

            if (allConvOK)
            {
                // Nothing is added to this list in this method, so success returns an empty list.
                return allConverted;
            }
            else 
            { 
                // The exception has no message. Each failing object id was already logged in
                // ConvertChildrenObject.
                throw new Exception();
            }

            
        }

        /// <summary>
        /// Returns false if any child converter throws and true otherwise, including for an empty
        /// collection. The logged number counts returned features, not objects. For example, three
        /// children returning one feature each plus one child returning null log 3.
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
                // This read is outside the try, so a failure here ends the loop and is caught in
                // ConvertToQuadri.
                var obj = ts.GetObjectForRead(id);
                try
                {
                    var c3DObjectConverter = _objectConverterFactory.Create(obj.GetType());
                    // This is overwritten for every child, so the log line names the last child
                    // converter's tag.
                    convertedObjectTag = c3DObjectConverter.DisplayTag;
                    c3DObjectConverter.ImportAllPipeAndStructureAsSolid = this.ImportAllPipeAndStructureAsSolid;
                    c3DObjectConverter.SetEntIndex(this.m_EntIndex);

                    var features = c3DObjectConverter.ConvertToQuadri(ts, obj, scale, session, task);
                    if (features != null)
                    {
                        countConvertedObject += features.Count;
                    }
                }
                catch(Exception e)
                {
                    _logger.Log($"Failed to read data from object with id {id}", LogEntryType.Error, e);
                    convSucceed = false;
                }

            }
            if (countConvertedObject > 0)
            {
                _logger.Log("Import: " + countConvertedObject  + " " + convertedObjectTag + "(s)", LogEntryType.Info, null);
            }
            return convSucceed;
        }
    }
}
