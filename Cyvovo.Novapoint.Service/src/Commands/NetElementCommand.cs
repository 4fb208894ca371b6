/*
 * Defines one request type that covers several net-element operations, chosen by a numeric
 * sub-command, and the matching result type. After the base header the command always writes every
 * field in a fixed order, whether or not the chosen operation uses it: sub-command, task Guid,
 * geometry, topology level, length, then two element/port pairs. The result writes error code,
 * element id, port number, geometry and a counted list of element/port pairs. The stream carries
 * no field names, so Encode and Decode in each class must change together.
 */
using System;
using System.Collections.Generic;
using Cyvovo.Novapoint.Service.Geometry;
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands
{
    public class NetElementCommand : NovapointCommandBase
    {
        /// <summary>
        /// Values for SubCommand; they are sent as a uint and interpreted by the receiver, so the
        /// numbers must stay in step with it.
        /// </summary>
        public const uint SUBCMD_START_SESSION = 0;
        public const uint SUBCMD_COMMIT_SESSION = 1;
        public const uint SUBCMD_DISMISS_SESSION = 2;
        public const uint SUBCMD_CREATE_REFLINK = 3;
        public const uint SUBCMD_CREATE_NODE = 4;
        public const uint SUBCMD_CONNECT_NETELEMENT = 5;
        public const uint SUBCMD_CREATE_PORT = 6;
        public const uint SUBCMD_CREATE_NODE_WITH_DEF_PORT = 7;
        public const uint SUBCMD_GET_NETELEMENT_LIST = 8;
        public const uint SUBCMD_GET_NETELEMENT_SPATIAL = 9;
        public const uint SUBCMD_DELETE_NETELEMENT = 10;

        /// <summary>
        /// Zero is SUBCMD_START_SESSION, so a command whose SubCommand is never set asks for that
        /// operation.
        /// </summary>
        private uint m_subCmd = 0;
        /// <summary>
        /// May stay null; it is handed to Geometry.SaveToStream as is, and Decode replaces it with
        /// whatever Geometry.CreateFromStream returns.
        /// </summary>
        private Geometry.Geometry m_geo = null;
        private int m_topologyLevel;
        /// <summary>
        /// First and second element/port pairs; all four are always written, and which sub-commands
        /// read them is up to the receiver.
        /// </summary>
        private int m_netElement1;
        private int m_portNumber1;
        private int m_netElement2;
        private int m_portNumber2;

        public int NetElement1
        {
            get
            {
                return m_netElement1;
            }
            set
            {
                m_netElement1 = value;
            }
        }

        public int PortNumber1
        {
            get
            {
                return m_portNumber1;
            }
            set
            {
                m_portNumber1 = value;
            }
        }

        public int NetElement2
        {
            get
            {
                return m_netElement2;
            }
            set
            {
                m_netElement2 = value;
            }
        }

        public int PortNumber2
        {
            get
            {
                return m_portNumber2;
            }
            set
            {
                m_portNumber2 = value;
            }
        }

        public uint SubCommand
        {
            get
            {
                return m_subCmd;
            }
            set
            {
                m_subCmd = value;
            }
        }

        public Guid TaskGuid
        {
            get
            {
                return m_taskGuid;
            }
            set
            {
                m_taskGuid = value;
            }
        }

        public Geometry.Geometry Spatial
        {
            get
            {
                return m_geo;
            }
            set
            {
                m_geo = value;
            }
        }

        public int TopologyLevel
        {
            get
            {
                return m_topologyLevel;
            }
            set
            {
                m_topologyLevel = value;
            }
        }

        /// <summary>
        /// RefLinkLen and PortRefLen both read and write the same field m_len, so setting one
        /// changes the other and only one length crosses the wire. Example: PortRefLen = 2.5 makes
        /// RefLinkLen return 2.5 too.
        /// </summary>
        public double RefLinkLen
        {
            get
            {
                return m_len;
            }
            set
            {
                m_len = value;
            }
        }

        public double PortRefLen
        {
            get
            {
                return m_len;
            }
            set
            {
                m_len = value;
            }
        }

        public override void Invoke(ICommandInvokerStrategy invokerStrategy)
        {
            invokerStrategy.Invoke(this);
        }

        /// <summary>
        /// Created with the command and kept for its lifetime; this command's Encode and Decode do
        /// not write or read it.
        /// </summary>
        private NetElementCommandResult m_result = new NetElementCommandResult();

        private Guid m_taskGuid = Guid.Empty;
        /// <summary>
        /// A length of 1.0 is sent when neither length property has been set.
        /// </summary>
        private double m_len = 1.0f;

        public override ICommandResult Result
        {
            get { return m_result; }
        }

        public override CommandIds CommandId
        {
            get { return CommandIds.NETELEMENT_COMMAND; }
        }

        public override void Encode(BinaryStream stream)
        {
            base.Encode(stream);
            stream.Write(m_subCmd);
            stream.Write(m_taskGuid);
            // Geometry goes out through the static Geometry.SaveToStream and comes back through
            // Geometry.CreateFromStream at the same position, so every field after it depends on
            // those two agreeing.
            Geometry.Geometry.SaveToStream(stream, m_geo);
            stream.Write(m_topologyLevel);
            stream.Write(m_len);
            stream.Write(m_netElement1);
            stream.Write(m_portNumber1);
            stream.Write(m_netElement2);
            stream.Write(m_portNumber2);
        }

        public override void Decode(BinaryStream stream)
        {
            base.Decode(stream);
            // Reads straight into the backing fields in the order Encode wrote them; reordering
            // either side shifts every later value.
            stream.Read(out m_subCmd);
            stream.Read(out m_taskGuid);
            m_geo = Geometry.Geometry.CreateFromStream(stream);
            stream.Read(out m_topologyLevel);
            stream.Read(out m_len);
            stream.Read(out m_netElement1);
            stream.Read(out m_portNumber1);
            stream.Read(out m_netElement2);
            stream.Read(out m_portNumber2);
        }

    }

    /// <summary>
    /// Reply for NetElementCommand; which of its fields carry meaning depends on the sub-command
    /// that was sent.
    /// </summary>
    public class NetElementCommandResult : ICommandResult
    {
        private int m_errorCode;
        private int m_netElementId;
        private int m_portNumber;
        private Geometry.Geometry m_geo = null;
        /// <summary>
        /// Each pair is element id as Key and port number as Value, as Decode builds them; null and
        /// empty are both encoded as a count of zero.
        /// </summary>
        private List<KeyValuePair<int, int>> m_netElementList = null;

        public int ErrorCode
        {
            get
            {
                return m_errorCode;
            }
            set
            {
                m_errorCode = value;
            }
        }

        public int NetElementId
        {
            get
            {
                return m_netElementId;
            }
            set
            {
                m_netElementId = value;
            }
        }

        public int PortNumber
        {
            get
            {
                return m_portNumber;
            }
            set
            {
                m_portNumber = value;
            }
        }

        public Geometry.Geometry Spatial
        {
            get
            {
                return m_geo;
            }
            set
            {
                m_geo = value;
            }
        }

        public List<KeyValuePair<int, int>> NetElementList
        {
            get
            {
                return m_netElementList;
            }
            set
            {
                m_netElementList = value;
            }
        }

        public void Encode(BinaryStream stream)
        {
            stream.Write(m_errorCode);
            stream.Write(m_netElementId);
            stream.Write(m_portNumber);
            Geometry.Geometry.SaveToStream(stream, m_geo);
            
            // A null list is sent like an empty one: count 0 and no pairs after it.
            int numberOfEntriesInNetElementList = m_netElementList == null ? 0 : m_netElementList.Count;
            stream.Write(numberOfEntriesInNetElementList);
            for (int i = 0; i < numberOfEntriesInNetElementList; i++)
            {
                KeyValuePair<int, int> entry = m_netElementList[i];
                stream.Write(entry.Key);
                stream.Write(entry.Value);
            }
        }

        public void Decode(BinaryStream stream)
        {
            int numberOfEntriesInNetElementList = 0;
            stream.Read(out m_errorCode);
            stream.Read(out m_netElementId);
            stream.Read(out m_portNumber);
            m_geo = Geometry.Geometry.CreateFromStream(stream);

            stream.Read(out numberOfEntriesInNetElementList);
            // A count of zero yields a null list, not an empty one, so readers must check for
            // null; an empty list that was encoded comes back as null.
            if (numberOfEntriesInNetElementList == 0)
            {
                m_netElementList = null;
            }
            else
            {
                // An existing list is cleared and reused, so any caller holding a reference to it
                // sees the new contents; a negative count reaches the List constructor or the
                // Capacity setter, both of which throw ArgumentOutOfRangeException.
                if (m_netElementList == null)
                {
                    m_netElementList = new List<KeyValuePair<int, int>>(numberOfEntriesInNetElementList);
                }
                else
                {
                    m_netElementList.Clear();
                    m_netElementList.Capacity = numberOfEntriesInNetElementList;
                }

                // Each entry is two ints read Key first, then Value; a count of 2 consumes four
                // ints after the count.
                for (int i = 0; i < numberOfEntriesInNetElementList; i++)
                {
                    int netElemId;
                    stream.Read(out netElemId);
                    int portNumber;
                    stream.Read(out portNumber);
                    m_netElementList.Add(new KeyValuePair<int, int>(netElemId, portNumber));
                }
            }
        }
    }
}
