/*
 * Wire helpers and sample geometry shared by the service tests. Bytes runs an encode delegate on a
 * fresh BinaryStream and keeps only the written bytes. Stream loads bytes into a stream rewound to
 * the start, and AssertRoundTrip uses both to decode into a receiver and compare the re-encoded
 * bytes. The builder methods return new, fully filled objects on each call, which the command and
 * geometry tests nest into one another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cyvovo.Novapoint.Service.Geometry;
using Cyvovo.Novapoint.Service.Streaming;
using Xunit;

// RemoteDllVersion is static and changes what surfaces stream, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cyvovo.Novapoint.Service.Tests
{
    /// <summary>
    /// Filled sample values and wire helpers shared by the tests.
    /// </summary>
    internal static class Fixtures
    {
        public static byte[] Bytes(Action<BinaryStream> encode)
        {
            var stream = new BinaryStream();
            encode(stream);
            // Data can be longer than what was written, so only the first TotalSize bytes are
            // returned.
            return stream.Data.Take(stream.TotalSize).ToArray();
        }

        public static BinaryStream Stream(byte[] bytes)
        {
            var stream = new BinaryStream();
            // Writing leaves the position at the end of the bytes.
            stream.Write(bytes, 0, bytes.Length);
            // Rewinds so a decoder starts at the first byte.
            stream.Seek(0, SeekOrigin.Begin);
            return stream;
        }

        /// <summary>
        /// Decodes what sent encoded into received, checks the whole stream was read and that
        /// received encodes to the same bytes.
        /// </summary>
        public static void AssertRoundTrip(IStreaming sent, IStreaming received)
        {
            // Encodes once; the same bytes are both decoded and used as the expected value for the
            // re-encoding.
            byte[] bytes = Bytes(sent.Encode);
            BinaryStream stream = Stream(bytes);
            received.Decode(stream);
            // A decoder that reads too little leaves bytes behind, and the message counts them;
            // for example, TotalSize 20 at position 16 reports 4 bytes.
            Assert.True(stream.EndOfStream, $"{sent.GetType().Name} left {stream.TotalSize - stream.CurrentPosition} bytes");
            // Byte equality stands in for value equality, so the types need no Equals override,
            // and any field that Decode drops or misreads shows up as a difference.
            Assert.Equal(bytes, Bytes(received.Encode));
        }

        /// <summary>
        /// A horizontal element with distinct stations and a non-zero end radius, reused by
        /// commands and by the design curve geometries.
        /// </summary>
        public static HorizontalAlignmentElement Horizontal() => new HorizontalAlignmentElement
        {
            ElementNo = 2, StartX = 1, StartY = 2, EndX = 3, EndY = 4, FromRadius = 0, ToRadius = -250, FromStation = 10, ToStation = 70, Param = 120
        };

        public static VerticalAlignmentPIElement VerticalPI() => new VerticalAlignmentPIElement { Station = 15, Height = 4.5, Radius = 2000 };

        public static NDAPI_Polyline Line()
        {
            // A closed polyline of three vertices; the second vertex has a non-zero fourth value,
            // so a non-default per-vertex value is encoded.
            var line = new NDAPI_Polyline { IsClosed = true };
            line.AppendVertex(0, 0, 1, 0);
            line.AppendVertex(4, 0, 1, 0.5);
            line.AppendVertex(4, 3, 1, 0);
            return line;
        }

        public static Texture Tex()
        {
            // RepeatS is set to false while RepeatT keeps its default, which the texture test
            // expects to read back as true.
            var texture = new Texture { Uri = "bilde.png", Rotation = 0.3, ScaleX = 2, TranslateY = 5, RepeatS = false };
            texture.AddCoordinate(0, 0);
            texture.AddCoordinate(1, 0.5);
            // The indexes point at both coordinates, in reverse order.
            texture.Indexes.AddRange(new uint[] { 1, 0 });
            return texture;
        }

        public static NDAPI_BoundedSurface Face()
        {
            // The outer and inner rings are separate Line() instances, and the texture puts the
            // surface's optional texture into the stream.
            var face = new NDAPI_BoundedSurface { OuterRing = Line(), Texture = Tex() };
            face.AddInnerRing(Line());
            return face;
        }

        public static NDAPI_TinSurface Tin()
        {
            var tin = new NDAPI_TinSurface { Boundary = Face() };
            tin.AddVertex(0, 0, 1);
            tin.AddVertex(1, 0, 2);
            tin.AddVertex(0, 1, 3);
            // One triangle over the three vertices just added.
            new uint[] { 0, 1, 2 }.ToList().ForEach(tin.AddIndex);
            return tin;
        }

        public static NDAPI_ExtrusionSolid Solid()
        {
            var solid = new NDAPI_ExtrusionSolid { ExtrusionCurve = Line(), ReferencePoint = new NDAPI_Point(1, 2, 3) };
            // Nests a Face, with its rings and texture, as a shell, so encoding a solid also
            // exercises surface and texture encoding.
            solid.AddShell(Face());
            // The section's reference location has only two coordinates, so its Z is undefined, as
            // with any two-argument NDAPI_Point.
            solid.AddShellSection(new NDAPI_ExtrusionSolid.ShellSection
            {
                PlacementInDimension = 2, RefLocation = new NDAPI_Point(5, 6), RefDirections = new List<NDAPI_Point> { new NDAPI_Point(1, 0, 0) }
            });
            return solid;
        }

        /// <summary>
        /// One filled geometry of each type CreateFromStream builds, and null.
        /// </summary>
        public static IEnumerable<object[]> Geometries() => new Geometry.Geometry[]
        {
            null,
            new NDAPI_Point(1, 2, 3),
            Line(),
            Face(),
            Tin(),
            new NDAPI_DesignCurve { HorizontalSegments = { Horizontal() }, VerticalSegments = { VerticalPI() }, ComputedCurve = Line() },
            Solid(),
            new NDAPI_AlignmentDesignCurve
            {
                HorizontalSegments = new List<HorizontalAlignmentElement> { Horizontal() },
                VerticalSegments = new List<VerticalAlignmentPIElement> { VerticalPI() },
                ComputedCurve = Line(),
                VerticalCurve = Line()
            },
            new NDAPI_ExtendedDesignCurve
            {
                HorizontalSegments = { Horizontal() }, VerticalElements = new List<VerticalAlignmentElement> { new VerticalAlignmentElement() }, ComputedCurve = Line()
            },
            new NDAPI_Conic { Eccentricity = 0.5, SemiLatusRectum = 2, Center = new NDAPI_Point(1, 1, 1), IsClosed = true, EndPoint = new NDAPI_Point(2, 2), Length = 7 },
            new NDAPI_Circle(1, 2, 0.5),
            new NDAPI_LineString { IsClosed = true, Points = { new NDAPI_Point(0, 0, 1), new NDAPI_Point(3, 4, 1) } },
            With(new NDAPI_BoundedSolid(), s => { s.AddBoundary(Face()); s.AddBoundary(Tin()); }),
            With(new NDAPI_MultiGeometry(), m => { m.AddGeometry(new NDAPI_Point(1, 2, 3)); m.AddGeometry(With(new NDAPI_MultiGeometry(), n => n.AddGeometry(Solid()))); }),
            With(new NDAPI_MultiCurve(), m => { m.AddGeometry(Line()); m.AddGeometry(new NDAPI_Circle(0, 0, 2)); }),
            With(new NDAPI_MultiSurface(), m => m.AddGeometry(Face())),
        }.Select(g => new object[] { g });

        private static T With<T>(T geometry, Action<T> fill)
        {
            // Runs the filling calls and returns the same object, so geometries built through Add
            // methods fit inside an array initializer.
            fill(geometry);
            return geometry;
        }
    }
}
