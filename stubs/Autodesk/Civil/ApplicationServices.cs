// Stand-in for the Autodesk Civil 3D .NET API (Autodesk.Civil.ApplicationServices), written from the plug-in's
// calls; no product code recalled. A civil document belongs to one drawing database and answers from its
// object store; its styles and settings live as long as the database.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.Civil.DatabaseServices;
using Autodesk.Civil.DatabaseServices.Styles;
using Autodesk.Civil.Settings;

namespace Autodesk.Civil.ApplicationServices;

public static class CivilApplication
{
    public static CivilDocument ActiveDocument => CivilDocument.GetCivilDocument(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database);
}

public class CivilDocument
{
    private static readonly ConditionalWeakTable<Database, CivilDocument> Documents = new();
    internal readonly Database Database;
    internal readonly Dictionary<string, ObjectId> RootFolders = new();

    private CivilDocument(Database db)
    {
        Database = db;
        Styles = new StylesRoot(db);
        CogoPoints = new CogoPointCollection(db);
    }

    public static CivilDocument GetCivilDocument(Database db) => Documents.GetValue(db, d => new CivilDocument(d));

    public StylesRoot Styles { get; }
    public SettingsRoot Settings { get; } = new SettingsRoot();
    public CogoPointCollection CogoPoints { get; }
    public CorridorCollection CorridorCollection => new(Ids<Corridor>());
    public ObjectIdCollection GetAlignmentIds() => new(Ids<Alignment>().ToArray());
    public ObjectIdCollection GetSurfaceIds() => new(Ids<Autodesk.Civil.DatabaseServices.Surface>().ToArray());
    public ObjectIdCollection GetPipeNetworkIds() => new(Ids<Network>().ToArray());
    public ObjectIdCollection GetPressurePipeNetworkIds() => new(Ids<PressurePipeNetwork>().ToArray());
    public ObjectIdCollection GetSiteIds() => new(Ids<Site>().ToArray());
    public ObjectIdCollection GetSitelessFeatureLineIds() => new(Store.All<FeatureLine>(Database).Where(f => f.SiteId.IsNull).Select(f => f.ObjectId).ToArray());
    private IEnumerable<ObjectId> Ids<T>() where T : DBObject => Store.All<T>(Database).Select(o => o.ObjectId);
}
