/*
 * Stores an ExternalID in an object's extended data and reads it back. The data is a triple under
 * a registered application name: the app name (1001), then the id and task guid as strings (1000).
 * Both methods open the object through a transaction on the active document. SetXData makes sure
 * the application name is registered before attaching data.
 */
using Autodesk.AutoCAD.DatabaseServices;

namespace Civil3DConnect
{
    public class ExtendedEntityData
    {
        /// <summary>
        /// Registered application name that marks this triple among any other applications' XData.
        /// </summary>
        private static readonly string ExternalIDAppName = "Civil3DConnectorExternalID";
        /// <summary>
        /// Returns null for a null id, for an object without XData, or when this app name is not
        /// found. Otherwise the two values after the app name become ID and TaskGuid, in the order
        /// SetXData writes them.
        /// </summary>
        public static ExternalID GetXData(ObjectId objId)
        {
            if (objId.IsNull)
                return null;

            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            ExternalID currentExtId = null;

            using (var tr = doc.TransactionManager.StartTransaction())
            {
                var result = tr.GetObject(objId, OpenMode.ForRead);

                var resBuff = result.XData;
                if (resBuff == null)
                    return null;

                var values = resBuff.AsArray();

                if (values != null && values.Length >= 3)
                {
                    // Every value is looked at, since other apps' XData, of any length, may
                    // come before this app's triple.
                    for (var i = 0; i < values.Length; i++)
                    {
                        var val = values[i];
                        if (val.TypeCode == (int)Autodesk.AutoCAD.DatabaseServices.DxfCode.ExtendedDataRegAppName
                            && val.Value.ToString() == ExternalIDAppName)
                        {
                            currentExtId = new ExternalID(values[i + 1].Value.ToString(), values[i + 2].Value.ToString());
                            break;
                        }
                    }
                }
                resBuff.Dispose();
                
            }

            return currentExtId;
        }

        public static void SetXData(ObjectId objId, ExternalID externalId)
        {
            if (objId.IsNull)
                return;

            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            using (var tr = doc.TransactionManager.StartTransaction())
            {
                var dbObject = tr.GetObject(objId, OpenMode.ForWrite);

                // Registration runs in its own transaction, which is committed before the XData
                // referring to the name is assigned.
                AddRegAppTableRecord(ExternalIDAppName);

                // The value order here must match GetXData, which reads the id at i+1 and the task
                // guid at i+2.
                var resBuf = new ResultBuffer(
                    new TypedValue(1001, ExternalIDAppName),
                    new TypedValue(1000, externalId.ID),
                    new TypedValue(1000, externalId.TaskGuid));

                dbObject.XData = resBuf;
                resBuf.Dispose();

                tr.Commit();
            }
        }

        private static void AddRegAppTableRecord(string regAppName)
        {
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            using (var tr = doc.TransactionManager.StartTransaction())
            {
                // The table is opened for read and upgraded only when the name must be added; the
                // commit also runs when nothing changed.
                var rat = (RegAppTable)tr.GetObject(db.RegAppTableId, OpenMode.ForRead, false);
                if (!rat.Has(regAppName))
                {
                    rat.UpgradeOpen();
                    var ratr = new RegAppTableRecord();
                    ratr.Name = regAppName;
                    rat.Add(ratr);
                    tr.AddNewlyCreatedDBObject(ratr, true);
                }
                tr.Commit();
            }
        }
    }
}
