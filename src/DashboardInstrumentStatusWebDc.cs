using Brimerel.Agent.Service.Contracts.DeviceConnect;
using Brimerel.Agent.Service.Contracts;

namespace Brimerel.Agent.DeviceConnect
{
    /// <summary>
    /// Web-facing wrapper that forwards straight to the internal status manager; the gateway client
    /// factory is held but not used by its one method.
    /// </summary>
    class DashboardInstrumentStatusWebDc: IDashboardInstrumentStatusWebInternal
    {
        private readonly IDashboardInstrumentStatusInternal _manager;
        private readonly IGwClientFactory _gwClientFactory;

        public DashboardInstrumentStatusWebDc(IDashboardInstrumentStatusInternal manager, IGwClientFactory gwClientFactory)
        {
            _manager = manager;
            _gwClientFactory = gwClientFactory;
        }

        public string UpdateInstrumentState(InstrumentStateForDeviceConnect instStateForDeviceConnect)
        {
            return _manager.UpdateInstrumentStateCloud(instStateForDeviceConnect);
        }

    }
}
