/*
 * Handles Civil 3D sites. On import it creates a site, named from the feature, when the feature
 * has no external ID. On export it hands each feature line and parcel in the site to the converter
 * that the factory returns for that object's type. Child converters receive the site's handle as
 * their parent ID and produce the features; this converter only counts them for a log line and
 * returns an empty list.
 */
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Civil3DConnect.Entities;
using Civil3DConnect.Proxies;
using Microsoft.CSharp;
using System;
using System.Collections.Generic;
using static Autodesk.Civil.DatabaseServices.Parcel;
using Brimeto.Quadri.ConnectorCommon.Logging;
using Brimeto.Quadri.ConnectorCommon.Quadri;
using Novapoint.Service.TaskConnector;
using Cyvovo.Novapoint.Service;

namespace Civil3DConnect.Converters
{
    class SiteConverter : ObjectConverter
    {
        public const string TAG = "Site";
        private readonly ILogger _logger;
        private readonly IConverterFactory<Type, ObjectConverter> _objectConverterFactory;
        private readonly IExternalIDProvider _externalIdProvider;

        public SiteConverter(ILogger logger, IConverterFactory<Type, ObjectConverter> objectConverterFactory, IExternalIDProvider externalIdProvider, 
            IDrawingExternalIDCache drawingExternalIdCache)
        {
            _logger = logger;
            _objectConverterFactory = objectConverterFactory;
            _externalIdProvider = externalIdProvider;
        }

        public override string DisplayTag => TAG;

        /// <summary>
        /// A site is created only when the feature has no external ID, and it is named from
        /// OBJ_NAME; a feature that already has an ID causes no change.
        /// </summary>
        public override void ConvertToC3D(ITransactionProxy ts, Feature feature, IDocumentProxy doc, double scale, string taskGuid)
        {
            Transaction trans = ((TransactionProxy)ts).BackingTransaction;
            if (feature == null) return;
            ExternalID id = _externalIdProvider.GetID(feature);
            var name = GetFeatureAttributeValue(feature, "OBJ_NAME");
            CivilDocument civilDoc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;
            if (id == null)
            {
                var siteID = Site.Create(civilDoc, name);
                var site = trans.GetObject(siteID, OpenMode.ForWrite) as Site;
            }
        }

        /// <summary>
        /// Feature lines are converted before parcels. The returned list stays empty because child
        /// features are not collected here.
        /// </summary>
        public override List<Feature> ConvertToQuadri(ITransactionProxy ts, IDBObjectProxy c3dObject, double scale, IQuadriSession session, IQuadriTask task)
        {
            var dbObject = ((DBObjectProxy)c3dObject).BackingDBObject;

            var result = new List<Feature>();
            var site = dbObject as Site;
            if (site != null)
            {
                var featureLineIdCol = site.GetFeatureLineIds();
                var parcleIDCol = site.GetParcelIds();
                ConvertChildrenObject(ts, featureLineIdCol, scale, session, task, site);
                ConvertChildrenObject(ts, parcleIDCol, scale, session, task, site);
            }
            return result;
        }

        /// <summary>
        /// Converts each object in idCollection with the converter for its type. count totals the
        /// returned features and skips null results, while displayTag keeps the last child
        /// converter's tag. For example, three children yielding one feature each log "Import: 3
        /// &lt;tag&gt;(s)"; nothing is logged when count is 0.
        /// </summary>
        private void ConvertChildrenObject(ITransactionProxy ts, ObjectIdCollection idCollection, double scale, IQuadriSession session, IQuadriTask task, Site site)
        {
            Transaction trans = ((TransactionProxy)ts).BackingTransaction;
            Editor editor = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            int count = 0;
            string displayTag = "";
            foreach (ObjectId childObjID in idCollection)
            {
                DBObject childObj = trans.GetObject(childObjID, OpenMode.ForRead);
                ObjectConverter childObjectConverter = _objectConverterFactory.Create(childObj.GetType());
                // The site's handle value is passed as a decimal string.
                childObjectConverter.SetParentHandleId(site.Handle.Value.ToString());
                var features = childObjectConverter.ConvertToQuadri(ts, childObj.ToProxy(), scale, session, task);
                if (features != null)
                    count += features.Count;
                displayTag = childObjectConverter.DisplayTag;
            }
            if (count > 0)
            { _logger.Log("Import: " + count.ToString() + " " + displayTag + "(s)", LogEntryType.Information); }
        }
    }
}
