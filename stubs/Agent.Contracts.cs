// Stand-in for the agent service's contracts (Brimerel.Agent.Service.Contracts): the host's own
// services that the module consumes. Host.cs holds the host's implementations of them.
using System;
using Brimerel.Adapt.BaseModel;
using Brimerel.Agent.Service.Model.Util;
using Brimerel.ICSCommon.ApiClient;
using Brimerel.ICSCommon.Model.Gw;
using Brimerel.ICSCommon.Model.Inst;

namespace Brimerel.Agent.Service.Contracts
{
    public interface ICloudConnectionManager
    {
        bool IsConnectAllowed { get; }
    }

    public interface IProgressNotifier
    {
        void RaiseNotify(string source, string message, ProgressNotifyColor color, Exception exception = null);
        void RaiseNotifyLogOnly(string source, string message);
    }

    public interface IAgentServiceStateManager
    {
        bool GetIsBusyStatus();
    }

    public interface IAlmanacStateManager
    {
        bool IsAlmanacEnabled { get; }
    }

    public interface IGlobalSystemInfo
    {
        SysadexEnvironmentType SysadexEnvironment { get; }
    }

    /// <summary>
    /// The client of the gateway server.
    /// </summary>
    public interface IGwClientFactory
    {
        BaseResult<UpdateInstNameWithDeviceIdSM> RenameDevice(UpdateInstNameWithDeviceIdSM instInfo);
        BaseResult<NullResult> UnregisterInstrument(UnregisterInstrumentRequestSM data);
        BaseResult<UserRegistrationResultSM> LinkUser(UserRegistrationRequestSM data);
        BaseResult<UnlinkUserResult> UnLinkUser(UnlinkUserRequestSM data);
        BaseResult<AgentModifyUserRoleResponse> AgentModifyUserRole(AgentModifyUserRoleRequest data);
        BaseResult<SimpleUserDetails> GetMyDetails();
        BaseResult<UserRegistrationResultSM> RemoteLinkUser(string principalId);
        BaseResult<ModifyUserRoleResult> ModifyUserRole(ModifyUserRoleSM data);
        BaseResult<UserRegistrationResultSM> LoginUser(UserRegistrationRequestSM data);
    }
}
