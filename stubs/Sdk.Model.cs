// Stand-in for the maker's device SDK models (Brimerel.Sysadex.Device.Sdk.Model): the requests and
// answers that the device exchanges with the cloud, the error an answer carries and the
// exceptions that the client raises through IotError.
using System;
using System.Collections.Generic;

namespace Brimerel.Sysadex.Device.Sdk.Model
{
    public enum IotMsgStatus
    {
        success,
        FAIL
    }

    public enum IotMsgDeviceType
    {
        LsmsMassSpec
    }

    /// <summary>
    /// The cloud's answer to one request: on success Entity and Body (the answer's JSON text), on
    /// an error answer ErrorMessage, with Body holding the error's JSON text.
    /// </summary>
    public class IotMessageResponse<T>
    {
        public IotMsgStatus Status { get; set; }
        public T Entity { get; set; }
        public string Body { get; set; }
        public IotErrorMessage ErrorMessage { get; set; }
    }

    public class IotErrorMessage
    {
        public string errorCode { get; set; }
        public string errorMessage { get; set; }
    }

    /// <summary>
    /// Raised through IotError when the cloud answers a request with an error.
    /// </summary>
    public class IotCommandException : Exception
    {
        public IotCommandException(IotErrorMessage errorMessage)
            : base(errorMessage?.errorMessage ?? "The command failed")
        {
            ErrorMessage = errorMessage;
        }

        public IotErrorMessage ErrorMessage { get; }
    }

    /// <summary>
    /// Raised through IotError when a remote command cannot be handled.
    /// </summary>
    public class IotRemoteCommandException : Exception
    {
        public IotRemoteCommandException(string message) : base(message)
        {
        }
    }

    public class InitializeDeviceRequest
    {
        public string type { get; set; }
        public string model { get; set; }
        public string serialNumber { get; set; }
    }

    public class InitializeDeviceResponse
    {
        public string deviceId { get; set; }
        public string certificate { get; set; }
        public string privateKey { get; set; }
        public string publicKey { get; set; }
        public string endpointAddress { get; set; }
    }

    public class LinkCodeResponse
    {
        public string linkCode { get; set; }
        public string qrCodeImageLink { get; set; }
    }

    public class LinkUserRequestSM
    {
        public string username { get; set; }
        public string password { get; set; }
        public string deviceName { get; set; }
    }

    public class LinkUserResponse
    {
        public string principalId { get; set; }
    }

    public class ModifyUserRoleSM
    {
        public string NewRole { get; set; }
        public string AffectedPrincipalId { get; set; }
        public string RequestId { get; set; }
        public string RequestedPrincipalId { get; set; }
    }

    public class ModifyUserRoleResponse
    {
        public string Role { get; set; }
    }

    public class RenameDeviceRequestSM
    {
        public string principalId { get; set; }
        public string newName { get; set; }
    }

    public class RenameDeviceResponse
    {
        public string Status { get; set; }
    }

    public class ResetInstrumentResponse
    {
        public string Status { get; set; }
    }

    public class UpdateDeviceStatusRequestV2
    {
        public Dictionary<string, object> status { get; set; }
    }

    // The requests and answers below travel through the client, but no job of the module makes
    // them: the cloud stand-in refuses them, so they carry no fields.
    public class NullResponse { }
    public class RemoteCommandAck { }
    public class CreateFolderRequest { }
    public class CreateFolderResponse { }
    public class AssetResponse { }
    public class AssetRequestPaged { }
    public class LatestFirmwareInfoResponse { }
    public class SecureDownloadUrlResponse { }
    public class FileUploadRequest { }
    public class ShadowResponse { }
    public class UserStorageQuotaInfoResponse { }
    public class EventData { }
    public class MetricManagerItem { }
    public class IotMessageAcknowledge { }
    public class UpdateDevicePin { }
    public class UpdateDeviceStatusRequest { }
    public class UpdateMetadataRequest { }
}
