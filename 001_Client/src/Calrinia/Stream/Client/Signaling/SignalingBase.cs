#nullable enable
using Calrinia.Stream.Native;
using Calrinia.Stream.Native.Signaling;

namespace Calrinia.Stream.Client.Signaling
{
	internal delegate void SdpReceivedEventHandler(string sdp);
	internal delegate void IceCandidateReceivedEventHandler(string mId, int mLineIndex, string candidate);

	/// <summary>
	/// Delegate for connection state changed event.
	/// </summary>
	/// <param name="state">Connection state.</param>
	public delegate void ConnectionStateChangedEventHandler(IsarConnectionState state);

	/// <summary>
	/// Base class to manage signaling specification with application.
	/// </summary>
	public abstract class SignalingBase : Native.Signaling.Signaling
	{
		/// <summary>
		/// Raise when connection state changed.
		/// </summary>
		public event ConnectionStateChangedEventHandler? OnConnectionStateChanged;

		/// <summary>
		/// Raise when sdp received from signaling server.
		/// </summary>
		internal event SdpReceivedEventHandler? OnSdpReceived;

		/// <summary>
		/// Raise when ICE candidate received from signaling server.
		/// </summary>
		internal event IceCandidateReceivedEventHandler? OnIceReceived;

		/// <summary>
		/// Function to implement start processing to connect.
		/// </summary>
		public abstract void Start(string ipAddress, uint port);

		/// <summary>
		/// Function to implement stop processing.
		/// </summary>
		public abstract void Stop();

		/// <summary>
		/// Function to implement sending of sdp.
		/// </summary>
		/// <param name="sdp">SDP.</param>
		public abstract void SendSdp(string sdp);

		/// <summary>
		/// Function to implement sending of ICE candidate.
		/// </summary>
		/// <param name="mId">MID in candidate.</param>
		/// <param name="mLineIndex">mLineIndex in candidate.</param>
		/// <param name="candidate">Candidate.</param>
		public abstract void SendIceCandidate(string mId, int mLineIndex, string candidate);

		/// <summary>
		/// Constructor that registers the signaling events.
		/// </summary>
		protected SignalingBase()
		{
			// Handlers are wired during construction, so the native layer can call the subclass
			// overrides as soon as the object exists, before any further setup.
			Initialize();
		}

		/// <summary>
		/// Initialize events of InternalStreamServer.
		/// </summary>
		internal void Initialize()
		{
			// Each native hook is bound to the matching override. Calling Initialize again would
			// subscribe the handlers a second time, so every native request would run twice.
			StartInternal += Start;
			StopInternal += Stop;
			SendSdpInternal += SendSdp;
			// State changes from the native layer go through ConnectionChanged, which raises the
			// public event, and never go to subclass code directly.
			ConnectionChangedInternal += ConnectionChanged;
			SendIceCandidateInternal += SendIceCandidate;
		}

		/// <summary>
		/// Function to be called by successor when sdp received from signaling server.
		/// </summary>
		/// <param name="sdp">SDP.</param>
		public void SdpReceived(string sdp)
		{
			// Received descriptions go straight to the native layer. Subclasses call this rather
			// than raising OnSdpReceived, which this class never raises.
			SetRemoteSdpInternal(sdp);
		}

		/// <summary>
		/// Function to be called by successor when ICE candidate received from signaling server.
		/// </summary>
		/// <param name="mId">MID in candidate.</param>
		/// <param name="mLineIndex">mLineIndex in candidate.</param>
		/// <param name="candidate">Candidate.</param>
		public void IceReceived(string mId, int mLineIndex, string candidate)
		{
			// The mId and mLineIndex values are passed through unchanged, so they must match the
			// candidate as the server sent it.
			SetRemoteIceCandidateInternal(mId, mLineIndex, candidate);
		}

		/// <summary>
		/// Function to be called by successor when connection state changed.
		/// </summary>
		/// <param name="state">Connection state.</param>
		public void SetConnectionState(bool state)
		{
			// The subclass reports only connected or not connected. Whatever IsarConnectionState
			// comes back arrives later through ConnectionChanged.
			SetConnectionStateInternal(state);
		}

		/// <summary>
		/// Convert connection state to method call.
		/// </summary>
		/// <param name="state">Connection state.</param>
		private void ConnectionChanged(IsarConnectionState state)
		{
			// With no subscribers, the state change is dropped.
			OnConnectionStateChanged?.Invoke(state);
		}
	}
}
