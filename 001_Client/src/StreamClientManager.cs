using System;
using Calrinia.Stream;
using Calrinia.Stream.Client;
using Calrinia.Stream.Client.Simulation;
using UnityEngine;
using UnityEngine.UI;

public class StreamClientManager : MonoBehaviour
{
    /// <summary>
    /// Gets or sets the render target.
    /// </summary>
    /// <value>
    /// The render target.
    /// </value>
    public RawImage RenderTarget
    {
        get
        {
            return _target;
        }
        set
        {
            _target = value;
            // The setter always reapplies the stream material. A null value reaches SetupTarget
            // unchecked.
            SetupTarget();
        }
    }

    /// <summary>Gets the session state.</summary>
    /// <value>The session state.</value>
    public SessionState SessionState => (Client as StreamDesktopClient).StreamClient.State;

    /// <summary>
    /// Called when [session state changed].
    /// </summary>
    public event Action<SessionState> SessionStateChanged;

    public event Action SwitchingToNative;

    public event Action OnStreamTerminated;

    public event Action SwitchedToUnity;

    /// <summary>
    /// Gets the Stream Client.
    /// </summary>
    /// <value>
    /// The Stream Client.
    /// </value>
    public StreamClientBase Client
    {
        get { return _client; }
    }

    /// <summary>Gets the resources path.</summary>
    /// <value>The resources path.</value>
    public string ResourcesPath
    {
        get { return _resourcesPath; }
        set { _resourcesPath = value; }
    }

    #region Unity callback methods

    void Awake()
    {
        _resourcesPath = Application.streamingAssetsPath;
        _openXRManager = new StreamOpenXRManager();

        // Without an input simulator the client is never created, so _client stays null.
        // FixedUpdate, StartConnection and SetStreamSettings then do nothing.
        if (_inputSimulator == null)
        {
            Debug.LogWarning("[StreamClientManager]: Stream Input Simulator is not assigned!");
            return;
        }

        _client = new StreamDesktopClient();
        // The mediator is bound to the inner stream client, so it must be created after _client
        // and before any connection starts.
        _dataMediator = new StreamDataMediator(_inputSimulator, (_client as StreamDesktopClient).StreamClient);
        (_client as StreamDesktopClient).StreamClient.Connected += StreamClient_Connected;
        
        (_client as StreamDesktopClient).SessionStateChanged += StreamClientManager_SessionStateChanged;

        if (_target != null)
        {
            SetupTarget();
        }

        if (_client != null)
        {
            _client.ConnectionTerminated += _client_OnConnectionTerminated;
        }
    }

    private void StreamClientManager_SessionStateChanged(SessionState obj)
    {
        StartCoroutine(InvokeSessionChangedNextFrame(obj));
    }

    private System.Collections.IEnumerator InvokeSessionChangedNextFrame(SessionState newState)
    {
        // Waiting one frame moves the public SessionStateChanged event off the client's callback
        // and onto the coroutine, so subscribers run inside Unity's frame loop on the main thread.
        // Removing the yield would hand them the state at the moment the client raised it.
        yield return null;
        SessionStateChanged?.Invoke(newState);
    }

    private void StreamClient_Connected()
    {
        SetTextureScale(true);
        Debug.Log("[StreamClientManager]: StreamClient_Connected");
    }

    private void SetTextureScale(bool connected)
    {
        // While connected the image is flipped vertically (Y = -1), because the received frames
        // arrive upside down relative to the RawImage. Passing false restores the normal scale of
        // 1 when the stream ends. Without a render target there is nothing to flip.
        if (_target == null) return;
        _target.gameObject.transform.localScale = new Vector3(1, connected ? -1 : 1, 1);
    }
    
    private void _client_OnConnectionTerminated(object sender, EventArgs e)
    {
        // Clearing the flag and stopping input forwarding first means no events are forwarded
        // while the listeners below react to the end of the stream.
        _hasConnectionStarted = false;
        _dataMediator?.StopReceivingEvents();
        SetTextureScale(false);
        OnStreamTerminated?.Invoke();
        SwitchedToUnity?.Invoke();
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Sets the connection data.
    /// </summary>
    /// <param name="parameters">The stream client parameters.</param>
    public void SetStreamSettings(StreamClientParameters parameters)
    {
        _client?.SetInitializationData(parameters);
        if (_dataMediator != null)
        {
            _dataMediator.CurrentSimulatedControllerType = parameters.ControllerType;
        }
    }

    /// <summary>
    /// Starts the client side application
    /// </summary>
    public void StartConnection(string ipAddress, uint port, uint timeout)
    {
        _client?.StartConnection(ipAddress, port, timeout);
        _dataMediator?.StartReceivingEvents();
        _hasConnectionStarted = true;
    }

    #endregion


    private void FixedUpdate()
    {
        if (_client == null) return;

        // query state changes
        if ((this._client as StreamDesktopClient)?.StreamClient?.State < SessionState.Initializing) return;
        _dataMediator?.QueryMouseState();

        // The returned texture replaces the image content every fixed step once the session is
        // connected.
        var frameData = (_client as StreamDesktopClient).Update();
        if (_target != null) RenderTarget.texture = frameData;
    }

    public void Disconnect()
    {
        if (_client != null)
        {
            (_client as StreamDesktopClient).Stop();
        }
    }

    private void OnApplicationQuit()
    {
        if (_client != null)
        {
            (_client as StreamDesktopClient).Stop();
        }
    }

    private void OnDestroy()
    {
        // A destroyed manager ticks the client no more: end its session and let go of its events.
        if (_client != null)
        {
            _client.ConnectionTerminated -= _client_OnConnectionTerminated;
            (_client as StreamDesktopClient).SessionStateChanged -= StreamClientManager_SessionStateChanged;
            (_client as StreamDesktopClient).StreamClient.Connected -= StreamClient_Connected;
            _dataMediator.StopReceivingEvents();
            (_client as StreamDesktopClient).Stop();
        }
    }

    private void OnApplicationPause(bool pause)
    {
        // Only pausing stops the client; resuming does not reconnect.
        if (pause && _client != null)
        {
            (_client as StreamDesktopClient).Stop();
        }
    }

    #region private members

    /// <summary>
    /// set render material to Raw Image
    /// </summary>
    private void SetupTarget()
    {
        _target.material = _streamRenderMaterial;
    }

    [SerializeField]
    private StreamInputSimulator _inputSimulator;

    [SerializeField]
    private RawImage _target;

    [SerializeField]
    private Material _streamRenderMaterial;

    private string _resourcesPath;

    private bool _hasConnectionStarted;
    
    private StreamOpenXRManager _openXRManager;

    private StreamClientBase _client;
    private StreamDataMediator _dataMediator;

    #endregion
}
