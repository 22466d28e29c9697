using System.IO;
using System.Linq;
using Player;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using XmlUtilities;
using Xunit;

namespace VideoRack.Tests
{
    public class AudioTests
    {
        private const string Strips = "Canvas/_canvasModuleViewList/Strips View/Viewport/Strips/";
        private const string Mixers = "Canvas/MIXERS/";

        private static T Find<T>(string path) where T : Component
        {
            return RackConsole.Find(path, true).GetComponent<T>();
        }

        private static float Parameter(AudioMixer mixer, string name)
        {
            Assert.True(mixer.GetFloat(name, out float value));
            return value;
        }

        private static AudioSource[] Metre(string path)
        {
            return Find<AudioMetre>(Mixers + path + "/Meter").audioSources.Where(source => source != null).ToArray();
        }

        private static void AddModules(TestScene scene, params string[] types)
        {
            foreach (string type in types)
            {
                scene.Do("click Canvas/_buttonAddModule", "click Canvas/AddModule/_buttonAddModule" + type);
            }
        }

        [Fact]
        public void ModuleAudioGoesToTheChosenBusAndAutoMuteRampsIt()
        {
            using TestScene scene = new TestScene().Start();
            ProjectData project = scene.Rack.ProjectUI.ProjectData;
            project.SliderAudiolevel[2] = -12f;
            project.DelayAudioLevel[2] = 40f;
            AddModules(scene, "Ndi", "MediaPlayerRenderHeads", "Bmd");
            Engine.Run(1.5f);
            AudioSource ndi = Find<AudioSource>(Strips + "New NDI/NdiInputUI/NdiReceiver");
            AudioSource deckLink = project.ModulesData[2].ModuleUI.GetComponentInChildren<BmdInputUI>()._deckLinkHolder.GetComponent<AudioSource>();
            AudioSource[] players = project.ModulesData[1].ModuleUI.GetComponentsInChildren<RenderHeads.Media.AVProVideo.MediaPlayer>().Select(player => player.AudioSource).ToArray();
            Assert.Equal(new[] { ndi }.Concat(players).Append(deckLink), Metre("SoftMixer/Bus 1"));

            scene.Do("click " + Strips + "New NDI/_buttonModuleSettings", "choose " + Strips + "New NDI/_dropdownAudioBus 3",
                "click " + Strips + "New BMD/_buttonModuleSettings", "choose " + Strips + "New BMD/_dropdownAudioBus 4");
            AudioMixer mixer = Find<AudioMixerUI>("Canvas/MIXERS").audioMixer;
            Assert.Equal(new[] { "Audio 3", "Audio 4", "Audio 1" }, new[] { ndi, deckLink, players[0] }.Select(source => source.outputAudioMixerGroup.name));
            Assert.Equal(players, Metre("SoftMixer/Bus 1"));
            Assert.Equal(new[] { ndi }, Metre("SoftMixer/Bus 3"));
            Assert.Equal(new[] { deckLink }, Metre("SoftMixer/Bus 4"));
            Assert.Equal((-12f, -12f, 40f), (Find<Slider>(Mixers + "SoftMixer/Bus 3/Fader").value, Parameter(mixer, "Audio3"), Parameter(mixer, "AudioDelai3")));

            // Auto-mute: deselecting the module ramps its bus down to -80 dB, selecting it ramps it back.
            scene.Do("toggle " + Strips + "New NDI/_toggleModule on", "toggle " + Strips + "New NDI/_autoMute on",
                "toggle " + Strips + "New Mediaplayer/_toggleModule on", "wait 0.3");
            Assert.Equal((-80f, -12f), (Parameter(mixer, "Audio3"), project.SliderAudiolevel[2]));
            scene.Do("toggle " + Strips + "New NDI/_toggleModule on", "wait 0.3");
            Assert.Equal(-12f, Parameter(mixer, "Audio3"));
            Assert.DoesNotContain("Exception", scene.Log.ToString());
        }

        [Fact]
        public void HardwareModeRoutesThroughTheDevicesMixerAndComesBackWithTheProject()
        {
            using TestScene scene = new TestScene().Start();
            ProjectData project = scene.Rack.ProjectUI.ProjectData;
            project.DevicesSliderAudiolevel[5] = -6f;
            project.DelayDevices[5] = 30f;
            AddModules(scene, "Ndi", "Bmd");
            Engine.Run(2.5f);
            // The DeckLink input started in soft mode: it is routed through its holder's source.
            scene.Do("click Canvas/Button VideoRack Settings", "toggle Canvas/VideoRackSettings/_mixerModeToggle off",
                "click " + Strips + "New NDI/_buttonModuleSettings", "choose " + Strips + "New NDI/_dropdownDevicesAudioBus 5",
                "click " + Strips + "New BMD/_buttonModuleSettings", "choose " + Strips + "New BMD/_dropdownDevicesAudioBus 2");
            AudioMixer devices = Find<DevicesMixerUI>("Canvas/MIXERS").audioMixer;
            AudioSource ndi = Find<AudioSource>(Strips + "New NDI/NdiInputUI/NdiReceiver");
            Assert.Equal((false, 5), (project.MixerSoftMode, project.ModulesData[0].DevAudioBus));
            Assert.Equal("DevicesMixer", Find<Transform>("Canvas/MIXERS").Cast<Transform>().Last().name);
            Assert.Null(RackConsole.Find("Canvas/Imagemask", false));
            Assert.Equal((false, true), (Find<TMPro.TMP_Dropdown>(Strips + "New NDI/_dropdownAudioBus").interactable, Find<TMPro.TMP_Dropdown>(Strips + "New NDI/_dropdownDevicesAudioBus").interactable));
            Assert.Equal("DeviceAudio5", ndi.outputAudioMixerGroup.name);
            Assert.Equal(new[] { ndi }, Metre("DevicesMixer/Device 5"));
            Assert.Equal("DeviceAudio2", Metre("DevicesMixer/Device 2").Single().outputAudioMixerGroup.name);
            Assert.Equal((-6f, -6f, 30f), (Find<Slider>(Mixers + "DevicesMixer/Device 5/Fader").value, Parameter(devices, "DeviceAudio5"), Parameter(devices, "DeviceAudioDelai5")));

            // Saved in hardware mode, switched back to soft, then opened: the project's mode returns.
            string folder = Path.Combine(scene.Folder, "Documents", "Vestal");
            Engine.DialogAnswers.Enqueue(new[] { folder });
            scene.Do("click Canvas/Project/_buttonSaveProject", "click Canvas/Button VideoRack Settings", "toggle Canvas/VideoRackSettings/_mixerModeToggle on");
            Assert.Equal("SoftMixer", Find<Transform>("Canvas/MIXERS").Cast<Transform>().Last().name);
            Assert.NotNull(RackConsole.Find("Canvas/AudioMasterSlider", false));
            Engine.DialogAnswers.Enqueue(new[] { Path.Combine(folder, "New Project.vvb") });
            scene.Do("click Canvas/Project/_buttonLoadProject", "wait 2.5");
            ndi = Find<AudioSource>(Strips + "New NDI/NdiInputUI/NdiReceiver");
            Assert.Equal((false, true, false), (scene.Rack.ProjectUI.ProjectData.MixerSoftMode, Find<Toggle>(Mixers + "HardwareMode").isOn, Find<Toggle>(Mixers + "SoftMode").isOn));
            Assert.Null(RackConsole.Find("Canvas/AudioMasterSlider", false));
            Assert.Equal("DeviceAudio5", ndi.outputAudioMixerGroup.name);
            Assert.Equal(new[] { ndi }, Metre("DevicesMixer/Device 5"));
            Assert.DoesNotContain("Exception", scene.Log.ToString());
        }

        [Fact]
        public void FadersAndDelaysSetTheMixersAndAreSavedDoubleClickResetsAFader()
        {
            using TestScene scene = new TestScene().Start();
            ProjectData project = scene.Rack.ProjectUI.ProjectData;
            AudioMixer mixer = Find<AudioMixerUI>("Canvas/MIXERS").audioMixer;
            AudioMixer devices = Find<DevicesMixerUI>("Canvas/MIXERS").audioMixer;
            scene.Do("slide Canvas/AudioMasterSlider -6", "slide " + Mixers + "SoftMixer/Bus 2/Fader -20",
                "click " + Mixers + "_busSettingPopUpSettings", "slide " + Mixers + "_busSettingPopUpWindow/Bus 2/Delay 250");
            Assert.Equal((-6f, -20f, 250f), (Parameter(mixer, "MasterVolume"), Parameter(mixer, "Audio2"), Parameter(mixer, "AudioDelai2")));
            Assert.Equal((-6f, -20f, 250f), (project.MasterAudioLevel, project.SliderAudiolevel[1], project.DelayAudioLevel[1]));
            Assert.Equal(("-06", "250"), (Find<TMPro.TMP_Text>("Canvas/AudioMasterSlider/Value").text, Find<TMPro.TMP_Text>(Mixers + "_busSettingPopUpWindow/Bus 2/Value").text));

            scene.Do("click " + Mixers + "SoftMixer/Bus 2/Fader", "click " + Mixers + "SoftMixer/Bus 2/Fader", "click Canvas/AudioMasterSlider", "click Canvas/AudioMasterSlider");
            Assert.InRange(Parameter(mixer, "Audio2"), -19.9f, -0.1f);
            scene.Do("wait 0.6");
            Assert.Equal((0f, 0f, 0f, 0f), (Parameter(mixer, "Audio2"), project.SliderAudiolevel[1], Parameter(mixer, "MasterVolume"), project.MasterAudioLevel));

            scene.Do("click " + Mixers + "_busSettingPopUpWindow/Close", "click Canvas/Button VideoRack Settings", "toggle Canvas/VideoRackSettings/_mixerModeToggle off",
                "slide " + Mixers + "DevicesMixer/Device 4/Fader -10", "click " + Mixers + "_busSettingPopUpSettings", "slide " + Mixers + "_busSettingPopUpWindowDevice/Device 4/Delay 80");
            Assert.Equal((-10f, 80f, -10f, 80f), (Parameter(devices, "DeviceAudio4"), Parameter(devices, "DeviceAudioDelai4"), project.DevicesSliderAudiolevel[4], project.DelayDevices[4]));
            scene.Do("click " + Mixers + "DevicesMixer/Device 4/Fader", "click " + Mixers + "DevicesMixer/Device 4/Fader", "wait 0.6");
            Assert.Equal((0f, 0f), (Parameter(devices, "DeviceAudio4"), project.DevicesSliderAudiolevel[4]));

            string folder = Path.Combine(scene.Folder, "Documents", "Vestal");
            Engine.DialogAnswers.Enqueue(new[] { folder });
            scene.Do("slide " + Mixers + "DevicesMixer/Device 4/Fader -3", "click Canvas/Project/_buttonSaveProject");
            ProjectData saved = XmlFileOperation.Deserialize<ProjectData>(Path.Combine(folder, "New Project.vvb"));
            Assert.Equal((250f, -3f, 80f, false), (saved.DelayAudioLevel[1], saved.DevicesSliderAudiolevel[4], saved.DelayDevices[4], saved.MixerSoftMode));
        }

        [Fact]
        public void MetersRestAtTheFloorInSilenceAndTheBusFaderSetsItsSourcesVolumeInDecibels()
        {
            using TestScene scene = new TestScene().Start();
            AddModules(scene, "Ndi", "Bmd");
            Engine.Run(1.5f);
            scene.Do("slide " + Mixers + "SoftMixer/Bus 1/Fader -20", "slide " + Strips + "New BMD/BmdInputUI/_sliderVolume 0");
            Assert.Equal(0.1f, Find<AudioSource>(Strips + "New NDI/NdiInputUI/NdiReceiver").volume, 4);
            Assert.Equal((0f, 0f, 0f), (Find<Slider>(Mixers + "SoftMixer/Bus 1/Meter").value, Find<Slider>(Mixers + "SoftMixer/MasterVuMetre/Meter").value,
                Find<Slider>(Mixers + "DevicesMixer/DevicesMasterVuMetre/Meter").value));
            Assert.Equal("VolumeMute", Find<Image>(Strips + "New BMD/BmdInputUI/_sliderVolume/_icon").sprite.name);
            scene.Do("slide " + Strips + "New BMD/BmdInputUI/_sliderVolume 0.5");
            Assert.Equal("Volume", Find<Image>(Strips + "New BMD/BmdInputUI/_sliderVolume/_icon").sprite.name);
        }
    }
}
