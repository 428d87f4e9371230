/*
 * Turns remote commands from the MQTT device client into the listener's own events for the rest of
 * the agent. StartListeningRemoteCommands attaches handlers to a registered, non-pseudo client and
 * StopListeningRemoteCommands detaches them. The ClientRenewed handler moves them from the old
 * client to the new one. Until the consumer starts, every handler except the action command
 * handler pushes its arguments into a static bounded buffer shared by all instances. StartConsume
 * clears the startup flag and replays that buffer on a background task through the same handlers,
 * which from then on raise events directly.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Brimerel.Agent.Service.Contracts;
using Brimerel.Agent.Service.Contracts.DeviceConnect;
using Brimerel.Agent.Service.Contracts.Models;
using Brimerel.Agent.Service.Model.Util;
using Brimerel.Sysadex.Device.Sdk;
using Brimerel.Sysadex.Device.Sdk.Client;

namespace Brimerel.Agent.DeviceConnect
{
    internal class RemoteCommandEventListener : DisposableObject, IRemoteCommandEventListener
    {
        private readonly IDeviceConnectClientProvider _deviceConnectClientProvider;
        private readonly IGwClientFactory _gwClientFactory;
        private readonly IIotExceptionHandler _iotExceptionHandler;
        private readonly IProgressNotifier _progressNotifier;
        /// <summary>
        /// Capacity of the shared startup buffer; once it is full, each new entry pushes out the
        /// oldest one.
        /// </summary>
        const int MaxEventArgs = 100;
        /// <summary>
        /// True after handlers were detached from a non-pseudo client; StartListeningRemoteCommands
        /// sets it back to false.
        /// </summary>
        private bool _isRemoteCommandsUnsubscribed;

        public RemoteCommandEventListener(IDeviceConnectClientProvider deviceConnectClientProvider,
            IGwClientFactory gwClientFactory, IIotExceptionHandler iotExceptionHandler, IProgressNotifier progressNotifier)
        {
            _deviceConnectClientProvider = deviceConnectClientProvider;
            _deviceConnectClientProvider.ClientRenewed += DeviceConnectClientProviderClientRenewed;
            _gwClientFactory = gwClientFactory;
            _iotExceptionHandler = iotExceptionHandler;
            _progressNotifier = progressNotifier;
        }

        #region IRemoteCommandEventListener

        /// <summary>
        /// For a pseudo client this only disconnects and detaches handlers, with no renewal.
        /// Otherwise the provider is renewed with the given device id and its client connects.
        /// Handler wiring for a renewed client is done by the ClientRenewed handler whenever the
        /// provider raises that event.
        /// </summary>
        public void RenewClientAndControlRemoteCommands(string deviceId, bool isPseudo = false)
        {
            if (isPseudo)
            {
                if (_deviceConnectClientProvider.Client is DeviceMqttClientProxy proxy)
                {
                    proxy.DisconnectClient();
                    StopListeningRemoteCommands(proxy);
                }

                return;
            }

            _deviceConnectClientProvider.Renew(deviceId: deviceId);
            _deviceConnectClientProvider.Client.Connect();

        }

        public void StartListeningRemoteCommands()
        {
            // Pseudo or unregistered clients get no handlers, and no consumption is scheduled from
            // here for them.
            if (_deviceConnectClientProvider.Client is DeviceMqttClientProxy client && !client.IsPseudo &&
                client.IsRegistered)
            {
                client.RemoteLinkUserEvent += RemoteLinkUserEventHandler;
                client.RemoteUnlinkUserEvent += RemoteUnlinkUserEventHandler;
                client.RemoteRenameDeviceEvent += RenameDeviceEventHandler;
                client.RemoteDisconnectDeviceEvent += DisconnectDeviceEventHandler;
                client.RemoteModifyUserRoleEvent += RemoteModifyUserRoleEventHandler;
                client.RemoteCommandEvent += RemoteCommandEventHandler;
                _iotExceptionHandler.StartListeningRemoteException();
                // Cleared so that the next StopListeningRemoteCommands call actually detaches
                // these handlers.
                _isRemoteCommandsUnsubscribed = false;

                AddDelayOnStartup();
            }
        }

        [ExcludeFromCodeCoverage]
        void RemoteCommandEventHandler(object sender, IotRemoteCommandEventArgs e)
        {
            // Only the ICSAction key is handled; this handler never checks the startup flag, so
            // action commands are not buffered.
            if (e.Key == "ICSAction")
            {
                // do remote action  here
                var actionEventArgs = new RemoteActionEventArgs
                {
                    ActionName = e.Parameters["name"]
                };

                // The content parameter is Base64 of UTF-8 JSON holding a flat object of string
                // values; for example, a JSON object with key mode and value run becomes a
                // one-entry dictionary.
                var content = Convert.FromBase64String(e.Parameters["content"]);
                var stringContent = Encoding.UTF8.GetString(content);
                actionEventArgs.Parameters = JsonConvert.DeserializeObject<Dictionary<string, string>>(stringContent);

                OnRemoteActionEventReceived?.Invoke(this, actionEventArgs);
            }
        }

        public void AddDelayOnStartup()
        {
            // At startup consumption waits 20 seconds so commands already queued are buffered
            // first; later calls find the consumer already running.
            if (_isServiceStartup)
            {
                //Delay 20 seconds for consuming the command in the current message queue
                Task.Delay(20000).ContinueWith(t =>
                {
                    // Runs on a thread pool thread after 20000 ms; events arriving during that
                    // window keep going into the buffer.
                    StartConsume();
                });
            }
            else
            {
                StartConsume();
            }
        }

        [ExcludeFromCodeCoverage]
        private static void AddEventArgs(object args)
        {
            // TryAdd fails only when the buffer already holds 100 items. TryTake then removes the
            // oldest, since the default backing store is a FIFO queue, and the new item is added.
            // For example, the 101st buffered event evicts the first.
            if (!_eventCollection.TryAdd(args))
            {
                if (_eventCollection.TryTake(out _))
                {
                    _eventCollection.Add(args);
                }
            }
        }
        /// <summary>
        /// Static, so this buffer and the startup flag below are shared by every instance in the
        /// process.
        /// </summary>
        static BlockingCollection<object> _eventCollection = new BlockingCollection<object>(MaxEventArgs);
        /// <summary>
        /// True until the first StartConsume call; while it is true, the handlers buffer their
        /// arguments instead of raising events.
        /// </summary>
        static bool _isServiceStartup = true;

        //Methods for listening Only E2M event at the  service startup
        public void StartConsume()
        {
            // Only the first call starts the consumer of the shared buffer.
            if (!_isServiceStartup)
            {
                return;
            }
            // The flag is cleared before the replay starts, so buffered arguments passed back into
            // the handlers are dispatched rather than buffered again.
            _isServiceStartup = false;
            Task.Factory.StartNew(() =>
            {
                // GetConsumingEnumerable removes each item as it yields it and blocks waiting for
                // more, so this task also handles anything added later.
                foreach (var args in _eventCollection.GetConsumingEnumerable())
                {
                    ConsumeEventArgs(args);
                }
            });
        }

        [ExcludeFromCodeCoverage]
        private void ConsumeEventArgs(object args)
        {
            // Dispatch goes by the simple name of the runtime type; arguments of any other type
            // are ignored.
            switch (args.GetType().Name)
            {
                case nameof(RemoteRenameDeviceEventArgs):
                    RenameDeviceEventHandler(this, (RemoteRenameDeviceEventArgs)args);
                    break;
                case nameof(RemoteUnlinkUserEventArgs):
                    RemoteUnlinkUserEventHandler(this, (RemoteUnlinkUserEventArgs)args);
                    break;
                case nameof(RemoteLinkUserEventArgs):
                    RemoteLinkUserEventHandler(this, (RemoteLinkUserEventArgs)args);
                    break;
                case nameof(RemoteModifyUserRoleEventArgs):
                    RemoteModifyUserRoleEventHandler(this, (RemoteModifyUserRoleEventArgs)args);
                    break;
                case nameof(RemoteDisconnectDeviceEventArgs):
                    DisconnectDeviceEventHandler(this, (IotRemoteCommandEventArgs)args);
                    break;
                case nameof(RemoteActionEventArgs):
                    RemoteCommandEventHandler(this, (IotRemoteCommandEventArgs)args);
                    break;
            }
        }

        [ExcludeFromCodeCoverage]
        public void StartReceivingOfflineCommands()
        {
            // Offline command subscription is requested only for a non-pseudo MQTT proxy;
            // registration is not checked here.
            if (_deviceConnectClientProvider.Client is DeviceMqttClientProxy client && !client.IsPseudo)
            {
                _deviceConnectClientProvider.Client.SubscribeToOfflineComands();
            }
        }

        public void DisconnectDeviceEventHandler(object sender, IotRemoteCommandEventArgs e)
        {
            // During startup the arguments are only buffered; ConsumeEventArgs replays them into
            // this handler later.
            if (_isServiceStartup)
            {
                AddEventArgs(e);
                return;
            }
            if (e.Key == "disconnectDevice")
            {
                OnDisconnectInstrumentEventReceived?.Invoke(this, new DisconnectInstrumentEventArgs(e.ExexcutorPrincipalId));
            }
        }
        public void RenameDeviceEventHandler(object sender, RemoteRenameDeviceEventArgs e)
        {
            if (_isServiceStartup)
            {
                AddEventArgs(e);
                return;
            }
            // After startup, rename commands are dropped without notice when no agent token is
            // held.
            if (!ICAgentSettingsInstance.HasToken())
            {
                return;
            }
            if (e.Key == "modifyDeviceName")
            {
                var renameInstRequest = new RemoteRenameInstResponse
                {
                    requesterPricipalId = e.ExexcutorPrincipalId,
                    instNewName = e.NewDeviceName
                };
                OnRenameInstrumentEventReceived?.Invoke(this, new RenameInstrumentEventArgs(renameInstRequest));
            }
        }

        public void RemoteUnlinkUserEventHandler(object sender, RemoteUnlinkUserEventArgs e)
        {
            if (_isServiceStartup)
            {
                AddEventArgs(e);
                return;
            }
            if (e.Key == "unlinkUser")
            {
                var unlinkUserRequest = new RemoteUnlinkUserResponse
                {
                    UserPrincipalIdToDeactivate = e.UnlinkedUserPrincipalId,
                    RequesterPrincipalId = e.ExexcutorPrincipalId
                };
                OnUnlinkUserEventReceived?.Invoke(this, new UnlinkUserEventArgs(unlinkUserRequest));
            }
        }
        public void RemoteLinkUserEventHandler(object sender, RemoteLinkUserEventArgs e)
        {
            try
            {
                // Buffering sits inside the try, so a failure while adding is logged the same way
                // as a failing subscriber.
                if (_isServiceStartup)
                {
                    AddEventArgs(e);
                    return;
                }

                var linkUserRequest = new RemoteLinkUserResponse
                {
                    LinkedUserPrincipalId = e.LinkedUserPrincipalId,
                    UserRole = e.UserRole,
                    FamilyName = e.FamilyName,
                    FriendlyName = e.FriendlyName,
                    CommandInvokedFromSubscribe = e.CommandInvokedFromSubscribe
                };

                // A token decides the route: with one, the normal link event is raised; without
                // one, the link goes to the separate admin-registration event. Link commands get
                // no key check.
                if (ICAgentSettingsInstance.HasToken())
                {
                    OnLinkUserEventReceived?.Invoke(this, new LinkUserEventArgs(linkUserRequest));
                }
                else
                {
                    OnRegisterAdminLinkUserEventReceived?.Invoke(this, new LinkUserEventArgs(linkUserRequest));
                }
            }
            catch (Exception e1)
            {
                // Exceptions are logged and swallowed so a failing subscriber never propagates back
                // into the MQTT client.
                _progressNotifier.RaiseNotifyLogOnly(nameof(RemoteCommandEventListener), e1.Message);
            }
        }
        public void RemoteModifyUserRoleEventHandler(object sender, RemoteModifyUserRoleEventArgs e)
        {
            if (_isServiceStartup)
            {
                AddEventArgs(e);
                return;
            }
            if (e.Key == "modifyUserRole")
            {
                var userRoleRequest = new RemoteModifyUserRoleResponse
                {
                    UserPrincipalId = e.UserPrincipalId,
                    NewRole = e.NewRole
                };
                OnModifyUserRoleEventReceived?.Invoke(this, new ModifyUserRoleEventArgs(userRoleRequest));
            }
        }

        #endregion IRemoteCommandEventListener

        #region Events

        /// <summary>
        /// Raised synchronously on the thread that delivered the command, which is the consumer
        /// task for replayed commands.
        /// </summary>
        public event EventHandler<UnlinkUserEventArgs> OnUnlinkUserEventReceived;
        public event EventHandler<LinkUserEventArgs> OnLinkUserEventReceived;
        public event EventHandler<DisconnectInstrumentEventArgs> OnDisconnectInstrumentEventReceived;
        public event EventHandler<RenameInstrumentEventArgs> OnRenameInstrumentEventReceived;
        public event EventHandler<ModifyUserRoleEventArgs> OnModifyUserRoleEventReceived;
        public event EventHandler<RemoteActionEventArgs> OnRemoteActionEventReceived;
        public event EventHandler<LinkUserEventArgs> OnRegisterAdminLinkUserEventReceived;
        #endregion Events

        /// <summary>
        /// After the base disposal, stops reacting to client renewals, detaches handlers from the
        /// current client and disposes the exception handler if it implements IDisposable.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            _deviceConnectClientProvider.ClientRenewed -= DeviceConnectClientProviderClientRenewed;
            StopListeningRemoteCommands((DeviceMqttClientProxy)_deviceConnectClientProvider.Client);
            (_iotExceptionHandler as IDisposable)?.Dispose();
        }

        /// <summary>
        /// Moves the handlers from the old client to the current one. The consumption scheduled
        /// again by StartListeningRemoteCommands returns at once once the first StartConsume has
        /// run.
        /// </summary>
        private void DeviceConnectClientProviderClientRenewed(object sender, ClientRenewArgs args)
        {
            StopListeningRemoteCommands((DeviceMqttClientProxy)args.OldClient);
            StartListeningRemoteCommands();
        }

        private void StopListeningRemoteCommands(DeviceMqttClientProxy client)
        {
            // Once one unsubscribe has run, this flag makes later calls return immediately until
            // handlers are attached to a client again.
            if (_isRemoteCommandsUnsubscribed)
            {
                return;
            }
            // A null or pseudo client leaves the flag unset, so a later call can still detach from
            // a real client.
            if (client != null && !client.IsPseudo)
            {
                _isRemoteCommandsUnsubscribed = true;
                client.RemoteLinkUserEvent -= RemoteLinkUserEventHandler;
                client.RemoteUnlinkUserEvent -= RemoteUnlinkUserEventHandler;
                client.RemoteRenameDeviceEvent -= RenameDeviceEventHandler;
                client.RemoteDisconnectDeviceEvent -= DisconnectDeviceEventHandler;
                client.RemoteModifyUserRoleEvent -= RemoteModifyUserRoleEventHandler;
                client.RemoteCommandEvent -= RemoteCommandEventHandler;
                _iotExceptionHandler?.StopListeningRemoteException(client);
            }
        }
    }
}
