// Stand-in for the agent service's model (Brimerel.Agent.Service.Model.DeviceConnect and .Util):
// client types, notice colours, platform keys, the dispose pattern and the agent's token setting.
using System;

namespace Brimerel.Agent.Service.Model.DeviceConnect
{
    public enum DeviceConnectClientTypes
    {
        StatusOnly,
        InstrumentControl
    }
}

namespace Brimerel.Agent.Service.Model.Util
{
    public enum ProgressNotifyColor
    {
        Info,
        AdaptBlue,
        Yellow,
        Orange,
        Red
    }

    public enum SysadexInstrumentPlatform
    {
        InstrumentDevice
    }

    /// <summary>
    /// The dispose pattern: subclasses override Dispose(bool), which runs once.
    /// </summary>
    public abstract class DisposableObject : IDisposable
    {
        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            IsDisposed = true;
        }
    }

    /// <summary>
    /// The agent's settings; the host sets the token once a user has signed in.
    /// </summary>
    public static class ICAgentSettingsInstance
    {
        public static string Token { get; set; }

        public static bool HasToken() => !string.IsNullOrEmpty(Token);
    }
}
