// The module prefabs the Resources folder would hold: a strip per module type with the panels its
// ModuleUI initializes, the list row, the grid tiles and their state icons.
using System.Collections.Generic;
using System.Linq;
using Klak.Ndi;
using RenderHeads.Media.AVProMovieCapture;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using VideoRack;
using VideoUtilities;
using static Player.SceneBuilder;
using ModuleTypeList = VideoRack.ModuleData.ModuleTypeList;

namespace Player
{
    /// <summary>
    /// Builds the module prefabs in code and registers them as resources; MainScene calls it once
    /// with the two mixers it built.
    /// </summary>
    public static class ModulePrefabs
    {
        /// <summary>
        /// Makes one strip per module type, each filled by its own panel callback, then the list
        /// row, one grid tile shared by all types and the state icons, and then registers the
        /// player, remote and timeline prefabs.
        /// </summary>
        public static void Register(AudioMixer mainMixer, AudioMixer devicesMixer)
        {
            Strip(ModuleTypeList.MediaPlayerModuleRenderHeads, mainMixer, devicesMixer, module =>
            {
                // The player's own transform is the root of its media players, and the strip's NDI
                // output panel is given the same root below.
                MediaPlayerRenderHeads player = Panel<MediaPlayerRenderHeads>(module, "MediaPlayerUI");
                player.mediaPlayersroot = player.transform;
                player._delaySlider = Node<Slider>("_delaySlider", player.transform);
                // A delay of 0 to 10 in whole steps, the same as the capture card input.
                player._delaySlider.maxValue = 10f;
                player._delaySlider.wholeNumbers = true;
                Player(player);
                Set(module, "_mediaPlayerRenderHeads", player);
                Panel<MediaLibraryUI>(module, "MediaLibraryUI");
                Panel<NdiOutputUI>(module, "_ndiOutputUI")._mediaPlayersRoot = player.transform;
                Outputs(module);
            });
            Strip(ModuleTypeList.MediaPlayerModuleVlc, mainMixer, devicesMixer, module =>
            {
                MediaPlayerVlc player = Panel<MediaPlayerVlc>(module, "MediaPlayerUI");
                // Three Vlc children named "Vlc 0" to "Vlc 2" go into the player's _player field
                // as one array.
                Set(player, "_player", Enumerable.Range(0, 3).Select(i => Node<Vlc>("Vlc " + i, player.transform)).ToArray());
                // Each picture slider is named after its field and given a range. Hue runs from
                // -180 to 180; gamma starts at 0.01, not 0.
                foreach ((string field, float min, float max) in new[] { ("_sliderContrast", 0f, 2f), ("_sliderBrightness", 0f, 2f), ("_sliderHue", -180f, 180f),
                    ("_sliderSaturation", 0f, 3f), ("_sliderGamma", 0.01f, 10f) })
                {
                    Slider slider = Node<Slider>(field, player.transform);
                    slider.minValue = min;
                    slider.maxValue = max;
                    Set(player, field, slider);
                }
                Player(player);
                Panel<MediaLibraryUI>(module, "MediaLibraryUI");
                Outputs(module);
            });
            Strip(ModuleTypeList.NdiModule, mainMixer, devicesMixer, module =>
            {
                // The receiver, its delay component and the echo filter share one object. That
                // object also becomes the module's NDI source.
                NdiInputUI input = Panel<NdiInputUI>(module, "_ndiInputUI");
                input._ndiReceiver = Node<NdiReceiver>("NdiReceiver", input.transform);
                NdiDelayAudio delay = input._ndiReceiver.gameObject.AddComponent<NdiDelayAudio>();
                Set(delay, "_ndiReceiver", input._ndiReceiver);
                Set(delay, "_echoFilter", input._ndiReceiver.gameObject.AddComponent<AudioEchoFilter>());
                module._ndiSource = input._ndiReceiver.gameObject;
                Recorder(module);
                Outputs(module);
            });
            Strip(ModuleTypeList.BmdInputModule, mainMixer, devicesMixer, module =>
            {
                BmdInputUI input = Panel<BmdInputUI>(module, "_bmdInputUI");
                Set(input, "_sliderVolume", Node<Slider>("_sliderVolume", input.transform));
                // The mute icon component sits on the volume slider and gets two named sprites
                // with no image.
                VolumeMuteIcon volumeIcon = ((Slider)Get(input, "_sliderVolume")).gameObject.AddComponent<VolumeMuteIcon>();
                Set(volumeIcon, "_volumeIcon", new Sprite { name = "Volume" });
                Set(volumeIcon, "_volumeIconMute", new Sprite { name = "VolumeMute" });
                // A delay of 0 to 10 in whole steps.
                input._delaySlider = Node<Slider>("_delaySlider", input.transform);
                input._delaySlider.maxValue = 10f;
                input._delaySlider.wholeNumbers = true;
                Recorder(module);
                // The NDI output of a capture card strip gets its input panel; the media player
                // strip's NDI output gets its media player root instead.
                Panel<NdiOutputUI>(module, "_ndiOutputUI")._bmdInputUI = input;
                Outputs(module);
            });
            Strip(ModuleTypeList.DirectShowModule, mainMixer, devicesMixer, module =>
            {
                Panel<DirectShowInputUI>(module, "_directShowInputUI");
                Recorder(module);
                // Only the player and capture card modules add their sender: this one holds it.
                NdiOutputUI ndiOutput = Panel<NdiOutputUI>(module, "_ndiOutputUI");
                ndiOutput._ndiSender = Node<NdiSender>("NdiSender", ndiOutput.transform);
                // The sender starts disabled.
                ndiOutput._ndiSender.enabled = false;
                Outputs(module);
            });
            // The three remote module types get a single panel each, with no recorder and no
            // outputs; the Hyperdeck panel is filled further by RemotePrefabs.
            Strip(ModuleTypeList.HyperdeckModule, mainMixer, devicesMixer, module => RemotePrefabs.Hyperdeck(Panel<HyperdeckRemoteUI>(module, "HyperdeckRemoteUI")));
            Strip(ModuleTypeList.VideoRackModule, mainMixer, devicesMixer, module => Panel<VideoRackRemoteUI>(module, "_videoRackRemoteUI"));
            Strip(ModuleTypeList.VideohubModule, mainMixer, devicesMixer, module => Panel<VideohubRemoteUI>(module, "_videohubRemoteUI"));

            GameObject row = Prefab("Master/ModuleListItem");
            row.AddComponent<Toggle>();
            FillWidgets(row.AddComponent<ModuleListItemUI>());
            // A single tile object is created under the first type's path, "Modules/" + the
            // RenderHeads player's PrefabName + "GridItem". The loop below registers that same
            // object under every other type's path, so all eight types share one grid tile.
            GameObject tile = Prefab("Modules/" + Types().First().PrefabName + "GridItem");
            tile.AddComponent<Toggle>();
            FillWidgets(tile.AddComponent<ModuleGridItemUI>());
            foreach (ModuleTypeList.ModuleType type in Types().Skip(1))
            {
                Resources.Register("Modules/" + type.PrefabName + "GridItem", tile);
            }
            // Eight state icon prefabs, each just an Image.
            foreach (string state in new[] { "Playing", "Recording", "Paused", "Seeking", "Disconnected", "Connected", "Error", "Stopped" })
            {
                Prefab("GridView/StateIcon" + state).AddComponent<Image>();
            }
            PlayerPrefabs.Register();
            RemotePrefabs.Register();
            TimelinePrefabs.Register();
        }

        /// <summary>
        /// The eight module types in a fixed order. Register relies on the first one being the
        /// RenderHeads player when it names the shared grid tile.
        /// </summary>
        private static IEnumerable<ModuleTypeList.ModuleType> Types()
        {
            return new[]
            {
                ModuleTypeList.MediaPlayerModuleRenderHeads, ModuleTypeList.MediaPlayerModuleVlc, ModuleTypeList.NdiModule, ModuleTypeList.BmdInputModule,
                ModuleTypeList.DirectShowModule, ModuleTypeList.HyperdeckModule, ModuleTypeList.VideoRackModule, ModuleTypeList.VideohubModule
            };
        }

        /// <summary>
        /// The strip's ModuleUI gets both mixers and an AudioSource on the strip. The panels
        /// callback runs before the settings popup is built and before FillWidgets and FillAll.
        /// </summary>
        private static void Strip(ModuleTypeList.ModuleType type, AudioMixer mainMixer, AudioMixer devicesMixer, System.Action<ModuleUI> panels)
        {
            GameObject strip = Prefab("Modules/" + type.PrefabName);
            ModuleUI module = strip.AddComponent<ModuleUI>();
            module._audioMixer = mainMixer;
            module._devicesAudioMixer = devicesMixer;
            module._deviceAudioSource = strip.AddComponent<AudioSource>();
            panels(module);
            // The settings popup is created inactive and holds six widgets, each named after the
            // ModuleUI field it fills.
            GameObject settings = Node("_ModuleSettingsPopUp", strip.transform, false);
            Set(module, "_ModuleSettingsPopUp", settings);
            foreach ((System.Type widget, string field) in new[] { (typeof(TMP_Dropdown), "_dropdownMonitorSource"), (typeof(TMP_InputField), "_inputFieldRouterInput"),
                (typeof(TMP_Dropdown), "_dropdownNdiSource"), (typeof(TMP_Dropdown), "_dropdownTCSource"), (typeof(TMP_Dropdown), "_dropdownAudioBus"), (typeof(TMP_Dropdown), "_dropdownDevicesAudioBus") })
            {
                Set(module, field, Widget(widget, field, settings.transform));
            }
            // The bus options line up with MainScene's groups: main bus index 5 is "Audio 5" after
            // "-" at index 0, and device bus index 5 is "DeviceAudio5".
            FillWidgets(module);
            ((TMP_Dropdown)Get(module, "_dropdownAudioBus")).AddOptions(new List<string> { "-" }.Concat(Enumerable.Range(1, MainScene.AudioBuses).Select(bus => "Audio " + bus)).ToList());
            ((TMP_Dropdown)Get(module, "_dropdownDevicesAudioBus")).AddOptions(Enumerable.Range(0, MainScene.DeviceBuses).Select(bus => "DeviceAudio" + bus).ToList());
            // MediaLibraryUI components are looked up after FillAll, including inactive ones. Only
            // the two media player strips add one, and each gets a persistent refresh listener.
            FillAll(strip);
            foreach (MediaLibraryUI library in strip.GetComponentsInChildren<MediaLibraryUI>(true))
            {
                UnityEventTools.AddPersistentListener(library.refreshMedialib.onClick, library.UpdateMediaFileList);
            }
        }

        /// <summary>
        /// A panel of the strip: a child object with the component, set in ModuleUI's field.
        /// </summary>
        private static T Panel<T>(ModuleUI module, string field) where T : MonoBehaviour
        {
            // The child object takes the component type's name, for example "RecorderUI".
            T panel = Node<T>(typeof(T).Name, module.transform);
            Set(module, field, panel);
            return panel;
        }

        /// <summary>
        /// Shared by both media player types. The player is its own MediaPlayer; the clip editor
        /// and the settings panel start inactive, and each holds the player back in _mediaPlayerUI.
        /// </summary>
        private static void Player(MediaPlayerUI.MediaPlayerBase player)
        {
            player.MediaPlayer = player;
            player.ClipEditor = Node<MediaPlayerClipEditorUI>("ClipEditor", player.transform, false);
            Set(player.ClipEditor, "_mediaPlayerUI", player);
            MediaPlayerSettingsUI settings = Node<MediaPlayerSettingsUI>("Settings", player.transform, false);
            Set(settings, "_mediaPlayerUI", player);
            Set(player, "_mediaPlayerSettings", settings);
            // The playlist scroll view's content is both the playlist transform and the toggle
            // group for its clips.
            ToggleGroup clips = ScrollView<ToggleGroup>("PlayList", player.transform);
            Set(player, "_transformPlayList", clips.transform);
            Set(player, "_toggleGroupClips", clips);
            // The save popup starts inactive with four widgets, while the button that opens it is
            // forced active.
            GameObject savePopUp = Node("_savePlaylistPopUp", player.transform, false);
            Set(player, "_savePlaylistPopUp", savePopUp);
            foreach ((System.Type type, string field) in new[] { (typeof(TMP_InputField), "_inputFieldPlaylistName"), (typeof(Button), "_buttonBrowsePlaylistPath"),
                (typeof(TMP_Text), "_textPlaylistPath"), (typeof(Button), "_buttonSavePlaylist") })
            {
                Set(player, field, Widget(type, field, savePopUp.transform));
            }
            Button openSavePopUp = (Button)Widget(typeof(Button), "_buttonOpenSavePlaylistPopUp", player.transform);
            openSavePopUp.gameObject.SetActive(true);
            Set(player, "_buttonOpenSavePlaylistPopUp", openSavePopUp);
            // The five transport toggles share a group that may have none on.
            ToggleGroup transport = Node<ToggleGroup>("Transport", player.transform);
            transport.allowSwitchOff = true;
            foreach (string field in new[] { "_togglePlay", "_togglePause", "_toggleStop", "_toggleFastBackward", "_toggleFastForward" })
            {
                Toggle toggle = (Toggle)Widget(typeof(Toggle), field, player.transform);
                toggle.group = transport;
                Set(player, field, toggle);
            }
            // _togglePlay is found by its object name, so the Widget call above must have named
            // the toggle after its field.
            Node<ImageBlinking>("Blink", player.transform.Find("_togglePlay"));
            FillWidgets(player.ClipEditor);
            ((RawImage)Get(player.ClipEditor, "_editorDisplay")).texture = new Texture2D(1600, 900);
        }

        /// <summary>
        /// A recorder panel with capture from texture and audio capture components. Its record and
        /// stop toggles are read after FillWidgets, so FillWidgets has to run first.
        /// </summary>
        private static void Recorder(ModuleUI module)
        {
            RecorderUI recorder = Panel<RecorderUI>(module, "_recorderUI");
            Set(recorder, "_captureFromTexture", recorder.gameObject.AddComponent<CaptureFromTexture>());
            recorder.gameObject.AddComponent<UnityAudioCapture>();
            // Record and Stop share a group: turning one on turns the other off.
            FillWidgets(recorder);
            ToggleGroup recordStop = Node<ToggleGroup>("RecordStop", recorder.transform);
            // With allowSwitchOff, both toggles may be off at the same time.
            recordStop.allowSwitchOff = true;
            foreach (string field in new[] { "_toggleButtonRecord", "_toggleButtonStopRecord" })
            {
                ((Toggle)Get(recorder, field)).group = recordStop;
            }
        }

        private static void Outputs(ModuleUI module)
        {
            // Every strip that calls Outputs gets a BMD output and a display output.
            Panel<BmdOutputUI>(module, "_bmdOutputUI");
            // The display output's full-screen image sits on a root canvas of its own, apart from the interface's.
            Set(Panel<DisplayOutputUI>(module, "_displayOutputUI"), "_fullscreenMonitorDisplay",
                Node<RawImage>("_fullscreenMonitorDisplay", Node<Canvas>("FullscreenDisplay " + module.name, null).transform));
            // Only strips whose panels added an NdiOutputUI before this call find one here: the
            // RenderHeads player, capture card and DirectShow strips. Those get NDI resources and
            // a 1920 x 1080 test card texture. Inactive children are searched too.
            NdiOutputUI ndiOutput = module.GetComponentInChildren<NdiOutputUI>(true);
            if (ndiOutput != null)
            {
                Set(ndiOutput, "_resources", ScriptableObject.CreateInstance<NdiResources>());
                ndiOutput._outputTexture_Mire = new Texture2D(1920, 1080);
            }
        }
    }
}
