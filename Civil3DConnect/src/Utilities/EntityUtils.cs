/*
 * Labels a database object with its runtime type name, an underscore and its ObjectId.
 */
using Autodesk.AutoCAD.DatabaseServices;

namespace Civil3DConnect.Utilities
{

    internal static class EntityUtils
    {
        public static string GetName(this DBObject obj)
        {
            return $"{obj.GetType().Name}_{obj.ObjectId}";
        }
    }
}
