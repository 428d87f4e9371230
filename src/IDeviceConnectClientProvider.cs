namespace Brimerel.Agent.DeviceConnect
{
    using System;
    using Brimerel.Sysadex.Device.Sdk.Client;

    /// <inheritdoc cref="IDeviceConnectClientProviderBase"/>
    internal interface IDeviceConnectClientProvider : IDeviceConnectClientProviderBase
    {
        /// <summary>
        /// This instance may be replaced on renewal, so callers should read it again after
        /// ClientRenewed instead of keeping a reference.
        /// </summary>
        IDeviceMqttClient Client { get; }

        /// <summary>
        /// Occurs when client reinit / restart.
        /// </summary>
        event EventHandler<ClientRenewArgs> ClientRenewed;
    }
}
