/*
 * Checks that a client handed the sample signaling transport reaches a running, visible stream
 * while sending SDP and ICE as XML elements, and that a lost link on that transport opens a
 * "Disconnected" dialog. It also checks how the XML reader parses candidates and SDP text. The
 * scene is advanced frame by frame while waiting for each state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Calrinia.Stream;
using Calrinia.Stream.Client;
using Calrinia.Stream.Client.Samples.Signaling;
using MixedReality.Toolkit.UX;
using StreamServer;
using Xunit;

namespace Calrinia.Tests
{
    /// <summary>
    /// A signaling transport handed in the client parameters carries the SDP and ICE exchange.
    /// </summary>
    public class SignalingTests
    {
        [Fact]
        public void The_sample_transport_carries_the_exchange_and_its_lost_link_ends_the_session()
        {
            using var server = new Server(0);
            HostScene.Start();
            var client = HostScene.Get<StreamClientManager>("App/Client");
            var signaling = new SampleSignaling();
            client.SetStreamSettings(new StreamClientParameters(15000, CodecSettings.H264, false, signaling, "test",
                ColorSpaceSetting.Gamma, false, IsarControllerType.IsarXRControllerType_Meta_Quest_3_Controller, new List<IceServerSettings>(), null));
            // The port passed here is read back from the server, not the 0 it was built with.
            client.StartConnection("127.0.0.1", (uint)server.Port, 5);

            var image = HostScene.Get<UnityEngine.UI.RawImage>("Panel/Stream/Image");
            // Polls for at most 300 frames until the session runs, the Disconnect button shows and
            // the image has a texture. A timeout still reaches the asserts below and fails there.
            for (int i = 0; i < 300 && !(client.SessionState == SessionState.Running && Host.Program.Find("Panel/Stream/Disconnect").activeSelf && image.texture != null); i++)
            {
                Host.Program.Frames(1);
            }
            Assert.Equal(SessionState.Running, client.SessionState);
            Assert.Contains(server.Received, l => l.StartsWith("<Sdp>"));
            Assert.Contains(server.Received, l => l.StartsWith("<IceCandidate"));
            // Rules out lines starting with "SDP ", so the exchange counts only in its XML form.
            Assert.DoesNotContain(server.Received, l => l.StartsWith("SDP "));

            // Reports the link as down, then waits up to 300 frames for a dialog to open.
            signaling.SetConnectionState(false);
            for (int i = 0; i < 300 && DialogPool.OpenDialog == null; i++)
            {
                Host.Program.Frames(1);
            }
            Assert.Equal("Disconnected", DialogPool.OpenDialog?.Header);
            signaling.Stop();
        }

        private static XmlReader Reader(string xml)
        {
            var reader = XmlReader.Create(new StringReader(xml));
            // Moves onto the root element so each reader call starts at that element.
            reader.MoveToContent();
            return reader;
        }

        [Fact]
        public void IsarXmlReader_reads_candidates_and_sdp_text()
        {
            IsarXmlReader.ReadIceCandidate(Reader("<IceCandidate sdp-mid=\"video\" mline-index=\"2\">candidate:1 1 udp 1 10.0.0.1 9 typ host</IceCandidate>"),
                out var mid, out var index, out var candidate);
            Assert.Equal(("video", 2, "candidate:1 1 udp 1 10.0.0.1 9 typ host"), (mid, index, candidate));

            // The &#13;&#10; references decode to CR LF, so the SDP keeps its line break.
            IsarXmlReader.ReadSdp(Reader("<Sdp>v=0&#13;&#10;o=- 1 1 IN IP4 127.0.0.1</Sdp>"), out var sdp);
            Assert.Equal("v=0\r\no=- 1 1 IN IP4 127.0.0.1", sdp);

            // Without an mline-index attribute the reader throws ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => IsarXmlReader.ReadIceCandidate(Reader("<IceCandidate sdp-mid=\"0\">c</IceCandidate>"), out _, out _, out _));
        }
    }
}
