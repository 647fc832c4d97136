/*
 * A Unity component that owns a desktop stream client, feeds it simulated input and shows its
 * frames on a RawImage. Awake builds the client and a StreamDataMediator only when an input
 * simulator is assigned, then subscribes to session, connection and termination events.
 * StartConnection starts the client and input forwarding. After that, once the session reaches
 * Session_Creating, FixedUpdate polls mouse state, pulls the current frame and puts it on the
 * target. Disconnect, quitting, pausing and destruction each stop the client. The termination
 * handler stops input forwarding, undoes the flip and raises OnStreamTerminated, then
 * SwitchedToUnity.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Calrinia.Stream.Client;
using Calrinia.Stream.Client.Simulation;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Calrinia.Stream.Client
{
    public class StreamClientManager : MonoBehaviour
    {
        public event Action SwitchingToNative;
        public event Action OnStreamTerminated;
        public event Action SwitchedToUnity;
        public event Action<SessionState> SessionStateChanged;

        [SerializeField]
        Calrinia.Stream.Client.Simulation.StreamInputSimulator _inputSimulator;

        [SerializeField]
        private RawImage _target;

        [SerializeField]
        private Material _streamRenderMaterial;

        [SerializeField]
        private List<Texture2D> _textures = new List<Texture2D>();

        bool _hasConnectionStarted = false;

        /// <summary>
        /// Awake sets this to Application.streamingAssetsPath, which replaces any value assigned
        /// through ResourcesPath before Awake runs.
        /// </summary>
        private string _resourcesPath;

        #region interface

        private StreamDataMediator _dataMediator;
        private StreamClientBase _client;

        /// <summary>
        /// Target to render the stream to.
        /// Has to be a RawImage.
        /// </summary>
        public RawImage RenderTarget
        {
            get
            {
                return _target;
            }
            // Each assignment also applies the stream material; assigning null throws
            // NullReferenceException in SetupTarget.
            set
            {
                _target = value;
                SetupTarget();
            }
        }

        private void SetupTarget()
        {
            _target.material = _streamRenderMaterial;
        }

        /// <summary>
        /// Client instance
        /// </summary>
        public StreamClientBase Client
        {
            get => _client;
        }

        /// <summary>
        /// Client resources path
        /// </summary>
        public string ResourcesPath
        {
            get => _resourcesPath;
            set
            {
                _resourcesPath = value;
            }
        }

        #endregion interface

        #region unity

        void Awake()
        {
            _resourcesPath = Application.streamingAssetsPath;
            // With no simulator, _client stays null and the client-driven methods below skip their
            // work.
            if (_inputSimulator == null)
                return;

            _client = new StreamDesktopClient();

            // The mediator links the simulator to the inner StreamClient, which is the object that
            // receives the simulated input.
            _dataMediator = new StreamDataMediator(_inputSimulator, (_client as StreamDesktopClient).StreamClient);

            (_client as StreamDesktopClient).SessionStateChanged += StreamClientManager_SessionStateChanged;

            (_client as StreamDesktopClient).StreamClient.SetEstablishingTextures(_textures);
            (_client as StreamDesktopClient).StreamClient.Connected += StreamClient_Connected;

            // The material is applied here only when a target was assigned in the Inspector; later
            // targets get it through the RenderTarget setter.
            if (_target != null)
            {
                SetupTarget();
            }

            if (_client != null)
            {
                _client.ConnectionTerminated += _client_OnConnectionTerminated;
            }
        }

        /// <summary>
        /// Subscribers get the new state one frame later inside a coroutine, not inside the
        /// client's own event call; each change starts its own coroutine.
        /// </summary>
        private void StreamClientManager_SessionStateChanged(SessionState obj)
        {
            StartCoroutine(InvokeSessionChangedNextFrame(obj));
        }

        IEnumerator InvokeSessionChangedNextFrame(SessionState newState)
        {
            // Wait until next update so our current thread does not crash
            yield return null;

            SessionStateChanged?.Invoke(newState);
        }

        private void StreamClient_Connected()
        {
            // Flip Texture in sample!
            SetTextureScale(true);
        }

        private void SetTextureScale(bool connected)
        {
            // A y scale of -1 mirrors the image vertically while connected; 1 restores it after
            // termination. Without a render target there is nothing to flip.
            if (_target == null)
                return;
            _target.gameObject.transform.localScale = new Vector3(1.0f, connected ? -1.0f : 1.0f, 1.0f);
        }

        /// <summary>
        /// Input forwarding stops and the image is unflipped before the public events run, so
        /// handlers see the manager already reset.
        /// </summary>
        private void _client_OnConnectionTerminated(object sender, EventArgs e)
        {
            _hasConnectionStarted = false;

            _dataMediator?.StopReceivingEvents();

            SetTextureScale(false);

            OnStreamTerminated?.Invoke();

            SwitchedToUnity?.Invoke();
        }

        /// <summary>
        /// The controller type is copied to the mediator so simulated input matches the settings;
        /// with no client, nothing happens.
        /// </summary>
        public void SetStreamSettings(StreamClientParameters parameters)
        {
            _client?.SetInitializationData(parameters);

            if (_dataMediator != null)
                _dataMediator.CurrentSimulatedControllerType = parameters.ControllerType;
        }

        /// <summary>
        /// The mediator starts forwarding input only after the client's StartConnection call
        /// returns.
        /// </summary>
        public void StartConnection(string ipAddress, uint port, uint timeout)
        {
            _client?.StartConnection(ipAddress, port, timeout);
            _dataMediator?.StartReceivingEvents();
            _hasConnectionStarted = true;
        }

        void FixedUpdate()
        {
            if (_client == null)
                return;
            // Frames are pulled only when the state is Session_Creating or later in the enum's
            // order.
            if ((_client as StreamDesktopClient)?.StreamClient?.State < SessionState.Session_Creating)
                return;

            // Mouse state is queried before Update, so each frame is produced after that step's
            // input.
            _dataMediator?.QueryMouseState();

            var currentFrame = (_client as StreamDesktopClient).Update();

            // Assigning through the getter does not reapply the material on each step.
            if (_target != null)
                RenderTarget.texture = currentFrame;
        }

        public void Disconnect()
        {
            if (_client != null)
            {
                (_client as StreamDesktopClient).Stop();
            }
        }

        void OnApplicationQuit()
        {
            if (_client != null)
            {
                (_client as StreamDesktopClient).Stop();
            }
        }

        void OnDestroy()
        {
            // A destroyed manager ticks the client no more: end its session and let go of its events.
            if (_client != null)
            {
                // Handlers are removed before Stop, so if Stop reports termination,
                // _client_OnConnectionTerminated no longer runs on this destroyed object.
                _client.ConnectionTerminated -= _client_OnConnectionTerminated;
                (_client as StreamDesktopClient).SessionStateChanged -= StreamClientManager_SessionStateChanged;
                (_client as StreamDesktopClient).StreamClient.Connected -= StreamClient_Connected;
                _dataMediator.StopReceivingEvents();
                (_client as StreamDesktopClient).Stop();
            }
        }

        /// <summary>
        /// Only pausing stops the client; resuming does not restart it.
        /// </summary>
        void OnApplicationPause(bool pause)
        {
            if (pause && _client != null)
            {
                (_client as StreamDesktopClient).Stop();
            }
        }
        #endregion unity
    }
}
