/*
 * Checks two rules on their own: how the client factory chooses between a pseudo client and a real
 * MQTT client, and which registration certificate each cloud environment maps to. The factory test
 * registers a device in a host it disposes at once, then builds a second host without Start and
 * drives the factory directly. The certificate test compares the Sha values across environments
 * and recomputes each one from its Pem.
 */
using System.Security.Cryptography;
using Brimerel.Agent.DeviceConnect;
using Brimerel.Agent.Service.Model.DeviceConnect;
using Brimerel.ICSCommon.ApiClient;
using Brimerel.Sysadex.Device.Sdk.Client;
using Xunit;

namespace Tests
{
    public class RuleTests
    {
        [Fact]
        public void Client_factory_falls_back_to_a_pseudo_client_and_logs_why()
        {
            string deviceId;
            using (var registrar = new TestHost().Start())
            {
                // The registering host is disposed right away, so the id exists in the shared
                // cloud while the second host holds no client of its own.
                deviceId = registrar.Register();
            }
            using var host = new TestHost();
            var factory = host.Get<IDeviceConnectClientFactory>();

            // Blank or null ids, an enum value outside the defined client types, and an id the
            // cloud does not know all give a PseudoClient rather than an exception.
            Assert.IsType<PseudoClient>(factory.Create(DeviceConnectClientTypes.InstrumentControl, "LsmsMassSpec", " "));
            Assert.IsType<PseudoClient>(factory.Create(DeviceConnectClientTypes.StatusOnly, "LsmsMassSpec", null));
            Assert.IsType<PseudoClient>(factory.Create((DeviceConnectClientTypes)99, "LsmsMassSpec", deviceId));
            Assert.IsType<PseudoClient>(factory.Create(DeviceConnectClientTypes.InstrumentControl, "LsmsMassSpec", "no-such-device"));
            // For the unknown id the reason is logged to the notifier with no color.
            Assert.Contains(host.Notifier.Notices, n => n.Color == null &&
                n.Message == "Error creating Device Connect Client = Device no-such-device is not registered");

            // A registered id with a valid type gives a real client that is already connected; it
            // is disconnected so that it does not stay connected after the test.
            var real = Assert.IsType<DeviceMqttClient>(factory.Create(DeviceConnectClientTypes.StatusOnly, "LsmsMassSpec", deviceId));
            Assert.True(real.IsConnected);
            real.DisconnectClient();
        }

        [Fact]
        public void Registration_certificate_is_chosen_per_environment()
        {
            string Sha(SysadexEnvironmentType env) => SysadexDeviceCertificatesForRegistration.GetCertForSysadexEnvironment(env).Sha;

            // Dev, Beta and EuProd share one certificate, and Staging and EuStaging share another.
            Assert.Equal(Sha(SysadexEnvironmentType.Dev), Sha(SysadexEnvironmentType.Beta));
            Assert.Equal(Sha(SysadexEnvironmentType.Dev), Sha(SysadexEnvironmentType.EuProd));
            Assert.Equal(Sha(SysadexEnvironmentType.Staging), Sha(SysadexEnvironmentType.EuStaging));
            var distinct = new[] { SysadexEnvironmentType.Dev, SysadexEnvironmentType.Staging, SysadexEnvironmentType.CnProd, SysadexEnvironmentType.CnStaging };
            Assert.Equal(4, distinct.Select(Sha).Distinct().Count());
            foreach (var env in distinct)
            {
                var cert = SysadexDeviceCertificatesForRegistration.GetCertForSysadexEnvironment(env);
                // Sha must equal the lower-case hex SHA-256 of the Base64-decoded Pem, so the two
                // values stay tied to each other.
                Assert.Equal(cert.Sha, Convert.ToHexStringLower(SHA256.HashData(Convert.FromBase64String(cert.Pem))));
            }
            // Each of these environments has no certificate, and the exception message names the
            // environment.
            foreach (var env in new[] { SysadexEnvironmentType.Local, SysadexEnvironmentType.Alpha, SysadexEnvironmentType.QA, SysadexEnvironmentType.Prod, SysadexEnvironmentType.Preview })
            {
                var e = Assert.Throws<NotImplementedException>(() => Sha(env));
                Assert.Equal($"ENV not implemented: {env}", e.Message);
            }
        }
    }
}
