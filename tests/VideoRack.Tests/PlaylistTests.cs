/*
 * Checks a media player module's playlist through the running UI. Clip writes test videos with
 * ffmpeg, AddPlayer creates a player and feeds it paths through queued dialog answers, and Rows
 * and RowTexts read the resulting playlist rows back as text. Each test starts its own TestScene,
 * drives it with scene.Do commands, then compares the MediaPlayerData playlist with the row
 * widgets. Every click that opens a file or folder dialog consumes the next entry in
 * Engine.DialogAnswers. Answers must therefore be queued in the same order as those clicks, and a
 * null entry stands for a cancelled dialog.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using Player;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace VideoRack.Tests
{
    public class PlaylistTests
    {
        /// <summary>
        /// Path prefix of the first player strip; a player type and a child path are appended to
        /// it, as in Strip + "MediaPlayerVlc/_buttonAdd".
        /// </summary>
        public const string Strip = "Canvas/_canvasModuleViewList/Strips View/Viewport/Strips/New Mediaplayer/";

        /// <summary>
        /// A test clip made with ffmpeg in the scene's folder, optionally with a start timecode or
        /// a 440 Hz tone.
        /// </summary>
        public static string Clip(TestScene scene, string name, int seconds, string timecode = null, bool tone = false, string size = "160x120")
        {
            // The name may contain a subfolder, as in "library/b", which the caller creates
            // beforehand, as the media library test does.
            string path = Path.Combine(scene.Folder, name + ".mp4");
            ProcessStartInfo ffmpeg = new ProcessStartInfo("ffmpeg") { RedirectStandardError = true };
            // The video source is the lavfi test pattern at 25 frames per second, so a 2 second
            // clip has 50 frames; -v error limits ffmpeg's logging to errors.
            foreach (string argument in new[] { "-v", "error", "-f", "lavfi", "-i", "testsrc=duration=" + seconds + ":size=" + size + ":rate=25" })
            {
                ffmpeg.ArgumentList.Add(argument);
            }
            // With tone, a second lavfi input adds a sine audio track of the same length;
            // otherwise the empty array adds nothing.
            foreach (string argument in tone ? new[] { "-f", "lavfi", "-i", "sine=frequency=440:duration=" + seconds } : new string[0])
            {
                ffmpeg.ArgumentList.Add(argument);
            }
            // A start timecode shifts the probed in point: "01:00:00:00" on a 1 second clip gives
            // In 3600 and Out 3601, as the first test checks.
            if (timecode != null)
            {
                ffmpeg.ArgumentList.Add("-timecode");
                ffmpeg.ArgumentList.Add(timecode);
            }
            ffmpeg.ArgumentList.Add(path);
            // Blocks until ffmpeg exits, so the file is complete before the player probes it.
            Process.Start(ffmpeg).WaitForExit();
            return path;
        }

        /// <summary>
        /// Adds a player module of that type ("MediaPlayerRenderHeads" or "MediaPlayerVlc") and,
        /// through its add button, the given files one at a time.
        /// </summary>
        public static MediaPlayerData AddPlayer(TestScene scene, string type, params string[] files)
        {
            // Opens the add-module panel and creates the player, whose strip is then found under
            // Strip + type.
            scene.Do("click Canvas/_buttonAddModule", "click Canvas/AddModule/_buttonAddModule" + type);
            foreach (string file in files)
            {
                // Each add click consumes one queued answer, so every path is queued just before
                // its own click.
                Engine.DialogAnswers.Enqueue(new[] { file });
                scene.Do("click " + Strip + type + "/_buttonAdd");
            }
            // Returns the first module's player data, which is the player just added only while no
            // other module exists in the scene.
            return scene.Rack.ProjectUI.ProjectData.ModulesData[0].MediaPlayer;
        }

        /// <summary>
        /// Returns the playlist rows in display order. The list's other children, such as the
        /// MediaPlayerModulePlaylistTotal row, have no MediaPlayerPlayListItemUI and are skipped.
        /// </summary>
        public static Transform[] Rows(string type)
        {
            return RackConsole.Find(Strip + type + "/PlayList View/Viewport/PlayList", true).transform.Cast<Transform>()
                .Where(row => row.GetComponent<MediaPlayerPlayListItemUI>() != null).ToArray();
        }

        private static string[] RowTexts(string type)
        {
            // Joins each row's index, name, duration and end-mode label with spaces, giving for
            // example "1 a 00:00:01:00 Chain".
            return Rows(type).Select(row => string.Join(" ", new[] { "_textIndex", "_textName", "_textDuration", "_dropdownEndMode/Label" }
                .Select(text => row.Find(text).GetComponent<TMP_Text>().text))).ToArray();
        }

        /// <summary>
        /// Clip a starts at 01:00:00:00 and lasts 1 s, b lasts 2 s, and gone.mp4 never exists. The
        /// missing file stays in the list with zero in and out points, zero duration and the error
        /// color. The total is 1 + 2 + 0 = 3 seconds.
        /// </summary>
        [Fact]
        public void AddedFilesAreProbedIntoRowsAndTotalsWithAMissingOneMarked()
        {
            using TestScene scene = new TestScene().Start();
            string a = Clip(scene, "a", 1, "01:00:00:00");
            string b = Clip(scene, "b", 2);
            MediaPlayerData data = AddPlayer(scene, "MediaPlayerRenderHeads", a, b, Path.Combine(scene.Folder, "gone.mp4"));

            Assert.Equal(new[] { "a", "b", "gone" }, data.PlayList.Select(clip => clip.Name));
            Assert.Equal(new[] { (3600f, 3601f), (0f, 2f), (0f, 0f) }, data.PlayList.Select(clip => (clip.In, clip.Out)));
            Assert.Equal((160, 120, 25f), (data.PlayList[1].Media.VideoStandard.Width, data.PlayList[1].Media.VideoStandard.Height, data.PlayList[1].Media.VideoStandard.Framerate));
            Assert.Equal(new[] { "1 a 00:00:01:00 Chain", "2 b 00:00:02:00 Chain", "3 gone 00:00:00:00 Chain" }, RowTexts("MediaPlayerRenderHeads"));
            MediaPlayerPlayListItemUI missing = Rows("MediaPlayerRenderHeads")[2].GetComponent<MediaPlayerPlayListItemUI>();
            Assert.Equal(SceneBuilder.Get(missing, "_colorItemError"), ((Image)SceneBuilder.Get(missing, "_colorItemImage")).color);
            Assert.Equal("00:00:03:00", RackConsole.Find(Strip + "MediaPlayerRenderHeads/PlayList View/Viewport/PlayList/MediaPlayerModulePlaylistTotal(Clone)/textTotalDuration", true)
                .GetComponent<TMP_Text>().text);

            // A cancelled add dialog adds nothing.
            Engine.DialogAnswers.Enqueue(null);
            scene.Do("click " + Strip + "MediaPlayerRenderHeads/_buttonAdd");
            Assert.Equal(3, data.PlayList.Count);
            Assert.DoesNotContain("Exception", scene.Log.ToString());
        }

        /// <summary>
        /// b is written before a, yet the browsed folder lists a.mp4 as Media 0 and b.mp4 as Media
        /// 1. notes.txt is left out, so the list has only two children.
        /// </summary>
        [Fact]
        public void MediaLibraryListsTheFolderAndAddsTheSelectedTheDoubleClickedAndAll()
        {
            using TestScene scene = new TestScene().Start();
            Directory.CreateDirectory(Path.Combine(scene.Folder, "library"));
            Clip(scene, "library/b", 2);
            Clip(scene, "library/a", 1);
            File.WriteAllText(Path.Combine(scene.Folder, "library", "notes.txt"), "not media");
            MediaPlayerData data = AddPlayer(scene, "MediaPlayerVlc");
            string library = Strip + "MediaLibraryUI/";

            Engine.DialogAnswers.Enqueue(new[] { Path.Combine(scene.Folder, "library") });
            scene.Do("click " + library + "_buttonBrowse");
            Assert.Equal("b.mp4", RackConsole.Find(library + "_toggleGroupMediaList/Media 1/_textFilename", true).GetComponent<TMP_Text>().text);
            Assert.Equal(2, RackConsole.Find(library + "_toggleGroupMediaList", true).transform.childCount);

            // The toggled item adds b, the click with a trailing 2 adds a, and add-all appends
            // every listed file in list order. The result is b, a, a, b with out points 2, 1, 1,
            // 2.
            scene.Do("toggle " + library + "_toggleGroupMediaList/Media 1 on", "click " + library + "_buttonAddOneToMediaPlayer",
                "click " + library + "_toggleGroupMediaList/Media 0 2", "click " + library + "_buttonAddAllToMediaPlayer");
            Assert.Equal(new[] { ("b", 2f), ("a", 1f), ("a", 1f), ("b", 2f) }, data.PlayList.Select(clip => (clip.Name, clip.Out)));
            Assert.Equal(4, Rows("MediaPlayerVlc").Length);

            // A file added after the folder was picked is listed on refresh.
            Clip(scene, "library/c", 1);
            // Refresh rescans the chosen folder, so c.mp4 takes index 2 after a and b.
            scene.Do("click " + library + "refreshMedialib");
            Assert.Equal("c.mp4", RackConsole.Find(library + "_toggleGroupMediaList/Media 2/_textFilename", true).GetComponent<TMP_Text>().text);
        }

        /// <summary>
        /// After the duplicate and the moves, the ids run 3, 0, 1, 2, and id 3 is the copy of a.
        /// Selecting row 3 picks c, which remove then drops, leaving a, a, b.
        /// </summary>
        [Fact]
        public void EditButtonsAndRowWidgetsChangeThePlaylistAndItsRows()
        {
            using TestScene scene = new TestScene().Start();
            MediaPlayerData data = AddPlayer(scene, "MediaPlayerRenderHeads", Clip(scene, "a", 1), Clip(scene, "b", 1), Clip(scene, "c", 1));
            string player = Strip + "MediaPlayerRenderHeads/";

            scene.Do("click " + player + "_buttonDuplicate", "click " + player + "_buttonMoveDown", "click " + player + "_buttonMoveDown", "click " + player + "_buttonMoveUp");
            Assert.Equal(new[] { 3, 0, 1, 2 }, data.PlayList.Select(clip => clip.Id));
            Rows("MediaPlayerRenderHeads")[3].GetComponent<Toggle>().isOn = true;
            Assert.Same(data.PlayList[3], data.ClipSelected);

            scene.Do("click " + player + "_buttonRemove", "click " + player + "_buttonSetAllClipsEndHold");
            // The dropdown value is the enum cast to int. This works because the options follow
            // EndModes order, as checked below, so Goto is index 4.
            Rows("MediaPlayerRenderHeads")[1].Find("_dropdownEndMode").GetComponent<TMP_Dropdown>().value = (int)ClipData.EndModes.Goto;
            Rows("MediaPlayerRenderHeads")[1].Find("_dropdownNextClipIndex").GetComponent<TMP_Dropdown>().value = 2;
            // Lets the engine advance 0.1 s before the rows and data are read back.
            Engine.Run(0.1f);
            Assert.Equal(new[] { "1 a 00:00:01:00 Hold", "2 a 00:00:01:00 Goto", "3 b 00:00:01:00 Hold" }, RowTexts("MediaPlayerRenderHeads"));
            Assert.Equal((ClipData.EndModes.Goto, 2), (data.PlayList[1].EndMode, data.PlayList[1].NextClipIndex));
            Assert.Equal(new[] { "Chain", "Hold", "Loop", "Stop", "Goto", "First", "Last" },
                Rows("MediaPlayerRenderHeads")[0].Find("_dropdownEndMode").GetComponent<TMP_Dropdown>().options.Select(option => option.text));

            scene.Do("click " + player + "_buttonSetAllClipsEndChain");
            Assert.All(data.PlayList, clip => Assert.Equal(ClipData.EndModes.Chain, clip.EndMode));
            // New clears both the data list and every row widget.
            scene.Do("click " + player + "_buttonNew");
            Assert.Empty(data.PlayList);
            Assert.Empty(Rows("MediaPlayerRenderHeads"));
        }

        /// <summary>
        /// Clip a starts at 00:00:10:00, so its In and Out are 10 and 11. The snapshot keeps name,
        /// points, end mode and media path so the reloaded list can be compared field by field.
        /// </summary>
        [Fact]
        public void SavedPlaylistFileLoadsBackEqual()
        {
            using TestScene scene = new TestScene().Start();
            MediaPlayerData data = AddPlayer(scene, "MediaPlayerVlc", Clip(scene, "a", 1, "00:00:10:00"), Clip(scene, "b", 2));
            string player = Strip + "MediaPlayerVlc/";
            string lists = Directory.CreateDirectory(Path.Combine(scene.Folder, "lists")).FullName;
            scene.Do("click " + player + "_buttonSetAllClipsEndHold");
            var saved = data.PlayList.Select(clip => (clip.Name, clip.In, clip.Out, clip.EndMode, clip.Media.Path, clip.Media.Filename)).ToList();

            // The first folder dialog is cancelled.
            Engine.DialogAnswers.Enqueue(null);
            // Queued after the null, so the first browse click takes the cancel and the second
            // takes the lists folder.
            Engine.DialogAnswers.Enqueue(new[] { lists });
            // Types the name, browses twice, saves the list as "show 1" plus
            // PlaylistFileExtension, then clears the playlist so the load starts from empty.
            scene.Do("click " + player + "_buttonOpenSavePlaylistPopUp", "type " + player + "_savePlaylistPopUp/_inputFieldPlaylistName show 1", "click " + player + "_savePlaylistPopUp/_buttonBrowsePlaylistPath",
                "click " + player + "_savePlaylistPopUp/_buttonBrowsePlaylistPath", "click " + player + "_savePlaylistPopUp/_buttonSavePlaylist", "click " + player + "_buttonNew");
            Assert.Empty(data.PlayList);

            Engine.DialogAnswers.Enqueue(new[] { Path.Combine(lists, "show 1" + MediaPlayerData.PlaylistFileExtension) });
            scene.Do("click " + player + "_buttonLoadPlaylist");
            Assert.Equal(saved, data.PlayList.Select(clip => (clip.Name, clip.In, clip.Out, clip.EndMode, clip.Media.Path, clip.Media.Filename)));
            Assert.Equal(2, Rows("MediaPlayerVlc").Length);

            // The loaded list saves back into its folder.
            File.Delete(Path.Combine(lists, "show 1" + MediaPlayerData.PlaylistFileExtension));
            // A second save without browsing goes to the loaded file's folder, so the deleted file
            // reappears and LastPlaylistPath stays at lists.
            scene.Do("click " + player + "_buttonOpenSavePlaylistPopUp", "click " + player + "_savePlaylistPopUp/_buttonSavePlaylist");
            Assert.True(File.Exists(Path.Combine(lists, "show 1" + MediaPlayerData.PlaylistFileExtension)));
            Assert.Equal(lists, data.LastPlaylistPath);
            Assert.DoesNotContain("Exception", scene.Log.ToString());
        }
    }
}
