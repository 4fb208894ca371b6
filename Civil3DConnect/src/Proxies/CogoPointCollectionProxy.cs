/*
 * Exposes a Civil 3D COGO point collection as object-id proxies and adds points to it, unwrapping
 * proxy arguments into native values before the call.
 */
using Autodesk.Civil.DatabaseServices;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Civil3DConnect.Proxies
{
    [ExcludeFromCodeCoverage]
    internal class CogoPointCollectionProxy : ICogoPointCollectionProxy
    {
        public CogoPointCollection BackingCogoPointCollection { get; }

        public IEnumerable<IObjectIdProxy> Points
        {
            get
            {
                // This is deferred, so each enumeration walks the live collection again and wraps
                // every id fresh.
                return this.BackingCogoPointCollection.Select(p => new ObjectIdProxy(p));
            }
        }

        public CogoPointCollectionProxy(CogoPointCollection cogoPoints)
        {
            this.BackingCogoPointCollection = cogoPoints;
        }

        /// <summary>
        /// location must be a Point3dProxy, or the cast throws InvalidCastException. The new
        /// point's id comes back wrapped.
        /// </summary>
        public IObjectIdProxy Add(IPoint3dProxy location, string desc, bool useNextPointNumSetting)
        {
            return new ObjectIdProxy(
                this.BackingCogoPointCollection.Add(
                    ((Point3dProxy)location).BackingPoint,
                    desc,
                    useNextPointNumSetting
                    )
                );
        }
    }
}
