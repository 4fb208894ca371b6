/*
 * Wraps drawing entities with their converted geometry and the name, code, layer and description
 * reported for them. The base constructor reads the description from a Civil 3D entity or COGO
 * point, and each subclass stores one geometry payload alongside those strings. GetAttributesData
 * turns an object into name/value pairs: fixed fields, drawing file names, a feature phase taken
 * from static C3DReader state, then every non-null property-set value. TriangleCollection and
 * PointCollection unpack flat double arrays, read as consecutive x, y, z triples, into Point3d
 * values.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Aec.PropertyData.DatabaseServices;
using System;
using System.Collections.Generic;
using System.Linq;
using Cyvovo.Novapoint.Service.Geometry;
using System.IO;

namespace Civil3DConnect
{
    public class C3DObjects
    {
        /// <summary>
        /// GetAttributesData does not fill this field; it builds and returns its own local list of
        /// the same name.
        /// </summary>
        public List<KeyValuePair<String, String>> listAttribute = new List<KeyValuePair<string, string>>();
        public string name = string.Empty;
        public string code = string.Empty;
        public string layer = string.Empty;
        public string desc = string.Empty;
        public Handle c3dHandle;
        /// <summary>
        /// The constructor clears this flag, and GetAttributesData sets it once any property-set
        /// value is non-null, so it is only meaningful after that call.
        /// </summary>
        public bool m_bHavePropertySet = false;
        /// <summary>
        /// This and c3dFeatureId are emitted as C3dNameSpace and ExternalID and stay empty unless a
        /// caller assigns them.
        /// </summary>
        public string c3dNameSpace = string.Empty;
        public string c3dFeatureId = string.Empty;
        /// <summary>
        /// GetAttributesData reads this entity's ObjectId and property sets, so it must be non-null
        /// by the time that method runs.
        /// </summary>
        public Entity m_Ent;

        public C3DObjects(Entity ent) 
        { 
            m_Ent = ent;
            if (null != ent)
            {
                // A Civil 3D entity supplies Description; otherwise a COGO point supplies
                // FullDescription; any other entity, or a null one, leaves desc empty.
                Autodesk.Civil.DatabaseServices.Entity c3dEnt = ent as Autodesk.Civil.DatabaseServices.Entity;
                if (c3dEnt != null)
                {
                    desc = c3dEnt.Description;
                }
                else
                {
                    Autodesk.Civil.DatabaseServices.CogoPoint c3dPoint = ent as Autodesk.Civil.DatabaseServices.CogoPoint;
                    if (null != c3dPoint)
                        desc = c3dPoint.FullDescription;
                }
            }
            m_bHavePropertySet = false;
        }

        /// <summary>
        /// Returns a new list on every call, with fixed entries first, then FeaturePhase, then
        /// property values, so later duplicates of a key are appended rather than replacing earlier
        /// ones.
        /// </summary>
        public virtual List<KeyValuePair<string, string>> GetAttributesData(Document doc)
        {
            List<KeyValuePair<string, string>> listAttribute = new List<KeyValuePair<string, string>>();
            listAttribute.Add(new KeyValuePair<string, string>("Civil3dObjectType", code));
            listAttribute.Add(new KeyValuePair<string, string>("Civil3dObjectName", name));
            listAttribute.Add(new KeyValuePair<string, string>("Layer", layer));
            listAttribute.Add(new KeyValuePair<string, string>("Description", desc));
            String cDwgFullName = doc.Database.Filename;
            // Only the file name without folder or extension is kept, so a drawing saved as
            // site.dwg gives "site".
            listAttribute.Add(new KeyValuePair<string, string>("DWGNAME", Path.GetFileNameWithoutExtension(cDwgFullName)));
            listAttribute.Add(new KeyValuePair<string, string>("DWGFULLNAME", cDwgFullName));
            listAttribute.Add(new KeyValuePair<string, string>("ExternalID", c3dFeatureId));
            listAttribute.Add(new KeyValuePair<string, string>("C3dNameSpace", c3dNameSpace));
            // FeaturePhase comes from two static C3DReader members, which must be set before this
            // runs: ids listed in ListIdAdd always get the first value, and all other ids follow
            // IsPlannedFeature.
            ObjectId id = m_Ent.ObjectId;
            if (C3DReader.ListIdAdd.Contains(id))
            {
                listAttribute.Add(new KeyValuePair<string, string>("FeaturePhase", "ENUM:119115"));

            }
            else
            {
                if (C3DReader.IsPlannedFeature)
                    listAttribute.Add(new KeyValuePair<string, string>("FeaturePhase", "ENUM:119115"));
                else
                    listAttribute.Add(new KeyValuePair<string, string>("FeaturePhase", "ENUM:119114"));
            }
            // The transaction belongs to the active document's database rather than to doc, and
            // objects are opened only for reading.
            using (Transaction trans = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.TransactionManager.StartTransaction())
            {
                ObjectIdCollection ids = PropertyDataServices.GetPropertySets(m_Ent);
                foreach (ObjectId objIds in ids) 
                {
                    // The last two arguments to GetObject leave erased objects closed and do not
                    // force-open locked layers.
                    PropertySet ps = trans.GetObject(objIds, OpenMode.ForRead, false, false) as PropertySet;
                    PropertySetDefinition ps_defin = trans.GetObject(ps.PropertySetDefinition, OpenMode.ForRead) as PropertySetDefinition;
                    foreach (PropertyDefinition pro in ps_defin.Definitions)
                    {
                        // Each definition is looked up by name in the set to find its index, and
                        // only non-null values are recorded, converted with ToString.
                        int pos = ps.PropertyNameToId(pro.Name);
                        object value = ps.GetAt(pos);                        
                        if (value != null) 
                        {
                            listAttribute.Add(new KeyValuePair<string, string>(pro.Name, value.ToString()));
                            if (!m_bHavePropertySet)
                                m_bHavePropertySet = true;
                        }
                    }
                }               
            }
            return listAttribute;
        }
    }

    /// <summary>
    /// Holds a TIN surface; objId is kept alongside the entity for later lookup.
    /// </summary>
    public class C3DTIN : C3DObjects
    {
        public ObjectId objId;
        public NDAPI_TinSurface data;

        /// <summary>
        /// With a null entity objId becomes ObjectId.Null, and data, name, code and layer keep
        /// their defaults.
        /// </summary>
        public C3DTIN(Entity ent): base(ent) 
        {
            if (null != ent)
                objId = ent.ObjectId;
            else
                objId = ObjectId.Null;
        }

        /// <summary>
        /// Unlike the other constructor this one reads ent.ObjectId directly, so ent must be
        /// non-null.
        /// </summary>
        public C3DTIN(Entity ent, NDAPI_TinSurface data_, String name_, String code_, string layer_)
            : base(ent)
        {
            data = data_; name = name_; code = code_; layer = layer_;
            objId = ent.ObjectId;
        }
    }

    public class C3DFeaureLine : C3DObjects {
        public NDAPI_Polyline data;
        public C3DFeaureLine(Entity ent, NDAPI_Polyline data_, String name_, String code_, String layer_)
            : base(ent)
        { data = data_; name = name_; code = code_; layer = layer_; }
    }

    public class C3DCogoPoint : C3DObjects
    {
        public NDAPI_Point data;
        public C3DCogoPoint(Entity ent, NDAPI_Point data_, String name_, String code_, String layer_)
            : base(ent)
        { data = data_; name = name_; code = code_; layer = layer_; }

        public override List<KeyValuePair<string, string>> GetAttributesData(Document doc)
        {
            List<KeyValuePair<string, string>> listAttribute = base.GetAttributesData(doc);
            // Appended after all base entries, so it is always the last pair in the list.
            listAttribute.Add(new KeyValuePair<string, string>("ElevationPointType", "4"));
            return listAttribute;
        }
    }

    public class C3DAlignment : C3DObjects
    {
        public NDAPI_DesignCurve data;
        public C3DAlignment(Entity ent, NDAPI_DesignCurve data_, String name_, String code_, String layer_)
            : base(ent)
        { data = data_; name = name_; code = code_; layer = layer_; }
    }

    public class C3DPipe : C3DObjects
    {
        public NDAPI_ExtrusionSolid data;
        /// <summary>
        /// Each constructor fills only one of data or dataSolid; the other stays null, so callers
        /// must check which form they hold.
        /// </summary>
        public NDAPI_BoundedSolid dataSolid = null;
        public C3DPipe(Entity ent, NDAPI_ExtrusionSolid data_, String name_, String code_, String layer_)
            : base(ent)
        { data = data_; name = name_; code = code_; layer = layer_; }
        public C3DPipe(Entity ent, NDAPI_BoundedSolid data_, String name_, String code_, String layer_)
            : base(ent)
        { dataSolid = data_; name = name_; code = code_; layer = layer_; }
    }

    public class C3DParcel : C3DObjects
    {
        public NDAPI_BoundedSurface data;
        public C3DParcel(Entity ent, NDAPI_BoundedSurface data_, String name_, String code_, String layer_)
            : base(ent)
        { data = data_; name = name_; code = code_; layer = layer_; }
    }

    public class CorridorSolid : C3DObjects
    {
        public NDAPI_BoundedSolid data;
        public CorridorSolid(Entity ent, NDAPI_BoundedSolid data_, String name_, String code_, String layer_)
            : base(ent)
        { data = data_; name = name_; code = code_; layer = layer_; }
    }

    public class C3DStruct : C3DObjects
    {
        /// <summary>
        /// As with C3DPipe, only the field matching the constructor used is set, and the other
        /// remains null.
        /// </summary>
        public NDAPI_BoundedSolid dataB;
        public NDAPI_ExtrusionSolid dataE;
        public C3DStruct(Entity ent, NDAPI_BoundedSolid data_, String name_, String code_, String layer_)
            : base(ent)
        { dataB = data_; name = name_; code = code_; layer = layer_; }
        public C3DStruct(Entity ent, NDAPI_ExtrusionSolid data_, String name_, String code_, String layer_)
            : base(ent)
        { dataE = data_; name = name_; code = code_; layer = layer_; }
    }

    /// <summary>
    /// Holds a multi-surface conversion of a plain AutoCAD entity.
    /// </summary>
    public class AcadMultiSurface : C3DObjects {
        public NDAPI_MultiSurface data;
        public AcadMultiSurface(Entity ent, NDAPI_MultiSurface data_, String name_, String code_, String layer_)
            : base(ent)
        { data = data_; name = name_; code = code_; layer = layer_; }
    }

    /// <summary>
    /// Holds a single-surface conversion of a plain AutoCAD entity.
    /// </summary>
    public class AcadSurface : C3DObjects {
        public NDAPI_Surface data;
        public AcadSurface(Entity ent, NDAPI_Surface data_, String name_, String code_, String layer_)
            : base(ent)
        { data = data_; name = name_; code = code_; layer = layer_; }
    }

    /// <summary>
    /// Each triangle takes nine consecutive doubles, as three x, y, z vertices.
    /// </summary>
    public class TriangleCollection : System.Collections.Generic.List<Triangle>
    {
        public TriangleCollection(double[] arrayDoubles)
        {
            // The length must be a whole number of triangles; an empty array passes and yields an
            // empty collection.
            if (arrayDoubles.Length % 9 != 0)
                throw new System.ArgumentException("Double array must have mulitple of 9 values.");

            int length = arrayDoubles.Length;
            // Dividing by three twice equals dividing by nine: for example, 18 doubles give 2
            // triangles, and the second copies indices 9 to 17.
            int number = length / 3 / 3;

            for (int i = 0; i < number; i++)
            {
                double[] points = new double[9];
                for (int j = 0; j < 9; j++)
                    points[j] = arrayDoubles[i * 9 + j];

                this.Add(new Triangle(points));
            }
        }
    }

    /// <summary>
    /// Each point takes three consecutive doubles in x, y, z order.
    /// </summary>
    public class PointCollection : System.Collections.Generic.List<Autodesk.AutoCAD.Geometry.Point3d>
    {
        public PointCollection(double[] arrayDoubles)
        {
            if (arrayDoubles.Length % 3 != 0)
                throw new System.ArgumentException("Double array must have mulitple of 3 values.");

            int length = arrayDoubles.Length;
            // For example, 6 doubles give 2 points, and the second is built from indices 3, 4 and
            // 5.
            int number = length / 3;

            for (int i = 0; i < number; i++)
            {
                double[] points = new double[3];
                for (int j = 0; j < 3; j++)
                {
                    points[j] = arrayDoubles[i * 3 + j];
                }
                this.Add(new Autodesk.AutoCAD.Geometry.Point3d(points[0], points[1], points[2]));
            }
        }
    }
    
    /// <summary>
    /// Vertices are stored in a private array, so a default Triangle built without this constructor
    /// has a null array and its Vertex properties cannot be read.
    /// </summary>
    public struct Triangle
    {
        private Autodesk.AutoCAD.Geometry.Point3d[] _points;

        public Triangle(double[] values)
        {
            if (values.Length != 9)
                throw new System.ArgumentException("Double array must have 9 values.");

            _points = new Autodesk.AutoCAD.Geometry.Point3d[3];
            // Vertex i reads values 3i to 3i+2, so the second vertex uses indices 3, 4 and 5.
            for (int i = 0; i < 3; i++)
                _points[i] = new Autodesk.AutoCAD.Geometry.Point3d(values[i * 3], values[i * 3 + 1], values[i * 3 + 2]);
        }

        public Autodesk.AutoCAD.Geometry.Point3d Vertex1
        {
            get { return _points[0]; }
        }

        public Autodesk.AutoCAD.Geometry.Point3d Vertex2
        {
            get { return _points[1]; }
        }

        public Autodesk.AutoCAD.Geometry.Point3d Vertex3
        {
            get { return _points[2]; }
        }
    }
}
