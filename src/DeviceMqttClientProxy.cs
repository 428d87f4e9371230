/*
 * Wraps an IDeviceMqttClient and forwards each cloud call to it, usually after throwing if the
 * cloud connection manager does not allow connecting. Device renames also throw when the almanac
 * state manager reports the feature is off. Remote events from the inner client are re-raised from
 * this proxy after the same cloud check, but only when the client is hooked up at construction.
 * Connect and DisconnectClient act only on a DeviceMqttClient: connecting can start a five-minute
 * self-ping timer and raises ConnectionStatusChanged with true, and disconnecting stops the timer
 * and raises it with false. ResetDevice clears the device id, so IsRegistered turns false, and
 * Dispose unhooks the handlers and raises Disposed once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Timers;
using Brimerel.Agent.Service.Contracts;
using Brimerel.Sysadex.Device.Sdk.Client;
using Brimerel.Sysadex.Device.Sdk.Model;
using Timer = System.Timers.Timer;

namespace Brimerel.Agent.DeviceConnect
{
    internal sealed class DeviceMqttClientProxy : IDeviceMqttClient, IDisposable
    {
        /// <summary>
        /// Text of the plain Exception thrown by the two checks; callers can tell the two failures
        /// apart only by this message.
        /// </summary>
        private const string CloudDisconnectedMessage = "Cloud disconnected";
        private const string AlmanacDisabledMessage = "Almanac Disabled";

        /// <summary>
        /// Every call is delegated to this client. Dispose disconnects it and removes the handlers
        /// but never calls Dispose on it.
        /// </summary>
        private readonly IDeviceMqttClient _client;
        private readonly ICloudConnectionManager _cloudConnectionManager;
        private readonly IAgentServiceStateManager _agentServiceStateManager;
        private readonly IAlmanacStateManager _almanacStateManager;
        /// <summary>
        /// Stays null until a self-pinging Connect on a DeviceMqttClient, which is why every use
        /// goes through the null-conditional operator.
        /// </summary>
        private Timer _pingTimer;
        private bool _selfPing;
        /// <summary>
        /// Null or empty means unregistered. It is read at construction to decide on event
        /// subscriptions, and ResetDevice sets it back to null.
        /// </summary>
        private string _deviceId;

        public DeviceMqttClientProxy(
            IDeviceMqttClient client,
            string deviceId,
            bool selfPing,
            ICloudConnectionManager cloudConnectionManager,
            IAgentServiceStateManager agentServiceStateManager,
            IAlmanacStateManager almanacStateManager)
        {
            _client = client;
            _deviceId = deviceId;
            _selfPing = selfPing;
            _cloudConnectionManager = cloudConnectionManager;
            _agentServiceStateManager = agentServiceStateManager;
            _almanacStateManager = almanacStateManager;

            // IsRegistered already excludes a PseudoClient, so this comes down to a non-empty
            // device id at construction. A proxy built without one never forwards remote events or
            // IotError, even after a later registration.
            if (!IsPseudo && IsRegistered)
            {
                _client.RemoteCommandEvent += RemoteCommandEventHandler;
                _client.RemoteUnlinkUserEvent += RemoteUnlinkUserEventHandler;
                _client.RemoteRenameDeviceEvent += RemoteRenameDeviceEventHandler;
                _client.RemoteDisconnectDeviceEvent += RemoteDisconnectDeviceEventHandler;
                _client.RemoteLinkUserEvent += RemoteLinkUserEventHandler;
                _client.RemoteModifyUserRoleEvent += RemoteModifyUserRoleEventHandler;
                _client.IotError += IotErrorHandler;
            }
        }

        public bool IsConnected => _client.IsConnected;
        private bool IsBusy => _agentServiceStateManager.GetIsBusyStatus();

        public bool IsDisposed { get; private set; }

        public bool IsPseudo => _client is PseudoClient;

        /// <summary>
        /// For example, a real client with device id "" gives false, and so does a PseudoClient
        /// with any id.
        /// </summary>
        public bool IsRegistered => !string.IsNullOrEmpty(_deviceId) && !IsPseudo;

        /// <summary>
        /// Unlike most calls here, this one and ClearCommand skip the cloud check and always reach
        /// the inner client.
        /// </summary>
        public Task<IotMessageResponse<NullResponse>> AcknowledgeRemoteCommand(RemoteCommandAck commandAck,
                                                                               string commandExecutionId)
        {
            return _client.AcknowledgeRemoteCommand(commandAck, commandExecutionId);
        }

        public Task<IotMessageResponse<object>> ClearCommand()
        {
            return _client.ClearCommand();
        }

        [SuppressMessage("Microsoft.Design", "CA1031",
                         Justification = "Connect to Device Connect should not fail the agent if cloud isn't available yet")]
        [ExcludeFromCodeCoverage]
        public void Connect()
        {
            // The inner client is always asked to connect. The timer and status event below apply
            // only when it is a DeviceMqttClient.
            _client.Connect();
            if (_client is DeviceMqttClient)
            {
                if (_selfPing)
                {
                    // A new connect replaces the previous timer, so only one timer pings.
                    _pingTimer?.Dispose();
                    // 5 × 60 × 1000 = 300000 ms. System.Timers.Timer repeats by default, so Ping
                    // runs every five minutes on a thread-pool thread until stopped or disposed.
                    _pingTimer = new Timer(5 * 60 * 1000); // 5 minutes in milliseconds
                    _pingTimer.Elapsed += PingTimerElapsed;
                    _pingTimer.Enabled = true;
                    _pingTimer.Start();
                }

                // Subscribers hear true only if the inner client reports a connection once Connect
                // returns; a failed connect raises nothing.
                if (_client.IsConnected)
                {
                    //send data from queue sender only when connection was successful
                    ConnectionStatusChanged?.Invoke(this, true);
                }
            }
        }

        /// <summary>
        /// CreateFolder is another call that skips the cloud check.
        /// </summary>
        public Task<IotMessageResponse<CreateFolderResponse>> CreateFolder(string principalId,
                                                                           CreateFolderRequest createFolderRequest)
        {
            return _client.CreateFolder(principalId, createFolderRequest);
        }

        public void DisconnectClient()
        {
            // For any other client type this does nothing: the inner client is not disconnected
            // and no event is raised.
            if (_client is DeviceMqttClient)
            {
                // The timer is only stopped here, not disposed. A later Connect disposes it and
                // builds a new one.
                _pingTimer?.Stop();
                _client.DisconnectClient();
                if (!_client.IsConnected)
                {
                    ConnectionStatusChanged?.Invoke(this, false);
                }
            }
        }

        public Task<IotMessageResponse<List<AssetResponse>>> GetAssetsByFolderAssetId(string principalId,
                                                                                      string folderAssetId,
                                                                                      AssetRequestPaged assetRequestPaged)
        {
            // The check runs synchronously before any task is created, so a disallowed cloud
            // surfaces as an exception at the call site rather than as a faulted task.
            CheckIfCloudIsConnected();
            return _client.GetAssetsByFolderAssetId(principalId, folderAssetId, assetRequestPaged);
        }

        public Task<IotMessageResponse<List<AssetResponse>>> GetAssetsV2(string principalId)
        {
            CheckIfCloudIsConnected();
            return _client.GetAssetsV2(principalId);
        }

        public Task<IotMessageResponse<LatestFirmwareInfoResponse>> GetLatestFirmwareInfo()
        {
            CheckIfCloudIsConnected();
            return _client.GetLatestFirmwareInfo();
        }

        public Task<IotMessageResponse<SecureDownloadUrlResponse>> GetSecureDownloadUrl(string principalId,
                                                                                        string fileAssetId)
        {
            CheckIfCloudIsConnected();
            return _client.GetSecureDownloadUrl(principalId, fileAssetId);
        }

        public Task<IotMessageResponse<SecureDownloadUrlResponse>> GetSecureUploadUrl(string principalId,
                                                                                  FileUploadRequest fileUploadRequest)
        {
            CheckIfCloudIsConnected();
            return _client.GetSecureUploadUrl(principalId, fileUploadRequest);
        }

        public Task<IotMessageResponse<ShadowResponse>> GetShadow()
        {
            CheckIfCloudIsConnected();
            return _client.GetShadow();
        }

        public Task<IotMessageResponse<UserStorageQuotaInfoResponse>> GetUserStorageQuota(string principalId)
        {
            CheckIfCloudIsConnected();
            return _client.GetUserStorageQuota(principalId);
        }

        public Task<IotMessageResponse<LinkCodeResponse>> GenerateQrLinkCode()
        {
            CheckIfCloudIsConnected();
            return _client.GenerateQrLinkCode();
        }

        public Task<IotMessageResponse<NullResponse>> SubscribeToLinkUserResponse(IotMessageResponse<LinkCodeResponse> linkCodeResponse)
        {
            CheckIfCloudIsConnected();
            return _client.SubscribeToLinkUserResponse(linkCodeResponse);
        }

        public Task<IotMessageResponse<LinkUserResponse>> LinkUser(
            LinkUserRequestSM linkUserRequest)
        {
            CheckIfCloudIsConnected();
            return _client.LinkUser(linkUserRequest);
        }

        public Task<IotMessageResponse<LinkUserResponse>> LinkUserAndSaveCert(LinkUserRequestSM addLinkedUser)
        {
            CheckIfCloudIsConnected();
            return _client.LinkUserAndSaveCert(addLinkedUser);
        }

        public Task<IotMessageResponse<NullResponse>> Ping()
        {
            CheckIfCloudIsConnected();
            return _client.Ping();
        }

        public Task<IotMessageResponse<RenameDeviceResponse>> RenameDevice(RenameDeviceRequestSM renameDeviceRequest)
        {
            CheckIfCloudIsConnected();
            // The cloud check comes first, so when both conditions fail the caller sees the
            // cloud-disconnected message.
            CheckIfAlmanacIsEnabled();
            return _client.RenameDevice(renameDeviceRequest);
        }

        public Task<IotMessageResponse<ModifyUserRoleResponse>> ModifyUserRole(ModifyUserRoleSM modifyUserRoleRequest)
        {
            CheckIfCloudIsConnected();
            return _client.ModifyUserRole(modifyUserRoleRequest);
        }

        public async Task<IotMessageResponse<ResetInstrumentResponse>> ResetDevice(string adminPrincipalId)
        {
            // Because this method is async, a failed check here faults the returned task instead
            // of throwing at the call site.
            CheckIfCloudIsConnected();
            var result = await _client.ResetDevice(adminPrincipalId);
            // Cleared only when the awaited call completes without throwing, including when the
            // response carries a failure status. Event subscriptions made at construction stay in
            // place.
            _deviceId = null;
            return result;
        }

        public Task<IotMessageResponse<NullResponse>> SendEventData(EventData eventData)
        {
            CheckIfCloudIsConnected();
            return _client.SendEventData(eventData);
        }

        public Task<IotMessageResponse<NullResponse>> SendTelemetryData(List<Dictionary<string, object>> telemetryRecords)
        {
            CheckIfCloudIsConnected();
            return _client.SendTelemetryData(telemetryRecords);
        }

        public Task<IotMessageResponse<NullResponse>> SendToMetricManager(MetricManagerItem item)
        {
            CheckIfCloudIsConnected();
            return _client.SendToMetricManager(item);
        }

        public bool SubscribeToOfflineComands()
        {
            CheckIfCloudIsConnected();
            return _client.SubscribeToOfflineComands();
        }

        public bool SubscribeToShadowUpdates()
        {
            CheckIfCloudIsConnected();
            return _client.SubscribeToShadowUpdates();
        }

        public Task<IotMessageResponse<NullResponse>> UnlinkUser(string principalId)
        {
            CheckIfCloudIsConnected();
            return _client.UnlinkUser(principalId);
        }

        public Task<IotMessageResponse<IotMessageAcknowledge>> UpdateDeviceName(string principalId, string deviceName)
        {
            CheckIfCloudIsConnected();
            return _client.UpdateDeviceName(principalId, deviceName);
        }

        public Task<IotMessageResponse<NullResponse>> UpdateDevicePin(string principalId,
                                                                      UpdateDevicePin updateDevicePin)
        {
            CheckIfCloudIsConnected();
            return _client.UpdateDevicePin(principalId, updateDevicePin);
        }

        public Task<IotMessageResponse<NullResponse>> UpdateDeviceStatus(UpdateDeviceStatusRequest status)
        {
            CheckIfCloudIsConnected();
            return _client.UpdateDeviceStatus(status);
        }

        public Task<IotMessageResponse<NullResponse>> UpdateDeviceStatusV2(UpdateDeviceStatusRequestV2 status)
        {
            CheckIfCloudIsConnected();
            return _client.UpdateDeviceStatusV2(status);
        }

        public Task<IotMessageResponse<NullResponse>> UpdateMetadata(UpdateMetadataRequest updateMetadataRequest)
        {
            CheckIfCloudIsConnected();
            return _client.UpdateMetadata(updateMetadataRequest);
        }

        /// <summary>
        /// This depends on the connection manager's permission, not on the inner client's
        /// IsConnected, so calls can pass while the client is actually offline.
        /// </summary>
        public void CheckIfCloudIsConnected()
        {
            if (!_cloudConnectionManager.IsConnectAllowed)
                throw new Exception(CloudDisconnectedMessage);
        }

        /// <summary>
        /// Checked only by RenameDevice.
        /// </summary>
        public void CheckIfAlmanacIsEnabled()
        {
            if (!_almanacStateManager.IsAlmanacEnabled)
                throw new Exception(AlmanacDisabledMessage);
        }

        public void Dispose()
        {
            // The finalizer is suppressed because the managed cleanup has already run.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public event EventHandler Disposed;
        public event EventHandler<IotRemoteCommandEventArgs> RemoteCommandEvent;
        public event EventHandler<RemoteUnlinkUserEventArgs> RemoteUnlinkUserEvent;
        public event EventHandler<RemoteRenameDeviceEventArgs> RemoteRenameDeviceEvent;
        public event EventHandler<RemoteDisconnectDeviceEventArgs> RemoteDisconnectDeviceEvent;
        public event EventHandler<RemoteLinkUserEventArgs> RemoteLinkUserEvent;
        public event EventHandler<RemoteModifyUserRoleEventArgs> RemoteModifyUserRoleEvent;
        public event EventHandler<Exception> IotError;
        /// <summary>
        /// Raised only from Connect and DisconnectClient, always with this proxy as sender.
        /// </summary>
        public event EventHandler<bool> ConnectionStatusChanged;

        [ExcludeFromCodeCoverage]
        private void PingTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Ping repeats this check. The task Ping returns is not awaited, so its response and
            // any failure inside it go unobserved here.
            CheckIfCloudIsConnected();
            Ping();
        }

        [ExcludeFromCodeCoverage]
        private void IotErrorHandler(object sender, Exception e)
        {
            // Errors are forwarded without the cloud check, so subscribers receive them even while
            // the cloud is disallowed.
            IotError?.Invoke(sender, e);
        }

        [ExcludeFromCodeCoverage]
        private void RemoteModifyUserRoleEventHandler(object sender, RemoteModifyUserRoleEventArgs e)
        {
            // If the check throws, the event is not re-raised and the exception goes back into the
            // inner client's event-raising code. The same holds for each remote handler below.
            CheckIfCloudIsConnected();
            RemoteModifyUserRoleEvent?.Invoke(sender, e);
        }

        [ExcludeFromCodeCoverage]
        private void RemoteLinkUserEventHandler(object sender, RemoteLinkUserEventArgs e)
        {
            CheckIfCloudIsConnected();
            RemoteLinkUserEvent?.Invoke(sender, e);
        }

        [ExcludeFromCodeCoverage]
        private void RemoteDisconnectDeviceEventHandler(object sender, RemoteDisconnectDeviceEventArgs e)
        {
            CheckIfCloudIsConnected();
            RemoteDisconnectDeviceEvent?.Invoke(sender, e);
        }

        [ExcludeFromCodeCoverage]
        private void RemoteRenameDeviceEventHandler(object sender, RemoteRenameDeviceEventArgs e)
        {
            CheckIfCloudIsConnected();
            RemoteRenameDeviceEvent?.Invoke(sender, e);
        }

        [ExcludeFromCodeCoverage]
        private void RemoteUnlinkUserEventHandler(object sender, RemoteUnlinkUserEventArgs e)
        {
            CheckIfCloudIsConnected();
            RemoteUnlinkUserEvent?.Invoke(sender, e);
        }

        [ExcludeFromCodeCoverage]
        private void RemoteCommandEventHandler(object sender, IotRemoteCommandEventArgs e)
        {
            // Re-raised with the inner client as sender, not this proxy.
            CheckIfCloudIsConnected();
            RemoteCommandEvent?.Invoke(sender, e);
        }

        private void Dispose(bool disposing)
        {
            // Makes Dispose safe to repeat; only the first call does the cleanup and raises
            // Disposed.
            if (IsDisposed)
            {
                return;
            }

            if (disposing)
            {
                // dispose managed state (managed objects).
                _pingTimer?.Dispose();
                // May raise ConnectionStatusChanged with false before Disposed fires, because it
                // runs before the handlers are removed.
                DisconnectClient();
                _client.RemoteCommandEvent -= RemoteCommandEventHandler;
                _client.RemoteUnlinkUserEvent -= RemoteUnlinkUserEventHandler;
                _client.RemoteRenameDeviceEvent -= RemoteRenameDeviceEventHandler;
                _client.RemoteDisconnectDeviceEvent -= RemoteDisconnectDeviceEventHandler;
                _client.RemoteLinkUserEvent -= RemoteLinkUserEventHandler;
                _client.RemoteModifyUserRoleEvent -= RemoteModifyUserRoleEventHandler;
                _client.IotError -= IotErrorHandler;

                // Raised last, after the inner client's handlers are removed, so no forwarded
                // events follow it.
                Disposed?.Invoke(this, EventArgs.Empty);
            }

            // Set on the finalizer path too, which touches neither the client nor the timer.
            IsDisposed = true;
        }

        ~DeviceMqttClientProxy()
        {
            // Do not change this code.  Put cleanup code in Dispose(bool disposing) above.
            Dispose(false);
        }
    }
}
