/*
 * Routes the device SDK's log messages to the progress notifier under the MqttClient source.
 */
using Brimerel.Agent.Service.Contracts;
using Brimerel.Agent.Service.Model.Util;
using Brimerel.Sysadex.Device.Sdk.Util;

namespace Brimerel.Agent.DeviceConnect
{
    internal class SimpleMqttClientLogger : ISimpleLogger
    {
        private const string MqttClientEventSource = "MqttClient";

        private readonly IProgressNotifier _progressNotifier;

        public SimpleMqttClientLogger(IProgressNotifier progressNotifier)
        {
            _progressNotifier = progressNotifier;
        }

        /// <summary>
        /// Verbose and info messages raise visible notifications in different colours.
        /// </summary>
        public void Verbose(string message)
        {
            _progressNotifier.RaiseNotify(MqttClientEventSource, message, ProgressNotifyColor.AdaptBlue);
        }

        public void Info(string message)
        {
            _progressNotifier.RaiseNotify(MqttClientEventSource, message, ProgressNotifyColor.Info);
        }

        /// <summary>
        /// Errors only go to the log, with no coloured notification.
        /// </summary>
        public void Error(string message)
        {
            _progressNotifier.RaiseNotifyLogOnly(MqttClientEventSource, message);
        }
    }
}
