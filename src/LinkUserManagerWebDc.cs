/*
 * Handles user link, unlink and role changes in two stages: a local step through the injected
 * ILinkUserManagerInternal, then a call through the gateway client factory. For GetCodes,
 * LinkUser, UnLinkUser and AgentModifyUserRole the local step runs first. If it reports an error,
 * the method returns a failed BaseResult carrying that error and never contacts the gateway. The
 * remaining methods, including the RemoteCommand variants, skip the local step and return the
 * gateway result directly.
 */
using Brimerel.Adapt.BaseModel;
using Brimerel.Agent.Service.Contracts;
using Brimerel.Agent.Service.Contracts.DeviceConnect;
using Brimerel.ICSCommon.Model.Inst;

namespace Brimerel.Agent.DeviceConnect
{
    internal class LinkUserManagerWebDc : ILinkUserManagerWebInternal
    {
        private readonly IGwClientFactory _gwClientFactory;
        /// <summary>
        /// Performs the local half of each operation; its error string decides whether the gateway
        /// is called at all.
        /// </summary>
        private readonly ILinkUserManagerInternal _manager;

        public LinkUserManagerWebDc(ILinkUserManagerInternal manager, IGwClientFactory gwClientFactory)
        {
            _manager = manager;
            _gwClientFactory = gwClientFactory;
        }

        /// <summary>
        /// Joins the two links from the manager with a comma, so a user link of "u" and a QR image
        /// link of "q" yield "u,q".
        /// </summary>
        public BaseResult<string> GetCodes()
        {
            var(userLink, qrImageLink, error) = _manager.GetUserLinkAndQrImageLink();

            // Only a null error counts as success here, so an empty error string still returns a
            // result carrying that error and no links.
            if (error is not null)
            {
                return new BaseResult<string>()
                {
                    Error = error
                };
            }

            return new BaseResult<string>()
            {
                Error = null,
                Result = $"{userLink},{qrImageLink}"
            };
        }

        public BaseResult<UserRegistrationResultSM> LinkUser(string userName, string password,string deviceName)
        {
            // Built before the local step but sent to the gateway only when that step reports no
            // error.
            var inputRequest = new UserRegistrationRequestSM()
            {
                Username = userName,
                Password = password
            };
            var (principalId, error) = _manager.LinkUserCloud(userName, password, deviceName);

            // Any non-null error, even an empty string, stops the call before the gateway is
            // reached.
            if (error != null)
            {
                return new BaseResult<UserRegistrationResultSM>()
                {
                    Error = error,
                    IsSuccess = false
                };
            }
            // The gateway request carries only user name and password; deviceName and the returned
            // principal id are used solely by the local step.
            return _gwClientFactory.LinkUser(inputRequest);
        }

        public BaseResult<UnlinkUserResult> UnLinkUser(UnlinkUserRequestSM data)
        {
            var error = _manager.UnlinkUserCloud(data.UserPrincipalIdToDeactivate);

            // Unlike LinkUser, a blank or whitespace-only error counts as success, and the gateway
            // call proceeds.
            if (!string.IsNullOrWhiteSpace(error))
            {
                return new BaseResult<UnlinkUserResult>()
                {
                    IsSuccess = false,
                    Error = error
                };
            }
            
            return _gwClientFactory.UnLinkUser(data);
        }

        public BaseResult<ICSCommon.Model.Gw.AgentModifyUserRoleResponse> AgentModifyUserRole(ICSCommon.Model.Gw.AgentModifyUserRoleRequest data)
        {
            // The local step gets the role, target principal, request id and requesting principal
            // from the same request object that is later passed to the gateway.
            var (response, error) = _manager.ModifyUserRole(data.Role, 
                data.UserPrincipalId, data.RequestId, data.RequestedPrincipalId);

            if (!string.IsNullOrWhiteSpace(error))
            {
                return new BaseResult<ICSCommon.Model.Gw.AgentModifyUserRoleResponse>()
                {
                    IsSuccess = false,
                    Error = error
                };
            }
            
            return _gwClientFactory.AgentModifyUserRole(data);
        }

        public BaseResult<SimpleUserDetails> GetMyDetails()
        {
            return _gwClientFactory.GetMyDetails();
        }

        /// <summary>
        /// Remote-command entry points skip the local manager entirely and pass the request
        /// straight to the gateway.
        /// </summary>
        public BaseResult<UnlinkUserResult> RemoteCommandUnLinkUser(UnlinkUserRequestSM data)
        {
            return _gwClientFactory.UnLinkUser(data);
        }

        public BaseResult<UserRegistrationResultSM> RemoteCommandLinkUser(string principalId)
        {
            return _gwClientFactory.RemoteLinkUser(principalId);
        }

        public BaseResult<ModifyUserRoleResult> RemoteCommandModifyUserRole(ModifyUserRoleSM data)
        {
            return _gwClientFactory.ModifyUserRole(data);
        }

        public BaseResult<UserRegistrationResultSM> LoginUser(UserRegistrationRequestSM data)
        {
            return _gwClientFactory.LoginUser(data);
        }
    }
}
