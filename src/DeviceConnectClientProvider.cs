/*
 * Owns the agent's current device client, wrapped in a DeviceMqttClientProxy, and replaces it on
 * demand. SetClient installs the first client. Renew disposes the current proxy, builds a new one
 * through the factory from the stored client type, device type and id, and raises ClientRenewed.
 * When a non-pseudo proxy reports its disposal, ProxyDisposed clears the id and renews with a
 * pseudo client.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Brimerel.Agent.Service.Contracts;
using Brimerel.Agent.Service.Model.DeviceConnect;
using Brimerel.Sysadex.Device.Sdk.Client;

namespace Brimerel.Agent.DeviceConnect
{
    class DeviceConnectClientProvider: IDeviceConnectClientProvider, IDeviceConnectClientProviderBase, IDisposable
    {
        /// <summary>
        /// This value is passed as the ping flag to every proxy created here.
        /// </summary>
        private const bool DoPing = false;
        private DeviceConnectClientTypes _clientType;
        private string _deviceType;
        private string _deviceId;
        private readonly ICloudConnectionManager _connectionManager;
        private readonly IAgentServiceStateManager _agentServiceStateManager;
        private readonly IAlmanacStateManager _almanacStateManager;
        private readonly IProgressNotifier _progressNotifier;

        private IDeviceConnectClientFactory Factory { get; }

        public IDeviceMqttClient Client { 
            get; 
            private set;
        }

        public event EventHandler<ClientRenewArgs> ClientRenewed;
        /// <summary>
        /// IsConnected stays false until a client has been set.
        /// </summary>
        public bool IsConnected => Client != null ? Client.IsConnected : false;
        /// <summary>
        /// Both flags read false for a client that isn't a proxy, which SetClient and Renew never
        /// store.
        /// </summary>
        public bool IsRegistered => Client is DeviceMqttClientProxy proxy && proxy.IsRegistered;


        public bool IsPseudo => Client is DeviceMqttClientProxy proxy && proxy.IsPseudo;

        public string DeviceId => _deviceId;

        string eventSource = "DeviceConnectClientProvider";
        public DeviceConnectClientProvider(IDeviceConnectClientFactory factory, ICloudConnectionManager connectionManager, IProgressNotifier progressNotifier, IAgentServiceStateManager agentServiceStateManager, IAlmanacStateManager almanacStateManager)
        {
            _connectionManager = connectionManager;
            _agentServiceStateManager = agentServiceStateManager;
            _almanacStateManager = almanacStateManager;
            _progressNotifier = progressNotifier;
            Factory = factory;
        }

        /// <summary>
        /// Usually called by the Built-In boot-strapper which is just
        /// taking care of instantiating the client object without connecting it
        /// </summary>
        public void SetClient(DeviceConnectClientTypes clientType, IDeviceMqttClient client, DeviceIdAndType deviceIdAndType)
        {
            var proxy = new DeviceMqttClientProxy(client, deviceIdAndType.DeviceId, DoPing, _connectionManager, _agentServiceStateManager, _almanacStateManager);
            // Only non-pseudo proxies are subscribed, so disposing a pseudo proxy never triggers a
            // renewal.
            if (!proxy.IsPseudo)
            {
                proxy.Disposed += ProxyDisposed;
            }
            Client = proxy;
            _clientType = clientType;
            _deviceId = deviceIdAndType.DeviceId;
            _deviceType = deviceIdAndType.DeviceType;
        }


        private void ProxyDisposed(object sender, EventArgs e)
        {
            var proxy = sender as DeviceMqttClientProxy;
            if (proxy != null)
            {
                // Unsubscribing first keeps this handler from firing again for the same proxy.
                proxy.Disposed -= ProxyDisposed;
            }
            _deviceId = null;
            if (!proxy.IsPseudo)
            {
                // The renewal passes a null id, so the factory returns a placeholder; a later
                // Renew with a deviceId brings back a real client.
                this.Renew(pseudo: true);
            }
        }

        public void Renew(bool pseudo = false, string deviceId=null)
        {
            // A null deviceId keeps the stored id, so a bare Renew() rebuilds with the last id,
            // which ProxyDisposed may already have cleared to null.
            if (deviceId != null)
                _deviceId = deviceId;

            // The old proxy is unsubscribed before disposal so that its own Disposed event cannot
            // re-enter Renew; ClientRenewed subscribers then receive it already disposed.
            var old = Client;
            (Client as DeviceMqttClientProxy)?.Disposed -= ProxyDisposed;
            (Client as DeviceMqttClientProxy)?.Dispose();

            _progressNotifier.RaiseNotifyLogOnly(eventSource, $"SYSADEX connection {_connectionManager?.IsConnectAllowed}");

            // For example, Renew(deviceId: "A1") builds a client for A1 and connects it at once,
            // while Renew(pseudo: true) passes null both to the factory and as the proxy id.
            var proxy = pseudo 
                ? new DeviceMqttClientProxy(Factory.Create(_clientType, _deviceType, null, connect: true), null, DoPing, _connectionManager, _agentServiceStateManager, _almanacStateManager)
                : new DeviceMqttClientProxy(Factory.Create(_clientType, _deviceType,  _deviceId, connect: true), _deviceId, DoPing, _connectionManager, _agentServiceStateManager, _almanacStateManager);

            if (!proxy.IsPseudo)
            {
                proxy.Disposed += ProxyDisposed;
            }
            Client = proxy;
            ClientRenewed?.Invoke(this, new ClientRenewArgs(old, Client));
        }

        [ExcludeFromCodeCoverage]
        public void Dispose()
        {
            if (Client is DeviceMqttClientProxy proxy)
            {
                proxy.Disposed -= ProxyDisposed;
            }
            (Client as IDisposable)?.Dispose();
        }
    }
}
