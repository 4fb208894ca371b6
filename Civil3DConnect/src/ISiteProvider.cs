/*
 * Finds the object ID of a parent site from its handle ID string.
 */
using Civil3DConnect.Proxies;

namespace Civil3DConnect
{
    public interface ISiteProvider
    {
        IObjectIdProxy FindParentSite(string siteHandleId);
    }
}
