/*
 * Contract for building an IDeviceMqttClient from a client type, device type and device id;
 * connect defaults to true.
 */
namespace Brimerel.Agent.DeviceConnect
{
    using Brimerel.Agent.Service.Model.DeviceConnect;
    using Brimerel.Sysadex.Device.Sdk.Client;
    internal interface IDeviceConnectClientFactory
    {
        IDeviceMqttClient Create(DeviceConnectClientTypes clientType, string deviceType, string deviceId, bool connect = true);
    }
}
