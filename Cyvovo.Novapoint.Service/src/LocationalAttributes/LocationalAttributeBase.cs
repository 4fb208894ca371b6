/*
 * Base for the extent records that place attributes on a network, plus the factory that rebuilds
 * them from a stream. Encode writes TypeOfExtent as a uint tag before any subclass data;
 * CreateFromStream reads that tag, picks the matching subclass and lets its Decode read the rest,
 * which is why the base Decode reads nothing. The nested enums are uint-based to match the uint
 * values the subclasses stream.
 */
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.LocationalAttributes
{
    public abstract class LocationalAttributeBase : IStreaming
    {
        public ExtentType TypeOfExtent
        {
            get;
            internal set;
        }

        #region Streaming
        public virtual void Encode(BinaryStream stream)
        {
            stream.Write((uint)TypeOfExtent);
        }

        public virtual void Decode(BinaryStream stream)
        {
        }
        #endregion

        #region Setters
        public static LocationalAttributeBase CreateFromStream(BinaryStream stream)
        {
            LocationalAttributeBase locationalAttribute;
            uint extentType;
            stream.Read(out extentType);
            switch ((ExtentType)extentType)
            {
                case ExtentType.POINT_EXTENT:
                    locationalAttribute = new PointExtent();
                    break;

                case ExtentType.LINE_EXTENT:
                    locationalAttribute = new LineExtent();
                    break;

                case ExtentType.TURN_EXTENT:
                    locationalAttribute = new TurnExtent();
                    break;

                case ExtentType.NODE_EXTENT:
                    locationalAttribute = new NodeExtent();
                    break;

                // An unknown tag, including 0 which no ExtentType uses, returns null after only
                // the 4 tag bytes have been read, leaving the rest of the record unread.
                default:
                    return null;
            }

            locationalAttribute.Decode(stream);
            return locationalAttribute;
        }
        #endregion

        #region Enums
        public enum HeightLevelEnum : uint
        {
            LEVEL_NULL_T = 0,
            LEVEL_OVER_T = 1,
            LEVEL_ON_T = 2,
            LEVEL_UNDER_T = 3
        }

        public enum SidePositionEnum : uint
        {
            SIDEPOS_NULL_T = 0,
            SIDEPOS_LEFT_T = 1,
            SIDEPOS_RIGHT_T = 2,
            SIDEPOS_LEFT_AND_RIGHT_T = 3,
            SIDEPOS_MIDDLE_T = 4,
            SIDEPOS_CROSSING_T = 5,
            SIDEPOS_MIDDLE_LEFT_T = 6,
            SIDEPOS_MIDDLE_RIGHT_T = 7,
            SIDEPOS_LEFT_ACCESS_T = 8,
            SIDEPOS_RIGHT_ACCESS_T = 9,
            SIDEPOS_ROUNDABOUT_CENTRE_T = 10,
            SIDEPOS_LONGITUDINAL_T = 11
        }

        public enum DirectionEnum : uint
        {
            DIRECTION_NULL_T = 0,
            WITH_T = 1,
            TOWARDS_T = 2
        }

        /// <summary>
        /// The tag values start at 1 and must stay in step with the switch in CreateFromStream.
        /// </summary>
        public enum ExtentType : uint
        {
            POINT_EXTENT = 1,
            LINE_EXTENT = 2,
            TURN_EXTENT = 3,
            NODE_EXTENT = 4
        }
        #endregion
    }
}
