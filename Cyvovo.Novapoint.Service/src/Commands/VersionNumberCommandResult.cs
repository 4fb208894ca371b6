using System;
using System.IO;
using System.Reflection;
using Cyvovo.Novapoint.Service.Geometry;
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands
{
    /// <summary>
    /// Result (that is part of the VersionNumberCommand)
    /// Including the main Application Version (MX or M2C)
    /// and the TaskConnectorVersion (Currently part of the module)
    /// </summary>
    public class VersionNumberCommandResult : ICommandResult
    {
        public VersionNumberCommandResult()
        {
            // Set default errorcode;
            ErrorCode = -100;
            MainApplicationVersion = new Version(0, 0, 0, 0);
        }

        public void Encode(BinaryStream stream)
        {
            // Each of the four parts is written as an int, with the error code last.
            stream.Write(MainApplicationVersion.Major);
            stream.Write(MainApplicationVersion.Minor);
            stream.Write(MainApplicationVersion.Build);
            stream.Write(MainApplicationVersion.Revision);
            stream.Write(ErrorCode);
        }

        public void Decode(BinaryStream stream)
        {
            int major = 0;
            int minor = 0;
            int build = 0;
            int revision = 0;
            int errorcode = 0;
            stream.Read(out major);
            stream.Read(out minor);
            stream.Read(out build);
            stream.Read(out revision);
            stream.Read(out errorcode);
            // A negative build or revision means that part was not set; the Version constructor
            // throws ArgumentOutOfRangeException if any other decoded part is negative.
            MainApplicationVersion = build < 0 ? new Version(major, minor)
                : revision < 0 ? new Version(major, minor, build)
                : new Version(major, minor, build, revision);
            ErrorCode = errorcode;
        }

        public int ErrorCode { get; set; }

        /// <summary>
        /// Version of the main application (Once retrieved by VersionNumberCommand)
        /// </summary>
        public Version MainApplicationVersion { get; set; }

        /// <summary>
        /// Version of the currently loaded task connector
        /// </summary>
        public Version TaskConnectorVersion
        {
            // Computed locally on every get and never sent over the stream.
            get
            {
                Version assemblyVersion = new Version(0, 0, 0, 0);
                // assembly version
                try
                {
                    // This check is always true here; the assembly version is read by loading the
                    // executing assembly from its file path.
                    if (assemblyVersion.Major == 0 && assemblyVersion.Minor == 0)
                    {
                        Assembly assembly = Assembly.GetExecutingAssembly();
                        FileInfo file = new FileInfo(assembly.Location);
                        Assembly asm = Assembly.LoadFile(assembly.Location);
                        AssemblyName myAssemblyName = asm.GetName();
                        assemblyVersion = myAssemblyName.Version;
                    }
                }
                catch
                {
                }

                // file version
                try
                {
                    // This runs only if the assembly version was missing or 0.0; it falls back to
                    // the file version attribute.
                    if (assemblyVersion.Major == 0 && assemblyVersion.Minor == 0)
                    {
                        Assembly assembly = typeof(Geometry.Geometry).Assembly;
                        var assemblyFileVersion = assembly.GetCustomAttribute<AssemblyFileVersionAttribute>();
                        if (assemblyFileVersion != null)
                        {
                            // new Version(string) throws on a badly formed string; the empty catch
                            // then leaves the value as it was.
                            assemblyVersion = new Version(assemblyFileVersion.Version);
                        }
                    }
                }
                catch
                {
                }

                return assemblyVersion;
            }
        }
    }
}
