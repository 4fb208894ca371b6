/*
 * Checks that commands and their results survive an encode and decode through BinaryStream.
 * Commands supplies one filled instance of each listed command type, with results preset so their
 * fields differ from defaults. The main theory encodes a command and lets CreateById pick the
 * class from the id at the head of the bytes, as a receiver would. It then checks that
 * DecodeVersion reads the header without moving the position, and hands both objects to
 * AssertRoundTrip, which decodes and compares the re-encoded bytes. Results pairs a filled result
 * with an empty one for the same round trip, and two facts cover a refused major version and the
 * GetMap image.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Cyvovo.Novapoint.Service.Commands;
using Cyvovo.Novapoint.Service.Commands.WMS;
using Cyvovo.Novapoint.Service.Geometry;
using Cyvovo.Novapoint.Service.LocationalAttributes;
using Cyvovo.Novapoint.Service.Streaming;
using Xunit;
using static Cyvovo.Novapoint.Service.Tests.Fixtures;

namespace Cyvovo.Novapoint.Service.Tests
{
    public class CommandTests
    {
        /// <summary>
        /// One random GUID shared by every command below; its value does not matter because each
        /// round trip compares the bytes of the sent and received encodings, not a fixed
        /// expectation.
        /// </summary>
        private static readonly Guid s_guid = Guid.NewGuid();

        /// <summary>
        /// Builds the string pairs that attribute lists hold.
        /// </summary>
        private static KeyValuePair<string, string> Pair(string key, string value) => new KeyValuePair<string, string>(key, value);

        /// <summary>
        /// Test data for the main theory. The order matters: the casts after the list reach results
        /// by index (9 GetAlignmentPolyline, 12 GetContourLines, 13 GetCrossSections, 15
        /// GetFeatureBlobAttribute, 23 UnitSystem, 25 VersionNumber), so inserting or moving an
        /// entry above them makes a cast throw InvalidCastException.
        /// </summary>
        public static IEnumerable<object[]> Commands()
        {
            // Values are set away from their defaults, and some strings hold letters outside
            // ASCII, so the encoding of such strings is part of each round trip.
            var commands = new List<ICommand>
            {
                new AnalyticsCommand { EventName = "åpnet", EventProperties = { ["modul"] = "C3D" } },
                new AnnotationFeatureCommand
                {
                    Mode = 2, TaskGUID = s_guid, DBGUID = s_guid, ObjectId = 7, Font = "Arial", Height = 2.5, Width = 0.8, Blocking = 0, ReferenceScale = 500,
                    AnnotationOn = false, TextList = { "Tekst" }, InsertionPoints = { new Point(1, 2, 3) }, Attributes = { Pair("a", "b") }, ShiftSet = { 0.5 },
                    TextRefX = HorizontalAlignment.HALIGN_RIGHT_T, TextRefY = VerticalAlignment.VALIGN_TOP_T, UpdateMode = 3
                },
                new AutoSaveCommand { SaveAndBackup = true },
                new AutomationCommand { TaskGuid = s_guid, Mode = AutomationCommandMode.ApplySettingToSubTasks },
                new BatchUpdateCommand { IsBegin = true },
                new CalculateTopologyInTempQuadriCommand { GUID = s_guid.ToString() },
                new CheckModuleStatusCommand { ModuleName = "Vei", MajorVersion = 25, MinorVersion = 3 },
                new DeleteAlignmentCommand { AlignmentTaskGUID = s_guid, IsHorizontal = true },
                new GenericFeatureToTempQuadriCommand { DBGUID = s_guid, ObjectId = 11, TypeId = 12, Attributes = { Pair("k", "v") }, InsertionPoint = new Point(4, 5, 6) },
                new GetAlignmentPolylineCommand
                {
                    TaskGUID = s_guid, Option = GetAlignmentPolylineCommand.CalcOption.UsingChordHeight, OptionValue = 0.1,
                    ResultType = GetAlignmentPolylineCommand.GeomertryResultType.VerticalGeometry
                },
                new GetCompareThresholdValuesCommand(),
                new GetConnectedFilesCommand { Filter = new List<string> { "*.dwg", "*.xml" }, ServiceClientType = "Civil3D" },
                new GetContourLinesCommand { ObjectId = "17", StartElevation = 10, EndElevation = 50, Interval = 500 },
                new GetCrossSectionsFromAlignmentBasedTaskCommand
                {
                    AlignmentBasedTaskGUID = s_guid, SourceSelectionPropertyNames = new List<string> { "Navn" }, Stations = new List<double> { 0, 20 },
                    MappingRuleFileName = "regler.xml", WidthLeft = 1, WidthRight = 2, DepthBackward = 3, DepthForward = 4
                },
                new GetCurrentCrsCommand(),
                new GetFeatureBlobAttributeCommand { ObjectId = "o1", AttributeTypeId = 99, AttributeTypeIdList = "1;2" },
                new GetFeatureCommand
                {
                    TaskGUID = s_guid, Mode = GetFeatureCommand.MODE_GET_TASK_ALIGNMENT_CURVE, ObjectIds = new[] { 3, 4 }, EncodedObjectIds = new[] { "x" },
                    UserConversionFile = "konv.xml", ExtractRenderInfo = true, ExtractGeometry = false, ConvertSurfaceToTin = true, IgnoreGeometryWithouZValue = true
                },
                new LogfileInfoCommand { Message = "Ferdig" },
                new NetElementCommand
                {
                    SubCommand = NetElementCommand.SUBCMD_CREATE_REFLINK, TaskGuid = s_guid, Spatial = Line(), TopologyLevel = 2, RefLinkLen = 12.5,
                    NetElement1 = 1, PortNumber1 = 2, NetElement2 = 3, PortNumber2 = 4
                },
                new SetLocationalAttributesCommand
                {
                    LocationalAttributes =
                    {
                        Tuple.Create(new FeatureId(), new List<LocationalAttributeBase>
                        {
                            new PointExtent { Position = 0.5, NetElementId = 3, Lane = "1", Station = 12, AlignmentTaskGUID = s_guid },
                            new LineExtent { StartPosition = 0.1, EndPosition = 0.9, NetElementId = 4, SidePos = LocationalAttributeBase.SidePositionEnum.SIDEPOS_LEFT_T, EndStation = 9 },
                            new TurnExtent { FromNetElementId = 1, FromPosition = 1, ViaNetElementId = 2, ToNetElementId = 3, ToPosition = 0 },
                            new NodeExtent { NetElementId = 5, Point = new Point(1, 2, 3) },
                        })
                    }
                },
                new SpatialBreakdownStructureCommand { TaskGuid = s_guid, IncludeSubTasks = false, IncludedSubTaskTypes = { "Vei" }, ExcludedSubTaskTypes = { "Bru", "Tunnel" } },
                new TessellateExtrusionCommand { ChordHeight = 0.01, FillEnds = true, Extrusion = Solid() },
                new TriangulateBoundedSurfaceCommand { Surface = Face() },
                new UnitSystemCommand { ValuesForConversion = { 1, 2.5 }, FromType = DistanceType.Meter, ToType = DistanceType.USSurveyFoot },
                new UpdateReferencedAlignmentCommand
                {
                    AlignmentTaskGUID = s_guid, TaskName = "Linje 1", Horizontal = { Horizontal() }, Vertical = { new VerticalAlignmentElement() }, VerticalPI = { VerticalPI() },
                    UseVerticalPI = true, UpdateMode = 2, AlignmentType = 3
                },
                new VersionNumberCommand(),
                new CreateMapTileCommand { TaskName = "Kart" },
                new GetCapabilitiesCommand(),
                new GetMapCommand
                {
                    TaskName = "Kart æøå", CrsId = 25832, MinX = 1, MinY = 2, MaxX = 3, MaxY = 4, ImgWidth = 256, ImgHeight = 128, Transparent = true, BgColor = Color.FromArgb(10, 20, 30)
                },
            };
            // Gives each result a non-default error code; if a command's encoding carries its
            // result, a decoder that skipped it would leave 0 in the received copy and the
            // re-encoded bytes would differ.
            commands.ForEach(c => c.Result.ErrorCode = 42);
            ((GetAlignmentPolylineCommandResult)commands[9].Result).Polyline = new List<KeyValuePair<double, Point>> { new KeyValuePair<double, Point>(5, new Point(1, 2, 3)) };
            ((GetContourLinesCommandResult)commands[12].Result).ContourLines.Add(new List<Point> { new Point(1, 1, 10), new Point(2, 2, 10) });
            ((GetCrossSectionsFromAlignmentBasedTaskCommandResult)commands[13].Result).SectionData.Add(new GetLongAndCrossSectionsData());
            ((GetFeatureBlobAttributeCommandResult)commands[15].Result).Data = new byte[] { 1, 2, 3 };
            ((UnitSystemCommandResult)commands[23].Result).ValuesConverted.Add(3.28);
            ((VersionNumberCommandResult)commands[25].Result).MainApplicationVersion = new Version(2025, 1, 2, 3);
            // xUnit MemberData expects one object array per case; each array holds a single
            // command, passed as the sent argument.
            return commands.Select(c => new object[] { c });
        }

        /// <summary>
        /// What a receiver does: take the id from the header and create the one command type that
        /// carries it.
        /// </summary>
        private static ICommand CreateById(BinaryStream stream)
        {
            // Reads the command id that Encode writes first, which is all a receiver knows before
            // it chooses a class.
            stream.Read(out uint id);
            // Steps back over the four bytes just read so the stream is again at the start of the
            // header; DecodeVersion then reads the header itself, and the theory asserts position
            // 0 afterwards.
            stream.Seek(-sizeof(uint), System.IO.SeekOrigin.Current);
            // Instantiates every concrete NovapointCommandBase type in the command assembly
            // through its parameterless constructor and keeps the one whose CommandId matches.
            // Single fails the test if no type or more than one type carries the id, so a
            // duplicate id is caught here; a type without a parameterless constructor makes
            // Activator throw.
            return typeof(ICommand).Assembly.GetTypes()
                .Where(t => typeof(NovapointCommandBase).IsAssignableFrom(t) && !t.IsAbstract)
                .Select(t => (ICommand)Activator.CreateInstance(t))
                .Single(c => (uint)c.CommandId == id);
        }

        [Theory]
        [MemberData(nameof(Commands))]
        public void A_receiver_creates_the_command_by_its_id_and_decodes_what_was_encoded(ICommand sent)
        {
            // The bytes a sender would produce, loaded into a stream rewound to 0.
            BinaryStream stream = Stream(Bytes(sent.Encode));
            ICommand received = CreateById(stream);
            // The id alone must lead back to the sent class.
            Assert.IsType(sent.GetType(), received);
            // msg becomes the failure text if the version header is rejected.
            Assert.True(received.DecodeVersion(stream, out string msg), msg);
            // DecodeVersion must leave the header in place, as the refusal fact also checks.
            Assert.Equal(0, stream.CurrentPosition);

            // The body is checked by re-encoding sent inside AssertRoundTrip; the stream above is
            // not read further.
            AssertRoundTrip(sent, received);
        }

        [Fact]
        public void DecodeVersion_refuses_another_major_version_without_consuming_the_header()
        {
            var stream = new BinaryStream();
            // A header of the version command id followed by 99 and 1, which the refusal message
            // reports as 99.1, a major version other than the command's own.
            stream.Write((uint)CommandIds.VERSION_NUMBER).Write(99).Write(1);
            // Rewinds so DecodeVersion reads from the id.
            stream.Seek(0, System.IO.SeekOrigin.Begin);

            // Refusal returns false, puts the offered version into msg and leaves the position at
            // 0, so the header stays readable.
            Assert.False(new VersionNumberCommand().DecodeVersion(stream, out string msg));
            Assert.Contains("99.1", msg);
            Assert.Equal(0, stream.CurrentPosition);
        }

        /// <summary>
        /// Pairs of a filled result and a fresh instance of the same type; the fresh one starts
        /// with defaults, so whatever it holds after decoding came from the stream.
        /// </summary>
        public static IEnumerable<object[]> Results()
        {
            // One triangle: three vertices at height 1 and the indexes 0, 1, 2 into them; the same
            // set is shared by the tessellation and triangulation results.
            var triangles = new TriangleSet();
            triangles.Vertices.AddRange(new[] { new NDAPI_Point(0, 0, 1), new NDAPI_Point(1, 0, 1), new NDAPI_Point(0, 1, 1) });
            triangles.Indexes.AddRange(new uint[] { 0, 1, 2 });
            // Cases include a negative error code (-7), a typed error code, a nested FeatureInfo,
            // a key-value list and an AttributeValue of each of four value types. The received
            // AttributeValue is built without a type, so the decoder has to restore the type from
            // the stream for the re-encoded bytes to match.
            return new[]
            {
                new object[] { new GetFeatureCommandResult { ErrorCode = 1, FeatureInfoList = { new GetFeatureCommandResult.FeatureInfo() } }, new GetFeatureCommandResult() },
                new object[] { new AutomationCommandResult { TypedErrorCode = AutomationCommandResult.ErrorCodeType.TaskHasNoResult }, new AutomationCommandResult() },
                new object[] { new SpatialBreakdownStructureCommandResult { ErrorCode = -7 }, new SpatialBreakdownStructureCommandResult() },
                new object[] { new VersionNumberCommandResult { MainApplicationVersion = new Version(2025, 1) }, new VersionNumberCommandResult() },
                new object[]
                {
                    new NetElementCommandResult { ErrorCode = 2, NetElementId = 8, PortNumber = 1, Spatial = new NDAPI_Point(1, 2, 3), NetElementList = new List<KeyValuePair<int, int>> { new KeyValuePair<int, int>(4, 5) } },
                    new NetElementCommandResult()
                },
                new object[] { new SetLocationalAttributesCommandResult { ErrorCode = 3 }, new SetLocationalAttributesCommandResult() },
                new object[] { new TessellateExtrusionCommandResult { ErrorCode = 4, Triangles = triangles }, new TessellateExtrusionCommandResult() },
                new object[] { new TriangulateBoundedSurfaceCommandResult { Triangles = triangles }, new TriangulateBoundedSurfaceCommandResult() },
                new object[] { new SweepSolidCommandResult { ErrorCode = 5, SweepTaskGuid = s_guid }, new SweepSolidCommandResult() },
                new object[] { new CreateMapTileCommandResult { ErrorCode = 6 }, new CreateMapTileCommandResult() },
                new object[] { new GetCapabilitiesCommandResult { XmlResult = "<Capabilities navn=\"Bærum\"/>" }, new GetCapabilitiesCommandResult() },
                new object[] { new GetMapCommandResult { ErrorCode = 7 }, new GetMapCommandResult() },
                new object[] { new AttributeValue(AttributeValue.AttributeValueType.String) { StringValue = "tekst" }, new AttributeValue() },
                new object[] { new AttributeValue(AttributeValue.AttributeValueType.Double) { DoubleValue = 2.5 }, new AttributeValue() },
                new object[] { new AttributeValue(AttributeValue.AttributeValueType.Int) { IntValue = -3 }, new AttributeValue() },
                new object[] { new AttributeValue(AttributeValue.AttributeValueType.Bool) { BoolValue = true }, new AttributeValue() },
            };
        }

        [Theory]
        [MemberData(nameof(Results))]
        public void A_reply_read_with_Result_Decode_holds_what_was_encoded(IStreaming sent, IStreaming received)
        {
            // Unlike the command theory, no id header picks the class; the receiver is already of
            // the right type, as when a reply is read with Result.Decode.
            AssertRoundTrip(sent, received);
        }

        [Fact]
        public void GetMap_result_brings_back_the_image()
        {
            var sent = new GetMapCommandResult();
            // A 3 by 2 image whose bottom-right pixel (2, 1) is set to red.
            sent.CreateImage(3, 2).SetPixel(2, 1, Color.Red);
            BinaryStream stream = Stream(Bytes(sent.Encode));

            var received = new GetMapCommandResult();
            // Decode on a fresh result rebuilds the image from the stream.
            received.Decode(stream);

            // The sender's error code was never set, so the decoded one is expected at its default
            // of 0.
            Assert.Equal(0, received.ErrorCode);
            Assert.Equal(new Size(3, 2), received.Image.Size);
            // Compares ARGB values because Color equality also compares the known-colour name, and
            // a pixel read back from a bitmap is not the named Color.Red.
            Assert.Equal(Color.Red.ToArgb(), received.Image.GetPixel(2, 1).ToArgb());
        }
    }
}
