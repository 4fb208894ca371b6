using System.Drawing;

using Cyvovo.Novapoint.Service.Commands;
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Geometry
{

	/// <summary>
	/// Base class for NDAPI Surface Geometry types
	/// </summary>
	public abstract class NDAPI_Surface:Geometry
	{
		public System.Drawing.Color SurfaceColor { get; set; } = System.Drawing.Color.Empty;

		public NDAPI_Surface(uint type) : base(type)
		{
		}
		
		/// <summary>
		/// Counts only the texture and the version-dependent colour field; the texture presence flag
		/// and the base geometry fields are not included here, so callers must add them.
		/// </summary>
		public override int StreamSize
		{
			get {
				var size = 0;
				if (m_texture != null)
					size += m_texture.StreamSize;
				if (NovapointCommandBase.RemoteDllVersion >= new System.Version(1,10))
				{
					size += sizeof(int);
				}

				return size;
			}
		}

		public override void Encode(BinaryStream stream)
		{
			base.Encode(stream);
			
			// The texture is always written, led by a null flag, whatever the remote version; only
			// the colour is gated.
			Texture.WriteToStream(m_texture, stream);
			if (NovapointCommandBase.RemoteDllVersion >= new System.Version(1,10))
			{
				// Written as one 32-bit ARGB int; Color.Empty goes out as 0 and comes back as
				// transparent black, not as Empty.
				stream.Write(this.SurfaceColor.ToArgb());
			}
		}
		
		public override void Decode(BinaryStream stream)
		{
			base.Decode(stream);
			
			m_texture = Texture.CreateFromStream(stream);
			// Must use the same version test as Encode, or every field after this one is read at
			// the wrong offset.
			if (NovapointCommandBase.RemoteDllVersion >= new System.Version(1,10))
			{
				stream.Read(out int colorNumber);

				this.SurfaceColor = System.Drawing.Color.FromArgb(colorNumber);
			}
		}

		public Texture Texture {
			get {return m_texture;}
			set {m_texture = value;}
		}
		private	Texture		m_texture;
	}
}
