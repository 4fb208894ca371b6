/*
 * Runs one command round trip over a loopback TCP socket. Main starts a listener and a peer
 * thread, then invokes a UnitSystemCommand through SocketInvokerStrategy, which encodes the
 * command, sends it and decodes the reply into the command's result. The peer reads the whole
 * request, reads the leading command id, creates the matching command type by reflection, decodes
 * it, fills the result with metre-to-foot conversions and sends it back. The listener is started
 * in Main before the thread runs, so it is already listening when the client connects.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Cyvovo.Novapoint.Service.Commands;
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Example
{
    /// <summary>
    /// Sends a UnitSystemCommand over a loopback socket to a peer thread, which picks the command
    /// by the id in its header, decodes it, converts the values and sends the result back.
    /// Usage: Cyvovo.Novapoint.Service.Example.exe PORT
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            // The port is the only argument. A missing or non-numeric argument throws here.
            int port = int.Parse(args[0]);
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            var peer = new Thread(() => Answer(listener));
            peer.Start();

            var command = new UnitSystemCommand { FromType = DistanceType.Meter, ToType = DistanceType.Foot };
            command.ValuesForConversion.AddRange(new[] { 1.0, 12.5 });
            command.Invoke(new SocketInvokerStrategy(port));
            // Join waits until the peer has sent its reply and closed its socket, and only then is
            // the listener stopped.
            peer.Join();
            listener.Stop();

            var result = (UnitSystemCommandResult)command.Result;
            Console.WriteLine($"Reply over 127.0.0.1:{port}: error code {result.ErrorCode}, unit system {result.UnitSystem}");
            for (int i = 0; i < result.ValuesConverted.Count; i++)
            {
                // Invariant formatting keeps the decimal point. For example, 12.5 m comes back as
                // 12.5 / 0.3048 ≈ 41.0105 and prints as 41.01, and 1.0 m prints as 3.281.
                Console.WriteLine(FormattableString.Invariant($"  {command.ValuesForConversion[i]} m = {result.ValuesConverted[i]:0.###} ft"));
            }
        }

        /// <summary>
        /// The other end: reads one command, answers it and closes.
        /// </summary>
        private static void Answer(TcpListener listener)
        {
            using (Socket socket = listener.AcceptSocket())
            {
                var request = new BinaryStream();
                StreamHelper.ReadCompleteStream(socket, request);
                // The request starts with the command id as a uint. Seeking back to the start lets
                // DecodeVersion and Decode read the stream from its beginning.
                request.Read(out uint id);
                request.Seek(0, SeekOrigin.Begin);
                // Each concrete NovapointCommandBase type in the commands' assembly is
                // instantiated, and the one whose CommandId equals the id is kept. Single throws
                // when no type matches or more than one does.
                ICommand command = typeof(ICommand).Assembly.GetTypes()
                    .Where(t => typeof(NovapointCommandBase).IsAssignableFrom(t) && !t.IsAbstract)
                    .Select(t => (ICommand)Activator.CreateInstance(t))
                    .Single(c => (uint)c.CommandId == id);
                // On a version mismatch the peer stops with the message that DecodeVersion
                // returned.
                if (!command.DecodeVersion(request, out string msg))
                {
                    throw new InvalidOperationException(msg);
                }

                command.Decode(request);
                var unitCommand = (UnitSystemCommand)command;
                var result = (UnitSystemCommandResult)unitCommand.Result;
                result.UnitSystem = UnitSystem.SI;
                result.DistanceType = unitCommand.FromType;
                // There are 0.3048 m to the foot, so each metre value is divided by it; 1.0 m
                // becomes about 3.28084 ft.
                result.ValuesConverted = unitCommand.ValuesForConversion.Select(metres => metres / 0.3048).ToList();
                result.ErrorCode = 0;

                var reply = new BinaryStream();
                result.Encode(reply);
                StreamHelper.SendStream(socket, reply, true);
            }
        }
    }

    /// <summary>
    /// Sends a command to 127.0.0.1 with StreamHelper and reads the reply into the command's result.
    /// </summary>
    internal class SocketInvokerStrategy : ICommandInvokerStrategy
    {
        private readonly int m_port;

        public SocketInvokerStrategy(int port)
        {
            m_port = port;
        }

        public bool Invoke(ICommand commandToInvoke)
        {
            using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
            {
                socket.Connect(IPAddress.Loopback, m_port);
                var request = new BinaryStream();
                commandToInvoke.Encode(request);
                var reply = new BinaryStream();
                // The method returns false if sending fails or no complete reply is read. The
                // result is decoded only from a full reply.
                if (!StreamHelper.SendStream(socket, request, true) || !StreamHelper.ReadCompleteStream(socket, reply))
                {
                    return false;
                }

                commandToInvoke.Result.Decode(reply);
                return true;
            }
        }
    }
}
