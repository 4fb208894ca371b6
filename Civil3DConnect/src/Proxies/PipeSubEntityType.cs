/*
 * Pipe shape kinds with the explicit codes 257 to 260, so the default zero matches no member.
 */
namespace Civil3DConnect.Proxies
{
    public enum PipeSubEntityType
    {
        Straight = 257,
        Curved = 258,
        Segmented = 259,
        Flex = 260
    }
}
