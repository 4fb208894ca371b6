/*
 * Sends a bounded surface to be triangulated; after the base header the surface is the only
 * payload, and the triangles come back in the result object.
 */
using Cyvovo.Novapoint.Service.Geometry;
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands
{
    public class TriangulateBoundedSurfaceCommand : NovapointCommandBase
    {
        private readonly TriangulateBoundedSurfaceCommandResult m_result = new TriangulateBoundedSurfaceCommandResult();

        public override void Invoke(ICommandInvokerStrategy invokerStrategy)
        {
            invokerStrategy.Invoke(this);
        }

        public override ICommandResult Result
        {
            get { return m_result; }
        }

        public override CommandIds CommandId
        {
            get { return CommandIds.TRIANGULATE_BOUNDEDSURFACE; }
        }

        public NDAPI_BoundedSurface Surface { get; set; } = new NDAPI_BoundedSurface();

        public override void Encode(BinaryStream stream)
        {
            base.Encode(stream);

            Surface.Encode(stream);
        }

        public override void Decode(BinaryStream stream)
        {
            base.Decode(stream);

            // The as cast yields null when the decoded geometry is not an NDAPI_BoundedSurface, so
            // Surface can be null after decoding.
            Surface = Geometry.Geometry.CreateFromStream(stream) as NDAPI_BoundedSurface;
        }
    }
}
