using System;
using System.Collections.Generic;

using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Geometry
{
	/// <summary>
	/// Triangulated surface, geometry type 8; the texture and colour are handled by the base class
	/// before the boundary, indexes and vertices.
	/// </summary>
	public class NDAPI_TinSurface:NDAPI_Surface
	{
		/// <summary>
		/// Create a new instance of the NDAPI_TinSurface Geometry-class.
		/// </summary>
		public NDAPI_TinSurface() : base (8)
		{
		}

		/// <summary>
		/// The index list that references vertices in the vertexes list.
		/// </summary>
		public List<uint> Indexes
		{
			get {return m_indexes;}
			set {m_indexes = value;}
		}
		protected List<uint>		m_indexes = new List<uint>();

		/// <summary>
		/// A list of vertices (x, y, z).
		/// </summary>
		public List<NDAPI_Point> Vertexes
		{
			get {return m_vertexes;}
			set {m_vertexes = value;}
		}
		protected List<NDAPI_Point>	m_vertexes = new List<NDAPI_Point>();

		/// <summary>
		/// Add a vertex to the tin surface
		/// </summary>
		public void AddVertex(double x, double y, double z)
		{
			m_vertexes.Add(new NDAPI_Point(x, y, z));
		}

		/// <summary>
		/// Add an index to the tin surface
		/// </summary>
		public void AddIndex(uint index)
		{
			m_indexes.Add(index);
		}

		/// <summary>
		/// Boundary for the tin surface.
		/// </summary>
		public NDAPI_BoundedSurface Boundary
		{
			get {return m_boundary;}
			set {m_boundary = value;}
		}
		protected NDAPI_BoundedSurface	m_boundary;
		
		/// <summary>
		/// Indicate wether any vertex of the tin surface has an undefined z coordinate
		/// </summary>
		public override bool HasUndifinedZ
		{
			
			get { 
				foreach( var vertex in m_vertexes){
					// Exact equality against the sentinel, so a coordinate that is merely close to
					// it is not treated as undefined.
					if (UNDEFINED_COORDINATE == vertex.Z)
						return true;
				}

				return false;
			}
		}

		/// <summary>
		/// Return size of serialized data
		/// </summary>
		public override int StreamSize 
		{
			// Rebuilds the size from the type and attribute id instead of using the base
			// StreamSize, so base-class fields such as the texture and colour are not counted
			// here.
			get {
				bool	hasBoundary = (m_boundary != null);
				int size	= DataSize.SizeOf(m_type) +
								DataSize.SizeOf(m_spatialAttributeTypeId) +
								DataSize.SizeOf(hasBoundary);
				if (hasBoundary)
				{
					size += m_boundary.StreamSize;
				}
				size +=	DataSize.SizeOf(m_indexes) +
								DataSize.SizeOf(m_vertexes.Count) +
								m_vertexes.Count * sizeof(Double) * 3;	// 3 doubles per vertex
				return size;
			}
		}

		/// <summary>
		/// Serializes data to byte-array
		/// Binary format:
		/// bool	hasBoundary
		/// 
		/// if hasBoundary
		///		byte[] boundary
		/// 
		/// int		indexesCount = m_Indexes.Count
		/// int[]	indexes
		/// 
		/// int		pointCount = m_Vertexes.Count
		/// double[]	vertexCoordinates
		/// </summary>
		/// <param name="stream">to write data to</param>
		public override void Encode(BinaryStream stream)
		{
			base.Encode(stream);

			// boundary
			bool hasBoundary = (m_boundary != null);
			// The flag must come before the boundary so that Decode knows whether a boundary
			// geometry follows.
			stream.Write(hasBoundary);
			if (m_boundary != null)
			{
				m_boundary.Encode(stream);
			}

			// indexes
			stream.Write(m_indexes.Count);
			foreach (uint index in m_indexes)
			{
				stream.Write(index);
			}

			// NDAPI_Points
			stream.Write(m_vertexes.Count);
			foreach (NDAPI_Point point in m_vertexes)
			{
				stream.Write(point.X);
				stream.Write(point.Y);
				stream.Write(point.Z);
			}
		} // Encode(BinaryStream stream)

		/// <summary>
		/// Deserializes instance data from byte-array
		/// Binary format:
		/// bool	hasBoundary
		/// 
		/// if hasBoundary
		///		byte[] boundary
		/// 
		/// int		indexesCount = m_Indexes.Count
		/// int[]	indexes
		/// 
		/// int		pointCount = m_Vertexes.Count
		/// double[]	vertexCoordinates
		/// </summary>
		/// <param name="stream">to read data from</param>
		public override void Decode(BinaryStream stream)
		{
			base.Decode(stream);

			
			stream.Read(out bool hasBoundary);
			if (hasBoundary)
			{
				// The boundary is read through the geometry factory, so its type tag is expected
				// in the stream; a different type throws InvalidCastException. When the flag is
				// false, an earlier boundary is kept and not cleared.
				m_boundary = (NDAPI_BoundedSurface)Geometry.CreateFromStream(stream);
			}

			int size = 0;

			// indexes
			stream.Read(out size);
			// Lists are cleared before filling, so decoding into a reused instance does not append
			// to old data.
			m_indexes.Clear();
			for (int i = 0; i < size; ++i)
			{
				stream.Read(out uint index);
				m_indexes.Add(index);
			}

			// NDAPI_Points
			stream.Read(out size);
			m_vertexes.Clear();
			for (int i = 0; i < size; ++i)
			{
				stream.Read(out double x);
				stream.Read(out double y);
				stream.Read(out double z);
				m_vertexes.Add(new NDAPI_Point(x, y, z));
			}
		} // Decode(BinaryStream stream)
	} // class NDAPI_TinSurface
}
