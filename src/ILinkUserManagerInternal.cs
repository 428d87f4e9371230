namespace Brimerel.Agent.DeviceConnect
{
    /// <summary>
    /// Link User Manager Internal Interface.
    /// </summary>
    internal interface ILinkUserManagerInternal
    {
        /// <summary>
        /// Get userlink and QR Image link.
        /// </summary>
        /// <returns>User Link and QR Image Link.</returns>
        (string userLink, string imageUrl, string error) GetUserLinkAndQrImageLink();

        /// <summary>
        /// LinkUserToCloudWithPassword.
        /// </summary>
        /// <param name="userName">username.</param>
        /// <param name="password">password.</param>
        /// <param name="deviceName">device name.</param>
        /// <returns>Principal ID and error.</returns>
        (string principalId, string error) LinkUserCloud(string userName, string password, string deviceName);

        /// <summary>
        /// Unlink User Cloud.
        /// </summary>
        /// <param name="principalId">principal Id.</param>
        /// <returns>response.</returns>
        string UnlinkUserCloud(string principalId);

        /// <summary>
        /// Modify User Role.
        /// </summary>
        /// <param name="newRole">new Role.</param>
        /// <param name="principalId">principal Id.</param>
        /// <param name="requestId">request Id.</param>
        /// <param name="requestedPrincipalId">requested Principal Id.</param>
        /// <returns>result.</returns>
        (string userRole, string error) ModifyUserRole(string newRole, string principalId, string requestId, string requestedPrincipalId);
    }
}
