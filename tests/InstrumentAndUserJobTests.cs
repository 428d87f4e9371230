/*
 * Drives the instrument and user-link managers end to end, against the shared in-process cloud and
 * the gateway factory that records the calls it receives. Each test builds a fresh container with
 * Start, registers a device, and often links users before it calls the manager under test. The
 * assertions check three things together: the error text or result that comes back, the state the
 * cloud now holds for the device, and the ordered list of gateway calls. That list shows whether a
 * request stopped before it reached the gateway. The cloud is a static instance shared by all
 * hosts, so each test looks up the device by the id it registered.
 */
using Brimerel.Agent.Service.Contracts.DeviceConnect;
using Brimerel.ICSCommon.Model.Gw;
using Brimerel.ICSCommon.Model.Inst;
using Xunit;

namespace Tests
{
    public class InstrumentAndUserJobTests
    {
        /// <summary>
        /// Builds the nested request shape the register manager takes, with the new name and the
        /// acting principal inside UpdateName; the rename and proxy-gate tests both use it.
        /// </summary>
        private static UpdateInstNameWithDeviceIdSM Rename(string name, string principalId) =>
            new() { UpdateName = new UpdateInstNameSM { instrumentName = name, principalId = principalId } };

        [Fact]
        public void J3_rename_reaches_cloud_and_gateway_and_a_blank_name_stops_before_the_gateway()
        {
            using var host = new TestHost().Start();
            var deviceId = host.Register();
            // Link returns the principal id the cloud issued through LinkUserCloud; the first user
            // linked to a device becomes its Admin, as the Admin, User role order in the link test
            // shows.
            var admin = host.Link("ann");
            var manager = host.Get<IRegisterInstrumentManagerWebInternal>();

            // A name made only of whitespace is refused inside the result rather than by an
            // exception, and the message carries the "Rename Device Error" reason prefix.
            var blank = manager.RenameDevice(Rename(" ", admin));
            Assert.Equal("Reason : Rename Device Error : The device name must not be blank", blank.Error);
            // The empty call list shows that the blank-name check runs before any gateway call.
            Assert.Empty(host.Gateway.Calls);

            var request = Rename("Bench 2", admin);
            var renamed = manager.RenameDevice(request);
            Assert.True(renamed.IsSuccess);
            // Assert.Same checks that the result is the very request object passed in, not one
            // rebuilt from the response.
            Assert.Same(request, renamed.Result);
            Assert.Equal("Bench 2", TestHost.Cloud.GetDevice(deviceId).Name);
            // Exactly one gateway call is recorded, so the refused blank rename earlier left
            // nothing behind.
            Assert.Equal(new[] { "RenameDevice" }, host.Gateway.Calls);

            // Unregistered, the pseudo client answers with neither an error nor an entity.
            using var unregistered = new TestHost().Start();
            // This second host never registers a device, so Start leaves its provider on the
            // pseudo client, and the rename still reports success.
            Assert.True(unregistered.Get<IRegisterInstrumentManagerWebInternal>().RenameDevice(Rename("Bench 3", admin)).IsSuccess);
        }

        [Fact]
        public void J4_reset_by_an_admin_removes_the_device_and_a_plain_user_is_refused_with_the_cloud_text()
        {
            using var host = new TestHost().Start();
            var deviceId = host.Register();
            var admin = host.Link("ann");
            var user = host.Link("bob");
            var manager = host.Get<IRegisterInstrumentManagerWebInternal>();

            // bob was linked second, so he is a plain User, and the cloud's refusal text is
            // wrapped in the reset prefix.
            var refused = manager.UnregisterInstrument(new UnregisterInstrumentRequestSM { UserPrincipalId = user });
            Assert.Equal($"Reason : Reset Device Error : Principal {user} is not an Admin of this device", refused.Error);
            Assert.Empty(host.Gateway.Calls);
            // A refused reset touches neither the gateway nor the cloud registration.
            Assert.NotNull(TestHost.Cloud.GetDevice(deviceId));

            var reset = manager.UnregisterInstrument(new UnregisterInstrumentRequestSM { UserPrincipalId = admin });
            Assert.True(reset.IsSuccess);
            // After an admin reset the cloud no longer knows the device, and the provider has
            // fallen back to the pseudo client.
            Assert.Null(TestHost.Cloud.GetDevice(deviceId));
            Assert.True(host.Provider.IsPseudo);
            Assert.Equal(new[] { "UnregisterInstrument" }, host.Gateway.Calls);
        }

        [Fact]
        public void J5_get_codes_joins_the_cloud_link_code_and_qr_link_and_fails_while_disconnected()
        {
            using var host = new TestHost().Start();
            var deviceId = host.Register();
            var manager = host.Get<ILinkUserManagerWebInternal>();

            // GetCodes returns one string with the link code and the QR link joined by a comma, so
            // the split puts the code at index 0 and the URL at index 1.
            var codes = manager.GetCodes().Result.Split(',');
            // The QR URL carries the same code as its query parameter under the Dev base URL, so
            // the two halves are checked against each other.
            Assert.Equal($"inproc://sysadex-dev/link/qr?code={codes[0]}", codes[1]);
            Assert.Equal(8, codes[0].Length);

            // Clearing IsConnectAllowed makes cloud calls fail, and GetCodes reports this as an
            // error string rather than by throwing.
            host.Connection.IsConnectAllowed = false;
            Assert.Equal("Cloud disconnected", manager.GetCodes().Error);
        }

        [Fact]
        public void J6_to_J8_link_unlink_and_change_role_go_to_the_cloud_before_the_gateway()
        {
            using var host = new TestHost().Start();
            var deviceId = host.Register();
            var manager = host.Get<ILinkUserManagerWebInternal>();
            // This is the cloud's own principal-to-role map for the device, so the later asserts
            // see each change without fetching it again.
            var links = TestHost.Cloud.GetDevice(deviceId).Links;

            // An empty password fails with the cloud's credentials text; the final call list shows
            // that no gateway call follows it.
            Assert.Equal("Invalid user name or password", manager.LinkUser("ann", "", "Bench").Error);
            Assert.True(manager.LinkUser("ann", "secret", "Bench").IsSuccess);
            Assert.True(manager.LinkUser("bob", "secret", "Bench").IsSuccess);
            Assert.Equal("User ann is already linked to this device", manager.LinkUser("ann", "secret", "Bench").Error);
            // The first user linked becomes Admin and the next becomes User, and the duplicate
            // attempt above changed neither.
            Assert.Equal(new[] { "Admin", "User" }, links.Values);
            // Last() picks bob's principal id, which relies on the keys enumerating in the order
            // the users were linked.
            var bob = links.Keys.Last();

            // Only Admin and User are accepted as roles; Owner is refused and adds no gateway
            // call.
            var owner = manager.AgentModifyUserRole(new AgentModifyUserRoleRequest { Role = "Owner", UserPrincipalId = bob });
            Assert.Equal("Role Owner is neither Admin nor User", owner.Error);
            Assert.True(manager.AgentModifyUserRole(new AgentModifyUserRoleRequest { Role = "Admin", UserPrincipalId = bob }).IsSuccess);
            Assert.Equal("Admin", links[bob]);

            // Unlinking removes the key rather than changing its role, so a second unlink of the
            // same principal is refused as not linked.
            Assert.True(manager.UnLinkUser(new UnlinkUserRequestSM { UserPrincipalIdToDeactivate = bob }).IsSuccess);
            Assert.False(links.ContainsKey(bob));
            Assert.Equal($"Principal {bob} is not linked to this device",
                manager.UnLinkUser(new UnlinkUserRequestSM { UserPrincipalIdToDeactivate = bob }).Error);

            // Only the four successful calls appear; the four refusals above added nothing to the
            // list.
            Assert.Equal(new[] { "LinkUser", "LinkUser", "AgentModifyUserRole", "UnLinkUser" }, host.Gateway.Calls);
        }

        [Fact]
        public void J9_pass_throughs_answer_from_the_gateway_without_a_cloud_call()
        {
            using var host = new TestHost().Start();
            var deviceId = host.Register();
            var bob = host.Link("bob");
            var manager = host.Get<ILinkUserManagerWebInternal>();

            // These calls go straight to the gateway; for the remote-command variants the recorded
            // gateway names differ from the manager method names.
            Assert.True(manager.GetMyDetails().IsSuccess);
            Assert.True(manager.LoginUser(new UserRegistrationRequestSM { Username = "bob", Password = "secret" }).IsSuccess);
            Assert.True(manager.RemoteCommandLinkUser(bob).IsSuccess);
            Assert.True(manager.RemoteCommandUnLinkUser(new UnlinkUserRequestSM { UserPrincipalIdToDeactivate = bob }).IsSuccess);
            Assert.True(manager.RemoteCommandModifyUserRole(new ModifyUserRoleSM()).IsSuccess);

            Assert.Equal(new[] { "GetMyDetails", "LoginUser", "RemoteLinkUser", "UnLinkUser", "ModifyUserRole" }, host.Gateway.Calls);
            // bob is still linked in the cloud after the remote-command unlink, which shows the
            // pass-through never changed the cloud links.
            Assert.True(TestHost.Cloud.GetDevice(deviceId).Links.ContainsKey(bob));
        }

        [Fact]
        public void J10_dashboard_status_reaches_the_cloud_under_wire_names_and_fails_while_disconnected()
        {
            using var host = new TestHost().Start();
            var deviceId = host.Register();
            var manager = host.Get<IDashboardInstrumentStatusWebInternal>();
            // Each of the twelve properties gets a distinct value, so a value stored under the
            // wrong name would fail the loop below.
            var state = new InstrumentStateForDeviceConnect
            {
                deviceId = deviceId, remainingTime = "5", totalTime = "60", instrumentName = "Bench", status = "Running",
                description = "Acquiring", serialNumber = "SN-1", lastStatusUpdateTimestamp = "2026-12-13T16:00:00Z",
                currentOperator = "ann", instrumentConfiguration = "ESI", currentSampleQueue = "3", processStatusColor = "Green"
            };

            // UpdateInstrumentState returns null on success and the error text on failure, rather
            // than a result object.
            Assert.Null(manager.UpdateInstrumentState(state));
            var status = TestHost.Cloud.GetDevice(deviceId).LastStatus;
            Assert.Equal(12, status.Count);
            // Each property is looked up in the stored status by its C# name, so every field
            // arrives under that same name with its value unchanged.
            foreach (var property in typeof(InstrumentStateForDeviceConnect).GetProperties())
            {
                Assert.Equal(property.GetValue(state), status[property.Name]);
            }

            host.Connection.IsConnectAllowed = false;
            Assert.Equal("Cloud disconnected", manager.UpdateInstrumentState(state));
        }

        [Fact]
        public void Proxy_gate_refuses_cloud_calls_while_disconnected_and_rename_while_Almanac_is_off()
        {
            using var host = new TestHost().Start();
            var deviceId = host.Register();
            var admin = host.Link("ann");
            var links = host.Get<ILinkUserManagerWebInternal>();
            var register = host.Get<IRegisterInstrumentManagerWebInternal>();

            host.Get<Brimerel.Agent.Service.Host.AlmanacStateManager>().IsAlmanacEnabled = false;
            // With Almanac switched off, rename throws a plain Exception instead of returning an
            // error result.
            Assert.Equal("Almanac Disabled", Assert.Throws<Exception>(() => register.RenameDevice(Rename("Bench 2", admin))).Message);

            host.Connection.IsConnectAllowed = false;
            // Almanac is still off, yet the message is now the disconnect one, so the connection
            // check is made before the Almanac check.
            Assert.Equal("Cloud disconnected", Assert.Throws<Exception>(() => register.RenameDevice(Rename("Bench 2", admin))).Message);
            // Reset reports the same failure wrapped in an AggregateException, with the disconnect
            // message on the inner exception.
            var reset = Assert.Throws<AggregateException>(() => register.UnregisterInstrument(new UnregisterInstrumentRequestSM { UserPrincipalId = admin }));
            Assert.Equal("Cloud disconnected", reset.InnerException.Message);
            // The link manager's calls return the disconnect message as an error result instead of
            // throwing.
            Assert.Equal("Cloud disconnected", links.LinkUser("bob", "secret", "Bench").Error);
            Assert.Equal("Cloud disconnected", links.UnLinkUser(new UnlinkUserRequestSM { UserPrincipalIdToDeactivate = admin }).Error);
            Assert.Equal("Cloud disconnected", links.AgentModifyUserRole(new AgentModifyUserRoleRequest { Role = "User", UserPrincipalId = admin }).Error);
            // Sending a command to the device from the cloud side also throws in this state.
            Assert.Throws<Exception>(() => TestHost.Cloud.SendCommand(deviceId, "disconnectDevice", admin));

            // Nothing reached the gateway and the device is still registered, so every refused
            // call stopped at the gate.
            Assert.Empty(host.Gateway.Calls);
            Assert.NotNull(TestHost.Cloud.GetDevice(deviceId));
        }
    }
}
