/*
 * Holds an error code and a list of contour lines, each a list of points, and serializes them as
 * nested counted lists. The error code comes first, then the number of lines, then for each line
 * its point count and its points.
 */
using System;
using System.Collections.Generic;
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands
{
    public class GetContourLinesCommandResult : ICommandResult
    {
        #region Constructor / Destructor

        public GetContourLinesCommandResult()
        {
            // -100 stays in place until the result is filled, so an unfilled result is not
            // reported as 0.
            ErrorCode = -100;
            ContourLines = new List<List<Point>>();
        }

        #endregion

        public void Decode(BinaryStream stream)
        {
            int errorCode;
            stream.Read(out errorCode);
            ErrorCode = errorCode;
            // Clearing before the read keeps a reused result from mixing old and new lines.
            ContourLines.Clear();

            List<Point> coordinatesList;
            Point coordinates;
            Int32 size;
            // For two lines with 3 and 2 points, the stream holds error, 2, 3, p, p, p, 2, p, p,
            // and this loop rebuilds exactly that shape.
            stream.Read(out size);
            for (var i = 0; i < size; ++i)
            {
                Int32 plineSize;
                stream.Read(out plineSize);

                coordinatesList = new List<Point>();
                for (var j = 0; j < plineSize; ++j)
                {
                    coordinates = new Point();
                    coordinates.Decode(stream);
                    coordinatesList.Add(coordinates);
                }
                ContourLines.Add(coordinatesList);
            }
        }

        public void Encode(BinaryStream stream)
        {
            // Encode writes what Decode reads, in the same order: error code, line count, then per
            // line its count and points.
            stream.Write(ErrorCode);
            stream.Write(ContourLines.Count);
            foreach (var cl in ContourLines)
            {
                stream.Write(cl.Count);
                foreach (var p in cl)
                    p.Encode(stream);
            }
        }
        #region ICommandResult Members

        public Int32 ErrorCode { get; set; }

        public List<List<Point>> ContourLines { get; set; }

        #endregion
    }
}
