/*
 * Wraps an AutoCAD Body so it can be handled through the shared entity proxy interfaces, while the
 * typed Body stays reachable.
 */
using Autodesk.AutoCAD.DatabaseServices;
using System.Diagnostics.CodeAnalysis;

namespace Civil3DConnect.Proxies
{
    [ExcludeFromCodeCoverage]
    internal class BodyProxy : EntityProxy, IBodyProxy
    {
        public Body BackingBody { get; }
        public BodyProxy(Body body) : base(body)
        {
            this.BackingBody = body;
        }
    }
}
