/*
 * Passes each call straight to the matching System.IO.File method, so file access can go through
 * the IFileProxy interface.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace Civil3DConnect.Utilities.Proxies
{
    [ExcludeFromCodeCoverage]
    internal class FileProxy : IFileProxy
    {
        public void WriteAllText(string path, string contents)
            => File.WriteAllText(path, contents);

        public string ReadAllText(string path)
            => File.ReadAllText(path);

        public bool Exists(string path)
            => File.Exists(path);
    }
}
