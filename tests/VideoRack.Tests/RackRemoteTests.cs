/*
 * Runs the rack's remote server and its remote module end to end inside a TestScene, checking them
 * against OS TCP listener state and against a separately started VideoRackRemoteServer that stands
 * for another rack. Rack builds a scene whose settings carry the server port and, when given
 * clips, a media player holding them. Remote then addresses whichever module was added last.
 * Commands flow from a VideoRackRemoteClient or raw TCP text into the rack's server, then to its
 * modules and onward through the remote module to the other server, whose events the tests collect
 * as strings.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Player;
using SocketUtilities;
using TMPro;
using UnityEngine;
using Xunit;
using static VideoRack.Tests.TestScene;
using Args = VideoRackRemoteServerUI.RemoteEventArgs;
using Status = VideoRack.ModuleData.StatusStates;

namespace VideoRack.Tests
{
    public class RackRemoteTests
    {
        /// <summary>
        /// Strip paths end in "/" so that a control name can be appended directly; Library points
        /// into the strip of the player named "New Mediaplayer".
        /// </summary>
        private const string Strips = "Canvas/_canvasModuleViewList/Strips View/Viewport/Strips/";
        private const string Rows = "Canvas/Project/ModuleList/Modules View/Viewport/Modules/";
        private const string Library = Strips + "New Mediaplayer/MediaLibraryUI/";

        /// <summary>
        /// Asks the OS for its active TCP listeners and matches the exact address and port pair, so
        /// a listener on the same port but on another card does not count; the address must be a
        /// parseable IP literal.
        /// </summary>
        private static bool Listening(string address, int port)
        {
            return IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Contains(new IPEndPoint(IPAddress.Parse(address), port));
        }

        /// <summary>
        /// A rack whose server listens on that port, with a player whose library holds the clips.
        /// </summary>
        private static TestScene Rack(int port, params string[] clips)
        {
            TestScene scene = new TestScene().Start();
            // The port is typed into the settings field; the server start it causes is what the
            // first test asserts.
            scene.Do("click Canvas/Button VideoRack Settings", "type Canvas/VideoRackSettings/_inputFieldRemotePort " + port);
            if (clips.Length > 0)
            {
                foreach (string clip in clips)
                {
                    PlaylistTests.Clip(scene, clip, 3);
                }
                // Queued before the clicks, so the folder dialog opened by the browse button gets
                // scene.Folder, where the clips were just created.
                Engine.DialogAnswers.Enqueue(new[] { scene.Folder });
                scene.Do("click Canvas/_buttonAddModule", "click Canvas/AddModule/_buttonAddModuleMediaPlayerRenderHeads",
                    "click " + Library + "_buttonBrowse", "click " + Library + "_buttonAddAllToMediaPlayer");
            }
            return scene;
        }

        /// <summary>
        /// The rack remote module added last.
        /// </summary>
        private static string Remote(TestScene scene)
        {
            // Built from the last entry in ModulesData, so it is only right while the remote
            // module is the newest one; the tests call it straight after adding that module.
            return Strips + scene.Rack.ProjectUI.ProjectData.ModulesData.Last().Name + "/VideoRackRemoteUI/";
        }

        [Fact]
        public void ServerListensOnTheCardAndPortOfTheSettingsAndMovesWithThem()
        {
            int port = SocketTests.FreePort();
            using TestScene scene = Rack(port);
            Assert.Contains("Server started on port " + port, scene.Texts);
            // Only the latest remote-server status line counts, so an earlier disconnected message
            // cannot make this pass.
            Assert.EndsWith(" Remote Server Connected", scene.Texts.Last(text => text.Contains(" Remote Server ")));
            string address = HostInfos.GetIpV4CardAddresse(0);
            Assert.True(Listening(address, port));

            // With a single adapter the last index is 0 again; that is why the next assertion
            // compares listening on the old address with whether the two addresses are equal.
            int card = HostInfos.AdaptaterList.Count - 1;
            string cardAddress = HostInfos.GetIpV4CardAddresse(card);
            scene.Do("choose Canvas/VideoRackSettings/_dropdownNetworkCardIndex " + card);
            Assert.True(Listening(cardAddress, port));
            Assert.Equal(address == cardAddress, Listening(address, port));

            int modulePort = SocketTests.FreePort();
            // Starting from a module moves the server to the new port on the chosen card, and the
            // old port is released.
            scene.Rack.VideoRackRemoteServerUI.StartRemoteServerFromModule(modulePort);
            Assert.Equal((true, false), (Listening(cardAddress, modulePort), Listening(cardAddress, port)));
        }

        [Fact]
        public void RackRemoteModuleSendsEachButtonToTheServerItTargets()
        {
            int port = SocketTests.FreePort();
            using TestScene scene = Rack(port, "a");
            List<Args> received = new List<Args>();
            // Subscribed before the remote module is added, so no command can arrive unseen.
            scene.Rack.VideoRackRemoteServerUI.RemoteCommandRecieved += (o, args) => received.Add(args);
            scene.Do("click Canvas/_buttonAddModule", "click Canvas/AddModule/_buttonAddModuleVideoRack");

            scene.Do("toggle " + Remote(scene) + "_toggleLocal on", "type " + Remote(scene) + "_inputFieldNamePreset3 Wide");
            Assert.True(Engine.RunUntil(() => Text(Remote(scene) + "_textRemoteInfo") == "<color=green>Connected to " + HostInfos.GetIpV4CardAddresse(0) + " " + port + "</color>", 3f));
            Assert.Equal("Wide", Text(Remote(scene) + "_buttonRecallPreset3/Text"));
            string[] buttons = { "Play", "Pause", "Rewind", "Stop", "Previous", "Next", "Record", "StopRecord", "RecallPreset3", "SendEditList" };
            foreach (string button in buttons)
            {
                scene.Do("click " + Remote(scene) + "_button" + button);
                // Each click must raise the count to exactly its index plus one, so every button
                // yields one command, in button order.
                Assert.True(Engine.RunUntil(() => received.Count == System.Array.IndexOf(buttons, button) + 1, 3f), button);
            }
            // With Local on, what comes back through this rack's server is not passed on to it again.
            Engine.Run(0.5f);
            Assert.Equal(buttons.Length, received.Count);

            // The first eight button names equal their TransportCommand names; RecallPreset3 and
            // SendEditList are checked separately below.
            Assert.Equal(buttons.Take(8), received.Take(8).Select(args => args.TransportCommand.ToString()));
            Assert.Equal("Send Start Record " + received[6].TimecodePreset, scene.Texts.Last(text => text.StartsWith("Send Start Record")));
            // Preset buttons are one-based and indexes are zero-based: RecallPreset3 arrives as
            // Index 2.
            Assert.Equal((Args.RemoteCommandTypes.RecallPreset, 2), (received[8].RemoteCommandType, received[8].Index));
            ClipData sent = scene.Rack.ProjectUI.ProjectData.ModulesData[0].MediaPlayer.PlayList[0];
            ClipData got = received[9].EditList.Single();
            // MediaLibraryIndex 0 is expected because clip "a" is the only entry of the sender's
            // library.
            Assert.Equal((sent.Id, sent.Name, sent.In, sent.Out, sent.EndMode, sent.NextClipIndex, sent.Volume, 0), (got.Id, got.Name, got.In, got.Out, got.EndMode, got.NextClipIndex, got.Volume, got.Media.MediaLibraryIndex));

            // A new port reaches the client: nothing listens there.
            scene.Do("toggle " + Remote(scene) + "_toggleLocal off", "type " + Remote(scene) + "_inputFieldPort " + SocketTests.FreePort());
            Assert.True(Engine.RunUntil(() => Text(Remote(scene) + "_textRemoteInfo") == "<color=red>Not connected</color>", 3f));
        }

        [Fact]
        public void MasterCommandsReachEachModuleAsItsRowAllows()
        {
            // Two ports are taken before either is used: one for this rack and one for the
            // VideoRackRemoteServer that stands for another rack.
            int port = SocketTests.FreePort();
            int otherPort = SocketTests.FreePort();
            using TestScene scene = Rack(port, "a", "b");
            VideoRackRemoteServer otherRack = new VideoRackRemoteServer();
            // A ConcurrentQueue is used so the handler can enqueue from whatever thread the server
            // raises its event on. The key is type, command, preset and index joined by spaces; an
            // empty preset leaves a double space, as in "TransportCommand Play  0".
            ConcurrentQueue<string> passedOn = new ConcurrentQueue<string>();
            otherRack.VideoRackRemoteServerEvent += (o, args) => passedOn.Enqueue(args.VideoRackRemoteServerEventType + " " + args.TransportCommand + " " + args.TimecodePreset + " " + args.Index);
            otherRack.StartServer(-1, otherPort);
            // Module order from here on: 0 media player, 1 BMD recorder, 2 rack remote, 3
            // Hyperdeck; the remote module's port is pointed at otherPort so forwarded commands
            // reach otherRack.
            scene.Do("click Canvas/_buttonAddModule", "click Canvas/AddModule/_buttonAddModuleBmd", "choose " + Strips + "New BMD/RecorderUI/_dropdownTimecodeSource 2",
                "click Canvas/_buttonAddModule", "click Canvas/AddModule/_buttonAddModuleVideoRack");
            scene.Do("type " + Remote(scene) + "_inputFieldPort " + otherPort, "click Canvas/_buttonAddModule", "click Canvas/AddModule/_buttonAddModuleHyperdeck",
                "type " + Strips + "New Hyperdeck/HyperdeckRemoteUI/_inputFieldAddress 127.0.0.1");
            List<ModuleData> modules = scene.Rack.ProjectUI.ProjectData.ModulesData;
            VideoRackRemoteClient client = new VideoRackRemoteClient("127.0.0.1", port);
            client.Connect();
            Assert.True(Engine.RunUntil(() => client.ConnectionState == VideoRackRemoteClient.ConnectionStates.Connected, 3f));

            void Await(string passed, System.Func<bool> done)
            {
                // Both conditions are needed: the command reached the other rack and the local
                // module reacted; the failure message carries the recorder status.
                Assert.True(Engine.RunUntil(() => passedOn.Contains(passed) && done(), 5f), passed + " " + modules[1].Status);
            }
            client.Play();
            Await("TransportCommand Play  0", () => modules[0].Status == Status.Playing);
            scene.Do("key F4");
            Await("TransportCommand Stop  0", () => modules[0].Status == Status.Stopped);
            // The recorder must report ready before a record is sent, or the take is not started.
            Assert.True(Engine.RunUntil(() => Text(Strips + "New BMD/RecorderUI/_textRecordStatus").StartsWith("Ready to record 1920"), 5f));
            client.Record("10:11:12:13");
            Await("TransportCommand Record 10:11:12:13 0", () => modules[1].Status == Status.Recording);
            // The timecode colons become dashes in the file name, so 10:11:12:13 gives "... -
            // 10-11-12-13.*".
            Assert.Single(Directory.GetFiles(scene.Folder, "New BMD - 000 - * - 10-11-12-13.*", SearchOption.AllDirectories));
            scene.Do("key F9");
            Await("TransportCommand StopRecord  0", () => modules[1].Status != Status.Recording);
            // Bare records (the line, then F8) in Preset mode take the recorder's own preset, as its Record button does.
            client.Record(null);
            Await("TransportCommand Record  0", () => modules[1].Status == Status.Recording);
            scene.Do("key F9", "key F8");
            // Three takes now carry 10-11-12-13: the first Record and the two bare ones, so the
            // bare records reused that timecode; "00?" covers numbers 000 to 009.
            Assert.True(Engine.RunUntil(() => Directory.GetFiles(scene.Folder, "New BMD - 00? - * - 10-11-12-13.*", SearchOption.AllDirectories).Length == 3, 5f));
            scene.Do("key F9");
            client.RecallPreset(1);
            Await("RecallPreset Play  1", () => true);

            scene.Do("toggle " + Rows + "New Mediaplayer/_toggleMasterPlaybackEnable off");
            // Cleared so the next Await can only match the Play sent below, not the earlier one.
            passedOn.Clear();
            client.Play();
            Await("TransportCommand Play  0", () => true);
            Engine.Run(0.3f);
            // The Play is still forwarded, but with master playback disabled on its row the player
            // stays stopped.
            Assert.Equal(Status.Stopped, modules[0].Status);

            // The clip taken from a file (index -1) has no media in the receiving library nor on the disk recorder.
            client.SendEditList(new List<ClipData> { new ClipData { Name = "second", Media = new MediaData { MediaLibraryIndex = 1 } }, new ClipData { Media = new MediaData() } });
            Assert.True(Engine.RunUntil(() => modules[0].MediaPlayer.PlayList.Count == 1, 3f));
            // Library index 1 resolves to the second added clip, "b.mp4"; the clip with a default
            // MediaData is dropped, leaving one entry.
            Assert.Equal(("second", "b.mp4"), (modules[0].MediaPlayer.PlayList[0].Name, modules[0].MediaPlayer.PlayList[0].Media.Filename));
            using (TcpClient raw = new TcpClient("127.0.0.1", port))
            {
                // The server also takes plain newline-ended text lines, not only client calls.
                raw.GetStream().Write(System.Text.Encoding.UTF8.GetBytes("clear playlist\n"));
                Assert.True(Engine.RunUntil(() => modules[0].MediaPlayer.PlayList.Count == 0, 3f));
            }
            otherRack.StopServer();
            // No command stopped in a module: the server forwards nothing more after that.
            Assert.DoesNotContain("OnRemoteCommandRecieved", scene.Log.ToString());
        }
    }
}
