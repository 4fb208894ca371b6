/*
 * Asks the receiver to turn an extrusion solid into triangles, using a chord height and a flag for
 * filling the ends. After the base header it writes the chord height, the fill flag and then the
 * solid; the triangle set comes back in the separate result object.
 */
using Cyvovo.Novapoint.Service.Geometry;
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands
{
    public class TessellateExtrusionCommand : NovapointCommandBase
    {
        private readonly TessellateExtrusionCommandResult m_result = new TessellateExtrusionCommandResult();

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
            get { return CommandIds.TESSELLATE_EXTRUSION; }
        }

        public NDAPI_ExtrusionSolid Extrusion { get; set; } = new NDAPI_ExtrusionSolid();

        public double ChordHeight { get; set; }
        
        public bool FillEnds { get; set; }

        public override void Encode(BinaryStream stream)
        {
            base.Encode(stream);
            
            stream.Write(ChordHeight);
            stream.Write(FillEnds);

            Extrusion.Encode(stream);
        }

        public override void Decode(BinaryStream stream)
        {
            base.Decode(stream);

            stream.Read(out double chordHeight);
            ChordHeight = chordHeight;

            stream.Read(out bool fillEnds);
            FillEnds = fillEnds;

            // The geometry factory returns a base Geometry, and the as cast leaves Extrusion null
            // if the stream held another geometry type.
            Extrusion = Geometry.Geometry.CreateFromStream(stream) as NDAPI_ExtrusionSolid;
        }
    }
}
