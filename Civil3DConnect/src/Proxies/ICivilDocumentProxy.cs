/*
 * Lists the object IDs a civil document holds for each kind: alignments, surfaces, corridors,
 * sites, siteless feature lines, and pipe and pressure networks. Any kind can also be listed by
 * node name. COGO points and point styles come back as collections that also let you add items.
 */
using System.Collections.Generic;

namespace Civil3DConnect.Proxies
{
    public interface ICivilDocumentProxy
    {
        IEnumerable<IObjectIdProxy> GetAlignmentIds();
        IEnumerable<IObjectIdProxy> GetSurfaceIds();
        IEnumerable<IObjectIdProxy> GetCorridorIds();
        ICogoPointCollectionProxy GetCogoPointIds();
        IEnumerable<IObjectIdProxy> GetSiteIds();
        IEnumerable<IObjectIdProxy> GetSitelessFeatureLineIds();
        IPointStyleCollectionProxy GetPointStyles();
        IEnumerable<IObjectIdProxy> GetPipeNetworksIds();
        IEnumerable<IObjectIdProxy> GetObjectIdsByType(string nodeName);
        IEnumerable<IObjectIdProxy> GetPressureNetworksIds();
    }
}
