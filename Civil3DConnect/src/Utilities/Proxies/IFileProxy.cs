/*
 * Reads and writes whole files as text and checks whether a file exists, all behind an interface.
 */
namespace Civil3DConnect.Utilities.Proxies
{
    public interface IFileProxy
    {
        void WriteAllText(string path, string contents);
        string ReadAllText(string path);
        bool Exists(string path);
    }
}
