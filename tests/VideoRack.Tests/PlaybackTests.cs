/*
 * Plays playlists on the AVPro and VLC media player modules and checks the transport, clip end
 * modes, cue mode, the clip editor, and the picture and codec settings. Most tests run once per
 * player type through Theory data. They build the module with PlaylistTests.AddPlayer from
 * generated clips and read results from ModuleData.Status, the MediaPlayerData playlist and the
 * timecode texts. Players open media asynchronously, so steps wait with Engine.RunUntil or
 * AwaitPlayers before asserting. Times are compared as hh:mm:ss:ff strings at 25 frames per
 * second.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Player;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using XmlUtilities;
using Xunit;
using static VideoRack.Tests.TestScene;
using Status = VideoRack.ModuleData.StatusStates;

namespace VideoRack.Tests
{
    public class PlaybackTests
    {

        /// <summary>
        /// Reads the on state of the toggle at the given path.
        /// </summary>
        private static bool IsOn(string path)
        {
            return RackConsole.Find(path, true).GetComponent<Toggle>().isOn;
        }

        /// <summary>
        /// Waits until every AVPro or VLC player of the panel has opened its media: the module cues
        /// each one as it gets ready.
        /// </summary>
        internal static void AwaitPlayers(string player)
        {
            // TrimEnd lets a player path ending in a slash find the panel itself.
            GameObject panel = RackConsole.Find(player.TrimEnd('/'), true);
            // A player is ready when each AVPro player reports a duration above zero and each VLC
            // player is seekable; waits up to 10 s.
            Assert.True(Engine.RunUntil(() => panel.GetComponentsInChildren<RenderHeads.Media.AVProVideo.MediaPlayer>().All(side => side.Info.GetDuration() > 0)
                && panel.GetComponentsInChildren<VideoUtilities.Vlc>().All(side => side.Player.IsSeekable), 10f));
        }

        [Theory]
        [InlineData("MediaPlayerRenderHeads")]
        [InlineData("MediaPlayerVlc")]
        public void TransportDrivesThePlayerAndTheTextsFollowItsClock(string type)
        {
            using TestScene scene = new TestScene().Start();
            // Clip a's In is 10 s in media time, 0 s in the file: fast forward and backward act on it.
            // Clip b is 320x240: the output takes its size when b comes on air.
            MediaPlayerData data = PlaylistTests.AddPlayer(scene, type, PlaylistTests.Clip(scene, "a", 3, "00:00:10:00"), PlaylistTests.Clip(scene, "b", 1, size: "320x240"));
            ModuleData module = scene.Rack.ProjectUI.ProjectData.ModulesData[0];
            string player = PlaylistTests.Strip + type + "/";

            scene.Do("toggle " + player + "_togglePlay on");
            // An ordinal comparison works here because both sides are fixed-width timecodes.
            Assert.True(Engine.RunUntil(() => string.CompareOrdinal(Text(player + "_textClipPosition"), "00:00:00:15") > 0 && Text(player + "_textClipInfo") != "---", 10f));
            // The AVPro module plays again half a second after its side players are cued.
            AwaitPlayers(player);
            Engine.Run(0.6f);
            Assert.Equal((Status.Playing, true, false), (module.Status, IsOn(player + "_togglePlay"), IsOn(player + "_togglePause")));
            Assert.StartsWith("a.mp4 - 160x120 25p", Text(player + "_textClipInfo"));
            Assert.Equal(Text(player + "_textPlaylistPosition"), module.Timecode);
            // Fast forward puts the module in Seeking.
            scene.Do("toggle " + player + "_toggleFastForward on");
            Assert.Equal(Status.Seeking, module.Status);
            // Pause during a seek does not stick: the pause toggle goes back off and the status
            // stays Seeking.
            scene.Do("toggle " + player + "_togglePause on", "toggle " + player + "_toggleFastBackward on");
            Assert.Equal((Status.Seeking, false), (module.Status, IsOn(player + "_togglePause")));
            // A second press rewinds faster; it doesn't play forward.
            string position = Text(player + "_textClipPosition");
            scene.Do("toggle " + player + "_toggleFastBackward off", "toggle " + player + "_toggleFastBackward on", "wait 0.3");
            Assert.True(string.CompareOrdinal(Text(player + "_textClipPosition"), position) < 0, position + " " + Text(player + "_textClipPosition"));

            // Sliding to 0.5 of clip a's 3 s lands at 1.5 s, shown as 00:00:01:12; the 4 s
            // playlist minus 1.5 s leaves 2.5 s, shown as 00:00:02:12.
            scene.Do("toggle " + player + "_togglePause on", "slide " + player + "_scrollbarClipPosition 0.5");
            Engine.Run(0.2f);
            Assert.Equal(("00:00:01:12", "00:00:02:12"), (Text(player + "_textClipPosition"), Text(player + "_textPlaylistRemain")));
            scene.Do("click " + player + "_buttonRewind");
            // Rewind goes to the start and leaves the module paused.
            Assert.Equal(("00:00:00:00", false, true), (Text(player + "_textClipPosition"), IsOn(player + "_togglePlay"), IsOn(player + "_togglePause")));

            scene.Do("click " + player + "_buttonNext");
            Assert.Same(data.PlayList[1], data.ClipPlaying);
            // Waits for the output texture to take clip b's 320 x 240 size.
            Assert.True(Engine.RunUntil(() => (module.ModuleUI.Texture.width, module.ModuleUI.Texture.height) == (320, 240), 2f));
            scene.Do("click " + player + "_buttonPrevious");
            Assert.Same(data.PlayList[0], data.ClipPlaying);
            // 0.9 of the 4 s playlist is 3.6 s, inside b, which starts at 3 s.
            scene.Do("slide " + player + "_scrollbarPlaylistPosition 0.9");
            Assert.Same(data.PlayList[1], data.ClipPlaying);

            // Every player cued, so no cue left over from these loads comes after Stop.
            AwaitPlayers(player);
            Engine.Run(0.6f);
            scene.Do("toggle " + player + "_toggleStop on");
            // Stop resets both the shown playlist position and the module timecode to dashes.
            Assert.Equal((Status.Stopped, "--:--:--:--", "--:--:--:--"), (module.Status, Text(player + "_textPlaylistPosition"), module.Timecode));
            // A seek into a clip not loaded lands once it is, paused; moving that clip first moves
            // the playlist position with it.
            scene.Do("slide " + player + "_scrollbarPlaylistPosition 0.9");
            // The same 0.9 lands 0.6 s into b: playlist position 00:00:03:15, clip position
            // 00:00:00:15.
            Assert.True(Engine.RunUntil(() => Text(player + "_textPlaylistPosition") == "00:00:03:15", 10f));
            Engine.Run(0.6f);
            Assert.Equal((Status.Paused, "00:00:00:15"), (module.Status, Text(player + "_textClipPosition")));
            scene.Do("click " + player + "_buttonMoveUp");
            // With b moved to the top, the same point in b is 00:00:00:15 in the playlist.
            Assert.True(Engine.RunUntil(() => Text(player + "_textPlaylistPosition") == "00:00:00:15", 2f));
            // A double click on the first row, which is b after the move, plays it; every click
            // handler on the row gets the event.
            foreach (IPointerClickHandler handler in PlaylistTests.Rows(type)[0].GetComponents<IPointerClickHandler>())
            {
                handler.OnPointerClick(new PointerEventData { clickCount = 2 });
            }
            Assert.Equal((Status.Playing, "b"), (module.Status, data.ClipPlaying.Name));
            // Stopped just after Next, it doesn't play again by itself.
            scene.Do("click " + player + "_buttonNext", "toggle " + player + "_toggleStop on");
            Engine.Run(0.6f);
            Assert.Equal(Status.Stopped, module.Status);
            // A list cleared while it plays stops the module first.
            scene.Do("toggle " + player + "_togglePlay on", "click " + player + "_buttonNew", "wait 1.5");
            Assert.Equal(Status.Stopped, module.Status);
            Assert.DoesNotContain("Exception", scene.Log.ToString());
        }

        [Theory]
        [InlineData("MediaPlayerRenderHeads")]
        [InlineData("MediaPlayerVlc")]
        public void ClipsPlayFromInToOutAndTheirEndModesPickWhatFollows(string type)
        {
            using TestScene scene = new TestScene().Start();
            // Four clips of 3 s each.
            MediaPlayerData data = PlaylistTests.AddPlayer(scene, type, new[] { "a", "b", "c", "d" }.Select(name => PlaylistTests.Clip(scene, name, 3)).ToArray());
            ModuleData module = scene.Rack.ProjectUI.ProjectData.ModulesData[0];
            string player = PlaylistTests.Strip + type + "/";
            // Each clip is trimmed to 1.5 s to 2 s, so it lasts 0.5 s.
            foreach (ClipData clip in data.PlayList)
            {
                (clip.In, clip.Out) = (1.5f, 2f);
            }
            (data.PlayList[1].EndMode, data.PlayList[1].NextClipIndex, data.PlayList[2].EndMode) = (ClipData.EndModes.Goto, 2, ClipData.EndModes.Last);
            List<string> played = new List<string>();
            // Records each clip change by name, and other event types as null, so the order of
            // clips on air can be checked.
            data.MediaPlayerDataEvent += (o, e) => played.Add(e.MediaPlayerDataEventType == MediaPlayerData.MediaPlayerDataEventType.ClipPlayingChanged ? data.ClipPlaying?.Name : null);
            scene.Do("click " + player + "_buttonSetAllClipsEndChain", "toggle " + player + "_togglePlaylistLoop on", "toggle " + player + "_togglePlay on");
            // Four clips of 0.5 s each make a 2 s playlist.
            Assert.Equal(2f, data.PlaylistDuration);

            Assert.True(Engine.RunUntil(() => played.Contains("d"), 10f));
            // d is the fourth clip, so it starts at 3 x 0.5 = 1.5 s in the playlist.
            Assert.Equal(1.5f, data.clipPlayingStartPositionInPlaylist, 3);
            Assert.True(Engine.RunUntil(() => played.Contains("a"), 10f));
            // Once a comes back after the playlist loop, the First end mode replays a from the
            // top.
            data.PlayList[0].EndMode = ClipData.EndModes.First;
            Assert.True(Engine.RunUntil(() => played.Count(name => name == "a") == 3, 10f));
            // After d, the playlist loop brings back a, then First brings a once more.
            Assert.Equal(new[] { "a", "b", "c", "d", "a", "a" }, played.Where(name => name != null));

            data.PlayList[0].EndMode = ClipData.EndModes.Loop;
            // Loop on a replays the same clip without a new clip event; the position stays below
            // frame 13, because a 0.5 s clip is 12.5 frames.
            Engine.Run(1.2f);
            Assert.Equal((6, Status.Playing), (played.Count(name => name != null), module.Status));
            Assert.True(string.CompareOrdinal(Text(player + "_textClipPosition"), "00:00:00:13") < 0);
            data.PlayList[0].EndMode = ClipData.EndModes.Hold;
            // Hold ends the clip paused rather than moving on.
            Assert.True(Engine.RunUntil(() => module.Status == Status.Paused, 3f));
            data.PlayList[0].EndMode = ClipData.EndModes.Stop;
            scene.Do("click " + player + "_buttonRewind", "toggle " + player + "_togglePlay on");
            // Stop ends playback and clears ClipPlaying.
            Assert.True(Engine.RunUntil(() => module.Status == Status.Stopped, 3f));
            Assert.Null(data.ClipPlaying);

            // A file gone since it was listed fails as the previous clip is preloaded: that clip
            // is flagged, not the one on air.
            File.Delete(Path.Combine(scene.Folder, "d.mp4"));
            scene.Do("toggle " + player + "_togglePlay on");
            // a is not flagged, while d, the deleted file, is flagged.
            Assert.Equal((false, true), (data.PlayList[0].MediaError, data.PlayList[3].MediaError));
            // Play after the selected clip was removed on the timeline loads nothing and doesn't throw.
            string timeline = "Canvas/_canvasTimelineEditor/PlaylistEditor/Timeline/";
            scene.Do("toggle " + player + "_toggleStop on", "toggle Canvas/_toggleTimelineEditor on", "click " + timeline + "Tracks View/Viewport/Tracks/_timeline/Clip 0",
                "click " + timeline + "_buttonRemoveClip", "toggle Canvas/_toggleListView on", "toggle " + player + "_togglePlay on");
            // Removing clip 0 on the timeline leaves three clips, and Play logs no out-of-range
            // error.
            Assert.Equal(3, data.PlayList.Count);
            Assert.DoesNotContain("out of range", scene.Log.ToString());
        }

        [Theory]
        [InlineData("MediaPlayerRenderHeads")]
        [InlineData("MediaPlayerVlc")]
        public void CueModeWaitsPausedOnInAndAutoCueNextLoadsTheNextClipAfterAHold(string type)
        {
            using TestScene scene = new TestScene().Start();
            MediaPlayerData data = PlaylistTests.AddPlayer(scene, type, PlaylistTests.Clip(scene, "a", 1), PlaylistTests.Clip(scene, "b", 1));
            ModuleData module = scene.Rack.ProjectUI.ProjectData.ModulesData[0];
            string player = PlaylistTests.Strip + type + "/";
            // a holds at its end, so auto cue next can take over after it.
            data.PlayList[0].EndMode = ClipData.EndModes.Hold;
            scene.Do("toggle " + player + "_toggleCueMode on", "click " + player + "_buttonSettings", "toggle " + player + "Settings/_togglePlaylistAutoCueNext on",
                "type " + player + "Settings/_inputFieldAutoCueNextDelay 0", "toggle " + player + "_togglePlay on");
            // The delay field typed as 0 is stored as 0.
            Assert.Equal((true, true, 0), (data.CueMode, data.PlaylistAutoCueNext, data.PlaylistAutoCueNextDelay));

            // In cue mode, Play loads the clip and waits on its first frame.
            Assert.True(Engine.RunUntil(() => data.ClipCued && Text(player + "_textClipPosition") == "00:00:00:00", 10f));
            AwaitPlayers(player);
            Engine.Run(0.3f);
            // The blink on the play toggle shows a cued clip that is waiting.
            ImageBlinking blink = RackConsole.Find(player + "_togglePlay/Blink", true).GetComponent<ImageBlinking>();
            Assert.Equal((Status.Paused, "00:00:00:00", true, true), (module.Status, Text(player + "_textClipPosition"), blink.Enable, IsOn(player + "_togglePlay")));

            // Toggling play off and on starts the cued clip and stops the blink.
            scene.Do("toggle " + player + "_togglePlay off", "toggle " + player + "_togglePlay on");
            Assert.Equal((Status.Playing, false), (module.Status, blink.Enable));
            // After a holds, b is loaded and cued.
            Assert.True(Engine.RunUntil(() => data.ClipPlaying.Name == "b" && data.ClipCued, 10f));
            Engine.Run(0.8f);
            // b waits paused at its first frame, with the blink back on.
            Assert.Equal((Status.Paused, "00:00:00:00", true), (module.Status, Text(player + "_textClipPosition"), blink.Enable));
        }

        [Fact]
        public void ClipEditorSetsInOutAndVolumeOnApplyAndLeavesTheClipOnCancel()
        {
            using TestScene scene = new TestScene().Start();
            // Clip a lasts 2 s, with In at 01:00:00:00 media time, which is 3600 s.
            MediaPlayerData data = PlaylistTests.AddPlayer(scene, "MediaPlayerVlc", PlaylistTests.Clip(scene, "a", 2, "01:00:00:00"), PlaylistTests.Clip(scene, "b", 1));
            string editor = PlaylistTests.Strip + "MediaPlayerVlc/ClipEditor/";
            string row = PlaylistTests.Strip + "MediaPlayerVlc/PlayList View/Viewport/PlayList/MediaPlayerModulePlaylistItem(Clone)/";
            // Field reads an editor input's text; Position waits up to 5 s for the editor's
            // position text to reach a timecode.
            string Field(string name) => RackConsole.Find(editor + name, true).GetComponent<TMP_InputField>().text;
            void Position(string timecode) => Assert.True(Engine.RunUntil(() => Text(editor + "_textPosition") == timecode, 5f), Text(editor + "_textPosition"));

            scene.Do("click " + row + "_buttonClipSettings");
            Assert.True(Engine.RunUntil(() => Text(editor + "_textMediaDuration") != string.Empty, 5f));
            Position("01:00:00:00");
            // Out and the media duration are In plus the 2 s file.
            Assert.Equal(("01:00:00:00", "01:00:02:00", "01:00:02:00"), (Field("_inputFieldTimecodeIn"), Field("_inputFieldTimecodeOut"), Text(editor + "_textMediaDuration")));
            // Two frames forward and one back leave frame 01.
            scene.Do("click " + editor + "_buttonNextFrame", "click " + editor + "_buttonNextFrame", "click " + editor + "_buttonPreviousFrame");
            Position("01:00:00:01");
            // In is set at frame 01; then 0.5 of the 2 s slider moves to 01:00:01:00.
            scene.Do("click " + editor + "_buttonSetIn", "slide " + editor + "_scrollbarPosition 0.5");
            Position("01:00:01:00");
            scene.Do("click " + editor + "_buttonSetTimecodeOut", "click " + editor + "_buttonGotoIn");
            Position("01:00:00:01");
            // Clip duration is Out minus In: one second less one frame, 24 frames.
            Assert.Equal(("01:00:00:01", "01:00:01:00", "00:00:00:24"), (Field("_inputFieldTimecodeIn"), Field("_inputFieldTimecodeOut"), Text(editor + "_textClipDuration")));

            // Frame 99 is out of range, so the field keeps the last valid In.
            scene.Do("type " + editor + "_inputFieldTimecodeIn 1:00:00:99");
            Assert.Equal("01:00:00:01", Field("_inputFieldTimecodeIn"));
            // Clear In returns In to the media start, 01:00:00:00.
            scene.Do("click " + editor + "_buttonClearIn", "type " + editor + "_inputFieldTimecodeOut 01:00:01:12", "click " + editor + "_buttonGotoOut");
            Position("01:00:01:12");
            scene.Do("slide " + editor + "_sliderClipVolume 0.5", "click " + editor + "_buttonApply");
            // Apply stores seconds: In 3600, Out 3601.48 from 12 frames of 0.04 s each, and volume
            // 0.5.
            Assert.Equal((3600f, 3601.48f, 0.5f), (data.PlayList[0].In, data.PlayList[0].Out, data.PlayList[0].Volume));
            // The row shows Out minus In, 1.48 s, as 00:00:01:12.
            Assert.Equal("00:00:01:12", Text(row + "_textDuration"));
            // Apply closes the editor.
            Assert.Null(RackConsole.Find(editor.TrimEnd('/'), false));

            // Cancel discards the cleared Out and the newly typed In.
            scene.Do("click " + row + "_buttonClipSettings", "click " + editor + "_buttonClearOut", "type " + editor + "_inputFieldTimecodeIn 01:00:00:10", "click " + editor + "_buttonCancel");
            Assert.Equal((3600f, 3601.48f), (data.PlayList[0].In, data.PlayList[0].Out));
            // Each close lets its player go.
            Assert.Empty(RackConsole.Find(PlaylistTests.Strip + "MediaPlayerVlc", true).GetComponent<MediaPlayerUI>().ClipEditor.GetComponentsInChildren<RenderHeads.Media.AVProVideo.MediaPlayer>(true));
        }

        [Fact]
        public void RackCodecHardwareDecodingAndVideoDelayReachTheAvProPlayersAndTheSavedProject()
        {
            using TestScene scene = new TestScene().Start();
            // Turning Media Foundation off in the rack settings makes the AVPro players use
            // DirectShow.
            scene.Do("click Canvas/Button VideoRack Settings", "toggle Canvas/VideoRackSettings/_toggleCodecMediaFundation off");
            PlaylistTests.AddPlayer(scene, "MediaPlayerRenderHeads", PlaylistTests.Clip(scene, "a", 1));
            string player = PlaylistTests.Strip + "MediaPlayerRenderHeads/";
            // All three players of the module, AVPROMediaPlayer 0 to 2, take that API.
            Assert.All(Enumerable.Range(0, 3), i => Assert.Equal(RenderHeads.Media.AVProVideo.Windows.VideoApi.DirectShow,
                RackConsole.Find(player + "AVPROMediaPlayer " + i, true).GetComponent<RenderHeads.Media.AVProVideo.MediaPlayer>().PlatformOptionsWindows.videoApi));

            scene.Do("toggle " + player + "_toggleHardwareAcceleration off", "slide " + player + "_delaySlider 3", "toggle " + player + "_togglePlay on");
            Assert.Equal("3", Text(player + "_delayValue"));
            ModuleUI module = scene.Rack.ProjectUI.ProjectData.ModulesData[0].ModuleUI;
            // A nonzero delay puts a separate delayed texture between the player and the module
            // output.
            Assert.True(Engine.RunUntil(() => module.Texture is RenderTexture output && output.BlitSource is RenderTexture delayed && delayed != output, 5f));

            string folder = Directory.CreateDirectory(Path.Combine(scene.Folder, "projects")).FullName;
            Engine.DialogAnswers.Enqueue(new[] { folder });
            scene.Do("click Canvas/Project/_buttonSaveProject");
            // The project file is the default name plus the project extension.
            ModuleData saved = XmlFileOperation.Deserialize<ProjectData>(Path.Combine(folder, "New Project" + ProjectUI.ProjectFileExtension)).ModulesData[0];
            Assert.Equal((false, 3), (((MediaPlayerDataRenderHeads)saved.MediaPlayer).HardwareAcceleration, saved.VideoDelay));
            // The codec choice goes to the rack settings file, not to the project.
            Assert.False(XmlFileOperation.Deserialize<VideoRackData>(scene.SettingsFile).MediaFundation);
        }

        [Fact]
        public void VlcPictureSettingsReachTheThreePlayersAndComeBackWithTheProjectWhichAutoStarts()
        {
            using TestScene scene = new TestScene().Start();
            PlaylistTests.AddPlayer(scene, "MediaPlayerVlc", PlaylistTests.Clip(scene, "a", 2));
            string player = PlaylistTests.Strip + "MediaPlayerVlc/";
            // Players gets the LibVLC player of each of the three Vlc components; Adjust reads
            // contrast, brightness, hue, saturation and gamma, in that order.
            LibVLCSharp.MediaPlayer[] Players() => Enumerable.Range(0, 3).Select(i => RackConsole.Find(player + "Vlc " + i, true).GetComponent<VideoUtilities.Vlc>().Player).ToArray();
            float[] Adjust(LibVLCSharp.MediaPlayer vlc) => new[] { LibVLCSharp.VideoAdjustOption.Contrast, LibVLCSharp.VideoAdjustOption.Brightness, LibVLCSharp.VideoAdjustOption.Hue,
                LibVLCSharp.VideoAdjustOption.Saturation, LibVLCSharp.VideoAdjustOption.Gamma }.Select(vlc.AdjustFloat).ToArray();

            // Reset after the contrast and hue changes brings contrast back to 1 and hue to 0
            // before brightness and gamma are set.
            scene.Do("slide " + player + "_sliderContrast 1.5", "slide " + player + "_sliderHue 90", "click " + player + "_buttonReset", "slide " + player + "_sliderBrightness 0.5",
                "slide " + player + "_sliderGamma 2", "toggle " + player + "_toggleHardwareAcceleration off");
            Assert.All(Players(), vlc => Assert.Equal(new[] { 1f, 0.5f, 0f, 1.5f, 2f }, Adjust(vlc)));
            // The contrast slider shows the reset value too.
            Assert.Equal(1f, RackConsole.Find(player + "_sliderContrast", true).GetComponent<Slider>().value);

            string folder = Directory.CreateDirectory(Path.Combine(scene.Folder, "projects")).FullName;
            Engine.DialogAnswers.Enqueue(new[] { folder });
            // Auto start makes the loaded project begin playing without a Play press.
            scene.Do("click " + player + "_buttonSettings", "toggle " + player + "Settings/_togglePlaylistAutoStartEnable on", "click Canvas/Project/_buttonSaveProject");
            Engine.DialogAnswers.Enqueue(new[] { Path.Combine(folder, "New Project" + ProjectUI.ProjectFileExtension) });
            scene.Do("click Canvas/Project/_buttonLoadProject");
            // Waits for the reloaded module to reach Playing.
            Assert.True(Engine.RunUntil(() => scene.Rack.ProjectUI.ProjectData.ModulesData.FirstOrDefault()?.Status == Status.Playing, 10f));
            MediaPlayerDataVlc loaded = (MediaPlayerDataVlc)scene.Rack.ProjectUI.ProjectData.ModulesData[0].MediaPlayer;
            Assert.Equal((0.5f, 2f, false), (loaded.Brightness, loaded.Gamma, loaded.HardwareAcceleration));
            // The loaded settings reach all three players again, with hardware decoding off.
            Assert.All(Players(), vlc => Assert.Equal(new[] { 1f, 0.5f, 0f, 1.5f, 2f }, Adjust(vlc)));
            Assert.All(Players(), vlc => Assert.False(vlc.EnableHardwareDecoding));
        }
    }
}
