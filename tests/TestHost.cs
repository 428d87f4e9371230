using Autofac;
using Brimerel.Agent.DeviceConnect;
using Brimerel.Agent.Service.Contracts.DeviceConnect;
using Brimerel.Agent.Service.Host;
using Brimerel.Agent.Service.Model.DeviceConnect;
using Brimerel.ICSCommon.ApiClient;
using Brimerel.Sysadex.Cloud;
using Xunit;
using Xunit.Abstractions;

// The listener's start-up buffer and flag are static and the cloud is shared: tests run one at a
// time, and the start-up test first, while no listener has started consuming.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("Tests.StartupFirst", "Tests")]

namespace Tests
{
    public class StartupFirst : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections) =>
            collections.OrderBy(c => c.DisplayName.EndsWith(".StartupBufferTests") ? 0 : 1);
    }

    /// <summary>
    /// A container built as the agent builds it: the host's services and DeviceConnectModule.
    /// </summary>
    internal sealed class TestHost : IDisposable
    {
        public static SysadexCloud Cloud => SysadexCloud.Instance;

        private readonly IContainer _container;

        public TestHost(SysadexEnvironmentType environment = SysadexEnvironmentType.Dev)
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule<AgentHostModule>();
            builder.RegisterModule<DeviceConnectModule>();
            _container = builder.Build();
            Get<GlobalSystemInfo>().SysadexEnvironment = environment;
        }

        public T Get<T>() => _container.Resolve<T>();

        public CloudConnectionManager Connection => Get<CloudConnectionManager>();
        public ProgressNotifier Notifier => Get<ProgressNotifier>();
        public GwClientFactory Gateway => Get<GwClientFactory>();
        public IDeviceConnectClientProvider Provider => Get<IDeviceConnectClientProvider>();
        public IRemoteCommandEventListener Listener => Get<IRemoteCommandEventListener>();

        /// <summary>
        /// Starts the module with no device id while the cloud connection is held back, so that no
        /// deferred connect runs later; then allows it.
        /// </summary>
        public TestHost Start()
        {
            Connection.IsConnectAllowed = false;
            Get<IDeviceConnectBootStrap>().Initialize(Get<GlobalSystemInfo>().SysadexEnvironment.ToString(),
                DeviceConnectClientTypes.InstrumentControl, Path.GetTempPath(), null);
            Connection.IsConnectAllowed = true;
            return this;
        }

        public string Register(string serial = "SN-1") =>
            Get<IRegisterInstrumentManagerInternal>().InitializeInstrument(serial).DeviceId;

        public string Link(string userName) =>
            Get<ILinkUserManagerInternal>().LinkUserCloud(userName, "secret", "Bench").principalId;

        /// <summary>
        /// Ends the start-up phase, so remote commands reach the events at once.
        /// </summary>
        public void EndStartup() => ((RemoteCommandEventListener)Listener).StartConsume();

        public static void WaitUntil(Func<bool> condition, int seconds = 5)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition() && DateTime.UtcNow < end)
            {
                Thread.Sleep(50);
            }
        }

        public void Dispose() => _container.Dispose();
    }
}
