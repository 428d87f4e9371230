/*
 * Covers start-up and registration of the device-connect module: bootstrapping with and without a
 * device id, registering through the register manager, and shutting down by disposing the
 * container. Hosts built without Start call Initialize themselves with the environment name as a
 * string, so an unknown name can be tried. The remote-command listener holds commands during
 * start-up until EndStartup releases them to the events. The last test uses this to show that a
 * command sent while no client was connected reaches a later client of the same device.
 */
using Brimerel.Agent.DeviceConnect;
using Brimerel.Agent.Service.Contracts.DeviceConnect;
using Brimerel.Agent.Service.Model.DeviceConnect;
using Brimerel.ICSCommon.ApiClient;
using Brimerel.Sysadex.Device.Sdk.Initialize;
using Xunit;

namespace Tests
{
    public class StartAndRegisterTests
    {
        [Fact]
        public void J1_start_with_a_registered_device_sets_urls_attaches_listening_and_connects_later()
        {
            // Registering in a host that is disposed at once leaves an id in the shared cloud for
            // a fresh host to start with.
            string deviceId;
            using (var registrar = new TestHost().Start())
            {
                deviceId = registrar.Register();
            }
            using var host = new TestHost();
            // Start-up is ended before Initialize, so the disconnect command sent below reaches
            // the handler at once instead of being held back.
            host.EndStartup();
            var disconnects = 0;
            host.Listener.OnDisconnectInstrumentEventReceived += (_, _) => disconnects++;

            // Alpha is the environment string passed here, yet the base URL asserted below is the
            // Dev one, the host's default environment.
            host.Get<IDeviceConnectBootStrap>().Initialize("Alpha", DeviceConnectClientTypes.InstrumentControl, Path.GetTempPath(), deviceId);

            Assert.Equal("inproc://sysadex-dev", SysadexUrls.Instance.BaseUrl);
            var provider = host.Get<IDeviceConnectClientProviderBase>();
            Assert.Equal(deviceId, provider.DeviceId);
            Assert.True(provider.IsRegistered);
            // Right after Initialize the provider is registered but not yet connected; the
            // connection comes later, so the test polls for up to eight seconds.
            Assert.False(provider.IsConnected);
            TestHost.WaitUntil(() => provider.IsConnected, 8);
            Assert.True(provider.IsConnected);
            TestHost.Cloud.SendCommand(deviceId, "disconnectDevice", "admin-1");
            // The cloud's disconnectDevice command raises exactly one disconnect event.
            Assert.Equal(1, disconnects);
        }

        [Fact]
        public void J1_start_without_an_id_is_pseudo_and_an_unknown_environment_leaves_no_client()
        {
            using var host = new TestHost();
            // With no device id the provider holds a pseudo client that does not report itself
            // connected.
            host.Get<IDeviceConnectBootStrap>().Initialize("QA", DeviceConnectClientTypes.StatusOnly, Path.GetTempPath(), null);
            Assert.True(host.Provider.IsPseudo);
            Assert.False(host.Provider.IsConnected);

            using var lost = new TestHost();
            // An environment name that is not recognised leaves the provider with no client at
            // all, not even a pseudo one.
            lost.Get<IDeviceConnectBootStrap>().Initialize("Moon", DeviceConnectClientTypes.InstrumentControl, Path.GetTempPath(), null);
            Assert.Null(lost.Provider.Client);
        }

        [Fact]
        public void J2_register_issues_credentials_and_renews_the_provider_with_a_connected_client()
        {
            using var host = new TestHost().Start();

            // Registering returns the issued credentials as PEM text and leaves the provider
            // registered and connected under the new id without a further start.
            var data = host.Get<IRegisterInstrumentManagerInternal>().InitializeInstrument("SN-1001");

            Assert.False(string.IsNullOrEmpty(data.DeviceId));
            Assert.Contains("BEGIN CERTIFICATE", data.Certificate);
            Assert.Contains("PRIVATE KEY", data.PrivateKey);
            Assert.Contains("PUBLIC KEY", data.PublicKey);
            // The endpoint is the Dev base URL followed by /devices/ and the new id.
            Assert.Equal($"inproc://sysadex-dev/devices/{data.DeviceId}", data.EndpointAddress);
            Assert.Equal(data.DeviceId, host.Provider.DeviceId);
            Assert.True(host.Provider.IsRegistered);
            Assert.True(host.Provider.IsConnected);
            Assert.Equal("SN-1001", TestHost.Cloud.GetDevice(data.DeviceId).Serial);
        }

        [Fact]
        public void J2_a_blank_serial_is_refused_with_reason_and_body_and_Prod_has_no_certificate()
        {
            using var host = new TestHost().Start();
            var manager = host.Get<IRegisterInstrumentManagerInternal>();

            // The cloud refuses a whitespace serial as a Bad Request, and the exception message
            // carries both the reason and the JSON body.
            var refused = Assert.Throws<Exception>(() => manager.InitializeInstrument(" "));
            Assert.Equal("Reason: Bad Request,Body:{\"message\":\"serialNumber is required\"}", refused.Message);

            // Prod has no registration certificate, so InitializeInstrument throws the same
            // exception that the certificate lookup throws.
            using var prod = new TestHost(SysadexEnvironmentType.Prod).Start();
            var notImplemented = Assert.Throws<NotImplementedException>(
                () => prod.Get<IRegisterInstrumentManagerInternal>().InitializeInstrument("SN-1001"));
            Assert.Equal("ENV not implemented: Prod", notImplemented.Message);
        }

        [Fact]
        public void J16_stopping_disconnects_the_device_and_a_start_that_found_no_client_stops_quietly()
        {
            // This host is not in a using block, because the test disposes it partway through and
            // then checks the provider it held.
            var host = new TestHost().Start();
            var deviceId = host.Register();
            var provider = host.Provider;
            Assert.True(provider.IsConnected);

            // Disposing the container disconnects the provider's client.
            host.Dispose();

            Assert.False(provider.IsConnected);
            // With no connected client the cloud holds the command for the device's next client.
            TestHost.Cloud.SendCommand(deviceId, "unlinkUser", "a", new Dictionary<string, string> { ["unlinkedUserPrincipalId"] = "u" });
            using var next = new TestHost().Start();
            next.EndStartup();
            var unlinked = new List<string>();
            next.Listener.OnUnlinkUserEventReceived += (_, e) => unlinked.Add(e.Request.UserPrincipalIdToDeactivate);
            // The next host renews its client for the old device id and then collects the commands
            // queued while it was offline; the unlink sent earlier arrives with its
            // unlinkedUserPrincipalId in UserPrincipalIdToDeactivate.
            next.Listener.RenewClientAndControlRemoteCommands(deviceId);
            next.Listener.StartReceivingOfflineCommands();
            Assert.Equal(new[] { "u" }, unlinked);

            // A host whose start found no client is disposed without throwing.
            var lost = new TestHost();
            lost.Get<IDeviceConnectBootStrap>().Initialize("Moon", DeviceConnectClientTypes.InstrumentControl, Path.GetTempPath(), null);
            lost.Dispose();
        }
    }
}
