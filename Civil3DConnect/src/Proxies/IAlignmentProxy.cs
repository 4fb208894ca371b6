/*
 * Declares no members of its own; everything comes from ICivilEntityProxy.
 */
namespace Civil3DConnect.Proxies
{
    public interface IAlignmentProxy : ICivilEntityProxy
    {
    }
}
