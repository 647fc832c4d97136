/*
 * Bridges a WebSocket implemented in page script to C# through functions imported from
 * "__Internal". RegisterCallbacks hands the plugin pointers to four static callback methods. After
 * that, Connect, Send and Close forward straight to the plugin, and the plugin's calls come back
 * through those methods, which raise static events. Because every member is static, one connection
 * and one set of subscribers serve the whole program. DataChannelObserver and DataBuffer are
 * separate types for channel callbacks and payloads.
 */
using UnityEngine;
using AOT;
using System.Runtime.InteropServices;

namespace Calrinia.Stream.WebInterfaces
{
	public abstract class DataChannelObserver
	{
		/// <summary>
		/// Subclasses must handle state changes and messages; the buffered-amount hook defaults to
		/// doing nothing, and the network-thread check defaults to false.
		/// </summary>
		public abstract void OnStateChange();
		public abstract void OnMessage(DataBuffer buffer);
		public virtual void OnBufferedAmountChange(ulong sentDataSize) { }
		public virtual bool IsOkToCallOnTheNetworkThread() { return false; }
	}

	public class DataBuffer
	{
		/// <summary>
		/// Setters are private, so both values are fixed by the constructor; the array is kept by
		/// reference, not copied.
		/// </summary>
		public byte[] Data { get; private set; }
		public bool IsBinary { get; private set; }

		public DataBuffer(byte[] data, bool isBinary)
		{
			Data = data;
			IsBinary = isBinary;
		}
	}


	internal static class WebSocketInterface
	{
		[DllImport("__Internal", EntryPoint = "WebSocketConnect")]
		private static extern void WebSocketConnect(string url);

		[DllImport("__Internal", EntryPoint = "WebSocketSend")]
		private static extern void WebSocketSend(string message);

		[DllImport("__Internal", EntryPoint = "WebSocketClose")]
		private static extern void WebSocketClose();

		[DllImport("__Internal", EntryPoint = "SetWebSocketOpenCallback")]
		private static extern void SetWebSocketOpenCallback(System.IntPtr callbackPtr);

		[DllImport("__Internal", EntryPoint = "SetWebSocketMessageCallback")]
		private static extern void SetWebSocketMessageCallback(System.IntPtr callbackPtr);

		[DllImport("__Internal", EntryPoint = "SetWebSocketCloseCallback")]
		private static extern void SetWebSocketCloseCallback(System.IntPtr callbackPtr);

		[DllImport("__Internal", EntryPoint = "SetWebSocketErrorCallback")]
		private static extern void SetWebSocketErrorCallback(System.IntPtr callbackPtr);

		/// <summary>
		/// The ?.Invoke calls below skip events that have no subscribers, so a callback that
		/// arrives before anyone subscribes is dropped.
		/// </summary>
		public static event System.Action OnWebSocketOpen;
		public static event System.Action<string> OnWebSocketMessage;
		public static event System.Action OnWebSocketClose;
		public static event System.Action OnWebSocketError;

		// Call this once at startup to register the callbacks in the WebSocket DLL
		public static void RegisterCallbacks()
		{
			SetWebSocketOpenCallback(Marshal.GetFunctionPointerForDelegate(new System.Action(WebSocketOpenCallback)));
			SetWebSocketMessageCallback(Marshal.GetFunctionPointerForDelegate(new System.Action<int>(WebSocketMessageCallback)));
			SetWebSocketCloseCallback(Marshal.GetFunctionPointerForDelegate(new System.Action(WebSocketCloseCallback)));
			SetWebSocketErrorCallback(Marshal.GetFunctionPointerForDelegate(new System.Action(WebSocketErrorCallback)));
		}

		// Initialize the WebSocket connection
		public static void Connect(string url)
		{
			WebSocketConnect(url);
		}

		// Send data through the WebSocket
		public static void Send(string message)
		{
			WebSocketSend(message);
		}

		// Close the WebSocket connection
		public static void Close()
		{
			WebSocketClose();
		}

		// Callback functions for WebSocket events (called from JS)
		[MonoPInvokeCallback(typeof(System.Action))]
		public static void WebSocketOpenCallback()
		{
			OnWebSocketOpen?.Invoke();
		}

		/// <summary>
		/// MonoPInvokeCallback lets AOT builds expose this static method to native code; its
		/// delegate type matches the Action&lt;int&gt; wrapped in RegisterCallbacks.
		/// </summary>
		[MonoPInvokeCallback(typeof(System.Action<int>))]
		public static void WebSocketMessageCallback(int messagePtr)
		{
			// The plugin passes the string's address as an int, which is widened to IntPtr and
			// read as a null-terminated string.
			var message = Marshal.PtrToStringAuto((System.IntPtr)messagePtr);
			OnWebSocketMessage?.Invoke(message);
		}

		[MonoPInvokeCallback(typeof(System.Action))]
		public static void WebSocketCloseCallback()
		{
			OnWebSocketClose?.Invoke();
		}

		[MonoPInvokeCallback(typeof(System.Action))]
		public static void WebSocketErrorCallback()
		{
			OnWebSocketError?.Invoke();
		}
	}
}
