/*
 * Wraps an AutoCAD handle. Its Value can be passed to DatabaseProxy.GetObjectId to find the object
 * again in the same database.
 */
using Autodesk.AutoCAD.DatabaseServices;
using System.Diagnostics.CodeAnalysis;

namespace Civil3DConnect.Proxies
{
    [ExcludeFromCodeCoverage]
    internal class HandleProxy : IHandleProxy
    {
        public Handle BackingHandle { get; }

        public long Value => this.BackingHandle.Value;

        public HandleProxy(Handle handle)
        {
            this.BackingHandle = handle;
        }
    }
}
