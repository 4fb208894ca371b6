/*
 * Carries a polyline as station/point pairs plus an error code and writes them to and reads them
 * from a BinaryStream. The count and pairs come first and the error code comes last.
 */
using System.Collections.Generic;
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands
{
    public class GetAlignmentPolylineCommandResult : ICommandResult, Cyvovo.Novapoint.Service.Streaming.IStreaming
    {
        public List<KeyValuePair<double, Point>> Polyline { get; set; }

        /// <summary>
        /// -1 stays in place until Decode or the producer sets a value.
        /// </summary>
        public int ErrorCode { get; set; } = -1;

        public void Encode(BinaryStream stream)
        {
            // A null Polyline is written as count 0, so no pairs follow.
            var count = this.Polyline?.Count ?? 0;
            stream.Write(count);
            for (var i = 0; i < count; ++i)
            {
                var point = this.Polyline[i];
                stream.Write(point.Key);
                point.Value.Encode(stream);
            }

            stream.Write(ErrorCode);
        }

        public void Decode(BinaryStream stream)
        {
            int count;
            stream.Read(out count);
            for (var i = 0; i < count; ++i)
            {
                double distance;
                stream.Read(out distance);
                var point = new Point();
                point.Decode(stream);
                // The list is only created when there is at least one pair. With count 0, Polyline
                // keeps its earlier value, which is null on a fresh instance. With count 3, a new
                // list replaces the old one and receives the 3 pairs.
                if (i == 0)
                    this.Polyline = new List<KeyValuePair<double, Point>>();
                this.Polyline.Add(new KeyValuePair<double, Point>(distance, point));
            }

            var errorCode = -1;
            // The error code follows the last pair, so it can only be read after every point has
            // been consumed.
            stream.Read(out errorCode);
            this.ErrorCode = errorCode;
        }
    }
}
