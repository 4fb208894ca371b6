/*
 * Declares no members; it only names a kind of IAlignmentSubEntityProxy.
 */
namespace Civil3DConnect.Proxies
{
    public interface IAlignmentSubEntityLineProxy : IAlignmentSubEntityProxy
    {
    }
}
