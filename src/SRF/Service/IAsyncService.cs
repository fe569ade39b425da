namespace SRF.Service
{
    /// <summary>
    /// Any service that wishes to defer it's loading (async) can implement this interface to alter the loading
    /// </summary>
    public interface IAsyncService
    {
        /// <summary>
        /// Return if the service is loaded yet
        /// </summary>
        bool IsLoaded { get; }
    }
}
