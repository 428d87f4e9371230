using System.Text;
using Brimerel.Agent.DeviceConnect;
using Brimerel.Agent.Service.Contracts.DeviceConnect;
using Brimerel.Agent.Service.Model.Util;
using Brimerel.Sysadex.Device.Sdk.Model;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs first (see StartupFirst), while the listener's static start-up flag is still set.
    /// </summary>
    public class StartupBufferTests
    {
        /// <summary>
        /// Handlers are subscribed in the order unlink, role, disconnect, but commands are sent as
        /// role, unlink, disconnect. The expected list therefore shows that replay follows send
        /// order, not subscription order. The empty list before EndStartup shows that the listener
        /// held commands the cloud had already delivered.
        /// </summary>
        [Fact]
        public void J11_commands_during_startup_are_held_then_replayed_in_order()
        {
            using var host = new TestHost().Start();
            var deviceId = host.Register();
            var seen = new List<string>();
            var listener = host.Listener;
            listener.OnUnlinkUserEventReceived += (_, e) => seen.Add("unlink " + e.Request.UserPrincipalIdToDeactivate);
            listener.OnModifyUserRoleEventReceived += (_, e) => seen.Add("role " + e.Request.NewRole);
            listener.OnDisconnectInstrumentEventReceived += (_, e) => seen.Add("disconnect " + e.RequesterPrincipalId);

            TestHost.Cloud.SendCommand(deviceId, "modifyUserRole", "a", new Dictionary<string, string> { ["userPrincipalId"] = "u", ["newRole"] = "User" });
            TestHost.Cloud.SendCommand(deviceId, "unlinkUser", "a", new Dictionary<string, string> { ["unlinkedUserPrincipalId"] = "u" });
            TestHost.Cloud.SendCommand(deviceId, "disconnectDevice", "a");
            Assert.Empty(seen);

            host.EndStartup();
            // Polling rather than asserting at once lets replay finish after EndStartup returns.
            TestHost.WaitUntil(() => seen.Count == 3);
            Assert.Equal(new[] { "role User", "unlink u", "disconnect a" }, seen);
        }
    }

    public class CloudToDeviceJobTests
    {
        /// <summary>
        /// Turns alternating key/value arguments into a dictionary: P("name", "RunMethod",
        /// "content", c) gives { name: RunMethod, content: c }. An odd count leaves a last chunk of
        /// one item, and p[1] then throws; a repeated key makes ToDictionary throw.
        /// </summary>
        private static Dictionary<string, string> P(params string[] pairs) =>
            pairs.Chunk(2).ToDictionary(p => p[0], p => p[1]);

        /// <summary>
        /// Some command keys differ from their event names: modifyDeviceName raises rename,
        /// disconnectDevice raises disconnect, and ICSAction raises the remote action event. The
        /// expected strings also show which parameter feeds which request field, for example
        /// newDeviceName to instNewName and the executor "a" to the requester.
        /// </summary>
        [Fact]
        public void J11_each_remote_command_reaches_its_event()
        {
            using var host = new TestHost().Start();
            var deviceId = host.Register();
            host.EndStartup();
            var listener = host.Listener;
            var seen = new List<string>();
            listener.OnRenameInstrumentEventReceived += (_, e) => seen.Add($"rename {e.Request.instNewName} by {e.Request.requesterPricipalId}");
            listener.OnUnlinkUserEventReceived += (_, e) => seen.Add($"unlink {e.Request.UserPrincipalIdToDeactivate} by {e.Request.RequesterPrincipalId}");
            listener.OnLinkUserEventReceived += (_, e) => seen.Add($"link {e.Request.LinkedUserPrincipalId} {e.Request.UserRole}");
            listener.OnModifyUserRoleEventReceived += (_, e) => seen.Add($"role {e.Request.UserPrincipalId} {e.Request.NewRole}");
            listener.OnDisconnectInstrumentEventReceived += (_, e) => seen.Add($"disconnect by {e.RequesterPrincipalId}");
            listener.OnRemoteActionEventReceived += (_, e) => seen.Add($"action {e.ActionName} {e.Parameters["method"]}");
            // A token is needed here; the next test shows that without one, rename is dropped and
            // linkUser is routed to admin registration. Clearing it in finally keeps that test's
            // null default intact.
            ICAgentSettingsInstance.Token = "token";
            try
            {
                TestHost.Cloud.SendCommand(deviceId, "modifyDeviceName", "a", P("newDeviceName", "Bench 3"));
                TestHost.Cloud.SendCommand(deviceId, "unlinkUser", "a", P("unlinkedUserPrincipalId", "u"));
                TestHost.Cloud.SendCommand(deviceId, "linkUser", "a", P("linkedUserPrincipalId", "u", "userRole", "User"));
                TestHost.Cloud.SendCommand(deviceId, "modifyUserRole", "a", P("userPrincipalId", "u", "newRole", "Admin"));
                TestHost.Cloud.SendCommand(deviceId, "disconnectDevice", "a");
                // The content parameter is Base64 of the JSON {"method":"Tune"}. The expected
                // "action RunMethod Tune" means the listener decoded it into Parameters["method"]
                // and used the name parameter as ActionName.
                var content = Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"method\":\"Tune\"}"));
                TestHost.Cloud.SendCommand(deviceId, "ICSAction", "a", P("name", "RunMethod", "content", content));
            }
            finally
            {
                ICAgentSettingsInstance.Token = null;
            }

            Assert.Equal(new[]
            {
                "rename Bench 3 by a", "unlink u by a", "link u User", "role u Admin", "disconnect by a", "action RunMethod Tune"
            }, seen);
        }

        /// <summary>
        /// Relies on Token being null, so only the admin-registration event fires, carrying
        /// linkedUserPrincipalId "u". Neither the rename handler nor the link handler runs.
        /// </summary>
        [Fact]
        public void J11_without_a_token_rename_is_ignored_and_a_link_goes_to_admin_registration()
        {
            using var host = new TestHost().Start();
            var deviceId = host.Register();
            host.EndStartup();
            var seen = new List<string>();
            host.Listener.OnRenameInstrumentEventReceived += (_, _) => seen.Add("rename");
            host.Listener.OnLinkUserEventReceived += (_, _) => seen.Add("link");
            host.Listener.OnRegisterAdminLinkUserEventReceived += (_, e) => seen.Add("admin " + e.Request.LinkedUserPrincipalId);

            TestHost.Cloud.SendCommand(deviceId, "modifyDeviceName", "a", P("newDeviceName", "Bench 3"));
            TestHost.Cloud.SendCommand(deviceId, "linkUser", "a", P("linkedUserPrincipalId", "u"));

            Assert.Equal(new[] { "admin u" }, seen);
        }

        /// <summary>
        /// With only a pseudo client, the cloud has no connected client, so both unlinkUser
        /// commands are queued offline in send order. Renewing with the real id connects a client
        /// but does not drain the queue. Only StartReceivingOfflineCommands delivers them, giving
        /// u1 then u2.
        /// </summary>
        [Fact]
        public void J12_commands_sent_while_offline_arrive_after_subscribing()
        {
            using var host = new TestHost().Start();
            host.EndStartup();
            host.Listener.StartReceivingOfflineCommands(); // pseudo client: nothing subscribed
            var deviceId = host.Register();
            var seen = new List<string>();
            host.Listener.OnUnlinkUserEventReceived += (_, e) => seen.Add(e.Request.UserPrincipalIdToDeactivate);
            host.Listener.RenewClientAndControlRemoteCommands(deviceId, isPseudo: true);
            TestHost.Cloud.SendCommand(deviceId, "unlinkUser", "a", P("unlinkedUserPrincipalId", "u1"));
            TestHost.Cloud.SendCommand(deviceId, "unlinkUser", "a", P("unlinkedUserPrincipalId", "u2"));
            host.Listener.RenewClientAndControlRemoteCommands(deviceId);
            Assert.Empty(seen);

            host.Listener.StartReceivingOfflineCommands();

            Assert.Equal(new[] { "u1", "u2" }, seen);
        }

        /// <summary>
        /// After renewal the provider holds a new, connected client, and one disconnectDevice
        /// raises one event. After a pseudo renewal the provider is disconnected, so the second
        /// command reaches no handler and the count stays at 1.
        /// </summary>
        [Fact]
        public void J13_renew_moves_listening_to_the_new_client_and_pseudo_stops_it()
        {
            using var host = new TestHost().Start();
            var deviceId = host.Register();
            host.EndStartup();
            var disconnects = 0;
            host.Listener.OnDisconnectInstrumentEventReceived += (_, _) => disconnects++;
            var old = host.Provider.Client;

            host.Listener.RenewClientAndControlRemoteCommands(deviceId);

            Assert.NotSame(old, host.Provider.Client);
            Assert.Equal(deviceId, host.Provider.DeviceId);
            Assert.True(host.Provider.IsConnected);
            TestHost.Cloud.SendCommand(deviceId, "disconnectDevice", "a");
            Assert.Equal(1, disconnects);

            host.Listener.RenewClientAndControlRemoteCommands(deviceId, isPseudo: true);

            Assert.False(host.Provider.IsConnected);
            TestHost.Cloud.SendCommand(deviceId, "disconnectDevice", "a");
            Assert.Equal(1, disconnects);
        }

        /// <summary>
        /// An empty password gets INVALID_CREDENTIALS from the cloud, which gives no Agent notice.
        /// The first link with a password succeeds; the second gets USER_ALREADY_LINKED, and the
        /// cloud's message text becomes a single Yellow notice.
        /// </summary>
        [Fact]
        public void J14_a_failing_call_reaches_the_notifier()
        {
            using var host = new TestHost().Start();
            host.Register();
            var links = host.Get<ILinkUserManagerWebInternal>();

            links.LinkUser("ann", "", "Bench");
            Assert.DoesNotContain(host.Notifier.Notices, n => n.Source == "Agent");

            links.LinkUser("ann", "secret", "Bench");
            links.LinkUser("ann", "secret", "Bench");
            var notice = Assert.Single(host.Notifier.Notices, n => n.Source == "Agent");
            Assert.Equal(ProgressNotifyColor.Yellow, notice.Color);
            Assert.Equal("User ann is already linked to this device", notice.Message);
        }

        /// <summary>
        /// Nine errors go in and eight notices come out, because INVALID_CREDENTIALS produces none.
        /// Some codes get a fixed prefix joined with "- " and some pass the message through bare.
        /// The host is not started, since only the handler is resolved.
        /// </summary>
        [Fact]
        public void IoT_errors_map_to_notice_colours_and_texts()
        {
            using var host = new TestHost();
            var handler = (IotExceptionHandler)host.Get<IIotExceptionHandler>();
            // The message is the code in lower case, so each expected text shows which part came
            // from the error and which was a fixed prefix.
            IotCommandException Code(string code) => new(new IotErrorMessage { errorCode = code, errorMessage = code.ToLowerInvariant() });

            handler.IotErrorReceivedEventHandler(this, new TimeoutException("late"));
            handler.IotErrorReceivedEventHandler(this, Code("ERROR_IN_SAVING_LINKCODE"));
            handler.IotErrorReceivedEventHandler(this, Code("USER_ALREADY_LINKED"));
            handler.IotErrorReceivedEventHandler(this, Code("INVALID_AUTHTOKEN"));
            handler.IotErrorReceivedEventHandler(this, Code("INVALID_CREDENTIALS"));
            handler.IotErrorReceivedEventHandler(this, Code("DEVICE_NOT_FOUND"));
            // A null error message makes the exception's Message fall back to "The command
            // failed", which the expected Red notice carries.
            handler.IotErrorReceivedEventHandler(this, new IotCommandException(null));
            handler.IotErrorReceivedEventHandler(this, new IotRemoteCommandException("remote"));
            handler.IotErrorReceivedEventHandler(this, new InvalidOperationException("other"));

            Assert.Equal(new[]
            {
                "Red Timeout before signal received-- late",
                "Yellow Error while saving link code to database- error_in_saving_linkcode",
                "Yellow user_already_linked",
                "Red Device Connect Auth token expired or- invalid_authtoken",
                "Orange device_not_found",
                "Red Not authenticated by Admin- The command failed",
                "Orange remote",
                "Orange other"
            }, host.Notifier.Notices.Select(n => $"{n.Color} {n.Message}"));
        }

        /// <summary>
        /// Two renewals, pseudo and then by id, count as two ClientRenewed events. Disposing the
        /// current proxy is expected to return the provider to pseudo, with a null DeviceId.
        /// </summary>
        [Fact]
        public void J15_provider_renews_with_an_id_or_pseudo_and_falls_back_when_a_proxy_is_disposed()
        {
            using var host = new TestHost().Start();
            var deviceId = host.Register();
            IDeviceConnectClientProviderBase provider = host.Provider;
            var renewals = 0;
            host.Provider.ClientRenewed += (_, _) => renewals++;

            provider.Renew(pseudo: true);
            Assert.True(provider.IsPseudo);

            provider.Renew(deviceId: deviceId);
            Assert.True(provider.IsRegistered);
            Assert.True(provider.IsConnected);
            Assert.Equal(deviceId, provider.DeviceId);
            Assert.Equal(2, renewals);

            ((DeviceMqttClientProxy)host.Provider.Client).Dispose();

            Assert.True(provider.IsPseudo);
            Assert.Null(provider.DeviceId);
        }

        /// <summary>
        /// Verbose maps to AdaptBlue, Info to Info, and Error to no colour. Every line is tagged
        /// with the source MqttClient.
        /// </summary>
        [Fact]
        public void Sdk_log_lines_become_notices()
        {
            using var host = new TestHost();
            var logger = host.Get<SimpleMqttClientLogger>();

            logger.Verbose("v");
            logger.Info("i");
            logger.Error("e");

            Assert.Equal(new ProgressNotifyColor?[] { ProgressNotifyColor.AdaptBlue, ProgressNotifyColor.Info, null },
                host.Notifier.Notices.Select(n => n.Color));
            Assert.All(host.Notifier.Notices, n => Assert.Equal("MqttClient", n.Source));
        }
    }
}
