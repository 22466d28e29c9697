/*
 * Tests the NDI, DeckLink and DirectShow capture modules by adding them with console commands and
 * running simulated time. The checks cover info texts, the module texture and the input data the
 * modules store. The NDI test saves the project, adds the saved module back through LoadModule,
 * and then disconnects it. The DeckLink test follows the delay buffers from the module texture
 * back to the card output and checks timecode and volume. A further test loads device indices that
 * are not listed, and the last runs a DirectShow device, mode and input. Text and Texts come from
 * TestScene through the static import.
 */
using System.IO;
using Klak.Ndi;
using Player;
using RenderHeads.Media.AVProDeckLink;
using RenderHeads.Media.AVProLiveCamera;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using XmlUtilities;
using Xunit;
using static VideoRack.Tests.TestScene;

namespace VideoRack.Tests
{
    public class InputTests
    {
        private const string Strips = "Canvas/_canvasModuleViewList/Strips View/Viewport/Strips/";

        [Fact]
        public void NdiInputReceivesTheChosenSourceSetsTheAudioDelayAndReconnectsWhenLoaded()
        {
            using TestScene scene = new TestScene().Start();
            string input = Strips + "New NDI/NdiInputUI/";
            scene.Do("click Canvas/_buttonAddModule", "click Canvas/AddModule/_buttonAddModuleNdi", "click " + input + "_buttonInputSettingsNdiInput",
                "choose " + input + "_dropdownSourceSelect 1");
            Engine.Run(4.5f);

            ModuleData module = scene.Rack.ProjectUI.ProjectData.ModulesData[0];
            NdiReceiver receiver = module.ModuleUI.GetComponentInChildren<NdiReceiver>();
            Assert.Equal("VideoRack Monitor\nSize 1920 x 1080", Text(input + "_textInputInfos"));
            // The receiver renders into the module's texture object itself, with no copy in
            // between.
            Assert.Same(receiver.targetTexture, module.ModuleUI.Texture);
            Assert.Equal((1920, 1080), (module.ModuleUI.Texture.width, module.ModuleUI.Texture.height));
            Assert.Equal(1920, ((NdiInputData)module.Input).VideoStandard.Width);
            Assert.Contains("Ready to record 1920x1080 0.00", scene.Texts);

            // A target frame rate of 25 measures the gap between the received timecodes again.
            scene.Do("click Canvas/Button VideoRack Settings", "toggle Canvas/VideoRackSettings/_toggleCustomSync on");
            Engine.Run(1.2f);
            float delay = ((AudioEchoFilter)SceneBuilder.Get(module.ModuleUI.GetComponentInChildren<NdiDelayAudio>(), "_echoFilter")).delay;
            // The delay must exceed 80 by up to one frame at 25 fps (1000 / 25 = 40 ms), so it
            // lies between 81 and 120.
            Assert.InRange(delay, 81f, 80f + 1000f / 25f);

            string folder = Path.Combine(scene.Folder, "Documents");
            Engine.DialogAnswers.Enqueue(new[] { folder });
            scene.Do("click Canvas/Project/_buttonSaveProject", "click " + Strips + "New NDI/_buttonClose");
            ModuleData saved = XmlFileOperation.Deserialize<ProjectData>(Path.Combine(folder, "New Project.vvb")).ModulesData[0];
            Assert.Equal("VideoRack Monitor", ((NdiInputData)saved.Input).SourceName);
            scene.Rack.ProjectUI.ProjectData.ModulesData.Add(saved);
            // The saved module is added back by hand and loaded directly, without the load dialog;
            // its status must not read Disconnected right away.
            scene.Rack.ProjectUI.ModuleListUI.LoadModule(saved);
            Assert.NotEqual(ModuleData.StatusStates.Disconnected, saved.Status);
            Engine.Run(2.5f);

            Assert.Equal("VideoRack Monitor\nSize 1920 x 1080", Text(input + "_textInputInfos"));
            Assert.Same(saved.ModuleUI.GetComponentInChildren<NdiReceiver>().targetTexture, saved.ModuleUI.Texture);

            scene.Do("click " + input + "_buttonInputSettingsNdiInput", "choose " + input + "_dropdownSourceSelect 0");
            // Choosing index 0 disconnects the input and stores "None" as the source name.
            Assert.Equal("Not connected", Text(input + "_textInputInfos"));
            Assert.Equal("None", ((NdiInputData)saved.Input).SourceName);
            Assert.DoesNotContain("Exception", scene.Log.ToString());
        }

        [Fact]
        public void DeckLinkInputRunsTheChosenModeWithItsTimecodeVolumeAndDelay()
        {
            using TestScene scene = new TestScene().Start();
            string input = Strips + "New BMD/BmdInputUI/";
            scene.Do("click Canvas/_buttonAddModule", "click Canvas/AddModule/_buttonAddModuleBmd");
            Engine.Run(1.5f);
            scene.Do("choose " + input + "_dropdownMode 5", "slide " + input + "_delaySlider 3");
            Engine.Run(4.5f);
            scene.Do("slide " + input + "_sliderVolume 0.5");

            ModuleData module = scene.Rack.ProjectUI.ProjectData.ModulesData[0];
            BmdInputUI bmd = module.ModuleUI.GetComponentInChildren<BmdInputUI>();
            DeckLinkInput card = bmd._deckLinkHolder.GetComponent<DeckLinkInput>();
            // Mode index 5 gives a 1280 x 720 output from the card.
            Assert.Equal((5, 1280, 720), (((BmdInputData)module.Input).ModeIndex, card.OutputTexture.width, card.OutputTexture.height));
            Assert.Same(bmd._playerTexture, module.ModuleUI.Texture);
            // Three frames of delay: the picture reaches the module texture through three buffers.
            Texture picture = module.ModuleUI.Texture;
            int blits = 0;
            // Each step follows BlitSource one hop toward the card output. The cap of 10 ends the
            // loop if the output is never reached, and the count check then fails.
            for (; picture != card.OutputTexture && blits < 10; blits++)
            {
                picture = ((RenderTexture)picture).BlitSource;
            }
            // Four hops: from the module texture through the three delay buffers to the card
            // output.
            Assert.Equal(4, blits);
            Assert.Equal("DeckLink Stand-in\n1280 x 720 50p", Text(input + "_textInputInfo"));
            Assert.Contains("Connected", scene.Texts);
            // The timecode format requires a time within the first ten seconds.
            Assert.Matches(@"^00:00:0\d:\d\d$", module.Timecode);
            Assert.Equal(module.Timecode, Text(input + "_textInputTimecode"));
            Assert.Equal((0.5f, 0.5f), (((BmdInputData)module.Input).Volume, bmd._deckLinkHolder.GetComponent<AudioSource>().volume));
            Assert.Equal((3, "3"), (module.VideoDelay, Text(input + "_delayValue")));

            // Two mode changes within a second leave one capture running.
            scene.Do("choose " + input + "_dropdownMode 3", "choose " + input + "_dropdownMode 5");
            Engine.Run(1.5f);
            // Exactly one root object may carry a DeckLinkInput after the quick mode changes.
            Assert.Single(Engine.RootObjects, root => root.GetComponent<DeckLinkInput>() != null);
            Assert.DoesNotContain("Exception", scene.Log.ToString());
        }

        [Fact]
        public void CaptureModulesSavedWithADeviceNoLongerListedOpenOnTheDeviceShown()
        {
            using TestScene scene = new TestScene().Start();
            scene.Do("click Canvas/_buttonAddModule", "click Canvas/AddModule/_buttonAddModuleBmd", "click Canvas/_buttonAddModule", "click Canvas/AddModule/_buttonAddModuleDirectShow");
            Engine.DialogAnswers.Enqueue(new[] { scene.Folder });
            scene.Do("click Canvas/Project/_buttonSaveProject");
            string file = Path.Combine(scene.Folder, "New Project.vvb");
            ProjectData project = XmlFileOperation.Deserialize<ProjectData>(file);
            ((BmdInputData)project.ModulesData[0].Input).DeviceIndex = 3;
            ((DirectShowInputData)project.ModulesData[1].Input).DeviceIndex = 5;
            // Indices 3 and 5 are written into the file so that the saved devices are no longer
            // listed.
            XmlFileOperation.Serialize(project, file, true);

            Engine.DialogAnswers.Enqueue(new[] { file });
            scene.Do("click Canvas/Project/_buttonLoadProject");
            Engine.Run(1.5f);
            // The card module runs the one card listed; the camera module shows None and the rest of it loads.
            ModuleData card = scene.Rack.ProjectUI.ProjectData.ModulesData[0];
            Assert.NotNull(card.ModuleUI.GetComponentInChildren<BmdInputUI>()._deckLinkHolder.GetComponent<DeckLinkInput>().Device);
            // The card module falls back to device 0 and stores that index.
            Assert.Equal(0, ((BmdInputData)card.Input).DeviceIndex);
            TMP_Dropdown device = RackConsole.Find(Strips + "New DirecShow/DirectShowInputUI/_dropdownDevice", true).GetComponent<TMP_Dropdown>();
            // The dropdown's shown entry is "None" (the module path is spelled "New DirecShow").
            Assert.Equal("None", device.options[device.value].text);
            Assert.DoesNotContain("Exception", scene.Log.ToString());
        }

        [Fact]
        public void DirectShowInputStartsTheChosenDeviceModeAndInput()
        {
            using TestScene scene = new TestScene().Start();
            string input = Strips + "New DirecShow/DirectShowInputUI/";
            scene.Do("click Canvas/_buttonAddModule", "click Canvas/AddModule/_buttonAddModuleDirectShow", "click " + input + "_buttonInputSettings",
                "choose " + input + "_dropdownDevice 0", "choose " + input + "_dropdownMode 3", "choose " + input + "_dropdownInput 1");
            Engine.Run(1.2f);

            ModuleData module = scene.Rack.ProjectUI.ProjectData.ModulesData[0];
            DirectShowInputData data = (DirectShowInputData)module.Input;
            // The chosen device, mode and input indices are stored on the module data as chosen.
            Assert.Equal((0, 3, 1), (data.DeviceIndex, data.ModeIndex, data.InputIndex));
            Assert.Same(AVProLiveCameraManager.Instance.GetDevice(0).OutputTexture, module.ModuleUI.Texture);
            Assert.Equal((1920, 1080), (module.ModuleUI.Texture.width, module.ModuleUI.Texture.height));
            // The info text holds the device name, the size, a frame rate of 25.00 followed by a
            // measured one, and the UYVY pixel format.
            Assert.Matches(@"^Capture Stand-in\n1920 x 1080 25\.00 / \d+\.\d\d \nUYVY$", Text(input + "_textInputInfo"));
            Assert.Contains("Connected", scene.Texts);
            // The recorder, not recording, leaves the input's status alone.
            Assert.False(Engine.RunUntil(() => module.Status != ModuleData.StatusStates.Connected, 1f));
            // The edit-mode button is not interactable for this input.
            Assert.False(RackConsole.Find(input + "_buttonEditMode", true).GetComponent<Button>().interactable);
            Assert.DoesNotContain("Exception", scene.Log.ToString());
        }
    }
}
