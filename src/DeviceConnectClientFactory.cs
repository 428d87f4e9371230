/*
 * Creates the MQTT client for a given client type and device: a DeviceMqttClient when a device id
 * is present, otherwise a PseudoClient. An exception during creation is logged and also yields a
 * PseudoClient, so callers receive a client object instead of the exception.
 */
using System;
using Brimerel.Agent.Service.Model.DeviceConnect;
using Brimerel.Sysadex.Device.Sdk.Client;
using Brimerel.Sysadex.Device.Sdk.Util;

namespace Brimerel.Agent.DeviceConnect
{
    class DeviceConnectClientFactory: IDeviceConnectClientFactory
    {
        private readonly ISimpleLogger _logger;
        /// <summary>
        /// The constructor takes the concrete SimpleMqttClientLogger, which is why the module
        /// registers that type as itself.
        /// </summary>
        public DeviceConnectClientFactory(SimpleMqttClientLogger logger)
        {
            _logger = logger;
        }

        public IDeviceMqttClient Create(DeviceConnectClientTypes clientType, string deviceType ,string deviceId, bool connect=true)
        {
            try
            {
                // StatusOnly and InstrumentControl build the same client; any other value falls
                // through to a PseudoClient.
                switch (clientType)
                {
                    case DeviceConnectClientTypes.StatusOnly:
                        {
                            // A null, empty or whitespace-only id such as " " gives a
                            // PseudoClient.
                            if (string.IsNullOrWhiteSpace(deviceId))
                            {
                                return new PseudoClient();
                            }

                            DeviceIdAndType idAndType = new DeviceIdAndType
                            {
                                DeviceId = deviceId,
                                DeviceType = deviceType
                            };

                            // connect is handed to the client constructor; the bootstrap passes
                            // false and Renew passes true.
                            return new DeviceMqttClient(_logger, idAndType, connect);
                        }
                    case DeviceConnectClientTypes.InstrumentControl:
                        {
                            if (string.IsNullOrWhiteSpace(deviceId))
                            {
                                return new PseudoClient();
                            }
                            DeviceIdAndType idAndType = new DeviceIdAndType
                            {
                                DeviceId = deviceId,
                                DeviceType = deviceType
                            };
                            return new DeviceMqttClient(_logger, idAndType, connect);
                        }
                    default:
                        return new PseudoClient();
                }
            }
            catch (Exception e)
            {
                _logger.Error("Error creating Device Connect Client = " + e.Message);
                return new PseudoClient();
            }
        }
    }
}
