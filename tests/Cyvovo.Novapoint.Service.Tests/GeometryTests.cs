/*
 * Checks the geometry and locational attribute encoders. The main theory saves each sample from
 * Fixtures.Geometries, null included, through the static SaveToStream, reads it back with
 * CreateFromStream, and compares the type and the re-saved bytes. Other facts cover an unknown
 * type tag, surface colour gated on the static RemoteDllVersion, undefined-Z markers, texture
 * framing, geometry with attributes, horizontal element types and the extent factory.
 */
using System;
using System.Collections.Generic;
using Cyvovo.Novapoint.Service.Commands;
using Cyvovo.Novapoint.Service.Geometry;
using Cyvovo.Novapoint.Service.LocationalAttributes;
using Xunit;
using static Cyvovo.Novapoint.Service.Tests.Fixtures;

namespace Cyvovo.Novapoint.Service.Tests
{
    public class GeometryTests
    {
        [Theory]
        [MemberData(nameof(Fixtures.Geometries), MemberType = typeof(Fixtures))]
        public void CreateFromStream_reads_back_what_SaveToStream_wrote(Geometry.Geometry sent)
        {
            // The static SaveToStream writes the type tag that CreateFromStream reads to pick the
            // class, and it also accepts the null sample.
            byte[] bytes = Bytes(s => Geometry.Geometry.SaveToStream(s, sent));
            var stream = Stream(bytes);

            Geometry.Geometry received = Geometry.Geometry.CreateFromStream(stream);

            // The whole stream must be consumed, nested geometries included.
            Assert.True(stream.EndOfStream);
            // Null-conditional, so the null sample passes only when null comes back.
            Assert.Equal(sent?.GetType(), received?.GetType());
            Assert.Equal(bytes, Bytes(s => Geometry.Geometry.SaveToStream(s, received)));
        }

        [Fact]
        public void CreateFromStream_returns_null_for_an_unknown_type_tag()
        {
            // A stream holding just a four-byte tag that matches no geometry type gives null
            // rather than an exception.
            Assert.Null(Geometry.Geometry.CreateFromStream(Stream(BitConverter.GetBytes(0x999u))));
        }

        [Fact]
        public void Surface_colour_travels_only_to_a_remote_of_version_1_10_or_later()
        {
            var face = new NDAPI_BoundedSurface { OuterRing = Line(), SurfaceColor = System.Drawing.Color.Red };
            try
            {
                // Version compares component by component, so 1.10 is newer than 1.9; at 1.10 the
                // colour is written and read back.
                NovapointCommandBase.RemoteDllVersion = new Version(1, 10);
                var received = (NDAPI_BoundedSurface)Geometry.Geometry.CreateFromStream(Stream(Bytes(face.Encode)));
                Assert.Equal(System.Drawing.Color.Red.ToArgb(), received.SurfaceColor.ToArgb());

                // At 1.9 the colour is left out of the bytes, and the decoded surface keeps
                // Color.Empty.
                NovapointCommandBase.RemoteDllVersion = new Version(1, 9);
                received = (NDAPI_BoundedSurface)Geometry.Geometry.CreateFromStream(Stream(Bytes(face.Encode)));
                Assert.Equal(System.Drawing.Color.Empty, received.SurfaceColor);
            }
            finally
            {
                // Restores the static even when an assertion fails, so later tests encode as
                // before.
                NovapointCommandBase.RemoteDllVersion = null;
            }
        }

        [Fact]
        public void TinSurface_has_undefined_z_only_when_a_vertex_carries_the_marker()
        {
            NDAPI_TinSurface tin = Tin();
            // Tin() gives each of its three vertices a real Z.
            Assert.False(tin.HasUndifinedZ);
            // One vertex carrying the marker value is enough to flip the flag.
            tin.AddVertex(2, 2, Geometry.Geometry.UNDEFINED_COORDINATE);
            Assert.True(tin.HasUndifinedZ);
            // A two-argument point has no Z, which counts as undefined.
            Assert.True(new NDAPI_Point(1, 2).HasUndifinedZ);
        }

        [Fact]
        public void Conic_z_is_undefined_without_a_3d_centre()
        {
            // Without a centre, or with a centre that lacks Z, the conic reports an undefined Z; a
            // 3D centre clears it.
            Assert.True(new NDAPI_Conic().HasUndifinedZ);
            Assert.True(new NDAPI_Conic { Center = new NDAPI_Point(1, 2) }.HasUndifinedZ);
            Assert.False(new NDAPI_Conic { Center = new NDAPI_Point(1, 2, 3) }.HasUndifinedZ);
        }

        [Fact]
        public void Texture_streams_behind_a_null_flag_and_counts_its_bytes()
        {
            Texture texture = Tex();
            // StreamSize equals the encoded length, while CalcStreamSize adds one byte for the
            // null flag that WriteToStream puts ahead of the texture.
            Assert.Equal(Bytes(texture.Encode).Length, texture.StreamSize);
            Assert.Equal(Bytes(texture.Encode).Length + 1, Texture.CalcStreamSize(texture));
            // Writing null leaves only the flag, and reading it back gives null.
            Assert.Null(Texture.CreateFromStream(Stream(Bytes(s => Texture.WriteToStream(null, s)))));

            Texture received = Texture.CreateFromStream(Stream(Bytes(s => Texture.WriteToStream(texture, s))));
            // Tex() set RepeatS to false; RepeatT was not set and reads back as true.
            Assert.False(received.RepeatS);
            Assert.True(received.RepeatT);
            Assert.Equal(new uint[] { 1, 0 }, received.Indexes);
            Assert.Equal(0.5, received.Coordinates[1].Y);
        }

        [Fact]
        public void GeometryWithAttributes_streams_geometry_then_attributes()
        {
            var attributes = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("Navn", "Vei") };
            var sent = new NDAPI_GeometryWithAttributesT<NDAPI_Point>(new NDAPI_Point(1, 2, 3), attributes);
            var received = new NDAPI_GeometryWithAttributesT<NDAPI_Point>();

            AssertRoundTrip(sent, received);
            // The received wrapper starts empty, so its geometry type, attributes and point can
            // only have come from the stream.
            Assert.Equal(GeometryType.Point, received.GeometryType);
            Assert.Equal(attributes, received.Attributes);
            Assert.Equal(3, received.Geometry.Z);
        }

        [Theory]
        [InlineData(0, 0, HorizontalAlignmentElement.ElementType.Line)]
        [InlineData(-300, -300, HorizontalAlignmentElement.ElementType.Curve)]
        [InlineData(0, 250, HorizontalAlignmentElement.ElementType.Spiral)]
        public void Horizontal_element_type_follows_from_its_radii(double from, double to, HorizontalAlignmentElement.ElementType expected)
        {
            // In these rows, two radii of 0 give Line, equal non-zero radii give Curve, and 0 to
            // 250 gives Spiral.
            Assert.Equal(expected, new HorizontalAlignmentElement { FromRadius = from, ToRadius = to }.HorizontalElementType);
        }

        [Fact]
        public void Extent_factory_picks_the_class_by_tag_and_returns_null_for_an_unknown_tag()
        {
            var node = new NodeExtent { NetElementId = 4, HeightLevel = LocationalAttributeBase.HeightLevelEnum.LEVEL_UNDER_T };
            // CreateFromStream picks NodeExtent from the tag that Encode writes first; with no
            // Point set, none is read back.
            var received = (NodeExtent)LocationalAttributeBase.CreateFromStream(Stream(Bytes(node.Encode)));
            Assert.Equal(4, received.NetElementId);
            Assert.Null(received.Point);

            node.Point = new Point(1, 2, 3);
            // With a Point set, its Z survives the trip.
            Assert.Equal(3, ((NodeExtent)LocationalAttributeBase.CreateFromStream(Stream(Bytes(node.Encode)))).Point.Z);
            // Tag 9 matches no extent class, so the factory returns null.
            Assert.Null(LocationalAttributeBase.CreateFromStream(Stream(BitConverter.GetBytes(9u))));
        }
    }
}
