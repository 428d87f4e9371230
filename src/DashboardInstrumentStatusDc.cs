using Brimerel.Agent.Service.Contracts.DeviceConnect;
using Brimerel.Sysadex.Device.Sdk.Model;
using System;
using System.Collections.Generic;


namespace Brimerel.Agent.DeviceConnect
{
    /// <summary>
    /// Pushes instrument status to the cloud through whatever client the provider currently holds,
    /// so it follows client renewals automatically.
    /// </summary>
    class DashboardInstrumentStatusDc : IDashboardInstrumentStatusInternal
    {
        private readonly IDeviceConnectClientProvider _deviceConnectClientProvider;

        public DashboardInstrumentStatusDc(IDeviceConnectClientProvider deviceConnectClientProvider)
        {
            _deviceConnectClientProvider = deviceConnectClientProvider;
        }

        /// <summary>
        /// Returns null on success and an error message on failure; callers treat a non-null result
        /// as the error text rather than catching exceptions.
        /// </summary>
        public string UpdateInstrumentStateCloud(InstrumentStateForDeviceConnect instStateForDeviceConnect)
        {
            try
            {
                UpdateDeviceStatusRequestV2 instrumentStatusRequest = ToSysadexInstrumentStatusRequest(instStateForDeviceConnect);
                // Blocks on the async call with .Result, so failures arrive wrapped in an
                // AggregateException; that is why the catch prefers the inner exception's message.
                var response = _deviceConnectClientProvider.Client.UpdateDeviceStatusV2(instrumentStatusRequest).Result;
                return null;
            }
            catch (Exception e)
            {
                // Unwraps one level only, e.g. AggregateException wrapping a timeout yields the
                // timeout's message.
                return e.InnerException == null ? e.Message : e.InnerException.Message;
            }
        }

        /// <summary>
        /// Status goes out as a flat key/value map; the key strings are the wire field names, so
        /// renaming one changes what the cloud receives.
        /// </summary>
        private UpdateDeviceStatusRequestV2 ToSysadexInstrumentStatusRequest(InstrumentStateForDeviceConnect instStateForDeviceConnect)
        {
            // Dictionary.Add throws on a duplicate key, so each field name must appear once.
            var updateDeviceStatusRequestV2 = new Dictionary<string, object>();
            updateDeviceStatusRequestV2.Add("deviceId", instStateForDeviceConnect.deviceId);
            updateDeviceStatusRequestV2.Add("remainingTime", instStateForDeviceConnect.remainingTime);
            updateDeviceStatusRequestV2.Add("totalTime", instStateForDeviceConnect.totalTime);
            updateDeviceStatusRequestV2.Add("instrumentName", instStateForDeviceConnect.instrumentName);
            updateDeviceStatusRequestV2.Add("status", instStateForDeviceConnect.status);
            updateDeviceStatusRequestV2.Add("description", instStateForDeviceConnect.description);
            updateDeviceStatusRequestV2.Add("serialNumber", instStateForDeviceConnect.serialNumber);
            updateDeviceStatusRequestV2.Add("lastStatusUpdateTimestamp", instStateForDeviceConnect.lastStatusUpdateTimestamp);
            updateDeviceStatusRequestV2.Add("currentOperator", instStateForDeviceConnect.currentOperator);
            updateDeviceStatusRequestV2.Add("instrumentConfiguration", instStateForDeviceConnect.instrumentConfiguration);
            updateDeviceStatusRequestV2.Add("currentSampleQueue", instStateForDeviceConnect.currentSampleQueue);
            updateDeviceStatusRequestV2.Add("processStatusColor", instStateForDeviceConnect.processStatusColor);
            return new UpdateDeviceStatusRequestV2 { status = updateDeviceStatusRequestV2 };
        }
    }
}
