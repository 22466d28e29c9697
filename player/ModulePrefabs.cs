// The module prefabs the Resources folder would hold: a strip per module type with the panels its
// ModuleUI initializes, the list row, the grid tiles and their state icons.
using System.Collections.Generic;
using System.Linq;
using Klak.Ndi;
using RenderHeads.Media.AVProMovieCapture;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using VideoRack;
using VideoUtilities;
using static Player.SceneBuilder;
using ModuleTypeList = VideoRack.ModuleData.ModuleTypeList;

namespace Player
{
    public static class ModulePrefabs
    {
        public static void Register(AudioMixer mainMixer, AudioMixer devicesMixer)
        {
            Strip(ModuleTypeList.MediaPlayerModuleRenderHeads, mainMixer, devicesMixer, module =>
            {
                MediaPlayerRenderHeads player = Panel<MediaPlayerRenderHeads>(module, "MediaPlayerUI");
                player.mediaPlayersroot = player.transform;
                Player(player);
                Set(module, "_mediaPlayerRenderHeads", player);
                Panel<MediaLibraryUI>(module, "MediaLibraryUI");
                Panel<NdiOutputUI>(module, "_ndiOutputUI")._mediaPlayersRoot = player.transform;
                Outputs(module);
            });
            Strip(ModuleTypeList.MediaPlayerModuleVlc, mainMixer, devicesMixer, module =>
            {
                MediaPlayerVlc player = Panel<MediaPlayerVlc>(module, "MediaPlayerUI");
                Set(player, "_player", Enumerable.Range(0, 3).Select(i => Node<Vlc>("Vlc " + i, player.transform)).ToArray());
                Player(player);
                Panel<MediaLibraryUI>(module, "MediaLibraryUI");
                Outputs(module);
            });
            Strip(ModuleTypeList.NdiModule, mainMixer, devicesMixer, module =>
            {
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
                Recorder(module);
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
                ndiOutput._ndiSender.enabled = false;
                Outputs(module);
            });
            Strip(ModuleTypeList.HyperdeckModule, mainMixer, devicesMixer, module =>
            {
                HyperdeckRemoteUI remote = Panel<HyperdeckRemoteUI>(module, "HyperdeckRemoteUI");
                GameObject formatState = Node("_formatDiskState", remote.transform, false);
                formatState.AddComponent<ImageBlinking>();
                Node<TextMeshProUGUI>("Text", formatState.transform);
                Set(remote, "_formatDiskState", formatState);
                Set(remote, "_scrollbarClipPosition", Node<Scrollbar>("_scrollbarClipPosition", remote.transform));
                ((Scrollbar)Get(remote, "_scrollbarClipPosition")).gameObject.AddComponent<PointerInterractDetection>();
            });
            Strip(ModuleTypeList.VideoRackModule, mainMixer, devicesMixer, module => Panel<VideoRackRemoteUI>(module, "_videoRackRemoteUI"));
            Strip(ModuleTypeList.VideohubModule, mainMixer, devicesMixer, module => Panel<VideohubRemoteUI>(module, "_videohubRemoteUI"));

            GameObject row = Prefab("Master/ModuleListItem");
            row.AddComponent<Toggle>();
            FillWidgets(row.AddComponent<ModuleListItemUI>());
            GameObject tile = Prefab("Modules/" + Types().First().PrefabName + "GridItem");
            tile.AddComponent<Toggle>();
            FillWidgets(tile.AddComponent<ModuleGridItemUI>());
            foreach (ModuleTypeList.ModuleType type in Types().Skip(1))
            {
                Resources.Register("Modules/" + type.PrefabName + "GridItem", tile);
            }
            foreach (string state in new[] { "Playing", "Recording", "Paused", "Seeking", "Disconnected", "Connected", "Error", "Stopped" })
            {
                Prefab("GridView/StateIcon" + state).AddComponent<Image>();
            }
            Prefab("Modules/MediaPlayerModulePlaylistTotal").AddComponent<MediaPlayerPlaylistTotalUI>();
            FillWidgets(Resources.Load<GameObject>("Modules/MediaPlayerModulePlaylistTotal").GetComponent<MediaPlayerPlaylistTotalUI>());
        }

        private static IEnumerable<ModuleTypeList.ModuleType> Types()
        {
            return new[]
            {
                ModuleTypeList.MediaPlayerModuleRenderHeads, ModuleTypeList.MediaPlayerModuleVlc, ModuleTypeList.NdiModule, ModuleTypeList.BmdInputModule,
                ModuleTypeList.DirectShowModule, ModuleTypeList.HyperdeckModule, ModuleTypeList.VideoRackModule, ModuleTypeList.VideohubModule
            };
        }

        private static void Strip(ModuleTypeList.ModuleType type, AudioMixer mainMixer, AudioMixer devicesMixer, System.Action<ModuleUI> panels)
        {
            GameObject strip = Prefab("Modules/" + type.PrefabName);
            ModuleUI module = strip.AddComponent<ModuleUI>();
            module._audioMixer = mainMixer;
            module._devicesAudioMixer = devicesMixer;
            module._deviceAudioSource = strip.AddComponent<AudioSource>();
            panels(module);
            FillWidgets(module);
            ((TMP_Dropdown)Get(module, "_dropdownAudioBus")).AddOptions(new List<string> { "-" }.Concat(Enumerable.Range(1, MainScene.AudioBuses).Select(bus => "Audio " + bus)).ToList());
            ((TMP_Dropdown)Get(module, "_dropdownDevicesAudioBus")).AddOptions(Enumerable.Range(0, MainScene.DeviceBuses).Select(bus => "DeviceAudio" + bus).ToList());
            FillAll(strip);
        }

        /// <summary>
        /// A panel of the strip: a child object with the component, set in ModuleUI's field.
        /// </summary>
        private static T Panel<T>(ModuleUI module, string field) where T : MonoBehaviour
        {
            T panel = Node<T>(typeof(T).Name, module.transform);
            Set(module, field, panel);
            return panel;
        }

        private static void Player(MediaPlayerUI.MediaPlayerBase player)
        {
            player.MediaPlayer = player;
            player.ClipEditor = Node<MediaPlayerClipEditorUI>("ClipEditor", player.transform, false);
            Set(player.ClipEditor, "_mediaPlayerUI", player);
            MediaPlayerSettingsUI settings = Node<MediaPlayerSettingsUI>("Settings", player.transform, false);
            Set(settings, "_mediaPlayerUI", player);
            Set(player, "_mediaPlayerSettings", settings);
            Node<ImageBlinking>("Blink", ((Toggle)Widget(typeof(Toggle), "_togglePlay", player.transform)).transform);
            Set(player, "_togglePlay", player.transform.Find("_togglePlay").GetComponent<Toggle>());
        }

        private static void Recorder(ModuleUI module)
        {
            RecorderUI recorder = Panel<RecorderUI>(module, "_recorderUI");
            Set(recorder, "_captureFromTexture", recorder.gameObject.AddComponent<CaptureFromTexture>());
            recorder.gameObject.AddComponent<UnityAudioCapture>();
        }

        private static void Outputs(ModuleUI module)
        {
            Panel<BmdOutputUI>(module, "_bmdOutputUI");
            Panel<DisplayOutputUI>(module, "_displayOutputUI");
            NdiOutputUI ndiOutput = module.GetComponentInChildren<NdiOutputUI>(true);
            if (ndiOutput != null)
            {
                Set(ndiOutput, "_resources", ScriptableObject.CreateInstance<NdiResources>());
                ndiOutput._outputTexture_Mire = new Texture2D(1920, 1080);
            }
        }
    }
}
