/*
 * Holds a point's x, y and z coordinates next to their values after an operation.
 */
namespace Cyvovo.Novapoint.Service.Commands
{
    public struct CoordinateToOperate
    {
        public double x;
        public double y;
        public double z;
        public double xOperated;
        public double yOperated;
        public double zOperated;
    }
}
