// The main scene: the objects, components and references that the scene asset would hold.
using System.Collections.Generic;
using System.Linq;
using Klak.Ndi;
using RenderHeads.Media.AVProDeckLink;
using RenderHeads.Media.AVProLiveCamera;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using VideoRack;
using static Player.SceneBuilder;

namespace Player
{
    /// <summary>
    /// Builds the main scene in code and returns its VideoRackUI; BuildMixers, BuildMonitor and
    /// BuildTimeline are called from Build in a fixed order, and ModulePrefabs.Register needs the
    /// two mixers that BuildMixers makes.
    /// </summary>
    public static class MainScene
    {
        /// <summary>
        /// Main mixer buses are numbered 1 to 16. ModulePrefabs puts "-" first in a module's bus
        /// dropdown, then "Audio 1" to "Audio 16", so dropdown index n selects bus n and index 0
        /// selects none.
        /// </summary>
        public const int AudioBuses = 16;
        /// <summary>
        /// Device buses are numbered 0 to 19, so a device bus dropdown's index equals the bus
        /// number, from "DeviceAudio0" to "DeviceAudio19".
        /// </summary>
        public const int DeviceBuses = 20;

        /// <summary>
        /// Builds under an inactive canvas and wires every reference before the single Activate
        /// call at the end, then hands the rack back to the caller.
        /// </summary>
        public static VideoRackUI Build()
        {
            GameObject camera = Node("Main Camera", null);
            camera.AddComponent<Camera>();
            camera.AddComponent<AudioListener>();
            Node<DeckLinkManager>("DeckLinkManager", null);
            Node<AVProLiveCameraManager>("AVProLiveCameraManager", null);

            // Created with false, as Popup does for the windows it keeps hidden, and activated
            // only at the end of Build, after every field below has been filled.
            GameObject canvas = Node("Canvas", null, false);
            // The root canvas spans the 1920 x 1080 screen: one canvas unit is one pixel.
            canvas.AddComponent<Canvas>().GetComponent<RectTransform>().sizeDelta = new Vector2(1920f, 1080f);
            // Rack, shortcuts, demo timer and process priority all sit on the canvas object, so
            // they become active together when the canvas does.
            VideoRackUI rack = canvas.AddComponent<VideoRackUI>();
            Shortcuts shortcuts = canvas.AddComponent<Shortcuts>();
            DemoTimer demoTimer = canvas.AddComponent<DemoTimer>();
            canvas.AddComponent<SetProcessPriority>();

            StatusBarUI status = Node<StatusBarUI>("StatusBar", canvas.transform);
            ForceRenderRateUI renderRate = Node<ForceRenderRateUI>("RenderRate", canvas.transform);
            GameObject settingsButton = Node("Button VideoRack Settings", canvas.transform);
            VideoRackSettingsUI settings = settingsButton.AddComponent<VideoRackSettingsUI>();
            // The settings panel is created inactive; the rack holds it in a field.
            rack._videoRackSettingsUIObject = Node("VideoRackSettings", canvas.transform, false);
            // BuildMixers receives the settings component because it stores the mixer mode toggles
            // on it; the main mixer it returns is passed on to ModulePrefabs.Register near the end
            // of Build.
            AudioMixer mainMixer = BuildMixers(canvas.transform, settings);
            // FillWidgets runs before the settings' toggles and dropdown are read below.
            FillWidgets(settings, rack._videoRackSettingsUIObject.transform);
            // The mixer mode toggle starts on; the project takes the same toggle further down.
            settings._mixerModeToggle.isOn = true;
            Set(rack, "_buttonVideoRackSettings", settingsButton.AddComponent<Button>());
            ((TMP_Dropdown)Get(settings, "_dropdownTimecodeFramerate")).AddOptions(new List<string> { "23.98", "24", "25", "29.97", "30", "50", "59.94", "60" });
            // The four sync modes share one toggle group, so choosing one turns the other three
            // off.
            ToggleGroup syncModes = rack._videoRackSettingsUIObject.AddComponent<ToggleGroup>();
            foreach (Toggle sync in new[] { settings._toggleVSync, settings._toggleHalf, settings._toggleMaxSpeed, settings._toggleCustomSync })
            {
                sync.group = syncModes;
            }

            ProjectUI project = Node<ProjectUI>("Project", canvas.transform);
            ModuleListUI moduleList = Node<ModuleListUI>("ModuleList", project.transform);
            ModuleListAddUI moduleListAdd = Node<ModuleListAddUI>("AddModule", canvas.transform, false);
            ProjectNewUI projectNew = Node<ProjectNewUI>("NewProject", canvas.transform, false);
            ProjectSaveAsUI projectSaveAs = Node<ProjectSaveAsUI>("SaveProjectAs", canvas.transform, false);
            MonitorUI monitor = Node<MonitorUI>("Monitor", canvas.transform);
            PlaylistEditorUI playlistEditor = Node<PlaylistEditorUI>("PlaylistEditor", canvas.transform);
            MediaLibraryUI mediaLibrary = Node<MediaLibraryUI>("MediaLibrary", playlistEditor.transform);
            TimelineUI timeline = Node<TimelineUI>("Timeline", playlistEditor.transform);

            FillWidgets(rack);
            // Each of the three views gets its own scroll view: the module list, the list canvas
            // ("Strips") and the grid canvas ("Tiles").
            moduleList.ToggleGroupModuleList = ScrollView<ToggleGroup>("Modules", moduleList.transform);
            moduleList.ToggleGroupModuleViewList = ScrollView<ToggleGroup>("Strips", ((Canvas)Get(rack, "_canvasModuleViewList")).transform);
            moduleList.ToggleGroupModuleViewGrid = ScrollView<ToggleGroup>("Tiles", ((Canvas)Get(rack, "_canvasModuleViewGrid")).transform);
            // The playlist editor, built under the canvas above, is moved under the timeline
            // editor canvas. Passing false keeps its local position, rotation and scale rather
            // than its world ones.
            playlistEditor.transform.SetParent(((Canvas)Get(rack, "_canvasTimelineEditor")).transform, false);
            // The module list receives the rack's add button instead of a button of its own.
            Set(moduleList, "_buttonAddModule", Get(rack, "_buttonAddModule"));
            ((Toggle)Get(rack, "_toggleListView")).isOn = true;
            ToggleGroup viewModes = canvas.AddComponent<ToggleGroup>();
            foreach (string view in new[] { "_toggleListView", "_toggleGridView", "_toggleTimelineEditor" })
            {
                ((Toggle)Get(rack, view)).group = viewModes;
            }

            // From here down, fields are set in both directions where two panels call each other:
            // rack and settings, project and module list, module list and its add panel.
            Set(rack, "_videoRackSettingsUI", settings);
            rack.MonitorUI = monitor;
            rack.Status = status;
            rack.ProjectUI = project;
            rack.ForceRenderRateUI = renderRate;
            rack.PlaylistEditorUI = playlistEditor;
            Set(shortcuts, "_videoRackUI", rack);
            shortcuts._videoRackSettingsUI = settings;
            demoTimer._videoRackUI = rack;
            // The demo timer writes to the rack's own demo text, which starts as "Demo".
            demoTimer.DemoText = rack._appDemoMode;
            demoTimer.DemoText.text = "Demo";
            // The blocker canvas starts inactive.
            demoTimer.demoBlocker = Node<Canvas>("DemoBlocker", canvas.transform, false);
            Set(project, "ModuleListUI", moduleList);
            Set(project, "_ProjectNewUI", projectNew);
            Set(project, "_projectSaveAsUI", projectSaveAs);
            project._videoRackSettingsUI = settings;
            project._mixerModeToggle = settings._mixerModeToggle;
            // Both the _projectUI field and the _projectUi field point to the same project.
            settings._projectUI = project;
            settings._projectUi = project;
            Set(moduleList, "_moduleListAddUI", moduleListAdd);
            Set(moduleListAdd, "_moduleListUI", moduleList);
            Set(playlistEditor, "_mediaLibraryUI", mediaLibrary);
            FillWidgets(mediaLibrary);
            // The listener is persistent, so the refresh button's onClick calls
            // UpdateMediaFileList as it would from a scene asset.
            UnityEventTools.AddPersistentListener(mediaLibrary.refreshMedialib.onClick, mediaLibrary.UpdateMediaFileList);
            Set(playlistEditor, "_timelineUI", timeline);

            // The monitor and the timeline are built after their panels exist under the canvas.
            BuildMonitor(monitor);
            BuildTimeline(timeline);
            // The canvas is still inactive here, so GetComponentInChildren must include inactive
            // objects to find the DevicesMixerUI that BuildMixers added. That mixer's AudioMixer
            // becomes the devices mixer for every module prefab.
            ModulePrefabs.Register(mainMixer, (AudioMixer)Get(canvas.GetComponentInChildren<DevicesMixerUI>(true), "audioMixer"));
            // Activation comes last, so each component wakes with all its references already set.
            Activate(canvas);
            return rack;
        }

        /// <summary>
        /// Builds the monitor: an NDI sender, a 1920 x 1080 test card texture, the full-screen
        /// programme image, a small preview and the aspect toggles.
        /// </summary>
        private static void BuildMonitor(MonitorUI monitor)
        {
            monitor._ndiSender = Node<NdiSender>("MonitorNdiSender", monitor.transform);
            monitor._outputTexture_Mire = new Texture2D(1920, 1080);
            // The programme image has a root canvas of its own: its target display moves it alone.
            Transform fullscreen = Node<Canvas>("FullscreenMonitor", null).transform;
            Set(monitor, "_fullscreenMonitorDisplay", Node<RawImage>("_fullscreenMonitorDisplay", fullscreen));
            Set(monitor, "_textFullscreenMonitorTimecode", Node<TextMeshProUGUI>("_textFullscreenMonitorTimecode", fullscreen));
            Set(monitor, "_monitorDisplay", Node<RawImage>("_monitorDisplay", monitor.transform));
            ((RawImage)Get(monitor, "_monitorDisplay")).rectTransform.sizeDelta = new Vector2(640f, 360f);
            // Seven aspect toggles are named by their labels and share one group, so only one
            // aspect is on at a time.
            monitor.toggleGroup = Node<ToggleGroup>("Aspect", monitor.transform);
            foreach (string aspect in new[] { "4:3", "5:3", "16:9", "1.85", "2.39", "2.75", "Auto" })
            {
                Node<Toggle>(aspect, monitor.toggleGroup.transform).group = monitor.toggleGroup;
            }
        }

        /// <summary>
        /// The timeline's scroll view: its content holds the time scale (a row of one-minute cells),
        /// the clips side by side and the play marker, all measured from the content's left edge.
        /// </summary>
        private static void BuildTimeline(TimelineUI timeline)
        {
            // With the content's pivot at its left middle, a position along x counts from the left
            // edge of the tracks.
            RectTransform content = ScrollView<RectTransform>("Tracks", timeline.transform);
            content.pivot = new Vector2(0f, 0.5f);
            RectTransform scale = Node<GridLayoutGroup>("_timeScale", content).GetComponent<RectTransform>();
            RectTransform clips = Node<HorizontalLayoutGroup>("_timeline", content).GetComponent<RectTransform>();
            RectTransform marker = Node<RectTransform>("_playMarker", content);
            foreach (RectTransform track in new[] { scale, clips, marker })
            {
                // All three children are anchored at the content's left middle and start at zero.
                // The scale and clips rows also pivot at their left edge, so they grow to the
                // right. The marker pivots at its centre, so its x position lands on the middle of
                // the marker.
                track.anchorMin = track.anchorMax = new Vector2(0f, 0.5f);
                track.pivot = new Vector2(track == marker ? 0.5f : 0f, 0.5f);
                track.anchoredPosition = Vector2.zero;
            }
            // The marker drags along the horizontal axis only.
            Set(marker.gameObject.AddComponent<Drag>(), "_horizontal", true);
            Set(timeline, "_timeScale", scale);
            Set(timeline, "_timeline", clips);
            Set(timeline, "_playMarker", marker);
            Slider zoom = (Slider)Widget(typeof(Slider), "_sliderScale", timeline.transform);
            // The zoom slider runs from 1 to 60.
            zoom.minValue = 1f;
            zoom.maxValue = 60f;
            Set(timeline, "_sliderScale", zoom);
        }

        /// <summary>
        /// The object "MIXERS" with the main mixer's and the devices mixer's panels: a fader and a
        /// meter per bus, a master meter, and the delay popups (a delay slider per bus) opened by
        /// the bus settings button.
        /// </summary>
        private static AudioMixer BuildMixers(Transform canvas, VideoRackSettingsUI settings)
        {
            // Both mixer UIs, the panel switcher and the bus settings popup share the "MIXERS"
            // object, while the strips go under its two panels "SoftMixer" and "DevicesMixer".
            GameObject mixers = Node("MIXERS", canvas);
            AudioMixerUI audioMixerUI = mixers.AddComponent<AudioMixerUI>();
            DevicesMixerUI devicesMixerUI = mixers.AddComponent<DevicesMixerUI>();
            ToggleHierarchyOrder order = mixers.AddComponent<ToggleHierarchyOrder>();
            BusSettingPopUp busSettings = mixers.AddComponent<BusSettingPopUp>();
            busSettings._videoRackSettingsUI = settings;
            busSettings._busSettingPopUpSettings = Node<Button>("_busSettingPopUpSettings", mixers.transform);
            // There are two delay popups, one for the main mixer's buses and one for the device
            // buses; the bus settings button opens them.
            busSettings._busSettingPopUpWindow = Popup("_busSettingPopUpWindow", mixers.transform);
            busSettings._busSettingPopUpWindowDevice = Popup("_busSettingPopUpWindowDevice", mixers.transform);
            busSettings._delayValueDisplayMixer = new List<TMP_Text>();
            busSettings._delayValueDisplayDevice = new List<TMP_Text>();

            // The master volume starts at 0.
            AudioMixer mainMixer = new AudioMixer("Mixer");
            mainMixer.SetFloat("MasterVolume", 0f);
            GameObject soft = Node("SoftMixer", mixers.transform);
            audioMixerUI.audioMixer = mainMixer;
            audioMixerUI._sliders = new List<Slider>();
            audioMixerUI._vu_meters = new List<Slider>();
            audioMixerUI._delaySliders = new List<Slider>();
            audioMixerUI._slidersCurentValue = new List<float>();
            audioMixerUI._delaySlidersCurrentValue = new List<float>();
            // Each bus gets a group with a space and two parameters without one. For bus 3 that is
            // group "Audio 3", volume parameter "Audio3" and delay parameter "AudioDelai3", both
            // starting at 0. The strip lands at list index 2, which is bus minus one.
            for (int bus = 1; bus <= AudioBuses; bus++)
            {
                mainMixer.AddGroup("Audio " + bus);
                mainMixer.SetFloat("Audio" + bus, 0f);
                mainMixer.SetFloat("AudioDelai" + bus, 0f);
                Bus(soft.transform, busSettings._busSettingPopUpWindow.transform, "Bus " + bus, audioMixerUI._sliders, audioMixerUI._vu_meters, audioMixerUI._delaySliders, busSettings._delayValueDisplayMixer);
                // One stored fader value starts at 0 for each bus; _delaySlidersCurrentValue is
                // left empty.
                audioMixerUI._slidersCurentValue.Add(0f);
            }
            // The master fader sits directly under the canvas, not under MIXERS, and uses the same
            // -80 to 20 range as the bus faders.
            audioMixerUI.masterSlider = Node<Slider>("AudioMasterSlider", canvas);
            audioMixerUI.masterSlider.minValue = -80f;
            audioMixerUI.masterSlider.maxValue = 20f;
            VolumeControlWithDoubleClick masterControl = audioMixerUI.masterSlider.gameObject.AddComponent<VolumeControlWithDoubleClick>();
            masterControl.controlSlider = audioMixerUI.masterSlider;
            masterControl.SliderValueText = Node<TextMeshProUGUI>("Value", audioMixerUI.masterSlider.transform);
            MasterVuMetre masterMetre = Node<MasterVuMetre>("MasterVuMetre", soft.transform);
            masterMetre.volumeSlider = Node<Slider>("Meter", masterMetre.transform);
            masterMetre.controlSlider = audioMixerUI.masterSlider;
            // This runs after the loop, so the master meter gets all 16 bus meters. Bus adds an
            // AudioMetre to each meter, so every array entry is filled.
            masterMetre.audioMetres = audioMixerUI._vu_meters.Select(meter => meter.GetComponent<AudioMetre>()).ToArray();
            Node<Image>("Imagemask", canvas);

            // The devices mixer sets only its per-bus parameters; it has no master volume
            // parameter.
            AudioMixer devicesMixer = new AudioMixer("DevicesMixer");
            GameObject hardware = Node("DevicesMixer", mixers.transform);
            devicesMixerUI.audioMixer = devicesMixer;
            devicesMixerUI._sliders = new List<Slider>();
            devicesMixerUI._vu_meters = new List<Slider>();
            devicesMixerUI._delaySliders = new List<Slider>();
            // Device buses start at 0. The group and the volume parameter share the name, as in
            // "DeviceAudio4", and the delay parameter is "DeviceAudioDelai4". The list index
            // equals the bus number.
            for (int bus = 0; bus < DeviceBuses; bus++)
            {
                devicesMixer.AddGroup("DeviceAudio" + bus);
                devicesMixer.SetFloat("DeviceAudio" + bus, 0f);
                devicesMixer.SetFloat("DeviceAudioDelai" + bus, 0f);
                Bus(hardware.transform, busSettings._busSettingPopUpWindowDevice.transform, "Device " + bus, devicesMixerUI._sliders, devicesMixerUI._vu_meters, devicesMixerUI._delaySliders, busSettings._delayValueDisplayDevice);
            }
            DevicesMasterVuMetre devicesMasterMetre = Node<DevicesMasterVuMetre>("DevicesMasterVuMetre", hardware.transform);
            devicesMasterMetre.volumeSlider = Node<Slider>("Meter", devicesMasterMetre.transform);
            // The devices master meter has a control slider of its own instead of the main master
            // fader.
            devicesMasterMetre.controlSlider = Node<Slider>("Control", devicesMasterMetre.transform);
            devicesMasterMetre.audioMetres = devicesMixerUI._vu_meters.Select(meter => meter.GetComponent<AudioMetre>()).ToArray();

            // Toggle 1 is paired with the soft mixer panel and toggle 2 with the devices panel,
            // and the soft mixer starts selected. The settings component keeps both toggles to
            // switch mixer mode.
            order.toggle1 = Node<Toggle>("SoftMode", mixers.transform);
            order.toggle2 = Node<Toggle>("HardwareMode", mixers.transform);
            order.toggle1.isOn = true;
            order.panel1 = soft;
            order.panel2 = hardware;
            settings.HidedButton1MixerMode = order.toggle1;
            settings.HidedButton2MixerMode = order.toggle2;
            return mainMixer;
        }

        /// <summary>
        /// A bus strip (fader and meter; the fader is the meter's control slider) and its row in
        /// the delay popup (delay slider and the text that shows its value).
        /// </summary>
        private static void Bus(Transform parent, Transform popup, string name, List<Slider> faders, List<Slider> meters, List<Slider> delays, List<TMP_Text> delayTexts)
        {
            // Adds one entry to each of the four lists per call, so index i of faders, meters,
            // delays and delay texts always refers to the same bus.
            Transform bus = Node(name, parent).transform;
            Slider fader = Node<Slider>("Fader", bus);
            // The fader runs from -80 to 20, the same range as the master fader.
            fader.minValue = -80f;
            fader.maxValue = 20f;
            Slider meter = Node<Slider>("Meter", bus);
            AudioMetre metre = meter.gameObject.AddComponent<AudioMetre>();
            metre.volumeSlider = meter;
            // The meter's control slider is the bus fader.
            metre.controlSlider = fader;
            // The delay row in the popup takes the bus's name, for example "Bus 3" or "Device 0".
            Transform row = Node(name, popup).transform;
            Slider delay = Node<Slider>("Delay", row);
            // The delay slider runs from its default minimum up to 1000.
            delay.maxValue = 1000f;
            DelaySliderUpdateUIValue delayText = delay.gameObject.AddComponent<DelaySliderUpdateUIValue>();
            delayText._delaySlider = delay;
            delayText._value = Node<TextMeshProUGUI>("Value", row);
            faders.Add(fader);
            meters.Add(meter);
            delays.Add(delay);
            delayTexts.Add(delayText._value);
        }

        /// <summary>
        /// A popup window, hidden until opened, with a close button.
        /// </summary>
        private static GameObject Popup(string name, Transform parent)
        {
            // The window is created inactive; its Close button holds the window in _popUp through
            // ClosePopUp.
            GameObject popup = Node(name, parent, false);
            Set(Node<Button>("Close", popup.transform).gameObject.AddComponent<ClosePopUp>(), "_popUp", popup);
            return popup;
        }
    }
}
