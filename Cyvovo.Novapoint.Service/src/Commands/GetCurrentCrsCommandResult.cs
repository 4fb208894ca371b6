/*
 * Holds an error code and three integer coordinate reference system ids, projected, vertical and
 * compound, and serializes them as four Int32 values in that fixed order.
 */
using System;
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands
{
    public class GetCurrentCrsCommandResult: ICommandResult
    {
        /// <summary>
        /// Every value starts at 0, so an unfilled result reports success with zero ids.
        /// </summary>
        public GetCurrentCrsCommandResult()
        {
            ErrorCode = 0;
            
            ProjectedCrsId = 0;
            VerticalCrsId = 0;
            CompoundCrsId = 0;
        }

        public Int32 ErrorCode { get; set; }

        public Int32 ProjectedCrsId { get; set; }

        public Int32 VerticalCrsId { get; set; }

        public Int32 CompoundCrsId { get; set; }

        

        public void Encode(BinaryStream stream)
        {
            stream.Write(ErrorCode);
            stream.Write(ProjectedCrsId);
            stream.Write(VerticalCrsId);
            stream.Write(CompoundCrsId);
        }

        public void Decode(BinaryStream stream)
        {
            // One local is reused for all four reads, and the assignment after each read decides
            // which property receives it.
            int err;
            stream.Read(out err);
            ErrorCode = err;
            stream.Read(out err);
            ProjectedCrsId = err;
            stream.Read(out err);
            VerticalCrsId = err;
            stream.Read(out err);
            CompoundCrsId = err;
        }
    }
}
