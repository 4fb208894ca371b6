/*
 * Moves attributes both ways. It reads a C3DObject's attributes as string key-value pairs. It
 * writes a Feature's attributes onto a drawing object inside the given transaction. Both
 * directions take a scale and the isPlaned flag.
 */
using System.Collections.Generic;
using Civil3DConnect.Entities;
using Civil3DConnect.Proxies;
using Novapoint.Service.TaskConnector;

namespace Civil3DConnect
{
    public interface IEntityAttributesProvider
    {
        List<KeyValuePair<string,string>> GetAttributes(C3DObject obj, IDocumentProxy doc, double scale, bool isPlaned);
        void SetAttribute2C3dObject(string converterTag, Feature feature, IDBObjectProxy obj, IDocumentProxy doc, ITransactionProxy ts, double scale, bool isPlaned);
    }
}
