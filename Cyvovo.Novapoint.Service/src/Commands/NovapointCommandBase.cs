using System;
using System.IO;
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands
{
    /// <summary>
    /// Base of every service command. The header written by Encode is the command id followed by
    /// the major and minor version of this library, so a receiver can pick the command type from
    /// the id and check the sender's version with DecodeVersion before decoding the rest.
    /// </summary>
    public abstract class NovapointCommandBase : ICommand
    {
        /// <summary>
        /// Version of the library on the other end of the connection; null until it is known.
        /// </summary>
        public static Version RemoteDllVersion { get; set; }

        private static readonly Version s_version = typeof(NovapointCommandBase).Assembly.GetName().Version;

        public abstract void Invoke(ICommandInvokerStrategy invokerStrategy);

        public abstract ICommandResult Result { get; }

        public abstract CommandIds CommandId { get; }

        public virtual void Encode(BinaryStream stream)
        {
            stream.Write((uint)CommandId);
            stream.Write(s_version.Major);
            stream.Write(s_version.Minor);
        }

        public virtual void Decode(BinaryStream stream)
        {
            stream.Read(out uint commandId);
            stream.Read(out int major);
            stream.Read(out int minor);
        }

        /// <summary>
        /// Reads the header at the current position without consuming it and accepts it when the
        /// sender's major version equals this library's.
        /// </summary>
        public virtual bool DecodeVersion(BinaryStream stream, out string msg)
        {
            int start = stream.CurrentPosition;
            stream.Read(out uint commandId);
            stream.Read(out int major);
            stream.Read(out int minor);
            stream.Seek(start, SeekOrigin.Begin);
            if (major != s_version.Major)
            {
                msg = $"Command {(CommandIds)commandId} comes from version {major}.{minor}, this library is {s_version.Major}.{s_version.Minor}.";
                return false;
            }

            msg = string.Empty;
            return true;
        }
    }
}
