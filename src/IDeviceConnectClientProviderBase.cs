namespace Brimerel.Agent.DeviceConnect
{
    /// <summary>
    /// Base device connect client provider.
    /// </summary>
    public interface IDeviceConnectClientProviderBase
    {
        /// <summary>
        /// Gets the association id of client.
        /// </summary>
        string DeviceId { get; }

        /// <summary>
        /// Gets a value indicating whether the client is registered.
        /// </summary>
        bool IsRegistered { get; }

        /// <summary>
        /// Gets a value indicating whether the client is pseudo.
        /// </summary>
        bool IsPseudo { get; }

        /// <summary>
        /// Gets a value indicating whether the client is connected.
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// Renew or create a new client.
        /// </summary>
        /// <param name="pseudo">Pseudo or not.</param>
        /// <param name="deviceId">Registration device Id.</param>
        void Renew(bool pseudo = false, string deviceId = null);
    }
}
