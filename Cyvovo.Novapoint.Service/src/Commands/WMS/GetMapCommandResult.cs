using System;
using System.Linq;
using System.Drawing;
using Cyvovo.Novapoint.Service.Commands.WMS;
using Cyvovo.Novapoint.Service.Streaming;
using System.IO;

namespace Cyvovo.Novapoint.Service.Commands.WMS
{
    /// <summary>
    /// Result of a map request: an error code followed, only on success, by a PNG image filling the
    /// rest of the stream.
    /// </summary>
    public class GetMapCommandResult : ICommandResult
    {
        //Error code for this command
        public int ErrorCode { 
            get { return m_errorCode; } 
            set { m_errorCode = value; } 
        }

        public Bitmap Image;

        protected int m_errorCode;

        /// <summary>
        /// Encodes the command to tje binary stream
        /// </summary>
        /// <param name="stream">The stream to encode to</param>
        public void Encode(BinaryStream stream)
        {
            stream.Write(this.ErrorCode);

            // The image bytes are written only when the error code is 0; otherwise the code is the
            // whole payload.
            if (ErrorCode == 0)
            {
                MemoryStream buffer = new MemoryStream();
                Image.Save(buffer, System.Drawing.Imaging.ImageFormat.Png);
                // GetBuffer may be larger than the data, so only buffer.Length bytes are written.
                byte[] imgBuffer = buffer.GetBuffer();
                stream.Write(imgBuffer, 0, Convert.ToInt32(buffer.Length));

                // Encoding consumes the bitmap: it is disposed and cleared, so Encode can run only
                // once per image.
                Image.Dispose();
                Image = null;
            }
        }

        /// <summary>
        /// Decodes the command from the given binary stream
        /// </summary>
        /// <param name="stream">The stream to decode from</param>
        public void Decode(BinaryStream stream)
        {
            stream.Read(out m_errorCode);
            
            // The image is taken to occupy every byte left after the error code, so nothing may
            // follow it on the stream.
            if (m_errorCode == 0)
            {
                MemoryStream buffer = new MemoryStream(stream.Data, stream.CurrentPosition, stream.TotalSize - stream.CurrentPosition);
                
                Image = new Bitmap(buffer);
            }
        }

        /// <summary>
        /// Replaces any held image with a new blank bitmap of the given size, disposing the old one
        /// first.
        /// </summary>
        public Bitmap CreateImage(int w, int h)
        {
            if (Image != null)
                Image.Dispose();

            Image = new Bitmap(w, h);
            
            return Image;
        }
    }
}
