/*
 * Writes the results of a Novapoint task back onto the Civil 3D alignments and profiles of the
 * active drawing, and converts Civil 3D alignment pieces and parcels into forms used elsewhere in
 * the converter. GetListFeatureAndHandleID fills two shared dictionaries: one maps a drawing
 * object's handle string to a feature id, the other maps a feature id to the feature.
 * UpdateAlignment and UpdateProfileGeometries read those dictionaries, so it has to run before
 * them for any match to be found. UpdateAlignment walks every alignment in one transaction. It
 * hands alignments that have profiles to UpdateProfileGeometries and matches alignments without
 * profiles by their own handle, rewriting horizontal geometry and PVIs from the matched feature's
 * design curves. The ConvertAlignmentEnt overloads, BaseCurve2d and FindNetwordElementObjectHandle
 * are standalone converters that turn alignment pieces, parcels and baseline properties into
 * export elements, polylines and handles.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.ApplicationServices;
using Cyvovo.Novapoint.Service.Geometry;
using Cyvovo.Novapoint.Service;
using Autodesk.Aec.PropertyData.DatabaseServices;


namespace Civil3DConnect.Entities
{
    internal partial class OldConverter
    {
        /// <summary>
        /// Search for the network element handle in the property set VerticalBaseline and HorizontalBaseline
        /// of the alignment. The alignment MUST have one of these attributes.
        /// VerticalBaseline is a property that is added on the alignment after the alignment is created from 
        /// the NodePoint Alignment Editor.
        /// HorizontalBaseline is stored in property "Element Name" for the profile when using the NodePoint Vertical Design tool.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="idEntity"></param>
        /// <returns></returns>
        private string FindNetwordElementObjectHandle(Document doc, ObjectId idEntity)
        {
            // Stays an empty string when idEntity is ObjectId.Null or the entity carries neither
            // baseline property.
            var objHandle = string.Empty;
            if (idEntity != ObjectId.Null)
            {
                // Objects are only opened ForRead through a transaction on the active document's
                // database; nothing is modified, so it is disposed without a Commit.
                using (var transaction = Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
                {
                    var obj = transaction.GetObject(idEntity, OpenMode.ForRead) as Autodesk.AutoCAD.DatabaseServices.Entity;
                    var verticalBaseline = string.Empty;
                    var horizontalBaseline = string.Empty;
                    // Each attached property set is opened together with its definition, so
                    // property names are checked against the definition's list.
                    foreach (var psId in PropertyDataServices.GetPropertySets(obj!))
                    {
                        // These checks run at the start of the next property set. Once either
                        // baseline value has been found in one set, the remaining sets are
                        // skipped, but both values can still be read when they sit in the same
                        // set.
                        if (!string.IsNullOrEmpty(verticalBaseline))
                        {
                            break;
                        }
                        if (!string.IsNullOrEmpty(horizontalBaseline))
                        {
                            break;
                        }
                        // The two false arguments are openErased and forceOpenOnLockedLayer, so an
                        // erased property set is not opened.
                        var ps = transaction.GetObject(psId, OpenMode.ForRead, false, false) as PropertySet;
                        var psDef = transaction.GetObject(ps!.PropertySetDefinition, OpenMode.ForRead) as PropertySetDefinition;

                        foreach (var d in psDef!.Definitions)
                        {
                            if (d.Name == "VerticalBaseline")
                            {
                                // The value is read by resolving the property's id from its name;
                                // a null value leaves verticalBaseline empty, so this set does not
                                // count as a match.
                                var iProp = ps.PropertyNameToId(d.Name);
                                var propValue = ps.GetAt(iProp);
                                if (propValue != null)
                                    verticalBaseline = propValue.ToString();
                            } else if (d.Name == "HorizontalBaseline")
                            {
                                var iProp = ps.PropertyNameToId(d.Name);
                                var propValue = ps.GetAt(iProp);
                                if (propValue != null)
                                    horizontalBaseline = propValue.ToString();
                            }
                        }
                    }

                    // The vertical baseline is looked up first and wins when it maps to a handle;
                    // the horizontal baseline is used only when that lookup yields nothing.
                    if (!string.IsNullOrEmpty(verticalBaseline))
                    {
                        _dicAlignmentHandle.TryGetValue(verticalBaseline, out objHandle);
                    }

                    if (string.IsNullOrEmpty(objHandle) && !string.IsNullOrEmpty(horizontalBaseline))
                    {
                        _dicAlignmentHandle.TryGetValue(horizontalBaseline, out objHandle);
                    }
                }
            }
            return objHandle;
        }

        /// <summary>
        /// Converts one alignment entity into a HorizontalAlignmentElement with coordinates,
        /// stations and radii multiplied by scale. Points are scaled about the origin, so (100, 50)
        /// at scale 0.001 becomes (0.1, 0.05). Returns null for a null entity or an entity type not
        /// handled below.
        /// </summary>
        private static HorizontalAlignmentElement ConvertAlignmentEnt(AlignmentEntity alignEnt, Int32 iElementNo, double scale)
        {
            if (alignEnt == null)
            {
                return null;
            }

            var entType = alignEnt.EntityType;
            switch (entType)
            {
                case AlignmentEntityType.Line: // Line
                    var line = (AlignmentLine)alignEnt;
                    var pathLine = new HorizontalAlignmentElement { ElementNo = iElementNo };
                    var startPointLine = line.StartPoint.ScaleBy(scale, new Point2d());
                    pathLine.StartX = startPointLine.X;
                    pathLine.StartY = startPointLine.Y;

                    pathLine.FromStation = line.StartStation * scale;
                    var endPointLine = line.EndPoint.ScaleBy(scale, new Point2d());
                    pathLine.EndX = endPointLine.X;
                    pathLine.EndY = endPointLine.Y;
                    pathLine.ToStation = line.EndStation * scale;
                    return pathLine;

                case AlignmentEntityType.Arc: // Arc
                    var arc = (AlignmentArc)alignEnt;
                    var pathArc = new HorizontalAlignmentElement { ElementNo = iElementNo };
                    var startPointArc = arc.StartPoint.ScaleBy(scale, new Point2d());
                    pathArc.StartX = startPointArc.X;
                    pathArc.StartY = startPointArc.Y;
                    pathArc.FromStation = arc.StartStation * scale;
                    pathArc.FromRadius = arc.Radius * scale;

                    var endPointArc = arc.EndPoint.ScaleBy(scale, new Point2d());
                    pathArc.EndX = endPointArc.X;
                    pathArc.EndY = endPointArc.Y;
                    pathArc.ToStation = arc.EndStation * scale;
                    pathArc.ToRadius = arc.Radius * scale;

                    // The radius sign encodes turn direction: a clockwise arc of radius 250 at
                    // scale 1 exports +250 at both ends, and a counter-clockwise one exports -250.
                    if (!arc.Clockwise)
                    {
                        pathArc.ToRadius *= -1;
                        pathArc.FromRadius *= -1;
                    }

                    return pathArc;

                case AlignmentEntityType.Spiral: // Spiral
                    var spiral = alignEnt as AlignmentSpiral;
                    if (spiral != null)
                    {
                        var pathSpiral = new HorizontalAlignmentElement { ElementNo = iElementNo };
                        var startPoint = spiral.StartPoint.ScaleBy(scale, new Point2d());
                        pathSpiral.StartX = startPoint.X;
                        pathSpiral.StartY = startPoint.Y;
                        pathSpiral.FromStation = spiral.StartStation * scale;

                        pathSpiral.FromRadius = spiral.RadiusIn * scale;
                        // An infinite radius is a straight end; it is written as 0, so no infinity
                        // reaches the exported element.
                        if (Double.IsInfinity(spiral.RadiusIn))
                            pathSpiral.FromRadius = 0;

                        var endPoint = spiral.EndPoint.ScaleBy(scale, new Point2d());
                        pathSpiral.EndX = endPoint.X;
                        pathSpiral.EndY = endPoint.Y;
                        pathSpiral.ToStation = spiral.EndStation * scale;

                        pathSpiral.ToRadius = spiral.RadiusOut * scale;
                        if (Double.IsInfinity(spiral.RadiusOut))
                            pathSpiral.ToRadius = 0;

                        // Param takes spiral.A unscaled, unlike the stations and radii.
                        pathSpiral.Param = spiral.A;
                        // A right-turning spiral has both radii negated after the infinity checks.
                        // With RadiusIn infinite and RadiusOut 300 at scale 1, FromRadius ends as
                        // 0 and ToRadius as -300.
                        if (spiral.Direction == SpiralDirectionType.DirectionRight)
                        {
                            pathSpiral.ToRadius *= -1;
                            pathSpiral.FromRadius *= -1;
                        }
                        return pathSpiral;
                    }

                    // A Spiral-typed entity that is not an AlignmentSpiral is tried as a
                    // spiral-curve-spiral group. Only one sub-entity is returned: SpiralIn, or
                    // SpiralOut when converting SpiralIn throws.
                    var scs = alignEnt as AlignmentSCS;
                    if (scs != null)
                    {
                        try
                        {
                            return ConvertAlignmentEnt(scs.SpiralIn, iElementNo++, scale);
                        }
                        catch (System.Exception)
                        {
                            try
                            {
                                return ConvertAlignmentEnt(scs.SpiralOut, iElementNo++, scale);
                            }
                            catch (System.Exception ex)
                            {
                                throw ex;
                            }
                        }
                    }
                    // Reached when a Spiral-typed entity is neither form; the method then returns
                    // null, as for any other entity type.
                    break;
            }

            return null;
        }

        /// <summary>
        /// Create a Element to export
        /// </summary>
        /// <param name="alignEnt">Sub Entity of Alignment</param>
        /// <param name="iElementNo">Element No</param>
        /// <returns></returns>
        private static HorizontalAlignmentElement ConvertAlignmentEnt(AlignmentSubEntity alignEnt, Int32 iElementNo, double scale)
        {
            // Applies the same scaling and sign rules to sub-entities; null input or a sub-entity
            // other than a line, arc or spiral yields null.
            if (alignEnt == null)
            {
                return null;
            }

            var entType = alignEnt.SubEntityType;
            switch (entType)
            {
                case AlignmentSubEntityType.Line: // Line
                    var line = (AlignmentSubEntityLine)alignEnt;
                    var pathLine = new HorizontalAlignmentElement { ElementNo = iElementNo };

                    var startPointLine = line.StartPoint.ScaleBy(scale, new Point2d());
                    var endPointLine = line.EndPoint.ScaleBy(scale, new Point2d());

                    pathLine.StartX = startPointLine.X;
                    pathLine.StartY = startPointLine.Y;
                    pathLine.FromStation = line.StartStation * scale;
                    pathLine.EndX = endPointLine.X;
                    pathLine.EndY = endPointLine.Y;
                    pathLine.ToStation = line.EndStation * scale;
                    return pathLine;


                case AlignmentSubEntityType.Arc: // Arc
                    var arc = (AlignmentSubEntityArc)alignEnt;
                    var pathArc = new HorizontalAlignmentElement { ElementNo = iElementNo };

                    var startPointArc = arc.StartPoint.ScaleBy(scale, new Point2d());
                    var endPointArc = arc.EndPoint.ScaleBy(scale, new Point2d());

                    pathArc.StartX = startPointArc.X;
                    pathArc.StartY = startPointArc.Y;
                    pathArc.FromStation = arc.StartStation * scale;
                    // Here the sign is applied while scaling: a counter-clockwise arc of radius
                    // 120 at scale 2 gives -240 for both FromRadius and ToRadius.
                    if (!arc.Clockwise)
                    {
                        pathArc.FromRadius = -arc.Radius * scale;
                        pathArc.ToRadius = -arc.Radius * scale;
                    }
                    else
                    {
                        pathArc.FromRadius = arc.Radius * scale;
                        pathArc.ToRadius = arc.Radius * scale;
                    }
                    pathArc.EndX = endPointArc.X;
                    pathArc.EndY = endPointArc.Y;
                    pathArc.ToStation = arc.EndStation * scale;
                    return pathArc;


                case AlignmentSubEntityType.Spiral: // Spiral
                    var spiral = (AlignmentSubEntitySpiral)alignEnt;
                    var pathSpiral = new HorizontalAlignmentElement { ElementNo = iElementNo };

                    var startPointSpiral = spiral.StartPoint.ScaleBy(scale, new Point2d());
                    var endPointSpiral = spiral.EndPoint.ScaleBy(scale, new Point2d());

                    pathSpiral.StartX = startPointSpiral.X;
                    pathSpiral.StartY = startPointSpiral.Y;
                    pathSpiral.FromStation = spiral.StartStation * scale;
                    pathSpiral.FromRadius = spiral.RadiusIn * scale;
                    // A straight spiral end with infinite radius is exported as 0.
                    if (Double.IsInfinity(spiral.RadiusIn))
                        pathSpiral.FromRadius = 0;

                    pathSpiral.EndX = endPointSpiral.X;
                    pathSpiral.EndY = endPointSpiral.Y;
                    pathSpiral.ToStation = spiral.EndStation * scale;

                    pathSpiral.ToRadius = spiral.RadiusOut * scale;
                    if (Double.IsInfinity(spiral.RadiusOut))
                        pathSpiral.ToRadius = 0;

                    // Negation runs after the infinity checks, so a straight end stays 0 and only
                    // a finite radius changes sign.
                    if (spiral.Direction == SpiralDirectionType.DirectionRight)
                    {
                        pathSpiral.FromRadius *= -1;
                        pathSpiral.ToRadius *= -1;
                    }

                    // The spiral parameter A is copied without scaling.
                    pathSpiral.Param = spiral.A;
                    return pathSpiral;

                // Any other sub-entity type produces no element.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Convert 2D Curve to Polyline
        /// </summary>
        /// <param name="parcel"></param>
        /// <returns></returns>
        private static Polyline BaseCurve2d(Parcel parcel)
        {
            // The polyline is built in memory and not added to any database here, so the caller
            // decides whether to append or dispose it.
            var polyLine = new Polyline();
            // The parcel is read through its late-bound COM object. Each property below is fetched
            // by name with InvokeMember and cast, so a missing member or a type mismatch fails at
            // run time.
            var acadObject = parcel.AcadObject;

            // the base curve of the parcel is the first parcel loop
            var parcelLoops =
            acadObject.GetType().InvokeMember("ParcelLoops",
                                    BindingFlags.GetProperty,
                                    null,
                                    acadObject, new object[] { 0 });

            // build bulge polyline from parcel loops
            int count =
            (int)parcelLoops.GetType().InvokeMember("Count",
                                      BindingFlags.GetProperty,
                                      null,
                                      parcelLoops, null);

            // Each loop item supplies its start point and bulge as vertex i, so item order sets
            // vertex order. No end point is read, because closing the polyline supplies the final
            // segment.
            for (var i = 0; i < count; i++)
            {
                var item =
                parcelLoops.GetType().InvokeMember("Item",
                                    BindingFlags.GetProperty,
                                    null,
                                    parcelLoops,
                                    new object[] { i });
                var x = (double)item.GetType().InvokeMember("StartX",
                                          BindingFlags.GetProperty,
                                          null,
                                          item, null);

                var y = (double)item.GetType().InvokeMember("StartY",
                                          BindingFlags.GetProperty,
                                          null,
                                          item, null);

                // Bulge defaults to 0, a straight segment. If reading Bulge throws, the empty
                // catch keeps that default and the vertex is still added.
                var bulge = 0.0;
                try
                {
                    bulge =
                    (double)item.GetType().InvokeMember("Bulge",
                                          BindingFlags.GetProperty,
                                          null,
                                          item, null);

                }
                catch
                {
                }
                // Index i equals the current vertex count on each pass, so each vertex is
                // appended; the two zeros give the segment no width.
                polyLine.AddVertexAt(i,
                                      new Autodesk.AutoCAD.Geometry.Point2d(x, y), bulge,
                                      0, 0);
            }

            // Closing joins the last vertex back to the first, and the last vertex's bulge shapes
            // that closing segment.
            polyLine.Closed = true;
            return polyLine;
        }

        private void GetListFeatureAndHandleID(Novapoint.Service.TaskConnector.Task task)
        {
            // The editor is fetched up front so the catch block can report a failure on the
            // command line.
            var ed = Application.DocumentManager.MdiActiveDocument.Editor;
            // Both maps are reused across calls and emptied first, so lookups only see features of
            // the task passed in.
            if (_dicFeatureHandleIdPair == null)
            {
                _dicFeatureHandleIdPair = new Dictionary<string, string>();
            }
            else
            {
                _dicFeatureHandleIdPair.Clear();
            }

            if (_dicFeatureFeatureIdPair == null)
            {
                _dicFeatureFeatureIdPair = new Dictionary<string, Novapoint.Service.TaskConnector.Feature>();
            }
            else
            {
                _dicFeatureFeatureIdPair.Clear();
            }
            // One try covers the whole loop. Dictionary.Add throws on a duplicate feature id or
            // handle; the catch then prints the message and stops, leaving the entries already
            // added in place.
            try
            {
                var listFeatures = task.GetResultFeatures();
                foreach (var feature in listFeatures)
                {
                    bool _isExternalIdKey = false;
                    // Every feature is indexed by id before its attributes are checked, so a
                    // feature without attributes is still stored by id, though no handle points to
                    // it.
                    _dicFeatureFeatureIdPair.Add(feature.Quantities.featureId, feature);

                    if (feature.Attributes == null) continue;

                    var listAttributes = ConvertAttributeList.ConvertAttributeListToKeyPairValue(feature.Attributes);
                    foreach (var attribute in listAttributes)
                    {

                        // An ExternalID attribute is the preferred handle key, and the first one
                        // found is used.
                        if (attribute.Key == "ExternalID")
                        {
                            _dicFeatureHandleIdPair.Add(attribute.Value, feature.Quantities.featureId);
                            _isExternalIdKey = true;
                            break;
                        }
                    }

                    // Without ExternalID, the raw attribute list is searched for the key held in
                    // LocalId as the fallback handle key; a feature with neither gets no handle
                    // entry.
                    if (!_isExternalIdKey)
                    {
                        foreach (var attributeToString in feature.Attributes)
                        {
                            if (attributeToString.Key != LocalId)
                                continue;

                            _dicFeatureHandleIdPair.Add(attributeToString.Value, feature.Quantities.featureId);
                            break;

                        }
                    }

                }
            }
            catch (Exception ex)
            {
                ed.WriteMessage("\nAn error occurred when get data of features: {0}\n", ex.Message);
            }
        }

        /// <summary>
        /// Update the alignment and profile existing on the current drawing using the task result's feature set.
        /// </summary>
        /// <param name="task">Task with result features.</param>
        private void UpdateAlignment(Novapoint.Service.TaskConnector.Task task)
        {
            // current Document
            var cDoc = CivilApplication.ActiveDocument;

            // The document lock covers the ForWrite opens below, and all alignment and profile
            // writes share the one transaction.
            using (Application.DocumentManager.MdiActiveDocument.LockDocument())
            using (var ts = Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
            {
                string featureId = string.Empty;

                //Navigate through alignment items
                var alignmentIds = cDoc.GetAlignmentIds();
                // The set is rebuilt on every call and shared with UpdateProfileGeometries, which
                // adds profile ids to it.
                _alignmentUpdateIds = new HashSet<ObjectId>();

                foreach (ObjectId alignId in alignmentIds)
                {
                    // Add returns false only for an id already in the set. For each distinct
                    // alignment, alignmentUpdated therefore starts false, meaning its horizontal
                    // geometry has not been rewritten yet.
                    bool alignmentUpdated = !_alignmentUpdateIds.Add(alignId);

                    //open alignment
                    var alignment = ts.GetObject(alignId, OpenMode.ForWrite) as Alignment;

                    //the alignment must have profiles
                    var listIdProfiles = alignment.GetProfileIds();
                    // An alignment with profiles is updated only through them. The flag is
                    // threaded through each call, so horizontal geometry is written at most once,
                    // from the first profile matched to a feature with a design curve. The
                    // continue skips the alignment's own handle lookup.
                    if (listIdProfiles.Count > 0)
                    {
                        //Navigate through profile items of current alignment
                        foreach (ObjectId profileID in listIdProfiles)
                        {
                            alignmentUpdated = UpdateProfileGeometries(ts, task, alignment, profileID, alignmentUpdated);
                        }
                        continue;
                    }

                    // An alignment without profiles is matched by its own handle. Handle.Value is
                    // formatted as a decimal string, which must equal the key stored from the
                    // feature's ExternalID or LocalId attribute.
                    if (!alignmentUpdated && _dicFeatureHandleIdPair.TryGetValue(alignment.Handle.Value.ToString(), out featureId) && this._dicFeatureFeatureIdPair.TryGetValue(featureId, out Novapoint.Service.TaskConnector.Feature feature))
                    {
                        if (feature.Geometry is NDAPI_MultiGeometry ndapiGeometry)
                        {
                            foreach (var geometry in ndapiGeometry.Geometries)
                            {
                                // Each design curve in the multi-geometry is passed to
                                // UpdateAlignmentGeometries in order; geometry of any other kind
                                // is ignored.
                                if (geometry is NDAPI_DesignCurve designCurve)
                                {
                                    UpdateAlignmentGeometries(ts, alignment, (List<HorizontalAlignmentElement>)designCurve.HorizontalSegments);
                                }
                            }
                        }
                    }
                }

                // Commit runs once after every alignment is processed. If an exception escapes
                // before this point, the transaction is disposed uncommitted and none of the
                // writes are kept.
                ts.Commit();
            }
        }

        /// <summary>
        /// Rewrites one profile's PVIs from the feature matched to the profile's handle. If
        /// alignmentUpdated is false, it first rewrites the parent alignment's horizontal geometry
        /// from the same design curve. It returns the flag, true once horizontal geometry has been
        /// written, so UpdateAlignment can pass it to the next profile. A profile with no matching
        /// feature is left unchanged and the flag comes back as given.
        /// </summary>
        public bool UpdateProfileGeometries(Transaction ts, Novapoint.Service.TaskConnector.Task task, Alignment alignment, ObjectId profileID, bool alignmentUpdated = false)
        {
            var profile = ts.GetObject(profileID, OpenMode.ForWrite) as Profile;

            //Update the geometry of the current profile
            int pviCount = profile.PVIs.Count;
            // pviCount is captured before any PVI is removed or added, and it decides which update
            // path runs below.
            var pvis = profile.PVIs;
            if (_dicFeatureHandleIdPair.TryGetValue(profile.Handle.Value.ToString(), out string featureId) && _dicFeatureFeatureIdPair.TryGetValue(featureId, out Novapoint.Service.TaskConnector.Feature feature))
            {
                // The profile id joins the alignment ids in _alignmentUpdateIds; the Contains
                // check only avoids a redundant Add.
                if (!_alignmentUpdateIds.Contains(profileID))
                {
                    _alignmentUpdateIds.Add(profileID);
                }

                if (feature.Geometry is NDAPI_MultiGeometry ndapiGeometry)
                {
                    foreach (var geometry in ndapiGeometry.Geometries)
                    {
                        if (geometry is NDAPI_DesignCurve designCurve)
                        {
                            if (!alignmentUpdated)
                            {
                                UpdateAlignmentGeometries(ts, alignment, (List<HorizontalAlignmentElement>)designCurve.HorizontalSegments);
                                alignmentUpdated = true;
                            }
                            var vertSegments = designCurve.VerticalSegments;
                            // When there is exactly one vertical element per existing PVI, each
                            // PVI is moved in place by index. Station and height are multiplied by
                            // _scale; at _scale 0.001, station 1200000 and height 35000 become
                            // station 1200 and elevation 35.
                            if (vertSegments.Count == pviCount)
                            {
                                for (var i = 0; i < pviCount; i++)
                                {
                                    var pvi = pvis[i];
                                    var vertElement = vertSegments[i];
                                    // A scaled station past the alignment end is clamped to
                                    // EndingStation, so no PVI is placed beyond the alignment.
                                    if (vertElement.Station * _scale > alignment.EndingStation)
                                    {
                                        pvi.Station = alignment.EndingStation;
                                    }
                                    else
                                    {
                                        pvi.Station = vertElement.Station * _scale;
                                    }
                                    pvi.Elevation = vertElement.Height * _scale;
                                    // SetRadiusForProfileCurve receives the element and its PVI
                                    // after station and elevation are set.
                                    SetRadiusForProfileCurve(vertElement, pvi);
                                }
                            }
                            else
                            {
                                //If the exported profiles do not matched with the current profiles of the alignment
                                //in the document the profiles will be changed by delete and adding profiles

                                for (var i = pviCount - 2; i >= 1; i--)
                                {
                                    // Removing from index pviCount - 2 down to 1 deletes every
                                    // interior PVI and keeps the first and last, and going
                                    // backwards keeps the lower indices valid. With 5 PVIs,
                                    // indices 3, 2 and 1 are removed, leaving 2.
                                    pvis.RemoveAt(i);
                                }
                                // pviCount is refreshed so that pviCount - 1 below addresses the
                                // kept last PVI.
                                pviCount = pvis.Count;

                                //the first profile
                                pvis[0].Station = vertSegments[0].Station * _scale;
                                pvis[0].Elevation = vertSegments[0].Height * _scale;
                                SetRadiusForProfileCurve(vertSegments[0], pvis[0]);

                                //the last profile
                                pvis[pviCount - 1].Station = vertSegments[vertSegments.Count - 1].Station * _scale;
                                pvis[pviCount - 1].Elevation = vertSegments[vertSegments.Count - 1].Height * _scale;
                                SetRadiusForProfileCurve(vertSegments[vertSegments.Count - 1], pvis[pviCount - 1]);

                                // Interior elements from index 1 to Count - 2 are added as new
                                // PVIs. A nonzero Radius gives a vertical curve of radius Radius *
                                // _scale through AddPVIArc; otherwise a plain PVI is added.
                                // Stations on this path are not clamped to EndingStation as on the
                                // equal-count path.
                                for (int i = 1; i < vertSegments.Count - 1; i++)
                                {
                                    VerticalAlignmentPIElement vertElement = vertSegments[i];
                                    if (vertElement.Radius != 0)
                                    {
                                        pvis.AddPVIArc(vertElement.Station * _scale, vertElement.Height * _scale, vertElement.Radius * _scale);
                                    }
                                    else
                                    {
                                        pvis.AddPVI(vertElement.Station * _scale, vertElement.Height * _scale);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return alignmentUpdated;
        }
    }
}
