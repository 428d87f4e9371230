// Stand-in for the agent service, the host that loads the module (not rebuilt): its own services,
// handed into the container by AgentHostModule as the agent would, and a plain stand-in of the
// gateway server's client.
using System;
using System.Collections.Generic;
using Autofac;
using Brimerel.Adapt.BaseModel;
using Brimerel.Agent.Service.Contracts;
using Brimerel.Agent.Service.Model.Util;
using Brimerel.ICSCommon.ApiClient;
using Brimerel.ICSCommon.Model.Gw;
using Brimerel.ICSCommon.Model.Inst;

namespace Brimerel.Agent.Service.Host
{
    /// <summary>
    /// Registers the host's services, each a single instance, under its interface and its own type.
    /// </summary>
    public class AgentHostModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<CloudConnectionManager>().AsSelf().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<ProgressNotifier>().AsSelf().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<AgentServiceStateManager>().AsSelf().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<AlmanacStateManager>().AsSelf().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<GlobalSystemInfo>().AsSelf().AsImplementedInterfaces().SingleInstance();
            builder.RegisterType<GwClientFactory>().AsSelf().AsImplementedInterfaces().SingleInstance();
        }
    }

    public class CloudConnectionManager : ICloudConnectionManager
    {
        public bool IsConnectAllowed { get; set; } = true;
    }

    public class AgentServiceStateManager : IAgentServiceStateManager
    {
        public bool IsBusy { get; set; }

        public bool GetIsBusyStatus() => IsBusy;
    }

    public class AlmanacStateManager : IAlmanacStateManager
    {
        public bool IsAlmanacEnabled { get; set; } = true;
    }

    public class GlobalSystemInfo : IGlobalSystemInfo
    {
        public SysadexEnvironmentType SysadexEnvironment { get; set; } = SysadexEnvironmentType.Dev;
    }

    /// <summary>
    /// One notice: Color is null for a log-only one.
    /// </summary>
    public record Notice(string Source, string Message, ProgressNotifyColor? Color);

    /// <summary>
    /// Prints each notice as "source [colour] message" and keeps it.
    /// </summary>
    public class ProgressNotifier : IProgressNotifier
    {
        private readonly List<Notice> _notices = new List<Notice>();

        public IReadOnlyList<Notice> Notices
        {
            get { lock (_notices) return _notices.ToArray(); }
        }

        public void RaiseNotify(string source, string message, ProgressNotifyColor color, Exception exception = null) =>
            Keep(new Notice(source, message, color));

        public void RaiseNotifyLogOnly(string source, string message) => Keep(new Notice(source, message, null));

        private void Keep(Notice notice)
        {
            lock (_notices) _notices.Add(notice);
            Console.WriteLine($"{notice.Source} [{notice.Color?.ToString() ?? "log only"}] {notice.Message}");
        }
    }

    /// <summary>
    /// The gateway server's client: answers success, passes back the request where the result is
    /// of the request's type, and records the name of each call.
    /// </summary>
    public class GwClientFactory : IGwClientFactory
    {
        private readonly List<string> _calls = new List<string>();

        public IReadOnlyList<string> Calls
        {
            get { lock (_calls) return _calls.ToArray(); }
        }

        public BaseResult<UpdateInstNameWithDeviceIdSM> RenameDevice(UpdateInstNameWithDeviceIdSM instInfo) => Answer(nameof(RenameDevice), instInfo);
        public BaseResult<NullResult> UnregisterInstrument(UnregisterInstrumentRequestSM data) => Answer(nameof(UnregisterInstrument), new NullResult());
        public BaseResult<UserRegistrationResultSM> LinkUser(UserRegistrationRequestSM data) => Answer(nameof(LinkUser), new UserRegistrationResultSM());
        public BaseResult<UnlinkUserResult> UnLinkUser(UnlinkUserRequestSM data) => Answer(nameof(UnLinkUser), new UnlinkUserResult());
        public BaseResult<AgentModifyUserRoleResponse> AgentModifyUserRole(AgentModifyUserRoleRequest data) => Answer(nameof(AgentModifyUserRole), new AgentModifyUserRoleResponse());
        public BaseResult<SimpleUserDetails> GetMyDetails() => Answer(nameof(GetMyDetails), new SimpleUserDetails());
        public BaseResult<UserRegistrationResultSM> RemoteLinkUser(string principalId) => Answer(nameof(RemoteLinkUser), new UserRegistrationResultSM());
        public BaseResult<ModifyUserRoleResult> ModifyUserRole(ModifyUserRoleSM data) => Answer(nameof(ModifyUserRole), new ModifyUserRoleResult());
        public BaseResult<UserRegistrationResultSM> LoginUser(UserRegistrationRequestSM data) => Answer(nameof(LoginUser), new UserRegistrationResultSM());

        private BaseResult<T> Answer<T>(string call, T result)
        {
            lock (_calls) _calls.Add(call);
            return new BaseResult<T> { IsSuccess = true, Result = result };
        }
    }
}
