/*
 * Wraps an AutoCAD 3D face and reads its corner points as point proxies.
 */
using Autodesk.AutoCAD.DatabaseServices;
using System.Diagnostics.CodeAnalysis;

namespace Civil3DConnect.Proxies
{
    [ExcludeFromCodeCoverage]
    internal class FaceProxy : EntityProxy, IFaceProxy
    {
        public Face BackingFace { get; }

        public FaceProxy(Face face) : base(face)
        {
            this.BackingFace = face;
        }

        /// <summary>
        /// Passes the index straight to Face.GetVertexAt. A Face has four corners, indexed 0 to 3.
        /// </summary>
        public IPoint3dProxy GetVertexAt(short value)
        {
            return new Point3dProxy(this.BackingFace.GetVertexAt(value));
        }
    }
}
