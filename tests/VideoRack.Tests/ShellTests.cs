using System;
using System.Globalization;
using System.IO;
using Player;
using SocketUtilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using XmlUtilities;
using Xunit;

namespace VideoRack.Tests
{
    public class ShellTests
    {
        private static T Find<T>(string path) where T : Component
        {
            return RackConsole.Find(path, true).GetComponent<T>();
        }

        private static void AddPlayers(TestScene scene, int count)
        {
            for (int i = 0; i < count; i++)
            {
                // Each player takes two clicks: open the add-module panel, then pick the player
                // module.
                scene.Do("click Canvas/_buttonAddModule", "click Canvas/AddModule/_buttonAddModuleMediaPlayerRenderHeads");
            }
        }

        private static VideoRackData SettingsFile(TestScene scene)
        {
            // Reads the file on disk, so the asserts check what was actually saved.
            return XmlFileOperation.Deserialize<VideoRackData>(scene.SettingsFile);
        }

        [Fact]
        public void QuitSavesProjectAndSettingsThenEndsTheFrameLoop()
        {
            using TestScene scene = new TestScene().Start();
            string folder = Path.Combine(scene.Folder, "Documents", ProjectUI.DefaultFolderName);
            // Quitting saves the project, which asks for a folder; this answers that dialog.
            Engine.DialogAnswers.Enqueue(new[] { folder });

            RackConsole.Execute("click Canvas/_buttonQuit");

            Assert.True(Engine.QuitRequested);
            Assert.True(File.Exists(Path.Combine(folder, "New Project" + ProjectUI.ProjectFileExtension)));
            Assert.Equal(folder, SettingsFile(scene).LastProjectPath);
            Assert.Equal("New Project", SettingsFile(scene).LastProjectName);
        }

        [Fact]
        public void ViewModeTogglesShowOneCanvasAndLockAddModuleOutsideListView()
        {
            using TestScene scene = new TestScene().Start();
            Canvas list = Find<Canvas>("Canvas/_canvasModuleViewList");
            Canvas grid = Find<Canvas>("Canvas/_canvasModuleViewGrid");
            Canvas timeline = Find<Canvas>("Canvas/_canvasTimelineEditor");
            Button addModule = Find<Button>("Canvas/_buttonAddModule");

            RackConsole.Execute("toggle Canvas/_toggleGridView on");
            // Tuple order: list, grid and timeline canvases, then the add-module button.
            Assert.Equal((false, true, false, false), (list.enabled, grid.enabled, timeline.enabled, addModule.interactable));
            Assert.False(Find<Toggle>("Canvas/_toggleListView").isOn);

            RackConsole.Execute("toggle Canvas/_toggleListView on");
            Assert.Equal((true, false, false, true), (list.enabled, grid.enabled, timeline.enabled, addModule.interactable));
            Assert.Equal(VideoRackData.ViewModes.List, scene.Rack.VideoRackData.ViewMode);
            // No module with a media player: the timeline stays locked.
            Assert.False(Find<Toggle>("Canvas/_toggleTimelineEditor").interactable);

            AddPlayers(scene, 1);
            Assert.True(Find<Toggle>("Canvas/_toggleTimelineEditor").interactable);
            RackConsole.Execute("toggle Canvas/_toggleTimelineEditor on");
            Assert.Equal((false, false, true, false), (list.enabled, grid.enabled, timeline.enabled, addModule.interactable));
        }

        [Fact]
        public void RackSettingsPanelSetsSyncModesAndWritesTheSettingsFile()
        {
            using TestScene scene = new TestScene().Start();
            const string panel = "Canvas/VideoRackSettings/";
            TMP_Text renderRate = Find<TMP_Text>("Canvas/RenderRate/_textLocked");
            RackConsole.Execute("click Canvas/Button VideoRack Settings");

            RackConsole.Execute("toggle " + panel + "_toggleVSync on");
            Assert.Equal((1, "Sync"), (QualitySettings.vSyncCount, renderRate.text));
            RackConsole.Execute("toggle " + panel + "_toggleHalf on");
            Assert.Equal((2, "Sync"), (QualitySettings.vSyncCount, renderRate.text));
            RackConsole.Execute("toggle " + panel + "_toggleMaxSpeed on");
            // Max speed turns vsync off and sets the target rate to -1, Unity's unlimited value.
            Assert.Equal((0, -1, "UnLocked"), (QualitySettings.vSyncCount, Application.targetFrameRate, renderRate.text));
            RackConsole.Execute("toggle " + panel + "_toggleCustomSync on");
            // Custom sync keeps vsync off and caps the rate at 25.
            Assert.Equal((0, 25, "UnLocked"), (QualitySettings.vSyncCount, Application.targetFrameRate, renderRate.text));
            // The sync toggles are exclusive: choosing one turns the others off.
            Assert.False(Find<Toggle>(panel + "_toggleVSync").isOn);

            // The last network card in the host's list.
            int card = HostInfos.AdaptaterList.Count - 1;
            int port = SocketTests.FreePort();
            // Dropdown indexes: standard 9 is a 50 fps standard, and timecode rate 4 is 30 fps, as
            // the asserts below read back.
            RackConsole.Execute("choose " + panel + "_dropdownVideoStandard 9");
            RackConsole.Execute("choose " + panel + "_dropdownInterfaceDisplayIndex 1");
            RackConsole.Execute("choose " + panel + "_dropdownTimecodeFramerate 4");
            RackConsole.Execute("choose " + panel + "_dropdownNetworkCardIndex " + card);
            RackConsole.Execute("type " + panel + "_inputFieldRemotePort " + port);
            RackConsole.Execute("toggle " + panel + "_toggleCodecDirectShow on");
            // Turning mixer mode off selects the hardware mixer and removes the master audio
            // slider.
            RackConsole.Execute("toggle " + panel + "_mixerModeToggle off");

            VideoRackData saved = SettingsFile(scene);
            Assert.Equal((50f, 1, 30f, card, port, true), (saved.VideoStandard.Framerate, saved.InterfaceDisplayIndex, saved.TimecodeFramerate, saved.NetworCardIndex, saved.RemotePort, saved.DirectShow));
            Assert.Equal(HostInfos.GetIpV4CardAddresse(card), Find<TMP_Text>(panel + "_textIPAddress").text);
            Assert.True(Find<Toggle>("Canvas/MIXERS/HardwareMode").isOn);
            Assert.Null(RackConsole.Find("Canvas/AudioMasterSlider", false));
            // Opening the panel again keeps the mixer mode the user chose.
            RackConsole.Execute("click Canvas/Button VideoRack Settings");
            Assert.False(Find<Toggle>(panel + "_mixerModeToggle").isOn);

            // A fractional rate on a system whose decimal separator is a comma.
            CultureInfo culture = CultureInfo.CurrentCulture;
            // French culture uses a comma as the decimal separator.
            CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("fr-FR");
            try
            {
                RackConsole.Execute("choose " + panel + "_dropdownTimecodeFramerate 3");
                // The saved rate must still read back as 29.97 under that culture.
                Assert.Equal(29.97f, SettingsFile(scene).TimecodeFramerate);
                using TestScene restart = new TestScene(scene.Folder).Start();
                RackConsole.Execute("click Canvas/Button VideoRack Settings");
                Assert.Equal(3, Find<TMP_Dropdown>(panel + "_dropdownTimecodeFramerate").value);
            }
            finally
            {
                // Restored even on failure, so other tests keep their culture.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void DemoTimerCountsDownRefusesForeignCodesAndQuitsAtZero()
        {
            using TestScene scene = new TestScene().Start();
            TMP_Text demo = Find<TMP_Text>("Canvas/_appDemoMode");
            // The machine ID field shows the Unity device identifier.
            Assert.Equal(SystemInfo.deviceUniqueIdentifier, Find<TMP_InputField>("Canvas/_iDMachine").text);
            // A fresh demo starts at 14:59 on screen.
            Assert.Equal("14:59", Find<TMP_Text>("Canvas/timerText").text);
            Assert.Equal("Demo", demo.text);

            // Text and a block-shaped string.
            foreach (string code in new[] { "1234-5678", Convert.ToBase64String(new byte[48]) })
            {
                // A rejected code leaves the screen label and the saved activation at "Demo".
                RackConsole.Execute("type Canvas/_code " + code);
                Assert.Equal("Demo", demo.text);
                Assert.Equal("Demo", SettingsFile(scene).Activation);
            }

            // Sets the remaining time to 1.2 s so the quit comes within the 2 s wait.
            SceneBuilder.Set(scene.Rack.GetComponent<DemoTimer>(), "timeRemaining", 1.2f);
            Assert.True(Engine.RunUntil(() => Engine.QuitRequested, 2f));
            Assert.NotNull(RackConsole.Find("Canvas/DemoBlocker", false));
        }

        [Fact]
        public void CtrlSSavesTheProjectAndCtrlKeypadSelectsAModule()
        {
            using TestScene scene = new TestScene().Start();
            string folder = Path.Combine(scene.Folder, "Documents", ProjectUI.DefaultFolderName);
            Engine.DialogAnswers.Enqueue(new[] { folder });

            // S without Control must not save: the dialog answer is still queued.
            RackConsole.Execute("key S");
            Engine.Frame();
            Assert.Single(Engine.DialogAnswers);

            RackConsole.Execute("key LeftControl S");
            Engine.Frame();
            Assert.Contains("Project saved " + Path.Combine(folder, "New Project" + ProjectUI.ProjectFileExtension), scene.Texts);

            AddPlayers(scene, 2);
            ProjectData project = scene.Rack.ProjectUI.ProjectData;
            // Keypad numbers are 1-based: Keypad1 selects the first module.
            RackConsole.Execute("key LeftControl Keypad1");
            Engine.Frame();
            Assert.Same(project.ModulesData[0], project.ModuleSelected);
            // Without Control the keypad leaves the selection unchanged.
            RackConsole.Execute("key Keypad2");
            Engine.Frame();
            Assert.Same(project.ModulesData[0], project.ModuleSelected);
            // Right Control works the same as Left Control.
            RackConsole.Execute("key RightControl Keypad2");
            Engine.Frame();
            Assert.Same(project.ModulesData[1], project.ModuleSelected);

            // While an input field has the focus, Escape and Space are typed, not shortcuts.
            RackConsole.Execute("key F11");
            Engine.Frame();
            Shortcuts shortcuts = scene.Rack.GetComponent<Shortcuts>();
            // With an input field focused, Escape must not leave full screen.
            shortcuts.Focus = true;
            RackConsole.Execute("key Escape");
            Engine.Frame();
            Assert.Equal(FullScreenMode.FullScreenWindow, Screen.fullScreenMode);
            shortcuts.Focus = false;
            RackConsole.Execute("key Escape");
            Engine.Frame();
            Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
        }

        [Fact]
        public void RackClockShowsTheTimeOfDayAtTheTimecodeFramerate()
        {
            using TestScene scene = new TestScene().Start();
            RackConsole.Execute("click Canvas/Button VideoRack Settings");
            RackConsole.Execute("choose Canvas/VideoRackSettings/_dropdownTimecodeFramerate 5");

            // At 50 fps the frame field goes past 24 within a second.
            Assert.True(Engine.RunUntil(() => int.Parse(scene.Rack.Timecode.Substring(9)) > 24, 2f));
            string[] fields = scene.Rack.Timecode.Split(':');
            TimeSpan clock = new TimeSpan(int.Parse(fields[0]), int.Parse(fields[1]), int.Parse(fields[2]));
            // Adding 86400 and taking the remainder keeps the difference positive across midnight.
            Assert.InRange(((DateTime.Now.TimeOfDay - clock).TotalSeconds + 86400) % 86400, 0, 2);
        }
    }
}
