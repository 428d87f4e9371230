/*
 * Turns IoT errors raised by the device client into progress notifications under the "Agent"
 * source. The message text and colour depend on the exception type, and for IotCommandException on
 * its error code. StartListeningRemoteException hooks the handler to the provider's current
 * client. Dispose later unhooks it from whatever client the provider returns at that moment.
 */
using System;
using Brimerel.Agent.Service.Contracts;
using Brimerel.Agent.Service.Contracts.Models;
using Brimerel.Agent.Service.Model.Util;
using Brimerel.Sysadex.Device.Sdk.Client;
using Brimerel.Sysadex.Device.Sdk.Model;

namespace Brimerel.Agent.DeviceConnect
{
    internal class IotExceptionHandler : DisposableObject, IIotExceptionHandler
    {
        private const string AgentEventSource = "Agent";

        private readonly IDeviceConnectClientProvider _deviceConnectClientProvider;

        private readonly IProgressNotifier _progressNotifier;

        public IotExceptionHandler(IDeviceConnectClientProvider deviceConnectClientProvider,
            IProgressNotifier progressNotifier)
        {
            _deviceConnectClientProvider = deviceConnectClientProvider;
            _progressNotifier = progressNotifier;
        }

        public void StartListeningRemoteException()
        {
            // Each call adds another subscription, so calling it twice produces two notifications
            // per error.
            _deviceConnectClientProvider.Client.IotError += IotErrorReceivedEventHandler;
        }


        public void IotErrorReceivedEventHandler(object sender, Exception iotException)
        {
            var message = iotException.Message;

            if (iotException is TimeoutException)
            {
                _progressNotifier.RaiseNotify(AgentEventSource, $"Timeout before signal received-- {message}",
                    ProgressNotifyColor.Red);
            }

            else if (iotException is IotCommandException commandException)
            {
                // A command exception without an error payload is reported as a red "not
                // authenticated" notice.
                if (commandException.ErrorMessage != null)
                {
                    switch (commandException.ErrorMessage.errorCode)
                    {
                        case "ERROR_IN_SAVING_LINKCODE":
                            _progressNotifier.RaiseNotify(AgentEventSource,
                                $"Error while saving link code to database- {message}", ProgressNotifyColor.Yellow);

                            break;
                        case "USER_ALREADY_LINKED":
                            _progressNotifier.RaiseNotify(AgentEventSource,
                                $"{message}", ProgressNotifyColor.Yellow);
                            break;
                        case "INVALID_AUTHTOKEN":
                            _progressNotifier.RaiseNotify(AgentEventSource,
                                $"Device Connect Auth token expired or- {message}", ProgressNotifyColor.Red);
                            break;
                        // Invalid credentials are dropped without any notification.
                        case "INVALID_CREDENTIALS":
                            break;
                        default:
                            // Unrecognised codes go out in orange with the raw message, but unlike
                            // the last two branches the exception object is not attached.
                            _progressNotifier.RaiseNotify(AgentEventSource, message,
                                ProgressNotifyColor.Orange);
                            break;
                    }
                }
                else
                {
                    _progressNotifier.RaiseNotify(AgentEventSource, $"Not authenticated by Admin- {message}",
                        ProgressNotifyColor.Red);
                }
            }
            else if (iotException is IotRemoteCommandException)
            {
                // Remote-command exceptions get exactly the same orange notification, with the
                // exception attached, as any other exception type below.
                _progressNotifier.RaiseNotify(AgentEventSource, iotException.Message,
                    ProgressNotifyColor.Orange, iotException);
            }
            else
            {
                _progressNotifier.RaiseNotify(AgentEventSource, iotException.Message,
                    ProgressNotifyColor.Orange, iotException);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The base cleanup runs before unsubscribing. StopListeningRemoteException tolerates a
            // null client.
            base.Dispose(disposing);
            StopListeningRemoteException(_deviceConnectClientProvider.Client);
        }

        public void StopListeningRemoteException(IDeviceMqttClient client)
        {
            if (client != null) client.IotError -= IotErrorReceivedEventHandler;
        }
    }
}
