/*
 * Runs a sign-monitoring client on its own thread. After a delayed Init, the machine subscribes to
 * system events and builds a ClientCommandListener and a WebServicesHandler, then moves between
 * registration, heartbeat and one-shot work states. Server messages arrive through delegates wired
 * in ProcessStarted; those handlers mostly store the request data in fields (reply endpoint,
 * transaction id, downloaded config or profile bytes) and set a state or signal an event, and
 * MainProcessLoop does the work on a later pass. Work states end through SetRestingState, and
 * every state change is written to the data store and announced through the state-changed event.
 */
namespace SignMonitor
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Threading;
    using System.Xml;
    using System.Xml.Serialization;

    using Android.Content;
    using Android.Util;

    using CommonShared;

    using ContentManager.DataModel;
    using ContentManager.Util;

    using log4net;


    using RENRORIX;
    using RENRORIX.Contracts;
    using RENRORIX.Engine;

    using Common.Engine;

    using SignMonitorCommon;
    using static SignMonitorCommon.SignMonitorMessagePackets;

    using Environment = Android.OS.Environment;

    public class SignMonitorStateMachine : BaseStateMachine
    {
        /// <summary>
        /// The states the loop dispatches on. _currentState holds them as ints, and
        /// GetStateDescription turns them into the names written to the data store item
        /// "SignMonitorCurrentState", so renaming a member changes what readers of that item see.
        /// </summary>
        private enum ProcessStateIDs
        {
            Uninitialized = 0,
            Started,
            Registration,
            Heartbeat,
            HeartbeatResponseWait,
            StatusRequest,
            UploadLogs,
            UploadStatusToZalvatroServices,
            UploadScreenshot,
            Stalled,
            ScreenShotCaptured,
            SetConfiguration,
            SetProfileStatus,
            ErrorEncountered,
        }

        /// <summary>
        /// Minimum gap between heartbeat sends, and also the time allowed for an acknowledgement in
        /// HeartbeatResponseWait; the loop re-checks it about once per pass.
        /// </summary>
        private readonly TimeSpan _HeartbeatTriggerThreshold = new TimeSpan(0, 0, 4);
        /// <summary>
        /// Time of the last heartbeat send or ack retry, compared against
        /// _HeartbeatTriggerThreshold in both heartbeat states.
        /// </summary>
        private DateTime _HeartbeatStartingTime = DateTime.UtcNow;
        /// <summary>
        /// Starting at construction time means the first NeedIdRequest goes out only once 10
        /// seconds have passed since the object was built, even though the loop itself starts after
        /// a 3-second delay.
        /// </summary>
        private DateTime _RegMessageSentTime = DateTime.UtcNow;
        /// <summary>
        /// Gap between NeedIdRequest sends while in Registration.
        /// </summary>
        private readonly TimeSpan _SendRegistrationMessageThreshold = new TimeSpan(0, 0, 10);
        private readonly IVariableContainer _SystemVariableContainer;
        public string ResourceServer { get; set; }
        protected PopupWindow _WarningDialog = null;
        private IMCPSystemEvent _GlobalExitEvent = null;
        private readonly IPluginServices _PluginServices;
        private TimeSpan _SendLogsUpdateInterval;
        private TimeSpan _SendStatusUpdateInterval;
        /// <summary>
        /// Set by ProcessStatusRequest and read by StatusRequest together with the endpoint below;
        /// only one pending request is held, so a second status request arriving before the loop
        /// runs replaces both values.
        /// </summary>
        private uint _RequestTransactionId;               // the TransactionID of the message we are currently servicing
        private IPEndPoint _RequestEndpoint = new IPEndPoint(0, 0);               // the endpoint we received the current request from - used to send the response
        /// <summary>
        /// Handles the loop waits on after each pass; SetState rebuilds this array on every
        /// transition.
        /// </summary>
        private WaitHandle[] _WaitHandles;
        /// <summary>
        /// Process-wide counter; each constructor call takes the next value, so the first instance
        /// is 1, and the number appears in the thread name and in log lines.
        /// </summary>
        private static int _SInstance = 0;
        private readonly int _SignMonitorInstance;
        private readonly IMCPServiceContainer _IGlobalServiceContainer;
        private SystemConfig _SystemConfig;
        private readonly ILog _Log;
        private ClientCommandListener _Client;
        private string _ServerIpAddress;
        private IPAddress _BindAddress;
        private uint _ClientSourcePort;
        private uint _ServerPort;
        private byte[] _UniqueDeviceIdBytes;
        private string _UniqueDeviceId;
        private uint _PlatformTypeId;
        /// <summary>
        /// Counts plain heartbeats since the last acked one; ProcessHeartbeat sends an acked
        /// heartbeat when it reaches 5.
        /// </summary>
        private int _HeartbeatCounter;
        /// <summary>
        /// Number of 4-second periods spent in HeartbeatResponseWait without an acknowledgement; on
        /// the fourth one the machine falls back to Registration.
        /// </summary>
        private int _NoHeartbeatAckCount;
        private IDataStore _DataStore;
        /// <summary>
        /// Created in Init; source of the status sent back to the server in StatusRequest and
        /// uploaded in NudgeUploadStatusRequest.
        /// </summary>
        public SignInformation SignInfo;
        private IMCPSystemEvent _ScreenshotUploadCheckEvent;
        private IMCPSystemEvent _LogUploadEvent;
        private IMCPSystemEvent _ScreenShotWasCapturedEvent;
        private IMCPSystemEvent _StateChangedEvent;
        private IMCPSystemEvent _SystemConfigUpdateEvent; 
        protected IMCPSystemEvent _StatusUploadToZalvatroServiceEvent;
        /// <summary>
        /// Created in ProcessStarted; used for log, status and screenshot uploads and refreshed
        /// when a system config update event arrives.
        /// </summary>
        private WebServicesHandler _WebServicesHandler;
        public SystemConfigHandler SystemCfgHandler = null;                         
        /// <summary>
        /// Payload of the last completed SetConfig request, saved by the message-handler delegate
        /// and applied by ProcessSetConfig on the loop thread.
        /// </summary>
        private byte[] _DownloadedSystemConfigBytes;
        /// <summary>
        /// Data store item for the current state name, looked up or created on the first
        /// SetDataStoreState call and then updated in place.
        /// </summary>
        private IDSItem _CurrentStateDsi;
        private IDSItem _LogUpdateIntervalDsi;
        private IDSItem _StatusUpdateIntervalDsi;
        /// <summary>
        /// True only after a SetId request was answered successfully; SetRestingState uses it to
        /// choose Heartbeat over Registration, and the Registration case clears it on every pass.
        /// </summary>
        private bool _Registered;
        /// <summary>
        /// Payload of the last completed SetProfileStatus request, applied by
        /// ProcessSetProfileStatus on the loop thread.
        /// </summary>
        private byte[] _DownloadedProfileStatusBytes;

        /// <summary>
        /// Gets preferencesManager.
        /// </summary>
        private readonly ISharedPreferences _PreferencesManager;

        /// <summary>
        /// Gets preferencesEditor.
        /// </summary>
        private readonly ISharedPreferencesEditor _PreferencesEditor;

        /// <summary>
        /// Initializes a new instance of the <see cref="SignMonitorStateMachine"/> class.
        /// </summary>
        /// <param name="pluginServices">
        /// The plugin Services.
        /// </param>
        public SignMonitorStateMachine(IPluginServices pluginServices)
        {
            // Counters start at zero and the sign starts unregistered, so the first resting state
            // is Registration.
            this._RequestTransactionId = 0;
            this._Registered = false;
            this._HeartbeatCounter = 0;
            this._NoHeartbeatAckCount = 0;

            // Takes the next value of the shared counter so each instance gets its own number for
            // thread names and log lines.
            this._SignMonitorInstance = _SInstance = _SInstance + 1;
            this._PluginServices = pluginServices;
            this._IGlobalServiceContainer = pluginServices?.GlobalServiceContainer;

            // The container's "DebugLog" logger is preferred; if the container is absent or
            // returns null, the named logger below is used, so the rest of the class can log
            // through _Log.
            if (this._IGlobalServiceContainer != null)
            {
                this._Log = (ILog)this._IGlobalServiceContainer.GetService(typeof(ILog), "DebugLog");
            }

            if (this._Log == null)
            {
                this._Log = MiscUtilityFunctions.GetLogger("DebugLog");
            }

            // Upper bound in milliseconds for the wait at the end of each loop pass, so timed
            // checks such as heartbeats and uploads are re-evaluated about once per second.
            this._threadSleepInterval = 1000;
            // The loop's switch has no case for Uninitialized; Init moves the machine to Started
            // before the first pass.
            this._currentState = (int)ProcessStateIDs.Uninitialized;

            _PreferencesManager = _PluginServices.GlobalServiceContainer.GetService<ISharedPreferences>();
            // Editor used by ProcessSetProfileStatus to replace the stored global variables.
            _PreferencesEditor = _PreferencesManager?.Edit();
            _SystemVariableContainer = _PluginServices.GlobalServiceContainer.GetService<IVariableContainer>();
        }

        /// <summary>
        /// Runs on the state machine thread from MainProcessLoop after a 3-second delay. The exit
        /// event must be subscribed and the data store fetched before SetState(Started), because
        /// SetState reads _GlobalExitEvent.Event and writes the state name to the data store.
        /// </summary>
        public void Init()
        {
            try
            {
                if (_IGlobalServiceContainer != null)
                {
                    this._SystemConfig = (SystemConfig)_IGlobalServiceContainer.GetService<ISystemConfig>();
                    this._DataStore = this._IGlobalServiceContainer.GetService<IDataStore>();
                    // Fills _GlobalExitEvent, whose handle is included in every wait-handle array
                    // SetState builds.
                    this._IGlobalServiceContainer.GetService<IMCPSystemEventNotify>()?.Subscribe("ApplicationExitingEvent", out this._GlobalExitEvent);
                }
            }
            catch (Exception ex1)
            {
                if (_Log != null)
                {
                    _Log.Error("problem accessing dataStore from SignMonitorStateMachine", ex1);
                }
                else
                {
                    Console.WriteLine($"Problem with GlobalServiceContainer. Exception: {ex1.Message}");
                }
            }

            GameInterface myInterface = GameInterface.MyInterface;
            MonitorConfiguration config = GameInterface.SignMonitorConfiguration.Configuration;

            try
            {
                var proofOfPlayLogger = _PluginServices.RENRORIXGameEngine.ProofOfPlayLogger;
                // Gathers the status reported to the server; the screen delegates are hooked up
                // only when a game interface exists.
                this.SignInfo = new SignInformation(this._DataStore, this._Log, this._SystemConfig, proofOfPlayLogger);
                if (myInterface != null)
                {
                    SignInfo.GetScreenResolutionDelegate += myInterface.GetScreenResolution;
                    SignInfo.GetPlayerBoundsDelegate += myInterface.GetPlayerBounds;
                    SignInfo.GetGraphicsDeviceVendorIdDelegate += myInterface.GetGraphicsDeviceVendorId;
                }
                // Both read optional data store items: a missing bind adapter leaves
                // IPAddress.Any, and a missing device id leaves the id fields null.
                this.GetNetworkBindAdapter(this._DataStore);
                this.GetUniqueDeviceId(this._DataStore);
            }
            catch (Exception ex2)
            {
                if (this._Log != null)
                {
                    this._Log.Error("problem accessing dataStore from SignMonitorStateMachine", ex2);
                }
                else
                {
                    Console.WriteLine($"Problem with GlobalServiceContainer. Exception: {ex2.Message}");
                }
            }

            // Ports default to 0 when there is no configuration or the text does not parse,
            // because TryParse writes 0 on failure. They are later narrowed to ushort for the
            // listener, where the unchecked cast makes 65536 become 0.
            uint serverPort = 0;
            uint clientSourcePort = 0;
            if (config != null)
            {
                _PlatformTypeId = DeterminePlatformType(config.PlatformType);

                uint.TryParse(config.ServerPort, out serverPort);
                uint.TryParse(config.ClientSourcePort, out clientSourcePort);
                this._ServerIpAddress = config.ServerAddress;
            }

            _ServerPort = serverPort;
            _ClientSourcePort = clientSourcePort;

            // Loads the log and status upload intervals before the first pass so
            // CheckUploadLogsAndStatus has them.
            this.CheckUploadIntervals();

            // Started makes the first loop pass subscribe to events and build the network client.
            this.SetState(ProcessStateIDs.Started);
        }

        /// <summary>
        /// Accepts either a number or a PlatformType member name. A numeric string such as "7" is
        /// returned as 7 without checking that it is a defined member. A name is matched
        /// case-insensitively and mapped to the value at the same index. Anything else returns 0,
        /// since a failed TryParse leaves platformId at 0.
        /// </summary>
        private uint DeterminePlatformType(string platformType)
        {
            uint platformId;
            if (!uint.TryParse(platformType, out platformId))
            {
                // GetValues and GetNames both list members in value order, so index i in one array
                // matches index i in the other.
                uint[] platformTypeIds = (uint[])Enum.GetValues(typeof(SignMonitorMessagePackets.PlatformType));
                string[] platformTypes = Enum.GetNames(typeof(SignMonitorMessagePackets.PlatformType));
                int i = 0;

                foreach (var locPlatformType in platformTypes)
                {
                    if (string.Compare(locPlatformType, platformType, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        platformId = platformTypeIds[i];
                        break;
                    }

                    i++;
                }
            }

            return platformId;
        }

        /// <summary>
        /// Clears the exit flag and runs the loop on a new, named thread at below-normal priority,
        /// passing this instance as the thread argument.
        /// </summary>
        public override bool Start()
        {
            this._exitRequest = false;
            this._stateMachineThread = new Thread(ThreadStart);
            this._stateMachineThread.Priority = ThreadPriority.BelowNormal;
            SetThreadName(this._stateMachineThread);
            this._stateMachineThread.Start(this);
            return true;
        }

        /// <summary>
        /// Names the thread after the instance number, for example "SignMonitor Thread 1" for the
        /// first instance, and leaves any existing name untouched.
        /// </summary>
        protected override void SetThreadName(Thread thread)
        {
            if (thread.Name == null)
            {
                thread.Name = "SignMonitor Thread " + _SignMonitorInstance;
            }
        }
        #region StateMachine Functions

        /// <summary>
        /// Each transition logs the change, publishes the state name to the data store and the
        /// state-changed event, and rebuilds the wait handles before storing the new state. The
        /// Heartbeat-to-HeartbeatResponseWait switch is not logged because it recurs every sixth
        /// heartbeat. Registration and both heartbeat states also wake on the capture, log-upload
        /// and status-upload events; every other state waits only on the two exit events or the
        /// timeout.
        /// </summary>
        private void SetState(ProcessStateIDs state)
        {
            string stateDesc = GetStateDescription((int)state);
            if (!((_currentState == (int)ProcessStateIDs.Heartbeat) && (state == ProcessStateIDs.HeartbeatResponseWait)))
            {
                this._Log.Info("**** SignMonitor " + this._SignMonitorInstance + ":  Change state from " + this.GetStateDescription(this._currentState) + " to " + stateDesc + "\n\n");
            }
            this.SetDataStoreState(stateDesc);

            switch (state)
            {
                case ProcessStateIDs.Stalled:
                    this._WaitHandles = new WaitHandle[] { this._exitRequestEvent, this._GlobalExitEvent.Event };
                    break;

                case ProcessStateIDs.Registration:
                case ProcessStateIDs.Heartbeat:
                case ProcessStateIDs.HeartbeatResponseWait:
                    this.ConfigureWaitAllEvents();
                    break;

                case ProcessStateIDs.Started:
                case ProcessStateIDs.StatusRequest:
                case ProcessStateIDs.UploadLogs:
                case ProcessStateIDs.UploadStatusToZalvatroServices:
                case ProcessStateIDs.UploadScreenshot:
                case ProcessStateIDs.ScreenShotCaptured:
                case ProcessStateIDs.SetConfiguration:
                case ProcessStateIDs.SetProfileStatus:
                    this._WaitHandles = new WaitHandle[] { this._exitRequestEvent, this._GlobalExitEvent.Event };
                    break;

                case ProcessStateIDs.ErrorEncountered:
                    this._WaitHandles = new WaitHandle[] { this._exitRequestEvent, this._GlobalExitEvent.Event };
                    break;

                default:
                    this._WaitHandles = new WaitHandle[] { this._exitRequestEvent, this._GlobalExitEvent.Event };
                    break;
            }

            // The state is stored last, so the log line above still reads the previous state
            // through _currentState.
            this._currentState = (int)state;
        }

        /// <summary>
        /// Dereferences the events subscribed in ProcessStarted, so it relies on that having run
        /// before any heartbeat or registration state is entered. _ScreenshotUploadCheckEvent and
        /// _SystemConfigUpdateEvent are not in this array, so they are noticed only after the wait
        /// ends for another reason.
        /// </summary>
        private void ConfigureWaitAllEvents()
        {
            this._WaitHandles = new WaitHandle[] 
                                {
                                    this._exitRequestEvent, 
                                    this._GlobalExitEvent.Event, 
                                    this._ScreenShotWasCapturedEvent.Event, 
                                    this._LogUploadEvent.Event, 
                                    this._StatusUploadToZalvatroServiceEvent.Event
                                };
        }

        /// <summary>
        /// Each pass runs one state handler and waits on the current handles for up to
        /// _threadSleepInterval. It then checks the upload, capture and config events in a fixed
        /// priority order and finally turns a global exit into an exit request. Because the checks
        /// form an else-if chain, a screenshot upload request is served before a pending log
        /// upload, which stays set for a later pass.
        /// </summary>
        protected override void MainProcessLoop()
        {
            this._Log.Info("Starting SignMonitor Main Loop");

            // delay 3 secs 
            this._exitRequestEvent.WaitOne(3000);
            this._Log.Info("Delayed Start of SignMonitor Main Loop");
            // Init runs here, on the loop thread, rather than in the constructor or Start.
            this.Init();

            while (!this._exitRequest)
            {
                // Cleared at the start of every pass; the bottom of the pass tests it again after
                // the wait, and the global exit path sets it there so the loop ends.
                this._exitRequestEvent.Reset();

                switch (this._currentState)
                {
                    case (int)ProcessStateIDs.Started:
                        ProcessStarted();
                        break;

                    case (int)ProcessStateIDs.Registration:
                        // Cleared on every pass, so a registration entered after a heartbeat
                        // timeout needs a fresh SetId before heartbeats resume.
                        this._Registered = false;
                        // Spam the server every X seconds
                        if (DateTime.UtcNow - this._RegMessageSentTime > this._SendRegistrationMessageThreshold)
                        {
                            // The time is recorded before sending, so the next attempt comes 10
                            // seconds after this one.
                            this._RegMessageSentTime = DateTime.UtcNow;
                            this.ProcessRegistration();
                        }

                        // check for log and status upload triggers
                        CheckUploadLogsAndStatus();

                        break;

                    case (int)ProcessStateIDs.Heartbeat:
                        // Test the server every X seconds
                        if (DateTime.UtcNow - this._HeartbeatStartingTime > this._HeartbeatTriggerThreshold)
                        {
                            // ProcessHeartbeat sends a plain heartbeat on five calls and an
                            // acknowledged one on the sixth, switching to HeartbeatResponseWait.
                            this._HeartbeatStartingTime = DateTime.UtcNow;
                            this.ProcessHeartbeat();
                        }

                        // check for log and status upload triggers
                        CheckUploadLogsAndStatus();

                        break;

                    case (int)ProcessStateIDs.HeartbeatResponseWait:
                        // Test the server every X seconds
                        if (DateTime.UtcNow - this._HeartbeatStartingTime > this._HeartbeatTriggerThreshold)
                        {
                            // Example with no reply at all: the count reaches 1, 2, 3 and 4 on
                            // successive 4-second timeouts, each time resending an acked
                            // heartbeat. At 4 it is reset and the machine re-registers, so more
                            // than 16 seconds pass after the first acked heartbeat before it gives
                            // up.
                            this._NoHeartbeatAckCount++;

                            this._Log.Debug($"server has not yet responded (ACKed) to heartbeat: count: {this._NoHeartbeatAckCount}, timestamp: {DateTime.UtcNow}");
                            this._HeartbeatStartingTime = DateTime.UtcNow;

                            // spam the server with ack requests for a while and then give up
                            this._Client.SendHeartbeatWithAck();

                            if (this._NoHeartbeatAckCount > 3)
                            {
                                this._NoHeartbeatAckCount = 0; // reset the running count

                                // have not been able to communicate to server in a while, back to re-registration, just in case the server cant Ack because the sign is not registered with the server
                                this._Log.Info("SignMonitor - giving up waiting for Ack, go back to re-register, just in case the server cant Ack because the sign is not registered with the server");
                                this.SetState(ProcessStateIDs.Registration);
                            }
                        }

                        break;

                    case (int)ProcessStateIDs.StatusRequest:
                        // These one-shot handlers do their work and then return to the resting
                        // state themselves.
                        this.StatusRequest();
                        break;

                    case (int)ProcessStateIDs.UploadScreenshot:
                        this.NudgeUploadScreenshotRequest();
                        break;

                    case (int)ProcessStateIDs.ScreenShotCaptured:
                        // The captured event is left set by the poll below;
                        // HandleScreenShotCaptured tests and resets it before posting the file.
                        HandleScreenShotCaptured();
                        break;

                    case (int)ProcessStateIDs.UploadStatusToZalvatroServices:
                        this.NudgeUploadStatusRequest();
                        break;

                    case (int)ProcessStateIDs.UploadLogs:
                        this.NudgeUploadLogsRequest();
                        break;

                    case (int)ProcessStateIDs.SetConfiguration:
                        ProcessSetConfig();
                        break;

                    case (int)ProcessStateIDs.SetProfileStatus:
                        ProcessSetProfileStatus();
                        break;

                    case (int)ProcessStateIDs.ErrorEncountered:
                        // ErrorEncountered is entered only when ProcessStarted fails to create the
                        // web handler or the client.
                        _Log.Error("SignMonitorStateMachine MainProcessLoop() ErrorEncountered. shutting down thread");
                        RequestExit();
                        break;
                }

                if (this._WaitHandles != null)
                {
                    MiscUtilityFunctions.WaitHandle_WaitAny(this._WaitHandles, this._threadSleepInterval);

                    // Each event is tested with a zero timeout so these checks never block; only
                    // the first signalled one in the chain is handled per pass, and the others
                    // remain set for later passes.
                    if (_ScreenshotUploadCheckEvent.Event.WaitOne(0))
                    {
                        _ScreenshotUploadCheckEvent.Event.Reset();
                        SetState(ProcessStateIDs.UploadScreenshot);
                    }
                    else if (_LogUploadEvent.Event.WaitOne(0))
                    {
                        _LogUploadEvent.Event.Reset();
                        SetState(ProcessStateIDs.UploadLogs);
                    }
                    else if (_StatusUploadToZalvatroServiceEvent.Event.WaitOne(0))
                    {
                        _StatusUploadToZalvatroServiceEvent.Event.Reset();
                        SetState(ProcessStateIDs.UploadStatusToZalvatroServices);
                    }
                    else if (_ScreenShotWasCapturedEvent.Event.WaitOne(0))
                    {
                        // Not reset here; HandleScreenShotCaptured resets it when it posts the
                        // screenshot.
                        SetState(ProcessStateIDs.ScreenShotCaptured);
                    }
                    else if (_SystemConfigUpdateEvent.Event.WaitOne(0))
                    {
                        _SystemConfigUpdateEvent.Event.Reset();
                        // A system config update refreshes the web services handler and reloads
                        // both upload intervals.
                        this._WebServicesHandler.UpdateSystemConfigInfo();
                        CheckUploadIntervals();
                    }

                    // Forwarding the application-wide exit into _exitRequestEvent lets the single
                    // check below end the loop for either source.
                    if (this._GlobalExitEvent != null && this._GlobalExitEvent.Event.WaitOne(0))
                    {
                        this._exitRequestEvent.Set();
                    }

                    if (this._exitRequestEvent.WaitOne(0))
                    {
                        this._exitRequest = true;
                    }
                }
                else
                {
                    // Without handles the pass waits only 1 ms before running again.
                    this._exitRequestEvent.WaitOne(1);
                }
            }

            this._Log.Warn("Exiting SignMonitor Main Loop. Remote Control as well as Status and Log uploads will not be available");
        }

        /// <summary>
        /// Registration completes only when ProcessSetIdRequest successfully answers a SetId
        /// request from the server.
        /// </summary>
        private void ProcessRegistration()
        {
            this._Log.Debug("Sending NeedIdRequest");
            this._Client.SendNeedIdRequest();
        }

        /// <summary>
        /// Called through HeartbeatResponseDelegate. The response content is not examined; any
        /// heartbeat response ends HeartbeatResponseWait through SetRestingState.
        /// </summary>
        private bool ProcessHeartbeatResponse(SignMonitorPacket<HeartbeatResponse> info)
        {
            // Got our heartbeat response, go back to resting state
            this.SetRestingState();

            return true;
        }

        /// <summary>
        /// Counter values 0 to 4 each send a plain heartbeat and increment, so calls 1 to 5 are
        /// plain. Call 6 finds 5, resets to 0, enters HeartbeatResponseWait and sends the acked
        /// heartbeat. The state is set before sending, so a response handled during the send is not
        /// overwritten by the state change.
        /// </summary>
        private void ProcessHeartbeat()
        {
            // don't need to verify a connection most of the time, send the Acked based heartbeat every so often just to verify the path
            if (this._HeartbeatCounter < 5)
            {
                this._HeartbeatCounter++;
                this._Client.SendHeartbeat();
            }
            else
            {
                this._HeartbeatCounter = 0;

                this.SetState(ProcessStateIDs.HeartbeatResponseWait);
                this._Client.SendHeartbeatWithAck();
            }
        }

        /// <summary>
        /// Runs on entering Started. It subscribes the events the loop polls, replaces any previous
        /// client, registers the web services handler in the global container and wires each server
        /// command to a handler here before moving to Registration. An exception while building the
        /// handler or client leads to ErrorEncountered instead.
        /// </summary>
        private void ProcessStarted()
        {
            IMCPSystemEventNotify renrorixSystemEventNotify = this._IGlobalServiceContainer.GetService<IMCPSystemEventNotify>();

            if (renrorixSystemEventNotify != null)
            {
                renrorixSystemEventNotify.Subscribe("ScreenShotUploadEvent", out this._ScreenshotUploadCheckEvent);

                renrorixSystemEventNotify.Subscribe("LogUploadEvent", out this._LogUploadEvent);
                renrorixSystemEventNotify.Subscribe("ScreenShotCapturedEvent", out this._ScreenShotWasCapturedEvent);
                renrorixSystemEventNotify.Subscribe("SignMonitorStateChangeEvent", out this._StateChangedEvent);
                renrorixSystemEventNotify.Subscribe("StatusUploadEvent", out this._StatusUploadToZalvatroServiceEvent);
                renrorixSystemEventNotify.Subscribe("SystemConfigUpdateEvent", out this._SystemConfigUpdateEvent);
            }
            
            // Exits and drops any listener left from an earlier run before a new one is created.
            DestroyClient();

            try
            {
                // make my web services available
                this._WebServicesHandler = new WebServicesHandler(_DataStore, _Log, _SystemConfig);
                if (_WebServicesHandler != null)
                {
                    // Registered as a service so other components can fetch this handler from the
                    // global container.
                    this._IGlobalServiceContainer.AddService(typeof(WebServicesHandler), this._WebServicesHandler);
                }
                
                ClientCommandListener.Logger = this._Log;
                this._Client = new ClientCommandListener(this._IGlobalServiceContainer, this._ServerIpAddress, (ushort)this._ServerPort, this._BindAddress, (ushort)this._ClientSourcePort, this._PlatformTypeId)
                                   {
                                       Log = this._Log
                                   };

                // --- Client Command Handlers
                this._Client.MessageHandler.SetConfigRequestDelegate += ProcessSetConfigRequest;
                // The raw device id bytes from the data store go to the message handler; they are
                // null if "UniqueDeviceID" was missing.
                this._Client.MessageHandler.HardwareMachineId = this._UniqueDeviceIdBytes;
                this._Client.MessageHandler.SetIdRequestDelegate += this.ProcessSetIdRequest;
                this._Client.MessageHandler.HeartbeatResponseDelegate += this.ProcessHeartbeatResponse;
                this._Client.MessageHandler.StatusRequestDelegate += this.ProcessStatusRequest;
                this._Client.MessageHandler.NudgeUploadLogsRequestDelegate += this.ProcessNudgeUploadLogsRequest;
                this._Client.MessageHandler.NudgeUploadStatusRequestDelegate += this.ProcessNudgeUploadStatusRequest;
                this._Client.MessageHandler.NudgeScreenshotRequestDelegate += this.ProcessNudgeUploadScreenshotRequest;
                this._Client.MessageHandler.SetProfileStatusRequestDelegate += this.ProcessSetProfileStatusRequest;
                this._Client.MessageHandler.GetKioskModeRequestDelegate += this.ProcessGetKioskModeRequest;
                this._Client.MessageHandler.SetKioskModeRequestDelegate += this.ProcessSetKioskModeRequest;
                this._Client.MessageHandler.SetPluginListRequestDelegate += ProcessSetPluginListRequest;

                if (_IGlobalServiceContainer != null)
                {
                    // The listener gets the main system config from the global handler;
                    // SystemCfgHandler is also used later by ProcessSetConfig.
                    this.SystemCfgHandler = (SystemConfigHandler) _IGlobalServiceContainer.GetService<ISystemConfigHandler>();
                    _Client.RenrorixConfig = this.SystemCfgHandler.SystemConfigMain;
                }

                this.SetState(ProcessStateIDs.Registration);
            }
            catch (Exception ex)
            {
                this._Log.Debug($"Cannot start ClientCommandListener. serverIPAddress: {this._ServerIpAddress}, BindAddress: {this._BindAddress}, clientSourcePort: {this._ClientSourcePort}", ex);
                this.SetState(ProcessStateIDs.ErrorEncountered);
            }
        }

        /// <summary>
        /// Signals the screenshot-upload event, then asks the game engine to clear its capture
        /// texture and write a new capture to ScreenShot.png in the preferred app directory.
        /// HandleScreenShotCaptured posts that file later, so both must use the same path. Errors
        /// are swallowed and the resting state is always restored.
        /// </summary>
        private void NudgeUploadScreenshotRequest()
        {
            try
            {
                _ScreenshotUploadCheckEvent.TriggerEvent();
                _Log.Debug("NudgeUploadScreenshotRequest()");
                if (this._IGlobalServiceContainer.GetService<IMCPGameEngine>() is RENRORIXGameEngine renrorixEngine)
                {
                    renrorixEngine.ClearScreenCapTexture();
                    renrorixEngine.CaptureScreenShot(Path.Combine(MiscUtilityFunctions.GetPreferredAppDirectory(), "ScreenShot.png"));
                }
            }
            catch
            {
            }
            finally
            {
                SetRestingState();
            }
        }

        /// <summary>
        /// Uploads logs under the device id string and ignores failures. It is also called from
        /// CheckUploadLogsAndStatus while in Registration or Heartbeat, so the resting state is
        /// restored only for the UploadLogs state. Otherwise each timed upload would re-run
        /// SetState, logging a change and firing the state-changed event.
        /// </summary>
        private void NudgeUploadLogsRequest()
        {
            try
            {
                this._Log.Debug("NudgeUploadLogsRequest()");
                this._WebServicesHandler.UploadLogs(_UniqueDeviceId);
            }
            catch (Exception)
            {
            }
            finally
            {
                if (_currentState == (int)ProcessStateIDs.UploadLogs)
                {
                    SetRestingState();
                }
            }
        }

        private void NudgeUploadStatusRequest()
        {
            try
            {
                SignageStatus status = this.SignInfo.GetSignStatus();
                status.IpAddress = this._BindAddress.ToString();

                this._Log.Debug("NudgeUploadStatusRequest()");
                this._WebServicesHandler.UploadStatus(status);
            }
            catch
            {
            }
            finally
            {
                if (_currentState == (int)ProcessStateIDs.UploadStatusToZalvatroServices)
                {
                    SetRestingState();
                }
            }
        }

        /// <summary>
        /// Answers a status request received earlier. The status is serialized as XML into a byte
        /// array and sent to the endpoint and transaction id saved by ProcessStatusRequest.
        /// Failures are logged, and the resting state is restored either way.
        /// </summary>
        private void StatusRequest()
        {
            try
            {
                SignageStatus status = this.SignInfo.GetSignStatus();

                byte[] statusBytes;
                XmlSerializer serializer = SerializerBuilder.GetSerializer(typeof(SignageStatus), "SignageStatus");
                using (MemoryStream ms = new MemoryStream())
                {
                    using (XmlWriter xmlWriter = XmlWriter.Create(ms))
                    {
                        serializer.Serialize(xmlWriter, status);
                        statusBytes = ms.ToArray();
                    }
                }

                _Client.ProcessStatusRequest(_RequestEndpoint, _RequestTransactionId, statusBytes);
            }
            catch (Exception ex)
            {
                this._Log.Error("Exception trying to process StatusRequest", ex);
            }
            finally
            {
                SetRestingState();
            }
        }

        /// <summary>
        /// Runs as the listener's StatusRequestDelegate. It records where to reply and switches
        /// state; StatusRequest builds the reply on the loop thread on a later pass.
        /// </summary>
        public bool ProcessStatusRequest(SignMonitorPacket<SignRequest> request)
        {
            _RequestEndpoint = request.SenderEndpoint;
            _RequestTransactionId = request.SignMessage.TransactionId;

            this.SetState(ProcessStateIDs.StatusRequest);
            return true;
        }

        /// <summary>
        /// Only signals a local event; the loop's poll turns it into the UploadLogs state after its
        /// next wait, and the status nudge below works the same way for status uploads.
        /// </summary>
        public bool ProcessNudgeUploadLogsRequest(SignMonitorPacket<SignRequest> request)
        {
            _LogUploadEvent.TriggerLocalEvent();
            return true;
        }

        public bool ProcessNudgeUploadStatusRequest(SignMonitorPacket<SignRequest> request)
        {
            _StatusUploadToZalvatroServiceEvent.TriggerLocalEvent();
            return true;
        }

        /// <summary>
        /// Switches state directly and also signals the screenshot-upload event, which the loop's
        /// poll sees after its wait.
        /// </summary>
        public bool ProcessNudgeUploadScreenshotRequest(SignMonitorPacket<SignRequest> request)
        {
            this.SetState(ProcessStateIDs.UploadScreenshot);
            _ScreenshotUploadCheckEvent.TriggerLocalEvent();
            return true;
        }

        /// <summary>
        /// Marks the sign registered only if the id response was sent; otherwise it stays in
        /// Registration and keeps asking every 10 seconds. The listener is always told true.
        /// </summary>
        public bool ProcessSetIdRequest(SignMonitorPacket<SignRequest> info)
        {
            if (this._Client.SendAssignIdResponse(info))
            {
                _Registered = true;
                this.SetRestingState();
            }

            return true;
        }

        /// <summary>
        /// Applies a pushed system config. If its hash shows no change, nothing happens. If it
        /// differs only in the deployment list, the deployment data is updated, saved and
        /// redeployed in place. Any other difference stores the new bytes and kills the process,
        /// which is logged as a restart.
        /// </summary>
        private void ProcessSetConfig()
        {
            if (_DownloadedSystemConfigBytes != null)
            {
                SystemCfgHandler.GetNewWorkingCopy();

                SystemConfig downloadedSysCfg = MiscUtilityFunctions.GetClass<SystemConfig>(_DownloadedSystemConfigBytes, _Log);
                if (SystemCfgHandler.CheckForChange(downloadedSysCfg.GetSystemConfigHash()))
                {
                    if (SystemCfgHandler.CompareConfigsWithoutDeploymentList(_DownloadedSystemConfigBytes))
                    {
                        SystemCfgHandler.UpdateDeploymentData(downloadedSysCfg);
                        SystemCfgHandler.SaveAndNotifyChanges();
                        SystemCfgHandler.RedeployActiveDeployment();
                    }
                    else
                    {
                        SystemCfgHandler.SystemConfigMain.SystemConfigBytes = _DownloadedSystemConfigBytes;
                        _Log.Info("Restart after system config changes were pushed");
                        MiscUtilityFunctions.KillProcess(_Log, true);
                    }
                }
            }

            SetRestingState();
        }

        /// <summary>
        /// Replaces all stored preferences with the pushed "(global)" persisted variables. Existing
        /// keys are recorded first so each can be announced as changed after the editor's Clear.
        /// The new values are put, committed, and each new key is announced. Android applies Clear
        /// before the puts when Commit runs, so the new values survive it.
        /// </summary>
        private void ProcessSetProfileStatus()
        {
            if (_DownloadedProfileStatusBytes != null)
            {
                ProfileStatus status = MiscUtilityFunctions.GetClass<ProfileStatus>(_DownloadedProfileStatusBytes, _Log);

                IDictionary<string, object> globalValues = status.PersistedVariables["(global)"];

                var existingKeys = new List<string>();
                foreach (var key in _PreferencesManager.All)
                {
                    existingKeys.Add(key.Key);
                }

                _PreferencesEditor.Clear();

                foreach (var key in existingKeys)
                {
                    _SystemVariableContainer.TriggerVariableChange(key, null);
                }

                var newKeys = new List<string>();
                foreach (var kvp in globalValues)
                {
                    // Values are stored through ToString, so a number such as 5 is saved as "5".
                    _PreferencesEditor.PutString(kvp.Key, globalValues[kvp.Key].ToString());

                    newKeys.Add(kvp.Key);
                }

                _PreferencesEditor.Commit();

                foreach (var key in newKeys)
                {
                    _SystemVariableContainer.TriggerVariableChange(key, null);
                }
            }

            SetRestingState();
        }

        private void ExitCallback(string btnText, int returnCode)
        {
            _Log.DebugFormat("ExitCallback, Return Code: {0}, button Text {1}", returnCode, btnText);

            if (string.Compare(btnText, "Ok", StringComparison.OrdinalIgnoreCase) == 0)
            {
                _Log.Info("Restart after system config changes were pushed");
                MiscUtilityFunctions.KillProcess(_Log, true);
            }
            else if (string.Compare(btnText, "Cancel", StringComparison.OrdinalIgnoreCase) == 0)
            {
                _Log.Debug("Cancel restart after system config changes were pushed");
            }
            else
            {
                _Log.DebugFormat("Unknown return code: {0}", returnCode);
            }
        }
         
        /// <summary>
        /// Nothing happens until the sequencer reports the packet complete. Then the payload is
        /// kept, the listener replies, and the machine enters SetConfiguration so the config is
        /// applied on the loop thread. Returns false for incomplete packets or on an exception.
        /// </summary>
        public bool ProcessSetConfigRequest(SignMonitorPacket<SignPayloadRequest> request)
        {
            bool completed = false;
            try
            {
                if (_Client.Sequencer.CompletePacket(request))
                {
                    _DownloadedSystemConfigBytes = request.SignMessagePayload;

                    _Client.ProcessSetConfigRequest(request);
                  
                    completed = true;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Exception while attempting function: ProcessSendStatusRequest:", ex);
            }

            if (completed)
            {
                SetState(ProcessStateIDs.SetConfiguration);
            }

            return completed;
        }

        /// <summary>
        /// Completes and replies like the other payload handlers, then deserializes the payload as
        /// a PluginList and saves it as PluginList.xml in the plugin config directory. A parse or
        /// save error is only logged and still returns true, because the reply was already sent. No
        /// state change follows.
        /// </summary>
        public bool ProcessSetPluginListRequest(SignMonitorPacket<SignPayloadRequest> request)
        {
            bool completed = false;
            try
            {
                if (_Client.Sequencer.CompletePacket(request))
                {
                    var updatedPluginListBytes = request.SignMessagePayload;

                    _Client.ProcessSetPluginListRequest(request);

                    completed = true;

                    try
                    {
                        using (var memoryStream = new MemoryStream(updatedPluginListBytes))
                        {
                            XmlSerializer pluginListSerializer = SerializerBuilder.GetSerializer(typeof(PluginList), "PluginList");
                            PluginList newPluginList = (PluginList)pluginListSerializer.Deserialize(memoryStream);

                            newPluginList.SavePluginList(Path.Combine(_SystemConfig.FullPluginConfigDirectory, "PluginList.xml"));
                        }
                    }
                    catch (Exception ex)
                    {
                        _Log.Error(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Exception while attempting function: ProcessSetPluginListRequest:", ex);
            }

            return completed;
        }

        /// <summary>
        /// Same pattern as the SetConfig handler; ProcessSetProfileStatus applies the stored
        /// payload on the loop thread.
        /// </summary>
        public bool ProcessSetProfileStatusRequest(SignMonitorPacket<SignPayloadRequest> request)
        {
            bool completed = false;
            try
            {
                if (_Client.Sequencer.CompletePacket(request))
                {
                    _DownloadedProfileStatusBytes = request.SignMessagePayload;

                    _Client.ProcessSetProfileStatusRequest(request);

                    completed = true;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Exception while attempting function: ProcessSendProfileStatusRequest:", ex);
            }

            if (completed)
            {
                SetState(ProcessStateIDs.SetProfileStatus);
            }

            return completed;
        }

        /// <summary>
        /// Reports whether lock task mode is enabled, or false when no ICosuService is registered,
        /// and returns whether the listener's reply succeeded.
        /// </summary>
        public bool ProcessGetKioskModeRequest(SignMonitorPacket<SignRequest> request)
        {
            bool completed = false;
            try
            {
                bool currentIsLocked = false;
                if (_PluginServices != null && _PluginServices.GlobalServiceContainer != null)
                {
                    if (_PluginServices.GlobalServiceContainer.GetService(typeof(ICosuService)) is ICosuService service)
                    {
                        currentIsLocked = service.Enabled();
                    }
                }

                if (_Client.ProcessGetKioskModeRequest(request, currentIsLocked))
                {
                    completed = true;
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Exception while attempting function: ProcessSeKioskModeRequest:", ex);
            }

            return completed;
        }

        /// <summary>
        /// The first payload byte is read as a bool, so any non-zero byte means true. The result
        /// sent back is the service's answer, or false when no ICosuService is registered.
        /// </summary>
        public bool ProcessSetKioskModeRequest(SignMonitorPacket<SignPayloadRequest> request)
        {
            bool completed = false;
            try
            {
                if (_Client.Sequencer.CompletePacket(request))
                {
                    bool newState = BitConverter.ToBoolean(request.SignMessagePayload, 0);

                    var response = false;

                    _Log?.Debug($"SignMonitorStateMachine - Setting cosu service: {newState}");

                    if (_PluginServices?.GlobalServiceContainer?.GetService(typeof(ICosuService)) is ICosuService service)
                    {
                        response = service.SetLockTaskMode(newState);
                    }

                    if (_Client.ProcessSetKioskModeRequest(request, response))
                    {
                        completed = true;
                    }
                }
            }
            catch (Exception ex)
            {
                _Log?.Error("Exception while attempting function: ProcessSeKioskModeRequest:", ex);
            }

            return completed;
        }

        private void DestroyClient()
        {
            if (this._Client != null)
            {
                this._Client.Exit();
                this._Client = null;
            }
        }

        /// <summary>
        /// Reports the current state number together with its enum name.
        /// </summary>
        protected override void GetCurrentStateInner(out int stateId, out string stateDescription)
        {
            stateId = this._currentState;
            stateDescription = this.GetStateDescription(this._currentState);
        }

        /// <summary>
        /// Maps a state number to its enum member name, so 3 gives "Heartbeat".
        /// </summary>
        protected string GetStateDescription(int stateId)
        {
            string desc = "Unknown";
            try
            {
                desc = Enum.GetName(typeof(ProcessStateIDs), stateId);
            }
            catch (Exception ex)
            {
                this._Log.Error("Deployment " + this._SignMonitorInstance + " Exception in determining state " + stateId + ". ", ex);
            }

            return desc;
        }

        /// <summary>
        /// The get unique device id.
        /// </summary>
        /// <param name="store">
        /// The store.
        /// </param>
        private void GetUniqueDeviceId(IDataStore store)
        {
            // Without a "UniqueDeviceID" item, both id fields keep their previous values, which
            // are null at first.
            IDSItem item;
            if (store.GetItem("UniqueDeviceID", out item, false) && (item != null))
            {
                this._UniqueDeviceIdBytes = item.Payload as byte[];
                this._UniqueDeviceId = GetUniqueHardwareIdAsString();
            }
        }

        /// <summary>
        /// The get network bind adapter.
        /// </summary>
        /// <param name="store">
        /// The store.
        /// </param>
        private void GetNetworkBindAdapter(IDataStore store)
        {
            string bindAdapter = string.Empty;
            IDSItem item;
            if (store.GetItem("NetworkBindAdapter", out item, false) && (item != null))
            {
                bindAdapter = item.Payload as string;
            }

            // The field is set before TryParse because a failed parse sets bindAddress to null; a
            // parseable string replaces IPAddress.Any, while an empty or unparseable one leaves
            // it.
            var bindAddress = IPAddress.Any;
            this._BindAddress = bindAddress;
            if (!string.IsNullOrEmpty(bindAdapter) && IPAddress.TryParse(bindAdapter, out bindAddress))
            {
                this._BindAddress = bindAddress;
            }
        }

        /// <summary>
        /// Posts the captured screenshot only if the captured event is still set, resetting it
        /// first so one capture is posted once. Open or post errors are logged and the resting
        /// state is restored; if the event is not set, the state is left unchanged for the next
        /// pass.
        /// </summary>
        private void HandleScreenShotCaptured()
        {
            if ((_ScreenShotWasCapturedEvent != null) && _ScreenShotWasCapturedEvent.Event.WaitOne(0))
            {
                _ScreenShotWasCapturedEvent.Event.Reset();

                string screenShotFile = Path.Combine(MiscUtilityFunctions.GetPreferredAppDirectory(), "ScreenShot.png");

                try
                {
                    using (FileStream fileSrc = File.Open(screenShotFile, FileMode.Open, FileAccess.Read))
                    {
                        _WebServicesHandler.PostScreenshot(_UniqueDeviceId, fileSrc, screenShotFile);
                    }
                }
                catch (Exception ex)
                {
                    Logging.Logger?.Error(ex);
                }

                SetRestingState();
            }
        }

        /// <summary>
        /// Lowercase hex of the device id bytes with the dashes removed. For 16 bytes whose last 8
        /// are zero, the hex is "0123456789abcdef" followed by sixteen zeros, the tail parses as 0,
        /// and only "0123456789abcdef" is returned.
        /// </summary>
        public string GetUniqueHardwareIdAsString()
        {
            string result = string.Empty;
            if (_UniqueDeviceIdBytes != null)
            {
                result = BitConverter.ToString(_UniqueDeviceIdBytes).Replace("-", "").ToLower();

                if (result.Length >= 32)
                {
                    // ulong.TryParse accepts only decimal digits, so a tail containing any a–f
                    // character fails to parse and the full string is kept; a tail such as
                    // "0000000000000001" parses as 1 and is kept too.
                    if (ulong.TryParse(result.Substring(16, 16), out var compare))
                    {
                        if (compare == 0)
                        {
                            result = result.Substring(0, 16);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The state-changed event is null until ProcessStarted subscribes it, so early transitions
        /// such as the one to Started only update the data store.
        /// </summary>
        private void SetDataStoreState(string currentState)
        {
            if (this._CurrentStateDsi == null)
            {
                if (!this._DataStore.GetItem("SignMonitorCurrentState", out this._CurrentStateDsi, false))
                {
                    this._CurrentStateDsi = new DSItem(currentState);
                    this._DataStore.AddItem("SignMonitorCurrentState", ref this._CurrentStateDsi);
                }
                else
                {
                    this._CurrentStateDsi.Payload = currentState;
                }
            }
            else
            {
                this._CurrentStateDsi.Payload = currentState;
            }

            this._StateChangedEvent?.TriggerEvent();
        }

        /// <summary>
        /// The check upload logs and status.
        /// </summary>
        private void CheckUploadLogsAndStatus()
        {
            // is it time to send the log?
            if (DateTime.UtcNow - GameInterface.SignMonitorConfiguration.Configuration.LastLogUploadTime > this._SendLogsUpdateInterval)
            {
                // The time is saved before uploading, so the next upload is due one interval after
                // this attempt even if the upload fails. For example, with a 5-minute interval and
                // the last upload 6 minutes ago, this pass uploads and the next is due 5 minutes
                // from now; saving the configuration keeps the schedule across restarts.
                GameInterface.SignMonitorConfiguration.Configuration.LastLogUploadTime = DateTime.UtcNow;
                GameInterface.SignMonitorConfiguration.Save();
                this.NudgeUploadLogsRequest();
            }

            // is it time to send the status?
            if (DateTime.UtcNow - GameInterface.SignMonitorConfiguration.Configuration.LastStatusUploadTime > this._SendStatusUpdateInterval)
            {
                // Status uploads follow the same rule with their own timestamp and interval.
                GameInterface.SignMonitorConfiguration.Configuration.LastStatusUploadTime = DateTime.UtcNow;
                GameInterface.SignMonitorConfiguration.Save();
                this.NudgeUploadStatusRequest();
            }
        }

        /// <summary>
        /// The update monitor update intervals.
        /// </summary>
        private void CheckUploadIntervals()
        {
            // Called from Init and again after a system config update.
            this.CheckLogUpdateInterval();
            this.CheckStatusUpdateInterval();
        }

        /// <summary>
        /// The check log update interval.
        /// </summary>
        private void CheckLogUpdateInterval()
        {
            // A "LogUploadInterval" data store item takes precedence and must hold a TimeSpan. If
            // neither that item nor a system config exists, the previous interval is kept.
            if (this._DataStore.GetItem("LogUploadInterval", out this._LogUpdateIntervalDsi, false))
            {
                this._SendLogsUpdateInterval = (TimeSpan)this._LogUpdateIntervalDsi.Payload;
            }
            else if (this._SystemConfig != null)
            {
                // Until the logger settings are saved the data store holds no interval; the configured one (ms) applies.
                this._SendLogsUpdateInterval = new TimeSpan(0, 0, 0, 0, this._SystemConfig.Loggers.LoggerDebug.LogUploadInterval);
            }
        }

        /// <summary>
        /// The check status update interval.
        /// </summary>
        private void CheckStatusUpdateInterval()
        {
            // Same precedence for status uploads: the "StatusUploadInterval" item wins, otherwise
            // the configured milliseconds are used, so 60000 becomes one minute.
            if (this._DataStore.GetItem("StatusUploadInterval", out this._StatusUpdateIntervalDsi, false))
            {
                this._SendStatusUpdateInterval = (TimeSpan)this._StatusUpdateIntervalDsi.Payload;
            }
            else if (this._SystemConfig != null)
            {
                this._SendStatusUpdateInterval = new TimeSpan(0, 0, 0, 0, this._SystemConfig.StatusUploadInterval);
            }
        }

        /// <summary>
        /// The resting state is Heartbeat once registered and Registration otherwise; every
        /// one-shot state returns here.
        /// </summary>
        private void SetRestingState()
        {
            SetState(_Registered ? ProcessStateIDs.Heartbeat : ProcessStateIDs.Registration);
        }
        #endregion
    }
}
