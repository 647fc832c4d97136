/*
 * Builds the history, bookmarks and settings pages as GameObject trees, attaching data consumers
 * to their parts and wiring buttons and toggles to command dispatchers. The history and bookmarks
 * pages share two builders: Row, which makes the hidden row template with its dispatcher and
 * buttons, and Collection, which binds a list to the "history" collection and gives it that
 * template as item prefab. The settings page binds each control to the "settings" data source and
 * sends edits back through one settings dispatcher, with a second dispatcher for near interaction.
 * The dispatcher's references to some controls are set once those controls exist.
 */
using System;
using System.Linq;
using MixedReality.Toolkit.Data;
using MixedReality.Toolkit.UX;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The history, bookmarks and settings page prefabs. Each list keeps its row prefab inside the page
    /// (an inactive "RowTemplate"), so the rows' references to the page's scroll view hold in every copy.
    /// </summary>
    public static partial class Scene
    {
        private static GameObject HistoryPage()
        {
            var page = Prefab("History");
            var scroll = Add<ScrollRect>(Go("Scroll", page));
            var list = Go("List", scroll.gameObject);
            // The row template is built under the page, beside the scroll view, and is used as the
            // collection's item prefab below.
            var row = Row(page, scroll, "history");
            // Binds the row's Bookmark button image, texts and edit fields by field name; the "not
            // bookmarked" text is created here among the row's normal fields.
            Add<DataConsumerHistoryBookmarked>(row.root, Types("history"), ("bookmarkImage", row.bookmark.GetComponent<Image>()),
                ("bookmarkedText", row.label.gameObject), ("nonBookmarkedText", Text(row.fields, "NoLabel", "Not bookmarked", "history").gameObject),
                ("_bookmarkedImage", Icon("bookmarked")), ("_notBookmarkedImage", Icon("not bookmarked")),
                ("EditingFields", row.editing), ("LabelInputField", row.labelInput), ("AddressInputField", row.addressInput),
                ("ConfirmButton", row.apply), ("CancelButton", row.revert), ("NormalFields", row.fields));
            // Shows each history item's connection date and time side by side, from two formatted
            // values.
            Text(row.fields, "Time", "{{ FormattedConnectionCalendar }} {{ FormattedConnectionClock }}", "history");
            Collection<DataConsumerHistoryCollection>(list, row.root);
            ScrollSlider(page, list.GetComponent<RectTransform>(), scroll);
            return page;
        }

        private static GameObject BookmarksPage()
        {
            var page = Prefab("Bookmarks");
            var scroll = Add<ScrollRect>(Go("Scroll", page));
            var list = Go("List", scroll.gameObject);
            var row = Row(page, scroll, "bookmarks");
            // The bookmarks row reads the same "history" data source as the history page, and here
            // the row's bookmark slot holds the Edit button.
            Add<DataConsumerBookmarkedElement>(row.root, Types("history"),
                ("EditingFields", row.editing), ("LabelInputField", row.labelInput), ("AddressInputField", row.addressInput),
                ("ConfirmButton", row.apply), ("CancelButton", row.revert), ("NormalFields", row.fields),
                ("ConnectButton", row.connect), ("EditButton", row.bookmark), ("DeleteButton", row.delete));
            Collection<DataConsumerBookmarksCollection>(list, row.root);
            var add = Button(Go("Add", page));
            Add<TextMeshProUGUI>(add.gameObject).text = "Add";
            // The Add button has its own dispatcher outside the rows, with no item key path; a
            // click sends AddNewBookmark.
            var addDispatcher = Add<DataConsumerHistoryCommandDispatcher>(add.gameObject, Types("history"), ("_scrollRect", scroll));
            add.OnClicked.AddListener(() => addDispatcher.ButtonClicked((int)ActionType.AddNewBookmark));
            return page;
        }

        /// <summary>
        /// A row of the history or bookmarks list: its texts, buttons and edit fields, with every button
        /// wired to the row's command dispatcher. On the bookmarks page the third button is Edit and the
        /// Delete button removes the bookmark; on the history page they are Bookmark and Delete.
        /// </summary>
        private static (GameObject root, GameObject fields, GameObject editing, TextMeshProUGUI label, PressableButton bookmark,
            PressableButton connect, PressableButton delete, PressableButton apply, PressableButton revert, TMP_InputField labelInput,
            TMP_InputField addressInput) Row(GameObject page, ScrollRect scroll, string kind)
        {
            // Only the exact string "bookmarks" gives a bookmarks row; any other kind builds a
            // history row.
            bool bookmarks = kind == "bookmarks";
            var root = Go("RowTemplate", page);
            // The template stays inactive, so only the copies the collection makes from it appear.
            root.SetActive(false);
            var fields = Go("Fields", root);
            var editing = Go("Editing", root);
            // Fields and Editing are the row's two views, handed to the row consumers as
            // NormalFields and EditingFields; only the first starts visible.
            editing.SetActive(false);
            // One dispatcher per row: each row button sends its action through it, with ID as the
            // key path into the row's item.
            var dispatcher = Add<DataConsumerHistoryCommandDispatcher>(root, Types("history"), ("dataReferenceKeyPath", "ID"), ("_scrollRect", scroll));
            var label = Text(fields, "Label", "{{ Label }}", "history");
            Text(fields, "Address", "{{ Address }}:{{ Port }}", "history");
            PressableButton RowButton(GameObject parent, string name, ActionType action)
            {
                var button = Button(Go(name, parent));
                // Every button gets its name as label text except the history page's Bookmark
                // button, which shows the image added below instead. Delete on the bookmarks page
                // sends the same action but keeps its label.
                if (action != ActionType.UpdateBookmarkedStatus || bookmarks)
                {
                    Add<TextMeshProUGUI>(button.gameObject).text = name;
                }
                // The lambda captures the action passed to this call, so each button sends its own
                // action.
                button.OnClicked.AddListener(() => dispatcher.ButtonClicked((int)action));
                return button;
            }
            var connect = RowButton(fields, "Connect", ActionType.ConnectToServer);
            var bookmark = bookmarks ? RowButton(fields, "Edit", ActionType.EditBookmark) : RowButton(fields, "Bookmark", ActionType.UpdateBookmarkedStatus);
            if (!bookmarks)
            {
                Add<Image>(bookmark.gameObject);
            }
            var delete = RowButton(fields, "Delete", bookmarks ? ActionType.UpdateBookmarkedStatus : ActionType.DeleteServer);
            var labelInput = Add<TMP_InputField>(Go("LabelInput", editing));
            var addressInput = Add<TMP_InputField>(Go("AddressInput", editing));
            var apply = RowButton(editing, "Apply", ActionType.ApplyChanges);
            var revert = RowButton(editing, "Revert", ActionType.RevertChanges);
            // The tuple's order differs from the order of creation; callers read it by element
            // name.
            return (root, fields, editing, label, bookmark, connect, delete, apply, revert, labelInput, addressInput);
        }

        /// <summary>The list of "history" items with its placer; the row prefab is the page's template.</summary>
        private static void Collection<T>(GameObject list, GameObject rowPrefab) where T : DataConsumerCollection
        {
            // Placer and collection refer to each other. The placer is made first so the
            // collection can take it, then it gets the collection back through Set.
            var placer = Add<DataCollectionCustomItemPlacer>(list);
            var collection = Add<T>(list, Types("history"), ("itemPrefab", rowPrefab), ("collectionKeyPath", "history"), ("itemPlacer", placer));
            Set(placer, "dataConsumerCollection", collection);
        }

        private static GameObject SettingsPage(PanelViewModeManager viewMode)
        {
            var page = Prefab("Settings");
            // Both dispatchers sit on the page: one for the whole settings object, one for the
            // near interaction flag alone.
            var dispatcher = Add<DataConsumerSettingsCommandDispatcher>(page, Types("settings"), ("dataReferenceKeyPath", "settings"));
            var nearDispatcher = Add<DataConsumerNearInteractionCommandDispatcher>(page, Types("settings"), ("dataReferenceKeyPath", "NearInteractionModeEnabled"));
            Add<DataConsumerWindowMode>(page, Types("settings"));
            // The panel moves and scales itself: its consumer sits beside its view mode manager.
            Add<DataConsumerNearInteractionMode>(viewMode.gameObject, Types("settings"), ("_panelViewModeManager", viewMode));

            var port = NumberField(page, "DefaultPort", "{{ DefaultPort }}");
            var timeout = NumberField(page, "ConnectionTimeout", "{{ ConnectionTimeout }}");

            var bandwidthText = Add<TextMeshProUGUI>(Go("BandwidthTitle", page));
            bandwidthText.text = "Bandwidth";
            // Four toggles in this order; index 3, Advanced, is handed to the dispatcher as its
            // advanced toggle at the end.
            var bandwidth = Toggles(page, "Bandwidth", "Low", "Medium", "High", "Advanced");
            foreach (var preset in new[] { "Low", "Medium", "High" })
            {
                var text = Add<TextMeshProUGUI>(Go("Label", bandwidth.Toggles.First(t => t.name == preset).gameObject));
                // Doubled braces in the interpolated string come out single, so for Low the text
                // is "Low {{ LowPresetValue }} kbps", a template for DataConsumerText.
                text.text = $"{preset} {{{{ {preset}PresetValue }}}} kbps";
                Add<DataConsumerText>(text.gameObject, Types("settings"));
            }
            Add<DataConsumerBandwidthSetting>(bandwidth.gameObject, Types("settings"), ("_bandwidthSettings", bandwidth));
            bandwidth.OnToggleSelected.AddListener(dispatcher.UpdateBandwidthSetting);
            var kbps = NumberField(page, "Kbps", "{{ ServerBandwidthKbps }}");
            kbps.onEndEdit.AddListener(dispatcher.UpdateCustomBandwidth);

            // One toggle per enum name, in the order Enum.GetNames returns them.
            var codec = Toggles(page, "Codec", Enum.GetNames(typeof(CodecSettings)));
            Add<DataConsumerCodecSettings>(codec.gameObject, Types("settings"), ("_codecSettings", codec));
            codec.OnToggleSelected.AddListener(dispatcher.UpdateCodecSetting);

            var passthrough = Toggles(page, "Passthrough", "Off", "On");
            Add<DataConsumerPassthroughSettings>(passthrough.gameObject, Types("settings"), ("_appModeSettings", passthrough),
                ("_keypathForCodecPreference", "EnablePassthrough"));
            // Only the On toggle's OnToggled is wired; index 1 follows the "Off", "On" order
            // above.
            passthrough.Toggles[1].OnToggled.AddListener(dispatcher.UpdatePassthroughSetting);

            var colorSpace = Toggles(page, "ColorSpace", Enum.GetNames(typeof(ColorSpaceSetting)));
            Add<DataConsumerToggleCollectionSettings>(colorSpace.gameObject, Types("settings"), ("_keypath", "ColorSpaceOfClient"), ("_settingsToggles", colorSpace));
            colorSpace.OnToggleSelected.AddListener(dispatcher.UpdateColorspaceSetting);

            var windowMode = Toggles(page, "WindowMode", Enum.GetNames(typeof(FullScreenMode)));
            Add<DataConsumerToggleCollectionSettings>(windowMode.gameObject, Types("settings"), ("_keypath", "WindowMode"), ("_settingsToggles", windowMode));
            windowMode.OnToggleSelected.AddListener(dispatcher.UpdateWindowModeSetting);

            var depth = Switch(page, "ReceiveDepthData");
            depth.OnToggled.AddListener(dispatcher.UpdateDepthDataSetting);
            var logging = Switch(page, "EnableLogging");
            logging.OnToggled.AddListener(dispatcher.UpdateLoggingSetting);

            // The toggles are in the order DataConsumerToggleCollectionSettings shows them; each sends its own type.
            SimulatedControllerType[] controllerTypes = { SimulatedControllerType.Quest3, SimulatedControllerType.Quest2, SimulatedControllerType.Meta_Quest_3S,
                SimulatedControllerType.MagicLeap2, SimulatedControllerType.QuestPro, SimulatedControllerType.Lenovo_VRX, SimulatedControllerType.Pico_4_Ultra,
                SimulatedControllerType.HTC_Vive_Focus_3, SimulatedControllerType.HTC_Vive_Focus_Vision };
            var controllerType = Toggles(page, "ControllerType", controllerTypes.Select(t => t.ToString()).ToArray());
            Add<DataConsumerToggleCollectionSettings>(controllerType.gameObject, Types("settings"), ("_keypath", "ControllerType"), ("_settingsToggles", controllerType));
            for (int i = 0; i < controllerTypes.Length; i++)
            {
                // Copied into a local inside the loop so each lambda captures its own value;
                // capturing i would give every click its final value, the array length.
                int type = (int)controllerTypes[i];
                controllerType.Toggles[i].OnClicked.AddListener(() => dispatcher.UpdateControllerType(type));
            }

            var near = Switch(page, "NearInteractionModeEnabled");
            near.OnToggled.AddListener(nearDispatcher.UpdatenearInteractionModeSetting);

            // The dispatcher's references are set last, once the fields and toggles they point at
            // exist.
            Set(dispatcher, "_defaultPortInputField", port);
            Set(dispatcher, "_timeoutInputField", timeout);
            Set(dispatcher, "_bandwidthSettings", bandwidth);
            Set(dispatcher, "_codecSettings", codec);
            Set(dispatcher, "_bandwidthSettingText", bandwidthText);
            Set(dispatcher, "_advancedSettingsToggle", bandwidth.Toggles[3]);
            return page;
        }

        /// <summary>An input field that shows the setting's value and gets it back when it changes.</summary>
        private static TMP_InputField NumberField(GameObject page, string name, string template)
        {
            var go = Go(name, page);
            var field = Add<TMP_InputField>(go);
            // The text component carries the key path template on the same object as the field
            // handed to DataConsumerCustomText.
            Add<TextMeshProUGUI>(go).text = template;
            Add<DataConsumerCustomText>(go, Types("settings"), ("_inputField", field));
            return field;
        }

        /// <summary>A toggle button showing a bool setting (DataConsumerDepthSetting reads any bool key path).</summary>
        private static PressableButton Switch(GameObject page, string keyPath)
        {
            var button = Button(Go(keyPath, page), ToggleType.Toggle);
            Add<DataConsumerDepthSetting>(button.gameObject, Types("settings"), ("_keypathForDepthData", keyPath), ("_depthToogle", button));
            return button;
        }

        private static ToggleCollection Toggles(GameObject page, string name, params string[] labels)
        {
            var go = Go(name, page);
            // One toggle button per label, in label order, each a child named after its label, so
            // Toggles[i] matches labels[i].
            return Add<ToggleCollection>(go, ("toggles", labels.Select(l => Button(Go(l, go), ToggleType.Toggle)).ToList()));
        }

        private static TextMeshProUGUI Text(GameObject parent, string name, string template, string dataSourceType)
        {
            var text = Add<TextMeshProUGUI>(Go(name, parent));
            text.text = template;
            Add<DataConsumerCustomText>(text.gameObject, Types(dataSourceType));
            return text;
        }

        /// <summary>
        /// Each consumer is given one data source type, as a single-element array.
        /// </summary>
        private static (string, object) Types(string dataSourceType) => ("dataSourceTypes", new[] { dataSourceType });
    }
}
