/*
 * Finds drawing objects by ExternalID: one object, a collection for linear elements, a list of
 * sub-objects, or a task's default network. GetAllExternalIDsFromDrawing reads the IDs out of the
 * drawing.
 */
using System.Collections.Generic;
using Civil3DConnect.Proxies;

namespace Civil3DConnect
{
    public interface IDrawingExternalIDCache
    {
        IObjectIdProxy FindC3DObject(ExternalID id);
        IObjectIdCollectionProxy FindLinearElementObj(ExternalID id);
        void GetAllExternalIDsFromDrawing();
        IObjectIdProxy FindDefaultNetworkByTaskId(string taskID);
        List<IObjectIdProxy> FindSubC3DObjects(ExternalID id);
    }
}
