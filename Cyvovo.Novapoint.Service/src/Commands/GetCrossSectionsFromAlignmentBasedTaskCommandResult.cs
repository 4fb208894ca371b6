/*
 * Holds an error code and a list of section data items, and serializes them as the error code, the
 * item count and then each item's own encoding. Decode mirrors this, creating one data object per
 * counted item and letting it read itself.
 */
using System;
using System.Collections.Generic;
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands
{
    public class GetCrossSectionsFromAlignmentBasedTaskCommandResult : ICommandResult
    {
        #region Constructor / Destructor

        public GetCrossSectionsFromAlignmentBasedTaskCommandResult()
        {
            // -100 stays in place until the result is filled, and the list exists so Encode and
            // Decode can use it directly.
            ErrorCode = -100;
            SectionData = new List<GetLongAndCrossSectionsData>();
        }

        #endregion

        public void Encode(BinaryStream stream)
        {
            stream.Write(ErrorCode);
            stream.Write(SectionData.Count);
            foreach (var s in SectionData)
            {
                // Each item writes its own layout, so how much of the stream it takes is decided
                // by GetLongAndCrossSectionsData.
                s.Encode(stream);
            }

        }

        public void Decode(BinaryStream stream)
        {
            int errorCode;
            stream.Read(out errorCode);
            ErrorCode = errorCode;
            // Old items are dropped before the newly read ones are added.
            SectionData.Clear();

            int size;
            stream.Read(out size);
            for (int i = 0; i < size; ++i)
            {
                var d = new GetLongAndCrossSectionsData();
                d.Decode(stream);
                SectionData.Add(d); 
            }
        }

        public Int32 ErrorCode { get; set; }

        public List<GetLongAndCrossSectionsData> SectionData {get; set; }
    }
}
