/*
 * The drawing's COGO point IDs. Add places a new point at a location with a description and
 * returns the new point's ID.
 */
using System.Collections.Generic;

namespace Civil3DConnect.Proxies
{
    public interface ICogoPointCollectionProxy
    {
        IEnumerable<IObjectIdProxy> Points { get; }
        IObjectIdProxy Add(IPoint3dProxy location, string desc, bool useNextPointNumSetting);
    }
}
