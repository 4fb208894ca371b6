/*
 * Exercises the framed transfer in StreamHelper over a real loopback TCP pair. SendStream writes a
 * stream as a frame and, when asked, the end marker. ReadStream reads one unit and returns 1 for a
 * frame, 0 for the end marker and -1 for a broken frame. ReadCompleteStream appends frames until
 * the marker and then rewinds, and each test builds its own connected pair.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Cyvovo.Novapoint.Service.Streaming;
using Xunit;
using static Cyvovo.Novapoint.Service.Tests.Fixtures;

namespace Cyvovo.Novapoint.Service.Tests
{
    public class StreamHelperTests
    {
        /// <summary>
        /// A connected pair of loopback TCP sockets.
        /// </summary>
        private static (Socket, Socket) Connect()
        {
            // Port 0 lets the system choose a free port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            client.Connect(listener.LocalEndpoint);
            Socket server = listener.AcceptSocket();
            // Only the listener stops; the accepted socket and the client socket stay connected.
            listener.Stop();
            return (client, server);
        }

        [Fact]
        public void Frames_up_to_the_end_marker_are_appended_and_the_stream_rewound()
        {
            var (client, server) = Connect();
            using (client)
            using (server)
            {
                Assert.True(StreamHelper.SendStream(client, Stream(new byte[] { 1, 2, 3 }), false));
                // The second send also writes the end marker.
                Assert.True(StreamHelper.SendStream(client, Stream(new byte[] { 4, 5 }), true));
                var received = new BinaryStream();
                // The receiving stream already holds one byte and sits at position 1, so the test
                // shows that frames are appended after it and that the rewind returns to 1, not 0.
                received.Write(new byte[] { 9 }, 0, 1);

                Assert.True(StreamHelper.ReadCompleteStream(server, received));

                Assert.Equal(1, received.CurrentPosition);
                Assert.Equal(new byte[] { 9, 1, 2, 3, 4, 5 }, received.Data.Take(received.TotalSize));
            }
        }

        [Fact]
        public void ReadStream_returns_1_for_a_frame_and_0_for_the_end_marker()
        {
            var (client, server) = Connect();
            using (client)
            using (server)
            {
                StreamHelper.SendStream(client, Stream(new byte[] { 7 }), true);
                var received = new BinaryStream();
                Assert.Equal(1, StreamHelper.ReadStream(server, received));
                Assert.Equal(0, StreamHelper.ReadStream(server, received));
                // The end marker adds no bytes, so only the frame's single byte is stored.
                Assert.Equal(1, received.TotalSize);
            }
        }

        [Theory]
        [InlineData(new byte[0])]                       // peer closed before any header
        [InlineData(new byte[] { 10, 0, 0, 0, 1, 2 })]  // frame shorter than its header says
        [InlineData(new byte[] { 255, 255, 255, 255 })] // negative length
        public void Reading_a_broken_frame_fails(byte[] wire)
        {
            var (client, server) = Connect();
            using (server)
            {
                // Closing after sending gives the reader end of stream instead of leaving it
                // waiting for more bytes.
                client.Send(wire);
                client.Close();
                Assert.Equal(-1, StreamHelper.ReadStream(server, new BinaryStream()));
            }

            (client, server) = Connect();
            using (server)
            {
                client.Send(wire);
                client.Close();
                Assert.False(StreamHelper.ReadCompleteStream(server, new BinaryStream()));
            }
        }

        [Fact]
        public void SendStream_on_a_closed_socket_fails()
        {
            var (client, server) = Connect();
            server.Close();
            client.Close();
            // A closed socket makes SendStream return false rather than throw.
            Assert.False(StreamHelper.SendStream(client, Stream(new byte[] { 1 }), true));
        }
    }
}
