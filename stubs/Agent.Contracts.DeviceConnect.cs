// Stand-in for the agent service's device-connect contracts
// (Brimerel.Agent.Service.Contracts.DeviceConnect): the interfaces that the module implements and
// the host calls, and the events and data that pass through them.
using System;
using System.Collections.Generic;
using Brimerel.Adapt.BaseModel;
using Brimerel.Agent.Service.Contracts.Models;
using Brimerel.Agent.Service.Model.DeviceConnect;
using Brimerel.ICSCommon.Model.Gw;
using Brimerel.ICSCommon.Model.Inst;

namespace Brimerel.Agent.Service.Contracts.DeviceConnect
{
    public interface IDeviceConnectBootStrap
    {
        void Initialize(string sysadexEnvironment, DeviceConnectClientTypes clientType, string agentRootFolder, string deviceId);
    }

    public interface IRemoteCommandEventListener
    {
        void RenewClientAndControlRemoteCommands(string deviceId, bool isPseudo = false);
        void StartListeningRemoteCommands();
        void StartReceivingOfflineCommands();

        event EventHandler<UnlinkUserEventArgs> OnUnlinkUserEventReceived;
        event EventHandler<LinkUserEventArgs> OnLinkUserEventReceived;
        event EventHandler<DisconnectInstrumentEventArgs> OnDisconnectInstrumentEventReceived;
        event EventHandler<RenameInstrumentEventArgs> OnRenameInstrumentEventReceived;
        event EventHandler<ModifyUserRoleEventArgs> OnModifyUserRoleEventReceived;
        event EventHandler<RemoteActionEventArgs> OnRemoteActionEventReceived;
        event EventHandler<LinkUserEventArgs> OnRegisterAdminLinkUserEventReceived;
    }

    public interface IRegisterInstrumentManagerInternal
    {
        InitializeInstrumentData InitializeInstrument(string serialNumber);
        (string status, string errorRemarks) ResetInstrumentToCloud(string userPrincipalId);
        (string status, string errorRemarks) RenameDeviceToCloud(string newName, string principalId);
    }

    public interface IRegisterInstrumentManagerWebInternal
    {
        BaseResult<UpdateInstNameWithDeviceIdSM> RenameDevice(UpdateInstNameWithDeviceIdSM instInfo);
        BaseResult<NullResult> UnregisterInstrument(UnregisterInstrumentRequestSM data);
    }

    public interface ILinkUserManagerWebInternal
    {
        BaseResult<string> GetCodes();
        BaseResult<UserRegistrationResultSM> LinkUser(string userName, string password, string deviceName);
        BaseResult<UnlinkUserResult> UnLinkUser(UnlinkUserRequestSM data);
        BaseResult<AgentModifyUserRoleResponse> AgentModifyUserRole(AgentModifyUserRoleRequest data);
        BaseResult<SimpleUserDetails> GetMyDetails();
        BaseResult<UnlinkUserResult> RemoteCommandUnLinkUser(UnlinkUserRequestSM data);
        BaseResult<UserRegistrationResultSM> RemoteCommandLinkUser(string principalId);
        BaseResult<ModifyUserRoleResult> RemoteCommandModifyUserRole(ModifyUserRoleSM data);
        BaseResult<UserRegistrationResultSM> LoginUser(UserRegistrationRequestSM data);
    }

    public interface IDashboardInstrumentStatusInternal
    {
        string UpdateInstrumentStateCloud(InstrumentStateForDeviceConnect instStateForDeviceConnect);
    }

    public interface IDashboardInstrumentStatusWebInternal
    {
        string UpdateInstrumentState(InstrumentStateForDeviceConnect instStateForDeviceConnect);
    }

    public class InstrumentStateForDeviceConnect
    {
        public string deviceId { get; set; }
        public string remainingTime { get; set; }
        public string totalTime { get; set; }
        public string instrumentName { get; set; }
        public string status { get; set; }
        public string description { get; set; }
        public string serialNumber { get; set; }
        public string lastStatusUpdateTimestamp { get; set; }
        public string currentOperator { get; set; }
        public string instrumentConfiguration { get; set; }
        public string currentSampleQueue { get; set; }
        public string processStatusColor { get; set; }
    }

    public class UnlinkUserEventArgs : EventArgs
    {
        public UnlinkUserEventArgs(RemoteUnlinkUserResponse request) => Request = request;
        public RemoteUnlinkUserResponse Request { get; }
    }

    public class LinkUserEventArgs : EventArgs
    {
        public LinkUserEventArgs(RemoteLinkUserResponse request) => Request = request;
        public RemoteLinkUserResponse Request { get; }
    }

    public class DisconnectInstrumentEventArgs : EventArgs
    {
        public DisconnectInstrumentEventArgs(string requesterPrincipalId) => RequesterPrincipalId = requesterPrincipalId;
        public string RequesterPrincipalId { get; }
    }

    public class RenameInstrumentEventArgs : EventArgs
    {
        public RenameInstrumentEventArgs(RemoteRenameInstResponse request) => Request = request;
        public RemoteRenameInstResponse Request { get; }
    }

    public class ModifyUserRoleEventArgs : EventArgs
    {
        public ModifyUserRoleEventArgs(RemoteModifyUserRoleResponse request) => Request = request;
        public RemoteModifyUserRoleResponse Request { get; }
    }

    public class RemoteActionEventArgs : EventArgs
    {
        public string ActionName { get; set; }
        public Dictionary<string, string> Parameters { get; set; }
    }
}
