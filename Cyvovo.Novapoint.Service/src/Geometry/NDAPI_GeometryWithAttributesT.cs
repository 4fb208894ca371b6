/*
 * Pairs a concrete geometry of type T with attributes, streaming the geometry's own data first and
 * then the type tag and attributes from the base class; Decode reads them in that same order into
 * the existing Geometry instance, and the tag read by the base overwrites GeometryType.
 */
using System.Collections.Generic;
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Geometry
{
    public class NDAPI_GeometryWithAttributesT<T> : GeometryWithAttributesBase where T : Geometry, new()
    {
        public NDAPI_GeometryWithAttributesT()
        {
            Geometry = new T();
            GeometryType = (GeometryType)Geometry.Type;
        }

        public NDAPI_GeometryWithAttributesT(T geometry, List<KeyValuePair<string, string>> attributes) : base(attributes)
        {
            // A null geometry is replaced by a new T, so Geometry and GeometryType are always
            // taken from a real instance.
            Geometry = geometry ?? new T();
            GeometryType = (GeometryType)Geometry.Type;
        }

        public T Geometry
        {
            get;
            set;
        }


        #region Streaming
        public override void Encode(BinaryStream stream)
        {
            Geometry.Encode(stream);
            base.Encode(stream);
        }

        public override void Decode(BinaryStream stream)
        {
            Geometry.Decode(stream);
            base.Decode(stream);
        }
        #endregion
    }
}
