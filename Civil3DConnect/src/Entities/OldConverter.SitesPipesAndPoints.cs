/*
 * Walks the active Civil 3D drawing and turns its sites, pipe networks and COGO points into
 * Novapoint geometry with attributes, scaling every coordinate by _scale about the origin. Site
 * feature lines and parcels are collected into the _siteFeatureLines and _listParcels lists, while
 * pipes, structures and COGO points are written out one at a time as they are read. Most readers
 * come in two overloads. One writes each feature through DCM_NDAPI.Instance.SetFeature into
 * _outTaskGuid and _outTempDb. The other builds a TaskConnector Feature for a given session and
 * task and tags it with the task GUID. Each reader locks the active document and opens one
 * transaction for its whole walk, and every helper it calls runs inside that lock and transaction.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;

using Cyvovo.Novapoint.NDAPI;
using Cyvovo.Novapoint.Service.Geometry;

using Civil3DConnect.Proxies;

namespace Civil3DConnect.Entities
{
    // This class is a place holder for old connector code that has been put on ice, but not deleted since it might
    // be picked up at some point. This code can then be removed at a later date.
    partial class OldConverter
    {
        /// <summary>
        /// Read all civil site entries, and store them in session
        /// </summary>
        private void ReadSites()
        {
            // Both lists are emptied first, so a repeated call replaces the features from an
            // earlier read instead of appending duplicates to them.
            _listParcels.Clear();
            _siteFeatureLines.Clear();

            // The Civil document supplies the site ids and the AutoCAD database supplies the block
            // table; both come from the same MdiActiveDocument.
            var doc = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;
            var db = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            // The lock and the single transaction cover every site, feature line and parcel opened
            // below, and objects taken from acTrans are only valid until it is disposed.
            using (DocumentLock acLckDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.LockDocument())
            {
                using (Transaction acTrans = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
                {

                    BlockTable bt = (BlockTable)acTrans.GetObject(db.BlockTableId, OpenMode.ForRead);
                    BlockTableRecord btr = (BlockTableRecord)acTrans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite);

                    // Each site is handled in two passes: its feature lines first, then its
                    // parcels, each pass adding to its own list.
                    foreach (ObjectId siteId in doc.GetSiteIds())
                    {

                        Autodesk.Civil.DatabaseServices.Site site = acTrans.GetObject(siteId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Site;

                        ///First get the FeatureLines for the Site:
                        ObjectIdCollection featureLines = site.GetFeatureLineIds();
                        ObjectIdCollection alignments = site.GetAlignmentIds();

                        foreach (ObjectId featureLineId in featureLines)
                        {
                            Autodesk.Civil.DatabaseServices.FeatureLine featureLine = acTrans.GetObject(featureLineId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.FeatureLine;
                            // When the base curve is a Polyline, vertices and bulges are read from
                            // it directly; any other curve type goes to the COM fallback in the
                            // else branch.
                            Polyline polyline = featureLine.BaseCurve as Polyline;

                            if (polyline != null)
                            {
                                var pg = new NDAPI_Polyline();

                                var count = polyline.NumberOfVertices;
                                // Each vertex keeps the bulge at the same index, so arc segments
                                // survive, and only the coordinates are scaled; with _scale 1000 a
                                // vertex at (1.5, 2, 0.3) becomes (1500, 2000, 300).
                                for (var i = 0; i < count; i++)
                                {
                                    var pt = polyline.GetPoint3dAt(i);
                                    Point3d p = pt.ScaleBy(_scale, Point3d.Origin); // apply scale-factor
                                    pg.AppendVertex(p.X, p.Y, p.Z, polyline.GetBulgeAt(i));
                                }

                                // The handle, written as a decimal string, becomes the FeatureId
                                // and the output task guid becomes the namespace, so each record
                                // maps back to its drawing object.
                                C3DObject siteFeatureLine = new C3DObject(
                                    featureLine.ToProxy(),
                                    pg,
                                    featureLine.Name,
                                    featureLine.GetType().Name,
                                    featureLine.Layer)
                                {
                                    FeatureId = featureLine.Handle.Value.ToString(),
                                    NameSpace = _outTaskGuid
                                };

                                _siteFeatureLines.Add(siteFeatureLine);

                            }
                            else
                            {
                                // COGO Points in the site are not valid entities and GetPoints works only with 3D elements (netcore issue!).
                                var acadObject = featureLine.AcadObject;
                                // This one-element argument array is reused: first it carries the
                                // short value 1 to GetPoints, then each point array to
                                // GetBulgeAtPoint.
                                object[] param = { (short)1 };
                                // GetPoints is called by late binding on the COM object and is
                                // expected to return a flat array of x, y, z triples; any other
                                // result makes the as-cast null and the feature line is left out.
                                var points = acadObject.GetType().InvokeMember("GetPoints", System.Reflection.BindingFlags.InvokeMethod, null, acadObject, param) as double[];
                                if (points != null)
                                {
                                    var pg1 = new NDAPI_Polyline();

                                    // Integer division turns the flat array into whole points; a
                                    // 9-element array gives 3 vertices, built from indices 0-2,
                                    // 3-5 and 6-8.
                                    for (int i = 0; i < points.Length / 3; i++)
                                    {
                                        var pt = new Point3d(points[i * 3], points[i * 3 + 1], points[i * 3 + 2]);
                                        Point3d p = pt.ScaleBy(_scale, Point3d.Origin); // apply scale-factor

                                        // The bulge is looked up with the point returned by
                                        // GetPoints, not the scaled point.
                                        param[0] = pt.ToArray();
                                        // The result is unboxed straight to double, so a call that
                                        // returns anything else throws and ends the whole site
                                        // read.
                                        double bulge = (double)acadObject.GetType().InvokeMember("GetBulgeAtPoint", System.Reflection.BindingFlags.InvokeMethod, null, acadObject, param);
                                        pg1.AppendVertex(p.X, p.Y, p.Z, bulge);
                                    }


                                    // Built with the same name, type name, layer, handle and
                                    // namespace as the polyline branch, so both branches give the
                                    // same identity to a feature line.
                                    C3DObject siteFeatureLine1 = new C3DObject(
                                        featureLine.ToProxy(),
                                        pg1,
                                        featureLine.Name,
                                        featureLine.GetType().Name,
                                        featureLine.Layer)
                                    {
                                        FeatureId = featureLine.Handle.Value.ToString(),
                                        NameSpace = _outTaskGuid
                                    };

                                    _siteFeatureLines.Add(siteFeatureLine1);
                                }
                            }
                        }

                        ///Then continue with the parcels:
                        foreach (ObjectId parcelId in site.GetParcelIds())
                        {
                            Autodesk.Civil.DatabaseServices.Parcel parcel = acTrans.GetObject(parcelId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Parcel;
                            // A null result from BaseCurve2d leaves the parcel out of _listParcels
                            // altogether, along with its landNumber.
                            Polyline parcelPolyline = BaseCurve2d(parcel);

                            if (parcelPolyline != null)
                            {
                                foreach (ObjectId parcelAreaLabelId in parcel.GetAvailableParcelAreaLabelIds())
                                {
                                    ParcelAreaLabel parcelAreaLabel = acTrans.GetObject(parcelAreaLabelId, OpenMode.ForRead)
                                        as ParcelAreaLabel;
                                }

                                // The parcel becomes a bounded surface that has only an outer
                                // ring, marked closed; no inner rings are added.
                                var pg = new NDAPI_BoundedSurface();
                                var outerRing = new NDAPI_Polyline();
                                pg.OuterRing = outerRing;
                                outerRing.IsClosed = true;
                                var pt = parcel.Centroid;
                                // Every ring vertex takes the centroid's elevation, not its own;
                                // with _scale 0.001 and a centroid Z of 45, each vertex gets Z
                                // 0.045.
                                for (var i = 0; i < parcelPolyline.NumberOfVertices; i++)
                                {
                                    var point3D = parcelPolyline.GetPoint3dAt(i);
                                    var p = point3D.ScaleBy(_scale, Point3d.Origin);
                                    var bulge = parcelPolyline.GetBulgeAt(i);

                                    // The Z value here comes from the centroid, scaled like X
                                    // and Y.
                                    outerRing.AppendVertex(p.X, p.Y, pt.Z * _scale, bulge); // pt.Z has the elevation value for the parcel.
                                }

                                // The parcel shares the identity scheme of the feature lines: its
                                // handle as FeatureId and the output task guid as namespace.
                                C3DObject parcelContainer = new C3DObject(
                                    parcel.ToProxy(),
                                    pg,
                                    parcel.Name,
                                    parcel.GetType().Name,
                                    parcel.Layer)
                                {
                                    FeatureId = parcel.Handle.Value.ToString(),
                                    NameSpace = _outTaskGuid
                                };

                                // The parcel number is the only extra attribute, stored as a
                                // string under landNumber in the object's own attribute list.
                                parcelContainer.ListAttribute.Add(new KeyValuePair<string, string>("landNumber", parcel.Number.ToString()));

                                _listParcels.Add(parcelContainer);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Wraps one geometry and its attribute list in a TaskConnector Feature and hands it to the
        /// task with the session. All session-based writers in this class (UpdatePipe,
        /// UpdateStruct, ReadCogoPoint) go through it.
        /// </summary>
        private static void CreateFeature(Novapoint.Service.TaskConnector.Session session, Novapoint.Service.TaskConnector.Task task, Geometry geo, List<KeyValuePair<string, string>> attributes)
        {
            Novapoint.Service.TaskConnector.Feature feature = new Novapoint.Service.TaskConnector.Feature
            {
                Geometry = geo,
                Attributes = attributes
            };
            task.CreateFeature(session, feature);
        }


        /// <summary>
        /// Read all Pipes in database, and store them in session
        /// </summary>
        private void ReadPipes(IEntityAttributesProvider attributesProvider, IC3DReader c3dReader)
        {
            // The meter counts networks, not pipes; it takes one step before each network's pipes
            // and structures are read.
            ProgressMeter progressMeter = new ProgressMeter();
            progressMeter.Start("Read Pipe Networks");

            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            var civ = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;

            Editor ed = doc.Editor;

            using (var acLckDoc = doc.LockDocument())
            using (var acTrans = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
            {
                ObjectIdCollection pipeNetworks = civ.GetPipeNetworkIds();

                progressMeter.SetLimit(pipeNetworks.Count);
                foreach (ObjectId pipeNetworkId in pipeNetworks)
                {
                    progressMeter.MeterProgress();
                    // Pumping the Windows Forms message queue lets the progress meter repaint
                    // during a long walk over many networks.
                    System.Windows.Forms.Application.DoEvents();

                    Network network = acTrans.GetObject(pipeNetworkId, OpenMode.ForRead) as Network;
                    // Only networks whose BlockName compares equal to *Model_Space are read; a
                    // network in any other block is skipped together with its structures.
                    if(network.BlockName.CompareTo("*Model_Space") == 0) {
                        var pipeIds = network.GetPipeIds();

                        foreach (ObjectId pipeId in pipeIds)
                        {
                            Autodesk.Civil.DatabaseServices.Pipe pipe =
                                            acTrans.GetObject(pipeId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Pipe;

                            // Each pipe is wrapped as a proxy before conversion, and the
                            // _importPipeAndStructureAsSolid field chooses between solid and line
                            // output.
                            UpdatePipe(doc, (IPipeProxy)pipe.ToProxy(), attributesProvider, this._importPipeAndStructureAsSolid, c3dReader);
                        }
                        // The count is the number of pipe ids in the network, including pipes that
                        // UpdatePipe skipped because GetPipeData returned null.
                        ed.WriteMessage("Import: " + pipeIds.Count.ToString() + " Pipes\n");

                        /// Not much use for Structures as workflows in Autodesk Vault changes the layout to None
                        var structureIds = network.GetStructureIds();

                        foreach (ObjectId structId in structureIds)
                        {
                            Autodesk.Civil.DatabaseServices.Structure structure =
                                            acTrans.GetObject(structId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Structure;

                            // Structures are passed as Civil objects rather than proxies, and
                            // UpdateStruct reads them while acTrans is still open.
                            UpdateStruct(doc, structure, attributesProvider, c3dReader);
                        }
                        ed.WriteMessage("Import: " + structureIds.Count.ToString() + " Structures\n");
                    }
                }
            }
            // The meter is stopped only after the lock and transaction are released, including
            // when the network list is empty.
            progressMeter.Stop();
        }

        /// <summary>
        /// Same walk as the overload above, but each pipe and structure is sent to
        /// task.CreateFeature for the given session instead of to the temporary database.
        /// </summary>
        private void ReadPipes(Novapoint.Service.TaskConnector.Session session, Novapoint.Service.TaskConnector.Task task, IEntityAttributesProvider attributesProvider, IC3DReader c3dReader)
        {
            ProgressMeter progressMeter = new ProgressMeter();
            progressMeter.Start("Read Pipe Networks");

            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            var civ = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;

            Editor ed = doc.Editor;

            using (var acLckDoc = doc.LockDocument())
            using (var acTrans = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
            {
                ObjectIdCollection pipeNetworks = civ.GetPipeNetworkIds();

                progressMeter.SetLimit(pipeNetworks.Count);
                foreach (ObjectId pipeNetworkId in pipeNetworks)
                {
                    progressMeter.MeterProgress();
                    System.Windows.Forms.Application.DoEvents();

                    Network network = acTrans.GetObject(pipeNetworkId, OpenMode.ForRead) as Network;
                    if (network.BlockName.CompareTo("*Model_Space") == 0)
                    {
                        var pipeIds = network.GetPipeIds();

                        foreach (ObjectId pipeId in pipeIds)
                        {
                            Autodesk.Civil.DatabaseServices.Pipe pipe =
                                            acTrans.GetObject(pipeId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Pipe;

                            UpdatePipe(doc, (IPipeProxy)pipe.ToProxy(), session, task, attributesProvider, this._importPipeAndStructureAsSolid, c3dReader);
                        }
                        ed.WriteMessage("Import: " + pipeIds.Count.ToString() + " Pipes\n");

                        /// Not much use for Structures as workflows in Autodesk Vault changes the layout to None
                        var structureIds = network.GetStructureIds();

                        foreach (ObjectId structId in structureIds)
                        {
                            Autodesk.Civil.DatabaseServices.Structure structure =
                                            acTrans.GetObject(structId, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Structure;

                            UpdateStruct(doc, structure, session, task, attributesProvider, c3dReader);
                        }
                        ed.WriteMessage("Import: " + structureIds.Count.ToString() + " Structures\n");
                    }
                }
            }
            progressMeter.Stop();
        }


        ///This function takes a pipe and retrieves its information and passes it to the session object for communication with Novapoint 
        private void UpdatePipe(Document doc, IPipeProxy pipe, IEntityAttributesProvider attributesProvider, bool importAsSolid, IC3DReader c3dReader)
        {
            // A null from GetPipeData means the pipe yields nothing to export, so the method
            // returns before any attribute work.
            C3DObject pipeInfo = c3dReader.GetPipeData(pipe, importAsSolid, _scale);

            if (pipeInfo == null)
            {
                return;
            }

            // FeatureId and NameSpace are set before the attribute provider receives pipeInfo.
            pipeInfo.FeatureId = pipe.Handle.Value.ToString();
            pipeInfo.NameSpace = _outTaskGuid;

            // Get the attrributes from the Civil3D object
            var attributes = attributesProvider.GetAttributes(pipeInfo, new DocumentProxy(doc), _scale, this._isPlannedFeature);

            //Add additional attributes
            attributes.Add(new KeyValuePair<string, string>("Civil3dObjectStyleName", pipe.StyleName));
            // With a proxy type named PipeProxy and style Standard this gives PipeProxy-Standard;
            // the type name is the runtime type of the proxy object.
            attributes.Add(new KeyValuePair<string, string>("Civil3dObjectTypeNameAndStyleName", pipe.GetType().Name + "-" + pipe.StyleName));

            if (pipeInfo.Data != null)
            {
                // The attribute list is passed by ref, and the pipe handle string is passed again
                // as the feature's key.
                DCM_NDAPI.Instance.SetFeature(_outTaskGuid, _outTempDb, ref attributes, pipeInfo.Data, pipe.Handle.Value.ToString());
            }
        }

        ///This function takes a pipe and retrieves its information and passes it to the session object for
        ///communication with Novapoint 
        private void UpdatePipe(
            Document doc,
            IPipeProxy pipe,
            Novapoint.Service.TaskConnector.Session session,
            Novapoint.Service.TaskConnector.Task task,
            IEntityAttributesProvider attributesProvider,
            bool importAsSolid,
            IC3DReader c3dReader)
        {
            C3DObject pipeInfo = c3dReader.GetPipeData(pipe, importAsSolid, _scale);

            if (pipeInfo == null)
            {
                return;
            }

            pipeInfo.FeatureId = pipe.Handle.Value.ToString();
            // In this overload the namespace is the task's GUID rather than _outTaskGuid, matching
            // where CreateFeature sends the feature.
            pipeInfo.NameSpace = task.GUID.ToString();

            // Get the attrributes from the Civil3D object
            var attributes = attributesProvider.GetAttributes(pipeInfo, new DocumentProxy(doc), _scale, this._isPlannedFeature);

            //Add additional attributes
            attributes.Add(new KeyValuePair<string, string>("Civil3dObjectStyleName", pipe.StyleName));
            attributes.Add(new KeyValuePair<string, string>("Civil3dObjectTypeNameAndStyleName", pipe.GetType().Name + "-" + pipe.StyleName));


            // Attributes are built even when Data is null, but nothing is created in that case.
            if (pipeInfo.Data != null)
            {
                CreateFeature(session, task, pipeInfo.Data, attributes);
            }
        }
        // This function takes a Structure on the drawing and retrieves its information and passes it to the session object for
        ///communication with Novapoint 
        private void UpdateStruct(Document doc, Structure structure, IEntityAttributesProvider attributesProvider, IC3DReader c3dReader)
        {
            // The structure goes to the reader without a proxy wrapper; a null result ends the
            // method with nothing written.
            C3DObject structureInfo = c3dReader.GetStructData(structure, _scale);

            // Check that the structure exist. If we don't get information then there is nothing to update.
            if (structureInfo == null)
                return;

            structureInfo.FeatureId = structure.Handle.Value.ToString();
            // Unlike pipes, structures get no style attributes in this overload, only those from
            // the provider.
            structureInfo.NameSpace = _outTaskGuid;

            var attributes = attributesProvider.GetAttributes(structureInfo, new DocumentProxy(doc), _scale, this._isPlannedFeature);

            if (structureInfo.Data != null)
            {
                // Uses the same store and key scheme as UpdatePipe: the output task guid, the
                // temporary database and the handle string.
                DCM_NDAPI.Instance.SetFeature(_outTaskGuid, _outTempDb, ref attributes, structureInfo.Data, structure.Handle.Value.ToString());
            }
        }

        private void UpdateStruct(Document doc, Structure structure, Novapoint.Service.TaskConnector.Session session, Novapoint.Service.TaskConnector.Task task, IEntityAttributesProvider attributesProvider, IC3DReader c3dReader)
        {
            C3DObject structureInfo = c3dReader.GetStructData(structure, _scale);

            // Check that the structure exist. If we don't get information then there is nothing to update.
            if (structureInfo == null)
                return;

            structureInfo.FeatureId = structure.Handle.Value.ToString();
            // The namespace follows the task GUID, as it does for pipes in the session path.
            structureInfo.NameSpace = task.GUID.ToString();

            var attributes = attributesProvider.GetAttributes(structureInfo, new DocumentProxy(doc), _scale, this._isPlannedFeature);

            //Add additional Attributes
            attributes.Add(new KeyValuePair<string, string>("Easting", structure.Easting.ToString()));
            attributes.Add(new KeyValuePair<string, string>("Northing", structure.Northing.ToString()));
            attributes.Add(new KeyValuePair<string, string>("RimElevation", structure.RimElevation.ToString()));


            if (structureInfo.Data != null)
            {
                CreateFeature(session, task, structureInfo.Data, attributes);
            }
        }

        ///Read CogoPoints from civil database
        private void ReadCogoPoints(IEntityAttributesProvider attributesProvider)
        {
            // COGO points come from the Civil document's CogoPoints collection, not from the sites
            // read by ReadSites.
            Autodesk.Civil.ApplicationServices.CivilDocument civ = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;

            using (var acLckDoc = doc.LockDocument())
            using (var acTrans = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
            {
                // The index is advanced for every id in the collection, including ids that do not
                // cast to CogoPoint, so it always matches the position in civ.CogoPoints.
                int cogoPointIndex = 0;
                foreach (ObjectId id in civ.CogoPoints)
                {
                    // ObjectId.GetObject opens the object through the top transaction, which is
                    // acTrans here, so this call must stay inside the using block.
                    Autodesk.Civil.DatabaseServices.CogoPoint cogoPoint = id.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.CogoPoint;
                    ReadCogoPoint(doc, cogoPoint, attributesProvider, _explodeCogoPointBlock, cogoPointIndex++);
                }
                // The message reports the size of the whole collection, not the number of points
                // actually written.
                ed.WriteMessage("Import: " + civ.CogoPoints.Count.ToString() + " CogoPoints\n");
            }
        }

        ///Read CogoPoints from civil database
        private void ReadCogoPoints(Novapoint.Service.TaskConnector.Session session, Novapoint.Service.TaskConnector.Task task, IEntityAttributesProvider attributesProvider)
        {
            // Same walk as the overload above, but each point is written through the session and
            // task.
            var civ = Autodesk.Civil.ApplicationServices.CivilApplication.ActiveDocument;
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            Editor ed = doc.Editor;

            using (var acLckDoc = doc.LockDocument())
            using (var acTrans = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
            {
                int cogoPointIndex = 0;
                // The running index is handed on to ExplodeBlock in the same way as in the other
                // overload.
                foreach (ObjectId id in civ.CogoPoints)
                {
                    Autodesk.Civil.DatabaseServices.CogoPoint cogoPoint = id.GetObject(OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.CogoPoint;
                    ReadCogoPoint(doc, cogoPoint, session, task, attributesProvider, _explodeCogoPointBlock, cogoPointIndex++);
                }
                ed.WriteMessage("Import: " + civ.CogoPoints.Count.ToString() + " CogoPoints\n");
            }
        }

        //Actually read cogo point
        private void ReadCogoPoint(Document doc, Autodesk.Civil.DatabaseServices.CogoPoint cogoPoint, IEntityAttributesProvider attributesProvider, bool bExplodeBlock, int entIndex)
        {
            // A null here comes from the as-cast in the caller, and such ids are skipped without a
            // message.
            if (cogoPoint == null)
                return;

            var handle = cogoPoint.Handle.Value.ToString();
            // Only the location is scaled; the raw description becomes the object's name.
            Point3d location = cogoPoint.Location.ScaleBy(_scale, Point3d.Origin); // Apply scale-factor
            // The C3DObject carries the point geometry, and its Data is written as-is once the
            // provider has built the attributes.
            var pointInfo = new C3DObject(cogoPoint.ToProxy(),
                new NDAPI_Point(location.X, location.Y, location.Z),
                cogoPoint.RawDescription,
                cogoPoint.GetType().Name,
                cogoPoint.Layer)
            {
                FeatureId = cogoPoint.Handle.Value.ToString(),
                NameSpace = _outTaskGuid
            };

            // Get Attributes from Civil3D object.
            var pointattributes = attributesProvider.GetAttributes(pointInfo, new DocumentProxy(doc), _scale, this._isPlannedFeature);

            //set point
            DCM_NDAPI.Instance.SetFeature(_outTaskGuid, _outTempDb, ref pointattributes, pointInfo.Data, handle);

            //Must explode the Block entity and give all it's sub-entitys the attributes
            if (bExplodeBlock)
            {
                // Explosion runs only after the point itself has been written, and gets the raw
                // description, the document and the running index.
                ExplodeBlock(cogoPoint, cogoPoint.RawDescription, doc, attributesProvider, entIndex);
            }
        }

        // Actually read cogo point
        private void ReadCogoPoint(
            Document doc,
            Autodesk.Civil.DatabaseServices.CogoPoint cogoPoint,
            Novapoint.Service.TaskConnector.Session session,
            Novapoint.Service.TaskConnector.Task task,
            IEntityAttributesProvider attributesProvider,
            bool bExplodeBlock,
            int entIndex)
        {
            // As in the other overload, a null point is skipped before any handle or location is
            // read.
            if (cogoPoint == null)
                return;
            var handle = cogoPoint.Handle.Value.ToString();

            Point3d location = cogoPoint.Location.ScaleBy(_scale, Point3d.Origin); // Apply scale-factor
            // The namespace is the task GUID, which keeps it consistent with the pipes and
            // structures sent to the same task.
            var pointInfo = new C3DObject(cogoPoint.ToProxy(),
                new NDAPI_Point(location.X, location.Y, location.Z),
                cogoPoint.RawDescription,
                cogoPoint.GetType().Name,
                cogoPoint.Layer)
            {
                FeatureId = cogoPoint.Handle.Value.ToString(),
                NameSpace = task.GUID.ToString()
            };

            // Get Attributes from Civil3D object.
            var pointattributes = attributesProvider.GetAttributes(pointInfo, new DocumentProxy(doc), _scale, this._isPlannedFeature);
            // There is no null check on Data here because the point geometry is always built just
            // above.
            CreateFeature(session, task, pointInfo.Data, pointattributes);

            //Must explode the Block entity and give all it's sub-entitys the attributes
            if (bExplodeBlock)
            {
                // This overload of ExplodeBlock takes the task before the session, the reverse of
                // the order used by CreateFeature.
                ExplodeBlock(cogoPoint, cogoPoint.RawDescription, doc, task, session, attributesProvider, entIndex);
            }
        }
    }
}
