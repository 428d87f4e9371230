// Stand-in for the maker's common model library (Brimerel.ICSCommon.Model.Inst and .Gw): the
// requests and results that pass between the agent and the gateway server.
namespace Brimerel.ICSCommon.Model.Inst
{
    public class UpdateInstNameSM
    {
        public string instrumentName { get; set; }
        public string principalId { get; set; }
    }

    public class UpdateInstNameWithDeviceIdSM
    {
        public UpdateInstNameSM UpdateName { get; set; }
    }

    public class UnregisterInstrumentRequestSM
    {
        public string UserPrincipalId { get; set; }
    }

    public class UserRegistrationRequestSM
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }

    public class UserRegistrationResultSM
    {
    }

    public class UnlinkUserRequestSM
    {
        public string UserPrincipalIdToDeactivate { get; set; }
    }

    public class UnlinkUserResult
    {
    }

    public class ModifyUserRoleSM
    {
    }

    public class ModifyUserRoleResult
    {
    }

    public class SimpleUserDetails
    {
    }
}

namespace Brimerel.ICSCommon.Model.Gw
{
    public class AgentModifyUserRoleRequest
    {
        public string Role { get; set; }
        public string UserPrincipalId { get; set; }
        public string RequestId { get; set; }
        public string RequestedPrincipalId { get; set; }
    }

    public class AgentModifyUserRoleResponse
    {
    }
}
