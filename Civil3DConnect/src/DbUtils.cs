using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using System.Collections.Generic;
using System.Linq;

namespace Civil3DConnect
{
    /// <summary>
    /// Helper class with DB methods.
    /// </summary>
    public class DbUtils
    {
        /// <summary>
        /// Check if any object with a given type and name exists.
        /// </summary>
        /// <param name="db">The DB database.</param>
        /// <param name="cls">The RX class type.</param>
        /// <param name="name">The item name.</param>
        /// <returns>True if the item exists, otherwise false.</returns>
        public static bool CheckObjectByName(Database db, Autodesk.AutoCAD.Runtime.RXClass cls, string name)
        {
            // The ids come from model space only, so objects owned elsewhere are never matched by
            // name.
            List<ObjectId> ids = ObjectIdsOfType(db, cls);
            using (Transaction ts = db.TransactionManager.StartTransaction())
            {
                // The cast assumes every id of the class is a Civil entity; an object of another
                // type yields null and the Name access throws.
                ObjectId id = ids.FirstOrDefault(e => (ts.GetObject(e, OpenMode.ForRead) as Autodesk.Civil.DatabaseServices.Entity).Name == name);
                ts.Commit();

                // FirstOrDefault returns ObjectId.Null when nothing matches, so an empty list also
                // gives false.
                return id != ObjectId.Null;
            }
        }

        /// <summary>
        /// Get a unique name for an item.
        /// </summary>
        /// <param name="cls">The RX class type.</param>
        /// <param name="name">The original name.</param>
        /// <param name="nameTemplate">The potential template to hold the modified name.</param> 
        /// <returns>A unique name.</returns>
        public static string GetUniqueName(Autodesk.AutoCAD.Runtime.RXClass cls, string name, string nameTemplate = "")
        {
            string objName = name;
            // The active document is used, so the result is unique only within the drawing open at
            // the time of the call.
            Database db = Application.DocumentManager.MdiActiveDocument.Database;

            bool exists = CheckObjectByName(db, cls, objName);
            int counter = 1;

            while (exists)
            {
                // Suffixes are always built from the original name, e.g. "Road" taken with "Road
                // (1)" taken gives "Road (2)". The template argument is not used.
                objName = $"{name} ({counter})";
                // Each probe rescans model space, so the cost grows with both the number of taken
                // names and the object count.
                exists = CheckObjectByName(db, cls, objName);
                counter++;
            }

            return objName;
        }
        /// <summary>
        /// Gets a collection of single object id's
        /// </summary>
        /// <param name="db">The database.</param>
        /// <param name="cls">The class.</param>
        /// <returns></returns>
        public static List<ObjectId> ObjectIdsOfType(Database db, Autodesk.AutoCAD.Runtime.RXClass cls)
        {
            using (OpenCloseTransaction ts = db.TransactionManager.StartOpenCloseTransaction())
            {
                // The query is deferred, so ToList must run before the commit closes the record;
                // the class is matched exactly or by derivation.
                var ids = ((BlockTableRecord)ts.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead)).Cast<ObjectId>().Where(id => id.ObjectClass.IsDerivedFrom(cls) || id.ObjectClass == cls).ToList();
                ts.Commit();

                return ids;
            }
        }
    }
}
