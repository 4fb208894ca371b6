/*
 * Wraps a collection of point styles so callers can add a style by name, test whether a name
 * exists, and fetch style ids by index or by name, each id returned as an ObjectIdProxy.
 */
using System.Diagnostics.CodeAnalysis;
using Autodesk.Civil.DatabaseServices.Styles;

namespace Civil3DConnect.Proxies;

[ExcludeFromCodeCoverage]
internal class PointStyleCollectionProxy : IPointStyleCollectionProxy
{
    public PointStyleCollectionProxy(PointStyleCollection styles)
    {
        BackingPointStyleCollection = styles;
    }

    public PointStyleCollection BackingPointStyleCollection { get; }

    /// <summary>
    /// Returns the id of the newly added style rather than the style itself, so open it through the
    /// id to change it.
    /// </summary>
    public IObjectIdProxy Add(string name)
    {
        return new ObjectIdProxy(BackingPointStyleCollection.Add(name));
    }

    public IObjectIdProxy Item(int index)
    {
        return new ObjectIdProxy(BackingPointStyleCollection[index]);
    }

    /// <summary>
    /// Lets callers test for a name before looking it up with Item(string).
    /// </summary>
    public bool Contains(string name)
    {
        return BackingPointStyleCollection.Contains(name);
    }

    public IObjectIdProxy Item(string name)
    {
        return new ObjectIdProxy(BackingPointStyleCollection[name]);
    }
}
