/*
 * Resolves the Civil 3D site that imported objects belong to, and creates a new site in the
 * drawing when lookup fails. FindParentSite works on the active Civil document and resolves an
 * external id through the injected cache. The static GetOrCreateSite matches existing sites by
 * name inside a caller's transaction. FindParentSite creates a site whenever the id is empty or
 * unresolved, while GetOrCreateSite creates one only when no name matches.
 */
using System;
using System.IO;
using System.Linq;

using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Civil.ApplicationServices;
using Autodesk.Civil.DatabaseServices;
using Land = Autodesk.AECC.Interop.Land;

using Document = Autodesk.AutoCAD.ApplicationServices.Document;
using Civil3DConnect.Proxies;
using System.Diagnostics.CodeAnalysis;

namespace Civil3DConnect
{
    internal class SiteProvider : ISiteProvider
    {
        private readonly IDrawingExternalIDCache _drawingExternalIdCache;

        public SiteProvider(IDrawingExternalIDCache drawingExternalIdCache)
        {
            _drawingExternalIdCache = drawingExternalIdCache;
        }

        /// <summary>
        /// Find the Civil site from the external ID.
        /// </summary>
        /// <param name="siteHandleId">The external ID.</param>
        /// <returns>The Civil site, created if not found.</returns>
        public IObjectIdProxy FindParentSite(string siteHandleId)
        {
            CivilDocument doc = CivilApplication.ActiveDocument;
            // The fallback name is computed before the id is checked, even on the path where an
            // existing site is found and the name goes unused.
            string uniqueName = DbUtils.GetUniqueName(RXObject.GetClass(typeof(Site)), "Site", "Site-");
            ObjectId siteId;
            // A null or empty id never reaches the cache; it always yields a brand-new site.
            if (string.IsNullOrEmpty(siteHandleId))
            {
                siteId = Site.Create(doc, uniqueName);
            }
            else
            {
                var externalId = new ExternalID(siteHandleId, "");
                // The cache result is cast to ObjectIdProxy to read its backing id, so the cache
                // must return that implementation; ObjectId.Null signals no match.
                siteId = ((ObjectIdProxy)_drawingExternalIdCache.FindC3DObject(externalId)).BackingId;
                if (siteId == ObjectId.Null)
                {
                    siteId = Site.Create(doc, uniqueName);
                }
            }
            IObjectIdProxy siteProxy = new ObjectIdProxy(siteId);
            return siteProxy;
        }

        /// <summary>
        /// Get or create the site in the Active document.
        /// </summary>
        /// <param name="ts">Transaction in the Active document.</param>
        /// <param name="siteName">Name of the site.</param>
        /// <returns>id of the site.</returns>
        public static ObjectId GetOrCreateSite(Transaction ts, string siteName)
        {
            // Blank or whitespace names return ObjectId.Null without creating anything, so callers
            // must check for Null.
            if (string.IsNullOrWhiteSpace(siteName))
            {
                return ObjectId.Null;
            }

            // Sites come from the MDI active document's database, so ts must be a transaction on
            // that same database.
            var cdoc = CivilDocument.GetCivilDocument(Application.DocumentManager.MdiActiveDocument.Database);
            foreach (ObjectId siteId in cdoc.GetSiteIds())
            {
                var site = (Site)ts.GetObject(siteId, OpenMode.ForRead);
                // The match ignores case and the first hit wins: asking for "site a" returns an
                // existing "Site A" rather than making a new one.
                if (site.Name.Equals(siteName, StringComparison.OrdinalIgnoreCase))
                {
                    return siteId;
                }
            }

            // This is reached only when no name matched, and the new site takes siteName exactly
            // as passed.
            return Site.Create(cdoc, siteName);
        }
    }
}
