/*
 * Drives the host scene while it streams to a local StreamServer and checks what that server logs.
 * Each test gets a fresh scene and server, types the server's address into the menu and waits for
 * a running session. Input is given as host commands (press, release, value, mouse, frames, click)
 * through Run. Results are read as text lines whose first word is their kind (INPUT, POSE, DATA,
 * CHANNEL) and whose fields are name=value words. A test takes a Mark first so that Lines sees
 * only what came after, and Settled waits until the line count holds still over a 60 ms wait
 * before anything is read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Calrinia.Stream.Client;
using Calrinia.Stream.Client.Extensions;
using Calrinia.Stream.Client.Simulation;
using Calrinia.Stream.Native.Input;
using MixedReality.Toolkit.Input.Simulation;
using StreamServer;
using UnityEngine;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.UI;
using Xunit;

namespace Calrinia.Tests
{
    /// <summary>
    /// Simulated input while streaming, through the host scene: what the server receives, and the legend.
    /// </summary>
    public class InputTests : IDisposable
    {
        /// <summary>
        /// One server per instance: xUnit builds a new instance for each test, and Connect types
        /// this server's Port into the menu.
        /// </summary>
        private readonly Server _server = new Server(0, log: TextWriter.Null);

        /// <summary>
        /// Every test starts from a freshly built scene with a running session, so none depends on
        /// what an earlier test toggled.
        /// </summary>
        public InputTests()
        {
            HostScene.Start();
            Connect();
        }

        /// <summary>
        /// Stops the server after each test; the scene is rebuilt by the next constructor's
        /// HostScene.Start.
        /// </summary>
        public void Dispose() => _server.Stop();

        /// <summary>
        /// The cast throws InvalidCastException if the manager holds a client other than a
        /// StreamDesktopClient.
        /// </summary>
        private static StreamClient Client => ((StreamDesktopClient)HostScene.Get<StreamClientManager>("App/Client").Client).StreamClient;

        private static void Run(params string[] lines) => Array.ForEach(lines, line => Host.Program.Run(line));

        /// <summary>A key press: down for one frame, then up.</summary>
        private static void Toggle(string action) => Run($"press {action}", "frames 1", $"release {action}", "frames 1");

        /// <summary>
        /// Types address:port into the first menu page and clicks Connect, then steps single
        /// frames, at most 300, until the client reports Running; the assert fails the test if it
        /// never does.
        /// </summary>
        private void Connect()
        {
            Run($"type Panel/Menu/Pages/0/IpInput 127.0.0.1:{_server.Port}", "click Panel/Menu/Pages/0/Connect");
            for (int i = 0; i < 300 && Client.State != SessionState.Running; i++)
            {
                Host.Program.Frames(1);
            }
            Assert.Equal(SessionState.Running, Client.State);
        }

        /// <summary>
        /// The number of lines received so far, read only once they settle, so lines still arriving
        /// from earlier frames count as before the mark.
        /// </summary>
        private int Mark => Settled().Count;

        /// <summary>The received lines once no more arrive.</summary>
        private IReadOnlyList<string> Settled()
        {
            // Counts, sleeps 60 ms and counts again, repeating until both counts match.
            int count;
            do
            {
                count = _server.Received.Count;
                Thread.Sleep(60);
            }
            while (_server.Received.Count != count);
            return _server.Received;
        }

        /// <summary>
        /// Skips the first mark lines and keeps those whose first word is kind; the space after
        /// kind keeps "POSE" from matching a longer first word.
        /// </summary>
        private List<string> Lines(int mark, string kind) => Settled().Skip(mark).Where(l => l.StartsWith(kind + " ")).ToList();

        /// <summary>
        /// Returns the text after "name=" in the first space-separated word starting with it; e.g.
        /// name "pos" on "... pos=1.000,2.000,3.000 ..." gives "1.000,2.000,3.000". First throws if
        /// no word has the field.
        /// </summary>
        private static string Field(string line, string name) => line.Split(' ').First(w => w.StartsWith(name + "=")).Substring(name.Length + 1);

        /// <summary>
        /// The second word of a line, which for INPUT lines is the event type, e.g.
        /// "SourceUpdated".
        /// </summary>
        private static string Type(string input) => input.Split(' ')[1];

        /// <summary>
        /// Drops each item equal to the one before it, so repeated per-frame updates count once: A,
        /// A, B, B, A gives A, B, A.
        /// </summary>
        private static IEnumerable<string> Collapse(IEnumerable<string> items) => items.Where((item, i) => i == 0 || item != items.ElementAt(i - 1));

        /// <summary>
        /// Hex of the bytes BinaryWriter writes for the values in order, little-endian with no
        /// padding: an int takes 4 bytes, a ushort 2, a float 4, a bool 1, so Hex(0, true) is
        /// "00000000" + "01" = "0000000001".
        /// </summary>
        private static string Hex(params object[] values)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            // dynamic makes each Write pick the overload for the value's runtime type;
            // BinaryWriter has no Write(object) that would take the boxed value.
            foreach (dynamic value in values)
            {
                writer.Write(value);
            }
            return Convert.ToHexString(stream.ToArray()).ToLowerInvariant();
        }

        [Fact]
        public void Shown_hands_are_detected_updated_pressed_released_moved_and_lost_with_the_type_of_the_mode()
        {
            // The first controller toggle switches simulation to hands; the mark comes after it so
            // only the hand's own lines follow.
            Toggle("Manager/Toggle Controller"); // hands
            int mark = Mark;
            Toggle("Left Hand/Toggle");
            Run("frames 2", "press Left Hand/Trigger", "frames 2", "release Left Hand/Trigger", "frames 2",
                "value Left Hand/Move X 1", "frames 2", "value Left Hand/Move X 0");
            Toggle("Left Hand/Toggle");
            Run("frames 2");
            // Expected with repeats collapsed: shown, updates, trigger pressed, updates, released,
            // updates while moving, hidden.
            var inputs = Lines(mark, "INPUT");
            Assert.Equal(new[] { "SourceDetected", "SourceUpdated", "SourcePressed", "SourceUpdated", "SourceReleased", "SourceUpdated", "SourceLost" },
                Collapse(inputs.Select(Type)));
            // hand=1 is the left hand; the trailing space makes controller=0 match only that exact
            // value. Every line must also carry 26 joints.
            Assert.All(inputs, l => Assert.Contains("controller=0 hand=1 ", l));
            Assert.All(inputs, l => Assert.Equal("26", Field(l, "joints")));
            // The x of the last line's position must exceed the first by more than 0.01 after two
            // frames of Move X at 1.
            Assert.True(float.Parse(Field(inputs[^1], "pos").Split(',')[0]) > float.Parse(Field(inputs[0], "pos").Split(',')[0]) + 0.01f);

            Toggle("Manager/Toggle Controller"); // motion controllers
            mark = Mark;
            Toggle("Right Hand/Toggle");
            Toggle("Manager/Toggle Controller"); // off: loses the shown hand
            Run("frames 2");
            inputs = Lines(mark, "INPUT");
            // Motion controllers are sent with the Meta Quest 3 controller type and hand=2 for the
            // right one; turning simulation off takes the shown controller straight to SourceLost.
            int quest3 = (int)IsarControllerType.IsarXRControllerType_Meta_Quest_3_Controller;
            Assert.All(inputs, l => Assert.Contains($"controller={quest3} hand=2 ", l));
            Assert.Equal(new[] { "SourceDetected", "SourceUpdated", "SourceLost" }, Collapse(inputs.Select(Type)));
        }

        [Fact]
        public void Camera_moves_change_the_pushed_head_pose_and_the_frame_until_the_HMD_is_toggled_off()
        {
            // Sums every byte of the streamed image as a long, since a byte sum over a whole frame
            // can pass int's range; the cast throws if the image holds no Texture2D.
            static long Picture() => ((Texture2D)HostScene.Get<RawImage>("Panel/Stream/Image").texture).RawData.Sum(b => (long)b);
            Run("frames 2");
            // Lines(0, ...) reads all POSE lines since the start; the last one is the pose pushed
            // most recently.
            var pose = Field(Lines(0, "POSE")[^1], "pos");
            long picture = Picture();
            // Three frames of camera movement along X must both move the pushed position and
            // change the picture.
            Run("value Camera/Move X 1", "frames 3", "value Camera/Move X 0", "frames 2");
            Assert.NotEqual(pose, Field(Lines(0, "POSE")[^1], "pos"));
            Assert.NotEqual(picture, Picture());

            // With the HMD toggled off, moving and turning the camera produces no POSE line at
            // all.
            Toggle("Manager/Toggle HMD");
            int mark = Mark;
            Run("value Camera/Move X 1", "value Camera/Yaw 1", "frames 3", "value Camera/Move X 0", "value Camera/Yaw 0");
            Assert.Empty(Lines(mark, "POSE"));
        }

        [Fact]
        public void Spatial_mouse_sends_detected_then_its_state_each_frame_until_toggled_off()
        {
            // Puts the pointer at 0,0 before the mark so the later move has a known start.
            Run("mouse 0 0");
            int mark = Mark;
            Toggle("Manager/Toggle Mouse");
            // Turning the spatial mouse on hides the system cursor.
            Assert.False(Cursor.visible);
            // The third value 1 comes out as buttons 1 in the state messages below.
            Run("mouse 480 810 1", "frames 2");
            var data = Lines(mark, "DATA").Select(l => l.Split(' ')).ToList();
            // Each DATA line reads "DATA channel payload", the payload being the hex of the
            // message.
            Assert.All(data, d => Assert.Equal("com.calrinia.mouse", d[1]));
            // The first message is the 5-byte detected one: int 0, then true.
            Assert.Equal(Hex(0, true), data[0][2]);
            // Every later message is a 32-byte state (64 hex digits): int 1, ushort buttons,
            // position, delta, ushort click count and scroll, in the MouseState field order used
            // at the end of this class.
            Assert.All(data.Skip(1), d => Assert.Equal(64, d[2].Length));
            // Viewport position; the move (from 0,0) counts in the first frame only.
            Assert.Equal(Hex(1, (ushort)1, 0.25f, 0.75f, 0.25f, 0.75f, (ushort)0, 0f, 0f), data[^2][2]);
            Assert.Equal(Hex(1, (ushort)1, 0.25f, 0.75f, 0f, 0f, (ushort)0, 0f, 0f), data[^1][2]);

            mark = Mark;
            // Toggling off shows the cursor again and ends with a detected=false message.
            Toggle("Manager/Toggle Mouse");
            Run("frames 2");
            Assert.True(Cursor.visible);
            Assert.Equal(Hex(0, false), Lines(mark, "DATA")[^1].Split(' ')[2]);
        }

        [Fact]
        public void Legend_colours_and_icons_follow_the_modes_and_focus_on_the_panel_pauses_simulation()
        {
            var legend = HostScene.Get<LegendUIController>("Panel/Stream/Legend");
            Color on = legend.EnabledVisualColor, off = legend.DisabledVisualColor;
            Color Text(string name) => HostScene.Get<BindingVisualController>($"Panel/Stream/Legend/{name}Visual").ActionNameText.color;
            Image Icon(string side) => HostScene.Get<Image>($"Panel/Stream/Legend/{side}ControllerVisual");
            // At start only the camera is simulated: hand, controller and mouse bindings show the
            // disabled colour, the camera binding the enabled one.
            Assert.Equal((off, off, on, off, off), (Text("leftMoveX"), Text("rightToggle"), Text("cameraMoveX"), Text("managerToggleMouse"), Icon("left").color));

            // Hands: the hand bindings and both icons turn on, with the hand sprites.
            Toggle("Manager/Toggle Controller");
            Assert.Equal((on, on, on), (Text("leftMoveX"), Text("rightToggle"), Icon("right").color));
            Assert.Equal((legend.LeftHandIcon, legend.RightHandIcon), (Icon("left").sprite, Icon("right").sprite));
            Toggle("Manager/Toggle Controller");
            // The second toggle, motion controllers, swaps in the controller sprites.
            Assert.Equal((legend.LeftControllerIcon, legend.RightControllerIcon), (Icon("left").sprite, Icon("right").sprite));
            Toggle("Manager/Toggle HMD");
            Assert.Equal((off, off), (Text("cameraMoveX"), Text("managerToggleHMD")));
            Toggle("Manager/Toggle Mouse");
            Assert.Equal(on, Text("managerToggleMouse"));

            // While the panel has focus, a third toggle leaves the mode at MotionController
            // instead of turning controllers off, and showing a hand sends no INPUT.
            legend.FocusOnPanel(true);
            int mark = Mark;
            Toggle("Manager/Toggle Controller");
            Toggle("Left Hand/Toggle");
            Assert.Equal(ControllerSimulationMode.MotionController, HostScene.Get<StreamInputSimulator>("App/Client").CurrentSimulationMode);
            Assert.Empty(Lines(mark, "INPUT"));

            // With focus released, the third toggle turns controllers off, dimming bindings and
            // icons while the icons keep the controller sprite.
            legend.FocusOnPanel(false);
            Toggle("Manager/Toggle Controller");
            Assert.Equal((off, off, off), (Text("leftMoveX"), Icon("left").color, Icon("right").color));
            Assert.Equal(legend.LeftControllerIcon, Icon("left").sprite);
        }

        [Fact]
        public void After_a_disconnect_no_input_is_sent_and_a_new_session_starts_from_reset_controls()
        {
            Toggle("Manager/Toggle Controller");
            Toggle("Left Hand/Toggle");
            // The left hand's position when first shown, compared below with its position after
            // reconnecting.
            string start = Field(Lines(0, "INPUT")[0], "pos");
            // Moves hand and camera and turns the mouse on, so each has state the next session
            // must not keep.
            Run("value Left Hand/Move Y 1", "value Camera/Move X 1", "frames 3", "value Left Hand/Move Y 0", "value Camera/Move X 0");
            Toggle("Manager/Toggle Mouse");
            Run("click Panel/Stream/Disconnect");
            // Steps up to 100 frames until the client is back in Created.
            for (int i = 0; i < 100 && Client.State != SessionState.Created; i++)
            {
                Host.Program.Frames(1);
            }
            int mark = Mark;
            // Input after the disconnect, including a toggle, must reach the server as nothing.
            Run("press Left Hand/Trigger", "mouse 10 10 1", "frames 3", "release Left Hand/Trigger");
            Toggle("Manager/Toggle Controller");
            Assert.Empty(Lines(mark, "INPUT").Concat(Lines(mark, "DATA")));

            Connect();
            Run("frames 2");
            // Reconnecting opens the mouse channel exactly once since the mark, yet neither INPUT
            // nor DATA arrives until something is shown or turned on.
            Assert.Single(Lines(mark, "CHANNEL"), l => l.StartsWith("CHANNEL com.calrinia.mouse "));
            Assert.Empty(Lines(mark, "INPUT").Concat(Lines(mark, "DATA")));
            Assert.True(Cursor.visible);
            // The camera starts again at the origin, as the last POSE line shows.
            Assert.Equal("0.000,0.000,0.000", Field(Lines(mark, "POSE")[^1], "pos"));
            Toggle("Left Hand/Toggle");
            var detected = Lines(mark, "INPUT")[0];
            // The hand is detected again at its first position, not where the earlier session
            // moved it.
            Assert.Equal(("SourceDetected", start), (Type(detected), Field(detected, "pos")));
        }

        [Fact]
        public void UpdateControllerData_sends_detected_before_the_first_update_and_numbers_trigger_then_grip_axes_by_hand()
        {
            // Feeds controller events straight to the client, bypassing the simulation; hand 2 is
            // the right hand.
            void Send(IsarInputType type, int hand, float trigger, float grip) => Client.OnControllerDataChanged(new StreamControllerEventArguments
            {
                EventType = type,
                Handedness = hand,
                ControllerState = new StreamControllerState { trigger = trigger, grip = grip, pointerRotation = Quaternion.identity },
                ControllerRotation = Quaternion.identity
            });
            int mark = Mark;
            // The first update of a source goes out as SourceDetected, the second as
            // SourceUpdated.
            Send(IsarInputType.SourceUpdated, 2, 0.25f, 0.75f);
            Send(IsarInputType.SourceUpdated, 2, 0.25f, 0.75f);
            // After SourceLost the next update detects the source again, and another hand is
            // detected on its own.
            Send(IsarInputType.SourceLost, 2, 0f, 0f);
            Send(IsarInputType.SourceUpdated, 2, 0f, 0f);
            Send(IsarInputType.SourceUpdated, 1, 0.5f, 1f);
            var inputs = Lines(mark, "INPUT");
            Assert.Equal(new[] { "SourceDetected 2", "SourceUpdated 2", "SourceLost 2", "SourceDetected 2", "SourceDetected 1" },
                inputs.Select(l => $"{Type(l)} {Field(l, "hand")}"));
            // axis1d lists index:value to three decimals; the trigger takes index 0 or 1 and the
            // grip 2 or 3 by hand, so hand 2 gives 1:0.250,3:0.750 and hand 1 gives
            // 0:0.500,2:1.000.
            Assert.Equal(("1:0.250,3:0.750", "0:0.500,2:1.000"), (Field(inputs[0], "axis1d"), Field(inputs[4], "axis1d")));
        }

        [Fact]
        public void MouseInputExtension_sends_5_byte_detected_and_32_byte_state_messages()
        {
            // The single MouseInputExtension among the client's data channels.
            var mouse = Client.DataChannels.OfType<MouseInputExtension>().Single();
            var state = new MouseState { buttons = 5, position = new Vector2(0.25f, 0.5f), delta = new Vector2(-1f, 2f), clickCount = 2, scroll = new Vector2(0f, -3f) };
            int mark = Mark;
            mouse.PushMouseInput(state); // not detected yet: dropped
            mouse.SendDetectedMessage(true);
            mouse.PushMouseInput(state);
            // Only two lines: the 5-byte detected message and one 32-byte state with buttons 5,
            // position, delta, click count 2 and scroll in field order.
            Assert.Equal(new[] { "0000000001", Hex(1, (ushort)5, 0.25f, 0.5f, -1f, 2f, (ushort)2, 0f, -3f) },
                Lines(mark, "DATA").Select(l => l.Split(' ')[2]));
        }
    }
}
