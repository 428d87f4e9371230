/*
 * Autofac module wiring the device connect services. Nearly every registration is a single
 * instance, so every consumer resolving the client factory or the provider gets the same object.
 */
using Autofac;
using Brimerel.Agent.Service.Contracts;
using Brimerel.Agent.Service.Contracts.DeviceConnect;
using Brimerel.Agent.Service.Model.Util;


namespace Brimerel.Agent.DeviceConnect
{
    public class DeviceConnectModule:Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);
            builder.RegisterType<DeviceConnectBootStrap>().As<IDeviceConnectBootStrap>()
                .SingleInstance();

            // Registered as itself with the default lifetime, so each resolve gets a new logger;
            // the client factory asks for this concrete type.
            builder.RegisterType<SimpleMqttClientLogger>().AsSelf();
            builder.RegisterType<DeviceConnectClientFactory>().As<IDeviceConnectClientFactory>().SingleInstance();
            // One registration is exposed under two interfaces, so both resolve to the same
            // provider, which is also the concrete type the bootstrap casts to.
            builder.RegisterType<DeviceConnectClientProvider>()
                .As<IDeviceConnectClientProviderBase>()
                .As<IDeviceConnectClientProvider>()
                .SingleInstance();
            builder.RegisterType<RemoteCommandEventListener>()
                .As<IRemoteCommandEventListener>()
                .SingleInstance();

            builder.RegisterType<IotExceptionHandler>().As<IIotExceptionHandler>()
            .SingleInstance();

            builder.RegisterType<RegisterInstrumentManagerDc>()
            .As<IRegisterInstrumentManagerInternal>().SingleInstance();

            // The keyed registration lets this manager be resolved by instrument platform as well,
            // while the plain As still serves unkeyed requests.
            builder.RegisterType<RegisterInstrumentManagerWebDc>()
            .As<IRegisterInstrumentManagerWebInternal>()
            .Keyed<IRegisterInstrumentManagerWebInternal>(SysadexInstrumentPlatform.InstrumentDevice)
            .SingleInstance();

            builder.RegisterType<LinkUserManagerDc>()
            .As<ILinkUserManagerInternal>().SingleInstance();

            builder.RegisterType<LinkUserManagerWebDc>()
            .As<ILinkUserManagerWebInternal>()
            .Keyed<ILinkUserManagerWebInternal>(SysadexInstrumentPlatform.InstrumentDevice)
            .SingleInstance();

            builder.RegisterType<DashboardInstrumentStatusDc>()
            .As<IDashboardInstrumentStatusInternal>().SingleInstance();

            builder.RegisterType<DashboardInstrumentStatusWebDc>()
               .As<IDashboardInstrumentStatusWebInternal>().SingleInstance();

        }
    }
}
