/*
 * Runs whole sessions against a local StreamServer.Server. An address is typed into the panel and
 * Connect is clicked. Frames then advance until a condition holds, and the client state, panel
 * objects, streamed texture and lines the server received are checked. Failure paths are
 * recognised by the header of the dialog the pool shows and by the client's session state. Two
 * facts drive StreamSessionManager directly, calling Tick by hand to see its state sequence and
 * its texture size.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Calrinia.Stream;
using Calrinia.Stream.Client;
using Calrinia.Stream.Native;
using MixedReality.Toolkit.UX;
using StreamServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Calrinia.Tests
{
    /// <summary>
    /// The main flow through the host scene: connect by typed address, stream, and the ways a
    /// session ends.
    /// </summary>
    public class SessionTests
    {
        /// <summary>
        /// The lookup runs on every access, so it finds the manager of whichever scene
        /// HostScene.Start last created.
        /// </summary>
        private static StreamClientManager Client => HostScene.Get<StreamClientManager>("App/Client");

        /// <summary>
        /// The address is written into the field before Connect is clicked, so the click acts on
        /// that text.
        /// </summary>
        private static void Connect(string address)
        {
            Host.Program.Run($"type Panel/Menu/Pages/0/IpInput {address}");
            Host.Program.Run("click Panel/Menu/Pages/0/Connect");
        }

        /// <summary>
        /// Running, with the stream page's Disconnect button shown (it follows a frame later).
        /// </summary>
        private static bool Streaming() => FramesUntil(() => Client.SessionState == SessionState.Running && Host.Program.Find("Panel/Stream/Disconnect").activeSelf
            && HostScene.Get<RawImage>("Panel/Stream/Image").texture != null);

        /// <summary>
        /// The condition is tested before each frame, and the loop stops as soon as it holds. The
        /// final result is tested once more, so a condition that becomes true after the last frame
        /// still passes; the default limit is 300 frames.
        /// </summary>
        private static bool FramesUntil(Func<bool> condition, int frames = 300)
        {
            for (int i = 0; i < frames && !condition(); i++)
            {
                Host.Program.Frames(1);
            }
            return condition();
        }

        /// <summary>
        /// A pose line's timestamp is the current time in nanoseconds since the Unix epoch.
        /// </summary>
        private static bool PoseTimeIsNow(string line)
        {
            // The second space-separated field loses its first two characters and is parsed as
            // nanoseconds. Integer division truncates to whole seconds, so 5_000_000_123 ns
            // becomes 5 s before it is compared with UtcNow within 60 seconds.
            long t = long.Parse(line.Split(' ')[1].Substring(2));
            return Math.Abs(t / 1_000_000_000 - DateTimeOffset.UtcNow.ToUnixTimeSeconds()) < 60;
        }

        private static (string size, double red) Texture()
        {
            var texture = (Texture2D)HostScene.Get<RawImage>("Panel/Stream/Image").texture;
            // Every fourth raw byte, the first channel of each 4-byte pixel, is averaged; the
            // width and height are returned as "WxH".
            return ($"{texture.width}x{texture.height}", texture.RawData.Where((b, i) => i % 4 == 0).Average(b => (double)b));
        }

        [Fact]
        public void Connect_streams_the_server_frames_and_quit_saves_the_data()
        {
            using var server = new Server(0);
            string data = HostScene.Start();
            Connect($"127.0.0.1:{server.Port}");

            Assert.True(FramesUntil(() => Client.SessionState == SessionState.Running && HostScene.Get<RawImage>("Panel/Stream/Image").texture != null));
            Host.Program.Frames(5);
            Assert.True(Host.Program.Find("Panel/Stream").activeInHierarchy);
            Assert.True(Host.Program.Find("Panel/Stream/Disconnect").activeInHierarchy);
            // A y scale of -1 shows the stream image flipped vertically.
            Assert.Equal(-1, Host.Program.Find("Panel/Stream/Image").transform.localScale.y);
            var before = Texture();
            Assert.Equal("1920x1080", before.size);

            // The camera yaw is turned for ten frames and then back. The first-channel mean must
            // differ by more than 10 from before, which shows that newly rendered frames arrived.
            Host.Program.Run("value Camera/Yaw 1");
            Host.Program.Frames(10);
            Host.Program.Run("value Camera/Yaw 0");
            Host.Program.Frames(5);
            Assert.True(Math.Abs(Texture().red - before.red) > 10);
            // The server must have received a HELLO, an SDP and a POSE line carrying a pos= field.
            Assert.True(server.WaitFor(l => l.StartsWith("HELLO")) && server.WaitFor(l => l.StartsWith("SDP")) && server.WaitFor(l => l.StartsWith("POSE") && l.Contains("pos=")));
            Assert.True(PoseTimeIsNow(server.Received.First(l => l.StartsWith("POSE"))));

            // Quitting writes data.stream into the data folder that Start returned, and the file
            // holds the address used.
            Player.Quit();
            Assert.Contains($"127.0.0.1:{server.Port}", File.ReadAllText(Path.Combine(data, "data.stream")));
        }

        [Fact]
        public void An_address_without_port_uses_the_default_port_setting()
        {
            using var server = new Server(0);
            HostScene.Start();
            // The default port is set to the server's port, so the address without a port still
            // reaches it.
            HostScene.Get<DataSourceSettings>("App/Settings").SetValue("settings.DefaultPort", (uint)server.Port);
            Connect("127.0.0.1");

            Assert.True(FramesUntil(() => Client.SessionState == SessionState.Running));
        }

        [Theory]
        [InlineData("300.1.1.1")]
        [InlineData("127.0.0.1:1:2")]
        public void An_invalid_address_shows_the_dialog_and_starts_no_session(string address)
        {
            // 300 is outside the 0–255 range of an IPv4 octet, and two colons do not form
            // host:port. Both inputs are rejected before any session starts.
            HostScene.Start();
            Connect(address);
            Host.Program.Frames(3);

            Assert.Equal("Invalid IP Address", DialogPool.OpenDialog?.Header);
            Assert.Equal(SessionState.Created, Client.SessionState);
            Assert.False(Host.Program.Find("Panel/Stream").activeInHierarchy);
        }

        [Fact]
        public void A_port_where_nothing_listens_fails_after_the_timeout()
        {
            // A loopback port is bound with port 0, its number is read, and the listener is
            // stopped, leaving a known port with no listener.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            HostScene.Start();
            // A timeout setting of 1 lets the failure dialog appear within the 200-frame limit.
            HostScene.Get<DataSourceSettings>("App/Settings").SetValue("settings.ConnectionTimeout", 1u);
            Connect($"127.0.0.1:{port}");

            Assert.True(FramesUntil(() => DialogPool.OpenDialog != null, 200));
            Assert.Equal("Connection Failed", DialogPool.OpenDialog.Header);
            Assert.True(Host.Program.Find("Panel/Menu/Pages/0").activeInHierarchy);
            Assert.False(Host.Program.Find("Panel/Stream").activeInHierarchy);
        }

        [Fact]
        public void A_connection_the_plugin_refuses_fails_at_once()
        {
            HostScene.Start();
            // Port 0 is refused by the native plugin straight away, so the dialog appears within
            // 30 frames and the state stays Created.
            Connect("127.0.0.1:0");

            Assert.True(FramesUntil(() => DialogPool.OpenDialog != null, 30));
            Assert.Equal("Connection Failed", DialogPool.OpenDialog.Header);
            Assert.Equal(SessionState.Created, Client.SessionState);
        }

        [Fact]
        public void The_server_going_away_disconnects_and_a_new_connection_works()
        {
            // This server is not disposed with using, because it is stopped by hand; its port is
            // kept so that a second server can listen on the same one.
            var server = new Server(0);
            int port = server.Port;
            HostScene.Start();
            Connect($"127.0.0.1:{port}");
            Assert.True(Streaming());

            server.Stop();
            Assert.True(FramesUntil(() => DialogPool.OpenDialog != null));
            Assert.Equal("Disconnected", DialogPool.OpenDialog.Header);
            // The Disconnected dialog is answered before the reconnect, and a new server on the
            // same port then brings the client back to Running.
            Host.Program.Run("dialog OK");

            using var again = new Server(port);
            Connect($"127.0.0.1:{port}");
            Assert.True(FramesUntil(() => Client.SessionState == SessionState.Running));
        }

        [Fact]
        public void The_disconnect_button_ends_the_session_and_hides()
        {
            using var server = new Server(0);
            HostScene.Start();
            Connect($"127.0.0.1:{server.Port}");
            Assert.True(Streaming());

            Host.Program.Run("click Panel/Stream/Disconnect");
            Assert.True(FramesUntil(() => DialogPool.OpenDialog != null));
            Assert.Equal("Disconnected", DialogPool.OpenDialog.Header);
            Assert.Equal(SessionState.Created, Client.SessionState);
            Assert.False(Host.Program.Find("Panel/Stream/Disconnect").activeInHierarchy);
        }

        [Fact]
        public void Destroying_the_client_manager_closes_its_connection()
        {
            var log = new StringWriter();
            using var server = new Server(0, log: log);
            HostScene.Start();
            Connect($"127.0.0.1:{server.Port}");
            Assert.True(Streaming());

            // Destroying the manager component must lead the server to log "closed" within 60
            // frames.
            UnityEngine.Object.Destroy(Client);
            Assert.True(FramesUntil(() => log.ToString().Contains("closed"), 60));
        }

        [Fact]
        public void A_2023_server_gets_the_deprecated_pose()
        {
            // A server reporting version 2023.1.0 receives POSE lines with view= fields and never
            // pos= fields.
            using var server = new Server(0, "2023.1.0");
            HostScene.Start();
            Connect($"127.0.0.1:{server.Port}");

            Assert.True(Streaming());
            Assert.True(server.WaitFor(l => l.StartsWith("POSE") && l.Contains("view=")));
            Assert.True(PoseTimeIsNow(server.Received.First(l => l.StartsWith("POSE"))));
            Assert.DoesNotContain(server.Received, l => l.StartsWith("POSE") && l.Contains("pos="));
        }

        [Fact]
        public void Session_falls_back_on_an_invalid_request_and_returns_to_created_after_stopping()
        {
            // The player state is reset without starting the scene, and the session manager is
            // driven by direct calls.
            Player.Reset();
            var session = new StreamSessionManager();
            int ended = 0;
            session.SessionEnded += () => ended++;
            Assert.Equal(SessionState.Created, session.State);
            session.SetSessionSettings("test", CodecType.H264, 0, new IceServerSettings[0], 15000, false, new PortRangeStruct());

            // A second start is no transition from Initializing: it falls back to Stopped, which
            // ends the session and makes it ready again.
            session.InitiateConnection("127.0.0.1", 9, 1);
            Assert.Equal(SessionState.Initializing, session.State);
            session.InitiateConnection("127.0.0.1", 9, 1);
            Assert.Equal(1, ended);
            Assert.Equal(SessionState.Created, session.State);

            // An empty address fails the native creation: the session stops and is ready again,
            // and listeners get each state it went through.
            var states = new List<SessionState>();
            session.StateChanged += states.Add;
            session.InitiateConnection("", 9999, 1);
            // Tick processes the failed native creation, which drives the session through stopping
            // and disposal back to Created.
            session.Tick();
            Assert.Equal(2, ended);
            Assert.Equal(SessionState.Created, session.State);
            Assert.Equal(new[] { SessionState.Initializing, SessionState.Initialized, SessionState.Stopping, SessionState.Stopped, SessionState.Disposed, SessionState.Created }, states);
        }

        [Fact]
        public void An_odd_resolution_gets_a_texture_of_the_even_size_the_stream_sends()
        {
            using var server = new Server(0);
            HostScene.Start();
            var session = new StreamSessionManager();
            // An odd width of 1279 is set; the received texture must have the even width 1280.
            session._dataManager.Width = 1279;
            session.SetSessionSettings("test", CodecType.H264, 0, new IceServerSettings[0], 15000, false, new PortRangeStruct());
            session.InitiateConnection("127.0.0.1", (uint)server.Port, 5);

            Texture2D texture = null;
            // The assignment inside the lambda keeps the last texture from Tick, so the first
            // non-null one can be checked afterwards.
            Assert.True(FramesUntil(() => (texture = session.Tick().receivedTexture) != null));
            Assert.Equal(1280, texture.width);
            // The session is ended and ticked once so that it shuts down.
            session.EndCurrentSession();
            session.Tick();
        }
    }
}
