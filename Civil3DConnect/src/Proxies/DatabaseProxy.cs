/*
 * Wraps an AutoCAD Database, and each property read builds a new proxy around the current native
 * value.
 */
using Autodesk.AutoCAD.DatabaseServices;
using System.Diagnostics.CodeAnalysis;

namespace Civil3DConnect.Proxies
{
    [ExcludeFromCodeCoverage]
    internal class DatabaseProxy : IDatabaseProxy
    {
        public Database BackingDatabase { get; }

        public ITransactionManagerProxy TransactionManager => new TransactionManagerProxy(this.BackingDatabase.TransactionManager);

        public string Filename => this.BackingDatabase.Filename;

        public IObjectIdProxy LayerTableId => new ObjectIdProxy(this.BackingDatabase.LayerTableId);

        /// <summary>
        /// Turns a raw handle value, such as HandleProxy.Value, back into an object id. The false
        /// argument asks the database not to create an id when the handle is unknown.
        /// </summary>
        public IObjectIdProxy GetObjectId(long handleValue)
        {
            return new ObjectIdProxy(this.BackingDatabase.GetObjectId(false, new Handle(handleValue), 0));
        }

        public DatabaseProxy(Database database)
        {
            this.BackingDatabase = database;
        }


    }
}
