namespace Cyvovo.Novapoint.Service
{
    /// <summary>
    /// Information about the active Quadri model. No caller reads any of it yet.
    /// </summary>
    public class ModelInfo
    {
    }
}
