/*
 * Which way a spiral turns. DirectionRight is zero, so it is the default value.
 */
namespace Civil3DConnect.Proxies
{
    public enum SpiralDirectionTypeProxy
    {
        DirectionRight = 0,
        DirectionLeft = 1
    }
}
