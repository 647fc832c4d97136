/*
 * Drives the host menu through text commands and checks what its widgets show, what is saved to
 * data.stream and which connections reach local StreamServer instances. The menu has four tabs
 * opening pages 0 (connect), 1 (history list), 2 (bookmark list) and 3 (settings, S); list rows
 * are addressed by index under the list path, each with a Fields part and an Editing part. Every
 * test builds its own scene in a new data folder, and the restart test starts a second scene in
 * the same folder. Session runs a whole connect, stream and disconnect cycle, Until steps frames
 * while waiting, and Rows turns a list into text.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Calrinia.Stream.Client;
using MixedReality.Toolkit.UX;
using StreamServer;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Calrinia.Tests
{
    public class MenuTests
    {
        /// <summary>
        /// The settings page, and the row lists on the history and bookmarks pages.
        /// </summary>
        private const string S = "Panel/Menu/Pages/3", History = "Panel/Menu/Pages/1/Scroll/List", Bookmarks = "Panel/Menu/Pages/2/Scroll/List";

        private static void Run(params string[] lines) => Array.ForEach(lines, line => Host.Program.Run(line));
        private static string Field(string path) => HostScene.Get<TMP_InputField>(path).text;
        private static bool On(string path) => HostScene.Get<PressableButton>(path).IsToggled;
        /// <summary>
        /// Header of the open dialog, or null when none is open.
        /// </summary>
        private static string Dialog => DialogPool.OpenDialog?.Header;
        private static DataSourceHistory Source => HostScene.Get<DataSourceHistory>("App/History");

        /// <summary>
        /// Checks before each frame, stepping at most frames frames, and returns a final check for
        /// the caller to assert; a condition already true runs no frame.
        /// </summary>
        private static bool Until(Func<bool> condition, int frames = 300)
        {
            for (int i = 0; i < frames && !condition(); i++)
            {
                Host.Program.Frames(1);
            }
            return condition();
        }

        /// <summary>The rows a list shows, in order: "label address:port" (a row being edited: "editing").</summary>
        private static string[] Rows(string list)
        {
            var rows = Host.Program.Find(list).transform;
            GameObject Part(Transform row, string name) => Host.Program.Find($"{list}/{row.name}/{name}");
            return rows.Cast<Transform>().Where(r => r.gameObject.activeSelf).Select(r => !Part(r, "Fields").activeSelf ? "editing"
                : string.Join(" ", new[] { "Fields/Label", "Fields/Address" }.Select(n => Part(r, n)).Where(t => t.activeSelf).Select(t => t.GetComponent<TMP_Text>().text))).ToArray();
        }

        /// <summary>
        /// Needs both the Running session and an active Disconnect button, so the stream page is up
        /// as well.
        /// </summary>
        private static bool Streaming() => HostScene.Get<StreamClientManager>("App/Client").SessionState == SessionState.Running
            && Host.Program.Find("Panel/Stream/Disconnect").activeInHierarchy;

        /// <summary>Runs the lines that start a connection, waits for the stream and disconnects.</summary>
        private static void Session(params string[] start)
        {
            // Waits up to 300 frames for streaming, disconnects, then dismisses the dialog that
            // disconnecting opens.
            Run(start);
            Assert.True(Until(Streaming));
            Run("click Panel/Stream/Disconnect");
            Assert.True(Until(() => Dialog != null));
            Run("dialog OK");
        }

        private static string Tab(int page) => $"click Panel/Menu/Tabs/{page}";
        /// <summary>
        /// Connecting from the first page with a typed address.
        /// </summary>
        private static string[] Typed(string address) => new[] { $"type Panel/Menu/Pages/0/IpInput {address}", "click Panel/Menu/Pages/0/Connect" };

        private static void AddBookmark(string address, string label)
        {
            // Add appends a row in edit, so its index is the row count minus one, read after Add.
            Run(Tab(2), "click Panel/Menu/Pages/2/Add");
            int row = Rows(Bookmarks).Length - 1;
            Run($"type {Bookmarks}/{row}/Editing/AddressInput {address}", $"type {Bookmarks}/{row}/Editing/LabelInput {label}", $"click {Bookmarks}/{row}/Editing/Apply");
        }

        [Fact]
        public void Tabs_show_label_and_icon_open_their_page_only_and_leaving_bookmarks_drops_empty_ones()
        {
            HostScene.Start();
            // The bookmarks tab carries its label and icon sprite.
            Assert.Equal(("Bookmarks", "BookmarksIcon"), (HostScene.Get<TMP_Text>("Panel/Menu/Tabs/2/Label").text, HostScene.Get<Image>("Panel/Menu/Tabs/2/Icon").sprite.name));
            // Opening tab 2 and adding a row shows only page 2, toggles only tab 2 and leaves the
            // new row in edit.
            Run(Tab(2), "click Panel/Menu/Pages/2/Add");
            Assert.Equal(new[] { 2 }, Enumerable.Range(0, 4).Where(i => Host.Program.Find($"Panel/Menu/Pages/{i}").activeSelf));
            Assert.Equal(new[] { 2 }, Enumerable.Range(0, 4).Where(i => On($"Panel/Menu/Tabs/{i}")));
            Assert.Equal(new[] { "editing" }, Rows(Bookmarks));

            // Leaving for the settings page drops the empty, unsaved bookmark from the data
            // source.
            Run(Tab(3));
            Assert.True(Host.Program.Find(S).activeSelf && !Host.Program.Find("Panel/Menu/Pages/2").activeSelf);
            Assert.Empty(Source.GetEmptyEntries());
        }

        [Fact]
        public void Every_setting_shows_back_on_its_widget_and_is_written_to_the_data_file()
        {
            string data = HostScene.Start();
            Thread.Sleep(1100); // the codec choice ignores calls within a second of the last (and of the start)
            // The timeout text "abc" is not taken, so 7 stays, as the saved file shows.
            Run(Tab(3), $"type {S}/DefaultPort 9410", $"type {S}/ConnectionTimeout 7", $"type {S}/ConnectionTimeout abc",
                $"select {S}/Bandwidth 0");
            // Bandwidth 0 is a preset whose kbps appears in the Kbps field.
            Assert.Equal("10000", Field($"{S}/Kbps"));
            // Codec 2 is H265, per the toggles checked below, and raises the Medium preset and its
            // label to 36000.
            Run($"select {S}/Codec 2");
            Assert.Equal("Medium 36000 kbps", HostScene.Get<TMP_Text>($"{S}/Bandwidth/Medium/Label").text);
            // Bandwidth 1 is Medium, now 36000.
            Run($"select {S}/Bandwidth 1");
            Assert.Equal("36000", Field($"{S}/Kbps"));
            // Typing a kbps makes the choice Advanced, saved as ServerBandwidth 3.
            Run($"type {S}/Kbps 12345", $"select {S}/Passthrough 1", $"select {S}/ColorSpace 1", $"select {S}/WindowMode 3",
                $"click {S}/ReceiveDepthData", $"click {S}/EnableLogging", $"click {S}/ControllerType/Quest2", $"click {S}/NearInteractionModeEnabled");

            Assert.All(new[] { "Bandwidth/Advanced", "Codec/H265", "Passthrough/On", "ColorSpace/Linear", "WindowMode/Windowed", "ReceiveDepthData",
                "EnableLogging", "ControllerType/Quest2" }, p => Assert.True(On($"{S}/{p}"), p));
            // WindowMode 3 is Windowed and sets the screen mode; near interaction scales the panel
            // to 0.7.
            Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
            Assert.Equal(0.7f, Host.Program.Find("Panel").transform.localScale.x, 3);
            // The file is JSON in this field order; StartsWith leaves later fields unchecked.
            Assert.StartsWith("{\"DefaultPort\":9410,\"ConnectionTimeout\":7,\"ServerBandwidth\":3,\"ServerBandwidthKbps\":12345,\"CodecPreference\":2,\"EnableLogging\":true,"
                + "\"ReceiveDepthData\":true,\"EnablePassthrough\":true,\"NearInteractionModeEnabled\":true,\"ColorSpaceOfClient\":1,\"ControllerType\":3,\"WindowMode\":3,",
                File.ReadAllText(Path.Combine(data, "data.stream")));
        }

        [Fact]
        public void The_next_connection_uses_port_timeout_bandwidth_codec_and_controller_type()
        {
            using var server = new Server(0, log: TextWriter.Null);
            HostScene.Start();
            // The same one-second wait before the codec choice as in the settings test.
            Thread.Sleep(1100);
            // The default port becomes this server's, so the address typed next carries no port.
            Run(Tab(3), $"type {S}/DefaultPort {server.Port}", $"select {S}/Codec 2", $"type {S}/Kbps 12345", $"click {S}/ControllerType/Quest2", Tab(0));
            Run(Typed("127.0.0.1"));
            Assert.True(Until(Streaming));
            foreach (var action in new[] { "Manager/Toggle Controller", "Manager/Toggle Controller", "Right Hand/Toggle" }) // motion controllers, right one shown
            {
                Run($"press {action}", "frames 1", $"release {action}", "frames 1");
            }
            // The codec and kbps reach the server's SDP line, and the controller type its INPUT
            // lines.
            Assert.True(server.WaitFor(l => l.StartsWith("SDP") && l.Contains("H265/") && l.Contains("max-br=12345")));
            Assert.True(server.WaitFor(l => l.StartsWith("INPUT") && l.Contains($"controller={(int)IsarControllerType.IsarXRControllerType_Meta_Quest_2_Controller} ")));

            // Stopping the server ends the session with a Disconnected dialog; with a 1-second
            // timeout, a new attempt at the address still in IpInput ends in Connection Failed
            // within 200 frames.
            server.Stop();
            Assert.True(Until(() => Dialog == "Disconnected"));
            Run("dialog OK", Tab(3), $"type {S}/ConnectionTimeout 1", Tab(0), "click Panel/Menu/Pages/0/Connect");
            Assert.True(Until(() => Dialog == "Connection Failed", 200));
        }

        [Fact]
        public void History_lists_each_server_once_newest_first_Delete_hides_and_Connect_connects()
        {
            using var server = new Server(0, log: TextWriter.Null);
            using var other = new Server(0, log: TextWriter.Null);
            HostScene.Start();
            // Two servers on different ports.
            string a = $"127.0.0.1:{server.Port}", b = $"127.0.0.1:{other.Port}";
            Session(Typed(a));
            Session(Typed(b));
            Run(Tab(1));
            // Newest first: b was connected last.
            Assert.Equal(new[] { b, a }, Rows(History));
            // The Time field shows two-digit groups, a four-digit year and the time to seconds.
            Assert.Matches(@"^\d\d/\d\d/\d{4} \d\d:\d\d:\d\d$", HostScene.Get<TMP_Text>($"{History}/1/Fields/Time").text);

            // Connecting from row 1 reaches server a again, its second HELLO, and moves a to the
            // top.
            Session($"click {History}/1/Fields/Connect");
            Assert.Equal(2, server.Received.Count(l => l.StartsWith("HELLO")));
            Run(Tab(1));
            Assert.Equal(new[] { a, b }, Rows(History));

            // Delete removes b's row.
            Run($"click {History}/1/Fields/Delete");
            Assert.Equal(new[] { a }, Rows(History));
        }

        [Fact]
        public void History_Bookmark_edits_the_label_Revert_leaves_Apply_bookmarks_and_removing_asks()
        {
            using var server = new Server(0, log: TextWriter.Null);
            HostScene.Start();
            string a = $"127.0.0.1:{server.Port}";
            Session(Typed(a));
            // Bookmark on a history row opens its editor with the address filled in.
            Run(Tab(1), $"click {History}/0/Fields/Bookmark");
            Assert.Equal(new[] { "editing" }, Rows(History));
            Assert.Equal(a, Field($"{History}/0/Editing/AddressInput"));
            // Revert drops the typed label and leaves the row as it was.
            Run($"type {History}/0/Editing/LabelInput Lab", $"click {History}/0/Editing/Revert");
            Assert.Equal(new[] { a }, Rows(History));

            // Apply keeps the label, shown before the address, and the button turns to the
            // bookmarked sprite.
            Run($"click {History}/0/Fields/Bookmark", $"type {History}/0/Editing/LabelInput Lab", $"click {History}/0/Editing/Apply");
            Assert.Equal(new[] { $"Lab {a}" }, Rows(History));
            Assert.Equal("bookmarked", HostScene.Get<Image>($"{History}/0/Fields/Bookmark").sprite.name);

            // Bookmark on a bookmarked row asks first: No keeps it, Yes removes the bookmark and
            // its label, after which the bookmark list is empty.
            Run($"click {History}/0/Fields/Bookmark");
            Assert.Equal("Warning!", Dialog);
            Run("dialog No");
            Assert.Equal(new[] { $"Lab {a}" }, Rows(History));
            Run($"click {History}/0/Fields/Bookmark", "dialog Yes");
            Assert.Equal(new[] { a }, Rows(History));
            Run(Tab(2));
            Assert.Empty(Rows(Bookmarks));
        }

        [Fact]
        public void Bookmarks_Add_Apply_Edit_Revert_Connect_and_Delete_work_on_a_row()
        {
            using var server = new Server(0, log: TextWriter.Null);
            HostScene.Start();
            string a = $"127.0.0.1:{server.Port}";
            Session(Typed(a));
            AddBookmark(a, "Lab"); // a known server becomes the bookmark
            AddBookmark("10.0.0.7:9000", "Office");
            Assert.Equal(new[] { $"Lab {a}", "Office 10.0.0.7:9000" }, Rows(Bookmarks));

            // Revert throws a label edit away; Apply keeps it, and a later edit can change the
            // address alone.
            Run($"click {Bookmarks}/1/Fields/Edit", $"type {Bookmarks}/1/Editing/LabelInput Work", $"click {Bookmarks}/1/Editing/Revert");
            Assert.Equal("Office 10.0.0.7:9000", Rows(Bookmarks)[1]);
            Run($"click {Bookmarks}/1/Fields/Edit", $"type {Bookmarks}/1/Editing/LabelInput Work", $"click {Bookmarks}/1/Editing/Apply");
            Run($"click {Bookmarks}/1/Fields/Edit", $"type {Bookmarks}/1/Editing/AddressInput 10.0.0.8:9001", $"click {Bookmarks}/1/Editing/Apply");
            Assert.Equal(new[] { $"Lab {a}", "Work 10.0.0.8:9001" }, Rows(Bookmarks));

            // Delete asks first; only Yes removes the row.
            Run($"click {Bookmarks}/1/Fields/Delete", "dialog No");
            Assert.Equal(2, Rows(Bookmarks).Length);
            Run($"click {Bookmarks}/1/Fields/Delete", "dialog Yes");
            Assert.Equal(new[] { $"Lab {a}" }, Rows(Bookmarks));

            // Connecting from the bookmark reaches the same server a second time.
            Session($"click {Bookmarks}/0/Fields/Connect");
            Assert.Equal(2, server.Received.Count(l => l.StartsWith("HELLO")));
        }

        [Theory]
        [InlineData("bad address", "Home", "Invalid IP Address")]
        [InlineData("10.0.0.9:9000", " ", "Invalid Label")]
        [InlineData("10.0.0.9:9000", "Office", "Duplicate Label")]
        [InlineData("10.0.0.9:9000", "Lab", null)]
        public void A_bookmark_edit_is_kept_only_with_a_valid_address_and_an_unused_label(string address, string label, string dialog)
        {
            HostScene.Start();
            // Row 1 is Lab; its edit applies the address and label of each case.
            AddBookmark("10.0.0.7:9000", "Office");
            AddBookmark("10.0.0.8:9001", "Lab");
            Run($"click {Bookmarks}/1/Fields/Edit", $"type {Bookmarks}/1/Editing/AddressInput {address}", $"type {Bookmarks}/1/Editing/LabelInput {label}",
                $"click {Bookmarks}/1/Editing/Apply");
            Assert.Equal(dialog, Dialog);
            Assert.Equal(new[] { "Office 10.0.0.7:9000", dialog == null ? $"{label} {address}" : "Lab 10.0.0.8:9001" }, Rows(Bookmarks));
        }

        [Fact]
        public void Settings_history_and_bookmarks_are_back_after_a_restart()
        {
            using var server = new Server(0, log: TextWriter.Null);
            // The data folder is kept so the second start reloads from it.
            string data = HostScene.Start();
            string a = $"127.0.0.1:{server.Port}";
            Session(Typed(a));
            AddBookmark("10.0.0.7:9000", "Office");
            // Bandwidth 2 is High, whose kbps for the default codec is 20000.
            Run(Tab(3), $"type {S}/DefaultPort 9410", $"select {S}/Bandwidth 2", $"click {S}/EnableLogging", $"select {S}/Passthrough 1");
            // Quit ends the first run before the second Start in the same folder.
            Player.Quit();

            HostScene.Start(data);
            Run(Tab(3));
            Assert.Equal(("9410", "20000"), (Field($"{S}/DefaultPort"), Field($"{S}/Kbps")));
            Assert.True(On($"{S}/Bandwidth/High") && On($"{S}/EnableLogging") && On($"{S}/Passthrough/On"));
            Run(Tab(1));
            Assert.Equal(new[] { a }, Rows(History));
            Run(Tab(2));
            Assert.Equal(new[] { "Office 10.0.0.7:9000" }, Rows(Bookmarks));
        }

        [Fact]
        public void Settings_are_still_saved_after_an_older_data_file_keeper_is_destroyed()
        {
            string data = HostScene.Start();
            // Copies App/IO under the same parent and destroys the first object; a setting changed
            // afterwards must still reach data.stream.
            var older = Host.Program.Find("App/IO");
            UnityEngine.Object.Instantiate(older, older.transform.parent);
            UnityEngine.Object.Destroy(older);
            Run(Tab(3), $"type {S}/DefaultPort 9410");
            Assert.StartsWith("{\"DefaultPort\":9410,", File.ReadAllText(Path.Combine(data, "data.stream")));
        }

        [Fact]
        public void History_commands_refresh_a_known_server_hide_it_drop_a_bookmark_and_clear_empty_ones()
        {
            HostScene.Start();
            var controller = HostScene.Get<DataControllerHistory>("App/History");
            // Two AddNewServer calls for one address and port make one history entry, whose
            // LastConnection ends above the second value passed, so the stored time is not simply
            // the value given.
            controller.ProcessCommand("AddNewServer", new HistoryElement("10.0.0.1", 9000, 20240101000000000));
            controller.ProcessCommand("AddNewServer", new HistoryElement("10.0.0.1", 9000, 20250101000000000));
            Assert.True(Source.DoesServerExist("10.0.0.1", 9000, out var known));
            Assert.Single((System.Collections.IList)Source.GetValue("history"));
            Assert.True(known.LastConnection > 20250101000000000 && known.IsTrackedInHistory);

            // A server added with the label Lab can be found by that label.
            controller.ProcessCommand("AddNewServer", new HistoryElement("10.0.0.2", 9000, 20240101000000000, 0, "Lab"));
            Assert.True(Source.DoesLabelAlreadyExist("Lab", out var lab));
            // UpdateBookmarkedStatus on a bookmarked entry un-bookmarks it and clears its label.
            controller.ProcessCommand("UpdateBookmarkedStatus", lab);
            Assert.False(lab.IsBookmarked || Source.DoesLabelAlreadyExist("Lab", out _));
            Assert.Equal("", lab.Label);

            // DeleteServer stops tracking the entry, and it is no longer found.
            controller.ProcessCommand("DeleteServer", known);
            Assert.False(known.IsTrackedInHistory || Source.DoesServerExist("10.0.0.1", 9000, out _));

            // AddNewBookmark with null adds one empty entry, which ClearEmptyGameObjects then
            // removes.
            controller.ProcessCommand("AddNewBookmark", null);
            Assert.Single(Source.GetEmptyEntries());
            controller.ClearEmptyGameObjects();
            Assert.Empty(Source.GetEmptyEntries());
        }

        [Theory]
        [InlineData(CodecSettings.H264, BandwidthSettings.Medium, 15000u)]
        [InlineData(CodecSettings.H265, BandwidthSettings.Medium, 36000u)]
        [InlineData(CodecSettings.H265, BandwidthSettings.Advanced, 1234u)]
        public void SetValue_takes_the_preset_kbps_from_the_codec_table_and_Advanced_keeps_the_custom_one(CodecSettings codec, BandwidthSettings preset, uint kbps)
        {
            HostScene.Start();
            var settings = HostScene.Get<DataSourceSettings>("App/Settings");
            // A custom kbps set first; changing the codec alone keeps it.
            settings.SetValue("settings.ServerBandwidthKbps", 1234u);
            settings.SetValue("CodecPreference", codec);
            Assert.Equal(1234u, settings.CurrentSettings.ServerBandwidthKbps);
            // The Medium preset is 36000 for H265 and 15000 for H264.
            Assert.Equal(codec == CodecSettings.H265 ? 36000u : 15000u, settings.GetValue("MediumPresetValue"));
            // A preset takes its kbps from the codec's table, Advanced keeps 1234, and
            // CurrentSettings and GetValue agree.
            settings.SetValue("settings.ServerBandwidth", preset);
            Assert.Equal(kbps, settings.CurrentSettings.ServerBandwidthKbps);
            Assert.Equal(kbps, settings.GetValue("settings.ServerBandwidthKbps"));
        }
    }
}
