// Stand-in for the maker's cloud (SYSADEX), a server that commands devices: one in-process
// instance that keeps its state per device and computes every answer from the request and that
// state. The SDK stand-ins (DeviceMqttClient, DeviceInitializeClient) talk to it; tests and runs
// send remote commands through it and read each device's state from it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Brimerel.ICSCommon.ApiClient;
using Brimerel.Sysadex.Device.Sdk.Client;
using Brimerel.Sysadex.Device.Sdk.Model;
using Newtonsoft.Json;

namespace Brimerel.Sysadex.Cloud
{
    /// <summary>
    /// A command that the cloud sends to a device.
    /// </summary>
    public sealed class RemoteCommand
    {
        public RemoteCommand(string key, string executorPrincipalId, IDictionary<string, string> parameters)
        {
            Key = key;
            ExecutorPrincipalId = executorPrincipalId;
            Parameters = new Dictionary<string, string>(parameters ?? new Dictionary<string, string>());
        }

        public string Key { get; }
        public string ExecutorPrincipalId { get; }
        public Dictionary<string, string> Parameters { get; }

        internal T Fill<T>(T args) where T : IotRemoteCommandEventArgs
        {
            args.Key = Key;
            args.ExexcutorPrincipalId = ExecutorPrincipalId;
            args.Parameters = new Dictionary<string, string>(Parameters);
            return args;
        }
    }

    /// <summary>
    /// What the cloud holds for one registered device.
    /// </summary>
    public sealed class CloudDevice
    {
        internal CloudDevice(string baseUrl, string serial)
        {
            BaseUrl = baseUrl;
            Serial = serial;
        }

        public string BaseUrl { get; }
        public string Serial { get; }
        public string Name { get; internal set; }

        /// <summary>Linked principals and their roles.</summary>
        public Dictionary<string, string> Links { get; } = new Dictionary<string, string>();

        public Dictionary<string, object> LastStatus { get; internal set; }

        internal List<DeviceMqttClient> Clients { get; } = new List<DeviceMqttClient>();
        internal Queue<RemoteCommand> OfflineCommands { get; } = new Queue<RemoteCommand>();
        internal HashSet<string> LinkCodes { get; } = new HashSet<string>();
    }

    public sealed class SysadexCloud
    {
        public static SysadexCloud Instance { get; } = new SysadexCloud();

        private readonly object _gate = new object();
        private readonly Dictionary<string, CloudDevice> _devices = new Dictionary<string, CloudDevice>();
        private readonly Dictionary<string, string> _principalIds = new Dictionary<string, string>();

        /// <summary>
        /// The device registered under this id, or null.
        /// </summary>
        public CloudDevice GetDevice(string deviceId)
        {
            lock (_gate)
            {
                return deviceId != null && _devices.TryGetValue(deviceId, out var device) ? device : null;
            }
        }

        /// <summary>
        /// Sends a command to the device: each connected client of it raises the matching event;
        /// with none connected the command waits until the device subscribes to offline commands.
        /// </summary>
        public void SendCommand(string deviceId, string key, string executorPrincipalId, IDictionary<string, string> parameters = null)
        {
            var command = new RemoteCommand(key, executorPrincipalId, parameters);
            DeviceMqttClient[] clients;
            lock (_gate)
            {
                var device = GetDevice(deviceId) ?? throw new ArgumentException($"Device {deviceId} is not registered");
                clients = device.Clients.ToArray();
                if (clients.Length == 0)
                {
                    device.OfflineCommands.Enqueue(command);
                }
            }
            foreach (var client in clients)
            {
                client.Deliver(command);
            }
        }

        /// <summary>
        /// Registration: (success, reason phrase, JSON body) as the registration endpoint answers.
        /// </summary>
        public (bool isSuccess, string reasonPhrase, string body) Register(string baseUrl, BearerTokenAuthCert cert, InitializeDeviceRequest request)
        {
            if (!IsGenuine(cert))
            {
                return (false, "Unauthorized", JsonConvert.SerializeObject(new { message = "Registration certificate not accepted" }));
            }
            if (string.IsNullOrWhiteSpace(request?.serialNumber))
            {
                return (false, "Bad Request", JsonConvert.SerializeObject(new { message = "serialNumber is required" }));
            }

            var deviceId = Guid.NewGuid().ToString();
            using var key = RSA.Create(2048);
            var certificateRequest = new CertificateRequest($"CN={deviceId}", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            using var certificate = certificateRequest.CreateSelfSigned(DateTimeOffset.UtcNow, DateTimeOffset.UtcNow.AddYears(1));
            var response = new InitializeDeviceResponse
            {
                deviceId = deviceId,
                certificate = certificate.ExportCertificatePem(),
                privateKey = key.ExportRSAPrivateKeyPem(),
                publicKey = key.ExportSubjectPublicKeyInfoPem(),
                endpointAddress = $"{baseUrl}/devices/{deviceId}"
            };
            lock (_gate)
            {
                _devices[deviceId] = new CloudDevice(baseUrl, request.serialNumber);
            }
            return (true, "OK", JsonConvert.SerializeObject(response));
        }

        internal void Connect(DeviceMqttClient client)
        {
            lock (_gate)
            {
                var device = GetDevice(client.DeviceId) ?? throw new InvalidOperationException($"Device {client.DeviceId} is not registered");
                device.Clients.Add(client);
            }
        }

        internal void Disconnect(DeviceMqttClient client)
        {
            lock (_gate)
            {
                GetDevice(client.DeviceId)?.Clients.Remove(client);
            }
        }

        internal void DeliverOfflineCommands(DeviceMqttClient client)
        {
            var commands = new List<RemoteCommand>();
            lock (_gate)
            {
                var queue = GetDevice(client.DeviceId)?.OfflineCommands;
                while (queue?.Count > 0)
                {
                    commands.Add(queue.Dequeue());
                }
            }
            commands.ForEach(client.Deliver);
        }

        /// <summary>
        /// Answers one request of a device: the answer object, or an IotErrorMessage.
        /// </summary>
        internal object Answer(string deviceId, string action, object request)
        {
            lock (_gate)
            {
                var device = GetDevice(deviceId);
                if (device == null)
                {
                    return Error("DEVICE_NOT_FOUND", $"Device {deviceId} is not registered");
                }
                switch (action)
                {
                    case "ping":
                        return new NullResponse();
                    case "generateQrLinkCode":
                        var code = RandomNumberGenerator.GetHexString(8);
                        device.LinkCodes.Add(code);
                        return new LinkCodeResponse { linkCode = code, qrCodeImageLink = $"{device.BaseUrl}/link/qr?code={code}" };
                    case "subscribeToLinkUserResponse":
                        var linkCode = (request as IotMessageResponse<LinkCodeResponse>)?.Entity?.linkCode;
                        return linkCode != null && device.LinkCodes.Contains(linkCode)
                            ? new NullResponse()
                            : Error("LINKCODE_NOT_FOUND", $"Link code {linkCode} was not issued to this device");
                    case "linkUserAndSaveCert":
                        return LinkUser(device, (LinkUserRequestSM)request);
                    case "unlinkUser":
                        return device.Links.Remove((string)request)
                            ? new NullResponse()
                            : Error("USER_NOT_LINKED", $"Principal {request} is not linked to this device");
                    case "modifyUserRole":
                        return ModifyUserRole(device, (ModifyUserRoleSM)request);
                    case "renameDevice":
                        var rename = (RenameDeviceRequestSM)request;
                        if (string.IsNullOrWhiteSpace(rename.newName))
                        {
                            return Error("INVALID_DEVICE_NAME", "The device name must not be blank");
                        }
                        device.Name = rename.newName;
                        return new RenameDeviceResponse { Status = "RENAMED" };
                    case "resetDevice":
                        if (!device.Links.TryGetValue((string)request ?? "", out var role) || role != "Admin")
                        {
                            return Error("NOT_AUTHORIZED", $"Principal {request} is not an Admin of this device");
                        }
                        _devices.Remove(deviceId);
                        return new ResetInstrumentResponse { Status = "RESET" };
                    case "updateDeviceStatusV2":
                        device.LastStatus = new Dictionary<string, object>(((UpdateDeviceStatusRequestV2)request).status);
                        return new NullResponse();
                    default:
                        return Error("NOT_SERVED", $"The cloud stand-in does not serve {action}");
                }
            }
        }

        private object LinkUser(CloudDevice device, LinkUserRequestSM request)
        {
            if (string.IsNullOrWhiteSpace(request.username) || string.IsNullOrWhiteSpace(request.password))
            {
                return Error("INVALID_CREDENTIALS", "Invalid user name or password");
            }
            if (!_principalIds.TryGetValue(request.username, out var principalId))
            {
                principalId = Guid.NewGuid().ToString();
                _principalIds[request.username] = principalId;
            }
            if (device.Links.ContainsKey(principalId))
            {
                return Error("USER_ALREADY_LINKED", $"User {request.username} is already linked to this device");
            }
            device.Links[principalId] = device.Links.Count == 0 ? "Admin" : "User";
            return new LinkUserResponse { principalId = principalId };
        }

        private static object ModifyUserRole(CloudDevice device, ModifyUserRoleSM request)
        {
            if (request.NewRole != "Admin" && request.NewRole != "User")
            {
                return Error("INVALID_ROLE", $"Role {request.NewRole} is neither Admin nor User");
            }
            if (request.AffectedPrincipalId == null || !device.Links.ContainsKey(request.AffectedPrincipalId))
            {
                return Error("USER_NOT_LINKED", $"Principal {request.AffectedPrincipalId} is not linked to this device");
            }
            device.Links[request.AffectedPrincipalId] = request.NewRole;
            return new ModifyUserRoleResponse { Role = request.NewRole };
        }

        private static bool IsGenuine(BearerTokenAuthCert cert)
        {
            try
            {
                var hash = SHA256.HashData(Convert.FromBase64String(cert.Pem));
                return Convert.ToHexStringLower(hash) == cert.Sha;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static IotErrorMessage Error(string code, string message) =>
            new IotErrorMessage { errorCode = code, errorMessage = message };
    }
}
