/*
 * Gives the pay item file path and format, and the pay items of an object by its ID.
 */
using Civil3DConnect.Proxies;

namespace Civil3DConnect.Utilities
{
    public interface ITakeOffUtility
    {
        string PayItemFilePath { get; }
        int PayItemFileFormat { get; }
        string[] GetPayItems(IObjectIdProxy objectId);
    }
}
