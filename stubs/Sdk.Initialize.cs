// Stand-in for the maker's device SDK registration part (Brimerel.Sysadex.Device.Sdk.Initialize):
// the cloud's address per environment and the registration call, answered by the in-process
// cloud stand-in (SysadexCloud.cs).
using Brimerel.ICSCommon.ApiClient;
using Brimerel.Sysadex.Cloud;
using Brimerel.Sysadex.Device.Sdk.Model;
using Newtonsoft.Json;

namespace Brimerel.Sysadex.Device.Sdk.Initialize
{
    /// <summary>
    /// The cloud's base url for an environment: an address of the in-process stand-in, no real host.
    /// </summary>
    public class SysadexUrls
    {
        public static SysadexUrls Instance { get; private set; }

        public string BaseUrl { get; private set; }

        public static void Initialize(string environmentName)
        {
            Instance = new SysadexUrls { BaseUrl = $"inproc://sysadex-{environmentName.ToLowerInvariant()}" };
        }
    }

    public class InitializeDeviceResult
    {
        public bool IsSuccess { get; set; }
        public string ReasonPhrase { get; set; }
        public string BodyContent { get; set; }
        public InitializeDeviceResponse Entity { get; set; }
    }

    public class DeviceInitializeClient
    {
        private readonly string _baseUrl;

        public DeviceInitializeClient(string baseUrl)
        {
            _baseUrl = baseUrl;
        }

        /// <summary>
        /// Registers a device with the cloud under the given registration certificate.
        /// </summary>
        public InitializeDeviceResult InitializeInstrument(BearerTokenAuthCert cert, InitializeDeviceRequest request)
        {
            var (isSuccess, reasonPhrase, body) = SysadexCloud.Instance.Register(_baseUrl, cert, request);
            return new InitializeDeviceResult
            {
                IsSuccess = isSuccess,
                ReasonPhrase = reasonPhrase,
                BodyContent = body,
                Entity = isSuccess ? JsonConvert.DeserializeObject<InitializeDeviceResponse>(body) : null
            };
        }
    }
}
