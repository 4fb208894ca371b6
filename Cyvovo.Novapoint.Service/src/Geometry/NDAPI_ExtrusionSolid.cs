/*
 * Holds a swept solid: an extrusion curve, a reference point, a list of shell surfaces and a list
 * of shell placements. Encode writes the header, then the curve and point through SaveToStream,
 * then a count and the entries of each list. Decode reads the same order back and clears both
 * lists first, so an object decoded twice does not accumulate entries.
 */
using System.Collections.Generic;
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Geometry
{
    /// <summary>
    /// Cross-section shells swept along an extrusion curve. Wire order after the header: curve,
    /// reference point, shells, then each shell section as placement dimension, reference location
    /// and reference directions.
    /// </summary>
    public class NDAPI_ExtrusionSolid : Geometry
    {
        private readonly List<NDAPI_Surface> m_shells = new List<NDAPI_Surface>();
        /// <summary>
        /// Sections are streamed as a second list after the shells with their own count, so the two
        /// lists need not be the same length.
        /// </summary>
        private readonly List<ShellSection> m_shellSections = new List<ShellSection>();

        public NDAPI_ExtrusionSolid() : base((uint)GeometryType.EXTRUSION_SOLID)
        {
        }

        public NDAPI_Curve ExtrusionCurve { get; set; }

        /// <summary>
        /// A null reference point is written as tag 0 and reads back as null.
        /// </summary>
        public NDAPI_Point ReferencePoint { get; set; }

        public IEnumerable<NDAPI_Surface> Shells => m_shells;

        public void AddShell(NDAPI_Surface shell)
        {
            m_shells.Add(shell);
        }

        public void AddShellSection(ShellSection section)
        {
            m_shellSections.Add(section);
        }

        public override void Encode(BinaryStream stream)
        {
            base.Encode(stream);
            Geometry.SaveToStream(stream, ExtrusionCurve);
            Geometry.SaveToStream(stream, ReferencePoint);
            stream.Write(m_shells.Count);
            m_shells.ForEach(shell => Geometry.SaveToStream(stream, shell));
            // Sections are not geometries, so each field is written inline with no type tag; only
            // the location and the directions go through SaveToStream.
            stream.Write(m_shellSections.Count);
            foreach (ShellSection section in m_shellSections)
            {
                stream.Write(section.PlacementInDimension);
                Geometry.SaveToStream(stream, section.RefLocation);
                // A section with null RefDirections writes count 0 and reads back with an empty
                // list.
                stream.Write(section.RefDirections?.Count ?? 0);
                section.RefDirections?.ForEach(direction => Geometry.SaveToStream(stream, direction));
            }
        }

        public override void Decode(BinaryStream stream)
        {
            base.Decode(stream);
            ExtrusionCurve = Geometry.CreateFromStream(stream) as NDAPI_Curve;
            ReferencePoint = Geometry.CreateFromStream(stream) as NDAPI_Point;
            stream.Read(out int count);
            m_shells.Clear();
            for (int i = 0; i < count; i++)
            {
                AddShell(Geometry.CreateFromStream(stream) as NDAPI_Surface);
            }

            stream.Read(out count);
            m_shellSections.Clear();
            for (int i = 0; i < count; i++)
            {
                // The direction list is created here so every decoded section has one, even with
                // zero directions.
                var section = new ShellSection { RefDirections = new List<NDAPI_Point>() };
                stream.Read(out int placement);
                section.PlacementInDimension = placement;
                section.RefLocation = Geometry.CreateFromStream(stream) as NDAPI_Point;
                stream.Read(out int directions);
                for (int j = 0; j < directions; j++)
                {
                    // A direction with tag 0, an unknown tag or a non-point class becomes a null
                    // entry.
                    section.RefDirections.Add(Geometry.CreateFromStream(stream) as NDAPI_Point);
                }

                AddShellSection(section);
            }
        }

        /// <summary>
        /// Placement of a shell: its dimension, reference location and reference directions.
        /// </summary>
        public class ShellSection
        {
            public List<NDAPI_Point> RefDirections { get; set; }

            public int PlacementInDimension { get; set; }

            public NDAPI_Point RefLocation { get; set; }
        }
    }
}
