// Does the host's part: loads the host stand-in and the module into a container, starts the module
// and registers an instrument. Usage: dotnet run --project example -- <environment> <serial>
using System;
using System.IO;
using Autofac;
using Brimerel.Agent.DeviceConnect;
using Brimerel.Agent.Service.Contracts.DeviceConnect;
using Brimerel.Agent.Service.Host;
using Brimerel.Agent.Service.Model.DeviceConnect;
using Brimerel.ICSCommon.ApiClient;

// Both the environment name and the serial are needed; with fewer arguments the program prints its
// usage and exits with 2, apart from 1 for a refused registration and 0 for success.
if (args.Length < 2)
{
    Console.WriteLine("usage: dotnet run --project example -- <environment> <serial>");
    return 2;
}

var builder = new ContainerBuilder();
builder.RegisterModule<AgentHostModule>();
builder.RegisterModule<DeviceConnectModule>();
using var container = builder.Build();

var environment = args[0];
// GlobalSystemInfo is a single instance registered under its own type and its interface, so the
// environment set here is what later resolves of IGlobalSystemInfo see; Enum.Parse is
// case-sensitive, so "Dev" parses but "dev" throws.
container.Resolve<GlobalSystemInfo>().SysadexEnvironment = Enum.Parse<SysadexEnvironmentType>(environment);
// CreateDirectory returns the folder when it already exists, so every run shares it.
var rootFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "device-connect-example")).FullName;
container.Resolve<IDeviceConnectBootStrap>().Initialize(environment, DeviceConnectClientTypes.InstrumentControl, rootFolder, null);

try
{
    // An exception thrown while registering the serial ends in the catch below with exit code 1.
    var data = container.Resolve<IRegisterInstrumentManagerInternal>().InitializeInstrument(args[1]);
    var provider = container.Resolve<IDeviceConnectClientProviderBase>();
    Console.WriteLine($"Device id: {data.DeviceId}");
    Console.WriteLine($"Registered: {provider.IsRegistered}, connected: {provider.IsConnected}");
    return 0;
}
catch (Exception e)
{
    Console.WriteLine($"Registration refused: {e.Message}");
    return 1;
}
