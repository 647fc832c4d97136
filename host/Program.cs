using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Calrinia.Stream.Client;
using MixedReality.Toolkit.UX;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The start: builds the scene, wakes it and turns typed lines into frames and input.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            int data = Array.IndexOf(args, "--data");
            if (data >= 0 && data + 1 < args.Length)
            {
                System.IO.Directory.CreateDirectory(args[data + 1]);
                Application.persistentDataPath = System.IO.Path.GetFullPath(args[data + 1]);
            }
            Scene.Build();
            Player.Load();
            Player.Frame();
            string line;
            while ((line = Console.ReadLine()) != null && Run(line))
            {
            }
            Player.Quit();
        }

        /// <summary>
        /// Runs one command line; false for `quit`.
        /// </summary>
        public static bool Run(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                return true;
            }
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string rest = words.Length > 1 ? line.Substring(line.IndexOf(' ') + 1) : "";
            try
            {
                switch (words[0])
                {
                    case "quit":
                        return false;
                    case "frames":
                        Frames(int.Parse(words[1]));
                        break;
                    case "type":
                        var field = Find(words[1]).GetComponent<TMP_InputField>();
                        field.text = words.Length > 2 ? rest.Substring(words[1].Length).Trim() : "";
                        field.onEndEdit.Invoke(field.text);
                        break;
                    case "click":
                        var clicked = Find(rest);
                        if (clicked.TryGetComponent(out PressableButton button)) button.Click(); else UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(clicked);
                        break;
                    case "slide":
                        Scene.Slide(Find(words[1]), float.Parse(words[2], CultureInfo.InvariantCulture));
                        break;
                    case "select":
                        Find(words[1]).GetComponent<ToggleCollection>().SetSelection(int.Parse(words[2]));
                        break;
                    case "dialog":
                        if (DialogPool.OpenDialog == null || !DialogPool.OpenDialog.Press(rest))
                        {
                            Console.WriteLine($"No dialog button {rest}");
                        }
                        break;
                    case "press":
                        InputAction.Find(rest).Press();
                        break;
                    case "release":
                        InputAction.Find(rest).Release();
                        break;
                    case "value":
                        Value(words);
                        break;
                    case "mouse":
                        Mouse(words);
                        break;
                    case "show":
                        Console.Write(Show());
                        break;
                    default:
                        Console.WriteLine($"Unknown command: {words[0]}");
                        break;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine($"Command failed: {line}: {e.Message}");
            }
            return true;
        }

        /// <summary>
        /// Runs frames at about 60 a second of real time.
        /// </summary>
        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Player.Frame();
                Thread.Sleep(16);
            }
        }

        private static void Value(string[] words)
        {
            // The action name may hold spaces: the numbers are the last one to three words.
            int numbers = words.Reverse().TakeWhile(w => float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out _)).Count();
            var values = words.Skip(words.Length - numbers).Select(w => float.Parse(w, CultureInfo.InvariantCulture)).ToArray();
            var action = InputAction.Find(string.Join(" ", words.Skip(1).Take(words.Length - 1 - numbers)));
            action.SetValue(values.Length == 1 ? values[0] : values.Length == 2 ? new Vector2(values[0], values[1]) : (object)new Vector3(values[0], values[1], values[2]));
        }

        private static Vector2 _lastMouse;

        private static void Mouse(string[] words)
        {
            var position = new Vector2(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture));
            var state = new MouseState { position = position, delta = position - _lastMouse, buttons = words.Length > 3 ? ushort.Parse(words[3]) : (ushort)0 };
            _lastMouse = position;
            InputState.Change(InputSystem.GetDevice<UnityEngine.InputSystem.Mouse>(), state);
        }

        /// <summary>
        /// The object at a path of names from a scene root; active children first.
        /// </summary>
        public static GameObject Find(string path)
        {
            var names = path.Split('/');
            var current = Player.SceneRoots.FirstOrDefault(g => g.name == names[0]);
            for (int i = 1; i < names.Length && current != null; i++)
            {
                var children = Enumerable.Range(0, current.transform.childCount).Select(c => current.transform.GetChild(c).gameObject)
                    .Where(c => c.name == names[i]).ToList();
                current = children.FirstOrDefault(c => c.activeSelf) ?? children.FirstOrDefault();
            }
            return current ?? throw new ArgumentException($"No object at {path}");
        }

        /// <summary>
        /// The screen as text: the active page with its texts and fields, the open dialog, the stream
        /// page and session, the stream texture, the cursor and the window mode.
        /// </summary>
        public static string Show()
        {
            var text = new StringBuilder();
            var pages = Find("Panel/Menu/Pages");
            if (Find("Panel/Menu").activeInHierarchy)
            {
                for (int i = 0; i < pages.transform.childCount; i++)
                {
                    var page = pages.transform.GetChild(i).gameObject;
                    if (page.activeSelf)
                    {
                        text.AppendLine($"Page {page.name}");
                        Texts(page.transform, "Panel/Menu/Pages/" + page.name, text);
                    }
                }
                var tabs = Find("Panel/Menu/Tabs");
                for (int i = 0; i < tabs.transform.childCount; i++)
                {
                    var tab = tabs.transform.GetChild(i).GetComponent<PressableButton>();
                    var tabLabel = tab.GetComponentInChildren<TMP_Text>();
                    var tabIcon = tab.GetComponentInChildren<Image>();
                    text.AppendLine($"Tab {tab.name}: {tabLabel?.text}, icon {tabIcon?.sprite?.name ?? "-"}{(tab.IsToggled ? " [selected]" : "")}");
                }
            }
            var dialog = DialogPool.OpenDialog;
            if (dialog != null)
            {
                text.AppendLine($"Dialog: {dialog.Header} | {dialog.Body} | {string.Join(" ", dialog.ButtonLabels.Select(l => $"[{l}]"))}");
            }
            var stream = Find("Panel/Stream");
            var client = UnityEngine.Object.FindObjectOfType<StreamClientManager>();
            text.AppendLine($"Stream page: {(stream.activeInHierarchy ? "shown" : "hidden")}, Disconnect {(Find("Panel/Stream/Disconnect").activeInHierarchy ? "shown" : "hidden")}");
            text.AppendLine($"Session: {client.SessionState}");
            if (stream.activeInHierarchy)
            {
                Legend(text);
            }
            var image = Find("Panel/Stream/Image").GetComponent<RawImage>();
            if (image.texture is Texture2D texture && texture.RawData != null)
            {
                long r = 0, g = 0, b = 0;
                var bytes = texture.RawData;
                for (int i = 0; i < bytes.Length; i += 4)
                {
                    r += bytes[i];
                    g += bytes[i + 1];
                    b += bytes[i + 2];
                }
                long pixels = Math.Max(1, bytes.Length / 4);
                text.AppendLine($"Texture: {texture.width}x{texture.height}, scale {image.transform.localScale.y}, mean colour {r / pixels},{g / pixels},{b / pixels}");
            }
            text.AppendLine($"Cursor: {Cursor.lockState}, {(Cursor.visible ? "visible" : "hidden")}; window: {Screen.fullScreenMode}");
            text.Append(Scene.PanelState());
            return text.ToString();
        }

        /// <summary>
        /// One word a legend entry: on or off by its colour; the controller icons by sprite.
        /// </summary>
        private static void Legend(StringBuilder text)
        {
            var legend = Find("Panel/Stream/Legend").transform;
            text.Append("Legend:");
            for (int i = 0; i < legend.childCount; i++)
            {
                var child = legend.GetChild(i);
                var visual = child.GetComponent<BindingVisualController>();
                var image = child.GetComponent<Image>();
                if (visual != null)
                {
                    text.Append($" {child.name.Replace("Visual", "")}={(visual.ActionNameText.color == Color.white ? "on" : "off")}");
                }
                else if (image != null)
                {
                    text.Append($" {child.name}={image.sprite?.name ?? "-"}/{(image.color == Color.white ? "on" : "off")}");
                }
            }
            text.AppendLine();
        }

        private static void Texts(Transform parent, string path, StringBuilder text)
        {
            for (int i = 0; i < parent.childCount; i++)
            {
                var child = parent.GetChild(i);
                if (!child.gameObject.activeSelf)
                {
                    continue;
                }
                string childPath = path + "/" + child.name;
                var field = child.GetComponent<TMP_InputField>();
                var label = child.GetComponent<TMP_Text>();
                var image = child.GetComponent<Image>();
                var button = child.GetComponent<PressableButton>();
                if (field != null)
                {
                    text.AppendLine($"  {childPath}: [{field.text}]");
                }
                else if (label != null)
                {
                    text.AppendLine($"  {childPath}: {label.text} ({label.color})");
                }
                else if (button != null && button.ToggleMode != ToggleType.Button)
                {
                    text.AppendLine($"  {childPath}: {(button.IsToggled ? "on" : "off")}");
                }
                else if (image != null)
                {
                    text.AppendLine($"  {childPath}: image {(image.sprite != null ? image.sprite.name : "-")} ({image.color})");
                }
                Texts(child, childPath, text);
            }
        }
    }
}
