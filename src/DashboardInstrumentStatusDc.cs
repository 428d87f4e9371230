/*
 * Turns an instrument state into a status dictionary and sends it through the provider's current
 * device client, reporting the outcome as a string. UpdateInstrumentStateCloud builds the request
 * with ToSysadexInstrumentStatusRequest, then blocks on the SDK call; null means success and any
 * exception becomes its message.
 */
using Brimerel.Agent.Service.Contracts.DeviceConnect;
using Brimerel.Sysadex.Device.Sdk.Model;
using System;
using System.Collections.Generic;


namespace Brimerel.Agent.DeviceConnect
{
    class DashboardInstrumentStatusDc : IDashboardInstrumentStatusInternal
    {
        private readonly IDeviceConnectClientProvider _deviceConnectClientProvider;

        public DashboardInstrumentStatusDc(IDeviceConnectClientProvider deviceConnectClientProvider)
        {
            _deviceConnectClientProvider = deviceConnectClientProvider;
        }

        public string UpdateInstrumentStateCloud(InstrumentStateForDeviceConnect instStateForDeviceConnect)
        {
            try
            {
                UpdateDeviceStatusRequestV2 instrumentStatusRequest = ToSysadexInstrumentStatusRequest(instStateForDeviceConnect);
                // Reading Result waits synchronously, and a faulted task surfaces as an
                // AggregateException wrapping the real error. Client is read from the provider on
                // each call, so a renewed client is picked up.
                _ = _deviceConnectClientProvider.Client.UpdateDeviceStatusV2(instrumentStatusRequest).Result;
                return null;
            }
            catch (Exception e)
            {
                // The inner message is preferred so the wrapped SDK error is returned rather than
                // the AggregateException's generic text; a null Client also lands here as a
                // NullReferenceException message.
                return e.InnerException == null ? e.Message : e.InnerException.Message;
            }
        }

        private UpdateDeviceStatusRequestV2 ToSysadexInstrumentStatusRequest(InstrumentStateForDeviceConnect instStateForDeviceConnect)
        {
            // Twelve fixed keys are copied field by field from the input; Add throws on a repeated
            // key, so each key must stay distinct.
            var status = new Dictionary<string, object>();
            status.Add("deviceId", instStateForDeviceConnect.deviceId);
            status.Add("remainingTime", instStateForDeviceConnect.remainingTime);
            status.Add("totalTime", instStateForDeviceConnect.totalTime);
            status.Add("instrumentName", instStateForDeviceConnect.instrumentName);
            status.Add("status", instStateForDeviceConnect.status);
            status.Add("description", instStateForDeviceConnect.description);
            status.Add("serialNumber", instStateForDeviceConnect.serialNumber);
            status.Add("lastStatusUpdateTimestamp", instStateForDeviceConnect.lastStatusUpdateTimestamp);
            status.Add("currentOperator", instStateForDeviceConnect.currentOperator);
            status.Add("instrumentConfiguration", instStateForDeviceConnect.instrumentConfiguration);
            status.Add("currentSampleQueue", instStateForDeviceConnect.currentSampleQueue);
            status.Add("processStatusColor", instStateForDeviceConnect.processStatusColor);
            return new UpdateDeviceStatusRequestV2 { status = status };
        }
    }
}
