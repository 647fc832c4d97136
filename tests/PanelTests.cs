/*
 * Checks the host scene's panel, virtual keyboard, dialog layer and hand meshes through xUnit
 * facts. Each fact starts the scene with HostScene.Start, then drives it by direct calls or by
 * text commands passed to Host.Program.Run. Where behaviour shows up only after an update, frames
 * are advanced with Player.Frame. Results are checked as transforms within a small tolerance or as
 * active and enabled flags. Camera poses come from the Camera helper, so each expected placement
 * is worked out from the pose it writes.
 */
using Calrinia.Stream.Client.GlobalGUI.VirtualKeyboard;
using Calrinia.Stream.Client.Systems.Keyboards;
using Calrinia.Stream.Utils;
using Host;
using MixedReality.Toolkit.Input;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using UxSlider = MixedReality.Toolkit.UX.Slider;

namespace Calrinia.Tests
{
    public class PanelTests
    {
        /// <summary>
        /// The tolerance applies to the length of the difference vector, so 0.01 bounds all three
        /// axes together, not each component on its own; both vectors are printed on failure.
        /// </summary>
        private static void Near(Vector3 expected, Vector3 actual) =>
            Assert.True((expected - actual).magnitude < 0.01f, $"expected {expected}, got {actual}");

        /// <summary>
        /// Commands run one after another in the given order, which matters where a later click
        /// toggles back state that an earlier one set.
        /// </summary>
        private static void Run(params string[] lines)
        {
            foreach (var line in lines)
            {
                Host.Program.Run(line);
            }
        }

        /// <summary>
        /// Only yaw is written, so forward becomes (sin yaw, 0, cos yaw); yaw 90 gives forward
        /// along +X, which every placement expectation below relies on.
        /// </summary>
        private static Transform Camera(Vector3 position, float yaw)
        {
            var camera = Host.Program.Find("Main Camera").transform;
            camera.position = position;
            camera.rotation = Quaternion.Euler(0, yaw, 0);
            return camera;
        }

        [Fact]
        public void View_mode_places_and_scales_the_panel_in_front_of_the_camera_facing_away()
        {
            HostScene.Start();
            var panel = HostScene.Get<PanelViewModeManager>("Panel");
            // Before any view-mode change, the panel sits 1.5 in front of the origin.
            Near(new Vector3(0, 0, 1.5f), panel.transform.position);
            Camera(new Vector3(1, 1.6f, 0), 90);

            // With false, the camera at (1,1.6,0) facing +X puts the panel 1.5 ahead at
            // (2.5,1.6,0), scaled (2,2,1) and facing the same way as the camera, away from it.
            panel.ChangeViewMode(false);
            Near(new Vector3(2.5f, 1.6f, 0), panel.transform.position);
            Near(new Vector3(2, 2, 1), panel.transform.localScale);
            Near(Vector3.right, panel.transform.forward);

            // With true, the panel goes 0.45 ahead and 0.1 below the camera, at (1.45,1.5,0),
            // scaled 0.7, and its forward is pitched 10 degrees downward about the camera's yaw.
            panel.ChangeViewMode(true);
            Near(new Vector3(1.45f, 1.5f, 0), panel.transform.position);
            Near(new Vector3(0.7f, 0.7f, 1), panel.transform.localScale);
            Near(Quaternion.Euler(10, 90, 0) * Vector3.forward, panel.transform.forward);
        }

        [Fact]
        public void Panel_reset_waits_until_the_camera_leaves_the_unset_pose()
        {
            HostScene.Start();
            var panel = HostScene.Get<PanelViewModeManager>("Panel");
            // Moving the panel far away makes any reset visible.
            panel.transform.position = new Vector3(5, 5, 5);
            // The camera is still at the pose the scene starts with, so one frame later the
            // coroutine has not placed the panel yet.
            panel.StartCoroutine(panel.ResetPanelPosition(false));
            Player.Frame();
            Near(new Vector3(5, 5, 5), panel.transform.position);

            // Once the camera leaves that pose, the reset places the panel 1.5 ahead along +X, the
            // same spot that non-immersive view mode gives.
            Camera(new Vector3(1, 1.6f, 0), 90);
            Player.Frame();
            Player.Frame();
            Near(new Vector3(2.5f, 1.6f, 0), panel.transform.position);
        }

        [Fact]
        public void Follow_button_keeps_the_panel_in_front_of_the_moving_camera_until_turned_off()
        {
            HostScene.Start();
            var panel = Host.Program.Find("Panel").transform;
            // With follow on, one frame after the camera moves to (2,0,0) facing +X, the panel is
            // at (3.5,0,0) and faces +X.
            Run("click Panel/Follow");
            Camera(new Vector3(2, 0, 0), 90);
            Player.Frame();
            Near(new Vector3(3.5f, 0, 0), panel.position);
            Near(Vector3.right, panel.forward);

            // The second click turns follow off: the panel keeps its last placement and no longer
            // tracks the camera moved back to the origin.
            Run("click Panel/Follow");
            Near(new Vector3(3.5f, 0, 0), panel.position);
            Camera(Vector3.zero, 0);
            Player.Frame();
            Near(new Vector3(3.5f, 0, 0), panel.position);
        }

        [Fact]
        public void Legend_toggle_swaps_expanded_and_minimized_parts_and_icon()
        {
            HostScene.Start();
            // The stream page is activated, and one frame passes before the initial legend state
            // is checked: expanded, with the minimize icon.
            Host.Program.Find("Panel/Stream").SetActive(true);
            Player.Frame();
            var legend = Host.Program.Find("Panel/Stream/Legend");
            var minimized = Host.Program.Find("Panel/Stream/LegendMinimized");
            var icon = HostScene.Get<Image>("Panel/Stream/LegendToggle");
            Assert.True(legend.activeSelf);
            Assert.False(minimized.activeSelf);
            Assert.Equal("minimize", icon.sprite.name);

            // Each click swaps which legend object is active and switches the icon sprite between
            // minimize and expand.
            Run("click Panel/Stream/LegendToggle");
            Assert.False(legend.activeSelf);
            Assert.True(minimized.activeSelf);
            Assert.Equal("expand", icon.sprite.name);

            Run("click Panel/Stream/LegendToggle");
            Assert.True(legend.activeSelf);
            Assert.Equal("minimize", icon.sprite.name);
        }

        [Fact]
        public void Slider_shows_only_for_a_list_taller_than_the_page_and_follows_it()
        {
            HostScene.Start();
            // A page prefab is built at runtime: Page holds Scroll (a ScrollRect), which holds
            // List, with a slider wired to them by Scene.ScrollSlider. The prefab is then
            // instantiated under Panel/Menu/Pages.
            var prefab = Scene.Prefab("Page");
            var scrollPrefab = Scene.Add<ScrollRect>(Scene.Go("Scroll", prefab));
            Scene.ScrollSlider(prefab, Scene.Go("List", scrollPrefab.gameObject).GetComponent<RectTransform>(), scrollPrefab);
            var page = Object.Instantiate(prefab, Host.Program.Find("Panel/Menu/Pages").transform);
            var list = page.transform.Find("Scroll/List").gameObject;
            var slider = page.GetComponentInChildren<UxSlider>(true);
            var scroll = page.GetComponentInChildren<ScrollRect>();
            // Two frames are allowed for layout; the empty list fits the page, so the slider stays
            // hidden.
            Player.Frame();
            Player.Frame();
            Assert.False(slider.gameObject.activeSelf);

            // Two rows make the list taller than the page, so after layout the slider shows.
            var rows = new[] { Scene.Go("0", list), Scene.Go("1", list) };
            Player.Frame();
            Player.Frame();
            Assert.True(slider.gameObject.activeSelf);
            // The slider value and the scroll's verticalNormalizedPosition mirror each other in
            // both directions.
            slider.Value = 0.3f;
            Assert.Equal(0.3f, scroll.verticalNormalizedPosition);
            scroll.verticalNormalizedPosition = 0.6f;
            Assert.Equal(0.6f, slider.Value);

            // Deactivating one row shrinks the list back within the page, so the slider hides
            // again.
            rows[1].SetActive(false);
            Player.Frame();
            Player.Frame();
            Assert.False(slider.gameObject.activeSelf);
        }

        [Fact]
        public void Hand_mesh_hides_while_its_controller_action_is_pressed()
        {
            HostScene.Start();
            var left = HostScene.Get<RiggedHandMeshVisualizer>("Hands/Left/Mesh");
            var right = HostScene.Get<RiggedHandMeshVisualizer>("Hands/Right/Mesh");
            Assert.True(left.enabled);
            // Pressing the left hand's action disables only the left mesh, and releasing it
            // enables the mesh again.
            Run("press Left Hand/Is Tracked");
            Assert.False(left.enabled);
            Assert.True(right.enabled);
            Run("release Left Hand/Is Tracked");
            Assert.True(left.enabled);
        }

        [Fact]
        public void Invisible_layer_is_on_only_while_a_dialog_is_open()
        {
            HostScene.Start();
            var layer = Host.Program.Find("Main Camera/InvisibleLayer");
            Assert.False(layer.activeSelf);
            // Showing a dialog with a neutral button turns the InvisibleLayer under the camera on;
            // answering it turns the layer off and clears ActiveDialog.
            DialogHandler.Instance.Get().SetHeader("Header").SetNeutral("OK").Show();
            Assert.True(layer.activeSelf);
            Run("dialog OK");
            Assert.False(layer.activeSelf);
            Assert.Null(DialogHandler.Instance.ActiveDialog);

            // A dialog without buttons is closed with ForceDismiss, which also turns the layer
            // off.
            DialogHandler.Instance.Get().SetHeader("Header").Show();
            DialogHandler.Instance.ForceDismiss();
            Assert.False(layer.activeSelf);
        }

        [Fact]
        public void A_dialog_opened_over_another_keeps_the_invisible_layer_and_is_the_active_one()
        {
            HostScene.Start();
            // Connect is clicked twice, so a second dialog opens over the first; the layer stays
            // on, and ActiveDialog is the pool's current OpenDialog.
            Run("click Panel/Menu/Pages/0/Connect", "click Panel/Menu/Pages/0/Connect");
            Assert.True(Host.Program.Find("Main Camera/InvisibleLayer").activeSelf);
            Assert.Same(MixedReality.Toolkit.UX.DialogPool.OpenDialog, DialogHandler.Instance.ActiveDialog);
        }

        [Fact]
        public void Keyboard_types_into_the_address_field_and_enter_ends_the_edit()
        {
            HostScene.Start();
            var keyboard = Host.Program.Find("Panel/Keyboard");
            Assert.False(keyboard.activeSelf);
            Run("click Panel/Menu/Pages/0/IpInput");
            Assert.True(keyboard.activeSelf);
            var field = HostScene.Get<TMP_InputField>("Panel/Menu/Pages/0/IpInput");
            string ended = null;
            field.onEndEdit.AddListener(text => ended = text);

            // Trace: 1,2,7,Dot,0 gives "127.0"; Space gives "127.0 "; Shift then x gives "127.0
            // X"; the two Backspaces remove X and the space; Colon and 9 end at "127.0:9".
            foreach (var key in new[] { "1", "2", "7", "Dot", "0", "Space", "Shift", "x", "Backspace", "Backspace", "Colon", "9" })
            {
                Run("click Panel/Keyboard/" + key);
            }
            Assert.Equal("127.0:9", field.text);
            // While this field is edited, the Slash key is hidden and the Dot key is shown.
            Assert.False(Host.Program.Find("Panel/Keyboard/Slash").activeSelf);
            Assert.True(Host.Program.Find("Panel/Keyboard/Dot").activeSelf);

            // Enter passes the text to onEndEdit and closes the keyboard; clicking the field opens
            // the keyboard again.
            Run("click Panel/Keyboard/Enter");
            Assert.Equal("127.0:9", ended);
            Assert.False(keyboard.activeSelf);
            Run("click Panel/Menu/Pages/0/IpInput");
            Assert.True(keyboard.activeSelf);
        }

        [Fact]
        public void Key_press_sends_its_shown_value_in_the_shift_case()
        {
            HostScene.Start();
            Run("click Panel/Menu/Pages/0/IpInput");
            var field = HostScene.Get<TMP_InputField>("Panel/Menu/Pages/0/IpInput");
            // Shift: upper case; symbols page: the additional value, or the key's own value when it has
            // none; Shift does nothing on the symbols page.
            Run("click Panel/Keyboard/a", "click Panel/Keyboard/Shift", "click Panel/Keyboard/a", "click Panel/Keyboard/Shift",
                "click Panel/Keyboard/Symbols", "click Panel/Keyboard/a", "click Panel/Keyboard/1", "click Panel/Keyboard/Shift",
                "click Panel/Keyboard/Symbols", "click Panel/Keyboard/b");
            // Trace: "a", then Shift-a gives "A", then Symbols-a gives its additional value "@",
            // and 1 has none so it stays "1". Shift is ignored on the symbols page, so after
            // Symbols is clicked again, b is lower case, giving "aA@1b".
            Assert.Equal("aA@1b", field.text);
            // After the shift and symbols round trips, the key's label is back to its plain
            // lower-case value.
            Assert.Equal("a", HostScene.Get<KeyButtonScript>("Panel/Keyboard/a").targetTextKey.text);
        }

        [Fact]
        public void Virtual_keyboard_is_placed_in_front_of_the_camera_or_at_its_spawn_point()
        {
            HostScene.Start();
            var keyboard = Host.Program.Find("Panel/Keyboard").transform;
            // With the camera at (0,1,0) facing +X, the keyboard goes 0.4 ahead and 0.25 below, at
            // (0.4,0.75,0), with the camera's yaw of 90.
            Camera(new Vector3(0, 1, 0), 90);
            Run("click Panel/Menu/Pages/0/IpInput");
            Near(new Vector3(0.4f, 0.75f, 0), keyboard.position);
            Assert.Equal(90f, keyboard.eulerAngles.y, 2);

            var spawn = Scene.Go("Spawn").transform;
            spawn.position = new Vector3(1, 2, 3);
            spawn.rotation = Quaternion.Euler(0, 30, 0);
            var placer = keyboard.GetComponent<StreamVirtualKeyboard>();
            // Setting the private _spawningTransform makes UpdatePosition copy the spawn point's
            // position and facing instead of placing the keyboard relative to the camera.
            Scene.Set(placer, "_spawningTransform", spawn);
            placer.UpdatePosition();
            Near(spawn.position, keyboard.position);
            Near(spawn.forward, keyboard.forward);
        }
    }
}
