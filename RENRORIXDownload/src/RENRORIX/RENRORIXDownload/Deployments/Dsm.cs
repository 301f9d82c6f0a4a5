/*
 * Runs a polling state machine on its own thread that registers a deployment URL with the asset
 * manager, waits for the downloaded file, compares its MD5 hash, deserializes it into a
 * DeploymentData model, translates it and saves the result to _TranslationFile. MainProcessLoop
 * dispatches on _currentState once per pass and then blocks on the wait-handle set and sleep
 * interval that SetState prepared for the new state, so every state change must go through
 * SetState for the wait to match the state. Results are published through the shared
 * CacheDeploymentInfo, which is kept in the IDataStore under a name derived from the deployment's
 * machine name, and through system events. Most virtual hooks (GetDeploymentUrl, LoadParameters,
 * hash load and save, success tracking) do nothing or return defaults here. Re-deployment and
 * application-exit system events can cut any wait short.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Serialization;
using SerializerBuilder = CommonShared.SerializerBuilder;
using ContentManager.DataModel;
using RENRORIX.Contracts;
using RENRORIX.Engine;
using static Logging;

namespace RENRORIX.RENRORIXDownload.Deployments
{
    /// <summary>
    /// Each instance takes a sequence number from the static counter; it appears in log lines, the
    /// thread name and the default translation event name.
    /// </summary>
    public class Dsm : BaseStateMachine, IDisposable
    {
        /// <summary>
        /// Next instance number: it starts at 1 and each constructor takes the current value and
        /// increments it, so the first instance is 1 and the second is 2.
        /// </summary>
        private static int _SDeployInstance = 1;

        /// <summary>
        /// Copied onto the translator in ProcessDeployTranslation before Translate runs.
        /// </summary>
        public virtual string ResourceServer { get; set; }

        public IMCPServiceContainer GlobalServiceContainer { get; set; }

        /// <summary>
        /// Holds the last deployment MD5; SameDeploymentHash compares the downloaded file against
        /// it, and it is reset with an empty initial hash after a failure before any success and on
        /// a URL change.
        /// </summary>
        public ZalvatroDeploymentHash DeploymentSourceHasher = new ZalvatroDeploymentHash();

        /// <summary>
        /// Computed lazily: the first read while the field is null or empty calls
        /// GetGenericTranslationName, giving "DSMTranslation_DSMDeploy3" for instance 3 by default;
        /// assigning null or empty makes the next read compute it again.
        /// </summary>
        public virtual string TranslationGenericEventName
        {
            get
            {
                if (string.IsNullOrEmpty(_TranslationGenericEventName))
                    _TranslationGenericEventName = GetGenericTranslationName();
                return _TranslationGenericEventName;
            }

            set { _TranslationGenericEventName = value; }
        }

        public string DynamicUrlString { get; set; }

        protected IMCPSystemEventNotify _SystemEventNotify;
        protected IDataStore _DataStore;

        /// <summary>
        /// Lives from ProcessDeployTranslation to ProcessScriptSave and is released after a
        /// successful save.
        /// </summary>
        private TranslateDeploymentData _Translator;

        /// <summary>
        /// Path the translated script is written to; the waiting and invalid-deployment resources
        /// are also copied over this same file.
        /// </summary>
        protected string _TranslationFile;
        /// <summary>
        /// Tracks what _TranslationFile currently holds; it decides the status code published by
        /// TranslationChanged and whether the hash check may skip translation.
        /// </summary>
        protected TranslationFileState _TranslationFileState;
        protected string _TranslationGenericEventName;
        protected readonly int _DeploymentInstance;
        /// <summary>
        /// Millisecond intervals (Thread.Sleep takes OneTimeWorkSleepInterval directly): the
        /// default wait is 200000 ms, or 200 s, and the short intervals are 1 s.
        /// </summary>
        protected const int DefaultSleepInterval = 200000;
        protected const int RequestDeploymentSleepInterval = 1000;
        protected const int OneTimeWorkSleepInterval = 1000;
        /// <summary>
        /// Seconds after entering DeploymentRequested: at 120 s the request times out, and at 5 s
        /// the waiting placeholder is shown if nothing has been downloaded yet.
        /// </summary>
        protected const int DownloadingTimeoutSeconds = 120;
        protected const int DownloadWaitingScriptSeconds = 5;

        /// <summary>
        /// Handles the loop waits on after each pass; null means the loop only pauses 1 ms, so the
        /// processing states run back to back.
        /// </summary>
        private WaitHandle[] _WaitHandles;

        protected IMCPSystemEvent _GlobalExitEvent;
        protected IMCPSystemEvent _CheckDeploymentEvent;

        /// <summary>
        /// DateTime.MaxValue means no deadline is armed; SetState arms both when it enters
        /// DeploymentRequested.
        /// </summary>
        protected DateTime _DownloadingTimeOutAt = DateTime.MaxValue;
        protected DateTime _RequestWaitTimeOutAt = DateTime.MaxValue;
        /// <summary>
        /// Set once a downloaded file with a path reaches processing; it chooses the recovery path
        /// in ErrorEncountered and suppresses the waiting placeholder.
        /// </summary>
        protected bool _SuccessfulDownloadOnce;
        /// <summary>
        /// Cleared by StateMachineStartupComplete, so the startup notification fires only once
        /// through WaitingSoCheckEvents.
        /// </summary>
        private bool _FirstDeployment = true;
        protected bool _DownloadDeployment = true;
        /// <summary>
        /// Shared record of the current state, translation storage and data model; it is what gets
        /// stored in the data store.
        /// </summary>
        protected CacheDeploymentInfo _CacheDeploymentInfo;
        /// <summary>
        /// True when the URL is retrieved over Ftp; it selects the "SftpDeploymentData" serializer
        /// and is passed on to Translate.
        /// </summary>
        protected bool _ZalvatroServicesDeployment;

        protected const string InvalidDeploymentResouce = "InvalidDeployment";
        protected const string Wait4DeploymentResouce = "Waiting4Deployment";

        /// <summary>
        /// Set by CheckForDeploymentUrlChange, passed to Register on the next ProcessStarted, then
        /// cleared.
        /// </summary>
        protected bool _UrlChanged = false;

        protected virtual string LogDeploymentInfo
        {
            // Fixed text written into the deployment URL log line in ProcessStarted.
            get { return "Put path allowed if censored."; }
        }

        /// <summary>
        /// Ticket from the asset manager giving the downloaded file's storage (path and error
        /// status) and its update event; it is disposed before each new registration.
        /// </summary>
        protected IAssetTicket _DeployFileTicket;

        /// <summary>
        /// The loop dispatches on these numeric values. The aliases below share values, and
        /// Enum.GetName may return either name for a shared value, so logged state names can show
        /// an alias.
        /// </summary>
        public enum ProcessStateIDs
        {
            Uninitialized = 0,
            Started = 1,
            Stalled = 2,
            DeploymentRequested = 3,
            DeploymentRequestedTimeout = 4,
            ProcessDeployment = 5,
            ProcessCrc = 6,
            ProcessTranslation = 7,
            ProcessTranslationSave = 8,
            UpdateDetermination = 9,
            HashSave = 10,
            FailedToRetrieveUpdatedDeployment = 11,
            UpdateInterval = 12,
            ErrorEncountered = 13,
            DeploymentParkedBadUrl = 14,

            // Names the deployment status icon uses: download, the processing steps, errors, an
            // unchanged deployment (the hash check goes straight to the update interval) and the
            // update interval every check ends in, shown by what came just before it (a failed
            // retrieval keeps the failure until a later check succeeds).
            ProcessStart = DeploymentRequested,
            ProcessCSQF = ProcessDeployment,
            FilterPartsSuccessNoChange = ProcessCrc,
            ProcessDebug = ProcessTranslation,
            ProcessELB = ProcessTranslationSave,
            ProcessText = UpdateDetermination,
            ProcessTextComplete = HashSave,
            ItemSPLError = FailedToRetrieveUpdatedDeployment,
            FilterPartsSuccessNoChangeComplete = UpdateInterval,
            ProcessingError = ErrorEncountered,
            ItemSPLUrlError = DeploymentParkedBadUrl
        }

        /// <summary>
        /// What _TranslationFile holds; it stays Unknown until the first save or placeholder write.
        /// </summary>
        protected enum TranslationFileState
        {
            Unknown,
            TranslatedDeployment,
            Waiting,
            InvalidDeployment
        }

        /// <summary>
        /// Services are resolved and the exit event subscribed here, but the re-deployment event
        /// only in Start, so until then ConfigureWaitExitEvents builds the two-handle set.
        /// </summary>
        public Dsm(IMCPServiceContainer globalServiceContainer)
        {
            GlobalServiceContainer = globalServiceContainer;
            _SystemEventNotify = GlobalServiceContainer.GetService<IMCPSystemEventNotify>();
            _DataStore = GlobalServiceContainer.GetService<IDataStore>();
            _DeploymentInstance = _SDeployInstance++;
            _currentState = (int)ProcessStateIDs.Uninitialized;
            _threadSleepInterval = DefaultSleepInterval;
            _CacheDeploymentInfo = new CacheDeploymentInfo(this);
            ConfigureGlobalExitEvent();
        }

        /// <summary>
        /// Initialize the machine
        /// </summary>
        private void InitializeMachine()
        {
            LoadParameters();
            try
            {
                ProcessHashLoad();
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
            SetState(ProcessStateIDs.Started);
        }

        /// <summary>
        /// Disposes and forgets the current ticket so the next registration starts from a fresh
        /// one.
        /// </summary>
        private void DestroyTicket()
        {
            if (_DeployFileTicket != null)
            {
                _DeployFileTicket.Dispose();
                _DeployFileTicket = null;
            }
        }

        /// <summary>
        /// Subscribes to the re-deployment event before handing over to base.Start.
        /// </summary>
        public override bool Start()
        {
            ConfigureCheckDeployParamsEvent();
            return base.Start();
        }

        /// <summary>
        /// Leaves an already named thread alone and otherwise names it with the instance number.
        /// </summary>
        protected override void SetThreadName(Thread thread)
        {
            if (thread.Name == null)
                thread.Name = $"Deployment Download State Machine Thread {_DeploymentInstance}";
        }

        /// <summary>
        /// StateChanged runs only when the state really changes, but the sleep interval and wait
        /// handles are rebuilt on every call; for example, re-entering DeploymentRequested re-arms
        /// both deadlines to now plus 120 s and now plus 5 s.
        /// </summary>
        protected void SetState(ProcessStateIDs state)
        {
            SetStateDebugMessage(state);

            if ((int)state != _currentState)
            {
                _currentState = (int)state;
                StateChanged();
            }

            // Every call starts from the 200 s default; only the states below that need a
            // different interval override it.
            _threadSleepInterval = DefaultSleepInterval;
            switch (state)
            {
                // Stalled waits only on exit and re-deployment events, with a 1 s first wait.
                case ProcessStateIDs.Stalled:
                    ConfigureWaitExitEvents();
                    _threadSleepInterval = OneTimeWorkSleepInterval;
                    break;

                // Including the ticket's update event lets a finished download wake the loop
                // early, and the 1 s interval makes the timeout checks run about once per second.
                case ProcessStateIDs.DeploymentRequested:
                    _threadSleepInterval = RequestDeploymentSleepInterval;
                    _DownloadingTimeOutAt = DateTime.UtcNow.AddSeconds(DownloadingTimeoutSeconds);
                    _RequestWaitTimeOutAt = DateTime.UtcNow.AddSeconds(DownloadWaitingScriptSeconds);
                    ConfigureWaitAllEvents();
                    break;

                // After a timeout the update event is no longer in the wait set, so the asset
                // status is polled only every 200 s or when a re-deployment event arrives.
                case ProcessStateIDs.DeploymentRequestedTimeout:
                    ConfigureWaitExitEvents();
                    break;

                // Processing states clear the handles so the next step runs after a 1 ms pause.
                case ProcessStateIDs.Started:
                case ProcessStateIDs.ProcessDeployment:
                case ProcessStateIDs.ProcessCrc:
                case ProcessStateIDs.ProcessTranslation:
                case ProcessStateIDs.ProcessTranslationSave:
                case ProcessStateIDs.UpdateDetermination:
                case ProcessStateIDs.HashSave:
                case ProcessStateIDs.FailedToRetrieveUpdatedDeployment:
                    _WaitHandles = null;
                    break;

                // Between checks the loop sleeps up to 200 s unless an exit, re-deployment or
                // asset update event wakes it.
                case ProcessStateIDs.UpdateInterval:
                    ConfigureWaitAllEvents();
                    break;

                case ProcessStateIDs.ErrorEncountered:
                    ConfigureWaitAllEvents();
                    _threadSleepInterval = OneTimeWorkSleepInterval;
                    break;

                case ProcessStateIDs.DeploymentParkedBadUrl:
                    ConfigureWaitAllEvents();
                    _threadSleepInterval = OneTimeWorkSleepInterval;
                    break;

                default:
                    ConfigureWaitExitEvents();
                    break;
            }
        }

        /// <summary>
        /// Restores the 200 s wait only if the pass left the state unchanged. Example: entering
        /// Stalled sets 1000 ms, so the first wait is 1 s; the next Stalled pass with no event
        /// resets it to 200000 ms, so later waits last up to 200 s.
        /// </summary>
        protected void ResetNormalEventWaitTime(int state)
        {
            if (state == _currentState)
            {
                _threadSleepInterval = DefaultSleepInterval;
            }
        }

        private void SetStateDebugMessage(ProcessStateIDs state)
        {
            Logger.InfoFormat("**** Deployment {0}:  Change state from {1} to {2}\n\n", _DeploymentInstance, GetStateDescription(_currentState), GetStateDescription((int)state));
        }

        /// <summary>
        /// When the re-deployment event exists it is added as a third handle; the loop ignores
        /// which handle woke it.
        /// </summary>
        protected virtual void ConfigureWaitExitEvents()
        {
            if (_CheckDeploymentEvent?.Event != null)
            {
                _WaitHandles = new WaitHandle[]
                {
                    _exitRequestEvent,
                    _GlobalExitEvent.Event,
                    _CheckDeploymentEvent.Event
                };
            }
            else
            {
                _WaitHandles = new WaitHandle[]
                {
                    _exitRequestEvent,
                    _GlobalExitEvent.Event
                };
            }
        }

        /// <summary>
        /// Adds the ticket's update event when there is one, and otherwise falls back to the
        /// exit-only set.
        /// </summary>
        protected virtual void ConfigureWaitAllEvents()
        {
            if (_DeployFileTicket?.AssetUpdatEvent?.Event != null)
            {
                if (_CheckDeploymentEvent?.Event != null)
                {
                    _WaitHandles = new WaitHandle[]
                    {
                        _exitRequestEvent,
                        _GlobalExitEvent.Event,
                        _CheckDeploymentEvent.Event,
                        _DeployFileTicket.AssetUpdatEvent.Event
                    };
                }
                else
                {
                    _WaitHandles = new WaitHandle[]
                    {
                        _exitRequestEvent,
                        _GlobalExitEvent.Event,
                        _DeployFileTicket.AssetUpdatEvent.Event
                    };
                }
            }
            else
            {
                ConfigureWaitExitEvents();
            }
        }

        protected override void MainProcessLoop()
        {
            Logger.Info("Starting Deployment Main Loop");
            try
            {
                while (!_exitRequest)
                {
                    // Clearing the local exit event each pass keeps an earlier signal from ending
                    // the coming wait at once; the _exitRequest flag still decides whether the
                    // loop ends.
                    _exitRequestEvent.Reset();

                    // The state at the start of the pass, so ResetNormalEventWaitTime can tell
                    // whether this pass changed it.
                    int oldState = _currentState;
                    switch (_currentState)
                    {
                        case (int)ProcessStateIDs.Uninitialized:
                            InitializeMachine();
                            break;

                        case (int)ProcessStateIDs.Started:
                            // A pending re-deployment event takes precedence;
                            // CheckingDeploymentParams then sets the next state itself, so
                            // ProcessStarted is skipped.
                            if (!CheckingDeploymentParams())
                            {
                                ProcessStarted();
                            }
                            break;

                        case (int)ProcessStateIDs.Stalled:
                            // Polled with zero timeout and reset before reinitializing, so one
                            // signal restarts the sequence once.
                            if (_CheckDeploymentEvent.Event.WaitOne(0))
                            {
                                Logger.Debug("DeploymentStateMachine: Stalled. Check deployment event fired while stalled.  Start deployment sequence.");
                                _CheckDeploymentEvent.Event.Reset();
                                InitializeMachine();
                                SetState(ProcessStateIDs.Started);
                            }

                            // Writes the invalid placeholder when the published status is not yet
                            // 400; once written, TranslationChanged sets 400, so later Stalled
                            // passes do not write it again.
                            if (StalledStateShowsInvalidDeployment())
                            {
                                SetTranslatedFile2InvalidDeployment();
                            }

                            ResetNormalEventWaitTime(oldState);
                            break;

                        case (int)ProcessStateIDs.DeploymentRequested:
                            // Order matters: even after CheckRequestTimeout moves to the timeout
                            // state, CheckAssetStatusCode still runs in the same pass and can move
                            // on to processing if the download finished.
                            ShowWaitScriptIfTime();
                            CheckRequestTimeout();
                            CheckAssetStatusCode();
                            break;

                        case (int)ProcessStateIDs.DeploymentRequestedTimeout:
                            CheckAssetStatusCode();
                            break;

                        case (int)ProcessStateIDs.ProcessDeployment:
                            StartDeploymentProcessing();
                            break;

                        case (int)ProcessStateIDs.ProcessCrc:
                            ProcessDeployCrcCheck();
                            break;

                        case (int)ProcessStateIDs.ProcessTranslation:
                            ProcessDeployTranslation();
                            break;

                        case (int)ProcessStateIDs.ProcessTranslationSave:
                            ProcessScriptSave();
                            break;

                        case (int)ProcessStateIDs.UpdateDetermination:
                            ProcessUpdate();
                            break;

                        case (int)ProcessStateIDs.HashSave:
                            ProcessHashSave();
                            break;

                        case (int)ProcessStateIDs.FailedToRetrieveUpdatedDeployment:
                            ProcessFailedToUpdateLastFile();
                            break;

                        case (int)ProcessStateIDs.UpdateInterval:
                            WaitingSoCheckEvents();
                            break;

                        case (int)ProcessStateIDs.ErrorEncountered:
                            // After an earlier success the last good file is kept and the failure
                            // recorded; otherwise the hash is reset and the machine restarts from
                            // Started, re-registering after the 1 s ErrorEncountered wait.
                            if (_SuccessfulDownloadOnce)
                            {
                                SetState(ProcessStateIDs.FailedToRetrieveUpdatedDeployment);
                            }
                            else
                            {
                                DeploymentSourceHasher.SetInitialHash("");
                                SetState(ProcessStateIDs.Started);
                            }
                            break;

                        case (int)ProcessStateIDs.DeploymentParkedBadUrl:
                            // Writes the invalid placeholder once, then keeps watching for an
                            // asset update or re-deployment event to leave this state.
                            if (_TranslationFileState != TranslationFileState.InvalidDeployment)
                            {
                                SetTranslatedFile2InvalidDeployment();
                            }

                            WaitingSoCheckEvents();

                            ResetNormalEventWaitTime(oldState);
                            break;
                    }

                    if (!_exitRequest)
                    {
                        if (_WaitHandles != null)
                        {
                            // The result of WaitAny is ignored; the next pass re-examines the
                            // state and events on its own.
                            CommonShared.MiscUtilityFunctions.WaitHandle_WaitAny(_WaitHandles, _threadSleepInterval);
                        }
                        else
                        {
                            _exitRequestEvent.WaitOne(1);
                        }
                        // The global exit event is polled after every wait and turned into a local
                        // exit request, so the loop ends after the current wait.
                        if (_GlobalExitEvent.Event.WaitOne(0))
                        {
                            _exitRequestEvent.Set();
                            _exitRequest = true;
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {
                Logger?.Info("Aborting deployment state machine");
            }
        }

        /// <summary>
        /// 400 is the status TranslationChanged publishes for InvalidDeployment, so this returns
        /// true until the invalid placeholder has been published and false when there is no
        /// translation storage.
        /// </summary>
        protected virtual bool StalledStateShowsInvalidDeployment()
        {
            return _CacheDeploymentInfo?.TranslationStorage != null &&
                   _CacheDeploymentInfo.TranslationStorage.StatusCode != 400;
        }

        /// <summary>
        /// Records the failure, then sleeps 1 s on this thread; no event can cut that sleep short.
        /// </summary>
        private void ProcessFailedToUpdateLastFile()
        {
            SetLastTranslationFileSuccess(false);
            Thread.Sleep(OneTimeWorkSleepInterval);
            SetState(ProcessStateIDs.UpdateInterval);
        }

        /// <summary>
        /// The first arrival here marks startup complete. A re-deployment event is handled first;
        /// otherwise a signalled update event starts processing, and StartDeploymentProcessing
        /// resets that event.
        /// </summary>
        private void WaitingSoCheckEvents()
        {
            if (_FirstDeployment)
                StateMachineStartupComplete();
            if (!CheckingDeploymentParams())
            {
                if (_DeployFileTicket?.AssetUpdatEvent?.Event != null &&
                    _DeployFileTicket.AssetUpdatEvent.Event.WaitOne(0))
                {
                    SetState(ProcessStateIDs.ProcessDeployment);
                }
            }
        }

        /// <summary>
        /// Overridable so a derived class can subscribe to a different re-deployment event or none;
        /// a null event drops it from the wait sets.
        /// </summary>
        protected virtual void ConfigureCheckDeployParamsEvent()
        {
            ConfigureSysEvent("ReDeploymentEventTrigger", out _CheckDeploymentEvent);
        }

        /// <summary>
        /// MainProcessLoop reads _GlobalExitEvent.Event without a null check, so the notify service
        /// must be available when the loop runs.
        /// </summary>
        protected void ConfigureGlobalExitEvent()
        {
            ConfigureSysEvent("ApplicationExitingEvent", out _GlobalExitEvent);
        }

        /// <summary>
        /// ev stays null when there is no service container or notify service; otherwise Subscribe
        /// supplies it.
        /// </summary>
        protected void ConfigureSysEvent(string eventName, out IMCPSystemEvent ev)
        {
            ev = null;
            IMCPSystemEventNotify eventNotify = GlobalServiceContainer?.GetService<IMCPSystemEventNotify>();
            eventNotify?.Subscribe(eventName, out ev);
        }

        /// <summary>
        /// Publishes the new translation, then moves on to HashSave.
        /// </summary>
        private void ProcessUpdate()
        {
            TranslationChanged();
            SetState(ProcessStateIDs.HashSave);
        }

        /// <summary>
        /// Replaces any old ticket with a new registration for the current URL, passing and then
        /// clearing the URL-changed flag.
        /// </summary>
        private void ProcessStarted()
        {
            DestroyTicket();

            //if we don't download the deployment, we don't need to do anything and just go to the Stalled state
            //default of this is true because this base object doesn't know anything about how we download deployments so the derived object needs to set this
            if (_DownloadDeployment)
            {
                IAssetUrl deploymentUrl = GetDeploymentUrl();
                AssetManager.GetInstance().Register(deploymentUrl, out _DeployFileTicket, _UrlChanged);
                // Ftp retrieval marks a services deployment, which changes how the file is
                // deserialized and translated.
                _ZalvatroServicesDeployment =
                    deploymentUrl != null && deploymentUrl.Retrieval == RetrievalType.Ftp;
                _UrlChanged = false;

                Logger.Info($"**** Deployment {_DeploymentInstance}:  Deployment Url:  {LogDeploymentInfo}");

                if (_DeployFileTicket != null)
                {
                    //if we have an initial path, we can set the event so we can process it right away
                    if (!string.IsNullOrEmpty(_DeployFileTicket.Storage.Path) || _DeployFileTicket.Storage.IsError())
                    {
                        _DeployFileTicket.AssetUpdatEvent.Event.Set();
                    }
                    else
                    {
                        StateMachineStartupComplete();
                    }
                    SetState(ProcessStateIDs.DeploymentRequested);
                }
                else
                {
                    SetState(ProcessStateIDs.Stalled);
                }
            }
            else
            {
                SetState(ProcessStateIDs.Stalled);
            }
        }

        /// <summary>
        /// Returns null by default; whatever the derived class returns is registered with the asset
        /// manager.
        /// </summary>
        protected virtual IAssetUrl GetDeploymentUrl()
        {
            return null;
        }

        /// <summary>
        /// Order of checks: re-deployment event, then a missing ticket or event (bad URL), then a
        /// signalled update (process), then a storage error (bad URL); if none of these applies,
        /// the state stays the same. The update event is only read here, not reset.
        /// </summary>
        private void CheckAssetStatusCode()
        {
            if (!CheckingDeploymentParams())
            {
                if (_DeployFileTicket?.AssetUpdatEvent?.Event == null)
                {
                    SetState(ProcessStateIDs.DeploymentParkedBadUrl);
                }
                else if (_DeployFileTicket.AssetUpdatEvent.Event.WaitOne(0))
                {
                    SetState(ProcessStateIDs.ProcessDeployment);
                }
                else if (_DeployFileTicket.Storage.IsError())
                {
                    SetState(ProcessStateIDs.DeploymentParkedBadUrl);
                }
            }
        }

        /// <summary>
        /// The update event is reset before the path is read, so a later download signals it anew;
        /// a signalled update with an empty path parks as a bad URL.
        /// </summary>
        private void StartDeploymentProcessing()
        {
            if (_DeployFileTicket?.AssetUpdatEvent?.Event == null)
            {
                SetState(ProcessStateIDs.DeploymentParkedBadUrl);
            }
            else
            {
                _DeployFileTicket.AssetUpdatEvent.Event.Reset();
                if (string.IsNullOrEmpty(_DeployFileTicket.Storage.Path))
                {
                    SetState(ProcessStateIDs.DeploymentParkedBadUrl);
                }
                else
                {
                    _SuccessfulDownloadOnce = true;
                    SetState(ProcessStateIDs.ProcessCrc);
                }
            }
        }

        /// <summary>
        /// Deadline set by SetState: entering at time t moves to the timeout state on the first
        /// pass strictly after t plus 120 s.
        /// </summary>
        private void CheckRequestTimeout()
        {
            if (_currentState == (int) ProcessStateIDs.DeploymentRequested)
            {
                if (DateTime.UtcNow.CompareTo(_DownloadingTimeOutAt) > 0)
                {
                    SetState(ProcessStateIDs.DeploymentRequestedTimeout);
                }
            }
        }

        /// <summary>
        /// Shows the waiting placeholder at most once per request: setting the deadline to MaxValue
        /// disarms it. It is skipped once a file has been downloaded or while the invalid
        /// placeholder is showing.
        /// </summary>
        private void ShowWaitScriptIfTime()
        {
            if (_TranslationFileState != TranslationFileState.InvalidDeployment && !_SuccessfulDownloadOnce)
            {
                if (DateTime.UtcNow.CompareTo(_RequestWaitTimeOutAt) > 0)
                {
                    _RequestWaitTimeOutAt = DateTime.MaxValue;
                    SetTranslatedFile2Waiting();
                }
            }
        }

        /// <summary>
        /// Consumes the re-deployment event; a true result means CheckForDeploymentUrlChange has
        /// already set the next state, and callers skip their own work.
        /// </summary>
        private bool CheckingDeploymentParams()
        {
            bool result = false;
            if (_CheckDeploymentEvent != null && _CheckDeploymentEvent.Event.WaitOne(0))
            {
                _CheckDeploymentEvent.Event.Reset();

                CheckForDeploymentUrlChange();

                result = true;
            }

            return result;
        }

        /// <summary>
        /// Translation runs when the file's hash changed or the output file is not a translated
        /// deployment, for example after a placeholder was written.
        /// </summary>
        private void ProcessDeployCrcCheck()
        {
            if (!SameDeploymentHash() || _TranslationFileState != TranslationFileState.TranslatedDeployment)
            {
                DeploymentTimeChanged(); //date needs to be set every time established script is run or changed
                SetState(ProcessStateIDs.ProcessTranslation);
            }
            else
            {
                // && binds tighter than ||, so this is (an earlier success and an errored storage)
                // or (first deployment and the last file not successfully downloaded).
                if (_SuccessfulDownloadOnce && 
                    (_DeployFileTicket?.Storage != null && _DeployFileTicket.Storage.IsError())
                        || _FirstDeployment && !WasTicketsLastFileSuccessfullyDownloaded())
                {
                    //everything is stalled and waiting on next update to hopefully get us a good file to cache
                    SetState(ProcessStateIDs.FailedToRetrieveUpdatedDeployment);
                }
                else
                {
                    // The file is unchanged and the cached translation still stands, so only the
                    // success flag is recorded before waiting for the next update.
                    SetLastTranslationFileSuccess(_SuccessfulDownloadOnce);
                    SetState(ProcessStateIDs.UpdateInterval);
                }
            }
        }

        /// <summary>
        /// A model that fails to load parks as a bad URL; any other exception during translation
        /// goes to ErrorEncountered. Thread aborts are rethrown so they are not handled as errors.
        /// </summary>
        private void ProcessDeployTranslation()
        {
            try
            {
                DeploymentData deploymentData = null;
                if (LoadDeploymentModel(ref deploymentData, _DeployFileTicket.Storage.Path))
                {
                    _Translator = new TranslateDeploymentData(deploymentData)
                    {
                        ResourceServer = ResourceServer
                    };
                    _Translator.Translate(_ZalvatroServicesDeployment, GetAdditionalVariablesForTranslation());
                    SetState(ProcessStateIDs.ProcessTranslationSave);
                }
                else
                {
                    SetState(ProcessStateIDs.DeploymentParkedBadUrl);
                    Logger.Error(string.Format("Deployment {0} failed to load data model. DeployFileTicket.Storage.Path: \"{1}\"", _DeploymentInstance, _DeployFileTicket.Storage.Path));
                }
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("Deployment {0} Exception in deployment translation.  ", _DeploymentInstance), e);
                SetState(ProcessStateIDs.ErrorEncountered);
            }
        }

        /// <summary>
        /// Null by default; any dictionary returned is passed to Translate with the deployment
        /// data.
        /// </summary>
        protected virtual IDictionary<string, string> GetAdditionalVariablesForTranslation()
        {
            return null;
        }

        /// <summary>
        /// Returns true only for a non-null model, which is then stored and announced; a null or
        /// missing path returns false without logging, and an exception is logged and returns
        /// false.
        /// </summary>
        protected bool LoadDeploymentModel(ref DeploymentData loadedDeploymentData, string path)
        {
            bool result = false;
            try
            {
                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                {
                    Stream memStream;
                    using (Stream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        // Copy to memory so that we can continue to access file while the other process processes file
                        memStream = new MemoryStream(new byte[stream.Length]);
                        stream.CopyTo(memStream);
                        memStream.Position = 0;
                        stream.Close();
                    }

                    // Services deployments are wrapped in a ZalvatroServicesDeploy whose Data
                    // holds the model; others deserialize DeploymentData directly, each with its
                    // own serializer root name.
                    if (!_ZalvatroServicesDeployment)
                    {
                        XmlSerializer serializer = SerializerBuilder.GetSerializer(typeof(DeploymentData), "DeploymentData");
                        loadedDeploymentData = (DeploymentData)serializer.Deserialize(memStream);
                    }
                    else
                    {
                        XmlSerializer serializer = SerializerBuilder.GetSerializer(typeof(ZalvatroServicesDeploy), "SftpDeploymentData");
                        ZalvatroServicesDeploy servicesDeploymentData = (ZalvatroServicesDeploy)serializer.Deserialize(memStream);
                        // A null wrapper leaves the model null, so the load is reported as failed.
                        loadedDeploymentData = servicesDeploymentData?.Data;
                    }
                    TranslateDeploymentData.ConfigureScheduledContent(loadedDeploymentData);
                    if (loadedDeploymentData != null)
                    {
                        result = true;

                        SaveDataModel(loadedDeploymentData);
                        DataModelChanged();
                    }
                }
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("Deployment {0} Exception in deployment model loading.  ", _DeploymentInstance), e);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// IsDeploymentSame runs before the new hash is logged, so the second log line shows the
        /// hash of the current file; an empty old hash is logged as "NULL".
        /// </summary>
        private bool SameDeploymentHash()
        {
            string old = DeploymentSourceHasher.DeploymentMd5;
            if (string.IsNullOrEmpty(old))
                old = "NULL";
            bool sameDeploymentHash = DeploymentSourceHasher.IsDeploymentSame(_DeployFileTicket.Storage.Path);
            Logger.Info($"\nOld Deployment MD5 hash: {old} \nNew Deployment MD5 hash: {DeploymentSourceHasher.DeploymentMd5}");
            Logger.Debug(sameDeploymentHash
                ? "MD5 Hash is the same"
                : "MD5 Hash is Different");
            return sameDeploymentHash;
        }

        /// <summary>
        /// On a successful save the output becomes a translated deployment, success is recorded and
        /// the hash cache updated; a missing translator or a failed save goes to ErrorEncountered.
        /// </summary>
        private void ProcessScriptSave()
        {
            try
            {
                Logger.Info($"Deployment {_DeploymentInstance} : Deployment save at \"{(string.IsNullOrEmpty(_TranslationFile) ? "(no file name)" : _TranslationFile)}\".");
                if (_Translator != null && _Translator.SaveScript(_TranslationFile))
                {
                    _TranslationFileState = TranslationFileState.TranslatedDeployment;

                    SetLastTranslationFileSuccess(true);
                    UpdateHashCache();
                    _Translator = null;
                    SetState(ProcessStateIDs.UpdateDetermination);
                    _SuccessfulDownloadOnce = true;
                }
                else
                {
                    SetState(ProcessStateIDs.ErrorEncountered);
                }
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("Deployment {0} Exception in deployment save.  ", _DeploymentInstance), e);
                SetState(ProcessStateIDs.ErrorEncountered);
            }
        }

        /// <summary>
        /// Default true, so by default the first-deployment branch in ProcessDeployCrcCheck never
        /// takes the failure path.
        /// </summary>
        protected virtual bool WasTicketsLastFileSuccessfullyDownloaded()
        {
            return true;
        }

        /// <summary>
        /// Hook for recording whether the latest translation file came from a good download; it
        /// does nothing here.
        /// </summary>
        protected virtual void SetLastTranslationFileSuccess(bool val)
        {
        }

        /// <summary>
        /// Default goes straight to the update interval; derived classes can persist the hash
        /// first.
        /// </summary>
        protected virtual void ProcessHashSave()
        {
            SetState(ProcessStateIDs.UpdateInterval);
        }

        protected override void GetCurrentStateInner(out int stateId, out string stateDescription)
        {
            stateId = _currentState;
            stateDescription = GetStateDescription(_currentState);
        }

        /// <summary>
        /// Enum.GetName returns null rather than throwing for a value with no name, so the result
        /// can be null; the catch only logs unexpected exceptions and keeps "Unknown".
        /// </summary>
        protected string GetStateDescription(int stateId)
        {
            string result = "Unknown";
            try
            {
                result = Enum.GetName(typeof (ProcessStateIDs), stateId);
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("Deployment {0} Exception in determining state {1}. ", _DeploymentInstance, stateId), e);
            }
            return result;
        }

        #region Config file change event

        /// <summary>
        /// A changed URL resets the hash, forgets earlier success and restarts registration. An
        /// unchanged URL asks the asset manager to refresh the existing ticket and re-enters
        /// DeploymentRequested, which re-arms the 120 s and 5 s deadlines.
        /// </summary>
        private void CheckForDeploymentUrlChange()
        {
            _UrlChanged = LoadParameters();

            if (_UrlChanged)
            {
                UrlParametersChanged();
                _SuccessfulDownloadOnce = false;
                SetState(ProcessStateIDs.Started);
            }
            else
            {
                AssetManager.GetInstance().UpdateAssetCommanded(_DeployFileTicket);
                SetState(ProcessStateIDs.DeploymentRequested);
            }
        }

        /// <summary>
        /// Clears the stored hash so the next file from the new URL is compared against an empty
        /// initial hash.
        /// </summary>
        protected virtual void UrlParametersChanged()
        {
            DeploymentSourceHasher.SetInitialHash("");
        }

        #endregion

        /// <summary>
        /// Returns the first machine's name, or empty when there are no machines; data itself must
        /// not be null.
        /// </summary>
        protected string GetMachineName(DeploymentData data)
        {
            string machine = string.Empty;
            if (data.Company?.Machines != null)
            {
                List<Machine> mlist = data.Company.Machines.ToList();
                if (mlist.Any())
                {
                    machine = mlist[0].Name;
                }
            }
            return machine;
        }

        #region "Events"

        /// <summary>
        /// start up machine to either start a script or verify when the next check should occur.  This needs to happen after everything in start up is done
        /// </summary>
        protected virtual void StateMachineStartupComplete()
        {
            _FirstDeployment = false;
        }

        /// <summary>
        /// Mirrors each real state change into the cached info.
        /// </summary>
        protected virtual void StateChanged()
        {
            if (_CacheDeploymentInfo != null)
                _CacheDeploymentInfo.StateMachineCurrentState = _currentState;
        }

        protected virtual void DeploymentTimeChanged()
        {
            _CacheDeploymentInfo?.DeploymentTimeChanged();
        }

        /// <summary>
        /// Only InvalidDeployment publishes status 400; the other states publish 0. Both events are
        /// triggered even without translation storage, and the second name is null when there is no
        /// cached info.
        /// </summary>
        protected virtual void TranslationChanged()
        {
            if (_CacheDeploymentInfo?.TranslationStorage != null)
            {
                switch (_TranslationFileState)
                {
                    case TranslationFileState.Unknown:
                        _CacheDeploymentInfo.TranslationStorage.StatusCode = 0;
                        break;
                    case TranslationFileState.TranslatedDeployment:
                        _CacheDeploymentInfo.TranslationStorage.StatusCode = 0;
                        break;
                    case TranslationFileState.Waiting:
                        _CacheDeploymentInfo.TranslationStorage.StatusCode = 0;
                        break;
                    case TranslationFileState.InvalidDeployment:
                        _CacheDeploymentInfo.TranslationStorage.StatusCode = 400;
                        break;
                }
                _CacheDeploymentInfo.TranslationStorage.Path = _TranslationFile;
            }
            _SystemEventNotify?.TriggerEvent(TranslationGenericEventName);
            _SystemEventNotify?.TriggerEvent(_CacheDeploymentInfo?.GetTranslationEvent());
        }

        /// <summary>
        /// Triggers the data-model event after a newly loaded model has been stored.
        /// </summary>
        protected virtual void DataModelChanged()
        {
            _SystemEventNotify?.TriggerEvent(_CacheDeploymentInfo?.GetDataModelEvent());
        }

        /// <summary>
        /// Returns whether the URL parameters changed; false by default, so a re-deployment event
        /// only refreshes the existing ticket.
        /// </summary>
        protected virtual bool LoadParameters()
        {
            return false;
        }

        protected virtual void ProcessHashLoad()
        {
        }

        protected virtual void UpdateHashCache()
        {
        }

        /// <summary>
        /// The store name depends on the machine name, so when it changes the old entry is removed
        /// before the new one is written; names that differ only in case keep the existing entry.
        /// </summary>
        protected virtual void SaveDataModel(DeploymentData loadedDeploymentData)
        {
            if (_CacheDeploymentInfo == null || _DataStore == null)
            {
                return;
            }

            string oldStoreName = _CacheDeploymentInfo.GetDataStoreName();
            _CacheDeploymentInfo.DeployMachineName = GetMachineName(loadedDeploymentData);

            string newStoreName = _CacheDeploymentInfo.GetDataStoreName();
            if (!string.IsNullOrEmpty(oldStoreName) &&
                !string.Equals(oldStoreName, newStoreName, StringComparison.OrdinalIgnoreCase))
            {
                _DataStore.RemoveItem(oldStoreName);
            }

            _CacheDeploymentInfo.DataModel = loadedDeploymentData;
            StoreCachedDeploymentInfo(newStoreName);
        }

        /// <summary>
        /// Replaces the payload of an existing item, or adds a new item holding the cached info.
        /// </summary>
        protected void StoreCachedDeploymentInfo(string storeName)
        {
            if (_CacheDeploymentInfo != null)
            {
                IDSItem item;
                if (_DataStore.GetItem(storeName, out item, false))
                {
                    item.Payload = _CacheDeploymentInfo;
                }
                else
                {
                    item = new DSItem(_CacheDeploymentInfo);
                    _DataStore.AddItem(storeName, ref item);
                }
            }
        }

        #endregion "Events"

        #region script save functions

        /// <summary>
        /// Writes the invalid-deployment resource over the translation file, then records and
        /// publishes the new state; on an exception it logs, and the state stays as it was.
        /// </summary>
        protected void SetTranslatedFile2InvalidDeployment()
        {
            try
            {
                CopyResourceToFile(_TranslationFile, InvalidDeploymentResouce);
                _TranslationFileState = TranslationFileState.InvalidDeployment;
                TranslationChanged();
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("Deployment {0} Exception in invalid deployment script save.  ", _DeploymentInstance), e);
            }
        }

        /// <summary>
        /// Same steps as the invalid placeholder but with the waiting resource and the Waiting
        /// state.
        /// </summary>
        protected void SetTranslatedFile2Waiting()
        {
            try
            {
                CopyResourceToFile(_TranslationFile, Wait4DeploymentResouce);
                _TranslationFileState = TranslationFileState.Waiting;
                TranslationChanged();
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("Deployment {0} Exception in waiting script save.  ", _DeploymentInstance), e);
            }
        }

        /// <summary>
        /// A path without a directory part, including null or empty, writes nothing. The directory
        /// is created if needed, and the shared utility assembly is searched before the executing
        /// assembly.
        /// </summary>
        protected void CopyResourceToFile(string file, string resName)
        {
            string dir = Path.GetDirectoryName(file);
            if (string.IsNullOrEmpty(dir))
            {
                return;
            }
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            Assembly assembly = CommonShared.MiscUtilityFunctions.GetAssembly();
            if (!SaveResourceToFile(file, assembly, resName))
            {
                assembly = Assembly.GetExecutingAssembly();
                SaveResourceToFile(file, assembly, resName);
            }
        }

        /// <summary>
        /// Copies the first manifest resource whose name contains resName; the file is created or
        /// truncated and true is returned even when the resource stream turns out null.
        /// </summary>
        protected bool SaveResourceToFile(string file, Assembly assembly, string resName)
        {
            if (assembly != null && !string.IsNullOrEmpty(file) && !string.IsNullOrEmpty(resName))
            {
                foreach (string resourceName in assembly.GetManifestResourceNames())
                {
                    if (resourceName.Contains(resName))
                    {
                        using (Stream fr = new FileStream(file, FileMode.Create, FileAccess.Write))
                        {
                            assembly.GetManifestResourceStream(resourceName)?.CopyTo(fr);
                        }
                        return true;
                    }
                }
            }
            return false;
        }

        #endregion

        public CacheDeploymentInfo GetCachedInfo()
        {
            return _CacheDeploymentInfo;
        }

        /// <summary>
        /// Each call subscribes to the generic translation event again and wraps the cached
        /// translation storage in a new ticket; the notify service and cached info must not be
        /// null.
        /// </summary>
        public IAssetTicket CreateTranslationTicket()
        {
            IMCPSystemEvent translationEvent;
            _SystemEventNotify.Subscribe(TranslationGenericEventName, out translationEvent);
            return new BaseAssetTicket(_CacheDeploymentInfo.TranslationStorage, translationEvent, string.Empty, false);
        }

        /// <summary>
        /// Default name joins the fixed prefix with the instance number, such as
        /// "DSMTranslation_DSMDeploy2".
        /// </summary>
        protected virtual string GetGenericTranslationName()
        {
            return "DSMTranslation_DSMDeploy" + _DeploymentInstance;
        }

        /// <summary>
        /// URLs marked as censored show only the server part plus the section string, while others
        /// use their display string; a null URL or an empty result gives "Invalid deployment Url".
        /// </summary>
        protected string CreateCensoredPath(IAssetUrl deploymentUrl)
        {
            string result;
            if (deploymentUrl == null)
            {
                result = "Invalid deployment Url";
            }
            else if (deploymentUrl.ContainsCensoredInformation)
            {
                result = deploymentUrl.PathServer + GetDeploymentSectionDisplayString(deploymentUrl, true);
            }
            else
            {
                result = deploymentUrl.GetPathDisplayString() + GetDeploymentSectionDisplayString(deploymentUrl, false);
            }

            if (string.IsNullOrEmpty(result))
            {
                result = "Invalid deployment Url";
            }

            return result;
        }

        /// <summary>
        /// Appends the value of the first "sign" or "remotefilepath" query key in parentheses; for
        /// the ftp method this happens only when allRequestMethods is true, and URLs that are not
        /// AssetUrl give an empty string.
        /// </summary>
        private static string GetDeploymentSectionDisplayString(IAssetUrl deploymentUrl, bool allRequestMethods)
        {
            string result = string.Empty;
            var assetUrl = deploymentUrl as AssetUrl;
            if (assetUrl != null)
            {
                if (allRequestMethods || (int) assetUrl.Method != (int) DynamicUrl.RequestMethod.ftp)
                {
                    foreach (KeyValuePair<string, DynamicUrlValue> keyValue in assetUrl.Url.Query)
                    {
                        if (String.Compare("sign", keyValue.Key, StringComparison.OrdinalIgnoreCase) == 0 ||
                            String.Compare("remotefilepath", keyValue.Key, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            result = $" ({keyValue.Value})";
                            break;
                        }
                    }
                }
            }
            return result;
        }

        #region Dispose Pattern

        private bool _Disposed;

        /// <summary>
        /// _Disposed is set before the Disposing hook, so a nested call does nothing. The data
        /// store entry is removed and the ticket disposed even on the finalizer path, while
        /// references are cleared only on an explicit Dispose.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_Disposed)
            {
                RemoveDataStoreData();
                _Disposed = true;
                Disposing();
                _DeployFileTicket?.Dispose();
                if (disposing)
                {
                    _DeployFileTicket = null;
                    GlobalServiceContainer = null;
                    _SystemEventNotify = null;
                    _DataStore = null;
                    DeploymentSourceHasher = null;
                    _Translator = null;
                    _GlobalExitEvent = null;
                    _CheckDeploymentEvent = null;
                    _CacheDeploymentInfo = null;
                }
            }
        }

        /// <summary>
        /// Removes this deployment's entry, found by its current store name, from the data store.
        /// </summary>
        protected virtual void RemoveDataStoreData()
        {
            string deploymentStoreName = _CacheDeploymentInfo?.GetDataStoreName();
            if (!string.IsNullOrEmpty(deploymentStoreName))
            {
                _DataStore?.RemoveItem(deploymentStoreName);
            }
        }

        /// <summary>
        /// Hook for derived classes, called once during disposal.
        /// </summary>
        protected virtual void Disposing()
        {
        }

        /// <summary>
        /// Clean up resources referenced by this class
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Prevent GC Finalize since we did the cleanup above
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Finalizer path; it passes false, so references are left in place.
        /// </summary>
        ~Dsm()
        {
            Dispose(false);
        }

        #endregion
    }
}
