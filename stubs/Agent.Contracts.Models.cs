// Stand-in for the agent service's contract models (Brimerel.Agent.Service.Contracts.Models): the
// registration data handed back to the host and the requests carried by remote-command events.
namespace Brimerel.Agent.Service.Contracts.Models
{
    public class InitializeInstrumentData
    {
        public string DeviceId { get; set; }
        public string Certificate { get; set; }
        public string PrivateKey { get; set; }
        public string PublicKey { get; set; }
        public string EndpointAddress { get; set; }
    }

    public class RemoteRenameInstResponse
    {
        public string requesterPricipalId { get; set; }
        public string instNewName { get; set; }
    }

    public class RemoteUnlinkUserResponse
    {
        public string UserPrincipalIdToDeactivate { get; set; }
        public string RequesterPrincipalId { get; set; }
    }

    public class RemoteLinkUserResponse
    {
        public string LinkedUserPrincipalId { get; set; }
        public string UserRole { get; set; }
        public string FamilyName { get; set; }
        public string FriendlyName { get; set; }
        public bool CommandInvokedFromSubscribe { get; set; }
    }

    public class RemoteModifyUserRoleResponse
    {
        public string UserPrincipalId { get; set; }
        public string NewRole { get; set; }
    }
}
