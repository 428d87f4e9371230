using System;
using System.Threading.Tasks;
using Brimerel.Agent.Service.Contracts;
using Brimerel.Sysadex.Device.Sdk.Model;

namespace Brimerel.Agent.DeviceConnect
{
    internal class LinkUserManagerDc : ILinkUserManagerInternal
    {
        private readonly IDeviceConnectClientProvider _deviceConnectClientProvider;
        public const string EventSourceRegister = "Link User";

        public LinkUserManagerDc(IDeviceConnectClientProvider deviceConnectClientProvider)
        {
            _deviceConnectClientProvider = deviceConnectClientProvider;
        }

        /// <summary>
        /// Gets user link and associated QR image link to link device from mobile To be used by CLI
        /// </summary>
        /// <returns></returns>
        public (string userLink, string imageUrl, string error) GetUserLinkAndQrImageLink()
        {
            IotMessageResponse<LinkCodeResponse> retUserCodes;
            try
            {
                // Blocks on the async call. A faulted task surfaces as an AggregateException,
                // whose inner message is what the catch returns.
                retUserCodes = _deviceConnectClientProvider.Client.GenerateQrLinkCode().Result;

                if (retUserCodes.Status == IotMsgStatus.FAIL)
                    return (null, null, retUserCodes.ErrorMessage.errorMessage);

                // Fire and forget. The subscription runs in the background so the CLI gets the
                // code at once, and any failure there is never observed.
                Task.Factory.StartNew(() =>
                {
                    Task.Run(() => _deviceConnectClientProvider.Client.SubscribeToLinkUserResponse(retUserCodes));
                });
                return (retUserCodes.Entity?.linkCode, retUserCodes.Entity?.qrCodeImageLink, null);
            }
            catch (Exception e)
            {
                // Unwraps one level so errors from .Result show the real cause rather than the
                // AggregateException text.
                var ret = e.InnerException == null ? e.Message : e.InnerException.Message;
                return (null, null, ret);
            }
        }

        /// <summary>
        /// Link User via UserName and Password to be used by Mobile App in case QR/Link Code fails/not preferred
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="deviceName"></param>
        /// <returns></returns>
        public (string principalId, string error) LinkUserCloud(string userName, string password, string deviceName)
        {
            try
            {
                var userLinkRequest = new LinkUserRequestSM
                {
                    username = userName,
                    password = password,
                    deviceName = deviceName
                };
                var retVal = _deviceConnectClientProvider.Client.LinkUserAndSaveCert(userLinkRequest).Result;
                // On success the error is normally null. On failure the principal id is null; both
                // may be null if the response has neither.
                return (retVal.Entity?.principalId, retVal.ErrorMessage?.errorMessage);
            }
            catch (Exception e)
            {
                var ret = e.InnerException == null ? e.Message : e.InnerException.Message;
                return (null, ret);
            }
        }

        /// <summary>
        /// Modified user role request to modify the role assigned to the selected user. Roles include Admin and User.
        /// To be used by Mobile App
        /// </summary>
        /// <param name="newRole"></param>
        /// <param name="principalId"></param>
        /// <param name="requestId"></param>
        /// <param name="requestedPrincipalId"></param>
        /// <returns></returns>
        public (string userRole, string error) ModifyUserRole(string newRole, string principalId,
            string requestId, string requestedPrincipalId)
        {
            try
            {
                var modifyUserRoleRequest = new ModifyUserRoleSM
                {
                    NewRole = newRole,
                    AffectedPrincipalId = principalId,
                    RequestId = requestId,
                    RequestedPrincipalId = requestedPrincipalId
                };

                var retVal = _deviceConnectClientProvider.Client.ModifyUserRole(modifyUserRoleRequest).Result;
                return (retVal.Entity?.Role, retVal.ErrorMessage?.errorMessage);
            }
            catch (Exception e)
            {
                var ret = e.InnerException == null ? e.Message : e.InnerException.Message;
                return (null, ret);
            }
        }

        /// <summary>
        /// Unlink or Remove user from device connect cloud. To be used by CLI
        /// </summary>
        /// <param name="principalId"></param>
        /// <returns></returns>
        public string UnlinkUserCloud(string principalId)
        {
            try
            {
                var retVal = _deviceConnectClientProvider.Client.UnlinkUser(principalId).Result;

                // A missing body is treated as an unlinking that did not finish, and the caller
                // gets a recovery instruction instead of null.
                if (retVal.Body == null)
                {
                    return
                        "Stop agent from Settings, wait for 5 minutes, launch Almanac Agent and restart agent service.";
                }
                // A null return here means the unlink succeeded.
                return retVal.ErrorMessage?.errorMessage;
            }
            catch (Exception e)
            {
                return e.InnerException == null ? e.Message : e.InnerException.Message;
            }
        }
    }
}
