/*
 * Requests a rendered map image for a named task. The request carries a CrsId, a bounding box of
 * min and max X and Y, an output size in pixels, a transparency flag and a background colour.
 * Invoke passes the command to the invoker strategy. Result exposes a GetMapCommandResult that
 * Encode does not write. Encode and Decode share one field order, base fields first. The colour is
 * written last as three bytes and read only when bytes remain, so a stream that ends after the
 * transparency flag still decodes and leaves the colour white.
 */
using System.Linq;
using System.Text;
using System.Drawing;
using Cyvovo.Novapoint.Service.Commands.WMS;

using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands.WMS
{
    public class GetMapCommand : NovapointCommandBase
    {
        #region Fields

        private GetMapCommandResult m_result = new GetMapCommandResult();

        /// <summary>
        /// Null until set or decoded.
        /// </summary>
        private string m_taskName;

        /// <summary>
        /// Stays white unless the setter changes it or a decoded stream carries colour bytes.
        /// </summary>
        private Color m_bgColor = Color.White;

        private int m_crsId;

        /// <summary>
        /// The bounds are written and read as min X, min Y, then max X, max Y.
        /// </summary>
        private double m_minX;
        private double m_minY;
        private double m_maxX;
        private double m_maxY;

        /// <summary>
        /// Pixel size of the image, written after the bounds.
        /// </summary>
        private int m_imgWidth;
        private int m_imgHeight;

        private bool m_isTransparent;

        public string TaskName
        {
            get { return m_taskName; }
            set { m_taskName = value; }
        }

        public int CrsId
        {
            get { return m_crsId; }
            set { m_crsId = value; }
        }

        public double MinX
        {
            get { return m_minX; }
            set { m_minX = value; }
        }

        public double MinY
        {
            get { return m_minY; }
            set { m_minY = value; }
        }

        public double MaxX
        {
            get { return m_maxX; }
            set { m_maxX = value; }
        }

        public double MaxY
        {
            get { return m_maxY; }
            set { m_maxY = value; }
        }

        public int ImgWidth
        {
            get { return m_imgWidth; }
            set { m_imgWidth = value; }
        }

        public int ImgHeight
        {
            get { return m_imgHeight; }
            set { m_imgHeight = value; }
        }

        public bool Transparent
        {
            get { return m_isTransparent; }
            set { m_isTransparent = value; }
        }

        public Color BgColor
        {
            get { return m_bgColor; }
            set { m_bgColor = value; }
        }

        #endregion Fields
        public override void Invoke(ICommandInvokerStrategy invokerStrategy)
        {
            invokerStrategy.Invoke(this);
        }

        public override ICommandResult Result
        {
            get { return m_result; }
        }

        public override CommandIds CommandId
        {
            get { return CommandIds.WMS_GET_MAP; }
        }

        /// <summary>
        /// Encodes the command to the binary stream
        /// </summary>
        /// <param name="stream">The stream to encode to</param>
        public override void Encode(BinaryStream stream)
        {
            // Base fields go first, matching base.Decode at the start of Decode.
            base.Encode(stream);
            //Write area to extract 
            stream.Write(m_taskName);
            stream.Write(m_crsId);

            stream.Write(m_minX);
            stream.Write(m_minY);

            stream.Write(m_maxX);
            stream.Write(m_maxY);

            //Write image size
            stream.Write(m_imgWidth);
            stream.Write(m_imgHeight);
            
            stream.Write(m_isTransparent);
            // Only red, green and blue are sent, one byte each, and alpha is left out.
            stream.Write(m_bgColor.R);
            stream.Write(m_bgColor.G);
            stream.Write(m_bgColor.B);
        }

        /// <summary>
        /// Decodes the command from the given binary stream
        /// </summary>
        /// <param name="stream">The stream to decode from</param>
        public override void Decode(BinaryStream stream)
        {
            base.Decode(stream);
            //Read area to extract 
            stream.Read(out m_taskName);
            stream.Read(out m_crsId);

            // Each read mirrors a write in Encode, so a new field has to go at the same position
            // in both methods.
            stream.Read(out this.m_minX);
            stream.Read(out this.m_minY);

            stream.Read(out this.m_maxX);
            stream.Read(out this.m_maxY);

            //Read image size
            stream.Read(out this.m_imgWidth);
            stream.Read(out this.m_imgHeight);

            stream.Read(out this.m_isTransparent);

            // The colour bytes are optional. If the stream ends right after the transparency flag,
            // CurrentPosition equals TotalSize, this block is skipped, and the background stays
            // white.
            if (stream.CurrentPosition < stream.TotalSize)
            {
                byte r; stream.Read(out r);
                byte g; stream.Read(out g);
                byte b; stream.Read(out b);
                // FromArgb with three arguments sets alpha to 255, so a decoded colour is always
                // opaque.
                m_bgColor = Color.FromArgb(r, g, b);
            }
        }
    }
}
