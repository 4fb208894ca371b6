/*
 * Serializes a feature request made of a task GUID, a mode, encoded string ids, integer object
 * ids, an optional conversion file name and four boolean options. Encode writes the base fields,
 * the GUID string, the mode, the string id count and ids, the integer id count and ids, the file
 * name and then the flags. Decode reads the same order back. Unlike the other commands, neither
 * method writes or reads the result object, so only the request crosses the stream. Empty id
 * arrays share static empty instances rather than allocating new ones.
 */
using System;
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands
{
    public class GetFeatureCommand : NovapointCommandBase
    {
        // Mode 0: Same behaviour as old command => Get Features of selected task
        public const Int32 MODE_GET_FEATUREIDS_OF_SELECTED_TASK = 0;
        // Mode 1: Get Features of all subtasks of selected task  
        public const Int32 MODE_GET_FEATUREIDS_OF_SELECTED_TASK_AND_SUBTASK = 1;
        // Mode 2: Get Features and rendering info if any
        public const Int32 MODE_GET_FEATURE_WITH_RENDERING_INFO = 2;
        // Mode 3: Get all Features and rendering info if any
        public const Int32 MODE_GET_ALL_FEATURE_WITH_RENDERING_INFO = 3;

        // Mode 4: Get the alignment curve of the task
        public const Int32 MODE_GET_TASK_ALIGNMENT_CURVE = 4;


        /// <summary>
        /// Created in the constructor and exposed through Result; Encode and Decode do not touch
        /// it.
        /// </summary>
        private GetFeatureCommandResult m_result;

        /// <summary>
        /// These shared zero-length arrays are the defaults and the values Decode assigns when a
        /// count is 0 or less. They let Encode read Length without a null check on a fresh command.
        /// </summary>
        private static Int32[] m_emptyIntArr = new Int32[0];
        private static String[] m_emptyStringArr= new String[0];
        public System.Guid TaskGUID { get; set; }

        /// <summary>
        /// Sent as a raw Int32; nothing here checks it against the MODE_ constants.
        /// </summary>
        public Int32 Mode { get; set; }

        public Int32[] ObjectIds { get; set; }

        public String[] EncodedObjectIds { get; set; }

        public String UserConversionFile { get; set; }

        public bool ExtractRenderInfo { get; set; }

        public bool ExtractGeometry { get; set; }

        public bool ConvertSurfaceToTin { get; set; }

        // This option is set when features are exported
        public bool IgnoreGeometryWithouZValue { get; set; }

        /// <summary>
        /// The defaults are geometry extraction on, the other flags off, no conversion file and
        /// empty id arrays.
        /// </summary>
        public GetFeatureCommand()
        {
            m_result = new GetFeatureCommandResult();
            UserConversionFile = null;
            ExtractRenderInfo = false;
            ExtractGeometry = true;
            ConvertSurfaceToTin = false;
            IgnoreGeometryWithouZValue = false;
            ObjectIds = m_emptyIntArr;
            EncodedObjectIds = m_emptyStringArr;
        }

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
            get { return CommandIds.GET_FEATURE_COMMAND; }
        }

        public override void Encode(BinaryStream stream)
        {
            // Encode this instance
            base.Encode(stream);

            stream.Write(this.TaskGUID.ToString());
            stream.Write(this.Mode);
            // The string ids go before the integer ids, and each list is preceded by its length.
            // For example, two string ids and no integer ids write 2, s1, s2, 0.
            stream.Write(this.EncodedObjectIds.Length);

            foreach (var encodedObjectId in EncodedObjectIds)
            {
                stream.Write(encodedObjectId);
            }

            stream.Write(ObjectIds.Length);

            foreach (var ids in ObjectIds)
            {
                stream.Write(ids);
            }

            // A null file name is passed to the stream as is; what it writes for null is up to
            // BinaryStream.
            stream.Write(UserConversionFile);
            stream.Write(ExtractRenderInfo);
            stream.Write(ExtractGeometry);
            stream.Write(ConvertSurfaceToTin);
            // The flag order, render info, geometry, surface to TIN, ignore missing Z, must match
            // the reads at the end of Decode.
            stream.Write(IgnoreGeometryWithouZValue);
        }

        public override void Decode(BinaryStream stream)
        {
            // Decode this instance
            base.Decode(stream);

            String str;
            stream.Read(out str);
            TaskGUID = new Guid(str);

            Int32 mode;
            stream.Read(out mode);
            Mode = mode;

            Int32 size;
            stream.Read(out size);
            // A count of 0 or less keeps the shared empty array instead of allocating a new one.
            if (size > 0)
            {
                EncodedObjectIds = new String[size];
                for (var i = 0; i < size; ++i)
                {
                    String encodedObjectId;
                    stream.Read(out encodedObjectId);
                    EncodedObjectIds[i] = encodedObjectId;
                }
            }
            else
            {
                EncodedObjectIds = m_emptyStringArr;
            }

            // The integer id count is read only after all string ids have been consumed.
            stream.Read(out size);
            if (size > 0)
            {
                ObjectIds = new int[size];
                for (var i = 0; i < size; ++i)
                {
                    Int32 objectId;
                    stream.Read(out objectId);
                    ObjectIds[i] = objectId;
                }
            }
            else
            {
                ObjectIds = m_emptyIntArr;
            }

            String userConvFile;
            stream.Read(out userConvFile);
            UserConversionFile = userConvFile;
            // One Boolean local is reused for the four flags, and the assignment after each read
            // fixes which property it fills.
            Boolean val;
            stream.Read(out val);
            ExtractRenderInfo = val;
            stream.Read(out val);
            ExtractGeometry = val;
            stream.Read(out val);
            ConvertSurfaceToTin = val;
            stream.Read(out val);
            IgnoreGeometryWithouZValue = val;
        }
    }
}
