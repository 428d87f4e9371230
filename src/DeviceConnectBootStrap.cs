/*
 * Prepares the cloud device connection at startup. It resolves the environment name to endpoint
 * settings, sets up certificate paths once, builds an unconnected client and hands it to the
 * provider, then starts listening for remote commands. It connects after a delay, but only when
 * the cloud connection manager allows it. From then on the provider holds the client, and
 * Initialize swallows any exception raised along the way.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Brimerel.Agent.Service.Contracts;
using Brimerel.Agent.Service.Contracts.DeviceConnect;
using Brimerel.Agent.Service.Model.DeviceConnect;
using Brimerel.ICSCommon.ApiClient;
using Brimerel.Sysadex.Device.Sdk.Client;
using Brimerel.Sysadex.Device.Sdk.Initialize;
using Brimerel.Sysadex.Device.Sdk.Util;

namespace Brimerel.Agent.DeviceConnect
{
    /// <summary>
    /// Only used as boot strap. Note that CloudConnectionManager is initialized before the
    /// AMAX_RuntimeService in which the device connect service is created
    /// </summary>
    [ExcludeFromCodeCoverage]
    class DeviceConnectBootStrap : IDeviceConnectBootStrap
    {
        private readonly IDeviceConnectClientFactory _factory;
        private readonly DeviceConnectClientProvider _provider;
        private readonly IRemoteCommandEventListener _remoteCommandEventListener;
        private readonly ICloudConnectionManager _cloudConnectionManager;

        public DeviceConnectBootStrap(IDeviceConnectClientFactory factory, IDeviceConnectClientProvider provider, IRemoteCommandEventListener remoteCommandEventListener, ICloudConnectionManager cloudConnectionManager)
        {
            _factory = factory;
            // Because of the as cast, only the concrete DeviceConnectClientProvider works here;
            // any other implementation leaves this field null, and Initialize then fails at
            // SetClient inside the catch.
            _provider = provider as DeviceConnectClientProvider;
            _remoteCommandEventListener = remoteCommandEventListener;
            _cloudConnectionManager = cloudConnectionManager;
        }

        public void Initialize(string sysadexEnvironment, DeviceConnectClientTypes clientType, string agentRootFolder, string deviceId)
        {
            try
            {
                // Enum.Parse is case sensitive and throws on a name that isn't a member (for
                // example "dev" rather than "Dev"); the catch then skips every later step, so no
                // client is set.
                SysadexEnvironmentType? sysadexEnvType = (SysadexEnvironmentType?)Enum.Parse(typeof(SysadexEnvironmentType), sysadexEnvironment);

                if (sysadexEnvType != null)
                {
                    // Local, Dev and Alpha collapse to Dev before the URLs and link helper are
                    // set; QA, Prod, Preview and Staging map to themselves. A member not listed
                    // here leaves both uninitialized without any error.
                    switch (sysadexEnvType) 
                    {
                        // each SYSADEX environment will use the Development IoT endpoint
                        case SysadexEnvironmentType.Local: 
                        case SysadexEnvironmentType.Dev:
                        case SysadexEnvironmentType.Alpha:
                            sysadexEnvType = SysadexEnvironmentType.Dev;
                            SysadexUrls.Initialize(sysadexEnvType.ToString());
                            AdaptLinkHelper.InitializeInstance(SysadexEnvironmentType.Dev);
                            break;

                        case SysadexEnvironmentType.QA:
                            sysadexEnvType = SysadexEnvironmentType.QA;
                            SysadexUrls.Initialize(sysadexEnvType.ToString());
                            AdaptLinkHelper.InitializeInstance(SysadexEnvironmentType.QA);
                            break;
                        case SysadexEnvironmentType.Prod:
                            sysadexEnvType = SysadexEnvironmentType.Prod;
                            SysadexUrls.Initialize(sysadexEnvType.ToString());
                            AdaptLinkHelper.InitializeInstance(SysadexEnvironmentType.Prod);
                            break;
                        case SysadexEnvironmentType.Preview:
                            sysadexEnvType = SysadexEnvironmentType.Preview;
                            SysadexUrls.Initialize(sysadexEnvType.ToString());
                            AdaptLinkHelper.InitializeInstance(SysadexEnvironmentType.Preview);
                            break;
                        case SysadexEnvironmentType.Staging: 
                            sysadexEnvType = SysadexEnvironmentType.Staging; 
                            SysadexUrls.Initialize(sysadexEnvType.ToString()); 
                            AdaptLinkHelper.InitializeInstance(SysadexEnvironmentType.Staging); 
                            break;
                    }
                }

                // The guard means a second Initialize keeps the certificate root folder that was
                // set first.
                if (CertificateFilePathHelper.Instance == null)
                {
                    CertificateFilePathHelper.Initalize(agentRootFolder);
                }

                // The device type is fixed. When connecting isn't allowed, the id is passed as
                // null, which with this module's factory yields a PseudoClient; either way connect
                // is false, so nothing is opened yet.
                var deviceType = "LsmsMassSpec";

                // NOTE : Factory is not initialized during startup for the device type. When the device gets registered,
                // the device type is properly initialized and then 'client' object is again created.
                IDeviceMqttClient client = _cloudConnectionManager.IsConnectAllowed ? _factory.Create(clientType, deviceType ,deviceId, false)
                : _factory.Create(clientType, deviceType, null, false);
                // we don't start right now. We start after we got the instrument id from API

                // we also don't want to start ping(regular communication) here
                DeviceIdAndType idAndType = new DeviceIdAndType {DeviceId = deviceId, DeviceType = deviceType};
                // SetClient wraps the client in a proxy and records the client type, device type
                // and id that later Renew calls reuse.
                _provider.SetClient(clientType, client, idAndType);
                _remoteCommandEventListener.StartListeningRemoteCommands();
                if(_cloudConnectionManager.IsConnectAllowed)
                {
                    // Connect runs on a continuation five seconds later, after Initialize has
                    // returned, so an exception from it is not caught by this method's catch. It
                    // uses whatever Client the provider holds at that moment, which may already be
                    // a renewed one.
                    Task.Delay(5000).ContinueWith(_ =>
                    {
                        _provider.Client.Connect();
                    });
                }
            }
            catch (Exception)
            {
            }
            
        }
    }
}
