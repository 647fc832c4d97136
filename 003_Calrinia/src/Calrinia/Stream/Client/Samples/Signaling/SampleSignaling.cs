/*
 * Carries signaling over a single TCP connection. Start connects while the caller waits, then
 * starts a background reader thread. The Send methods write escaped XML lines through a shared
 * writer, and the reader turns each incoming line into an SDP or ICE callback. A lock guards the
 * client and the writer, which Start, Stop, Send and the reader all use. Comparing the stored
 * client with the reader's own client tells a lost link from one that was stopped or replaced.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;
using Calrinia.Stream.Client.Signaling;
using UnityEngine;

namespace Calrinia.Stream.Client.Samples.Signaling
{
    /// <summary>
    /// Sample signaling transport: a TCP link to the signaling address carrying one XML message a
    /// line, e.g. &lt;Sdp&gt;..&lt;/Sdp&gt; or &lt;IceCandidate sdp-mid=".." mline-index=".."&gt;..&lt;/IceCandidate&gt;.
    /// </summary>
    public class SampleSignaling : SignalingBase
    {
        /// <summary>
        /// Guards _client and _writer, which the reader thread and the callers of Send, Start and
        /// Stop share.
        /// </summary>
        private readonly object _lock = new object();
        private TcpClient _client;
        private StreamWriter _writer;
        private Thread _readerThread;

        public override void Start(string ipAddress, uint port)
        {
            // A second Start first closes the old link; that link's reader then finds _client
            // changed and reports nothing.
            Stop();
            var client = new TcpClient();
            lock (_lock)
            {
                // Stored before connecting, so a Stop during the blocking Connect can take this
                // client and close it.
                _client = client;
            }
            try
            {
                // The link is up before Start returns, so the offer that follows is not lost.
                client.Connect(ipAddress, (int)port);
                lock (_lock)
                {
                    // If Stop or another Start replaced the client while Connect was blocking,
                    // this attempt quits with no writer and no reader thread.
                    if (_client != client)
                        return;
                    // No byte-order mark and a bare \n ending give the peer plain UTF-8 lines, and
                    // AutoFlush sends each message at once.
                    _writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
                }
            }
            catch (Exception e)
            {
                Debug.Log($"[SampleSignaling]: {e.Message}");
                // Clears the fields before the failure is reported.
                Stop();
                SetConnectionState(false);
                return;
            }
            // Reading runs on its own thread, so the caller is not blocked by it.
            _readerThread = new Thread(() => Run(client)) { IsBackground = true, Name = "SampleSignaling" };
            _readerThread.Start();
        }

        public override void Stop()
        {
            TcpClient client;
            lock (_lock)
            {
                client = _client;
                _client = null;
                _writer = null;
            }
            // Closing ends the reader thread; a deliberate stop reports nothing back.
            client?.Close();
        }

        public override void SendSdp(string sdp)
        {
            Send($"<{Tokens.SDP}>{Escape(sdp)}</{Tokens.SDP}>");
        }

        public override void SendIceCandidate(string mId, int mLineIndex, string candidate)
        {
            Send($"<{Tokens.ICE_CANDIDATE} {Tokens.ICE_MID}=\"{Escape(mId)}\" {Tokens.ICE_MLINE_INDEX}=\"{mLineIndex}\">{Escape(candidate)}</{Tokens.ICE_CANDIDATE}>");
        }

        private void Run(TcpClient client)
        {
            try
            {
                // Reported from the reader thread, not from Start.
                SetConnectionState(true);
                var reader = new StreamReader(client.GetStream(), Encoding.UTF8);
                string line;
                // ReadLine returns null when the peer closes the stream; a Close from Stop makes
                // it throw instead, and the catch below logs that.
                while ((line = reader.ReadLine()) != null)
                {
                    if (!string.IsNullOrWhiteSpace(line))
                        HandleMessage(line);
                }
            }
            catch (Exception e)
            {
                Debug.Log($"[SampleSignaling]: {e.Message}");
            }

            // Only a link that was lost (not one closed by Stop) is reported as down.
            bool lost;
            lock (_lock)
            {
                // Stop and a newer Start change _client first, so for them lost is false; a peer
                // closing the socket leaves _client equal to client, so that link is reported
                // down.
                lost = _client == client;
                if (lost)
                {
                    _client = null;
                    _writer = null;
                }
            }
            // Closed in every case, even when Stop already closed it.
            client.Close();
            try
            {
                if (lost)
                    SetConnectionState(false);
            }
            catch (Exception e)
            {
                Debug.LogError($"[SampleSignaling]: {e.Message}");
            }
        }

        private void HandleMessage(string line)
        {
            try
            {
                // Each line is read as its own XML document; MoveToContent skips a declaration to
                // reach the root element, whose name picks the handler.
                using var reader = XmlReader.Create(new StringReader(line));
                reader.MoveToContent();
                if (reader.Name == Tokens.SDP)
                {
                    IsarXmlReader.ReadSdp(reader, out var sdp);
                    SdpReceived(sdp);
                }
                else if (reader.Name == Tokens.ICE_CANDIDATE)
                {
                    IsarXmlReader.ReadIceCandidate(reader, out var mid, out var mLineIndex, out var candidate);
                    IceReceived(mid, mLineIndex, candidate);
                }
                else
                {
                    Debug.LogWarning($"[SampleSignaling]: Unknown message {reader.Name}");
                }
            }
            catch (Exception e)
            {
                // A malformed line is logged and dropped, and the reader goes on with the next
                // line.
                Debug.LogError($"[SampleSignaling]: Invalid message '{line}': {e.Message}");
            }
        }

        private void Send(string message)
        {
            // Writes run under the lock, so messages sent from different threads cannot interleave
            // within a line and Stop cannot clear the writer during a write.
            lock (_lock)
            {
                // Null before Start has connected and after Stop or a lost link.
                if (_writer == null)
                {
                    Debug.LogWarning("[SampleSignaling]: Not connected, message dropped");
                    return;
                }
                try
                {
                    _writer.WriteLine(message);
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                {
                    Debug.LogError($"[SampleSignaling]: {e.Message}");
                }
            }
        }

        /// <summary>
        /// Line breaks become character references, so a message always fits on one line.
        /// </summary>
        private static string Escape(string text)
        {
            // SecurityElement.Escape turns <, >, &, quotes and apostrophes into entities, and null
            // becomes empty. The references also survive XML attribute normalization, where a
            // literal newline would become a space, so "a\nb" in sdp-mid reads back as "a\nb".
            return SecurityElement.Escape(text ?? "").Replace("\r", "&#13;").Replace("\n", "&#10;");
        }
    }
}
