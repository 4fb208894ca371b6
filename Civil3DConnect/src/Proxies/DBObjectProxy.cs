/*
 * Base wrapper for any AutoCAD database object, giving access to its id, handle and type. It also
 * holds the factory that sends each object to the proxy for its kind.
 */
using Autodesk.Aec.PropertyData.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices;
using Civil3DConnect.Utilities;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Civil3DConnect.Proxies
{
    [ExcludeFromCodeCoverage]
    internal class DBObjectProxy : IDBObjectProxy
    {
        public DBObject BackingDBObject { get; }

        public IObjectIdProxy ObjectId => new ObjectIdProxy(this.BackingDBObject.ObjectId);

        public IObjectIdProxy Id => new ObjectIdProxy(this.BackingDBObject.Id);

        public IHandleProxy Handle => new HandleProxy(this.BackingDBObject.Handle);

        public bool IsWriteEnabled => this.BackingDBObject.IsWriteEnabled;

        protected DBObjectProxy(DBObject dbObject)
        {
            this.BackingDBObject = dbObject;
        }

        /// <summary>
        /// Type dispatch runs top to bottom. Entities go to EntityProxy.ToProxy, which may pass
        /// them on to CivilEntityProxy.ToProxy. Property sets, property set definitions and layer
        /// tables get their own wrappers, and anything else gets this plain one.
        /// </summary>
        public static IDBObjectProxy ToProxy(DBObject dbObject)
        {
            if (dbObject == null)
            {
                return null;
            }

            switch (dbObject)
            {
                case Entity entity: return Proxies.EntityProxy.ToProxy(entity);
                case PropertySet ps: return new PropertySetProxy(ps);
                case PropertySetDefinition psd: return new PropertySetDefinitionProxy(psd);
                case LayerTable lt: return new LayerTableProxy(lt);
                default: return new DBObjectProxy(dbObject);
            }
        }

        /// <summary>
        /// Hides object.GetType with new, so a call through this class reports the wrapped object's
        /// type. A call through an object-typed reference still reports the proxy's type.
        /// </summary>
        public new Type GetType()
        {
            return this.BackingDBObject.GetType();
        }

        public string GetName()
        {
            return EntityUtils.GetName(this.BackingDBObject);
        }

        public void UpgradeOpen()
        {
            this.BackingDBObject.UpgradeOpen();
        }


        public object ImplementedObject => this.BackingDBObject;
    }
}
