namespace Civil3DConnect.Proxies
{
    /// <summary>
    /// A pressure network that lists its pipe, fitting and appurtenance IDs as disposable
    /// collections.
    /// </summary>
    public interface IPressureNetworkProxy : IEntityProxy
    {
        IObjectIdCollectionProxy GetPipeIds();
        IObjectIdCollectionProxy GetFittingIds();
        IObjectIdCollectionProxy GetAppurtenanceIds();
    }
}
