/*
 * Contract to start listening for remote exceptions and to stop listening for a given client.
 */
namespace Brimerel.Agent.DeviceConnect
{
    using Brimerel.Sysadex.Device.Sdk.Client;

    internal interface IIotExceptionHandler
    {
        void StartListeningRemoteException();

        void StopListeningRemoteException(IDeviceMqttClient client);
    }
}
