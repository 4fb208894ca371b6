/*
 * Carries the list of selected file paths and an error code across a BinaryStream. The count and
 * paths come first and the error code last.
 */
using System;
using System.Collections.Generic;
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands
{
    /// <summary>
    /// GetConnectedFilesCommandResult
    /// </summary>
    public class GetConnectedFilesCommandResult : ICommandResult
    {
        #region Constructor / Destructor

        public GetConnectedFilesCommandResult()
        {
            // ErrorCode == 0: OK
            // ErrorCode != 0: Error
            ErrorCode = 0;
        }

        #endregion

        /// <summary>
        /// The list is created with the object, so Encode's Count and Decode's Clear work on a
        /// fresh instance.
        /// </summary>
        public List<string> SelectedFiles { get; set; } = new List<string>();

        
        public void Encode(BinaryStream stream)
        {
            // A count prefix tells Decode how many strings follow; for example, two paths give 2,
            // path1, path2, error code.
            stream.Write(SelectedFiles.Count);
            foreach (var f in SelectedFiles)
            {
                stream.Write(f);     
            }
            stream.Write(ErrorCode);
        }

        public void Decode(BinaryStream stream)
        {
            int count;
            stream.Read(out count);
            // Clearing replaces any earlier paths rather than appending to them.
            SelectedFiles.Clear();
            for (var i = 0; i < count; ++i)
            {
                String str;
                stream.Read(out str);
                SelectedFiles.Add(str);
            }

            int err;
            stream.Read(out err);
            ErrorCode = err;
        }

        public Int32 ErrorCode { get; set; }
    }
}
