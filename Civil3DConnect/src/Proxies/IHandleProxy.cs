/*
 * A drawing object handle, exposed as the long value that the database's GetObjectId takes.
 */
namespace Civil3DConnect.Proxies
{
    public interface IHandleProxy
    {
        long Value { get; }
    }
}
