/*
 * Carries an error code and a byte array, written as the error code, a length and then the raw
 * bytes. Decode reads the length into Size and only allocates and fills Data when that length is
 * positive.
 */
using System;
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands
{
    public class GetFeatureBlobAttributeCommandResult : ICommandResult
    {
        #region Constructor / Destructor

        public GetFeatureBlobAttributeCommandResult()
        {
            // -100 stays in place until the result is filled.
            ErrorCode = -100;
        }

        #endregion

        public void Encode(BinaryStream stream)
        {
            stream.Write(ErrorCode);

            // A null array is sent as length 0. For example, 3 bytes go out as error, 3, b0, b1,
            // b2.
            if (Data == null)
            {
                stream.Write(0);
            }
            else
            {
                stream.Write(Data.Length);
                stream.Write(Data, 0, Data.Length);
            }
        }

        public void Decode(BinaryStream stream)
        {
            // Data is reset first, so a zero or negative length leaves it null rather than holding
            // bytes from an earlier decode. An empty array therefore comes back as null.
            Data = null;

            int error;
            stream.Read(out error);
            ErrorCode = error;
            stream.Read(out error);
            // The length is read as an int and widened into the Int64 Size.
            Size = error;

            if (Size > 0)
            {
                var data = new byte[error];
                stream.Read(data, 0, error);
                Data = data;
            }
        }

        public Int32 ErrorCode { get; set; }

        public Int64 Size { get; set; }

        public byte[] Data { get; set; }
    }
}
