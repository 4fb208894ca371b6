using Autodesk.Aec.DatabaseServices;
using Autodesk.Aec.PropertyData.DataServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.DatabaseServices;
using Civil3DConnect.Entities;
using Civil3DConnect.Logging;
using Civil3DConnect.Proxies;
using Novapoint.Service;
using Novapoint.Service.TaskConnector;
using Brimeto.Quadri.ConnectorCommon;
using Brimeto.Quadri.ConnectorCommon.Logging;
using Brimeto.Quadri.ConnectorCommon.Quadri;
using Cyvovo.Novapoint.Service.Geometry;
using Entity = Autodesk.AutoCAD.DatabaseServices.Entity;
using DBObject = Autodesk.AutoCAD.DatabaseServices.DBObject;

namespace Civil3DConnect.Converters;

internal partial class ConverterUtils
{
	/// <summary>
	/// Returns null for a null or empty list. Otherwise collects every boundary of every solid into
	/// one solid and returns the first feature that had a boundary, with its geometry replaced. All
	/// features must hold NDAPI_BoundedSolid geometry or the cast throws.
	/// </summary>
	public static Feature? MergeFeatures(List<Feature>? features)
	{
		if (features == null || features.Count == 0)
		{
			return null;
		}

		Feature? featureWithTransactionId = null;
		NDAPI_BoundedSolid multiSolid = new NDAPI_BoundedSolid();
		for (int i = 0; i < features.Count; i++)
		{
			Feature f = features[i];
			foreach (var geometry in ((NDAPI_BoundedSolid)f.Geometry!).Boundaries)
			{
				if (featureWithTransactionId == null)
				{
					featureWithTransactionId = f;
				}

				multiSolid.AddBoundary(geometry);
			}
		}

		featureWithTransactionId!.Geometry = multiSolid;
		return featureWithTransactionId;
	}

	public static List<Feature> ConvertToQuadri(
		Transaction tr,
		IEntityProxy proxy,
		string name,
		string handle,
		double scale,
		bool isPlanned,
		string? displayTag,
		IQuadriSession session,
		IQuadriTask? task,
		List<Entity> entities,
		IApplicationProxy application,
		IConverterFactory<Type, ObjectConverter> objectConverterFactory,
		IQuadriCommunication quadriCommunication,
		IEntityAttributesProvider attributesProvider,
		IExternalIDProvider externalIdProvider
	)
	{
		var logger = new Log4NetLogger();
		NDAPI_MultiCurve converted = new NDAPI_MultiCurve();
		var features = new List<Feature>();
		var splitFeatures = new List<Feature>();
		int count = 0;
		Feature? mergedFaces;
		foreach (var e in entities)
		{
			try
			{
				var objectConverter = objectConverterFactory.Create(e.GetType());
				if (objectConverter == null)
				{
					logger.Log(
						$"Object of type {RXObject.GetClass(e.GetType()).Name} is not supported",
						LogEntryType.WARNING
					);
					continue;
				}

				var proxyIn = EntityProxy.ToProxy(e);
				var newName = name + "_" + handle;
				objectConverter.SetParentHandleId(handle);
				var convertedFeatures = objectConverter.ConvertToQuadri(
					new TransactionProxy(tr),
					proxyIn,
					scale,
					session,
					null
				);
				// A null or empty result is skipped here.
				if (convertedFeatures == null || convertedFeatures.Count() == 0)
				{
					continue;
				}

				foreach (var singleFeature in convertedFeatures!)
				{
					if (singleFeature.Geometry == null)
					{
						continue;
					}

					Type geomType = singleFeature.Geometry.GetType();
					// Curve subclasses are gathered into a single multicurve and sent as one
					// feature after the loop.
					if (geomType.IsSubclassOf(typeof(NDAPI_Curve)))
					{
						converted.AddGeometry(singleFeature.Geometry);
						continue;
					}

					if (geomType == typeof(NDAPI_BoundedSolid))
					{
						// Solids are held back and merged into one faces feature after the loop.
						splitFeatures.Add(singleFeature);
						continue;
					}

					C3DObject c3dObject = new(
						proxyIn,
						singleFeature.Geometry,
						newName,
						objectConverter.DisplayTag,
						proxyIn.Layer!
					)
					{
						FeatureId =
							externalIdProvider.GetHandleID(proxy) + "_" + handle + (count + 1),
						NameSpace = task?.GUID.ToString()
					};

					singleFeature.Attributes = attributesProvider.GetAttributes(
						c3dObject,
						application.DocumentManager.MdiActiveDocument,
						scale,
						isPlanned
					);

					quadriCommunication.CreateFeature(session, task, singleFeature);
					count += 1;
				}
			}
			finally
			{
				// Every source entity is erased and disposed even when conversion fails or is
				// skipped, because they are temporary clones.
				e.Erase();
				e.Dispose();
			}
		}

		// The list now holds only disposed entities, so it is emptied for the caller.
		entities.Clear();

		//Quadri wants only one curve that contains the all parts of the BR
		//So send all the curves together
		if (converted.Geometries.Count > 0)
		{
			var c3dObject = new C3DObject(
				proxy,
				converted,
				name,
				displayTag!,
				proxy.Layer!
			)
			{
				FeatureId = externalIdProvider.GetHandleID(proxy) + "_" + "Curves",
				NameSpace = task?.GUID.ToString()
			};

			var attributes = attributesProvider.GetAttributes(
				c3dObject,
				application.DocumentManager.MdiActiveDocument,
				scale,
				isPlanned
			);
			var feature = new Feature { Geometry = converted, Attributes = attributes };
			quadriCommunication.CreateFeature(session, task, feature);
			features.Add(feature);
		}

		mergedFaces = MergeFeatures(splitFeatures);
		if (mergedFaces != null)
		{
			var c3dObject = new C3DObject(
				proxy,
				mergedFaces.Geometry!,
				name,
				"BlockReferenceFaces",
				proxy.Layer!
			)
			{
				FeatureId = externalIdProvider.GetHandleID(proxy) + "_" + "Faces",
				NameSpace = task?.GUID.ToString()
			};

			mergedFaces.Attributes = attributesProvider.GetAttributes(
				c3dObject,
				application.DocumentManager.MdiActiveDocument,
				scale,
				isPlanned
			);
			quadriCommunication.CreateFeature(session, task, mergedFaces);

			features.Add(mergedFaces);
		}

		// Commits only after all features are sent; an exception before this leaves the
		// transaction uncommitted.
		tr.Commit();

		return features;
	}

	private static Matrix3d GetMvBlockWorldTransform(MultiViewBlockReference mvb)
	{
		var ecs = mvb.Ecs.CoordinateSystem3d;
		// Only the X scale is used, so the block is scaled uniformly.
		Matrix3d scale = Matrix3d.Scaling(mvb.Scale.X, Point3d.Origin);
		Matrix3d rot = Matrix3d.Rotation(mvb.Rotation, ecs.Zaxis, Point3d.Origin);
		// Applied right to left: scale, then rotate about the ECS Z axis, then move to the ECS
		// origin.
		return Matrix3d.Displacement(ecs.Origin.GetAsVector()) * rot * scale;
	}

	//Dynamic Block in Civil3d may contain Avoid property which
	//when triggered, it hide geometry in the dynamic block
	//However, VBA SelectAll still see them and when exec copyObjects
	//the Avoid geometries will be missing, so we need to detect
	//Avoid geometry and not include it in the list of geometry to be copied
	private static List<Entity> GetEntitiesWithinBlockTableRecord(
		Transaction tr,
		BlockTableRecord btr,
		Matrix3d thisTransform
	)
	{
		var logger = new Log4NetLogger();
		Database db = btr.Database;
		ObjectId spaceId = db.CurrentSpaceId;

		var entities = new List<Entity>();

		var ids = new ObjectIdCollection(btr.Cast<ObjectId>().ToArray());

		var idMap = new IdMapping();
		var thrownError = false;
		try
		{
			// Clones every definition entity into the current space; the temporary copies are
			// owned here and must be erased once used or skipped.
			db.DeepCloneObjects(ids, spaceId, idMap, false);
		}
		catch
		{
			thrownError = true;
			logger.Log(
				"An error occurred when extracting the block reference " + btr.Name,
				LogEntryType.WARNING
			);
		}

		if (!thrownError)
		{
			var hiddenObjects = GetHiddenObjects(tr, btr);
			foreach (IdPair pair in idMap)
			{
				// Only primary cloned pairs are handled; secondary pairs such as owned objects are
				// left alone.
				if (pair is { IsCloned: true, IsPrimary: true })
				{
					DBObject? dbo = null;
					try
					{
						//If we didnt't use dispose technique in the catch, the dynamic blocks for avoid might be already deleted
						//the pair.Value refer to that avoid bloack and that's why we get DisablePrimaryException
						//which is fine
						dbo = pair.Value.GetObject(OpenMode.ForWrite);
						var entity = dbo as Entity;
						if (entity == null)
						{
							continue;
						}

						//dbo should not be null, by the time avoid triggered the temporary object (pair.value) has been erased
						if (hiddenObjects.ContainsKey(pair.Key.Handle.Value))
						{
							continue;
						}

						if (entity is MultiViewBlockReference mvbr)
						{
							entities.AddRange(GetEntitiesWithinMultiViewBlock(tr, mvbr, thisTransform));
							mvbr.Erase();
							// Clearing dbo stops the finally block from erasing it; the nested
							// entities were already extracted and the reference itself was erased
							// above.
							dbo = null; //Mark as disposed
							continue;
						}

						if (entity is BlockReference br)
						{
							entities.AddRange(GetEntitiesWithinBlock(tr, br, thisTransform));

							br.Erase();
							dbo = null; //Mark as disposed
							continue;
						}

						//If it's AttributeDefinition or AttributeReference then skip it
						if (entity is AttributeDefinition || entity is AttributeReference)
						{
							continue;
						}

						try
						{
							entity.TransformBy(thisTransform);
							entities.Add(entity);
							// The entity is handed to the caller, which erases and disposes it
							// after conversion, so it must not be erased here.
							dbo = null; //Mark as disposed
							continue;
							//If Cannot apply non-uniform scaling because x scale/y scale->there's non-uniform scaling that the result of copy wasn't able to transform it
						}
						catch (Autodesk.AutoCAD.Runtime.Exception e)
						{
							logger.Log(
								"Cannot apply non-uniform scaling to "
									+ entity.GetType().Name
									+ ": "
									+ e.Message,
								LogEntryType.WARNING
							);
							// On a transform failure dbo stays set, so the finally block erases
							// the untransformed clone and it is dropped.
							continue;
						}
					}
					finally
					{
						// Only clones that were not kept or handed over reach this with dbo set:
						// hidden entities, attribute objects and failed transforms.
						if (dbo != null)
						{
							dbo.Erase(); //Dispose the temporary cloned object, because we never need it because it's hidden, that's why we erase it
							dbo.Dispose(); //Dispose!
						}
					}
				}
			}
		}
		else
		{
			logger.Log(
				"Could not convert the block reference " + btr.Name,
				LogEntryType.WARNING
			);
		}

		return entities;
	}

	public static List<Entity> GetEntitiesWithinBlock(
		Transaction tr,
		BlockReference br,
		Matrix3d parentTransform
	)
	{
		// Dynamic references read BlockTableRecord and others read DynamicBlockTableRecord; for a
		// plain block both resolve to the same definition.
		ObjectId btrId = br.IsDynamicBlock ? br.BlockTableRecord : br.DynamicBlockTableRecord;
		using var btr = (BlockTableRecord)tr.GetObject(btrId, OpenMode.ForRead);
		// Transforms compose outermost first: parentTransform * br.BlockTransform maps definition
		// coordinates through each nesting level into world space.
		return GetEntitiesWithinBlockTableRecord(
			tr,
			btr,
			parentTransform * br.BlockTransform
		);
	}

	public static List<Entity> GetEntitiesWithinMultiViewBlock(
		Transaction tr,
		MultiViewBlockReference mvb,
		Matrix3d parentTransform
	)
	{
		// The view geometry of a multi-view block definition is the block table record of its
		// name, placed by the reference's own transform.
		var blockDef = (MultiViewBlockDefinition)tr.GetObject(mvb.BlockDefId, OpenMode.ForRead);
		var blockTable = (BlockTable)tr.GetObject(mvb.Database.BlockTableId, OpenMode.ForRead);
		using var btr = (BlockTableRecord)tr.GetObject(blockTable[blockDef.Name], OpenMode.ForRead);
		return GetEntitiesWithinBlockTableRecord(
			tr,
			btr,
			parentTransform * GetMvBlockWorldTransform(mvb)
		);
	}

	private static Dictionary<long, long> GetHiddenObjects(
		Transaction tr,
		BlockTableRecord btr
	)
	{
		Dictionary<long, long> hiddenObjects = new Dictionary<long, long>();

		// Nested references recurse into their definitions, so a handle hidden at any depth is
		// collected once; the ContainsKey guard skips handles already found.
		foreach (ObjectId dbObjId in btr)
		{
			if (
				tr.GetObject(dbObjId, OpenMode.ForRead, false)
				is not Entity blockDefinitionEntity
			)
			{
				continue;
			}

			if (blockDefinitionEntity is BlockReference br)
			{
				//handle nested dynamic blocks
				BlockTableRecord btrr =
					(BlockTableRecord)tr.GetObject(br.BlockTableRecord, OpenMode.ForRead)!;

				Dictionary<long, long> subHiddenObjects = GetHiddenObjects(tr, btrr);
				foreach (var hiddenObject in subHiddenObjects)
				{
					if (!hiddenObjects.ContainsKey(hiddenObject.Key))
					{
						hiddenObjects.Add(hiddenObject.Key, hiddenObject.Value);
					}
				}

				continue;
			}

			//Note: Civil3d allow a block definition to contain attribute set static label
			//but we don't need to check for that because the label should not be hidden
			if (
				blockDefinitionEntity is not AttributeDefinition
				&& !blockDefinitionEntity.Visible
			)
			{
				hiddenObjects.Add(
					blockDefinitionEntity.ObjectId.Handle.Value,
					blockDefinitionEntity.ObjectId.Handle.Value
				);
			}
		}

		return hiddenObjects;
	}
}
