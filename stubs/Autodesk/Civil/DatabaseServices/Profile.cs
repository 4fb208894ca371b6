// Stand-in for the Autodesk Civil 3D .NET API (Autodesk.Civil.DatabaseServices: profiles and their PVIs),
// written from the plug-in's calls; no product code recalled. A profile holds its PVIs in station order.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.Civil.DatabaseServices;

public enum ProfileType { EG, FG, CorridorFeature }
public enum ProfileEntityType { Tangent, Circular, Parabola, ParabolaSymmetric, ParabolaAsymmetric }

public class Profile : Entity
{
    public ObjectId AlignmentId { get; set; }
    public ProfileType ProfileType { get; set; }
    public ProfilePVICollection PVIs { get; } = new();

    /// <summary>
    /// The labelSetId argument is ignored in this stub, whereas Civil 3D applies that label set to
    /// the new profile.
    /// </summary>
    public static ObjectId CreateByLayout(string name, ObjectId alignmentId, ObjectId layerId, ObjectId styleId, ObjectId labelSetId)
    {
        var alignment = (Alignment)Store.Open(alignmentId);
        var profile = new Profile { Name = name, AlignmentId = alignmentId, StyleId = styleId, ProfileType = ProfileType.FG };
        if (Store.Open(layerId) is LayerTableRecord layer) profile.Layer = layer.Name;
        var id = Store.AddToModelSpace(alignment.Database, profile);
        alignment.Profiles.Add(id);
        return id;
    }
}

public class ProfileEntity { }
public class ProfileTangent : ProfileEntity { }

public class ProfileCircular : ProfileEntity
{
    public double Radius { get; set; }
}

public class ProfileParabolaSymmetric : ProfileEntity
{
    public double Radius { get; set; }
}

public class ProfileParabolaAsymmetric : ProfileEntity
{
    public double K { get; set; }
}

public class ProfilePVI
{
    public double Station { get; set; }
    public double Elevation { get; set; }
    public ProfileEntityType PVIType { get; set; }
    public ProfileEntity VerticalCurve { get; set; }
}

public class ProfilePVICollection : IEnumerable<ProfilePVI>
{
    private readonly List<ProfilePVI> _pvis = new();

    public int Count => _pvis.Count;
    public ProfilePVI this[int index] => _pvis[index];
    public IEnumerator<ProfilePVI> GetEnumerator() => _pvis.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    public void RemoveAt(int index) => _pvis.RemoveAt(index);

    public ProfilePVI AddPVI(double station, double elevation) =>
        Insert(new ProfilePVI { Station = station, Elevation = elevation, PVIType = ProfileEntityType.Tangent, VerticalCurve = new ProfileTangent() });

    public ProfilePVI AddPVIArc(double station, double elevation, double radius) =>
        Insert(new ProfilePVI { Station = station, Elevation = elevation, PVIType = ProfileEntityType.Circular, VerticalCurve = new ProfileCircular { Radius = radius } });

    private ProfilePVI Insert(ProfilePVI pvi)
    {
        _pvis.Insert(_pvis.Count(p => p.Station <= pvi.Station), pvi);
        return pvi;
    }
}
