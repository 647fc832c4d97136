using System.Linq;
using System.Text;
using Calrinia.Stream.Client;
using Calrinia.Stream.Client.GlobalGUI.VirtualKeyboard;
using Calrinia.Stream.Client.Systems.Keyboards;
using MixedReality.Toolkit.Input;
using MixedReality.Toolkit.SpatialManipulation;
using MixedReality.Toolkit.UX;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The panel's helpers: the virtual keyboard, the follow button, the legend's expand button, the
    /// hand visuals and the list slider; and their state for `show`.
    /// </summary>
    public static partial class Scene
    {
        // The keyboard of the scene being built; the connect page's address field opens it.
        private static KeyboardManager s_Keyboard;

        /// <summary>
        /// `Panel/Keyboard`, hidden until a field opens it: a key per letter, digit and symbol (the
        /// second value is the symbols page's; "/" and "\" are not allowed in file names), then the
        /// Shift, Symbols, Space, Backspace and Enter keys. Keys are named by their value.
        /// </summary>
        private static void Keyboard(GameObject panel)
        {
            var go = Go("Keyboard", panel);
            var manager = Add<KeyboardManager>(go);
            var placer = Add<StreamVirtualKeyboard>(go, ("_offset", 0.4f), ("_offsetYaxis", 0.25f));
            placer.KeyboardManager = manager;
            placer.CurrentKeyboardManager = manager;
            Add<DeactivateAnimation>(go);
            foreach (char c in "1234567890")
            {
                Key(go, c.ToString(), KeyType.Character, c.ToString());
            }
            string[] letters = { "qwertyuiop", "asdfghjkl", "zxcvbnm" };
            string[] symbols = { "%^~|<>{}[]", "@#$_&-+()", "*\"':;!?" };
            for (int row = 0; row < letters.Length; row++)
            {
                for (int i = 0; i < letters[row].Length; i++)
                {
                    Key(go, letters[row][i].ToString(), KeyType.Character, letters[row][i].ToString(), symbols[row][i].ToString());
                }
            }
            Key(go, "Dot", KeyType.Character, ".", ",");
            Key(go, "Colon", KeyType.Character, ":", "=");
            Key(go, "Slash", KeyType.Character, "/", "\\");
            Key(go, "Backslash", KeyType.Character, "\\", "|");
            Key(go, "Shift", KeyType.Shift, "Shift");
            Key(go, "Symbols", KeyType.AdditionalSymbols, "123", "abc");
            Key(go, "Space", KeyType.Space, "Space");
            Key(go, "Backspace", KeyType.Backspace, "Backspace");
            Key(go, "Enter", KeyType.Enter, "Enter");
            go.SetActive(false);
            s_Keyboard = manager;
        }

        private static void Key(GameObject keyboard, string name, KeyType type, string value, string additional = null)
        {
            var key = Go(name, keyboard);
            Button(key);
            var script = Add<KeyButtonScript>(key, ("keyType", type), ("keyValue", value), ("keyAdditionalValue", additional));
            script.targetTextKey = Add<TextMeshProUGUI>(key);
        }

        /// <summary>
        /// The field's select event makes it the keyboard's target, shows the keyboard and places it;
        /// its end-edit event closes the keyboard and deselects the field (a click opens it again).
        /// </summary>
        private static void KeyboardTarget(TMP_InputField field)
        {
            var keyboard = s_Keyboard;
            var placer = keyboard.GetComponent<StreamVirtualKeyboard>();
            var closer = keyboard.GetComponent<DeactivateAnimation>();
            field.onSelect.AddListener(_ =>
            {
                keyboard.targetInputField = field;
                placer.CurrentKeyboardManager = keyboard;
                keyboard.gameObject.SetActive(true);
                placer.UpdatePosition();
            });
            field.onEndEdit.AddListener(_ =>
            {
                closer.Deactivate();
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
            });
        }

        /// <summary>
        /// The slider beside a page's list (the page's SliderScrollHandler ties the two), and the
        /// list's fitter that makes it as tall as its items.
        /// </summary>
        public static void ScrollSlider(GameObject page, RectTransform collectionParent, ScrollRect scrollView)
        {
            var slider = Add<MixedReality.Toolkit.UX.Slider>(Go("Slider", page), ("value", scrollView.verticalNormalizedPosition));
            if (collectionParent.GetComponent<ContentSizeFitter>() == null)
            {
                collectionParent.gameObject.AddComponent<ContentSizeFitter>();
            }
            Add<SliderScrollHandler>(page, ("_slider", slider), ("_collectionParent", collectionParent),
                ("_pageParent", scrollView.GetComponent<RectTransform>()), ("_scrollView", scrollView));
        }

        /// <summary>
        /// `Panel/Follow` (a toggle: the panel follows the user while on), the legend's expand button
        /// `Panel/Stream/LegendToggle` with the minimized legend, and the hand visuals `Hands/Left`
        /// and `Hands/Right`, each hiding its mesh while its `Is Tracked` action is pressed.
        /// </summary>
        private static void PanelParts(GameObject panel, PanelViewModeManager viewMode, DataSourceSettings settings)
        {
            var follow = Button(Go("Follow", panel), ToggleType.Toggle);
            follow.OnClicked.AddListener(() => viewMode.ToggleFollowingUser((bool)settings.GetValue("settings.NearInteractionModeEnabled"), follow.IsToggled));

            var stream = panel.transform.Find("Stream").gameObject;
            var minimized = Add<TextMeshProUGUI>(Go("LegendMinimized", stream));
            minimized.text = "Controls";
            var toggle = Button(Go("LegendToggle", stream));
            var expand = Add<ExpandablePanel>(toggle.gameObject, ("_expandedPanel", stream.transform.Find("Legend").gameObject),
                ("_minimizedPanel", minimized.gameObject), ("_expandIcon", Icon("expand")), ("_minimizeIcon", Icon("minimize")));
            expand.IsToggle = true;
            expand.StartMinimized = false;
            expand.ButtonIcon = Add<Image>(toggle.gameObject);
            toggle.OnClicked.AddListener(expand.Toggled);

            var hands = Go("Hands");
            foreach (var side in new[] { "Left", "Right" })
            {
                var hand = Go(side, hands);
                Add<HideHandVisualizationController>(hand, ("controllerDetectedAction", new InputActionProperty(InputAction.Find(side + " Hand/Is Tracked"))));
                Add<RiggedHandMeshVisualizer>(Go("Mesh", hand));
            }
        }

        private static string Mesh(string side) => Program.Find($"Hands/{side}/Mesh").GetComponent<RiggedHandMeshVisualizer>().enabled ? "shown" : "hidden";

        /// <summary>
        /// For the `slide PATH VALUE` command: moves a slider, or scrolls a list.
        /// </summary>
        public static void Slide(GameObject target, float value)
        {
            if (target.TryGetComponent(out MixedReality.Toolkit.UX.Slider slider))
            {
                slider.Value = value;
            }
            else
            {
                target.GetComponent<ScrollRect>().verticalNormalizedPosition = value;
            }
        }

        /// <summary>
        /// The panel's pose and following, the keyboard, the legend, the list sliders, the hand meshes
        /// and the dialog's invisible layer, as lines for `show`.
        /// </summary>
        public static string PanelState()
        {
            var text = new StringBuilder();
            var panel = Program.Find("Panel").transform;
            bool following = panel.TryGetComponent(out SolverHandler solver) && solver.enabled;
            text.AppendLine($"Panel: position {panel.position}, rotation {panel.eulerAngles}, scale {panel.localScale}, following {(following ? "on" : "off")}; camera at {Camera.main.transform.position}, rotation {Camera.main.transform.eulerAngles}");
            var keyboard = Program.Find("Panel/Keyboard").GetComponent<KeyboardManager>();
            if (keyboard.gameObject.activeInHierarchy)
            {
                var keys = keyboard.GetComponentsInChildren<KeyButtonScript>(false).Select(k => k.targetTextKey.text);
                string target = keyboard.targetInputField != null ? keyboard.targetInputField.name : "-";
                text.AppendLine($"Keyboard: shown at {keyboard.transform.position}, target {target}");
                text.AppendLine($"  keys: {string.Join(" ", keys)}");
            }
            else
            {
                text.AppendLine("Keyboard: hidden");
            }
            var legend = Program.Find("Panel/Stream/LegendToggle").GetComponent<ExpandablePanel>();
            if (legend.gameObject.activeInHierarchy)
            {
                text.AppendLine($"Legend panel: {(legend.IsExpanded ? "expanded" : "minimized")}, icon {legend.ButtonIcon.sprite?.name}");
            }
            var pages = Program.Find("Panel/Menu/Pages").transform;
            for (int i = 0; i < pages.childCount; i++)
            {
                var handler = pages.GetChild(i).GetComponent<SliderScrollHandler>();
                if (handler != null && handler.gameObject.activeInHierarchy)
                {
                    var slider = handler.GetComponentInChildren<MixedReality.Toolkit.UX.Slider>(true);
                    var list = handler.GetComponentInChildren<ScrollRect>(true);
                    text.AppendLine($"Slider of page {handler.name}: {(slider.gameObject.activeSelf ? "shown" : "hidden")}, value {slider.Value:0.##}, list position {list.verticalNormalizedPosition:0.##}");
                }
            }
            text.AppendLine($"Hand meshes: left {Mesh("Left")}, right {Mesh("Right")}");
            text.AppendLine($"Invisible layer: {(Program.Find("Main Camera/InvisibleLayer").activeSelf ? "on" : "off")}");
            return text.ToString();
        }
    }
}
