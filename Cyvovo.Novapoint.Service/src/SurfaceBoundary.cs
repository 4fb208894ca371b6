namespace Cyvovo.Novapoint.Service
{
    /// <summary>
    /// A boundary of a TIN surface; the plug-in only gathers these in lists while it reads a
    /// surface.
    /// </summary>
    public class SurfaceBoundary
    {
    }
}
