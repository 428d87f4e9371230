/*
 * Serves web requests to rename or unregister an instrument in two steps. First the internal
 * manager applies the change to the cloud device. Only when that reports no error remarks is the
 * same request forwarded to the gateway client, whose result is returned as is.
 */
using Brimerel.Adapt.BaseModel;
using Brimerel.ICSCommon.Model.Inst;
using Brimerel.Agent.Service.Contracts;
using Brimerel.Agent.Service.Contracts.DeviceConnect;

namespace Brimerel.Agent.DeviceConnect
{
    internal class RegisterInstrumentManagerWebDc : IRegisterInstrumentManagerWebInternal
    {
        private readonly IGwClientFactory _gwClientFactory;
        private readonly IRegisterInstrumentManagerInternal _manager;

        public RegisterInstrumentManagerWebDc(IRegisterInstrumentManagerInternal manager, IGwClientFactory gwClientFactory)
        {
            _manager = manager;
            _gwClientFactory = gwClientFactory;
        }

        public BaseResult<UpdateInstNameWithDeviceIdSM> RenameDevice(UpdateInstNameWithDeviceIdSM instInfo)
        {
            var renameResponse = _manager.RenameDeviceToCloud(instInfo.UpdateName.instrumentName, instInfo.UpdateName.principalId);

            // Non-null remarks stop the flow before the gateway, so the gateway name is not
            // changed when the cloud rename failed; a null status with null remarks still counts
            // as success.
            if (renameResponse.errorRemarks != null)
            {
                return new BaseResult<UpdateInstNameWithDeviceIdSM>()
                {
                    Error = renameResponse.errorRemarks,
                    IsSuccess = false
                };
            }

            return _gwClientFactory.RenameDevice(instInfo);
        }

        public BaseResult<NullResult> UnregisterInstrument(UnregisterInstrumentRequestSM data)
        {
            var resetInstResult = _manager.ResetInstrumentToCloud(data.UserPrincipalId);
            // Same gate as rename: a failed cloud reset returns its remarks in an unsuccessful
            // result and the gateway is not asked to unregister.
            if (resetInstResult.errorRemarks != null)
            {
                return new BaseResult<NullResult>
                {
                    Error = resetInstResult.errorRemarks,
                    IsSuccess = false
                };
            }
            return _gwClientFactory.UnregisterInstrument(data);
        }
    }
}
