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
    public class PlaybackTests
    {
        private static string Text(string path)
        {
            return RackConsole.Find(path, true).GetComponent<TMP_Text>().text;
        }

        private static bool IsOn(string path)
        {
            return RackConsole.Find(path, true).GetComponent<Toggle>().isOn;
        }

        [Theory]
        [InlineData("MediaPlayerRenderHeads")]
        [InlineData("MediaPlayerVlc")]
        public void TransportDrivesThePlayerAndTheTextsFollowItsClock(string type)
        {
            using TestScene scene = new TestScene().Start();
            MediaPlayerData data = PlaylistTests.AddPlayer(scene, type, PlaylistTests.Clip(scene, "a", 2), PlaylistTests.Clip(scene, "b", 1));
            ModuleData module = scene.Rack.ProjectUI.ProjectData.ModulesData[0];
            string player = PlaylistTests.Strip + type + "/";

            scene.Do("toggle " + player + "_togglePlay on");
            Assert.True(Engine.RunUntil(() => string.CompareOrdinal(Text(player + "_textClipPosition"), "00:00:00:15") > 0 && Text(player + "_textClipInfo") != "---", 3f));
            Assert.Equal((Status.Playing, true, false), (module.Status, IsOn(player + "_togglePlay"), IsOn(player + "_togglePause")));
            Assert.StartsWith("a.mp4 - 160x120 25p", Text(player + "_textClipInfo"));
            Assert.Equal(Text(player + "_textPlaylistPosition"), module.Timecode);
            scene.Do("toggle " + player + "_toggleFastForward on");
            Assert.Equal(Status.Seeking, module.Status);

            scene.Do("toggle " + player + "_togglePause on", "slide " + player + "_scrollbarClipPosition 0.5");
            Engine.Run(0.2f);
            Assert.Equal(("00:00:01:00", "00:00:02:00"), (Text(player + "_textClipPosition"), Text(player + "_textPlaylistRemain")));
            scene.Do("click " + player + "_buttonRewind");
            Assert.Equal(("00:00:00:00", false, true), (Text(player + "_textClipPosition"), IsOn(player + "_togglePlay"), IsOn(player + "_togglePause")));

            scene.Do("click " + player + "_buttonNext");
            Assert.Same(data.PlayList[1], data.ClipPlaying);
            scene.Do("click " + player + "_buttonPrevious");
            Assert.Same(data.PlayList[0], data.ClipPlaying);
            scene.Do("slide " + player + "_scrollbarPlaylistPosition 0.9");
            Assert.Same(data.PlayList[1], data.ClipPlaying);

            scene.Do("toggle " + player + "_toggleStop on");
            Assert.Equal((Status.Stopped, "--:--:--:--", "--:--:--:--"), (module.Status, Text(player + "_textPlaylistPosition"), module.Timecode));
            foreach (IPointerClickHandler handler in PlaylistTests.Rows(type)[1].GetComponents<IPointerClickHandler>())
            {
                handler.OnPointerClick(new PointerEventData { clickCount = 2 });
            }
            Assert.Equal((Status.Playing, "b"), (module.Status, data.ClipPlaying.Name));
        }
    }
}
