using AOT;
using Calrinia.Stream.DataChannel;
using Calrinia.Stream.Native;
using Calrinia.Stream.Native.Input;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Timers;
using UnityEngine;

namespace Calrinia.Stream.Client
{
    /// <summary>
    /// InternaL - Class to manage the Session.
    /// </summary>
    internal class StreamSessionManager
    {
        private ClientApi _clientApi;
        /// <summary>
        /// This handle keeps the instance reachable through thisPtr, which the native callback uses
        /// as userData; it is freed in Deinitialize.
        /// </summary>
        private GCHandle thisHandle;
        private IntPtr thisPtr;
        private IsarHandle _isarHandle;
        internal StreamDataManager _dataManager;

        private bool _shouldUseDeprecatedHeadPose;

        /// <summary>
        /// Executed when the native Session has reset its state to <see cref="SessionState.Disposed"/>.
        /// </summary>
        internal event Action SessionEnded;

        /// <summary>
        /// Executed when the native Session has succesfully reached <see cref="SessionState.Running"/> for the first time.
        /// </summary>
        internal event Action ConnectionEstablished;

        internal event Action<SessionState> StateChanged;

        //The signaling instance set by the user, if any.
        private Native.Signaling.Signaling _signaling;
        private bool _connectionRequested;
        /// <summary>
        /// Whether or not a connection has been requested to set up. This is neither set to true nor false in this class. It is to be handled by any UI in the client scene itself.
        /// </summary>
        public bool ConnectionRequested { get { return _connectionRequested; } }

        internal SessionState State { get { return _state; } }

        bool _deinitializationRequested = false;
        readonly object _connectionStateLock = new();
        IsarConnectionState _connectionState;
        /// <summary>
        /// The current state of the connection.
        /// </summary>
        public IsarConnectionState ConnectionState
        {
            get
            {
                lock (_connectionStateLock)
                {
                    return _connectionState;
                }
            }
            private set
            {
                lock (_connectionStateLock)
                {
                    _connectionState = value;
                }
            }
        }

        internal bool WasConnectionSuccessful
        {
            get; private set;
        }

        /// <summary>
        /// A transition is valid only if it matches one of the two table entries for the current
        /// state. Any other request falls back to the unsuccessful entry.
        /// </summary>
        private bool ValidTransition(SessionState desiredState)
        {
            return _successfulTransition[_state] == desiredState || _unsuccessfulTransition[_state] == desiredState;
        }

        /// <summary>
        /// The state to move on to when the transition from a state is succesfull.
        /// </summary>
        private readonly Dictionary<SessionState, SessionState> _successfulTransition
            = new Dictionary<SessionState, SessionState>()
        {
            {SessionState.Created,SessionState.Initializing },
            { SessionState.Initializing, SessionState.Initialized },
            {SessionState.Initialized, SessionState.SettingUpConnection},
            {SessionState.SettingUpConnection, SessionState.Connecting},
            {SessionState.Connecting, SessionState.Running},
            {SessionState.Running, SessionState.Stopping },
            {SessionState.Stopping, SessionState.Stopped},
            {SessionState.Stopped, SessionState.Disposed},
            {SessionState.Disposed, SessionState.Created},
        };

        /// <summary>
        /// Backup option to fallback to in case a transition to a state is not succesfull.
        /// </summary>
        private readonly Dictionary<SessionState, SessionState> _unsuccessfulTransition
            = new Dictionary<SessionState, SessionState>()
        {
            {SessionState.Created,SessionState.Disposed },
            { SessionState.Initializing, SessionState.Stopped },
            {SessionState.SettingUpConnection, SessionState.Stopping},
            {SessionState.Initialized, SessionState.Stopping},
            {SessionState.Connecting, SessionState.Stopping},
            {SessionState.Running, SessionState.Stopping },
            {SessionState.Stopping, SessionState.Stopped},
            {SessionState.Stopped, SessionState.Disposed},
            {SessionState.Disposed, SessionState.Disposed},
        };

        /// <summary>
        /// The session starts at Disposed, so the constructor's first transition to Created or
        /// Stopped is checked against the Disposed entries.
        /// </summary>
        private SessionState _state = SessionState.Disposed;

        // The main thread's Tick, the connection timer and native callbacks take turns.
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void TryTransitionToState(SessionState desiredState)
        {
            if (ValidTransition(desiredState))
            {
                _state = desiredState;
            }
            else
            {
                // An invalid request never throws; it moves the session along the fallback path
                // instead.
                _state = _unsuccessfulTransition[_state];
            }

            // Entering a state runs its side effects, and several of them recurse into
            // TryTransitionToState. StateChanged is therefore raised before them, so listeners get
            // each state in the order it is entered.
            StateChanged?.Invoke(_state);
            switch (_state)
            {
                case SessionState.Created:
                case SessionState.Initializing:
                case SessionState.Running:
                    _deinitializationRequested = false;
                    break;
                case SessionState.Initialized:
                    CreateSession();
                    // A failed creation has already stopped the session and made it ready again.
                    if (_state == SessionState.Initialized)
                        InitializeDataChannelsAndCustomSignaling();
                    break;
                case SessionState.SettingUpConnection:
                    WasConnectionSuccessful = false;
                    StartSession();
                    break;
                case SessionState.Connecting:
                    StartTimer();
                    break;
                case SessionState.Stopped:
                    _deinitializationRequested = false;
                    DestroyDataChannels();
                    Deinitialize();
                    SessionEnded?.Invoke();
                    // Stopped always moves on to Disposed, which reinitializes and returns to
                    // Created, so a stopped session is ready to be used again.
                    TryTransitionToState(SessionState.Disposed);
                    break;
                case SessionState.Disposed:
                    //If we initialize succesfully, we can keep going forward into `_state = SessionState.Created`
                    if (Initialize())
                    {
                        TryTransitionToState(SessionState.Created);
                    }
                    break;
                // Stopping reaches this branch and closes the connection.
                default:
                    StopSession();
                    break;

            }
        }

        internal List<DataChannel.DataChannel> DataChannels { get; private set; }

        internal IsarHandle IsarHandle { get { return _isarHandle; } }

        private string _friendlyName = string.Empty;
        private CodecType _codecPreference;

        private uint _numIceServers;
        private IceServerSettings[] _iceServers;
        readonly object _isarHandleLock = new();


        private RenderConfig _renderConfig;

        private PortRangeStruct _portRangeStruct;
        internal readonly uint VERSION_AFTER_HEADPOSE_CHANGE = new IsarVersion(2024, 0, 0).PackedValue;
        private uint _timeoutInSeconds;

        private SignalingConfigStruct _signalingConfig;

        /// <summary>
        /// After getting a succesfull connection with the host, we want to start a timer with a timeout that is being set by function call.
        /// </summary>
        private void StartTimer()
        {
            if (_connectionTimer != null)
            {
                _connectionTimer.Elapsed -= _connectionTimer_Elapsed;
                _connectionTimer.Stop();
                _connectionTimer.Dispose();
            }
            // The timeout is given in seconds and converted to milliseconds. For example, 10
            // becomes 10000. A value of zero is not accepted by Timer.
            _connectionTimer = new(_timeoutInSeconds * 1000);
            _connectionTimer.Enabled = true;
            // With AutoReset off, the timer fires at most once for each connection attempt.
            _connectionTimer.AutoReset = false;
            _connectionTimer.Elapsed += _connectionTimer_Elapsed;
            _connectionTimer.Start();
            _receivedFirstFrame = false;
        }

        /// <summary>
        /// This runs on a thread-pool thread, not on Unity's main thread, so the transition to
        /// Stopping happens off the main thread.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void _connectionTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // A timer that fired while CheckTimeout stopped it finds the session no longer connecting.
            if (_state != SessionState.Connecting)
                return;
            _connectionTimer.Elapsed -= _connectionTimer_Elapsed;
            _connectionTimer.Stop();
            _connectionTimer.Dispose();
            //failed to connect.
            Debug.Log("[StreamSessionManager]: Connection timeout!");
            TryTransitionToState(SessionState.Stopping);
        }
        /// <summary>
        /// Creates a new <see cref="StreamSessionManager"/>.
        /// </summary>
        public StreamSessionManager()
        {
            if (Initialize())
            {
                TryTransitionToState(SessionState.Created);
            }
            else
            {
                TryTransitionToState(SessionState.Stopped);
            }
        }

        /// <summary>
        /// Initialize the Managed Native Interface for the native client.
        /// </summary>
        private bool Initialize()
        {
            try
            {
                _clientApi = new();
                _isarHandle = new();
                // A session that comes back here without Deinitialize still holds its handle.
                if (thisHandle.IsAllocated)
                    thisHandle.Free();
                thisHandle = GCHandle.Alloc(this);
                // The pointer stays valid only while thisHandle is allocated.
                thisPtr = GCHandle.ToIntPtr(thisHandle); //keeps this instance alive while the native side holds the pointer
                if (ClientApi.Create(ref _clientApi) != IsarError.eNone)
                {
                    throw new Exception("Failed to create Stream client API!");
                }

                if (_dataManager == null)
                {
                    _dataManager = new StreamDataManager(_clientApi);
                }

                if (DataChannels == null)
                    DataChannels = new List<DataChannel.DataChannel>();
            }
            catch (Exception e)
            {
                Debug.LogError("[StreamSessionManager]: " + e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Attached to <see cref="Input.StreamControllerManager.ControllerDataUpdated"/>.
        /// This sends the controller data to the host. In order for a continous distribution of data, this has to be hooked up to an unity object that runs in Update or FixedUpdate.
        /// </summary>
        public void OnControllerDataUpdated(StreamControllerEventArguments args)
        {
            //Temporary fix for error logs on shutdown.
            if (IsarHandle.IsInvalid)
            {
                return;
            }
            _dataManager.UpdateControllerData(args, IsarHandle);
        }

        /// <summary>
        /// Sets the different values to be used in the creation of the connection.
        /// </summary>
        internal void SetSessionSettings(string friendlyName, CodecType codecPreference, uint numIceServers, IceServerSettings[] iceServers,
            uint bitrate, bool depthEnabled, PortRangeStruct portRangeStruct, Native.Signaling.Signaling signaling = null)
        {
            _friendlyName = friendlyName;
            _codecPreference = codecPreference;
            _numIceServers = numIceServers;
            _iceServers = iceServers;
            // RenderConfig rounds the resolution to even values, and this must happen before
            // CreateSession, which reads _renderConfig.
            _renderConfig = _dataManager.RenderConfig(bitrate, depthEnabled);
            _portRangeStruct = portRangeStruct;
            _signaling = signaling;
        }

        /// <summary>
        /// Creates the native connection. This will create an Isar Hanlde in the native plugin to represent the new client.
        /// If successfull, it will also register the function callback <see cref="Native_OnConnectionStateChanged(IsarConnectionState, IntPtr)"/>
        /// </summary>
        internal void CreateSession()
        {
            //Can't proceed without GCHandle
            if (!thisHandle.IsAllocated)
            {
                Debug.LogError("Failed to initialize Session Manager");
                TryTransitionToState(SessionState.Stopped);
                return;
            }
            //Create the stream client and its isar handle. This holds the signaling, ice candidates, render config, etc.
            lock (_isarHandleLock)
            {
                // The signaling config is set by InitiateConnection, which must run before this
                // state is reached.
                IsarError error = StreamApi.CreateConnection(_friendlyName, _codecPreference, _numIceServers, _iceServers, _renderConfig, _signalingConfig, IsarDeviceType.PC, _portRangeStruct, ref _isarHandle);
                if (error != IsarError.eNone)
                {
                    Debug.LogError($"Failed to create connection! {error}");
                    TryTransitionToState(SessionState.Stopped);
                    return;
                }

                //register to be called when the native client connection state changed
                _clientApi.RegisterConnectionStateHandler(IsarHandle, Native_OnConnectionStateChanged, thisPtr);
            }
        }

        /// <summary>
        /// Initializes the data channels. It has to happen after the creation of the streamclient since the <see cref="DataChannel.DataChannel"/> needs the <see cref="IsarHandle"/>.
        /// It also initializes the custom Signaling, if one is assigned.
        /// </summary>
        private void InitializeDataChannelsAndCustomSignaling()
        {
            var error = IsarError.eNone;

            //Creates the data channels
            foreach (var d in DataChannels)
            {
                error = d.Create(IsarHandle);
                if (error != IsarError.eNone)
                {
                    Debug.LogError($"[Stream]: Data channel {d.Description.Name} could not be initialized! ({error})");
                }
            }

            if (_signaling != null)
            {
                _signaling.Init(IsarHandle);
                //Attaches itself to the isar handle, such that the native code can call back on this instance 
            }
            TryTransitionToState(SessionState.SettingUpConnection);
        }

        /// <summary>
        /// Calls the `OpenConnection` on the native plugin.
        /// This starts the render stream and signaling.
        /// </summary>
        internal void StartSession()
        {
            //Start the connection
            StreamApi.OpenConnection(_isarHandle);

            //state is now connecting. it should continously check the signaling for its state..

            TryTransitionToState(SessionState.Connecting);
        }

        private void StopSession()
        {
            lock (_isarHandleLock)
            {
                if (IsarHandle.IsInvalid)
                {
                    TryTransitionToState(SessionState.Stopped);
                    return;
                }
                StreamApi.CloseConnection(_isarHandle);
            }
            // The actual teardown is deferred to the next Tick, which moves the session to
            // Stopped.
            _deinitializationRequested = true;
        }

        /// <summary>
        /// Destroys all channels
        /// </summary>
        private void DestroyDataChannels()
        {
            foreach (var dataChannel in DataChannels)
            {
                dataChannel.Destroy();
            }
            DataChannels.Clear();
        }

        /// <summary>
        /// Deinitialize and cleanup the native Managed Interface.
        /// </summary>
        private void Deinitialize()
        {
            lock (_isarHandleLock)
            {
                //Cleanup data
                _dataManager.Cleanup();
                // The handler is unregistered before the connection is destroyed and the GCHandle
                // is freed, so no callback can arrive with a freed userData pointer.
                _clientApi.UnregisterConnectionStateHandler(IsarHandle, Native_OnConnectionStateChanged, thisPtr);
                StreamApi.DestroyConnection(ref _isarHandle);
                thisHandle.Free();
                IsarHandle.Dispose();
            }
        }

        /// <summary>
        /// The static callback function that will be entered with any change of the connection state of the Isar Handle.
        /// We use the `userData` here to get the GCHandle target, which is this instance, such that we can work on the class instance again.
        /// </summary>
        [MonoPInvokeCallback(typeof(IsarConnectionStateChangedCallback))]
        private static void Native_OnConnectionStateChanged(IsarConnectionState newState, IntPtr userData)
        {
            // This can run on a native thread. The state change is made directly on the instance,
            // without marshalling back to the main thread; it waits for a running Tick to end.
            var handle = GCHandle.FromIntPtr(userData);
            var target = handle.Target as StreamSessionManager;

            if (newState == IsarConnectionState.Closing) // sadly, this is also thrown when the host exits, not only when the user has disconnected
            {
                target.TryTransitionToState(SessionState.Stopping);
            }
            else if (newState == IsarConnectionState.Connected) //btw `Connecting` is only being thrown by the host. But we use our internal `Connecting` state.
            {
                target.WasConnectionSuccessful = true;
                target.HandleVersioning();
            }

            target.ConnectionState = newState;
        }

        private void HandleVersioning()
        {
            _clientApi.GetConnectionInfo(IsarHandle, out var connectionInfo);
            Debug.Log($"[StreamSessionManager]: Server's version is {connectionInfo.remoteVersion}");
            //So far, all versions before our set version in the constant, were using the deprecated head pose.
            _shouldUseDeprecatedHeadPose =
                connectionInfo.remoteVersion.PackedValue < VERSION_AFTER_HEADPOSE_CHANGE;
        }

        //Used to set to the client to running, once it receives a first frame.
        private bool _receivedFirstFrame = false;
        private System.Timers.Timer _connectionTimer;

        /// <summary>
        /// Should be called every frame. This is the main function that pulls frames and sends data towards the native client and plugin.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public StreamTickResult Tick()
        {
            var result = new StreamTickResult();

            // These checks run in order, so a pending deinitialization takes priority over the
            // Connecting timeout check.
            if (_state == SessionState.Running)
            {
                result.hasReceivedFrame = ProcessEvents(out result.receivedTexture);

                if (result.hasReceivedFrame && !_receivedFirstFrame)
                {
                    _receivedFirstFrame = true;
                    ConnectionEstablished?.Invoke();
                }
            }
            else if (_state == SessionState.Initializing)
            {
                TryTransitionToState(SessionState.Initialized);
            }
            else if (_deinitializationRequested)
            {
                TryTransitionToState(SessionState.Stopped);
            }
            else if (_state == SessionState.Connecting)
            {
                CheckTimeout();
            }
            return result;
        }


        /// <summary>
        /// Checks whether or not a timeout should happen if the state of the client is <see cref="IsarConnectionState.Connected"/>.
        /// </summary>
        private void CheckTimeout()
        {
            // The field is read without the lock that guards the ConnectionState property.
            if (_connectionState == IsarConnectionState.Connected)
            {
                _connectionTimer.Elapsed -= _connectionTimer_Elapsed;
                _connectionTimer.Stop();
                _connectionTimer.Dispose();
                // Stopping the timer before this transition keeps a late timeout from moving a
                // running session to Stopping.
                TryTransitionToState(SessionState.Running);
            }
        }

        /// <summary>
        /// Does the actual work on each tick. This sends the new pose and gets the current texture.
        /// </summary>
        private bool ProcessEvents(out Texture2D outputTexture)
        {
            // If the pull fails, the previous texture is still handed out, but the method returns
            // false.
            outputTexture = _dataManager.OutputTexture;
            try
            {
                _dataManager.UpdateHeadPose(_shouldUseDeprecatedHeadPose);

                if (_shouldUseDeprecatedHeadPose)
                {
                    _clientApi.PushViewPose_Deprecated(IsarHandle, _dataManager.CurrentPose_Deprecated);
                }
                else
                {
                    _clientApi.PushViewPose(IsarHandle, _dataManager.CurrentPose);
                }

                if (_dataManager.TryToPullFrame(IsarHandle))
                {
                    outputTexture = _dataManager.OutputTexture;
                }
                else
                {
                    return false;
                }

            }
            catch (Exception ex)
            {
                Debug.LogError("[StreamSessionManager]: " + ex.Message);
                return false;
            }


            return true;
        }

        internal void EndCurrentSession()
        {
            TryTransitionToState(SessionState.Stopping);
        }

        internal void InitiateConnection(string ipAddress, uint port, uint timeout)
        {
            _signalingConfig = new SignalingConfigStruct()
            {
                ip = ipAddress,
                port = (int)port
            };
            _timeoutInSeconds = timeout;

            // This is valid only from Created; from any other state the request falls back along
            // the unsuccessful path.
            TryTransitionToState(SessionState.Initializing);
        }

    }
}

namespace Calrinia.Stream
{
    public enum CodecType
    {
        Auto = 0,
        H264,
        H265,
        VP8,
        VP9,
        AV1,
        H265_10Bit,
        AV1_10Bit
    }

    public enum DiagnosticOptions
    {
        Disabled = 0,
        EnableTracing = 1 << 0,
        EnableEventLog = 1 << 1,
        EnableStatsCollector = 1 << 2,
    }
}
