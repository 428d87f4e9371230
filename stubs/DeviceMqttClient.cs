// Stand-in for the maker's device SDK client (Brimerel.Sysadex.Device.Sdk.Client.DeviceMqttClient).
// Where the real client speaks MQTT to the cloud, this one hands each request to the in-process
// cloud stand-in (SysadexCloud.cs) and turns the commands that the cloud sends into its events.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Brimerel.Sysadex.Cloud;
using Brimerel.Sysadex.Device.Sdk.Model;
using Brimerel.Sysadex.Device.Sdk.Util;
using Newtonsoft.Json;

namespace Brimerel.Sysadex.Device.Sdk.Client
{
    public class DeviceMqttClient : IDeviceMqttClient
    {
        private readonly ISimpleLogger _logger;

        /// <summary>
        /// Connects at once when connect is true; an id that the cloud does not know makes that throw.
        /// </summary>
        public DeviceMqttClient(ISimpleLogger logger, DeviceIdAndType idAndType, bool connect)
        {
            _logger = logger;
            DeviceId = idAndType.DeviceId;
            if (connect)
            {
                Connect();
            }
        }

        public string DeviceId { get; }

        public bool IsConnected { get; private set; }

        public event EventHandler<IotRemoteCommandEventArgs> RemoteCommandEvent;
        public event EventHandler<RemoteUnlinkUserEventArgs> RemoteUnlinkUserEvent;
        public event EventHandler<RemoteRenameDeviceEventArgs> RemoteRenameDeviceEvent;
        public event EventHandler<RemoteDisconnectDeviceEventArgs> RemoteDisconnectDeviceEvent;
        public event EventHandler<RemoteLinkUserEventArgs> RemoteLinkUserEvent;
        public event EventHandler<RemoteModifyUserRoleEventArgs> RemoteModifyUserRoleEvent;
        public event EventHandler<Exception> IotError;

        public void Connect()
        {
            if (IsConnected)
            {
                return;
            }
            try
            {
                SysadexCloud.Instance.Connect(this);
            }
            catch (Exception e)
            {
                _logger.Error($"Connect of device {DeviceId} refused: {e.Message}");
                throw;
            }
            IsConnected = true;
            _logger.Info($"Device {DeviceId} connected");
        }

        public void DisconnectClient()
        {
            if (!IsConnected)
            {
                return;
            }
            SysadexCloud.Instance.Disconnect(this);
            IsConnected = false;
            _logger.Info($"Device {DeviceId} disconnected");
        }

        public bool SubscribeToOfflineComands()
        {
            if (!IsConnected)
            {
                return false;
            }
            SysadexCloud.Instance.DeliverOfflineCommands(this);
            return true;
        }

        public bool SubscribeToShadowUpdates() => false;

        public Task<IotMessageResponse<NullResponse>> Ping() => Send<NullResponse>("ping");
        public Task<IotMessageResponse<LinkCodeResponse>> GenerateQrLinkCode() => Send<LinkCodeResponse>("generateQrLinkCode");
        public Task<IotMessageResponse<NullResponse>> SubscribeToLinkUserResponse(IotMessageResponse<LinkCodeResponse> linkCodeResponse) => Send<NullResponse>("subscribeToLinkUserResponse", linkCodeResponse);
        public Task<IotMessageResponse<LinkUserResponse>> LinkUser(LinkUserRequestSM linkUserRequest) => Send<LinkUserResponse>("linkUser", linkUserRequest);
        public Task<IotMessageResponse<LinkUserResponse>> LinkUserAndSaveCert(LinkUserRequestSM addLinkedUser) => Send<LinkUserResponse>("linkUserAndSaveCert", addLinkedUser);
        public Task<IotMessageResponse<NullResponse>> UnlinkUser(string principalId) => Send<NullResponse>("unlinkUser", principalId);
        public Task<IotMessageResponse<ModifyUserRoleResponse>> ModifyUserRole(ModifyUserRoleSM modifyUserRoleRequest) => Send<ModifyUserRoleResponse>("modifyUserRole", modifyUserRoleRequest);
        public Task<IotMessageResponse<RenameDeviceResponse>> RenameDevice(RenameDeviceRequestSM renameDeviceRequest) => Send<RenameDeviceResponse>("renameDevice", renameDeviceRequest);
        public Task<IotMessageResponse<ResetInstrumentResponse>> ResetDevice(string adminPrincipalId) => Send<ResetInstrumentResponse>("resetDevice", adminPrincipalId);
        public Task<IotMessageResponse<NullResponse>> UpdateDeviceStatusV2(UpdateDeviceStatusRequestV2 status) => Send<NullResponse>("updateDeviceStatusV2", status);

        public Task<IotMessageResponse<NullResponse>> UpdateDeviceStatus(UpdateDeviceStatusRequest status) => Send<NullResponse>("updateDeviceStatus", status);
        public Task<IotMessageResponse<IotMessageAcknowledge>> UpdateDeviceName(string principalId, string deviceName) => Send<IotMessageAcknowledge>("updateDeviceName", deviceName);
        public Task<IotMessageResponse<NullResponse>> UpdateDevicePin(string principalId, UpdateDevicePin updateDevicePin) => Send<NullResponse>("updateDevicePin", updateDevicePin);
        public Task<IotMessageResponse<NullResponse>> UpdateMetadata(UpdateMetadataRequest updateMetadataRequest) => Send<NullResponse>("updateMetadata", updateMetadataRequest);
        public Task<IotMessageResponse<UserStorageQuotaInfoResponse>> GetUserStorageQuota(string principalId) => Send<UserStorageQuotaInfoResponse>("getUserStorageQuota", principalId);
        public Task<IotMessageResponse<List<AssetResponse>>> GetAssetsV2(string principalId) => Send<List<AssetResponse>>("getAssetsV2", principalId);
        public Task<IotMessageResponse<List<AssetResponse>>> GetAssetsByFolderAssetId(string principalId, string folderAssetId, AssetRequestPaged assetRequestPaged) => Send<List<AssetResponse>>("getAssetsByFolderAssetId", folderAssetId);
        public Task<IotMessageResponse<CreateFolderResponse>> CreateFolder(string principalId, CreateFolderRequest createFolderRequest) => Send<CreateFolderResponse>("createFolder", createFolderRequest);
        public Task<IotMessageResponse<SecureDownloadUrlResponse>> GetSecureDownloadUrl(string principalId, string fileAssetId) => Send<SecureDownloadUrlResponse>("getSecureDownloadUrl", fileAssetId);
        public Task<IotMessageResponse<SecureDownloadUrlResponse>> GetSecureUploadUrl(string principalId, FileUploadRequest fileUploadRequest) => Send<SecureDownloadUrlResponse>("getSecureUploadUrl", fileUploadRequest);
        public Task<IotMessageResponse<ShadowResponse>> GetShadow() => Send<ShadowResponse>("getShadow");
        public Task<IotMessageResponse<NullResponse>> AcknowledgeRemoteCommand(RemoteCommandAck commandAck, string commandExecutionId) => Send<NullResponse>("acknowledgeRemoteCommand", commandExecutionId);
        public Task<IotMessageResponse<object>> ClearCommand() => Send<object>("clearCommand");
        public Task<IotMessageResponse<LatestFirmwareInfoResponse>> GetLatestFirmwareInfo() => Send<LatestFirmwareInfoResponse>("getLatestFirmwareInfo");
        public Task<IotMessageResponse<NullResponse>> SendTelemetryData(List<Dictionary<string, object>> telemetryRecords) => Send<NullResponse>("sendTelemetryData", telemetryRecords);
        public Task<IotMessageResponse<NullResponse>> SendEventData(EventData eventData) => Send<NullResponse>("sendEventData", eventData);
        public Task<IotMessageResponse<NullResponse>> SendToMetricManager(MetricManagerItem item) => Send<NullResponse>("sendToMetricManager", item);

        /// <summary>
        /// Sends one request and turns the cloud's answer into a response; an error answer, or no
        /// answer because the client is not connected, is also raised through IotError.
        /// </summary>
        private Task<IotMessageResponse<T>> Send<T>(string action, object request = null)
        {
            if (!IsConnected)
            {
                var timeout = new TimeoutException($"No answer to {action}: device {DeviceId} is not connected");
                IotError?.Invoke(this, timeout);
                return Task.FromException<IotMessageResponse<T>>(timeout);
            }

            var answer = SysadexCloud.Instance.Answer(DeviceId, action, request);
            var body = JsonConvert.SerializeObject(answer);
            if (answer is IotErrorMessage error)
            {
                IotError?.Invoke(this, new IotCommandException(error));
                return Task.FromResult(new IotMessageResponse<T> { Status = IotMsgStatus.FAIL, ErrorMessage = error, Body = body });
            }
            return Task.FromResult(new IotMessageResponse<T>
            {
                Status = IotMsgStatus.success,
                Entity = JsonConvert.DeserializeObject<T>(body),
                Body = body
            });
        }

        /// <summary>
        /// Raises the event that matches a command the cloud sent to this device.
        /// </summary>
        internal void Deliver(RemoteCommand command)
        {
            string Parameter(string name) => command.Parameters.TryGetValue(name, out var value) ? value : null;
            switch (command.Key)
            {
                case "modifyDeviceName":
                    RemoteRenameDeviceEvent?.Invoke(this, command.Fill(new RemoteRenameDeviceEventArgs { NewDeviceName = Parameter("newDeviceName") }));
                    break;
                case "unlinkUser":
                    RemoteUnlinkUserEvent?.Invoke(this, command.Fill(new RemoteUnlinkUserEventArgs { UnlinkedUserPrincipalId = Parameter("unlinkedUserPrincipalId") }));
                    break;
                case "linkUser":
                    RemoteLinkUserEvent?.Invoke(this, command.Fill(new RemoteLinkUserEventArgs
                    {
                        LinkedUserPrincipalId = Parameter("linkedUserPrincipalId"),
                        UserRole = Parameter("userRole"),
                        FamilyName = Parameter("familyName"),
                        FriendlyName = Parameter("friendlyName"),
                        CommandInvokedFromSubscribe = Parameter("commandInvokedFromSubscribe") == "true"
                    }));
                    break;
                case "modifyUserRole":
                    RemoteModifyUserRoleEvent?.Invoke(this, command.Fill(new RemoteModifyUserRoleEventArgs { UserPrincipalId = Parameter("userPrincipalId"), NewRole = Parameter("newRole") }));
                    break;
                case "disconnectDevice":
                    RemoteDisconnectDeviceEvent?.Invoke(this, command.Fill(new RemoteDisconnectDeviceEventArgs()));
                    break;
                default:
                    RemoteCommandEvent?.Invoke(this, command.Fill(new IotRemoteCommandEventArgs()));
                    break;
            }
        }
    }
}
