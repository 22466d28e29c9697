/*
 * These tests drive the timeline editor through console commands on the built scene and check the
 * chosen player's playlist data. Widgets are found by their scene path, and clip items are read
 * from the track view. Times are checked as frame counts at 25 frames a second. Open sets up the
 * common case: one player with clips a (3 s) and b (2 s), with the editor showing it at 100 px per
 * second, as the 300 px width of clip a confirms. The tests then cover choosing a player, editing
 * and rearranging clips, and seeking and playback through the marker and the position field.
 */
using System;
using System.Linq;
using Player;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Status = VideoRack.ModuleData.StatusStates;

namespace VideoRack.Tests
{
    public class TimelineTests
    {
        private const string Editor = "Canvas/_canvasTimelineEditor/PlaylistEditor/";
        private const string Tracks = Editor + "Timeline/Tracks View/Viewport/Tracks/";

        /// <summary>
        /// Each clip on the timeline is a TimelineClipUI child of _timeline; inactive objects are
        /// included in the search.
        /// </summary>
        private static TimelineClipUI[] Items()
        {
            return RackConsole.Find(Tracks + "_timeline", true).GetComponentsInChildren<TimelineClipUI>();
        }

        private static string Field(string name)
        {
            return RackConsole.Find(Editor + name, true).GetComponent<TMP_InputField>().text;
        }

        /// <summary>
        /// A player with clips a (3 s) and b (2 s), the timeline view open, its first zoom reset past.
        /// </summary>
        private static MediaPlayerData Open(TestScene scene)
        {
            // Returns the player data so that tests can check its PlayList directly.
            MediaPlayerData data = PlaylistTests.AddPlayer(scene, "MediaPlayerRenderHeads", PlaylistTests.Clip(scene, "a", 3), PlaylistTests.Clip(scene, "b", 2));
            // Setting the scale slider to 60 after the wait gives the 100 px a second that the
            // pixel arithmetic in these tests relies on.
            scene.Do("toggle Canvas/_toggleTimelineEditor on", "wait 1.2", "slide " + Editor + "Timeline/_sliderScale 60");
            return data;
        }

        [Fact]
        public void TheChosenPlayersClipsLibraryAndPictureAreShownAndTheChoiceIsKept()
        {
            using TestScene scene = new TestScene().Start();
            PlaylistTests.AddPlayer(scene, "MediaPlayerRenderHeads", PlaylistTests.Clip(scene, "a", 3), PlaylistTests.Clip(scene, "b", 2));
            scene.Do("click Canvas/_buttonAddModule", "click Canvas/AddModule/_buttonAddModuleVideohub", "click Canvas/_buttonAddModule",
                "click Canvas/AddModule/_buttonAddModuleMediaPlayerVlc", "toggle Canvas/_toggleTimelineEditor on");
            ProjectData project = scene.Rack.ProjectUI.ProjectData;
            // Only the two media players are listed, not the Videohub, so option 1 is the third
            // module (index 2).
            Assert.Equal(2, RackConsole.Find(Editor + "_dropdownPlaylistEditorPlayer", true).GetComponent<TMP_Dropdown>().options.Count);

            // Switching to the list view and back checks that the chosen player is kept; the
            // chosen player has no clips, so the timeline is empty.
            scene.Do("choose " + Editor + "_dropdownPlaylistEditorPlayer 1", "toggle Canvas/_toggleListView on", "toggle Canvas/_toggleTimelineEditor on");
            Assert.Same(project.ModulesData[2], project.PlaylistEditorPlayer);
            Assert.Empty(Items());

            scene.Do("choose " + Editor + "_dropdownPlaylistEditorPlayer 0");
            ModuleData module = project.ModulesData[0];
            Assert.Same(module, project.PlaylistEditorPlayer);
            float scale = scene.Rack.PlaylistEditorUI.GetComponentInChildren<TimelineUI>().Scale;
            // Each item's width divided by the scale gives its clip length in seconds, for example
            // 300 px / 100 = 3 for clip a.
            Assert.Equal(new[] { ("a", 3.0), ("b", 2.0) }, Items().Select(item => (item.Clip.Name, Math.Round(((RectTransform)item.transform).sizeDelta.x / scale, 3))));
            Assert.Same(module.MediaLibrary, scene.Rack.PlaylistEditorUI.GetComponentInChildren<MediaLibraryUI>().MediaLibraryData);
            Assert.Same(module.ModuleUI.Texture, RackConsole.Find(Editor + "_playlistEditorDisplay", true).GetComponent<RawImage>().texture);
            Assert.DoesNotContain("Exception", scene.Log.ToString());
        }

        [Fact]
        public void EditsOnTheTimelineChangeThePlayersPlaylistAndItsRows()
        {
            using TestScene scene = new TestScene().Start();
            MediaPlayerData data = Open(scene);
            scene.Do("click " + Tracks + "_timeline/Clip 1");
            Assert.Equal(new[] { "b", "00:00:00:00", "00:00:02:00", "00:00:02:00" },
                new[] { "Name", "In", "Out", "Duration" }.Select(field => Field("_inputFieldPlaylistEditorClip" + field)));

            scene.Do("type " + Editor + "_inputFieldPlaylistEditorClipName bee", "type " + Editor + "_inputFieldPlaylistEditorClipIn 00:00:00:10",
                "type " + Editor + "_inputFieldPlaylistEditorClipIn 1:x", "click " + Editor + "_buttonPlaylistEditorClipInPlus",
                "type " + Editor + "_inputFieldPlaylistEditorClipDuration 00:00:01:08");
            // In is typed as frame 10, the invalid "1:x" is ignored, and the plus button adds one
            // frame, giving 11. Out is In plus the 00:00:01:08 duration of 25 + 8 = 33 frames, so
            // 11 + 33 = 44.
            Assert.Equal(("bee", 11, 44), (data.PlayList[1].Name, (int)Math.Round(data.PlayList[1].In * 25), (int)Math.Round(data.PlayList[1].Out * 25)));
            Assert.Equal("00:00:01:08", Field("_inputFieldPlaylistEditorClipDuration"));

            // 300 px wide at 100 px a second: the right edge 50 px in, then the left edge 50 px in.
            scene.Do("drag " + Tracks + "_timeline/Clip 0/_rightHandleDrag -50 0", "drag " + Tracks + "_timeline/Clip 0/_leftHandleDrag 50 0");
            // 50 px at 100 px a second is 0.5 s, so Out moves from 3 to 2.5 and In from 0 to 0.5.
            Assert.Equal((0.5, 2.5), (Math.Round(data.PlayList[0].In, 3), Math.Round(data.PlayList[0].Out, 3)));
            // 0.5 s at 25 fps is 12.5 frames, shown as frame 12.
            Assert.Equal("00:00:00:12", Field("_inputFieldPlaylistEditorClipIn"));
            // Its left half over the end of the next clip: it goes after it.
            scene.Do("drag " + Tracks + "_timeline/Clip 0 258 0");
            Assert.Equal(new[] { "bee", "a" }, data.PlayList.Select(clip => clip.Name));

            scene.Do("toggle " + Editor + "_togglePlaylistEditorPlay on", "wait 2", "toggle " + Editor + "_togglePlaylistEditorPause on",
                "type " + Editor + "_inputFieldPlaylistPosition 00:00:00:20", "click " + Editor + "Timeline/_buttonSplitClip");
            // Position frame 20 falls inside bee, which starts at its In frame 11, so the split is
            // at frame 11 + 20 = 31: bee keeps 11–31, and a new clip with Id 2 takes 31–44.
            Assert.Equal(new[] { (1, 11, 31), (2, 31, 44), (0, 12, 62) }, data.PlayList.Select(clip => (clip.Id, (int)Math.Round(clip.In * 25), (int)Math.Round(clip.Out * 25))));

            scene.Do("click " + Tracks + "_timeline/Clip 2", "click " + Editor + "Timeline/_buttonDuplicateClip");
            Assert.Equal(new[] { 1, 2, 3, 0 }, data.PlayList.Select(clip => clip.Id));
            scene.Do("click " + Editor + "Timeline/_buttonRemoveClip");
            // The queued answer is what the folder dialog returns, so browsing opens the test
            // folder holding the clip files.
            UnityEngine.Engine.DialogAnswers.Enqueue(new[] { scene.Folder });
            scene.Do("click " + Editor + "MediaLibrary/_buttonBrowse", "click " + Editor + "MediaLibrary/_buttonAddOneToMediaPlayer");
            Assert.Equal(new[] { "bee", "bee - copy", "a", "a" }, data.PlayList.Select(clip => clip.Name));
            // The clip added from the library spans its whole 3 s file.
            Assert.Equal(3f, data.PlayList[3].Out - data.PlayList[3].In);
            Assert.Equal(new[] { "Clip 1", "Clip 2", "Clip 0", "Clip 3" }, Items().Select(item => item.name));
            // The player's list rows show the same names in the same order as the playlist.
            Assert.Equal(data.PlayList.Select(clip => clip.Name), PlaylistTests.Rows("MediaPlayerRenderHeads").Select(row => row.Find("_textName").GetComponent<TMP_Text>().text));

            // One quick move of the first clip (80 px) onto the left half of the third (200 px): it goes before it.
            Drag body = RackConsole.Find(Tracks + "_timeline/Clip 1", true).GetComponent<Drag>();
            // The drag events are called directly with one delta, so the whole move happens in a
            // single step rather than over frames.
            PointerEventData move = new PointerEventData { delta = new Vector2(136f, 0f) };
            body.OnBeginDrag(move);
            body.OnDrag(move);
            body.OnEndDrag(move);
            Assert.Equal(new[] { 2, 1, 0, 3 }, data.PlayList.Select(clip => clip.Id));
            // The player's selected clip removed on the timeline: Duplicate and Move down leave the list as it is.
            int selected = data.ClipSelected.Id;
            scene.Do("click " + Tracks + "_timeline/Clip " + selected, "click " + Editor + "Timeline/_buttonRemoveClip",
                "click " + PlaylistTests.Strip + "MediaPlayerRenderHeads/_buttonDuplicate", "click " + PlaylistTests.Strip + "MediaPlayerRenderHeads/_buttonMoveDown");
            // Only the removed clip is gone; Duplicate and Move down on the player strip change
            // nothing and log no range error.
            Assert.Equal(new[] { 2, 1, 0, 3 }.Where(id => id != selected), data.PlayList.Select(clip => clip.Id));
            Assert.DoesNotContain("out of range", scene.Log.ToString());
            Assert.DoesNotContain("Exception", scene.Log.ToString());
        }

        [Fact]
        public void TheMarkerScaleAndPositionFieldSeekTheZoomRescalesAndPlayPauseFollowThePlayer()
        {
            using TestScene scene = new TestScene().Start();
            MediaPlayerData data = Open(scene);
            ModuleData module = scene.Rack.ProjectUI.ProjectData.ModulesData[0];
            RectTransform marker = (RectTransform)RackConsole.Find(Tracks + "_playMarker", true).transform;
            Assert.Equal(300f, ((RectTransform)Items()[0].transform).sizeDelta.x, 3);

            // The players open their clips as the module plays; the marker is read 1.5 s into clip a.
            scene.Do("toggle " + Editor + "_togglePlaylistEditorPlay on");
            PlaybackTests.AwaitPlayers(PlaylistTests.Strip + "MediaPlayerRenderHeads/");
            // 150 px is 1.5 s into clip a at 100 px a second.
            Assert.True(Engine.RunUntil(() => marker.anchoredPosition.x > 150f, 3f));
            float playing = marker.anchoredPosition.x;
            // The Space key pauses the module and turns on the Pause toggle.
            scene.Do("wait 0.3", "key Space");
            Assert.True(module.Status == Status.Paused && RackConsole.Find(Editor + "_togglePlaylistEditorPause", true).GetComponent<Toggle>().isOn);
            Assert.True(marker.anchoredPosition.x > playing && playing > 0f);
            // When idle, the marker sits at the position times 100 px, and the field shows the
            // same position as a 25 fps timecode.
            Assert.True(Engine.RunUntil(() => Math.Abs(data.currentPosition * 100f - marker.anchoredPosition.x) < 0.01f
                && VideoUtilities.Timecode.SecondsToTimecode(data.currentPosition, 25) == Field("_inputFieldPlaylistPosition"), 3f));

            // A clip that is still being cued takes the position once it is loaded.
            void Seeks(string command, float position, float tolerance)
            {
                scene.Do(command);
                Assert.True(Engine.RunUntil(() => Math.Abs(data.currentPosition - position) < tolerance, 2f), command + ": " + data.currentPosition);
            }
            float from = marker.anchoredPosition.x;
            // Moving the marker 100 px to the left seeks 1 s earlier.
            Seeks("drag " + Tracks + "_playMarker -100 0", (from - 100f) / 100f, 0.05f);
            // A click 250 px along the time scale seeks to 2.5 s.
            Seeks("click " + Tracks + "_timeScale/TimeScaleElement(Clone) at 250 0", 2.5f, 0.005f);
            Seeks("type " + Editor + "_inputFieldPlaylistPosition 00:00:01:00", 1f, 0.005f);
            // The plus button adds one frame, 1/25 = 0.04 s, so the position goes from 1 to 1.04.
            Seeks("click " + Editor + "_buttonPlaylistEditorPlaylistPositionPlus", 1.04f, 0.005f);
            // Playback resumes from 1.04 s, so after 0.5 s the position is past 1.1.
            scene.Do("toggle " + Editor + "_togglePlaylistEditorPlay on", "wait 0.5");
            Assert.Equal(Status.Playing, module.Status);
            Assert.True(data.currentPosition > 1.1f);
            Assert.DoesNotContain("Exception", scene.Log.ToString());
        }
    }
}
