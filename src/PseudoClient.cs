/*
 * Implements IDeviceMqttClient with members that do no work. IsConnected is false, and every
 * task-returning method hands back an already completed task holding a newly constructed response
 * object. The two bool-returning subscription methods report true, Connect and DisconnectClient
 * return at once, and no event is ever raised. Because no method reads its arguments, any input,
 * including null, gives the same result. Callers that await these methods continue synchronously
 * without any network traffic.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Brimerel.Sysadex.Device.Sdk.Client;
using Brimerel.Sysadex.Device.Sdk.Model;
using System.Threading.Tasks;

namespace Brimerel.Agent.DeviceConnect
{
    /// <summary>
    /// The attribute keeps this class out of code coverage figures.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal class PseudoClient : IDeviceMqttClient
    {
        /// <summary>
        /// Always false, so code that checks connection state before sending sees this client as
        /// offline, even though the send methods still return completed tasks.
        /// </summary>
        public bool IsConnected => false;

        /// <summary>
        /// None of these events is raised anywhere in this class, so handlers attached to them,
        /// including IotError, are never invoked.
        /// </summary>
        public event EventHandler<IotRemoteCommandEventArgs> RemoteCommandEvent;
        public event EventHandler<RemoteUnlinkUserEventArgs> RemoteUnlinkUserEvent;
        public event EventHandler<RemoteRenameDeviceEventArgs> RemoteRenameDeviceEvent;
        public event EventHandler<RemoteDisconnectDeviceEventArgs> RemoteDisconnectDeviceEvent;
        public event EventHandler<RemoteLinkUserEventArgs> RemoteLinkUserEvent;
        public event EventHandler<RemoteModifyUserRoleEventArgs> RemoteModifyUserRoleEvent;
        public event EventHandler<Exception> IotError;

        /// <summary>
        /// The admin principal id is ignored; the result holds a response built by the
        /// parameterless constructor of IotMessageResponse, with whatever defaults that type sets.
        /// </summary>
        public Task<IotMessageResponse<ResetInstrumentResponse>> ResetDevice(string adminPrincipalId)
        {
            return Task.FromResult(new IotMessageResponse<ResetInstrumentResponse>());
        }

        public Task<IotMessageResponse<RenameDeviceResponse>> RenameDevice(RenameDeviceRequestSM renameDeviceRequest)
        {
            return Task.FromResult(new IotMessageResponse<RenameDeviceResponse>());
        }

        public Task<IotMessageResponse<ModifyUserRoleResponse>> ModifyUserRole(ModifyUserRoleSM modifyUserRoleRequest)
        {
            return Task.FromResult(new IotMessageResponse<ModifyUserRoleResponse>());
        }

        /// <summary>
        /// Ping completes immediately whether or not any connection exists, so it cannot be used to
        /// detect connectivity through this client.
        /// </summary>
        public Task<IotMessageResponse<NullResponse>> Ping()
        {
            return Task.FromResult(new IotMessageResponse<NullResponse>());
        }

        /// <summary>
        /// No code is generated here, so any link code the caller reads comes only from the
        /// response type's own defaults.
        /// </summary>
        public Task<IotMessageResponse<LinkCodeResponse>> GenerateQrLinkCode()
        {
            return Task.FromResult(new IotMessageResponse<LinkCodeResponse>());
        }

        /// <summary>
        /// The passed link-code response is not inspected, and no subscription is made.
        /// </summary>
        public Task<IotMessageResponse<NullResponse>> SubscribeToLinkUserResponse(IotMessageResponse<LinkCodeResponse> linkCodeResponse)
        {
            return Task.FromResult(new IotMessageResponse<NullResponse>());
        }

        public Task<IotMessageResponse<LinkCodeResponse>> PassLinkCodeAndSubscribeTopic()
        {
            return Task.FromResult(new IotMessageResponse<LinkCodeResponse>());
        }

        /// <summary>
        /// No user is linked and nothing is saved by this or the two link variants below; each
        /// returns its own freshly constructed response.
        /// </summary>
        public Task<IotMessageResponse<LinkUserResponse>> LinkUser(LinkUserRequestSM linkUserRequest)
        {
            return Task.FromResult(new IotMessageResponse<LinkUserResponse>());
        }

        public Task<IotMessageResponse<LinkUserResponse>> LinkUserWithLinkCodeParam(string linkCode)
        {
            return Task.FromResult(new IotMessageResponse<LinkUserResponse>());
        }

        public Task<IotMessageResponse<LinkUserResponse>> LinkUserAndSaveCert(LinkUserRequestSM addLinkedUser)
        {
            return Task.FromResult(new IotMessageResponse<LinkUserResponse>());
        }

        public Task<IotMessageResponse<NullResponse>> UnlinkUser(string principalId)
        {
            return Task.FromResult(new IotMessageResponse<NullResponse>());
        }

        public Task<IotMessageResponse<NullResponse>> UpdateDevicePin(string principalId, UpdateDevicePin updateDevicePin)
        {
            return Task.FromResult(new IotMessageResponse<NullResponse>());
        }

        /// <summary>
        /// The nullable principal id and the other storage and asset parameters are ignored, so
        /// quota, asset listing, folder and URL calls return no real data.
        /// </summary>
        public Task<IotMessageResponse<UserStorageQuotaInfoResponse>> GetUserStorageQuota(string? principalId)
        {
            return Task.FromResult(new IotMessageResponse<UserStorageQuotaInfoResponse>());
        }

        public Task<IotMessageResponse<List<AssetResponse>>> GetAssetsV2(string principalId)
        {
            return Task.FromResult(new IotMessageResponse<List<AssetResponse>>());
        }

        /// <summary>
        /// Paging settings have no effect; the list response is created without reading them.
        /// </summary>
        public Task<IotMessageResponse<List<AssetResponse>>> GetAssetsByFolderAssetId(string? principalId, string? folderAssetId, AssetRequestPaged assetRequestPaged)
        {
            return Task.FromResult(new IotMessageResponse<List<AssetResponse>>());
        }

        public Task<IotMessageResponse<CreateFolderResponse>> CreateFolder(string principalId, CreateFolderRequest createFolderRequest)
        {
            return Task.FromResult(new IotMessageResponse<CreateFolderResponse>());
        }

        public Task<IotMessageResponse<SecureDownloadUrlResponse>> GetSecureDownloadUrl(string principalId, string? fileAssetId)
        {
            return Task.FromResult(new IotMessageResponse<SecureDownloadUrlResponse>());
        }

        public Task<IotMessageResponse<SecureDownloadUrlResponse>> GetSecureUploadUrl(string principalId, FileUploadRequest fileUploadRequest)
        {
            return Task.FromResult(new IotMessageResponse<SecureDownloadUrlResponse>());
        }

        public Task<IotMessageResponse<NullResponse>> UpdateMetadata(UpdateMetadataRequest updateMetadataRequest)
        {
            return Task.FromResult(new IotMessageResponse<NullResponse>());
        }

        /// <summary>
        /// Returns an acknowledgement response that reflects no actual rename of the device.
        /// </summary>
        public Task<IotMessageResponse<IotMessageAcknowledge>> UpdateDeviceName(string principalId, string deviceName)
        {
            return Task.FromResult(new IotMessageResponse<IotMessageAcknowledge>());
        }

        public Task<IotMessageResponse<NullResponse>> UpdateDeviceStatus(UpdateDeviceStatusRequest status)
        {
            return Task.FromResult(new IotMessageResponse<NullResponse>());
        }

        public Task<IotMessageResponse<NullResponse>> UpdateDeviceStatusV2(UpdateDeviceStatusRequestV2 status)
        {
            return Task.FromResult(new IotMessageResponse<NullResponse>());
        }

        /// <summary>
        /// Reports true even though no subscription takes place, so callers that branch on this
        /// result follow their success path.
        /// </summary>
        public bool SubscribeToShadowUpdates()
        {
            return true;
        }

        public Task<IotMessageResponse<ShadowResponse>> GetShadow()
        {
            return Task.FromResult(new IotMessageResponse<ShadowResponse>());
        }

        public Task<IotMessageResponse<NullResponse>> AcknowledgeRemoteCommand(RemoteCommandAck commandAck, string? commandExecutionId)
        {
            return Task.FromResult(new IotMessageResponse<NullResponse>());
        }

        public Task<IotMessageResponse<object>> ClearCommand()
        {
            return Task.FromResult(new IotMessageResponse<object>());
        }

        public Task<IotMessageResponse<LatestFirmwareInfoResponse>> GetLatestFirmwareInfo()
        {
            return Task.FromResult(new IotMessageResponse<LatestFirmwareInfoResponse>());
        }

        /// <summary>
        /// Telemetry records, events and metric items are dropped; nothing is queued or retried.
        /// </summary>
        public Task<IotMessageResponse<NullResponse>> SendTelemetryData(List<Dictionary<string, object>> telemetryRecords)
        {
            return Task.FromResult(new IotMessageResponse<NullResponse>());
        }

        public Task<IotMessageResponse<NullResponse>> SendEventData(EventData eventData)
        {
            return Task.FromResult(new IotMessageResponse<NullResponse>());
        }

        public Task<IotMessageResponse<NullResponse>> SendToMetricManager(MetricManagerItem item)
        {
            return Task.FromResult(new IotMessageResponse<NullResponse>());
        }

        /// <summary>
        /// Does nothing, so IsConnected stays false after this call.
        /// </summary>
        public void Connect()
        {
            
        }

        public void DisconnectClient()
        {
            
        }

        /// <summary>
        /// Like SubscribeToShadowUpdates, returns true without subscribing to anything.
        /// </summary>
        public bool SubscribeToOfflineComands()
        {
            return true;
        }
    }
}
