/*
 * Drives the Hyperdeck and Videohub modules through the UI against DeckServer and RouterServer.
 * These are local line servers that record every line they receive and keep the timeline,
 * configuration, slot and routing state the tests read back. Device starts a server and fails
 * loudly when its port is taken. Run wraps each deck test: it opens a scene, adds the Hyperdeck
 * module, waits for a full first exchange, runs the test body, rejects any logged exception, and
 * stops the deck even on failure. The router tests follow the same start and try/finally stop
 * order themselves.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using Devices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Player.RackConsole;

namespace VideoRack.Tests
{
    /// <summary>
    /// The disk recorder and video router modules against the device stand-ins, which listen on
    /// the clients' fixed ports 9993 and 9990 of 127.0.0.1.
    /// </summary>
    public class RemoteDeviceTests
    {
        /// <summary>
        /// Rows has no trailing slash, so timeline children are addressed with a leading "/". Route
        /// is the cloned routing row of the module named "New Videohub", whose first row is output
        /// 1.
        /// </summary>
        private const string Strips = "Canvas/_canvasModuleViewList/Strips View/Viewport/Strips/";
        private const string Deck = Strips + "New Hyperdeck/HyperdeckRemoteUI/";
        private const string Rows = Deck + "Timeline View/Viewport/Timeline";
        private const string Hub = Strips + "New Videohub/VideohubRemoteUI/";
        private const string Route = Hub + "_transformRoutingListView/VideohubModuleRoutingListItem(Clone)/";

        /// <summary>
        /// Returns the same instance so the call can be used inline; a SocketException from Start
        /// becomes an InvalidOperationException that names the busy endpoint.
        /// </summary>
        private static T Device<T>(T device, int port) where T : LineServer
        {
            try
            {
                device.Start(port);
            }
            catch (SocketException e)
            {
                throw new InvalidOperationException("127.0.0.1:" + port + " is busy (a device stand-in still running?): " + e.Message);
            }
            return device;
        }

        private static void Run(DeckServer deck, Action<TestScene> job)
        {
            // The scene's using scope ends with the try block, so the scene is disposed before the
            // finally stops the deck, and the port is freed for the next test even when an
            // assertion fails.
            try
            {
                using TestScene scene = new TestScene().Start();
                scene.Do("click Canvas/_buttonAddModule", "click Canvas/AddModule/_buttonAddModuleHyperdeck", "type " + Deck + "_inputFieldAddress 127.0.0.1");
                // Edits wait for the first transport info too: the deck's video standard times them.
                Assert.True(Until(() => scene.Texts.Contains("Hyperdeck 127.0.0.1 connected") && RowNames().Length == 3 && Text(Deck + "_textTransportStatus").Contains("CLIP")));
                job(scene);
                // Checked after the job, so an exception logged during any step of the test fails
                // it.
                Assert.DoesNotContain("Exception", scene.Log.ToString());
            }
            finally
            {
                deck.Stop();
            }
        }

        private static bool Until(Func<bool> done)
        {
            return Engine.RunUntil(done, 5f);
        }

        /// <summary>
        /// Takes the first TMP_Text under the object, so it reads a label, a button caption or a
        /// dropdown caption alike.
        /// </summary>
        private static string Text(string path)
        {
            return Find(path, true).GetComponentInChildren<TMP_Text>().text;
        }

        private static string[] RowNames()
        {
            // Reads the name label of each direct child in sibling order, so the result follows
            // the on-screen row order.
            return Find(Rows, true).transform.Cast<Transform>().Select(row => row.GetComponent<HyperdeckRemoteTimelineItemUI>().TextName.text).ToArray();
        }

        [Fact]
        public void DeckConnectsFollowsTransportAndRecordsUnderPrefixDateAndRackTimecode()
        {
            DeckServer deck = Device(new DeckServer(), 9993);
            Run(deck, scene =>
            {
                ModuleData module = scene.Rack.ProjectUI.ProjectData.ModulesData[0];
                Assert.Equal("HyperDeck Stand-in - Protocol version 1.11", Text(Deck + "_textDeviceInfo"));
                scene.Do("toggle " + Deck + "_togglePlay on");
                Assert.True(Until(() => Text(Deck + "_textTransportStatus") == "PLAY 100%\nSLOT 1 - CLIP 1 / 3 - 1080P25\n"));
                Assert.Equal(ModuleData.StatusStates.Playing, module.Status);

                scene.Do("toggle " + Deck + "_togglePause on", "toggle " + Deck + "_toggleFastForward on", "click " + Deck + "_buttonNext",
                    "click " + Deck + "_buttonPreviousFrame", "click " + Deck + "_buttonRewind", "toggle " + Deck + "_toggleStop on");
                // Received is read only once this line has arrived.
                Assert.True(Until(() => deck.Received.Contains("preview: enable: true")));
                string[] transport = { "play", "shuttle: speed: 0", "play: speed: 25", "goto: clip id: +1", "jog: timecode: -00:00:00:01", "goto: clip: start", "stop" };
                // Filtering Received by the expected list drops other traffic such as preview
                // lines, yet still demands each transport line once and in the order the controls
                // were used.
                Assert.Equal(transport, deck.Received.Where(transport.Contains));

                scene.Do("type " + Deck + "_inputFieldFilename Show A", "toggle " + Deck + "_toggleRecord on");
                Assert.True(Until(() => module.Status == ModuleData.StatusStates.Recording && deck.Recording));
                DateTime today = DateTime.Today;
                // Year, month and day are concatenated as plain ints, so they are not zero-padded
                // (month 3 gives "-3-"); the four two-digit groups after them are the rack
                // timecode.
                Assert.Matches("^record: name: Show A-" + today.Year + "-" + today.Month + "-" + today.Day + @"-\d\d-\d\d-\d\d-\d\d$", deck.Received.Single(line => line.StartsWith("record")));

                scene.Do("type " + Deck + "_inputFieldAddress 127.0.0.5");
                // Texts can hold null entries, hence the null-conditional check.
                Assert.True(Until(() => scene.Texts.Any(text => text?.Contains("Connection refused") == true)));
                Assert.Contains("Hyperdeck 127.0.0.5 disconnected", scene.Texts);
            });
        }

        [Fact]
        public void DeckTimelineIsEditedThroughItsCommandsAndShownInRows()
        {
            DeckServer deck = Device(new DeckServer(), 9993);
            Run(deck, scene =>
            {
                HyperdeckRemoteTimelineItemUI[] rows = Find(Rows, true).GetComponentsInChildren<HyperdeckRemoteTimelineItemUI>();
                // Row 1 is the second timeline clip; its duration 00:01:00:00 is end 11:01:00:00
                // minus start 11:00:00:00.
                Assert.Equal(new[] { "2", "Interview A.mov", "11:00:00:00", "11:01:00:00", "00:01:00:00" }, new[] { rows[1].TextId, rows[1].TextName, rows[1].TextStart, rows[1].TextEnd, rows[1].TextDuration }.Select(text => text.text));
                Assert.Equal("00:01:30:00", Text(Deck + "_textTimelineDuration"));
                scene.Do("click " + Deck + "_buttonNext");
                // The row colours are private fields read through SceneBuilder.Get; the playing
                // row takes its own playing colour while the others stay white.
                Assert.True(Until(() => ((Image)Player.SceneBuilder.Get(rows[1], "_colorItemImage")).color == (Color)Player.SceneBuilder.Get(rows[1], "_playingColor")));
                Assert.Equal(Color.white, ((Image)Player.SceneBuilder.Get(rows[0], "_colorItemImage")).color);

                scene.Do("click " + Deck + "_buttonClearTimeline");
                Assert.True(Until(() => RowNames().Length == 0 && deck.Timeline.Count == 0));
                // The wait lets the single add settle before add-all, giving 1 + 3 = 4 rows.
                scene.Do("choose " + Deck + "_dropdownClipList 2", "click " + Deck + "_buttonAddClipToTimeline", "wait 0.3", "click " + Deck + "_buttonAddAllClipsToTimeline");
                Assert.True(Until(() => RowNames().Length == 4));
                scene.Do("click " + Deck + "_buttonRemoveTimelineClip");
                // The remaining three names equal the add-all set in order, so the row removed is
                // the singly added clip.
                Assert.True(Until(() => RowNames().SequenceEqual(new[] { "Opening.mov", "Interview A.mov", "Closing.mov" })));

                scene.Do("wait 0.1", "click " + Rows + "/HyperdeckModuleTimelineItem(Clone) 2");
                Assert.True(Until(() => deck.Received.Contains("goto: clip id: 1") && Text(Deck + "_textTransportStatus").Contains("CLIP 1 / 3")));
                scene.Do("type " + Deck + "_inputfieldClipIn 10:00:05:00");
                // A 15-second duration from in point 10:00:05:00 puts the clip's end at
                // 10:00:20:00.
                Assert.True(Until(() => deck.Timeline[0].InTimecode == "10:00:05:00" && Text(Rows + "/HyperdeckModuleTimelineItem(Clone)/TextDuration") == "00:00:15:00"));

                scene.Do("type " + Deck + "_inputfieldRangeStart 10:00:06:00", "type " + Deck + "_inputfieldRangeEnd 10:00:08:00", "toggle " + Deck + "_togglePlayRangeTimecode on",
                    "toggle " + Deck + "_togglePlaySingleClip on");
                // The play mode toggles follow the deck's transport info: loop goes out once a reply has brought single clip back.
                Assert.True(Until(() => UnityEngine.Object.FindFirstObjectByType<HyperdeckRemoteUI>().HyperdeckRemote.TransportInfo.SingleClip && Find(Deck + "_togglePlaySingleClip", true).GetComponent<Toggle>().isOn));
                scene.Do("toggle " + Deck + "_toggleLoop on", "slide " + Deck + "_scrollbarClipPosition 0.4");
                // The seek matches in point 10:00:05:00 plus 0.4 of the 15-second clip, i.e. 6
                // seconds, giving 10:00:11:00.
                Assert.True(Until(() => deck.Loop && deck.SingleClip && deck.PlayRangeIn == "10:00:06:00" && deck.Received.Contains("goto: timecode: 10:00:11:00")));

                scene.Do("toggle " + Deck + "_toggleSlot2 on");
                // Switching slot reloads the rows from that slot's timeline, which holds only
                // B-Roll.mov.
                Assert.True(Until(() => deck.SlotId == 2 && RowNames().SequenceEqual(new[] { "B-Roll.mov" })));
            });
        }

        [Fact]
        public void DeckConfigurationFormatAndRawCommandGoOutAndDropdownsShowTheDeck()
        {
            DeckServer deck = Device(new DeckServer(), 9993);
            Run(deck, scene =>
            {
                Assert.Equal("QuickTimeProRes", Text(Deck + "_dropdownFileFormat"));
                scene.Do("choose " + Deck + "_dropdownAudioInput 1", "choose " + Deck + "_dropdownAudioChannels 2", "type " + Deck + "_inputFielTimecodePreset 1:0:0:0",
                    "toggle " + Deck + "_toggleAppendTimestamp on");
                // Waiting on the last setting sent is enough to read the others; "1:0:0:0" reaches
                // the deck padded as 01:00:00:00.
                Assert.True(Until(() => deck.Configuration["append timestamp"] == "true"));
                Assert.Equal(new[] { "XLR", "8", "01:00:00:00" }, new[] { "audio input", "audio input channels", "timecode preset" }.Select(key => deck.Configuration[key]));
                // The dropdown captions are checked after the deck's values come back: option 1
                // shows XLR and option 2 shows 8 channels.
                Assert.True(Until(() => Text(Deck + "_dropdownAudioChannels") == "8" && Text(Deck + "_dropdownAudioInput") == "XLR"));

                scene.Do("choose " + Deck + "_dropdownFormatDiskSlot 1", "choose " + Deck + "_dropdownFilesystem 1", "click " + Deck + "_buttonFormatDisk");
                // The confirm button exists only after the first format click, so formatting takes
                // two steps.
                Assert.True(Until(() => Find(Deck + "_buttonFormatDiskConfirm", false) != null));
                scene.Do("click " + Deck + "_buttonFormatDiskConfirm");
                Assert.True(Until(() => scene.Texts.Contains("DISK READY")));
                // Dropdown index 1 becomes slot id 2, and filesystem option 1 is sent as HFS+.
                Assert.Contains("format: slot id: 2 prepare:HFS+", deck.Received);
                Assert.Empty(deck.DiskList(2));

                scene.Do("type " + Deck + "_inputFieldCommand help");
                // The raw command's reply appears in Texts with a "Hyperdeck: " prefix and the
                // deck's 201 status.
                Assert.True(Until(() => scene.Texts.Any(text => text?.StartsWith("Hyperdeck: 201 help:") == true)));
            });
        }

        [Fact]
        public void PlaylistSavePullsTheDeckTimelineAndPlaylistLoadPushesItBack()
        {
            DeckServer deck = Device(new DeckServer(), 9993);
            Run(deck, scene =>
            {
                // Module 0 is the Hyperdeck module, so its player is the Hyperdeck-specific type.
                MediaPlayerDataHyperdeck player = (MediaPlayerDataHyperdeck)scene.Rack.ProjectUI.ProjectData.ModulesData[0].MediaPlayer;
                scene.Do("click " + Deck + "_buttonPlaylistSave");
                Assert.Equal(new[] { "Opening.mov", "Interview A.mov", "Closing.mov" }, player.PlayList.Select(clip => clip.Media.Filename));
                // In and out are kept in seconds: 11:00:00:00 is 11 × 3600 = 39600 and 11:01:00:00
                // is 39660.
                Assert.Equal(new[] { 39600f, 39660f }, new[] { player.PlayList[1].In, player.PlayList[1].Out });

                scene.Do("click " + Deck + "_buttonRemoveTimelineClip");
                Assert.True(Until(() => deck.Timeline.Count == 2 && RowNames().Length == 2));
                scene.Do("click " + Deck + "_buttonPlaylistLoad");
                Assert.True(Until(() => RowNames().Length == 3));
                Assert.Equal(new[] { "Opening.mov", "Interview A.mov", "Closing.mov" }, deck.Timeline.Select(clip => clip.Name));
                // Loading converts the seconds back, so 39660 becomes 11:01:00:00 again.
                Assert.Equal("11:01:00:00", deck.Timeline[1].OutTimecode);

                // Onto an empty timeline (no clip selected) too; then the timeline editor draws the playlist and its position field seeks the deck.
                scene.Do("click " + Deck + "_buttonClearTimeline");
                Assert.True(Until(() => RowNames().Length == 0 && deck.Timeline.Count == 0));
                scene.Do("click " + Deck + "_buttonPlaylistLoad");
                Assert.True(Until(() => RowNames().Length == 3 && deck.Timeline.Count == 3));
                scene.Do("toggle Canvas/_toggleTimelineEditor on", "click Canvas/_canvasTimelineEditor/PlaylistEditor/Timeline/Tracks View/Viewport/Tracks/_timeline/Clip 1",
                    "type Canvas/_canvasTimelineEditor/PlaylistEditor/_inputFieldPlaylistPosition 00:00:30:00");
                // The position 00:00:30:00 arrives as 750, which is 30 seconds at the 25 frames
                // per second of the deck's 1080P25 format.
                Assert.True(Until(() => deck.Received.Contains("goto: timeline: 750")));

                // A timeline clip that the disk clip list lacks is still shown when it plays, and a playlist saved with it loads without it.
                UnityEngine.Object.FindFirstObjectByType<HyperdeckRemoteUI>().HyperdeckRemote.ClipList.RemoveAll(clip => clip.Name == "Opening.mov");
                scene.Do("click " + Deck + "_buttonPrevious");
                Assert.True(Until(() => Find(Deck + "_inputfieldClipIn", true).GetComponent<TMP_InputField>().text == "10:00:00:00"));
                scene.Do("click " + Deck + "_buttonPlaylistSave", "click " + Deck + "_buttonPlaylistLoad");
                Assert.True(Until(() => deck.Timeline.Select(clip => clip.Name).SequenceEqual(new[] { "Interview A.mov", "Closing.mov" })));
            });
        }

        [Fact]
        public void RouterRowsShowLabelsSendTheChosenCrosspointAndFollowTheRouter()
        {
            RouterServer router = Device(new RouterServer(), 9990);
            try
            {
                using TestScene scene = new TestScene().Start();
                scene.Do("click Canvas/_buttonAddModule", "click Canvas/AddModule/_buttonAddModuleVideohub", "type " + Strips + "New Videohub/_inputFieldModuleName Hub A",
                    "click Canvas/_buttonAddModule", "click Canvas/AddModule/_buttonAddModuleVideohub");
                Assert.True(Until(() => Find(Route + "_textDestination", false) != null && Text(Route + "_textDestination") == "1 - Output 1" && Text(Strips + "Hub A/VideohubRemoteUI/_textVideohubInfos").Length > 0));
                Assert.Contains("Videohub 127.0.0.1 connected", scene.Texts);
                Assert.Equal("Videohub Stand-in 12x12\n12 IN - 12 OUT", Text(Hub + "_textVideohubInfos"));
                Assert.Equal(12, Find(Hub + "_transformRoutingListView", true).transform.childCount);
                Assert.Equal("1 - Output 1", Text(Route + "_textDestination"));
                TMP_Dropdown source = Find(Route + "_dropdownSource", true).GetComponent<TMP_Dropdown>();
                // Labels are one-based while option indexes are zero-based: option 11 reads "12 -
                // Input 12".
                Assert.Equal("12 - Input 12", source.options[11].text);

                scene.Do("wait 0.1", "choose " + Strips + "Hub A/VideohubRemoteUI/_transformRoutingListView/VideohubModuleRoutingListItem(Clone)/_dropdownSource 4");
                // The choice was made in Hub A, and the router receives destination 0 with source
                // 4.
                Assert.True(router.WaitForReceived("0 4"));
                // source belongs to the other module ("New Videohub"), so its value 4 shows that
                // module following a change made from Hub A.
                Assert.True(Until(() => source.value == 4 && scene.Texts.Contains("Videohub command ok")));
                Assert.Equal(4, router.Routing[0]);

                // A module closed while connected takes its connection with it.
                scene.Do("click " + Strips + "New Videohub/_buttonClose");
                // Closing the module sends "quit" to the router before its connection goes.
                Assert.True(router.WaitForReceived("quit"));
            }
            finally
            {
                router.Stop();
            }
        }

        [Fact]
        public void RouterPresetStoresChosenOutputsIsSavedWithTheProjectAndRecallSendsIt()
        {
            RouterServer router = Device(new RouterServer(), 9990);
            try
            {
                using TestScene scene = new TestScene().Start();
                scene.Do("click Canvas/_buttonAddModule", "click Canvas/AddModule/_buttonAddModuleVideohub");
                // Routing is changed only after the initial dump ends, so the dump cannot
                // overwrite the choice.
                Assert.True(Until(() => scene.Texts.Contains("Videohub initial dump end")));
                scene.Do("wait 0.1", "choose " + Route + "_dropdownSource 6");
                // The preset stores the routing that the router sent back.
                Assert.True(Until(() => UnityEngine.Object.FindFirstObjectByType<VideohubRemoteUI>().VideohubRemote.CrossPoints[0].Source == 6));
                scene.Do("toggle " + Route + "_togglePresetStoreEnable on", "click " + Hub + "_buttonSetPreset2", "type " + Hub + "_inputFieldNamePreset2 Studio",
                    "choose " + Route + "_dropdownSource 2");
                Assert.Contains("Videohub preset 2 stored", scene.Texts);
                Assert.Equal("Studio", Text(Hub + "_buttonRecallPreset2"));
                Assert.True(Until(() => router.Routing[0] == 2));

                scene.Do("click " + Hub + "_buttonRecallPreset2");
                // On failure the message lists every line the router received.
                Assert.True(Until(() => router.Routing[0] == 6 && Find(Route + "_dropdownSource", true).GetComponent<TMP_Dropdown>().value == 6), string.Join("|", router.Received));
                Assert.Contains("VIDEO OUTPUT ROUTING: ", router.Received);

                string folder = Directory.CreateDirectory(Path.Combine(scene.Folder, "Documents", ProjectUI.DefaultFolderName)).FullName;
                // The dialog answer is queued before the save click so the save dialog takes that
                // folder.
                UnityEngine.Engine.DialogAnswers.Enqueue(new[] { folder });
                scene.Do("click Canvas/Project/_buttonSaveProject");
                string project = File.ReadAllText(Path.Combine(folder, "New Project.vvb"));
                // The saved project keeps the preset by name, with destination 0 and source 6.
                Assert.Matches(@"<Name>Studio</Name>\s*<CrossPoints>\s*<CrossPoint>\s*<Destination>0</Destination>\s*<Source>6</Source>\s*</CrossPoint>\s*</CrossPoints>", project);
            }
            finally
            {
                router.Stop();
            }
        }
    }
}
