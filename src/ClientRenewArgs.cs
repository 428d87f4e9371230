/*
 * Event data carrying the client being replaced and its replacement, raised when the device
 * connect provider swaps in a new client.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Brimerel.Sysadex.Device.Sdk.Client;

namespace Brimerel.Agent.DeviceConnect
{
    [ExcludeFromCodeCoverage]
    class ClientRenewArgs:EventArgs
    {
        public IDeviceMqttClient OldClient { get; }
        public IDeviceMqttClient NewClient { get;}
        public ClientRenewArgs(IDeviceMqttClient oldClient, IDeviceMqttClient newClient)
        {
            OldClient = oldClient;
            NewClient = newClient;
        }
    }
}
