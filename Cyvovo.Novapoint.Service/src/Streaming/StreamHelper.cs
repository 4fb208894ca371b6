/*
 * Sends and receives a BinaryStream over a socket as frames made of a 4-byte int size followed by
 * that many bytes, with a frame of size 0 ending a sequence. ReadCompleteStream calls ReadStream
 * until that terminator, appending each frame, and then rewinds to where reading began. Exceptions
 * are turned into false or -1 return values.
 */
using System;
using System.IO;
using System.Net.Sockets;

namespace Cyvovo.Novapoint.Service.Streaming
{
    public class StreamHelper
    {
        public static bool SendStream(Socket socket, BinaryStream stream, bool writeEndOfStream)
        {
            try
            {
                int remaining = stream.TotalSize;
                socket.SendTimeout = -1;
                // The size prefix must go out in a single call; a partial send of it counts as
                // failure.
                if (4 != socket.Send(BitConverter.GetBytes(remaining)))
                {
                    return false;
                }

                int offset = 0;
                // Data is the internal buffer, possibly longer than TotalSize, so the loop sends
                // only the first remaining bytes.
                byte[] data = stream.Data;
                while (offset < remaining)
                {
                    socket.SendTimeout = -1;
                    int sentBytes = socket.Send(data, offset, remaining - offset, SocketFlags.None);
                    if (sentBytes <= 0)
                    {
                        return false;
                    }

                    offset += sentBytes;
                }

                if (writeEndOfStream)
                {
                    socket.SendTimeout = -1;
                    if (4 != socket.Send(BitConverter.GetBytes(0)))
                    {
                        return false;
                    }
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static int ReadStream(Socket socket, BinaryStream stream)
        {
            try
            {
                var sizeBuffer = new byte[4];
                socket.ReceiveTimeout = -1;
                // The size must arrive in one Receive of 4 bytes; fewer bytes return -1 rather
                // than being retried.
                int bytesRead = socket.Receive(sizeBuffer);
                if (4 != bytesRead)
                {
                    return -1;
                }

                int remaining = BitConverter.ToInt32(sizeBuffer, 0);
                if (remaining == 0)
                {
                    return 0;
                }

                int offset = stream.CurrentPosition;
                // Rejects negative sizes and sizes that would push the stream past int.MaxValue
                // from its current position; for example, at position 100 any size above
                // int.MaxValue - 100 returns -1.
                if (remaining < 0 || remaining > int.MaxValue - offset)
                {
                    return -1;
                }

                var received = new MemoryStream();
                byte[] chunk = new byte[Math.Min(remaining, 81920)];
                while (remaining > 0)
                {
                    socket.ReceiveTimeout = -1;
                    bytesRead = socket.Receive(chunk, 0, Math.Min(chunk.Length, remaining), SocketFlags.None);

                    if (bytesRead <= 0)
                    {
                        return -1;
                    }

                    received.Write(chunk, 0, bytesRead);
                    remaining -= bytesRead;
                }

                // The whole frame is written at the stream's current position only after every
                // byte has arrived, so a failed read leaves the stream unchanged.
                stream.Data = received.ToArray();
                return 1;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        public static bool ReadCompleteStream(Socket socket, BinaryStream stream)
        {
            int currPos = stream.CurrentPosition;
            while (true)
            {
                int response = ReadStream(socket, stream);
                if (response < 0)
                {
                    return false;
                }

                if (response == 0)
                {
                    break;
                }

                stream.Seek(0, System.IO.SeekOrigin.End);
            }

            // Restores the starting position so decoding begins at the first received byte; for
            // example, frames of 10 and 20 bytes and then 0 add 30 bytes, with the position back
            // at currPos.
            stream.Seek(currPos, System.IO.SeekOrigin.Begin);
            return true;
        }
    }
}
