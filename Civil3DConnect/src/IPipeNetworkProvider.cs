/*
 * Finds a pipe network's object ID from a handle ID string and a task ID.
 */
using Civil3DConnect.Proxies;

namespace Civil3DConnect
{
    public interface IPipeNetworkProvider
    {
        IObjectIdProxy FindNetwork(string handleId,string taskID);
    }
}
