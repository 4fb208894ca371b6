/*
 * Describes a texture: an image URI with texture coordinates and indexes, plus a pivot, rotation,
 * scale, translation and repeat flags, all streamed through a BinaryStream. StreamSize predicts
 * what Encode writes. The static helpers wrap a possibly null texture in a leading flag, and
 * NDAPI_Surface uses them to write and read its optional texture.
 */
using System.Collections.Generic;

using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Geometry
{
	/// <summary>
	/// Streamable texture description
	/// </summary>
	public class Texture : IStreaming
	{
		public int StreamSize
		{
			get {
				// Sums the URI, both counted lists and the center point, then five doubles for
				// rotation, scale X/Y and translation X/Y, and 1 each for the two repeat flags.
				var size = DataSize.SizeOf(m_uri);
				size += DataSize.SizeOf<NDAPI_Point>(m_coordinates);
				size += DataSize.SizeOf(m_indexes);
				size += this.Center.StreamSize;
				// The size of m_rotation is used for all five fields because each is a double.
				size += 5 * DataSize.SizeOf(m_rotation);
				size += 1 + 1;
				return size;
			}
		}

		/// <summary>
		/// URI of texture image.
		/// </summary>
		public string Uri
		{
			get { return m_uri; }
			set { m_uri = value; }
		}

		/// <summary>
		/// List of texture coordinates.
		/// </summary>
		public List<NDAPI_Point> Coordinates
		{
			get {return m_coordinates;}
		}

		public void AddCoordinate(double x, double y)
		{
			m_coordinates.Add(new NDAPI_Point(x, y));	
		}

		public List<uint> Indexes
		{
			get {return m_indexes;}
		}


		/// <summary>
		/// Rotation in radians around center
		/// </summary>
		public double Rotation
		{
			get { return m_rotation; }
			set { m_rotation = value; }
		}
		public double ScaleX
		{
			get { return m_scaleX; }
			set { m_scaleX = value; }
		}
		public double ScaleY
		{
			get { return m_scaleY; }
			set { m_scaleY = value; }
		}
		public double TranslateX
		{
			get { return m_translateX; }
			set { m_translateX = value; }
		}
		public double TranslateY
		{
			get { return m_translateY; }
			set { m_translateY = value; }
		}
		public bool RepeatS
		{
			get { return m_repeatS; }
			set { m_repeatS = value; }
		}
		public bool RepeatT
		{
			get { return m_repeatT; }
			set { m_repeatT = value; }
		}
		public void Encode(BinaryStream stream)
		{
			stream.Write(m_uri);
			int count = m_coordinates.Count;
			stream.Write(count);
			foreach (var coordinate in m_coordinates)
			{
				coordinate.Encode(stream);
			}
			count = m_indexes.Count;
			stream.Write(count);
			foreach (var index in m_indexes)
			{
				stream.Write(index);
			}
			Center.Encode(stream);
			stream.Write(m_rotation);
			stream.Write(m_scaleX);
			stream.Write(m_scaleY);
			stream.Write(m_translateX);
			stream.Write(m_translateY);
			// RepeatT is written before RepeatS, and Decode reads them in that same order.
			stream.Write(m_repeatT);
			stream.Write(m_repeatS);
		}

		public void Decode(BinaryStream stream)
		{
			int count = 0;
			stream.Read(out m_uri);
			stream.Read(out count);
			m_coordinates.Clear();
			for (int i = 0; i < count; i++)
			{
				// Each coordinate is rebuilt through Geometry.CreateFromStream and cast to
				// NDAPI_Point, so the stream must hold a point at this position.
				m_coordinates.Add((NDAPI_Point)Geometry.CreateFromStream(stream));
			}
			stream.Read(out count);
			m_indexes.Clear();
			for (int i = 0; i < count; i++)
			{
				var index = 0U;
				stream.Read(out index);
				m_indexes.Add(index);
			}
			Center = (NDAPI_Point)Geometry.CreateFromStream(stream);
			stream.Read(out m_rotation);
			stream.Read(out m_scaleX);
			stream.Read(out m_scaleY);
			stream.Read(out m_translateX);
			stream.Read(out m_translateY);
			stream.Read(out m_repeatT);
			stream.Read(out m_repeatS);
		}

		public static int CalcStreamSize(Texture texture)
		{
			// Adds 1 for the presence flag that WriteToStream writes; a null texture adds nothing
			// more, giving 1.
			var size = 1;
			if (texture != null)
			{
				size += texture.StreamSize;
			}
			return size;
		}


		public static void WriteToStream(Texture texture, BinaryStream stream)
		{
			// The flag is true when the texture is absent, so true is followed by nothing and
			// false by the encoded texture.
			bool isNull = texture == null;
			stream.Write(isNull);
			if (!isNull)
			{
				texture.Encode(stream);
			}
		}

		public static Texture CreateFromStream(BinaryStream stream)
		{
			bool isNull = false;
			stream.Read(out isNull);
			if (!isNull)
			{
				var texture = new Texture();
				texture.Decode(stream);
				return texture;
			}
			// A true flag means no texture was written, so null is returned without reading
			// further.
			return null;
		}

		private string				m_uri = string.Empty;
		private List<NDAPI_Point>	m_coordinates = new List<NDAPI_Point>();
		private List<uint> 			m_indexes = new List<uint>();

		/// <summary>
		/// This is a public field rather than a property; Decode replaces it with a newly created
		/// point.
		/// </summary>
		public NDAPI_Point Center = new NDAPI_Point(0, 0); // pivot
		private double m_rotation;

		private double m_scaleX = 1.0;
		private double m_scaleY = 1.0;
		private double m_translateX;
		private double m_translateY;
		private bool m_repeatS = true;
		private bool m_repeatT = true;
	}
}
