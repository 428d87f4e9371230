// Stand-in for the maker's device SDK client contract (Brimerel.Sysadex.Device.Sdk.Client): the
// client interface, the device's identity and the remote-command events. DeviceMqttClient.cs
// holds the client.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Brimerel.Sysadex.Device.Sdk.Model;

namespace Brimerel.Sysadex.Device.Sdk.Client
{
    public class DeviceIdAndType
    {
        public string DeviceId { get; set; }
        public string DeviceType { get; set; }
    }

    /// <summary>
    /// A command that the cloud sends to the device.
    /// </summary>
    public class IotRemoteCommandEventArgs : EventArgs
    {
        public string Key { get; set; }
        public string ExexcutorPrincipalId { get; set; }
        public Dictionary<string, string> Parameters { get; set; }
    }

    public class RemoteRenameDeviceEventArgs : IotRemoteCommandEventArgs
    {
        public string NewDeviceName { get; set; }
    }

    public class RemoteUnlinkUserEventArgs : IotRemoteCommandEventArgs
    {
        public string UnlinkedUserPrincipalId { get; set; }
    }

    public class RemoteLinkUserEventArgs : IotRemoteCommandEventArgs
    {
        public string LinkedUserPrincipalId { get; set; }
        public string UserRole { get; set; }
        public string FamilyName { get; set; }
        public string FriendlyName { get; set; }
        public bool CommandInvokedFromSubscribe { get; set; }
    }

    public class RemoteModifyUserRoleEventArgs : IotRemoteCommandEventArgs
    {
        public string UserPrincipalId { get; set; }
        public string NewRole { get; set; }
    }

    public class RemoteDisconnectDeviceEventArgs : IotRemoteCommandEventArgs
    {
    }

    public interface IDeviceMqttClient
    {
        bool IsConnected { get; }

        event EventHandler<IotRemoteCommandEventArgs> RemoteCommandEvent;
        event EventHandler<RemoteUnlinkUserEventArgs> RemoteUnlinkUserEvent;
        event EventHandler<RemoteRenameDeviceEventArgs> RemoteRenameDeviceEvent;
        event EventHandler<RemoteDisconnectDeviceEventArgs> RemoteDisconnectDeviceEvent;
        event EventHandler<RemoteLinkUserEventArgs> RemoteLinkUserEvent;
        event EventHandler<RemoteModifyUserRoleEventArgs> RemoteModifyUserRoleEvent;
        event EventHandler<Exception> IotError;

        void Connect();
        void DisconnectClient();
        bool SubscribeToOfflineComands();
        bool SubscribeToShadowUpdates();

        Task<IotMessageResponse<NullResponse>> Ping();
        Task<IotMessageResponse<LinkCodeResponse>> GenerateQrLinkCode();
        Task<IotMessageResponse<NullResponse>> SubscribeToLinkUserResponse(IotMessageResponse<LinkCodeResponse> linkCodeResponse);
        Task<IotMessageResponse<LinkUserResponse>> LinkUser(LinkUserRequestSM linkUserRequest);
        Task<IotMessageResponse<LinkUserResponse>> LinkUserAndSaveCert(LinkUserRequestSM addLinkedUser);
        Task<IotMessageResponse<NullResponse>> UnlinkUser(string principalId);
        Task<IotMessageResponse<ModifyUserRoleResponse>> ModifyUserRole(ModifyUserRoleSM modifyUserRoleRequest);
        Task<IotMessageResponse<RenameDeviceResponse>> RenameDevice(RenameDeviceRequestSM renameDeviceRequest);
        Task<IotMessageResponse<ResetInstrumentResponse>> ResetDevice(string adminPrincipalId);
        Task<IotMessageResponse<NullResponse>> UpdateDeviceStatusV2(UpdateDeviceStatusRequestV2 status);

        Task<IotMessageResponse<NullResponse>> UpdateDeviceStatus(UpdateDeviceStatusRequest status);
        Task<IotMessageResponse<IotMessageAcknowledge>> UpdateDeviceName(string principalId, string deviceName);
        Task<IotMessageResponse<NullResponse>> UpdateDevicePin(string principalId, UpdateDevicePin updateDevicePin);
        Task<IotMessageResponse<NullResponse>> UpdateMetadata(UpdateMetadataRequest updateMetadataRequest);
        Task<IotMessageResponse<UserStorageQuotaInfoResponse>> GetUserStorageQuota(string principalId);
        Task<IotMessageResponse<List<AssetResponse>>> GetAssetsV2(string principalId);
        Task<IotMessageResponse<List<AssetResponse>>> GetAssetsByFolderAssetId(string principalId, string folderAssetId, AssetRequestPaged assetRequestPaged);
        Task<IotMessageResponse<CreateFolderResponse>> CreateFolder(string principalId, CreateFolderRequest createFolderRequest);
        Task<IotMessageResponse<SecureDownloadUrlResponse>> GetSecureDownloadUrl(string principalId, string fileAssetId);
        Task<IotMessageResponse<SecureDownloadUrlResponse>> GetSecureUploadUrl(string principalId, FileUploadRequest fileUploadRequest);
        Task<IotMessageResponse<ShadowResponse>> GetShadow();
        Task<IotMessageResponse<NullResponse>> AcknowledgeRemoteCommand(RemoteCommandAck commandAck, string commandExecutionId);
        Task<IotMessageResponse<object>> ClearCommand();
        Task<IotMessageResponse<LatestFirmwareInfoResponse>> GetLatestFirmwareInfo();
        Task<IotMessageResponse<NullResponse>> SendTelemetryData(List<Dictionary<string, object>> telemetryRecords);
        Task<IotMessageResponse<NullResponse>> SendEventData(EventData eventData);
        Task<IotMessageResponse<NullResponse>> SendToMetricManager(MetricManagerItem item);
    }
}
