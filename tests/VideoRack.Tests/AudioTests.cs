/*
 * Tests the audio routing of the rack by scripting a TestScene with console commands (click,
 * choose, toggle, slide, wait), running simulated time and then reading back AudioSources, mixer
 * groups, exposed mixer parameters and ProjectData. Find turns a scene path into a component,
 * Parameter reads an exposed float from the mixer held by a component on Canvas/MIXERS, and Metre
 * lists the sources wired to a bus meter. Soft mode routes modules to the SoftMixer buses, while
 * hardware mode routes them to the DevicesMixer devices. The tests cover both modes, auto mute,
 * fader resets, saving and loading of levels and delays, and meter levels. Several tests end by
 * requiring that no "Exception" text appears in the scene log.
 */
using System.IO;
using System.Linq;
using Player;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using XmlUtilities;
using Xunit;

namespace VideoRack.Tests
{
    public class AudioTests
    {
        /// <summary>
        /// Paths to the module strips; a strip is named after its module, such as "New NDI" or "New
        /// BMD".
        /// </summary>
        private const string Strips = "Canvas/_canvasModuleViewList/Strips View/Viewport/Strips/";
        private const string Ndi = Strips + "New NDI/";
        private const string Bmd = Strips + "New BMD/";
        private const string Mixers = "Canvas/MIXERS/";
        private const string Soft = Mixers + "SoftMixer/";
        private const string Devices = Mixers + "DevicesMixer/";

        private static T Find<T>(string path) where T : Component
        {
            return RackConsole.Find(path, true).GetComponent<T>();
        }

        /// <summary>
        /// The type argument only picks which mixer UI component on Canvas/MIXERS supplies its
        /// audioMixer field. Asserting that GetFloat returns true makes a name that is not exposed
        /// fail the test instead of reading a default value.
        /// </summary>
        private static float Parameter<T>(string name) where T : Component
        {
            AudioMixer mixer = (AudioMixer)SceneBuilder.Get(Find<T>("Canvas/MIXERS"), "audioMixer");
            Assert.True(mixer.GetFloat(name, out float value));
            return value;
        }

        private static AudioSource[] Metre(string bus)
        {
            // Null slots are dropped, so comparing the result with Assert.Equal checks the count
            // and order of real sources only.
            return Find<AudioMetre>(bus + "/Meter").audioSources.Where(source => source != null).ToArray();
        }

        private static TestScene Scene(params string[] modules)
        {
            TestScene scene = new TestScene().Start();
            foreach (string type in modules)
            {
                // Each type name completes a button name, so "Ndi" clicks
                // Canvas/AddModule/_buttonAddModuleNdi; modules are added in argument order, which
                // fixes their ModulesData indices.
                scene.Do("click Canvas/_buttonAddModule", "click Canvas/AddModule/_buttonAddModule" + type);
            }
            return scene;
        }

        [Fact]
        public void ModuleAudioGoesToTheChosenBusAndAutoMuteRampsIt()
        {
            using TestScene scene = Scene("Ndi", "MediaPlayerRenderHeads", "Bmd");
            ProjectData project = scene.Rack.ProjectUI.ProjectData;
            // Index 2 is bus 3, since the fader test below shows bus 2 stored at index 1. These
            // values are written straight into the data before any module is routed to that bus.
            project.SliderAudiolevel[2] = -12f;
            project.DelayAudioLevel[2] = 40f;
            Engine.Run(1.5f);
            AudioSource ndi = Find<AudioSource>(Ndi + "NdiInputUI/NdiReceiver");
            AudioSource deckLink = Find<BmdInputUI>(Bmd + "BmdInputUI")._deckLinkHolder.GetComponent<AudioSource>();
            AudioSource[] players = project.ModulesData[1].ModuleUI.GetComponentsInChildren<RenderHeads.Media.AVProVideo.MediaPlayer>().Select(player => player.AudioSource).ToArray();
            // Every module starts on bus 1. The expected order (ndi, then the player's sources,
            // then deckLink) follows the order the modules were added, and a sequence comparison
            // checks that order.
            Assert.Equal(players.Prepend(ndi).Append(deckLink), Metre(Soft + "Bus 1"));

            // The dropdown value is the bus number here, because value 0 is the "-" entry (see the
            // next test), so 3 and 4 give the groups "Audio 3" and "Audio 4".
            scene.Do("click " + Ndi + "_buttonModuleSettings", "choose " + Ndi + "_ModuleSettingsPopUp/_dropdownAudioBus 3", "click " + Bmd + "_buttonModuleSettings", "choose " + Bmd + "_ModuleSettingsPopUp/_dropdownAudioBus 4");
            Assert.Equal(new[] { "Audio 3", "Audio 4", "Audio 1" }, new[] { ndi, deckLink, players[0] }.Select(source => source.outputAudioMixerGroup.name));
            Assert.Equal(players, Metre(Soft + "Bus 1"));
            // Once moved, each source leaves bus 1's meter, and buses 3 and 4 each hold exactly
            // one source.
            Assert.Equal((ndi, deckLink), (Metre(Soft + "Bus 3").Single(), Metre(Soft + "Bus 4").Single()));
            // The -12 and 40 placed at index 2 before the move now show on bus 3's fader and on
            // the exposed parameters Audio3 and AudioDelai3.
            Assert.Equal((-12f, -12f, 40f), (Find<Slider>(Soft + "Bus 3/Fader").value, Parameter<AudioMixerUI>("Audio3"), Parameter<AudioMixerUI>("AudioDelai3")));

            // NDI is selected with auto mute on, then the media player strip is selected, and the
            // 0.3 s wait lets the mute ramp finish.
            scene.Do("toggle " + Ndi + "_toggleModule on", "toggle " + Ndi + "_autoMute on", "toggle " + Strips + "New Mediaplayer/_toggleModule on", "wait 0.3");
            // The mixer parameter falls to -80 while the project keeps -12, so the stored level
            // survives the mute.
            Assert.Equal((-80f, -12f), (Parameter<AudioMixerUI>("Audio3"), project.SliderAudiolevel[2]));
            // Selecting the NDI module again brings its bus back to the stored -12 after the same
            // wait.
            scene.Do("toggle " + Ndi + "_toggleModule on", "wait 0.3");
            Assert.Equal(-12f, Parameter<AudioMixerUI>("Audio3"));
            Assert.DoesNotContain("Exception", scene.Log.ToString());
        }

        [Fact]
        public void HardwareModeRoutesThroughTheDevicesMixerAndComesBackWithTheProject()
        {
            using TestScene scene = Scene("Ndi", "Bmd");
            ProjectData project = scene.Rack.ProjectUI.ProjectData;
            // Device arrays are indexed by device number itself: index 5 is Device 5
            // (DeviceAudio5), unlike the bus arrays, which are offset by one.
            project.DevicesSliderAudiolevel[5] = -6f;
            project.DelayDevices[5] = 30f;
            Engine.Run(2.5f);
            // Bus faults: "-" leaves the player on its bus; after a clip change one of its players has no source.
            PlaylistTests.AddPlayer(scene, "MediaPlayerRenderHeads", PlaylistTests.Clip(scene, "a", 1), PlaylistTests.Clip(scene, "b", 20, tone: true));
            scene.Do("toggle " + PlaylistTests.Strip + "MediaPlayerRenderHeads/_togglePlay on");
            // The clip info ends with "2 / 2" once the second clip, the one with a tone, is
            // playing; up to 10 s of frames are allowed.
            Assert.True(Engine.RunUntil(() => TestScene.Text(PlaylistTests.Strip + "MediaPlayerRenderHeads/_textClipInfo").EndsWith("2 / 2"), 10f));
            scene.Do("click " + PlaylistTests.Strip + "_buttonModuleSettings", "choose " + PlaylistTests.Strip + "_ModuleSettingsPopUp/_dropdownAudioBus 2");
            // The tone must show on bus 2's meter while bus 1 falls near silent, which proves the
            // player moved.
            Assert.True(Engine.RunUntil(() => Find<Slider>(Soft + "Bus 2/Meter").value > 0.2f && Find<Slider>(Soft + "Bus 1/Meter").value < 0.01f, 5f));
            scene.Do("choose " + PlaylistTests.Strip + "_ModuleSettingsPopUp/_dropdownAudioBus 0");
            // The DeckLink input started in soft mode, so it made no source of its own.
            scene.Do("click Canvas/Button VideoRack Settings", "toggle Canvas/VideoRackSettings/_mixerModeToggle off", "click " + Ndi + "_buttonModuleSettings",
                "choose " + Ndi + "_ModuleSettingsPopUp/_dropdownDevicesAudioBus 5", "click " + Bmd + "_buttonModuleSettings", "choose " + Bmd + "_ModuleSettingsPopUp/_dropdownDevicesAudioBus 2",
                "click " + PlaylistTests.Strip + "_buttonModuleSettings", "choose " + PlaylistTests.Strip + "_ModuleSettingsPopUp/_dropdownDevicesAudioBus 3");
            // The player's bus dropdown reads 2 again even though "-" was chosen, and its device
            // source is the only one on Device 3.
            Assert.Equal((2, project.ModulesData[2].ModuleUI._deviceAudioSource), (Find<TMP_Dropdown>(PlaylistTests.Strip + "_ModuleSettingsPopUp/_dropdownAudioBus").value, Metre(Devices + "Device 3").Single()));
            AudioSource ndi = Find<AudioSource>(Ndi + "NdiInputUI/NdiReceiver");
            // In hardware mode DevicesMixer is the last child of Canvas/MIXERS, which uGUI draws
            // on top, and the soft bus dropdown is locked.
            Assert.Equal((false, "DevicesMixer", false), (project.MixerSoftMode, Find<Transform>("Canvas/MIXERS").Cast<Transform>().Last().name, Find<TMP_Dropdown>(Ndi + "_ModuleSettingsPopUp/_dropdownAudioBus").interactable));
            Assert.Equal(("DeviceAudio5", ndi), (ndi.outputAudioMixerGroup.name, Metre(Devices + "Device 5").Single()));
            Assert.Equal("DeviceAudio2", Metre(Devices + "Device 2").Single().outputAudioMixerGroup.name);
            // The -6 and 30 put at index 5 before startup reach Device 5's fader and the
            // parameters DeviceAudio5 and DeviceAudioDelai5.
            Assert.Equal((-6f, -6f, 30f), (Find<Slider>(Devices + "Device 5/Fader").value, Parameter<DevicesMixerUI>("DeviceAudio5"), Parameter<DevicesMixerUI>("DeviceAudioDelai5")));

            string folder = Path.Combine(scene.Folder, "Documents", ProjectUI.DefaultFolderName);
            // Each queued answer satisfies the next file dialog: a folder for saving here, and a
            // file path for loading further on.
            Engine.DialogAnswers.Enqueue(new[] { folder });
            // The project is saved while still in hardware mode; switching to soft mode happens
            // only after the save.
            scene.Do("click Canvas/Project/_buttonSaveProject", "click Canvas/Button VideoRack Settings", "toggle Canvas/VideoRackSettings/_mixerModeToggle on");
            // SoftMixer is now the last child, so it is drawn on top.
            Assert.Equal("SoftMixer", Find<Transform>("Canvas/MIXERS").Cast<Transform>().Last().name);
            // Back in soft mode the player is heard on its bus again.
            scene.Do("click " + PlaylistTests.Strip + "_buttonModuleSettings", "choose " + PlaylistTests.Strip + "_ModuleSettingsPopUp/_dropdownAudioBus 3");
            Assert.True(Engine.RunUntil(() => Find<Slider>(Soft + "Bus 3/Meter").value > 0.2f, 5f));
            Assert.NotNull(RackConsole.Find("Canvas/AudioMasterSlider", false));
            Engine.DialogAnswers.Enqueue(new[] { Path.Combine(folder, "New Project.vvb") });
            scene.Do("click Canvas/Project/_buttonLoadProject", "wait 2.5");
            // The receiver is looked up again after the load instead of reusing the earlier
            // reference.
            ndi = Find<AudioSource>(Ndi + "NdiInputUI/NdiReceiver");
            // The saved hardware mode comes back with the project, even though soft mode was on
            // before loading; the master slider also disappears.
            Assert.Equal((false, true), (scene.Rack.ProjectUI.ProjectData.MixerSoftMode, Find<Toggle>(Mixers + "HardwareMode").isOn));
            Assert.Null(RackConsole.Find("Canvas/AudioMasterSlider", false));
            Assert.Equal(("DeviceAudio5", ndi), (ndi.outputAudioMixerGroup.name, Metre(Devices + "Device 5").Single()));
            Assert.DoesNotContain("Exception", scene.Log.ToString());
        }

        [Fact]
        public void ModulesBuiltInHardwareModeOrSavedOnNoBusSelectAndLoadInSoftMode()
        {
            // Built in hardware mode, a module's bus dropdown stays on "-" when soft mode comes back.
            using TestScene scene = Scene();
            scene.Do("click Canvas/Button VideoRack Settings", "toggle Canvas/VideoRackSettings/_mixerModeToggle off", "click Canvas/_buttonAddModule",
                "click Canvas/AddModule/_buttonAddModuleNdi", "click Canvas/_buttonAddModule", "click Canvas/AddModule/_buttonAddModuleMediaPlayerRenderHeads", "wait 2.5");
            scene.Do("toggle Canvas/VideoRackSettings/_mixerModeToggle on", "toggle " + Ndi + "_toggleModule on", "wait 0.3");
            // Selecting the NDI module still works although its bus dropdown was left on "-".
            Assert.Same(scene.Rack.ProjectUI.ProjectData.ModulesData[0], scene.Rack.ProjectUI.ProjectData.ModuleSelected);
            Assert.DoesNotContain("Exception", scene.Log.ToString());

            // A project saved with the module on "-" opens with it on bus 1.
            string folder = Path.Combine(scene.Folder, "Documents", ProjectUI.DefaultFolderName);
            string file = Path.Combine(folder, "New Project.vvb");
            Engine.DialogAnswers.Enqueue(new[] { folder });
            scene.Do("click Canvas/Project/_buttonSaveProject");
            ProjectData saved = XmlFileOperation.Deserialize<ProjectData>(file);
            // The file is edited so the module has AudioBus 0 (the "-" entry) and is written back
            // before it is loaded.
            saved.ModulesData[0].AudioBus = 0;
            XmlFileOperation.Serialize(saved, file, true);
            Engine.DialogAnswers.Enqueue(new[] { file });
            scene.Do("click Canvas/Project/_buttonLoadProject", "wait 2.5");
            // The NDI source is the first one on bus 1's meter after loading.
            Assert.Equal(Find<AudioSource>(Ndi + "NdiInputUI/NdiReceiver"), Metre(Soft + "Bus 1").First());
            Assert.DoesNotContain("Exception", scene.Log.ToString());
        }

        [Fact]
        public void FadersAndDelaysSetTheMixersAndAreSavedDoubleClickResetsAFader()
        {
            using TestScene scene = Scene();
            ProjectData project = scene.Rack.ProjectUI.ProjectData;
            scene.Do("slide Canvas/AudioMasterSlider -6", "slide " + Soft + "Bus 2/Fader -20", "click " + Mixers + "_busSettingPopUpSettings",
                "slide " + Mixers + "_busSettingPopUpWindow/Bus 2/Delay 250");
            // Bus 2 maps to Audio2 and AudioDelai2 in the mixer, and to index 1 in the project
            // arrays.
            Assert.Equal((-6f, -20f, 250f), (Parameter<AudioMixerUI>("MasterVolume"), Parameter<AudioMixerUI>("Audio2"), Parameter<AudioMixerUI>("AudioDelai2")));
            Assert.Equal((-6f, -20f, 250f), (project.MasterAudioLevel, project.SliderAudiolevel[1], project.DelayAudioLevel[1]));
            // The master label shows -6 as "-06", with the sign and two digits; the delay shows as
            // "250".
            Assert.Equal(("-06", "250"), (Find<TMP_Text>("Canvas/AudioMasterSlider/Value").text, Find<TMP_Text>(Mixers + "_busSettingPopUpWindow/Bus 2/Value").text));

            // Two clicks in a row on a fader act as a double click, which resets it to 0 dB.
            scene.Do("click " + Soft + "Bus 2/Fader", "click " + Soft + "Bus 2/Fader", "click Canvas/AudioMasterSlider", "click Canvas/AudioMasterSlider");
            // Right after the double click the level lies strictly between -20 and 0, so the reset
            // ramps instead of jumping.
            Assert.InRange(Parameter<AudioMixerUI>("Audio2"), -19.9f, -0.1f);
            scene.Do("wait 0.6");
            // After 0.6 s both the bus 2 fader and the master have reached 0, in the mixer and in
            // the project data alike.
            Assert.Equal((0f, 0f, 0f, 0f), (Parameter<AudioMixerUI>("Audio2"), project.SliderAudiolevel[1], Parameter<AudioMixerUI>("MasterVolume"), project.MasterAudioLevel));

            // In hardware mode the delay popup opens as _busSettingPopUpWindowDevice, with one
            // Delay slider per device.
            scene.Do("click " + Mixers + "_busSettingPopUpWindow/Close", "click Canvas/Button VideoRack Settings", "toggle Canvas/VideoRackSettings/_mixerModeToggle off",
                "slide " + Devices + "Device 4/Fader -10", "click " + Mixers + "_busSettingPopUpSettings", "slide " + Mixers + "_busSettingPopUpWindowDevice/Device 4/Delay 80");
            Assert.Equal((-10f, 80f, -10f, 80f), (Parameter<DevicesMixerUI>("DeviceAudio4"), Parameter<DevicesMixerUI>("DeviceAudioDelai4"), project.DevicesSliderAudiolevel[4], project.DelayDevices[4]));

            string folder = Path.Combine(scene.Folder, "Documents", ProjectUI.DefaultFolderName);
            Engine.DialogAnswers.Enqueue(new[] { folder });
            // Device 4's fader is moved to -3 after the -10 check, so the file must hold the
            // latest value; bus 2's delay of 250, set earlier, must still be saved.
            scene.Do("slide " + Devices + "Device 4/Fader -3", "click Canvas/Project/_buttonSaveProject");
            ProjectData saved = XmlFileOperation.Deserialize<ProjectData>(Path.Combine(folder, "New Project.vvb"));
            Assert.Equal((250f, -3f, 80f), (saved.DelayAudioLevel[1], saved.DevicesSliderAudiolevel[4], saved.DelayDevices[4]));
        }

        [Fact]
        public void MetersRestAtTheFloorInSilenceAndTheBusFaderSetsItsSourcesVolumeInDecibels()
        {
            using TestScene scene = Scene("Ndi", "Bmd");
            Engine.Run(1.5f);
            scene.Do("slide " + Soft + "Bus 1/Fader -20", "slide " + Bmd + "BmdInputUI/_sliderVolume 0");
            // -20 dB gives 10^(-20/20) = 0.1 as the source volume, compared to 4 decimal places.
            Assert.Equal(0.1f, Find<AudioSource>(Ndi + "NdiInputUI/NdiReceiver").volume, 4);
            // With no signal, the bus meter and both master meters sit at exactly 0.
            Assert.Equal((0f, 0f, 0f), (Find<Slider>(Soft + "Bus 1/Meter").value, Find<Slider>(Soft + "MasterVuMetre/Meter").value, Find<Slider>(Devices + "DevicesMasterVuMetre/Meter").value));
            // A DeckLink volume of 0 shows the mute icon, and 0.5 switches it back to the plain
            // volume icon.
            Assert.Equal("VolumeMute", Find<Image>(Bmd + "BmdInputUI/_sliderVolume/_icon").sprite.name);
            scene.Do("slide " + Bmd + "BmdInputUI/_sliderVolume 0.5");
            Assert.Equal("Volume", Find<Image>(Bmd + "BmdInputUI/_sliderVolume/_icon").sprite.name);

            // A clip's tone moves its bus meter and the master; paused, the meter falls back to the floor.
            PlaylistTests.AddPlayer(scene, "MediaPlayerRenderHeads", PlaylistTests.Clip(scene, "a", 10, tone: true));
            scene.Do("toggle " + PlaylistTests.Strip + "MediaPlayerRenderHeads/_togglePlay on");
            Assert.True(Engine.RunUntil(() => Find<Slider>(Soft + "Bus 1/Meter").value > 0.2f && Find<Slider>(Soft + "MasterVuMetre/Meter").value > 0.2f, 10f));
            scene.Do("toggle " + PlaylistTests.Strip + "MediaPlayerRenderHeads/_togglePause on");
            // Pausing must bring bus 1's meter below 0.01 within 10 s.
            Assert.True(Engine.RunUntil(() => Find<Slider>(Soft + "Bus 1/Meter").value < 0.01f, 10f));
        }
    }
}
