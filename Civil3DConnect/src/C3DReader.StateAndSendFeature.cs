/*
 * Holds the lists a C3DReader fills with feature lines, TIN surfaces, alignments and parcels, plus
 * static lookup maps and flags shared by all readers. Also provides a helper that sends one
 * converted object to the NDAPI service: it gathers the object's attributes and passes them with
 * its geometry to SetFeature, keyed by the object's handle.
 */
using System;
using System.Collections.Generic;
using Autodesk.AECC.Interop.Land;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Exception = System.Exception;
using Cyvovo.Novapoint.Service.Geometry;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;
using Document = Autodesk.AutoCAD.ApplicationServices.Document;
using Pipe = Autodesk.Civil.DatabaseServices.Pipe;

namespace Civil3DConnect
{
    public partial class C3DReader
    {
        public List<C3DFeaureLine> CorridorFeatureLines = new List<C3DFeaureLine>();
        public List<KeyValuePair<C3DFeaureLine, string>> listPairCorridorFeatureLines_AlignmentId = new List<KeyValuePair<C3DFeaureLine, string>>();
        public List<C3DFeaureLine> SiteFeatureLines = new List<C3DFeaureLine>();
        public List<C3DTIN> listDCMsurfaces = new List<C3DTIN>();
        public List<C3DTIN> listcorridorsurfaces = new List<C3DTIN>();
        public List<KeyValuePair<C3DTIN, string>> listPairCorridorSurfaces_AlignmentId = new List<KeyValuePair<C3DTIN, string>>();
        public List<C3DAlignment> listDCMalignments = new List<C3DAlignment>();
        public List<C3DParcel> listParcels = new List<C3DParcel>();
        private string out_taskGUID = string.Empty;
        private string out_TempDB = string.Empty;
        /// <summary>
        /// These static fields are shared by every C3DReader instance and keep their contents from
        /// one read to the next, unlike the instance lists above.
        /// </summary>
        static string g_sName = string.Empty;
        static Dictionary<string, string> dicAlignment_handle = new Dictionary<string, string>();
        static List<KeyValuePair<string, string>> _listPair = new List<KeyValuePair<string, string>>();
        static Dictionary<string, ObjectId> mapSurfaceObjectID = new Dictionary<string, ObjectId>();
        static Dictionary<string, string> mapObjectHanle = new Dictionary<string, string>();
        static Dictionary<string, string> corridorId_Handle = new Dictionary<string, string>();
        static List<long> listAlignmentCreated = new List<long>();

        public static bool IsPlannedFeature = false;

        private bool m_bImportPipeAndStructureAsSolid = false;
        private bool m_bExplodeCogoPointBlock = false;

        public static List<ObjectId> ListIdAdd = new List<ObjectId>();
    }

    internal static class NDAPIWrapper
    {
        /// <summary>
        /// Returns SetFeature's status code unchanged.
        /// </summary>
        public static int SendFeature(string taskGuid, string tempDB, C3DObjects c3dObj, Cyvovo.Novapoint.Service.Geometry.Geometry geom, Document doc)
        {
            List<KeyValuePair<string, string>> props = c3dObj.GetAttributesData(doc);
            // Entries from listAttribute are appended after those returned by GetAttributesData.
            // Because props is a list of pairs, a duplicate key is sent twice, in that order.
            foreach (var item in c3dObj.listAttribute)
                props.Add(item);
            // props is passed by ref, so SetFeature may change or replace the list. The handle
            // value, as a string, identifies the feature.
            int ret = Cyvovo.Novapoint.NDAPI.DCM_NDAPI.Instance.SetFeature(taskGuid, tempDB, ref props, geom,
                c3dObj.c3dHandle.Value.ToString());
            return ret;

        }
    }
}
