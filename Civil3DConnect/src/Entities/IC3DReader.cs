/*
 * Reads Civil 3D objects into exchange data. A parcel becomes a 2D polyline. Alignment entities
 * and sub-entities become horizontal alignment elements, each given an element number. Pipes,
 * structures, pressure pipes, fittings and appurtenances become C3DObject records. Every method
 * except BaseCurve2d also takes a scale factor.
 */
using Autodesk.Civil.DatabaseServices;
using Civil3DConnect.Proxies;

namespace Civil3DConnect.Entities
{
    public interface IC3DReader
    {
        Autodesk.AutoCAD.DatabaseServices.Polyline BaseCurve2d(Parcel parcel);
        Cyvovo.Novapoint.Service.HorizontalAlignmentElement ConvertAlignmentEnt(AlignmentEntity alignEnt, int iElementNo, double scale);
        Cyvovo.Novapoint.Service.HorizontalAlignmentElement ConvertSubAlignmentEnt(IAlignmentSubEntityProxy alignEnt, int iElementNo, double scale);
        /// <summary>
        /// bImportAsSolid is passed with the pipe and decides how the pipe is read.
        /// </summary>
        C3DObject GetPipeData(IPipeProxy pipe, bool bImportAsSolid, double scale);
        C3DObject GetStructData(Structure structure, double scale);
        C3DObject GetPressurePipeData(IPressurePipeProxy pipe, double scale);
        C3DObject GetPressureFittingData(PressureFitting fitting, double scale);
        C3DObject GetPressureAppurtenanceData(PressureAppurtenance appurtenance, double scale);
    }
}
