/*
 * Checks the monitor panel: how the selected module feeds the preview and the fullscreen programme
 * display, what the NDI output sends, and how a module monitored through a router drives a
 * Videohub crosspoint. AddModule is the shared start: a fresh scene with one module of the given
 * type, run long enough to produce a picture. Tests then act through scene.Do and read the
 * monitor's members by name with Get to compare textures and sizes.
 */
using System.Linq;
using Devices;
using Klak.Ndi;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Player.SceneBuilder;

namespace VideoRack.Tests
{
    public class MonitorTests
    {
        /// <summary>
        /// Path prefix of the monitor panel's controls.
        /// </summary>
        private const string Monitor = "Canvas/Monitor/";

        /// <summary>
        /// The caller owns and disposes the returned scene; seconds is how long the engine runs
        /// after the add.
        /// </summary>
        private static TestScene AddModule(string type, float seconds = 1.5f)
        {
            TestScene scene = new TestScene().Start();
            scene.Do("click Canvas/_buttonAddModule", "click Canvas/AddModule/_buttonAddModule" + type);
            Engine.Run(seconds);
            return scene;
        }

        [Fact]
        public void SelectedModuleFillsPreviewAndProgrammeDisplayShowsOnChosenDisplay()
        {
            using TestScene scene = AddModule("Bmd");
            ModuleData module = scene.Rack.ProjectUI.ProjectData.ModulesData[0];
            // F11 opens the fullscreen monitor; display index 1 is the second display, which is
            // why a camera named Display 2 appears.
            scene.Do("key F11", "choose " + Monitor + "_dropdownDisplayIndex 1", "toggle " + Monitor + "Aspect/2.39 on");

            RawImage preview = (RawImage)Get(scene.Rack.MonitorUI, "_monitorDisplay");
            Assert.Same(module.ModuleUI.Texture, preview.texture);
            // The preview keeps a fixed 640 x 360 size in the panel.
            Assert.Equal(new Vector2(640f, 360f), preview.rectTransform.sizeDelta);
            Assert.True(Player.RackConsole.Find("FullscreenMonitor", true).GetComponent<Canvas>().enabled);
            Assert.Contains("Displays connected: 2", scene.Texts);
            Assert.NotNull(GameObject.Find("Camera Display 2"));
            // The output texture width follows the 2.39 aspect chosen above.
            Assert.Equal(2592, ((RenderTexture)Get(scene.Rack.MonitorUI, "_outputTexture")).width);

            scene.Do("key Escape");
            Assert.False(Player.RackConsole.Find("FullscreenMonitor", true).GetComponent<Canvas>().enabled);
            // Reloading the rack settings from disk shows that the display index was saved, and
            // that leaving fullscreen with Escape saved DisplayEnable as false.
            scene.Rack.LoadVideoRackData();
            Assert.Equal(1, scene.Rack.VideoRackData.Monitor.DisplayIndex);
            Assert.False(scene.Rack.VideoRackData.Monitor.DisplayEnable);
        }

        [Fact]
        public void MonitorNdiOutputFollowsItsOwnToggleNotTheInputOne()
        {
            using TestScene scene = AddModule("Bmd");
            NdiSender sender = scene.Rack.MonitorUI._ndiSender;
            // The sender publishes the typed name and, once enabled, sends the monitor's output
            // texture.
            scene.Do("type " + Monitor + "_inputFieldNdiOutputName Programme", "toggle " + Monitor + "_toggleNdiOutputEnable on", "toggle " + Monitor + "Aspect/5:3 on");
            Assert.Contains("Programme", NdiFinder.sourceNames);
            Assert.Same(Get(scene.Rack.MonitorUI, "_outputTexture"), sender.sourceTexture);

            // Enabling NDI output leaves the separate NDI input setting off.
            Assert.False(scene.Rack.VideoRackData.Monitor.NdiInputEnable);

            // Toggling NDI input on and off does not move the sender off the output texture, which
            // still copies from the selected module's texture.
            scene.Do("toggle " + Monitor + "_toggleNdiInputEnable on", "toggle " + Monitor + "_toggleNdiInputEnable off");
            Assert.Same(Get(scene.Rack.MonitorUI, "_outputTexture"), sender.sourceTexture);
            Assert.Same(scene.Rack.ProjectUI.ProjectData.ModulesData[0].ModuleUI.Texture, ((RenderTexture)sender.sourceTexture).BlitSource);
            // The monitor updates above keep the chosen 5:3.
            Assert.Equal(1808, sender.sourceTexture.width);

            scene.Do("toggle " + Monitor + "_toggleNdiOutputEnable off");
            // With NDI output off, the sender falls back to _outputTexture_Mire.
            Assert.Same(scene.Rack.MonitorUI._outputTexture_Mire, sender.sourceTexture);
        }

        [Fact]
        public void ModuleMonitoredThroughRouterSendsItsCrosspoint()
        {
            // A local router on port 9990 records the routes it receives; finally stops it even
            // when an assertion fails.
            RouterServer router = new RouterServer();
            router.Start(9990);
            try
            {
                using TestScene scene = AddModule("Ndi", 0.5f);
                string strip = "Canvas/_canvasModuleViewList/Strips View/Viewport/Strips/New NDI/";
                // Monitor source 1 with a router input of 3 and a Videohub output of 2, both typed
                // one-based.
                scene.Do("click " + strip + "_buttonModuleSettings", "choose " + strip + "_ModuleSettingsPopUp/_dropdownMonitorSource 1", "type " + strip + "_ModuleSettingsPopUp/_inputFieldRouterInput 3",
                    "toggle " + Monitor + "_toggleBmdInputEnable on", "type " + Monitor + "_inputFieldVideohubOutput 2", "toggle " + Monitor + "_toggleVideohubEnable on");
                // Waits up to 5 s for the monitor's Videohub link before any route is sent.
                Assert.True(Engine.RunUntil(() => scene.Texts.Contains("Monitor Videohub connected"), 5f));

                scene.Do("key LeftControl Keypad1");
                // Selecting the module with Ctrl+Keypad1 sends "1 2": zero-based output 1 (typed
                // 2) takes input 2 (typed 3), and the text shows the one-based 3 -> 2.
                Assert.True(router.WaitForReceived("1 2"));
                Assert.Equal(2, router.Routing[1]);
                Assert.Contains("Connected: 3 -> 2", scene.Texts);
            }
            finally
            {
                router.Stop();
            }
        }
    }
}
