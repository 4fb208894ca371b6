/*
 * Lists the modes of a spatial breakdown structure command, where Execute, value 0, is the only
 * one.
 */
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands
{
    public enum SpatialBreakdownStructureCommandMode : uint
    {
        Execute = 0,
    }
}
