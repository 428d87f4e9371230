/*
 * Registers this instrument with the cloud device service, and resets or renames it there.
 * InitializeInstrument sends the serial number with a certificate chosen for the environment to
 * the initialize client. On success it renews the client provider with the issued device id and
 * pings through it. Only then does it return the certificate, keys and endpoint. Reset and rename
 * call the provider's current client and return a status/remarks pair. Non-null remarks mean
 * failure, and a successful reset also renews the provider.
 */
using System;
using Brimerel.Agent.Service.Contracts;
using Brimerel.Agent.Service.Contracts.DeviceConnect;
using Brimerel.Agent.Service.Contracts.Models;
using Brimerel.Sysadex.Device.Sdk.Initialize;
using Brimerel.Sysadex.Device.Sdk.Model;

namespace Brimerel.Agent.DeviceConnect
{
    internal class RegisterInstrumentManagerDc : IRegisterInstrumentManagerInternal
    {
        /// <summary>
        /// Sent as the model in every initialize request, next to the type string.
        /// </summary>
        private const string MassSpecModel = "Mass Spectrometer";

        private readonly IDeviceConnectClientProvider _deviceConnectClientProvider;
        private readonly IGwClientFactory _gwClientFactory;
        private readonly IProgressNotifier _progressNotifier;
        private readonly IGlobalSystemInfo _systemInfo;
        private readonly ILinkUserManagerInternal _linkUserManagerInternal;

        public RegisterInstrumentManagerDc(IDeviceConnectClientProvider deviceConnectClientProvider, IGwClientFactory gwClientFactory, IProgressNotifier progressNotifier,
            IGlobalSystemInfo systemInfo, ILinkUserManagerInternal linkUserManagerInternal)
        {
            _deviceConnectClientProvider = deviceConnectClientProvider;
            _gwClientFactory = gwClientFactory;
            _progressNotifier = progressNotifier;
            _systemInfo = systemInfo;
            _linkUserManagerInternal = linkUserManagerInternal;
        }

        /// <summary>
        /// Throws an Exception carrying the error text when registration or the follow-up ping
        /// fails, rather than returning a partial result.
        /// </summary>
        public InitializeInstrumentData InitializeInstrument(string serialNumber)
        {
            return InitializeWithSysadexDeviceSdk(serialNumber);
        }

        public (string status, string errorRemarks) ResetInstrumentToCloud(string userPrincipalId)
        {
            return UnRegisterWithDeviceConnectIot(userPrincipalId);
        }

        public (string status, string errorRemarks) RenameDeviceToCloud(string newName, string principalId)
        {
            return RenameDeviceWithDeviceConnectIot(newName, principalId);
        }

        private InitializeInstrumentData InitializeWithSysadexDeviceSdk(string serialNumber)
        {
            var (initializeDeviceResponse, initializeDeviceError) = InitializeWithDeviceConnectIot(serialNumber);
            if (initializeDeviceError != null)
            {
                throw new Exception(initializeDeviceError);
            }

            // Copies the certificate, key pair, device id and endpoint from the registration
            // response field by field.
            return new InitializeInstrumentData
            {
                Certificate = initializeDeviceResponse.certificate,
                DeviceId = initializeDeviceResponse.deviceId,
                PrivateKey = initializeDeviceResponse.privateKey,
                PublicKey = initializeDeviceResponse.publicKey,
                EndpointAddress = initializeDeviceResponse.endpointAddress
            };
        }

        private (string status, string errorRemarks) RenameDeviceWithDeviceConnectIot(string newName, string principalId)
        {
            var requestData = new RenameDeviceRequestSM
            {
                principalId = principalId,
                newName = newName
            };

            var response = _deviceConnectClientProvider.Client.RenameDevice(requestData);

            // A missing result or error message counts as success here, and so does a
            // whitespace-only message, whereas the reset path fails on any non-null ErrorMessage.
            if (!string.IsNullOrWhiteSpace(response.Result?.ErrorMessage?.errorMessage))
            {
                return (null, $"Reason : Rename Device Error : {response.Result.ErrorMessage.errorMessage}");
            }

            // A response with no error and no result or entity, as a pseudo client gives, yields a
            // null status.
            return (response.Result?.Entity?.Status, null);
        }

        private (string status, string errorRemarks) UnRegisterWithDeviceConnectIot(string userPrincipalId)
        {

            var response = _deviceConnectClientProvider.Client.ResetDevice(userPrincipalId);
            System.Threading.Thread.Sleep(200);

            // Unlike rename, a missing response or result is a failure here, and a non-null
            // ErrorMessage fails even when its text is empty.
            if (response == null || response.Result == null)
            {
                return (null, "Reason : Unknown Reset Device Error");
            }

            if (response.Result?.ErrorMessage != null)
            {
                return (null, $"Reason : Reset Device Error : {response.Result.ErrorMessage.errorMessage}");
            }

            // The provider is renewed, without a device id, only after a successful reset; a
            // failed reset leaves the current client in place.
            _deviceConnectClientProvider.Renew();
            return (response.Result?.Entity?.Status, null);
        }

        private (InitializeDeviceResponse initializeDeviceResponse, string initializeDeviceError) InitializeWithDeviceConnectIot(string serialNumber)
        {
            // The type is the enum member's name as a string, not its numeric value.
            var initializeDeviceRequest = new InitializeDeviceRequest
            {
                type = nameof(IotMsgDeviceType.LsmsMassSpec),
                model = MassSpecModel,
                serialNumber = serialNumber
            };

            var initializeDevice = new DeviceInitializeClient(SysadexUrls.Instance.BaseUrl);
            // The registration certificate depends on the environment reported by the system info,
            // so the same serial number registers against whichever environment is configured.
            var certForSysadexEnvironment = SysadexDeviceCertificatesForRegistration.GetCertForSysadexEnvironment(_systemInfo.SysadexEnvironment);
            var initializeInstrumentResult = initializeDevice.InitializeInstrument(certForSysadexEnvironment, initializeDeviceRequest);

            if (!initializeInstrumentResult.IsSuccess)
            {
                return (null, $"Reason: {initializeInstrumentResult.ReasonPhrase},Body:{initializeInstrumentResult.BodyContent}");
            }

            // Renewing with the newly issued device id before pinging makes the ping go through a
            // client bound to that id.
            _deviceConnectClientProvider.Renew(deviceId: initializeInstrumentResult.Entity.deviceId);
            var pingResponse = _deviceConnectClientProvider.Client.Ping();

            // A failed ping returns no registration data even though the device is already
            // registered remotely; the caller gets only this message.
            if (pingResponse.Result.Status != IotMsgStatus.success)
            {
                return (null,
                    "Instrument Registered, ping was unsuccessful");
            }

            return (initializeInstrumentResult.Entity, null);
        }

        /// <summary>
        /// Returns the linked principal id and remarks from the user manager; on any exception the
        /// principal id is null and the remarks hold the inner exception's message when there is
        /// one, else the outer message.
        /// </summary>
        private (string principalId, string remarks) LinkAdminUser(string instName, string userName, string userPass)
        {
            try
            {

                return _linkUserManagerInternal.LinkUserCloud(userName, userPass, instName);
            }
            catch (Exception ex)
            {
                var remarks = ex.InnerException == null ? ex.Message : ex.InnerException.Message;
                return (null, remarks);
            }
        }
    }
}
